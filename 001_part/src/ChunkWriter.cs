/*
 * Turns parsed statement and expression events into lines of the converted program, and keeps type
 * information moving through the symbol table as it goes. Expression methods take operand nodes
 * from m_converter.Results through PopNodes, PopScope or DetachNodes, look names up in
 * m_converter.Symbols, update symbol and parameter types, and put the combined text back with
 * AddText. Statement methods take their operands the same way and write whole lines through
 * m_converter.Writer at the current Indent. Block openers push an integer-tagged TypeDescriptor
 * onto m_converter.ScopeStack and call Begin, and the matching closer pops and checks that tag and
 * calls End. Names not in the symbol table are tried against the built-in function table, or else
 * are written as they stand and reported as errors.
 */
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// Holds no output state of its own. Every write goes through m_converter, and built-in function
/// translation goes through m_context.
/// </summary>
public class ChunkWriter
{

	/// <summary>
	/// The converter starts as the context's CodeContext. SetContext can replace it later, and
	/// every method after that writes to the new converter.
	/// </summary>
	public ChunkWriter(TranslationContext context)
	{
		this.m_context = context;
		m_converter = context.CodeContext;
	}

	/// <summary>
	/// Redirects all later reads of Results, Symbols, ScopeStack and Writer to another converter.
	/// Nothing already written is moved.
	/// </summary>
	public void SetContext(PageConverter converter) {
		m_converter = converter;
	}

	/// <summary>
	/// Pads one more space than level asks for. For example, level 2 puts three " " text nodes,
	/// each with OptionalMapping, in front of the node that was on top of Results, and then puts
	/// that node back on top.
	/// </summary>
	public void WriteIndentedValue(int level) {
		level++;
		ValueNode buf = m_converter.Results.PopNodes(1);
		for (int i=0;i<level;i++)
			m_converter.Results.AddText(" ", TypeMappings.OptionalMapping);
		m_converter.Results.AddNode(buf);
	}

	/// <summary>
	/// Unlike WriteIndentedValue, this pads exactly level spaces. A level of 0 returns before
	/// touching Results, so the top node stays where it is.
	/// </summary>
	public void WriteIndent(int level) {
		if (level == 0)
			return;
		ValueNode buf = m_converter.Results.PopNodes(1);
		for (int i=0;i<level;i++)
			m_converter.Results.AddText(" ", TypeMappings.OptionalMapping);
		m_converter.Results.AddNode(buf);
	}

