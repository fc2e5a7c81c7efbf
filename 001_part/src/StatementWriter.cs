/*
 * Turns parser callbacks for declarations, procedures, classes, properties and name uses into C#
 * text and symbol-table updates. Each method looks names up in the converter's Symbols table, and
 * several declare them on demand. Output goes three ways: member lines or statement text through
 * BodyWriter, or text and object references pushed onto CurrentFrame for the expression being
 * built. The begin methods push a symbol scope and a fresh TypeDescriptor onto ScopeStack and save
 * indentation; EmitEndSubroutine and EmitEndBlock pop both again. An unknown name is tried in a
 * fixed order (VB function table, VB constant table, identifiers known to the source), and some
 * methods then declare it implicitly.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
/// <summary>
/// Holds no state of its own beyond the parser that created it and that parser's Host converter;
/// symbol, output and source state all live on the converter.
/// </summary>
public class StatementWriter {
    /// <summary>
    /// Taken from the owning parser's Host in the constructor; the emit methods reach Symbols,
    /// BodyWriter, CurrentFrame and Source through it.
    /// </summary>
    private PageConverter2 converter;

    /// <summary>
    /// Used only to reach the parser's Expressions and ConstantResolver, when a name turns out to
    /// be a VB function or a VB constant.
    /// </summary>
    private ParserBase parser = null;

    /// <summary>
    /// Both fields come from the same owner, so the converter written to is the one that owner
    /// parser drives.
    /// </summary>
    public StatementWriter(ParserBase owner) {
        parser = owner;
        converter = owner.Host;
    }
    /// <summary>
    /// Sets the flag on the current source that makes EmitBareIdentifier report undeclared names as
    /// ErrUndefined_Variable. At top level those names are still declared after the report.
    /// </summary>
    public void EnableOptionExplicit() {
        converter.Source.IsOptionExplicit = true;
    }

    /// <summary>
    /// Records a symbol in the source's Cache list only when the source is an included file and the
    /// symbol's Namespace is set and differs from this source's file path. A symbol with a null
    /// Namespace is skipped. The list is created on first use, and the Contains check keeps each
    /// symbol in it once.
    /// </summary>
    public void TrackReference(SymbolNode symbol) {
        if (converter.Source.IsIncluded && symbol.Namespace != null && !symbol.Namespace.Equals(converter.Source.GetFilePath())) {
            if (converter.Source.Cache == null) {
                converter.Source.Cache = new ArrayList();
            }
            if (!converter.Source.Cache.Contains(symbol)) {
                converter.Source.Cache.Add(symbol);
            }
        }
    }

    /// <summary>
    /// For a Dim of a known symbol, BodyWriter.TryAddToSection is tried first; when it accepts the
    /// symbol nothing is written here. Otherwise one member line is built from modifier, C# type,
    /// array brackets when the rank is known, name and default. For example a Public symbol of rank
    /// 2 becomes "public &lt;type&gt;[,] &lt;name&gt;&lt;default&gt;;".
    /// </summary>
    public void EmitDeclaration(int scope, string name) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (scope == Parser2.TokenDim && symbol != null && converter.BodyWriter.TryAddToSection(symbol)) {
            return;
        }
        string text = null;
        text = GetAccessModifier(scope);
        // A name missing from the symbol table is declared as an object without a default.
        text += AspxCodeBuilder.GetCSharpType(symbol != null ? symbol.ResultType : null);
        if (symbol != null && symbol.IsArrayKnown()) {
            text += ValueConverter.BuildArrayBrackets(symbol.ArrayRank);
        }
        // The symbol's own Name is written when lookup succeeded; the raw name passed in is used
        // only when it failed.
        text = text + " " + (symbol != null ? symbol.Name : name);
        // An unknown name gets no default, so its line ends straight after the name with the
        // semicolon.
        if (symbol != null)
            text += AspxCodeBuilder.GetDefaultValue(symbol);
        text += ";\r\n";
        converter.BodyWriter.WriteMemberLine(text);
    }

    /// <summary>
    /// Returns the modifier with a trailing space so it can be prefixed to the type directly. Dim,
    /// and any token other than Public or Private, give an empty string, leaving C#'s default
    /// accessibility.
    /// </summary>
    private string GetAccessModifier(int scope) {
        if (scope == Parser2.TokenDim) {
            return "";
        }
        if (scope == Parser2.TokenPublic) {
            return "public ";
        }
        if (scope == Parser2.TokenPrivate) {
            return "private ";
        }
        return "";
    }

    /// <summary>
    /// Unlike EmitDeclaration, this needs expr.Text to be in the symbol table, and it writes array
    /// brackets from ArrayRank whether or not the rank is known. A resolved expression gets an
    /// allocation whose bounds come from CurrentFrame.BuildIndexList(); otherwise the field is
    /// initialised to null.
    /// </summary>
    public void EmitFieldDeclaration(int scope, ExprState expr) {
        string text = null;
        text = GetAccessModifier(scope);
        SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
        string text2 = AspxCodeBuilder.GetCSharpType(symbol.ResultType);
        text += text2;
        text = text + ValueConverter.BuildArrayBrackets(symbol.ArrayRank) + " ";
        text += symbol.Name;
        if (expr.IsResolved) {
            // text2 is reused so the element type after "new" is the same type text as in the
            // declaration.
            text = text + " = new " + text2 + converter.CurrentFrame.BuildIndexList();
        } else {
            text += " = null";
        }
        converter.BodyWriter.WriteMemberLine(text + ";\r\n");
    }

    /// <summary>
    /// Writes a statement of the form "&lt;indent&gt;&lt;name&gt; = new
    /// &lt;type&gt;&lt;bounds&gt;;" into the body output. Before that it declares the symbol if it
    /// is missing, registers it as a member, marks it and records its rank. A symbol with no type
    /// gets TypeMappings.DefaultMapping so GetCSharpType has a type to print. An exception anywhere
    /// before WriteOutput is caught and discarded, and no statement is written.
    /// </summary>
    public void EmitArrayAllocation(ExprState expr) {
        try {
            SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
            if (symbol == null) {
                symbol = converter.Symbols.Declare(expr.Text);
            }
            converter.BodyWriter.RegisterMember(symbol);
            symbol.IsMarked = true;
            // PeekScope() is read once here. Its result sets both the recorded rank and the bounds
            // BuildIndexList() writes next.
            int num = converter.CurrentFrame.PeekScope();
            symbol.ArrayRank = num;
            if (symbol.ResultType == null) {
                symbol.ResultType = TypeMappings.DefaultMapping;
            }
            string text = converter.Indent;
            string text2 = text;
            // The string[] is held through an object[] variable, so string.Concat(object[]) joins
            // the five parts in order: indent, name, " = new ", type text, bounds.
            object[] array = new string[5]
            {
                text2,
                symbol.Name,
                " = new ",
                AspxCodeBuilder.GetCSharpType(symbol.ResultType),
                converter.CurrentFrame.BuildIndexList()
            };
            text = string.Concat(array);
            text += ";\r\n";
            converter.BodyWriter.WriteOutput(text);
        } catch {
        }
    }

    public void EmitRedimPreserve(ExprState expr) {
        try {
            SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
            if (symbol == null) {
                symbol = converter.Symbols.Declare(expr.Text);
            }
            converter.BodyWriter.RegisterMember(symbol);
            // PeekScope() is called for its effect on the frame even though the rank is discarded.
            // Skipping it would leave BuildIndexList() reading the wrong state.
            converter.CurrentFrame.PeekScope();
            string text = converter.Indent + "//TODO Redim Preserve not supported.\r\n";
            converter.BodyWriter.WriteOutput(text);
            string text2 = converter.Indent;
            string text3 = text2;
            object[] array = new string[5]
            {
                text3,
                symbol.Name,
                " = new ",
                AspxCodeBuilder.GetCSharpType(symbol.ResultType),
                converter.CurrentFrame.BuildIndexList()
            };
            text2 = string.Concat(array);
            text2 += ";\r\n";
            converter.BodyWriter.WriteOutput(text2);
        } catch {
        }
    }

    /// <summary>
    /// Pops exactly one value node from the current frame, so the constant's value expression must
    /// have been pushed just before. Writes "const &lt;type&gt; &lt;name&gt; = &lt;value&gt;;" as a
    /// member line. For a known symbol its stored type and Name are used; otherwise the value
    /// node's type and the raw name are used.
    /// </summary>
    public void EmitConstant(string name) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        ValueNode node = converter.CurrentFrame.PopNodes(1);
        // A name missing from the symbol table takes the value's own type.
        string text = "const " + AspxCodeBuilder.GetCSharpType(symbol != null ? symbol.ResultType : node.GetTypeInfo()) + " ";
        if (symbol != null) {
            text += symbol.Name;
            text = text + " = " + node.GetText();
        } else {
            text += name;
            text = text + " = " + node.GetText();
        }
        text += ";\r\n";
        converter.BodyWriter.WriteMemberLine(text);
    }

    /// <summary>
    /// Resolves a name used inside an expression. An unknown name is tried in order as a VB
    /// function (converted as a call), a VB constant, and an identifier known to the source. If
    /// none matches, nothing is pushed. A known symbol is pushed as a call or as an object
    /// reference, unless skip is set.
    /// </summary>
    public void EmitVariableReference(string name, bool skip) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null) {
            // FindFunctionIndex gives -1 for a name outside the VB function table; any other index
            // is handed to the expression converter.
            int num = VbFunctionConverter.FindFunctionIndex(name);
            if (num != -1) {
                parser.Expressions.ConvertFunctionCall(num, false);
                return;
            }
            if (VbConstantResolver.IsVbConstant(name)) {
                parser.ConstantResolver.ResolveConstant(name);
                return;
            }
            if (converter.Source.ContainsIdentifier(name)) {
                name = converter.Source.ResolveIdentifier(name);
                string typeName = null;
                // Everything before the last dot becomes the reference's type name. For example
                // "Lib.Module.Item" has its last dot at index 10, giving "Lib.Module". The
                // resolved name must contain a dot: with none, LastIndexOf returns -1 and
                // Substring throws.
                int num2 = name.LastIndexOf(".");
                typeName = name.Substring(0, num2);
                converter.CurrentFrame.AddText(name, new TypeReference(typeName));
                return;
            }
        }
        if (!skip && symbol != null) {
            // KindPending is the kind DeclareProcedure gives functions and DeclareProperty gives
            // Get accessors. Such a symbol named outside its own body is emitted as a call with
            // empty parentheses. While it is the current scope, it goes to the object-reference
            // branch instead.
            if (symbol.Kind == SymbolTable.KindPending && symbol != converter.Symbols.CurrentScope) {
                converter.CurrentFrame.AddText(converter.ResolveReference(symbol) + "()");
            } else {
                // Registration with BodyWriter happens only on this object-reference path, not for
                // the call path above.
                converter.BodyWriter.RegisterMember(symbol);
                converter.CurrentFrame.AddObjectReference(symbol, converter.ResolveReference(symbol));
            }
        }
    }

    /// <summary>
    /// Passes access 0, which leaves the symbol's ScopeLevel untouched.
    /// </summary>
    public void EmitBeginSubroutine(ExprState expr, bool isFunction) {
        this.EmitBeginSubroutine(expr, isFunction, 0);
    }

    /// <summary>
    /// Opens a procedure body. If the symbol is missing, ErrUndefined_Subroutine is reported and
    /// nothing else happens. Otherwise it attaches a new MemberWriter2 section, applies the access
    /// token, pushes the symbol scope, saves indentation, calls Begin, and finally pushes a fresh
    /// TypeDescriptor. EmitEndSubroutine pops the scope, detaches the section and pops the
    /// descriptor.
    /// </summary>
    public void EmitBeginSubroutine(ExprState expr, bool isFunction, int access) {
        SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
        if (symbol == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Subroutine", new object[] { expr.Text }));
            return;
        }
        // The reference count already gathered on the symbol's sub object is read before the new
        // section replaces it, and copied onto the section once the scope is pushed. It stays 0
        // when there is no sub object.
        int num = 0;
        if (symbol.sub != null) {
            num = symbol.sub.ReferenceCount;
        }
        MemberWriter2 section = new MemberWriter2(symbol);
        converter.BodyWriter.AttachSection(section);
        // Private is stored as given. Any other nonzero token makes the symbol Public. A token
        // that is neither Private nor Public also sets the enclosing class scope's OwningScope
        // (when that scope is KindClosed) to this symbol. A plain Public token only sets
        // ScopeLevel.
        if (access != 0) {
            if (access != Parser2.TokenPrivate) {
                symbol.ScopeLevel = Parser2.TokenPublic;
                if (access != Parser2.TokenPublic) {
                    SymbolNode current = converter.Symbols.CurrentScope;
                    if (current != null && current.Kind == SymbolTable.KindClosed) {
                        current.OwningScope = symbol;
                    }
                }
            } else {
                symbol.ScopeLevel = access;
            }
        }
        converter.Symbols.PushScope(symbol);
        converter.SaveIndent();
        converter.Begin();
        section.ReferenceCount = num;
        // Members of a class get a second Begin, unless the source flag StopsLookup suppresses it.
        if (symbol.Parent != null && symbol.Parent.Kind == SymbolTable.KindClosed && !converter.Source.StopsLookup) {
            converter.Begin();
        }
        // Each begun procedure gets its own TypeDescriptor on ScopeStack, which the matching end
        // pops.
        converter.ScopeStack.Push(new TypeDescriptor());
    }

    /// <summary>
    /// Undoes EmitBeginSubroutine: it pops the symbol scope, detaches the current section, pops the
    /// ScopeStack entry and calls End, then saves and restores indentation in that order.
    /// </summary>
    public void EmitEndSubroutine(bool isFunction) {
        converter.Symbols.PopScope();
        converter.BodyWriter.DetachSection();
        converter.ScopeStack.Pop();
        converter.End();
        converter.SaveIndent();
        converter.RestoreIndent();
    }

    /// <summary>
    /// Opens a class block. A new AspxCodeBuilder is added as a nested page, the class symbol is
    /// pushed as the scope, and the builder is stored as the symbol's Converter, taking over the
    /// IsReady flag of any builder stored there before. The symbol must exist. If it is not
    /// KindClosed, ErrRedefined_Name is reported, but the block still opens.
    /// </summary>
    public void EmitBeginBlock(string name) {
        AspxCodeBuilder builder = new AspxCodeBuilder(converter);
        converter.BodyWriter.AddNestedPage(builder);
        SymbolNode symbol = converter.Symbols.Lookup(name);
        converter.Symbols.PushScope(symbol);
        if (symbol.Kind != SymbolTable.KindClosed) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrRedefined_Name", new object[] { name }));
        }
        builder.Assign(symbol.Name);
        if (symbol.Converter != null) {
            builder.IsReady = symbol.Converter.IsReady;
        }
        symbol.Converter = builder;
        // When the build context is ready and classes are not embedded, the builder's Value
        // becomes the relative namespace, a dot, and the root folder's file name without
        // extension. It is just that file name when the namespace is null or blank. For example "
        // App " with "site/Orders.asp" gives "App.Orders". That value is also added to the
        // source's identifiers.
        if (BuildContext.IsReady) {
            string text = converter.Source.GetRelativeNamespace();
            if (!BuildContext.classEmbedIn) {
                if (text == null || text.Trim().Length == 0) {
                    builder.Value = Path.GetFileNameWithoutExtension(converter.Source.GetRootFolder());
                } else {
                    builder.Value = text.Trim() + "." + Path.GetFileNameWithoutExtension(converter.Source.GetRootFolder());
                }
                converter.Source.AddIdentifier(builder.Value);
            }
        }
        converter.SaveIndent();
        converter.ScopeStack.Push(new TypeDescriptor());
    }

    /// <summary>
    /// Closes what EmitBeginBlock opened: it clears the body writer's parent, then pops the symbol
    /// scope and the ScopeStack entry. No End is called, and the begin called no Begin.
    /// </summary>
    public void EmitEndBlock() {
        converter.BodyWriter.ClearParent();
        converter.Symbols.PopScope();
        converter.ScopeStack.Pop();
        converter.SaveIndent();
    }

    /// <summary>
    /// Passes access 0, which leaves the property symbol's ScopeLevel untouched.
    /// </summary>
    public void EmitPropertyAccess(string name, int kind) {
        this.EmitPropertyAccess(name, kind, 0);
    }

    /// <summary>
    /// Opens one accessor body of a property. The symbol must exist with IsDeferred set; otherwise
    /// ErrInvalid_Property is reported and nothing opens. The kind token picks the accessor: Let
    /// gives WriteAccessor, Get gives ReadAccessor, and any other token gives SecondAccessor. A
    /// missing accessor is reported the same way.
    /// </summary>
    public void EmitPropertyAccess(string name, int kind, int access) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null || !symbol.IsDeferred) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Property", new object[] { name }));
            return;
        }
        PropertyAccessors accessors = symbol.Context;
        SymbolNode target = null;
        target = ((kind == Parser2.TokenLet) ? accessors.WriteAccessor : ((kind != Parser2.TokenGet) ? accessors.SecondAccessor : accessors.ReadAccessor));
        if (target == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Property", new object[] { name }));
            return;
        }
        // Access is applied to the property symbol, not to the chosen accessor, with the same
        // rules as in EmitBeginSubroutine.
        if (access != 0) {
            if (access != Parser2.TokenPrivate) {
                symbol.ScopeLevel = Parser2.TokenPublic;
                if (access != Parser2.TokenPublic) {
                    SymbolNode current = converter.Symbols.CurrentScope;
                    if (current != null && current.Kind == SymbolTable.KindClosed) {
                        current.OwningScope = symbol;
                    }
                }
            } else {
                symbol.ScopeLevel = access;
            }
        }
        int num = 0;
        if (target.sub != null) {
            num = target.sub.ReferenceCount;
        }
        MemberWriter2 section = new MemberWriter2(target);
        converter.BodyWriter.AttachSection(section);
        // Begin runs twice here, and the accessor scope is pushed after indentation is set up;
        // EmitBeginSubroutine pushes the scope before its Begin.
        converter.SaveIndent();
        converter.Begin();
        converter.Begin();
        converter.Symbols.PushScope(target);
        section.ReferenceCount = num;
        converter.ScopeStack.Push(new TypeDescriptor());
    }

    /// <summary>
    /// Any use of "err", in any letter case, adds Microsoft.VisualBasic to the current page's
    /// identifiers before resolution. Unknown names go through the same chain as in
    /// EmitVariableReference. A known symbol is pushed as an object reference, never as a call, and
    /// is not registered with BodyWriter. skip only suppresses known symbols.
    /// </summary>
    public void EmitIdentifierRef(string name, bool skip) {
        if (name.ToLower().Equals("err")) {
            BuildContext.CurrentPage.AddIdentifier("Microsoft.VisualBasic");
        }
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol != null) {
            if (skip) {
                return;
            }
        } else {
            int num = VbFunctionConverter.FindFunctionIndex(name);
            if (num != -1) {
                parser.Expressions.ConvertFunctionCall(num, false);
                return;
            }
            if (VbConstantResolver.IsVbConstant(name)) {
                parser.ConstantResolver.ResolveConstant(name);
                return;
            }
            if (converter.Source.ContainsIdentifier(name)) {
                name = converter.Source.ResolveIdentifier(name);
                string typeName = null;
                int num2 = name.LastIndexOf(".");
                typeName = name.Substring(0, num2);
                converter.CurrentFrame.AddText(name, new TypeReference(typeName));
                return;
            }
        }
        if (symbol != null) {
            converter.CurrentFrame.AddObjectReference(symbol, converter.ResolveReference(symbol));
        }
    }

    /// <summary>
    /// Ignores its argument; it writes no text and changes no state.
    /// </summary>
    public void EmitNoOp(string name) {
    }

    /// <summary>
    /// Uses the same chain as EmitIdentifierRef, but skip returns before any lookup. A name that
    /// matches nothing is declared on the spot with ScopeLevel 0 and KindNone, then pushed as an
    /// object reference. Any exception is logged in full and turned into a warning that names the
    /// identifier, so one bad name does not stop the conversion.
    /// </summary>
    public void EmitNameReference(string name, bool skip) {
        try {
            SymbolNode symbol = null;
            if (skip) {
                return;
            }
            symbol = converter.Symbols.Lookup(name);
            if (symbol == null) {
                int num = VbFunctionConverter.FindFunctionIndex(name);
                if (num != -1) {
                    parser.Expressions.ConvertFunctionCall(num, false);
                    return;
                }
                if (VbConstantResolver.IsVbConstant(name)) {
                    parser.ConstantResolver.ResolveConstant(name);
                    return;
                }
                if (converter.Source.ContainsIdentifier(name)) {
                    name = converter.Source.ResolveIdentifier(name);
                    string typeName = null;
                    int num2 = name.LastIndexOf(".");
                    typeName = name.Substring(0, num2);
                    converter.CurrentFrame.AddText(name, new TypeReference(typeName));
                    return;
                }
                symbol = converter.Symbols.Declare(name);
                symbol.ScopeLevel = 0;
                symbol.Kind = SymbolTable.KindNone;
            }
            if (symbol != null) {
                converter.CurrentFrame.AddObjectReference(symbol, converter.ResolveReference(symbol));
            }
        } catch (Exception ex) {
            BuildContext.WriteLog(ex.ToString());
            converter.ReportWarning(name + "  error ");
        }
    }

    /// <summary>
    /// Acts only when Text is not null and the symbol exists with Propagates set. MarkAsWritten
    /// sets Phase to 2 under the same conditions, and each call simply overwrites Phase, so the
    /// later call decides.
    /// </summary>
    public void MarkAsReferenced(ExprState expr) {
        if (expr.Text != null) {
            SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
            if (symbol != null && symbol.Propagates) {
                symbol.Phase = 1;
            }
        }
    }

    public void MarkAsWritten(ExprState expr) {
        if (expr.Text != null) {
            SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
            if (symbol != null && symbol.Propagates) {
                symbol.Phase = 2;
            }
        }
    }

    /// <summary>
    /// Declares an unknown name with ScopeLevel 0 and KindNone and pushes it as an object
    /// reference. Unlike the other reference methods, it does not try the VB function, constant or
    /// source identifier tables first.
    /// </summary>
    public void BuiltinCheck(string name) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null) {
            symbol = converter.Symbols.Declare(name);
            symbol.ScopeLevel = 0;
            symbol.Kind = SymbolTable.KindNone;
        }
        if (symbol != null) {
            converter.CurrentFrame.AddObjectReference(symbol, converter.ResolveReference(symbol));
        }
    }

    /// <summary>
    /// Types a variable as className. The class name is recorded through BodyWriter.RecordLower,
    /// the variable is declared if needed (ScopeLevel 0, KindNone) and sealed. A class found by
    /// FindGlobal gives a TypeReference tied to that symbol. Otherwise the name is used as text,
    /// except that a RegExp ProgID maps to ConversionHelpers.RegExpClassName(). Propagate() runs
    /// only for symbols with Propagates set.
    /// </summary>
    public void EmitAssignment(string name, string className) {
        converter.BodyWriter.RecordLower(className);
        SymbolNode classSymbol = converter.Symbols.FindGlobal(className);
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null) {
            symbol = converter.Symbols.Declare(name);
            symbol.ScopeLevel = 0;
            symbol.Kind = SymbolTable.KindNone;
        }
        symbol.SetSealed(true);
        if (classSymbol == null) {
            if (ConversionHelpers.IsRegExpProgId(className)) {
                symbol.Update(new TypeReference(ConversionHelpers.RegExpClassName()));
            } else {
                symbol.Update(new TypeReference(className));
            }
        } else {
            symbol.Update(new TypeReference(classSymbol));
        }
        if (symbol.Propagates) {
            symbol.Propagate();
        }
    }

    /// <summary>
    /// Pops one value node and takes only its type as the symbol's ResultType, discarding the
    /// node's text. The symbol, declared here if missing, becomes KindFrozen.
    /// </summary>
    public void SetArrayType(ExprState expr) {
        SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
        if (symbol == null) {
            symbol = converter.Symbols.Declare(expr.Text);
        }
        symbol.Kind = SymbolTable.KindFrozen;
        ValueNode node = converter.CurrentFrame.PopNodes(1);
        symbol.ResultType = node.GetTypeInfo();
    }

    /// <summary>
    /// Declares the symbol if needed and marks its rank as known, taking the rank from
    /// CurrentFrame.PeekScope(). Its type is then updated to an array of Variant.
    /// </summary>
    public void EmitDimDeclaration(ExprState expr, bool preserve) {
        SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
        if (symbol == null) {
            symbol = converter.Symbols.Declare(expr.Text);
            symbol.Kind = SymbolTable.KindNone;
        }
        symbol.ArrayRankKnown = true;
        symbol.ArrayRank = converter.CurrentFrame.PeekScope();
        // WrapInParens() consumes the bounds expression only when it was resolved, so the frame stays
        // balanced for the next statement.
        if (expr.IsResolved) {
            converter.CurrentFrame.WrapInParens();
        }
        symbol.Update(TypeReference.ArrayOf(MemberFlags.Variant));
    }

    /// <summary>
    /// Pushes the subroutine's scope only when it is found. Otherwise it reports
    /// ErrUndefined_Subroutine and pushes nothing.
    /// </summary>
    public void EmitGoSubCall(ExprState expr, bool isFunction) {
        SymbolNode symbol = converter.Symbols.Lookup(expr.Text);
        if (symbol == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Subroutine", new object[] { expr.Text }));
        } else {
            converter.Symbols.PushScope(symbol);
        }
    }

    /// <summary>
    /// ClientCodeFlag is set on the source before the lookup, so it is set even when the variable
    /// is undefined.
    /// </summary>
    public void EmitVariableAccess(string name) {
        converter.Source.ClientCodeFlag = true;
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { name }));
        } else {
            converter.Symbols.PushScope(symbol);
        }
    }

    /// <summary>
    /// Selects an accessor the same way as EmitPropertyAccess and pushes it as the scope. No
    /// section, indentation or TypeDescriptor is opened. A missing accessor is reported as
    /// ErrInvalid_PropertySet.
    /// </summary>
    public void EmitPropertyLet(string name, int kind) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null || !symbol.IsDeferred) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Property", new object[] { name }));
            return;
        }
        PropertyAccessors accessors = symbol.Context;
        SymbolNode target = null;
        target = ((kind == Parser2.TokenLet) ? accessors.WriteAccessor : ((kind != Parser2.TokenGet) ? accessors.SecondAccessor : accessors.ReadAccessor));
        if (target == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_PropertySet", new object[] { name }));
        }
        converter.Symbols.PushScope(target);
    }

    /// <summary>
    /// Works like EmitPropertyLet. For Let, and for any token other than Get, the accessor's last
    /// Entries item is renamed to "value" and given the property's ResultType, which matches the
    /// implicit parameter name of a C# setter. Get leaves the entries untouched.
    /// </summary>
    public void EmitPropertySetter(string name, int kind) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null || !symbol.IsDeferred) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Property", new object[] { name }));
            return;
        }
        PropertyAccessors accessors = symbol.Context;
        SymbolNode target = null;
        SymbolNode valueParam = null;
        if (kind == Parser2.TokenLet) {
            target = accessors.WriteAccessor;
            // Only the last entry is renamed; an accessor with no entries is left as it is.
            if (target.Entries.Count > 0) {
                valueParam = (SymbolNode)target.Entries[target.Entries.Count - 1];
                valueParam.Name = "value";
                valueParam.ResultType = symbol.ResultType;
            }
        } else if (kind == Parser2.TokenGet) {
            target = accessors.ReadAccessor;
        } else {
            target = accessors.SecondAccessor;
            if (target.Entries.Count > 0) {
                valueParam = (SymbolNode)target.Entries[target.Entries.Count - 1];
                valueParam.Name = "value";
                valueParam.ResultType = symbol.ResultType;
            }
        }
        if (target == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_PropertySet", new object[] { name }));
        }
        converter.Symbols.PushScope(target);
    }

    public void EmitVariableRef(string name) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { name }));
        }
        converter.Symbols.PushScope(symbol);
    }

    /// <summary>
    /// Behaves as EmitGoSubCall, but takes the name as a plain string.
    /// </summary>
    public void EmitSubroutineRef(string name, bool isFunction) {
        SymbolNode symbol = converter.Symbols.Lookup(name);
        if (symbol == null) {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Subroutine", new object[] { name }));
        } else {
            converter.Symbols.PushScope(symbol);
        }
    }

    /// <summary>
    /// Handles a bare name. A lone "." is ignored, and so is an unknown name that is a VB function,
    /// a VB constant or a source identifier. A known name is passed to TrackReference. Any other
    /// unknown name is reported when IsOptionExplicit is set, and is then declared where that is
    /// allowed.
    /// </summary>
    public void EmitBareIdentifier(string name) {
        if (name.Equals(".")) {
            return;
        }
        // At top level with no open scope, an unknown name is declared on the spot. The error is
        // reported only when the source's IsOptionExplicit is set.
        if (converter.Symbols.CurrentScope == null && converter.Symbols.GetDepth() == 0) {
            SymbolNode symbol = converter.Symbols.Lookup(name);
            if (symbol == null) {
                int num = VbFunctionConverter.FindFunctionIndex(name);
                if (num != -1) {
                    return;
                }
                if (VbConstantResolver.IsVbConstant(name)) {
                    return;
                }
                if (converter.Source.ContainsIdentifier(name)) {
                    return;
                }
                if (converter.Source.IsOptionExplicit) {
                    converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { name }));
                }
                symbol = converter.Symbols.Declare(name);
                symbol.ScopeLevel = 0;
                symbol.Kind = SymbolTable.KindNone;
            } else {
                TrackReference(symbol);
            }
        } else {
            SymbolNode symbol = converter.Symbols.Lookup(name);
            if (symbol == null) {
                int num2 = VbFunctionConverter.FindFunctionIndex(name);
                if (num2 != -1) {
                    return;
                }
                if (VbConstantResolver.IsVbConstant(name)) {
                    return;
                }
                if (converter.Source.ContainsIdentifier(name)) {
                    return;
                }
                if (converter.Source.IsOptionExplicit) {
                    converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { name }));
                }
                // When the current scope has no Parent, the new name is declared one level out.
                // The scope is popped, the name declared with ScopeLevel 0 and KindNone, the same
                // scope pushed back, and the symbol registered as a member. Under a scope that has
                // a Parent, the name is reported under IsOptionExplicit but not declared.
                if (converter.Symbols.CurrentScope.Parent == null) {
                    SymbolNode current = converter.Symbols.CurrentScope;
                    converter.Symbols.PopScope();
                    symbol = converter.Symbols.Declare(name);
                    symbol.ScopeLevel = 0;
                    symbol.Kind = SymbolTable.KindNone;
                    converter.Symbols.PushScope(current);
                    converter.BodyWriter.RegisterMember(symbol);
                    return;
                }
            } else {
                TrackReference(symbol);
            }
        }
    }

    /// <summary>
    /// Declares a marked Dim symbol of KindNone in the current scope, writing no text.
    /// </summary>
    public void DeclareHiddenVariable(string name) {
        SymbolNode symbol = converter.Symbols.Declare(name);
        symbol.Kind = SymbolTable.KindNone;
        symbol.ScopeLevel = Parser2.TokenDim;
        symbol.IsMarked = true;
    }

    /// <summary>
    /// Declares a Dim symbol of KindFrozen, the kind SetArrayType also sets, with no rank or type
    /// assigned.
    /// </summary>
    public void DeclareArrayField(string name) {
        SymbolNode symbol = converter.Symbols.Declare(name);
        symbol.Kind = SymbolTable.KindFrozen;
        symbol.ScopeLevel = Parser2.TokenDim;
    }

    /// <summary>
    /// Declares a class symbol as KindClosed, the kind EmitBeginBlock and DeclareProperty check
    /// for, and pushes it so later declarations land inside it. Inside it, a hidden symbol is
    /// declared under "me", then given the Name "this" and typed as the class.
    /// </summary>
    public void DeclareClassInstance(string name) {
        SymbolNode symbol = converter.Symbols.Declare(name);
        symbol.Kind = SymbolTable.KindClosed;
        converter.Symbols.PushScope(symbol);
        converter.BodyWriter.RecordLower(name);
        SymbolNode self = converter.Symbols.Declare("me");
        self.Name = "this";
        self.ResultType = new TypeReference(symbol);
        self.IsHidden = true;
    }

    /// <summary>
    /// Does nothing unless declare is true. Otherwise it declares the name, adds it to the current
    /// scope explicitly, and makes it a KindNone symbol of the default type with Propagates set, so
    /// MarkAsReferenced, MarkAsWritten and EmitAssignment act on it.
    /// </summary>
    public void DeclareDefaultInstance(string name, bool declare) {
        if (!declare) {
            return;
        }
        SymbolNode symbol = converter.Symbols.Declare(name);
        converter.Symbols.AddToCurrent(symbol);
        symbol.Kind = SymbolTable.KindNone;
        symbol.ResultType = TypeMappings.DefaultMapping;
        symbol.Propagates = true;
    }

    /// <summary>
    /// Reuses a symbol already declared in the current scope, or declares one: KindPending for a
    /// function, KindVoid otherwise. Entries and FirstChild are reset on every call, so a repeated
    /// declaration starts with an empty list. The procedure's scope is pushed last, so later
    /// declarations go into it.
    /// </summary>
    public void DeclareProcedure(string name, bool isFunction) {
        SymbolNode symbol = converter.Symbols.FindInCurrent(name);
        if (symbol == null) {
            symbol = converter.Symbols.Declare(name);
            symbol.Kind = (isFunction ? SymbolTable.KindPending : SymbolTable.KindVoid);
        }
        symbol.Entries = new ArrayList();
        symbol.FirstChild = null;
        converter.BodyWriter.CompilerOptions(symbol.Name);
        converter.Symbols.PushScope(symbol);
    }

    /// <summary>
    /// Valid only when the current scope is a class (KindClosed); elsewhere ErrInvalid_Property is
    /// reported and no scope is pushed. The first accessor of a name creates a KindDeferred
    /// property symbol with a PropertyAccessors holder, and later accessors reuse that holder. Each
    /// call builds a new accessor symbol one level below the class, records the source's file path
    /// as its Namespace, stores it in the holder slot for its kind, and pushes it as the scope.
    /// </summary>
    public void DeclareProperty(string name, int kind) {
        int num = kind;
        SymbolNode current = converter.Symbols.CurrentScope;
        SymbolNode symbol = null;
        PropertyAccessors accessors = null;
        if (current != null && current.Kind == SymbolTable.KindClosed) {
            symbol = converter.Symbols.FindInCurrent(name);
            if (symbol == null) {
                symbol = converter.Symbols.Declare(name);
                accessors = new PropertyAccessors(symbol);
                symbol.Kind = SymbolTable.KindDeferred;
            } else if (symbol.Kind != SymbolTable.KindDeferred) {
                // A member of the same name that is not a property is reported as
                // ErrRedefined_Property.
                converter.ReportError(ResourceLookup.GetFormattedString("ErrRedefined_Property", new object[] { name }));
            } else {
                accessors = symbol.Context;
            }
            SymbolNode accessor = new SymbolNode(name);
            accessor.Namespace = converter.Source.GetFilePath();
            accessor.Parent = current;
            accessor.Level = current.Level + 1;
            accessor.Context = accessors;
            // Get is made KindPending, as functions are in DeclareProcedure, so
            // EmitVariableReference emits it as a call. Set fills SecondAccessor, and any other
            // token fills WriteAccessor, both as KindVoid. Ordinal keeps the token itself.
            if (num == Parser2.TokenGet) {
                accessor.Kind = SymbolTable.KindPending;
                accessors.ReadAccessor = accessor;
            } else if (num == Parser2.TokenSet) {
                accessors.SecondAccessor = accessor;
                accessor.Kind = SymbolTable.KindVoid;
            } else {
                accessors.WriteAccessor = accessor;
                accessor.Kind = SymbolTable.KindVoid;
            }
            accessor.Ordinal = num;
            converter.Symbols.PushScope(accessor);
            accessor.Entries = new ArrayList();
            accessor.FirstChild = null;
        } else {
            converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Property", new object[] { name }));
        }
    }
}
