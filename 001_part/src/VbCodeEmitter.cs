/*
 * VbCodeEmitter turns parser callbacks into VB output by working on one converter's symbol table,
 * result stack and writer. Names are first resolved in the symbol table. Failing that, they fall
 * back to built-in functions, VB constants and source identifiers, and finally to an implicitly
 * declared local. Begin methods push a symbol scope, open indentation and push a TypeDescriptor
 * onto ScopeStack. The matching end methods pop these, so each begin must be paired with its end.
 * Errors go to the converter with resource-formatted messages.
 */
using System;
using System.Collections;
using System.IO;

public class VbCodeEmitter {

	/// <summary>
	/// Every symbol lookup, result push and write goes through this converter, taken from the
	/// context's CodeContext.
	/// </summary>
	private PageConverter converter;
	/// <summary>
	/// Used only to reach VbFunctions when a name is a built-in function.
	/// </summary>
	private TranslationContext context = null;

	public VbCodeEmitter (TranslationContext ctx) {
		context = ctx;
		converter = ctx.CodeContext;
	}

	public void EnableOptionExplicit () {
		converter.Source.IsOptionExplicit = true;
	}

	public void AddToPendingList (SymbolNode node) {
		// Symbols are recorded only while compiling an included source, and only when they come
		// from a different file path. The cache is created lazily and holds each node once.
		if (converter.Source.IsIncluded && node.Namespace != null
				&& !node.Namespace.Equals (converter.Source.GetFilePath ())) {
			if (converter.Source.Cache == null)
				converter.Source.Cache = new ArrayList ();
			if (!converter.Source.Cache.Contains (node))
				converter.Source.Cache.Add (node);
		}
	}

	public void EmitDeclaration (int scope, string name) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		// For Dim, a known symbol that the writer forwards to a procedure gets no declaration
		// here.
		if (scope == Parser.TokenDim && sym != null && converter.Writer.ForwardToProcedure (sym))
			return;