	/// <summary>
	/// Pushes the text of a name used as a value, together with its inferred type. If the name is
	/// not a known symbol but is a built-in function, that function's translator produces the
	/// result. If it is neither, nothing is pushed.
	/// </summary>
	public void PushNamedValue(string name) {
		SymbolNode symbol = m_converter.Symbols.Lookup(name);
		if (symbol == null) {
			int ordinal = VbFunctionTranslator.IndexOfFunction(name);
			if (ordinal != -1)
				m_context.VbFunctions.TranslateFunction(ordinal, true);
			return;
		}
		// Gives an untyped symbol the default type. From here on ResultType is never null, so the
		// check further down always enters its branch.
		if (symbol.ResultType == null) {
			symbol.Update(TypeMappings.DefaultMapping);
		}
		// Detaches every pending argument list as a stack. For a procedure, only the top list is
		// bound to the parameters.
		Stack args = m_converter.Results.DetachNodes();
		TypeReference resultType = TypeMappings.DefaultMapping;
		ValueNode arg = null;
		// procedure call: bind argument types to the parameters
		if (symbol.Kind == SymbolTable.KindPending || symbol.Kind == SymbolTable.KindVoid) {
			resultType = symbol.ResultType;
			// The popped node is the head of a chain of arguments. GetNext walks it in step with
			// symbol.Entries, and the loop stops early when the arguments run out.
			arg = (ValueNode)args.Pop();
			if (symbol.Entries != null) {
				for (int i = 0; i < symbol.Entries.Count; i++) {
					SymbolNode param = (SymbolNode)symbol.Entries[i];
					if (param.ResultType == null)
						param.ResultType = TypeMappings.DefaultMapping;
					if (arg == null)
						break;
					SymbolNode definition = arg.GetDefinition();
					TypeReference argType = arg.GetTypeInfo();
					// When an argument's type is Custom and the parameter cannot resolve it, the
					// member access is resolved first. Its definition is then dropped so that no
					// dependency link is recorded for it.
					if (argType.Kind == MemberFlags.Custom && !param.CanResolve()) {
						ConversionHelpers.ResolveMemberAccess(arg);
						definition = null;
						argType = arg.GetTypeInfo();
					}
					if (definition != null)
						param.AddSourceScope(definition);
					// The direction of the dependency depends on the parameter's state. A closed
					// parameter records the argument's definition as its own dependent. An open
					// parameter is added as a dependent of the definition instead. Either way, the
					// parameter's type is updated from the argument.
					if (param.IsClosed()) {
						if (definition != null)
							param.AddDependent(definition);
						param.Update(argType);
					} else if (param.IsOpen()) {
						param.Update(argType);
						if (definition != null)
							definition.AddDependent(param);
					} else {
						param.Update(argType);
					}
					arg = arg.GetNext();
				}
			}
			m_converter.Results.AddText(symbol.Name, resultType);
			return;
		}
		// The name request is matched without regard to case and starts out as String. A later
		// branch below can still replace that.
		if (symbol.Name.ToLower().Equals("request"))
			resultType = TypeMappings.StringMapping;
		if (symbol.ResultType != null) {
			// Known COM classes map to their object type, and ADO recordsets map to adodb.field.
			// Any other type is checked for a default property.
			if (ConversionHelpers.IsKnownComClass(symbol.ResultType.TypeName)) {
				resultType = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(symbol.ResultType.TypeName));
			} else if (ConversionHelpers.IsAdoRecordsetType(symbol.ResultType.TypeName)) {
				resultType = new TypeReference("adodb.field");
			} else {
				// check for a defaulted property
				try {
					ReflectionLookup members = symbol.ResultType.Members;
					MemberInfo[] defaults = members.GetDefaultMembers2();
					// Only a default property whose getter takes parameters changes the result, to
					// the getter's return type. Anything that throws during the reflection lookup
					// is swallowed, and the type chosen earlier is kept.
					if (defaults != null && defaults.Length > 0) {
						PropertyInfo property = members.FindProperty(defaults[0].Name);
						if (property != null) {
							MethodInfo getter = property.GetGetMethod(false);
							if (getter != null) {
								ParameterInfo[] pInfo = getter.GetParameters();
								if (pInfo.Length > 0)
									resultType = new TypeReference(getter.ReturnType.FullName);
							}
						}
					}
				} catch {
				}
			}
		}
		m_converter.Results.AddText(symbol.Name, resultType);
	}

	/// <summary>
	/// Binds argument types to a procedure's parameters without emitting any text. PopScope gives
	/// the number of argument nodes, and PopNodes(count) returns them as one chain. The binding
	/// rules are the same as in PushNamedValue, including the dependency direction for closed and
	/// open parameters.
	/// </summary>
	public void ApplyArgumentTypes(string name) {
		SymbolNode symbol = m_converter.Symbols.Lookup(name);
		if (symbol == null)
			return;
		int count = m_converter.Results.PopScope();
		ValueNode arg = m_converter.Results.PopNodes(count);
		if (symbol.Kind == SymbolTable.KindPending || symbol.Kind == SymbolTable.KindVoid) {
			if (symbol.Entries != null) {
				for (int i = 0; i < symbol.Entries.Count; i++) {
					SymbolNode param = (SymbolNode)symbol.Entries[i];
					if (param.ResultType == null)
						param.ResultType = TypeMappings.DefaultMapping;
					SymbolNode definition = arg.GetDefinition();
					TypeReference argType = arg.GetTypeInfo();
					if (argType.Kind == MemberFlags.Custom && !param.CanResolve()) {
						ConversionHelpers.ResolveMemberAccess(arg);
						definition = null;
						argType = arg.GetTypeInfo();
					}
					if (definition != null)
						param.AddSourceScope(definition);
					if (param.IsClosed()) {
						if (definition != null)
							param.AddDependent(definition);
						param.Update(argType);
					} else if (param.IsOpen()) {
						param.Update(argType);
						if (definition != null)
							definition.AddDependent(param);
					} else {
						param.Update(argType);
					}
					arg = arg.GetNext();
				}
			}
		}
	}

	/// <summary>
	/// Records that a value is assigned to a name. A name that is not yet known is declared here at
	/// scope level 0 with KindNone.
	/// </summary>
	public void AssignValue(ExprState expr, bool resolve) {
		SymbolNode symbol = m_converter.Symbols.Lookup(expr.Text);
		if (symbol == null) {
			symbol = m_converter.Symbols.Declare(expr.Text);
			symbol.ScopeLevel = 0;
			symbol.Kind = SymbolTable.KindNone;
		}
		ValueNode value = m_converter.Results.PopNodes(1);
		// With resolve set, the value's member access is resolved. Otherwise the symbol is sealed
		// and the value is kept as one of its sources.
		if (resolve) {
			ConversionHelpers.ResolveMemberAccess(value);
		} else {
			symbol.SetSealed(true);
			symbol.AddSource(value);
		}
		// A symbol that propagates takes the value's type and then pushes that type on with
		// Propagate. A pending symbol also becomes a dependent of the value's definition. A null
		// value is skipped only on the path for non-pending symbols that do not propagate.
		if (!symbol.Propagates) {
			if (symbol.Kind == SymbolTable.KindPending) {
				symbol.Update(value.GetTypeInfo());
				SymbolNode definition = value.GetDefinition();
				if (definition != null)
					definition.AddDependent(symbol);
			} else if (value != null) {
				symbol.Update(value.GetTypeInfo());
			}
		} else {
			symbol.Update(value.GetTypeInfo());
			symbol.Propagate();
		}
	}

	/// <summary>
	/// The operands are combined by kind order. The popped value below the two operands is
	/// discarded. Reference or Variant paired with a kind at or below Int64 gives the interface
	/// mapping, otherwise the default; numeric kinds up to Double, or anything at or above
	/// String, give the pointer mapping; otherwise the wider kind is used.
	/// </summary>
	public void PushCombinedTypeOfTwo(string name) {
		// The two operands arrive as one chain: first, then first.GetNext(). Custom kinds are
		// resolved first, so the comparisons below run on concrete kinds.
		SymbolNode symbol = m_converter.Symbols.Lookup(name);
		ValueNode first = m_converter.Results.PopNodes(2);
		m_converter.Results.PopNodes(1);
		TypeReference firstType = first.GetTypeInfo();
		TypeReference secondType = first.GetNext().GetTypeInfo();
		MemberFlags firstKind = firstType.Kind;
		MemberFlags secondKind = secondType.Kind;
		if (firstKind == MemberFlags.Custom) {
			ConversionHelpers.ResolveMemberAccess(first);
			firstType = first.GetTypeInfo();
			firstKind = firstType.Kind;
		}
		if (secondKind == MemberFlags.Custom) {
			ConversionHelpers.ResolveMemberAccess(first.GetNext());
			secondType = first.GetNext().GetTypeInfo();
			secondKind = secondType.Kind;
		}
		// Comparisons use the numeric order of the MemberFlags values. For example, when the
		// larger kind is Reference or Variant and the smaller is at or below Int64, the symbol
		// becomes Int32Mapping. With that same larger kind and a smaller kind above Int64, it
		// becomes DefaultMapping.
		MemberFlags lower = firstKind > secondKind ? secondKind : firstKind;
		MemberFlags upper = firstKind > secondKind ? firstKind : secondKind;
		if (upper == MemberFlags.Reference || upper == MemberFlags.Variant) {
			if (lower <= MemberFlags.Int64) {
				symbol.Update(TypeMappings.Int32Mapping);
				return;
			}
			symbol.Update(TypeMappings.DefaultMapping);
			return;
		}
		// When the larger kind is at or below Double, the result is Int32Mapping if the smaller
		// kind is at or below Int64, and DoubleMapping otherwise. A larger kind at or above String
		// also gives DoubleMapping. Any remaining kind is used as it stands.
		if (upper <= MemberFlags.Double) {
			if (lower <= MemberFlags.Int64) {
				symbol.Update(TypeMappings.Int32Mapping);
				return;
			}
			symbol.Update(TypeMappings.DoubleMapping);
			return;
		}
		if (upper >= MemberFlags.String) {
			symbol.Update(TypeMappings.DoubleMapping);
			return;
		}
		symbol.Update(new TypeReference(upper));
	}

	/// <summary>
	/// Same layout as the two-operand version. Three chained operands are followed by one discarded
	/// node, and each Custom operand is resolved before its kind is read.
	/// </summary>
	public void PushCombinedTypeOfThree(string name) {
		SymbolNode symbol = m_converter.Symbols.Lookup(name);
		ValueNode first = m_converter.Results.PopNodes(3);
		m_converter.Results.PopNodes(1);
		TypeReference firstType = first.GetTypeInfo();
		TypeReference secondType = first.GetNext().GetTypeInfo();
		TypeReference thirdType = first.GetNext().GetNext().GetTypeInfo();
		MemberFlags firstKind = firstType.Kind;
		MemberFlags secondKind = secondType.Kind;
		MemberFlags thirdKind = thirdType.Kind;
		if (firstKind == MemberFlags.Custom) {
			ConversionHelpers.ResolveMemberAccess(first);
			firstType = first.GetTypeInfo();
			firstKind = firstType.Kind;
		}
		if (secondKind == MemberFlags.Custom) {
			ConversionHelpers.ResolveMemberAccess(first.GetNext());
			secondType = first.GetNext().GetTypeInfo();
			secondKind = secondType.Kind;
		}
		if (thirdKind == MemberFlags.Custom) {
			ConversionHelpers.ResolveMemberAccess(first.GetNext().GetNext());
			thirdType = first.GetNext().GetNext().GetTypeInfo();
			thirdKind = thirdType.Kind;
		}
		// The pairwise minimum and maximum are widened to include the third kind. For example, if
		// the three kinds are all at or below Int64, upper is at or below Int64 and the symbol
		// becomes Int32Mapping.
		MemberFlags lower = firstKind > secondKind ? secondKind : firstKind;
		MemberFlags upper = firstKind > secondKind ? firstKind : secondKind;
		upper = upper > thirdKind ? upper : thirdKind;
		lower = lower > thirdKind ? thirdKind : lower;
		// With three operands the rules differ from the two-operand case: a Reference or Variant
		// upper bound always gives the default mapping.
		if (upper == MemberFlags.Reference || upper == MemberFlags.Variant) {
			symbol.Update(TypeMappings.DefaultMapping);
			return;
		}
		if (upper <= MemberFlags.Int64) {
			symbol.Update(TypeMappings.Int32Mapping);
			return;
		}
		if (upper >= MemberFlags.String) {
			if (lower < MemberFlags.Double) {
				symbol.Update(TypeMappings.DoubleMapping);
				return;
			}
			// When the upper kind is at or above String and the lower kind lies strictly between
			// Double and String, the lower kind wins.
			if (lower < MemberFlags.String && lower > MemberFlags.Double) {
				symbol.Update(new TypeReference(lower));
				return;
			}
			symbol.Update(TypeMappings.DoubleMapping);
			return;
		}
		symbol.Update(new TypeReference(upper));
	}

	/// <summary>
	/// Types a name from the value on top of Results, declaring the name if it is unknown and
	/// registering it as a field. The checks run in order and the first match wins.
	/// </summary>
	public void ResolveReturnType(string name) {
		ValueNode value = m_converter.Results.PopNodes(1);
		TypeReference type = value.GetTypeInfo();
		SymbolNode symbol = m_converter.Symbols.Lookup(name);
		if (symbol == null)
			symbol = m_converter.Symbols.Declare(name);
		if (symbol != null)
			m_converter.Writer.RegisterField(symbol);
		string typeName = type.TypeName;
		ReflectionLookup members = type.Members;
		SymbolNode definition = value.GetDefinition();
		// The && operator binds tighter than ||, so a Variant value alone is enough to choose
		// DefaultMapping. An array-known definition also chooses it.
		if (definition != null && definition.IsArrayKnown() || type.IsVariant()) {
			symbol.Update(TypeMappings.DefaultMapping);
			return;
		}
		if (ConversionHelpers.IsKnownComClass(typeName)) {
			symbol.Update(new TypeReference(ConversionHelpers.MapFieldCollectionToObject(typeName)));
			return;
		}
		// Cookie types become String, but only when a type name exists and the type is not an
		// array.
		if (type.TypeName != null && !type.IsArray && ConversionHelpers.IsCookieType(typeName)) {
			symbol.Update(TypeMappings.StringMapping);
			return;
		}
		// The first default member decides the type: a property's type, a field's type, or the
		// return type of the first method FindMethods returns. If that member is some other kind,
		// the method returns without changing the symbol. When there are no members or no default
		// members, the fallback is ReferenceMapping.
		if (members != null) {
			MemberInfo[] defaults = members.GetDefaultMembers2();
			if (defaults != null) {
				MemberInfo member = defaults[0];
				if (member.MemberType == MemberTypes.Property) {
					PropertyInfo property = members.FindProperty(member.Name);
					symbol.Update(new TypeReference(property.PropertyType.FullName));
					return;
				}
				if (member.MemberType == MemberTypes.Field) {
					FieldInfo field = members.FindField(member.Name);
					symbol.Update(new TypeReference(field.FieldType.FullName));
					return;
				}
				if (member.MemberType == MemberTypes.Method) {
					ArrayList methods = members.FindMethods(member.Name, 0);
					symbol.Update(new TypeReference(((MethodInfo)methods[0]).ReturnType.FullName));
				}
				return;
			}
		}
		symbol.Update(TypeMappings.ReferenceMapping);
	}

	public void NoOp() {
	}

	/// <summary>
	/// Inside a KindPending scope this writes Exit Function. Every other kind of scope gets Exit
	/// Sub.
	/// </summary>
	public void WriteExitFunctionOrSub() {
		SymbolNode scope = m_converter.Symbols.CurrentScope;
		string str = null;
		if (scope.Kind == SymbolTable.KindPending)
			str = m_converter.Indent + "Exit Function\r\n";
		else
			str = m_converter.Indent + "Exit Sub\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Writes the text as an apostrophe comment line through WriteCodeLine, not WriteBody.
	/// </summary>
	public void WriteComment(string text) {
		m_converter.Writer.WriteCodeLine("'" + text + "\r\n");
	}

	/// <summary>
	/// Sends the current indent through WriteResponse, with no line break.
	/// </summary>
	public void WriteIndentation() {
		m_converter.Writer.WriteResponse(m_converter.Indent);
	}

	/// <summary>
	/// The three fallbacks for unknown names differ only in how arguments are written. This one
	/// uses BuildCallSuffix, the next uses WrapInParens, and the last writes empty parentheses.
	/// </summary>
	private void WriteUndefinedCall(ExprState expr) {
		string args = m_converter.Results.BuildCallSuffix();
		m_converter.Writer.WriteBody(m_converter.Indent + expr.Text + args + "\r\n");
	}

	private void WriteUndefinedStatement(ExprState expr) {
		string args = m_converter.Results.WrapInParens();
		m_converter.Writer.WriteBody(m_converter.Indent + expr.Text + args + "\r\n");
	}

	private void WriteUndefinedSubCall(ExprState expr) {
		m_converter.Writer.WriteBody(m_converter.Indent + expr.Text + "()\r\n");
	}

	/// <summary>
	/// Writes a procedure call as a statement. The first argument list is matched to the
	/// parameters, and any further lists follow as extra parenthesized groups. Any exception is
	/// caught and the statement is dropped without output.
	/// </summary>
	public void WriteCallStatement(ExprState expr, bool byValue) {
		try {
			SymbolNode symbol = m_converter.Symbols.Lookup(expr.Text);
			if (symbol == null) {
				int ordinal = VbFunctionTranslator.IndexOfFunction(expr.Text);
				if (ordinal != -1) {
					// built-in function used as a statement
					m_context.VbFunctions.TranslateFunction(ordinal, true);
					ValueNode value = m_converter.Results.PopNodes(1);
					m_converter.Writer.WriteBody(m_converter.Indent + value.GetText() + "\r\n");
					return;
				}
				this.WriteUndefinedCall(expr);
				m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { expr.Text }));
				return;
			}
			Stack args = m_converter.Results.DetachNodes();
			string str = null;
			// If the symbol has no Entries, str stays null. C# concatenation treats null as empty,
			// so only the extra lists are written after the name.
			if (symbol.Entries != null) {
				int count = symbol.Entries.Count;
				ValueNode arg = (ValueNode)args.Pop();
				str = "(";
				for (int i = 0; i < count; i++) {
					SymbolNode param = (SymbolNode)symbol.Entries[i];
					if (param.ResultType == null)
						param.ResultType = TypeMappings.DefaultMapping;
					// A single-parameter call that is not by value and whose parameter IsComplete
					// gets extra parentheses around the argument. For example, a and foo give
					// foo((a)). Two parameters a and b give foo(a, b).
					if (count == 1 && !byValue && param.IsComplete())
						str = str + "(" + arg.GetText() + ")";
					else
						str += arg.GetText();
					arg = arg.GetNext();
					if (i != count - 1)
						str += ", ";
				}
				str += ")";
			}
			// Each remaining detached list becomes its own group. For example, two leftover lists
			// x and y,z append (x)(y, z).
			for (int i = args.Count; i > 0; i--) {
				ValueNode arg = (ValueNode)args.Pop();
				str += "(";
				for (; arg != null; arg = arg.Next) {
					str += arg.GetText();
					if (arg.Next != null)
						str += ", ";
				}
				str += ")";
			}
			m_converter.Writer.WriteBody(m_converter.Indent + m_converter.ResolveSymbol(symbol) + str + "\r\n");
		} catch {
		}
	}

	/// <summary>
	/// A call with no arguments. A built-in function is translated and its text written as a
	/// statement. An unknown name is written with empty parentheses and reported.
	/// </summary>
	public void WriteSubCall(ExprState expr) {
		SymbolNode symbol = m_converter.Symbols.Lookup(expr.Text);
		if (symbol == null) {
			int ordinal = VbFunctionTranslator.IndexOfFunction(expr.Text);
			if (ordinal != -1) {
				m_context.VbFunctions.TranslateFunction(ordinal, true);
				ValueNode value = m_converter.Results.PopNodes(1);
				m_converter.Writer.WriteBody(m_converter.Indent + value.GetText() + "\r\n");
				return;
			}
			this.WriteUndefinedSubCall(expr);
			m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { expr.Text }));
			return;
		}
		m_converter.Writer.WriteBody(m_converter.Indent + m_converter.ResolveSymbol(symbol) + "()\r\n");
	}

	/// <summary>
	/// The names execute and executeglobal, matched without regard to case, are reported as
	/// unsupported statements. Any other unknown name is reported as undefined.
	/// </summary>
	public void WriteExecuteStatement(ExprState expr) {
		try {
			SymbolNode symbol = m_converter.Symbols.Lookup(expr.Text);
			if (symbol == null) {
				this.WriteUndefinedStatement(expr);
				if (expr.Text.ToLower().Equals("execute"))
					m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Statement", new object[] { expr.Text }));
				else if (expr.Text.ToLower().Equals("executeglobal"))
					m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Statement", new object[] { expr.Text }));
				else
					m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { expr.Text }));
				return;
			}
			// One argument is read per declared parameter, and each is coerced to that parameter's
			// ResultType. Any exception discards the statement.
			int count = m_converter.Results.PopScope();
			int paramCount = symbol.Entries.Count;
			ValueNode arg = m_converter.Results.PopNodes(count);
			string str = "(";
			for (int i = 0; i < paramCount; i++) {
				SymbolNode param = (SymbolNode)symbol.Entries[i];
				if (param.ResultType == null)
					param.ResultType = TypeMappings.DefaultMapping;
				arg.GetTypeInfo();
				str += ConversionHelpers.CoerceToTypeRef(arg, param.ResultType);
				arg = arg.GetNext();
				if (i != paramCount - 1)
					str += ", ";
			}
			str += ")";
			m_converter.Writer.WriteBody(m_converter.Indent + m_converter.ResolveSymbol(symbol) + str + "\r\n");
		} catch {
		}
	}

	/// <summary>
	/// str is declared outside the try, so the catch can write whatever part of the line was
	/// already built, followed by a Not Upgraded marker.
	/// </summary>
	public void WriteLetStatement(ExprState expr, bool coerce) {
		string str = "";
		try {
			SymbolNode symbol = m_converter.Symbols.Lookup(expr.Text);
			// An unknown target is still written as a plain assignment using the value's text, and
			// then reported.
			if (symbol == null) {
				ValueNode value = m_converter.Results.PopNodes(1);
				m_converter.Writer.WriteBody(m_converter.Indent + expr.Text + " = " + value.GetText() + "\r\n");
				m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { expr.Text }));
				return;
			}
			m_converter.Writer.RegisterField(symbol);
			ValueNode source = m_converter.Results.PopNodes(1);
			if (coerce)
				ConversionHelpers.ResolveMemberAccess(source);
			str += m_converter.Indent;
			str += symbol.Name;
			str += " = ";
			// With coerce set, the value is converted to the target symbol's type. Otherwise its
			// text is copied as it is.
			if (coerce)
				str += ConversionHelpers.CoerceToTypeRef(source, symbol.ResultType);
			else
				str += source.GetText();
			str += "\r\n";
			m_converter.Writer.WriteBody(str);
			source.Clear();
			str = null;
		} catch (Exception e) {
			m_converter.ReportError(e.ToString());
			m_converter.Writer.WriteBody(str);
			m_converter.Writer.WriteBody("' Not Upgraded ");
		}
	}

	/// <summary>
	/// Inside a procedure scope the value is emitted as a Response.Write(...) line. Anywhere else
	/// it is emitted raw as an inline expression. For example, x outside a procedure gives &lt;%= x
	/// %&gt;.
	/// </summary>
	public void WriteResponseWrite() {
		string str = "";
		ValueNode value = m_converter.Results.PopNodes(1);
		ConversionHelpers.ResolveMemberAccess(value);
		if (m_converter.Symbols.CurrentScope != null) {
			SymbolNode scope = m_converter.Symbols.CurrentScope;
			// inside a procedure the output goes through Response.Write
			if (scope.Kind == SymbolTable.KindPending || scope.Kind == SymbolTable.KindVoid) {
				str = str + m_converter.Indent + "Response.Write(";
				str += value.GetText();
				str += ")\r\n";
				m_converter.Writer.WriteBody(str);
				return;
			}
		}
		str = "<%= ";
		str += value.GetText();
		str += " %>";
		m_converter.Writer.WriteRaw(str);
	}

	/// <summary>
	/// Writes an indexed assignment such as obj(key) = value. The form used depends on what the
	/// target's type offers.
	/// </summary>
	public void WriteSetMember(ExprState expr, bool coerce) {
		SymbolNode symbol = m_converter.Symbols.Lookup(expr.Text);
		if (symbol == null) {
			symbol = m_converter.Symbols.Declare(expr.Text);
			m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { expr.Text }));
		}
		m_converter.Writer.RegisterField(symbol);
		ValueNode value = m_converter.Results.PopNodes(1);
		if (coerce)
			ConversionHelpers.ResolveMemberAccess(value);
		ReflectionLookup members = symbol.ResultType.Members;
		// Without reflection members, the line is the symbol, the call suffix, then = and the
		// value.
		if (members == null) {
			string line = m_converter.Indent;
			line += m_converter.ResolveSymbol(symbol);
			line += m_converter.Results.BuildCallSuffix();
			line = line + " = " + value.GetText() + "\r\n";
			m_converter.Writer.WriteBody(line);
			return;
		}
		// collection: use its Set or Add method
		ArrayList setters = members.FindMethods("Set", 2);
		if (setters == null)
			setters = members.FindMethods("Add", 2);
		if (setters != null) {
			Stack args = m_converter.Results.DetachNodes();
			ValueNode key = (ValueNode)args.Pop();
			key.SetNext(value);
			int index = ConversionHelpers.BestOverloadIndex(key, setters);
			MethodInfo method = (MethodInfo)setters[index];
			ParameterInfo[] pInfo = method.GetParameters();
			string call = m_converter.Indent;
			call += m_converter.ResolveSymbol(symbol);
			call = call + "." + method.Name;
			call = call + "(" + ConversionHelpers.CoerceToTypeRef(key, new TypeReference(pInfo[0].ParameterType.FullName));
			call += ", ";
			call += ConversionHelpers.CoerceToTypeRef(value, new TypeReference(pInfo[1].ParameterType.FullName));
			call += ")\r\n";
			m_converter.Writer.WriteBody(call);
			return;
		}
		// Recordsets assign through .Fields(...). Both recordsets and known COM classes add .Value
		// when coerce is set.
		if (ConversionHelpers.IsAdoRecordsetType(symbol.ResultType.TypeName)) {
			string line = m_converter.Indent;
			line += m_converter.ResolveSymbol(symbol);
			line += ".Fields";
			line += m_converter.Results.BuildCallSuffix();
			if (coerce)
				line += ".Value";
			line = line + " = " + value.GetText() + "\r\n";
			m_converter.Writer.WriteBody(line);
			return;
		}
		if (ConversionHelpers.IsKnownComClass(symbol.ResultType.TypeName)) {
			string line = m_converter.Indent;
			line += m_converter.ResolveSymbol(symbol);
			line += m_converter.Results.BuildCallSuffix();
			if (coerce)
				line += ".Value";
			line = line + " = " + value.GetText() + "\r\n";
			m_converter.Writer.WriteBody(line);
			return;
		}
		string assignment = m_converter.Indent;
		assignment += m_converter.ResolveSymbol(symbol);
		assignment += m_converter.Results.BuildCallSuffix();
		assignment = assignment + " = " + value.GetText() + "\r\n";
		m_converter.Writer.WriteBody(assignment);
	}

	/// <summary>
	/// Registers the class name, then chooses what follows New. A known class symbol uses its
	/// resolved name, a RegExp ProgID uses RegExpClassName, and anything else uses className
	/// unchanged.
	/// </summary>
	public void WriteNewObject(string target, string className) {
		m_converter.Writer.RegisterLowerName(className);
		string str = m_converter.Indent;
		SymbolNode targetVar = m_converter.Symbols.Lookup(target);
		SymbolNode classVar = m_converter.Symbols.Lookup(className);
		if (classVar != null) {
			str = str + m_converter.ResolveSymbol(targetVar) + " = New " + m_converter.ResolveSymbol(classVar) + "()\r\n";
		}
		else if (ConversionHelpers.IsRegExpProgId(className)) {
			str = str + m_converter.ResolveSymbol(targetVar) + " = New " + ConversionHelpers.RegExpClassName() + "()\r\n";
		}
		else {
			str = str + m_converter.ResolveSymbol(targetVar) + " = New " + className + "()\r\n";
		}
		m_converter.Writer.WriteBody(str);
	}

	public void WriteExitFor() {
		string str = m_converter.Indent;
		str += "Exit For\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Opens a For block that WriteNextStatement closes. An unknown counter is declared and
	/// reported.
	/// </summary>
	public void WriteForStatement(ExprState expr) {
		SymbolNode counter = m_converter.Symbols.Lookup(expr.Text);
		if (counter == null) {
			counter = m_converter.Symbols.Declare(expr.Text);
			m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { expr.Text }));
		}
		TypeDescriptor block = new TypeDescriptor();
		block.Id = ForBlock;
		m_converter.ScopeStack.Push(block);
		// STEP - parameters are pushed in reverse order
		ValueNode stepExpr = null;
		// The step node sits above the bounds on Results, so it is popped first, and only when
		// IsResolved is set. The start and end bounds come next as a two-node chain, and one node
		// below them is discarded.
		if (expr.IsResolved)
			stepExpr = m_converter.Results.PopNodes(1);
		ValueNode begExpr = m_converter.Results.PopNodes(2);
		m_converter.Results.PopNodes(1);
		begExpr.GetTypeInfo();
		begExpr.GetNext().GetTypeInfo();
		if (expr.IsResolved) {
			stepExpr.GetTypeInfo();
			stepExpr.GetKind();
		}
		// str captures Indent before Begin is called, so the For line sits at the outer level
		// while its body is indented.
		string str = m_converter.Indent;
		str = str + "For " + m_converter.ResolveSymbol(counter);
		str = str + " = " + begExpr.GetText();
		str = str + " To " + begExpr.GetNext().GetText();
		if (stepExpr != null)
			str = str + " Step " + stepExpr.GetText();
		str += "\r\n";
		m_converter.Writer.WriteBody(str);
		m_converter.Begin();
	}

	/// <summary>
	/// A mismatched tag is reported, but End still runs and Next is still written. End comes first,
	/// so Next lines up with its For.
	/// </summary>
	public void WriteNextStatement() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != ForBlock)
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
		m_converter.End();
		m_converter.Writer.WriteBody(m_converter.Indent + "Next\r\n");
	}

	/// <summary>
	/// Unlike For, one node is discarded before the loop variable is looked up, and the collection
	/// node is popped after it.
	/// </summary>
	public void WriteForEachStatement(ExprState expr) {
		m_converter.Results.PopNodes(1);
		TypeDescriptor block = new TypeDescriptor();
		block.Id = ForBlock;
		m_converter.ScopeStack.Push(block);
		string name = expr.Text;
		SymbolNode item = m_converter.Symbols.Lookup(name);
		if (item == null) {
			item = m_converter.Symbols.Declare(name);
			m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { name }));
		}
		string str = m_converter.Indent;
		ValueNode source = m_converter.Results.PopNodes(1);
		TypeReference sourceType = source.GetTypeInfo();
		// A cookie collection that is not an array is iterated through .Values. Appending that
		// text gives the node StringMapping.
		if (sourceType.TypeName != null && !sourceType.IsArray && ConversionHelpers.IsCookieType(sourceType.TypeName))
			source.Append(".Values", TypeMappings.StringMapping);
		str = str + "For Each " + m_converter.ResolveSymbol(item) + " In ";
		str = str + source.GetText() + "\r\n";
		// Begin runs before WriteBody, but str already holds the outer indent, so the header is
		// unaffected.
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Reports an error and returns on an empty stack or on a tag that is not an If block. The
	/// popped tag is not pushed back. End runs before the indent is read, so End IF lines up with
	/// its If.
	/// </summary>
	public void WriteEndIf() {
		if (m_converter.ScopeStack.Count == 0) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != IfBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		m_converter.End();
		string str = null;
		str = m_converter.Indent + "End IF\r\n";
		m_converter.Writer.WriteBody(str);
	}

	public void WriteIfStatement() {
		TypeDescriptor block = new TypeDescriptor();
		block.Id = IfBlock;
		m_converter.ScopeStack.Push(block);
		string str = m_converter.Indent;
		ValueNode condExp = m_converter.Results.PopNodes(1);
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str = str + "If " + condExp.GetText() + " Then \r\n";
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Peek leaves the If block open. The line is written one IndentUnit to the left of the body.
	/// For example, an Indent of eight spaces with a four-space IndentUnit gives four spaces.
	/// </summary>
	public void WriteElseIf() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Peek();
		if (block.Id != IfBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		string str = null;
		str = m_converter.Indent.Substring(m_converter.IndentUnit.Length);
		ValueNode condExp = m_converter.Results.PopNodes(1);
		str += "ElseIf ";
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str = str + condExp.GetText() + " Then \r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Same placement as ElseIf: one IndentUnit out from the body, with the If block left on the
	/// stack.
	/// </summary>
	public void WriteElse() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Peek();
		if (block.Id != IfBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		string str = null;
		str = m_converter.Indent.Substring(m_converter.IndentUnit.Length);
		str += "Else\r\n";
		m_converter.Writer.WriteBody(str);
	}

	public void WriteExitDo() {
		string str = m_converter.Indent + "Exit Do\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Accepts either a plain Do or a Do While/Until block. On a mismatch the popped tag is lost
	/// and End is not called.
	/// </summary>
	public void WriteLoopEnd() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != DoBlock && block.Id != DoConditionBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		m_converter.End();
		string str = m_converter.Indent + "Loop\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Only a plain Do block, pushed by WriteDoLoop, can take a trailing While condition. A
	/// conditional Do must end with WriteLoopEnd.
	/// </summary>
	public void WriteLoopWhile() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != DoBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		m_converter.End();
		string str = m_converter.Indent;
		str += "Loop While ";
		ValueNode condExp = m_converter.Results.PopNodes(1);
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str += condExp.GetText();
		str += "\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Same rule as WriteLoopWhile: only a plain Do block can close with Until.
	/// </summary>
	public void WriteLoopUntil() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != DoBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
			return;
		}
		m_converter.End();
		string str = m_converter.Indent;
		str += "Loop Until ";
		ValueNode condExp = m_converter.Results.PopNodes(1);
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str += condExp.GetText();
		str += "\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Tagged DoConditionBlock, so it can only be closed by WriteLoopEnd.
	/// </summary>
	public void WriteDoUntil() {
		TypeDescriptor block = new TypeDescriptor();
		block.Id = DoConditionBlock;
		m_converter.ScopeStack.Push(block);
		string str = m_converter.Indent + "Do Until ";
		ValueNode condExp = m_converter.Results.PopNodes(1);
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str += condExp.GetText();
		str += "\r\n";
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Tagged DoBlock, so any of the three Loop forms can close it.
	/// </summary>
	public void WriteDoLoop() {
		TypeDescriptor block = new TypeDescriptor();
		block.Id = DoBlock;
		m_converter.ScopeStack.Push(block);
		string str = m_converter.Indent;
		str += "Do \r\n";
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
	}

	public void WriteDoWhile() {
		TypeDescriptor block = new TypeDescriptor();
		block.Id = DoConditionBlock;
		m_converter.ScopeStack.Push(block);
		string str = m_converter.Indent + "Do While ";
		ValueNode condExp = m_converter.Results.PopNodes(1);
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str += condExp.GetText();
		str += "\r\n";
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// The While line is built from the outer indent before Begin and finished with a line break
	/// when written.
	/// </summary>
	public void WriteWhile() {
		TypeDescriptor block = new TypeDescriptor();
		block.Id = WhileBlock;
		m_converter.ScopeStack.Push(block);
		string str = m_converter.Indent + "While ";
		ValueNode condExp = m_converter.Results.PopNodes(1);
		if (condExp.GetKind() == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(condExp);
		str += condExp.GetText();
		m_converter.Begin();
		m_converter.Writer.WriteBody(str + "\r\n");
	}

	/// <summary>
	/// A mismatched tag returns without an error and without End. The popped tag is still removed.
	/// </summary>
	public void WriteWendStatement() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != WhileBlock)
			return;
		m_converter.End();
		m_converter.Writer.WriteBody(m_converter.Indent + "End While\r\n");
	}

	public void WriteErase(string arrayName) {
		string str = m_converter.Indent;
		str = str + "Erase " + arrayName + "\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Pushes the Select block without calling Begin. Each Case line therefore sits at the Select's
	/// own indent.
	/// </summary>
	public void WriteSelectCase() {
		ValueNode caseExpr = m_converter.Results.PopNodes(1);
		TypeDescriptor block = new TypeDescriptor();
		block.Id = SelectBlock;
		m_converter.ScopeStack.Push(block);
		string str = m_converter.Indent;
		str += "Select Case ";
		TypeReference caseType = caseExpr.GetTypeInfo();
		if (caseType.Kind == MemberFlags.Custom)
			ConversionHelpers.ResolveMemberAccess(caseExpr);
		str += caseExpr.GetText();
		str += "\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Closes the previous Case, if there is one, by popping its tag and calling End. It then
	/// checks that a Select block lies underneath. The values are joined with " ,". For example, 1,
	/// 2 and 3 give Case 1 ,2 ,3. Begin indents the body, and a new Case tag is pushed last.
	/// </summary>
	public void WriteCaseClause() {
		TypeDescriptor caseBlock = new TypeDescriptor();
		caseBlock.Id = CaseBlock;
		TypeDescriptor top = (TypeDescriptor)m_converter.ScopeStack.Peek();
		bool endCase = false;
		// close the previous Case
		if (top.Id == CaseBlock) {
			m_converter.ScopeStack.Pop();
			endCase = true;
			top = (TypeDescriptor)m_converter.ScopeStack.Peek();
		}
		if (endCase)
			m_converter.End();
		if (top.Id != SelectBlock) {
			m_converter.ReportError(ResourceLookup.GetString("ErrSyntaxError"));
			return;
		}
		int count = m_converter.Results.PopScope();
		ValueNode value = m_converter.Results.PopNodes(count);
		string str = m_converter.Indent;
		str += "Case ";
		while (value != null) {
			str += value.GetText();
			value = value.GetNext();
			if (value != null)
				str += " ,";
		}
		str += "\r\n";
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
		m_converter.ScopeStack.Push(caseBlock);
	}

	/// <summary>
	/// Pops a previous Case tag if present, then calls End, writes Case Else and opens its own Case
	/// tag. A missing Select block makes it return silently.
	/// </summary>
	public void WriteCaseElse() {
		TypeDescriptor caseBlock = new TypeDescriptor();
		caseBlock.Id = CaseBlock;
		TypeDescriptor top = (TypeDescriptor)m_converter.ScopeStack.Peek();
		if (top.Id == CaseBlock) {
			m_converter.ScopeStack.Pop();
			top = (TypeDescriptor)m_converter.ScopeStack.Peek();
		}
		if (top.Id != SelectBlock)
			return;
		m_converter.End();
		string str = m_converter.Indent;
		str += "Case Else \r\n";
		m_converter.Begin();
		m_converter.Writer.WriteBody(str);
		m_converter.ScopeStack.Push(caseBlock);
	}

	/// <summary>
	/// Closing an open Case calls End before the Select tag is popped. A wrong tag is reported, but
	/// End Select is still written.
	/// </summary>
	public void WriteEndSelect() {
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id == CaseBlock) {
			m_converter.End();
			block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		}
		if (block.Id != SelectBlock)
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
		m_converter.Writer.WriteBody(m_converter.Indent + "End Select\r\n");
	}

	public void WriteOnErrorResumeNext() {
		string str = m_converter.Indent + "On Error Resume Next\r\n";
		m_converter.Writer.WriteBody(str);
	}

	public void WriteOnErrorGoto0() {
		string str = m_converter.Indent + "On Error Goto 0\r\n";
		m_converter.Writer.WriteBody(str);
	}

	public void WriteRandomize() {
		string str = m_converter.Indent;
		str += "Randomize()\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// The seed is coerced to Double before it is placed in Randomize(...).
	/// </summary>
	public void WriteRandomizeWithSeed() {
		string str = m_converter.Indent;
		str += "Randomize(";
		ValueNode seedExpr = m_converter.Results.PopNodes(1);
		str += ConversionHelpers.CoerceToVbType(seedExpr, MemberFlags.Double);
		str += ")\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Pushes the text and type of a name applied to argument lists. That can be an array element,
	/// a procedure or property call, or an object's default member. Unknown non-built-in names are
	/// pushed with their arguments wrapped in parentheses and reported.
	/// </summary>
	public void WriteImplicitCall(string name) {
		SymbolNode symbol = m_converter.Symbols.Lookup(name);
		if (symbol == null) {
			int ordinal = VbFunctionTranslator.IndexOfFunction(name);
			if (ordinal != -1) {
				m_context.VbFunctions.TranslateFunction(ordinal, true);
				return;
			}
			// report undefined symbol
			string s = name + m_converter.Results.WrapInParens();
			m_converter.Results.AddText(s);
			m_converter.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { name }));
			return;
		}
		Stack args = m_converter.Results.DetachNodes();
		string str = m_converter.ResolveSymbol(symbol);
		TypeReference resultType = null;
		ValueNode arg = null;
		// An array-known variable is written by its raw Name, with each index coerced to Int32.
		// For example, a(i, j) becomes a(i, j) with Int32 conversions around i and j. Extra lists
		// are appended after it.
		if (symbol.IsArrayKnown() && symbol.Kind == SymbolTable.KindNone) {
			// array element, e.g. myArray(2,3)
			str = symbol.Name;
			resultType = TypeMappings.ReferenceMapping;
			arg = (ValueNode)args.Pop();
			str += "(";
			while (arg != null) {
				str += ConversionHelpers.CoerceToVbType(arg, MemberFlags.Int32);
				arg = arg.GetNext();
				if (arg != null)
					str += ", ";
			}
			str += ")";
			str = AppendArgumentLists(str, args);
		} else if (symbol.Kind == SymbolTable.KindPending || symbol.Kind == SymbolTable.KindVoid || symbol.Kind == SymbolTable.KindDeferred) {
			// A deferred symbol with a ReadAccessor is swapped for that accessor, so its
			// parameters and result type are the ones used.
			if (symbol.Kind == SymbolTable.KindDeferred && symbol.Context.ReadAccessor != null)
				symbol = symbol.Context.ReadAccessor;
			resultType = symbol.ResultType;
			arg = (ValueNode)args.Pop();
			str += "(";
			if (symbol.Entries != null) {
				for (int i = 0; i < symbol.Entries.Count; i++) {
					SymbolNode param = (SymbolNode)symbol.Entries[i];
					if (param.ResultType == null)
						param.ResultType = TypeMappings.DefaultMapping;
					TypeReference argType = arg.GetTypeInfo();
					if (argType.Kind == MemberFlags.Custom && !param.CanResolve()) {
						ConversionHelpers.ResolveMemberAccess(arg);
						argType = arg.GetTypeInfo();
					}
					// A variant argument to a complete parameter is passed as it is. Every other
					// argument is coerced to the parameter's type.
					if (param.IsComplete() && argType.IsVariant())
						str += arg.GetText();
					else
						str += ConversionHelpers.CoerceToTypeRef(arg, param.ResultType);
					arg = arg.GetNext();
					if (arg != null)
						str += ", ";
				}
			}
			str += ")";
			str = AppendArgumentLists(str, args);
		} else {
			// object variable: check for defaulted properties
			string typeName = symbol.ResultType.TypeName;
			if (typeName != null) {
				if (ConversionHelpers.IsAdoRecordsetType(typeName)) {
					resultType = new TypeReference("Adodb.Field");
				} else if (ConversionHelpers.IsKnownComClass(typeName)) {
					resultType = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(typeName));
				} else {
					// Only a default property whose getter takes parameters sets the type. Any
					// exception from reflection is ignored.
					try {
						ReflectionLookup members = symbol.ResultType.Members;
						MemberInfo[] defaults = members.GetDefaultMembers2();
						if (defaults != null && defaults.Length > 0) {
							PropertyInfo property = members.FindProperty(defaults[0].Name);
							if (property != null) {
								MethodInfo getter = property.GetGetMethod(false);
								if (getter != null) {
									ParameterInfo[] pInfo = getter.GetParameters();
									if (pInfo.Length > 0)
										resultType = new TypeReference(getter.ReturnType.FullName);
								}
							}
						}
					} catch {
					}
				}
			}
			if (symbol.Name.ToLower().Equals("request")) {
				// Request gets special handling only with exactly two detached lists. Otherwise
				// all the lists are appended and the result is typed String.
				if (args.Count != 2) {
					str = AppendArgumentLists(str, args);
					m_converter.Results.AddText(str, TypeMappings.StringMapping);
					return;
				}
				// Request(name, index)
				str += ".QueryString.GetValues";
				// The first popped list becomes the GetValues arguments. The second popped list
				// supplies the index, with 1 subtracted in the output text. For example, x and 2
				// give Request.QueryString.GetValues(x)(2 - 1).
				str = AppendArguments(str, (ValueNode)args.Pop());
				arg = (ValueNode)args.Pop();
				str += "(";
				str = str + arg.GetText() + " - 1";
				str += ")";
				resultType = TypeMappings.StringMapping;
			} else {
				if (typeName != null && ConversionHelpers.IsAdoRecordsetType(typeName))
					str += ".Fields";
				str = AppendArgumentLists(str, args);
			}
			// The type is recomputed after the text is built. Array-known variables become Array,
			// and recordset and COM types override the default-member result.
			if (symbol.IsArrayKnown()) {
				resultType = new TypeReference(MemberFlags.Array);
			} else if (typeName != null) {
				if (ConversionHelpers.IsAdoRecordsetType(typeName))
					resultType = new TypeReference("Adodb.Field");
				else if (ConversionHelpers.IsKnownComClass(typeName))
					resultType = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(typeName));
			}
		}
		// If no branch chose a type, DefaultMapping is used.
		if (resultType == null) {
			m_converter.Results.AddText(str, TypeMappings.DefaultMapping);
			return;
		}
		m_converter.Results.AddText(str, resultType);
	}

	/// <summary>
	/// Joins a node chain as one parenthesized list. For example, a and b give (a, b), and a null
	/// chain gives ().
	/// </summary>
	private string AppendArguments(string str, ValueNode arg) {
		str += "(";
		while (arg != null) {
			str += arg.GetText();
			arg = arg.GetNext();
			if (arg != null)
				str += ", ";
		}
		str += ")";
		return str;
	}

	/// <summary>
	/// Empties the stack, appending one group per list in pop order. A null stack leaves str
	/// unchanged.
	/// </summary>
	private string AppendArgumentLists(string str, Stack args) {
		while (args != null && args.Count > 0)
			str = AppendArguments(str, (ValueNode)args.Pop());
		return str;
	}

	/// <summary>
	/// Pops one scope entry. Every block tag defined below is nonzero, so an unclosed For, If, Do,
	/// While, Select or Case is reported as a missing End.
	/// </summary>
	public void EndBlockCheck() {
		if (m_converter.ScopeStack.Count == 0)
			return;
		TypeDescriptor block = (TypeDescriptor)m_converter.ScopeStack.Pop();
		if (block.Id != 0)
			m_converter.ReportError(ResourceLookup.GetString("ErrExpected_End"));
	}

	public void WriteExitProperty() {
		string str = m_converter.Indent;
		str += "Exit Property\r\n";
		m_converter.Writer.WriteBody(str);
	}

	/// <summary>
	/// Target of every read and write. Replaceable through SetContext.
	/// </summary>
	private PageConverter m_converter;
	private TranslationContext m_context = null;

	// block kinds kept on the scope stack
	private static int ForBlock = 20;
	private static int IfBlock = 10;
	private static int DoBlock = 30;
	private static int DoConditionBlock = 31;
	public static int WhileBlock = 40;
	private static int SelectBlock = 60;
	private static int CaseBlock = 61;
}