		string str = GetScopeKeyword (scope);
		// The symbol's stored name is preferred over the spelling passed in. For example, a typed
		// symbol "x" yields "Dim x <type> <suffix>" plus CRLF.
		str += " " + (sym != null ? sym.Name : name) + " ";
		if (sym != null && sym.ResultType != null)
			str += PageCompiler.GetVbType (sym.ResultType) + " " + PageCompiler.GetVbTypeSuffix (sym.ResultType);
		str += "\r\n";
		converter.Writer.AddDeclaration (str);
	}

	/// <summary>
	/// Any other token, including 0, falls back to "Dim".
	/// </summary>
	private string GetScopeKeyword (int scope) {
		if (scope == Parser.TokenDim)
			return "Dim";
		if (scope == Parser.TokenPublic)
			return "Public";
		if (scope == Parser.TokenPrivate)
			return "Private";
		return "Dim";
	}

	public void EmitArrayDeclaration (int scope, ExprState expr) {
		string str = GetScopeKeyword (scope) + " ";
		SymbolNode sym = converter.Symbols.Lookup (expr.Text);
		str += sym.Name;
		// Resolved bounds come from the result stack. Otherwise "()" declares a dynamic array.
		if (expr.IsResolved)
			str += converter.Results.WrapInParens ();
		else
			str += "()";
		str += " " + PageCompiler.GetVbType (sym.ResultType);
		converter.Writer.AddDeclaration (str + "\r\n");
	}

	public void EmitReDim (ExprState expr) {
		// Any exception is swallowed, so a failing ReDim writes nothing. Only plain ReDim sets
		// IsMarked.
		try {
			SymbolNode sym = lookupOrDeclare (expr.Text);
			converter.Writer.RegisterField (sym);
			sym.IsMarked = true;
			writeReDim (sym, "ReDim ");
		}
		catch {
		}
	}

	public void EmitReDimPreserve (ExprState expr) {
		try {
			SymbolNode sym = lookupOrDeclare (expr.Text);
			converter.Writer.RegisterField (sym);
			writeReDim (sym, "ReDim Preserve ");
		}
		catch {
		}
	}

	private void writeReDim (SymbolNode sym, string keyword) {
		// The rank on the scope stack tells how many bound nodes to pop. With rank 2 and bounds 10
		// and 5, this writes "ReDim a(10,5)".
		int rank = converter.Results.PopScope ();
		ValueNode bound = converter.Results.PopNodes (rank);
		sym.ArrayRank = rank;
		if (sym.ResultType == null)
			sym.ResultType = TypeMappings.DefaultMapping;

		string bounds = "";
		for (int i = 0; i < rank; i++) {
			if (i > 0)
				bounds += ",";
			bounds += bound.GetText ();
			bound = bound.GetNext ();
		}
		converter.Writer.WriteBody (converter.Indent + keyword + sym.Name + "(" + bounds + ")\r\n");
	}

	public void EmitConst (string name) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		// Exactly one value node is popped even when the symbol is unknown. For example, "Const
		// Max Integer = 10".
		ValueNode value = converter.Results.PopNodes (1);
		string str = "Const ";
		if (sym != null) {
			str += sym.Name;
			if (sym.ResultType != null)
				str += " " + PageCompiler.GetVbType (sym.ResultType);
		}
		else {
			str += name;
		}
		str += " = " + value.GetText () + "\r\n";
		converter.Writer.AddDeclaration (str);
	}

	public void EmitIdentifierReference (string name, bool skip) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		// An unknown name is tried as a built-in. If it is none, nothing is pushed.
		if (sym == null && pushBuiltIn (name))
			return;

		if (!skip && sym != null) {
			// A pending-kind symbol other than the current scope is emitted as a call with "()"
			// rather than as an object reference.
			if (sym.Kind == SymbolTable.KindPending && sym != converter.Symbols.CurrentScope) {
				converter.Results.AddText (converter.ResolveSymbol (sym) + "()", sym.ResultType);
				return;
			}
			converter.Writer.RegisterField (sym);
			converter.Results.AddObjectReference (sym, converter.ResolveSymbol (sym));
		}
	}

	public void EmitBeginSub (ExprState expr, bool flag) {
		EmitBeginSub (expr, flag, 0);
	}

	public void EmitBeginSub (ExprState expr, bool flag, int scope) {
		SymbolNode sym = converter.Symbols.Lookup (expr.Text);
		if (sym == null) {
			reportError ("ErrUndefined_Subroutine", expr.Text);
			return;
		}

		MemberWriter writer = new MemberWriter (sym);
		// A scope of 0 keeps the symbol's existing ScopeLevel.
		applyScope (sym, scope);
		converter.Writer.AddProcedure (writer);
		converter.Symbols.PushScope (sym);
		converter.ResetIndent ();
		converter.Begin ();
		// This opens an extra indentation level for procedures inside a closed-kind parent, unless
		// the source stops lookup.
		if (sym.Parent != null && sym.Parent.Kind == SymbolTable.KindClosed && !converter.Source.StopsLookup)
			converter.Begin ();
		converter.ScopeStack.Push (new TypeDescriptor ());
	}

	/// <summary>
	/// This undoes EmitBeginSub in reverse order. A failed ScopeStack pop is ignored.
	/// </summary>
	public void EmitEndSub (bool flag) {
		converter.Symbols.PopScope ();
		converter.Writer.EndProcedure ();
		try {
			converter.ScopeStack.Pop ();
		}
		catch {
		}
		converter.End ();
		converter.ResetIndent ();
		converter.RestoreIndent ();
	}

	public void EmitBeginBlock (string name) {
		PageCompiler compiler = new PageCompiler (converter);
		converter.Writer.AddNestedClass (compiler);
		SymbolNode sym = converter.Symbols.Lookup (name);
		converter.Symbols.PushScope (sym);
		// A redefinition is reported, but the block is still set up.
		if (sym.Kind != SymbolTable.KindClosed)
			reportError ("ErrRedefined_Name", name);

		compiler.Assign (sym.Name);
		if (sym.Converter != null)
			compiler.IsReady = sym.Converter.IsReady;
		sym.Converter = compiler;

		if (BuildContext.IsReady) {
			string ns = converter.Source.GetRelativeNamespace ();
			if (!BuildContext.classEmbedIn) {
				string fileName = Path.GetFileNameWithoutExtension (converter.Source.GetFilePath ());
				// For example, namespace "Site" and file "page.asp" give "Site.page". A blank
				// namespace gives just "page".
				if (ns == null || ns.Trim ().Length == 0)
					compiler.Value = fileName;
				else
					compiler.Value = ns.Trim () + "." + fileName;
				converter.Source.AddIdentifier (compiler.Value);
			}
		}
		converter.ResetIndent ();
		converter.Begin ();
		converter.ScopeStack.Push (new TypeDescriptor ());
	}

	/// <summary>
	/// Closes a block opened by EmitBeginBlock, but it calls no End.
	/// </summary>
	public void EmitEndScope () {
		converter.Writer.DetachParent ();
		converter.Symbols.PopScope ();
		converter.ScopeStack.Pop ();
		converter.ResetIndent ();
	}

	public void EmitPropertyAccess (string name, int kind) {
		EmitPropertyAccess (name, kind, 0);
	}

	public void EmitPropertyAccess (string name, int kind, int scope) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		// Only deferred (property) symbols have accessors. Anything else is reported and nothing
		// is opened.
		if (sym == null || !sym.IsDeferred) {
			reportError ("ErrInvalid_Property", name);
			return;
		}

		SymbolNode accessor = selectAccessor (sym.Context, kind);
		if (accessor == null) {
			reportError ("ErrInvalid_Property", name);
			return;
		}

		converter.Writer.AddProcedure (new MemberWriter (accessor));
		applyScope (sym, scope);
		converter.ResetIndent ();
		// Two indentation levels are opened, as for procedures in a class.
		converter.Begin ();
		converter.Begin ();
		converter.Symbols.PushScope (accessor);
		converter.ScopeStack.Push (new TypeDescriptor ());
	}

	public void EmitVariableReference (string name, bool skip) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym != null) {
			if (skip)
				return;
		}
		else {
			int index = VbFunctionTranslator.IndexOfFunction (name);
			if (index != -1) {
				context.VbFunctions.TranslateFunction (index, false);
				return;
			}
			index = VbConstants.FindConstant (name);
			// A matched constant is pushed, but the source identifier check below still runs.
			if (index != -1)
				converter.Results.AddText (VbConstants.GetConstantText (index), VbConstants.GetConstantKind (index));
			if (converter.Source.ContainsIdentifier (name)) {
				converter.Results.AddText (converter.Source.ResolveIdentifier (name), TypeMappings.Int32Mapping);
				return;
			}
		}

		if (sym != null)
			converter.Results.AddObjectReference (sym, converter.ResolveSymbol (sym));
	}

	/// <summary>
	/// Comments produce no output.
	/// </summary>
	public void EmitComment (string text) {
	}

	/// <summary>
	/// An undeclared name that is not built in becomes an implicit local. Any exception is turned
	/// into a warning.
	/// </summary>
	public void EmitSafeReference (string name, bool skip) {
		try {
			if (skip)
				return;

			SymbolNode sym = converter.Symbols.Lookup (name);
			if (sym == null) {
				if (pushBuiltIn (name))
					return;
				sym = declareLocal (name);
			}
			converter.Results.AddObjectReference (sym, converter.ResolveSymbol (sym));
		}
		catch {
			converter.ReportWarning (name + "  error ");
		}
	}

	public void MarkUsageRead (ExprState expr) {
		if (expr.Text != null) {
			SymbolNode sym = converter.Symbols.Lookup (expr.Text);
			// Phase 1 records a read and phase 2 a write, only for symbols that propagate.
			if (sym != null && sym.Propagates)
				sym.Phase = 1;
		}
	}

	public void MarkUsageWrite (ExprState expr) {
		if (expr.Text != null) {
			SymbolNode sym = converter.Symbols.Lookup (expr.Text);
			if (sym != null && sym.Propagates)
				sym.Phase = 2;
		}
	}

	public void AddSymbolAttribute (string name, int kind) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null)
			sym = declareLocal (name);
		// The kind token is cast straight to MemberFlags.
		sym.Update (new TypeReference ((MemberFlags)kind));
		converter.Results.AddObjectReference (sym, converter.ResolveSymbol (sym));
	}

	public void EmitSymbolUse (string name) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null)
			sym = declareLocal (name);
		converter.Results.AddObjectReference (sym, converter.ResolveSymbol (sym));
	}

	public void AssignStringValue (string varName, string className) {
		converter.Writer.RegisterLowerName (className);
		SymbolNode classSym = converter.Symbols.FindGlobal (className);
		SymbolNode sym = converter.Symbols.Lookup (varName);
		if (sym == null)
			sym = declareLocal (varName);

		sym.SetSealed (true);
		// A globally known class types the variable by its symbol. Otherwise a RegExp prog id maps
		// to the RegExp class name, and any other name is used as given.
		if (classSym == null) {
			if (ConversionHelpers.IsRegExpProgId (className))
				sym.Update (new TypeReference (ConversionHelpers.RegExpClassName ()));
			else
				sym.Update (new TypeReference (className));
		}
		else {
			sym.Update (new TypeReference (classSym));
		}

		if (sym.Propagates)
			sym.Propagate ();
	}

	public void SetConstantType (ExprState expr) {
		SymbolNode sym = lookupOrDeclare (expr.Text);
		// The type of the constant is taken from the single value popped from the result stack.
		sym.Kind = SymbolTable.KindFrozen;
		ValueNode value = converter.Results.PopNodes (1);
		sym.ResultType = value.GetTypeInfo ();
	}

	public void MarkAsLocked (ExprState expr, bool flag) {
		SymbolNode sym = converter.Symbols.Lookup (expr.Text);
		if (sym == null) {
			sym = converter.Symbols.Declare (expr.Text);
			sym.Kind = SymbolTable.KindNone;
		}
		sym.ArrayRankKnown = true;
		if (expr.IsResolved)
			converter.Results.WrapInParens ();
		sym.Update (new TypeReference (MemberFlags.Array));
	}

	public void EnterSubroutine (ExprState expr, bool flag) {
		SymbolNode sym = converter.Symbols.Lookup (expr.Text);
		if (sym == null) {
			reportError ("ErrUndefined_Subroutine", expr.Text);
			return;
		}
		converter.Symbols.PushScope (sym);
	}

	public void EnterVariableScope (string name) {
		converter.Source.ClientCodeFlag = true;
		SymbolNode sym = converter.Symbols.Lookup (name);
		// The possibly null symbol is still pushed after the error, unlike in EnterSubroutine.
		if (sym == null)
			reportError ("ErrUndefined_Variable", name);
		converter.Symbols.PushScope (sym);
	}

	public void EmitPropertyRead (string name, int kind) {
		enterAccessor (name, kind);
	}

	public void EmitPropertyWrite (string name, int kind) {
		enterAccessor (name, kind);
	}

	public void ResolveVariable (string name) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null)
			reportError ("ErrUndefined_Variable", name);
		converter.Symbols.PushScope (sym);
	}

	public void ResolveSubroutine (string name, bool flag) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null) {
			reportError ("ErrUndefined_Subroutine", name);
			return;
		}
		converter.Symbols.PushScope (sym);
	}

	public void EmitIdentifier (string name) {
		if (name.Equals ("."))
			return;

		// At global level (no current scope and depth 0), an unknown non-built-in name is declared
		// local even after an Option Explicit error. A known name is queued for the pending list.
		if (converter.Symbols.CurrentScope == null && converter.Symbols.GetDepth () == 0) {
			SymbolNode global = converter.Symbols.Lookup (name);
			if (global == null) {
				if (VbFunctionTranslator.IndexOfFunction (name) != -1)
					return;
				if (VbConstants.FindConstant (name) != -1)
					return;
				if (converter.Source.ContainsIdentifier (name))
					return;
				if (converter.Source.IsOptionExplicit)
					reportError ("ErrUndefined_Variable", name);
				declareLocal (name);
				return;
			}
			AddToPendingList (global);
			return;
		}

		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null) {
			if (VbFunctionTranslator.IndexOfFunction (name) != -1)
				return;
			if (VbConstants.FindConstant (name) != -1)
				return;
			if (converter.Source.ContainsIdentifier (name))
				return;
			if (converter.Source.IsOptionExplicit)
				reportError ("ErrUndefined_Variable", name);
			// When the current scope has no parent, the scope is popped briefly so the new name is
			// declared outside it. The name is then registered as a field.
			if (converter.Symbols.CurrentScope.Parent == null) {
				SymbolNode scope = converter.Symbols.CurrentScope;
				converter.Symbols.PopScope ();
				sym = declareLocal (name);
				converter.Symbols.PushScope (scope);
				converter.Writer.RegisterField (sym);
			}
		}
		else {
			AddToPendingList (sym);
		}
	}

	public void DeclareVariable (string name) {
		SymbolNode sym = converter.Symbols.Declare (name);
		sym.Kind = SymbolTable.KindNone;
		sym.ScopeLevel = Parser.TokenDim;
		sym.IsMarked = true;
	}

	public void DeclareArray (string name) {
		SymbolNode sym = converter.Symbols.Declare (name);
		sym.Kind = SymbolTable.KindFrozen;
		sym.ScopeLevel = Parser.TokenDim;
	}

	public void DeclareMe (string name) {
		SymbolNode sym = converter.Symbols.Declare (name);
		sym.Kind = SymbolTable.KindClosed;
		converter.Symbols.PushScope (sym);
		converter.Writer.RegisterLowerName (name);

		// Inside the class scope, a hidden "me" symbol is typed as the class and printed as "Me".
		SymbolNode me = converter.Symbols.Declare ("me");
		me.ResultType = new TypeReference (sym);
		me.Name = "Me";
		me.IsHidden = true;
	}

	/// <summary>
	/// Nothing happens unless shared is true.
	/// </summary>
	public void DeclareSharedConst (string name, bool shared) {
		if (shared) {
			SymbolNode sym = converter.Symbols.Declare (name);
			converter.Symbols.AddToCurrent (sym);
			sym.Kind = SymbolTable.KindNone;
			sym.ResultType = TypeMappings.DefaultMapping;
			sym.Propagates = true;
		}
	}

	public void DeclareClassMember (string name, bool pending) {
		SymbolNode sym = converter.Symbols.FindInCurrent (name);
		if (sym == null) {
			sym = converter.Symbols.Declare (name);
			sym.Kind = pending ? SymbolTable.KindPending : SymbolTable.KindVoid;
		}
		// An existing member is reused, but its entries and children are reset.
		sym.Entries = new ArrayList ();
		sym.FirstChild = null;
		converter.Writer.GlobalOptions (sym.Name);
		converter.Symbols.PushScope (sym);
	}

	public void DeclareProperty (string name, int kind) {
		SymbolNode owner = converter.Symbols.CurrentScope;
		// Properties are accepted only directly inside a closed-kind (class) scope.
		if (owner == null || owner.Kind != SymbolTable.KindClosed) {
			reportError ("ErrInvalid_Property", name);
			return;
		}

		SymbolNode property = null;
		PropertyAccessors accessors = null;
		if (owner.FirstChild != null)
			property = converter.Symbols.FindInCurrent (name);

		if (property == null) {
			property = converter.Symbols.Declare (name);
			// Get, Set and Let accessors of one property share this PropertyAccessors object.
			accessors = new PropertyAccessors (property);
			property.Kind = SymbolTable.KindDeferred;
		}
		else if (property.Kind != SymbolTable.KindDeferred) {
			reportError ("ErrRedefined_Property", name);
		}
		else {
			accessors = property.Context;
		}

		SymbolNode accessor = new SymbolNode (name);
		accessor.Parent = owner;
		accessor.Level = owner.Level + 1;
		accessor.Namespace = converter.Source.GetFilePath ();
		accessor.Context = accessors;

		if (kind == Parser.TokenGet) {
			// The Get accessor is pending-kind, like a function. Set and Let accessors are
			// void-kind.
			accessor.Kind = SymbolTable.KindPending;
			accessors.ReadAccessor = accessor;
		}
		else if (kind == Parser.TokenSet) {
			accessors.SecondAccessor = accessor;
			accessor.Kind = SymbolTable.KindVoid;
		}
		else {
			accessors.WriteAccessor = accessor;
			accessor.Kind = SymbolTable.KindVoid;
		}

		// The declaring token is kept as the accessor's ordinal.
		accessor.Ordinal = kind;
		converter.Symbols.PushScope (accessor);
		accessor.Entries = new ArrayList ();
		accessor.FirstChild = null;
	}

	//
	// Private Methods
	//

	private void enterAccessor (string name, int kind) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null || !sym.IsDeferred) {
			reportError ("ErrInvalid_Property", name);
			return;
		}

		SymbolNode accessor = selectAccessor (sym.Context, kind);
		if (accessor == null)
			reportError ("ErrInvalid_PropertySet", name);
		converter.Symbols.PushScope (accessor);
	}

	/// <summary>
	/// Let maps to WriteAccessor and Get to ReadAccessor. Any other token maps to SecondAccessor,
	/// matching the slots filled in DeclareProperty.
	/// </summary>
	private SymbolNode selectAccessor (PropertyAccessors accessors, int kind) {
		if (kind == Parser.TokenLet)
			return accessors.WriteAccessor;
		if (kind == Parser.TokenGet)
			return accessors.ReadAccessor;
		return accessors.SecondAccessor;
	}

	private void applyScope (SymbolNode sym, int scope) {
		if (scope == 0)
			return;

		if (scope == Parser.TokenPrivate) {
			sym.ScopeLevel = Parser.TokenPrivate;
			return;
		}

		sym.ScopeLevel = Parser.TokenPublic;
		// Any scope token other than Private and Public still makes the member public. It also
		// records it as the OwningScope of an enclosing closed-kind scope.
		if (scope != Parser.TokenPublic) {
			SymbolNode owner = converter.Symbols.CurrentScope;
			if (owner != null && owner.Kind == SymbolTable.KindClosed)
				owner.OwningScope = sym;
		}
	}

	/// <summary>
	/// Functions are tried first, then constants, then source identifiers, which are typed Int32.
	/// The first match is pushed and returns true.
	/// </summary>
	private bool pushBuiltIn (string name) {
		int index = VbFunctionTranslator.IndexOfFunction (name);
		if (index != -1) {
			context.VbFunctions.TranslateFunction (index, false);
			return true;
		}
		index = VbConstants.FindConstant (name);
		if (index != -1) {
			converter.Results.AddText (VbConstants.GetConstantText (index), VbConstants.GetConstantKind (index));
			return true;
		}
		if (converter.Source.ContainsIdentifier (name)) {
			converter.Results.AddText (converter.Source.ResolveIdentifier (name), TypeMappings.Int32Mapping);
			return true;
		}
		return false;
	}

	private SymbolNode lookupOrDeclare (string name) {
		SymbolNode sym = converter.Symbols.Lookup (name);
		if (sym == null)
			sym = converter.Symbols.Declare (name);
		return sym;
	}

	private SymbolNode declareLocal (string name) {
		SymbolNode sym = converter.Symbols.Declare (name);
		// ScopeLevel 0 means the local has no scope keyword.
		sym.ScopeLevel = 0;
		sym.Kind = SymbolTable.KindNone;
		return sym;
	}

	private void reportError (string key, string name) {
		// The name is the only argument formatted into the message.
		converter.ReportError (ResourceLookup.GetFormattedString (key, new object[] { name }));
	}
}
