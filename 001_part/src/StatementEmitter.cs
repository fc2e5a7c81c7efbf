/*
 * Translates parsed script expressions and statements into C# source text and infers a type for
 * each emitted piece. Expression emitters pop operand nodes from the converter's CurrentFrame.
 * They look the member up through the object's ReflectionLookup (Members), its defining
 * SymbolNode, or the symbol tree of a script-defined class (SourceScope), then push the built text
 * back with a TypeReference. Statement emitters instead write a complete indented line through
 * BodyWriter. Argument lists arrive from DetachNodes as a Stack of linked ValueNode chains: the
 * top chain belongs to the member itself, and any further chains become trailing index or call
 * suffixes. The withTargets stack holds the object of each open With block, so a push must come
 * before a dot reference and a matching pop after the block.
 */
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// Besides the With stack it keeps no state of its own; operand nodes, symbols, diagnostics and
/// output all live on the host converter reached through Converter.
/// </summary>
public class StatementEmitter
{
    /// <summary>
    /// Host converter taken from the parser at construction; the emitters read operands from its
    /// CurrentFrame, symbols from Symbols, and write statements and diagnostics through BodyWriter,
    /// ReportWarning and ReportError.
    /// </summary>
    private PageConverter2 Converter;
    private ParserBase Parser;
    /// <summary>
    /// Stack of ValueNode objects, one per open With block, innermost on top; it stays null until
    /// the first push, and the dot-reference paths in EmitIdentifier and EmitObjectReference call
    /// Peek on it, so a push has to precede them.
    /// </summary>
    private Stack withTargets = null;

    /// <summary>
    /// Parser.Host is read once here and cached in Converter for all later calls.
    /// </summary>
    public StatementEmitter(ParserBase Parser)
    {
        this.Parser = Parser;
        Converter = Parser.Host;
    }

    #region Expression

    /// <summary>
    /// Emits a bare identifier as an expression node on the current frame, choosing among a
    /// With-dot stub, an auto-declared unknown name, an indexed or called name, and a plain
    /// variable reference.
    /// </summary>
    public void EmitIdentifier(ExprState Expression)
    {
        // The text is lowercased before the compare, so Err, ERR and err all match; the current
        // page then gets the Microsoft.VisualBasic identifier added, and emission continues below
        // like any other identifier.
        if (Expression.Text.ToLower().Equals("err"))
            BuildContext.CurrentPage.AddIdentifier("Microsoft.VisualBasic");

        // Inside a With block the leading dot arrives with this token kind; only the dot text is
        // pushed, but it carries the type of the innermost With target so the member that follows
        // resolves against that object.
        if ((int)Expression.Kind == Parser2.TokenWithdot)
        {
            // Peek leaves the target on the stack, so the same With target serves every dot
            // reference until the block is closed.
            ValueNode WithElement = (ValueNode)withTargets.Peek();
            Converter.CurrentFrame.AddText(".", WithElement.GetTypeInfo());
            return;
        }

        SymbolNode Var = Converter.Symbols.Lookup(Expression.Text);

        // An unknown name is declared on the spot, given the default mapping and sealed, a warning
        // is raised, and the raw name is pushed with the default type.
        if (Var == null)
        {
            Var = Converter.Symbols.Declare(Expression.Text);
            Var.ResultType = TypeMappings.DefaultMapping;
            Var.SetSealed(true);
            Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Expression.Text }));
            Converter.CurrentFrame.AddText(Expression.Text, TypeMappings.DefaultMapping);
            return;
        }

        // IsResolved marks an identifier followed by an argument list; BuildCallSuffix collapses
        // the pending argument nodes on the frame into one suffix object, whose string form is
        // concatenated below, and Parameters stays null for a plain reference.
        object Parameters = null;
        if (Expression.IsResolved)
            Parameters = Converter.CurrentFrame.BuildCallSuffix();

        string FuncCode = "";
        if (Parameters != null)
        {
            // Request with arguments becomes a QueryString lookup typed System.Object[]; if the
            // suffix text is ("id"), the pushed text is Request.QueryString.GetValues("id"), with
            // the symbol's Name in front.
            if (Expression.Text.ToLower().Equals("request") && Expression.IsResolved)
            {
                FuncCode = Var.Name + ".QueryString.GetValues";
                FuncCode = string.Concat(FuncCode, Parameters);
                Converter.CurrentFrame.AddText(FuncCode, new TypeReference("System.Object[]"));
                return;
            }
            // Known arrays are indexed through ResolveReference rather than the bare name and get
            // the ReferenceMapping type; FuncCode is still empty here, so Concat yields just the
            // resolved reference followed by the suffix.
            if (Var.IsArrayKnown())
            {
                FuncCode = string.Concat(FuncCode, Converter.ResolveReference(Var), Parameters);
                Converter.CurrentFrame.AddText(FuncCode, TypeMappings.ReferenceMapping);
                return;
            }

            // Other calls keep the symbol's name and pick the result type from its declared type
            // name; anything unmatched keeps the symbol's own ResultType.
            string sClType = Var.ResultType.TypeName;
            TypeReference retType = Var.ResultType;
            if (sClType != null)
            {
                // The state test is not chained to the ones after it, so the recordset and COM
                // tests run afterwards and can override the CustomMapping it sets.
                if (ConversionHelpers.IsApplicationOrSessionState(sClType))
                    retType = TypeMappings.CustomMapping;
                if (ConversionHelpers.IsAdoRecordsetType(sClType))
                    retType = new TypeReference("Adodb.Field");
                else if (ConversionHelpers.IsKnownComClass(sClType))
                    retType = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(sClType));
            }

            // Unlike the array case, the symbol's Name is used here rather than ResolveReference,
            // followed directly by the suffix text.
            Converter.CurrentFrame.AddText(Var.Name + Parameters, retType);
            return;
        }

        // A plain reference seals the symbol; a symbol that propagates its type but cannot resolve
        // one yet is fixed to the default mapping, and a still-null ResultType is defaulted so the
        // pushed node always carries a type.
        Var.SetSealed(true);
        if (Var.Propagates && !Var.CanResolve())
            Var.Update(TypeMappings.DefaultMapping);
        FuncCode += Converter.ResolveReference(Var);
        if (Var.ResultType == null)
            Var.ResultType = TypeMappings.DefaultMapping;
        Converter.CurrentFrame.AddText(FuncCode, Var.ResultType);
    }

    /// <summary>
    /// Emits an identifier used as an object, the base of a member access or call. It differs from
    /// EmitIdentifier: an unknown name raises an error but is still emitted, the symbol is
    /// registered with BodyWriter, array indexes are bracketed, and recordset or COM collection
    /// indexes are rewritten as C# indexers.
    /// </summary>
    public void EmitObjectReference(ExprState Expression)
    {
        // Here the dot stands for the whole With target, so the target's full text and type are
        // pushed rather than a lone dot.
        if ((int)Expression.Kind == Parser2.TokenWithdot)
        {
            ValueNode WithElement = (ValueNode)withTargets.Peek();
            Converter.CurrentFrame.AddText(WithElement.GetText(), WithElement.GetTypeInfo());
            return;
        }

        SymbolNode Var = Converter.Symbols.Lookup(Expression.Text);
        // The new symbol gets the default type and, unlike in EmitIdentifier, is neither sealed
        // nor returned early; the steps below emit it like a declared one.
        if (Var == null)
        {
            Var = Converter.Symbols.Declare(Expression.Text);
            Var.ResultType = TypeMappings.DefaultMapping;
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrObject_Required", new object[] { Expression.Text }));
        }
        // Every path past the With case registers the symbol, including one declared just above.
        Converter.BodyWriter.RegisterMember(Var);

        object Parameters = null;
        // Arrays take their arguments through WrapInBrackets and everything else through
        // BuildCallSuffix; the suffix's ToString is what the later checks and concatenation see.
        if (Expression.IsResolved)
        {
            if (Var.IsArrayKnown())
                Parameters = Converter.CurrentFrame.WrapInBrackets();
            else
                Parameters = Converter.CurrentFrame.BuildCallSuffix();
        }

        // FuncCode starts null; both string.Concat and the + operator treat null as an empty
        // string, so the first append yields just the appended text.
        string FuncCode = null;
        if (Parameters != null)
        {
            // Same QueryString rewrite as in EmitIdentifier, typed System.Object[].
            if (Expression.Text.ToLower().Equals("request") && Expression.IsResolved)
            {
                FuncCode = Var.Name + ".QueryString.GetValues";
                FuncCode = string.Concat(FuncCode, Parameters);
                Converter.CurrentFrame.AddText(FuncCode, new TypeReference("System.Object[]"));
                return;
            }
            // Arrays keep the suffix from WrapInBrackets after the resolved reference and are
            // typed with ReferenceMapping.
            if (Var.IsArrayKnown())
            {
                FuncCode = string.Concat(FuncCode, Converter.ResolveReference(Var), Parameters);
                Converter.CurrentFrame.AddText(FuncCode, TypeMappings.ReferenceMapping);
                return;
            }

            string sClType = Var.ResultType.TypeName;
            TypeReference retType = Var.ResultType;
            if (sClType != null)
            {
                // Application or Session state objects keep the call-style suffix after the
                // resolved reference and yield the CustomMapping type.
                if (ConversionHelpers.IsApplicationOrSessionState(sClType))
                {
                    retType = TypeMappings.CustomMapping;
                    FuncCode = string.Concat(FuncCode, Converter.ResolveReference(Var), Parameters);
                }
                else if (ConversionHelpers.IsAdoRecordsetType(sClType))
                {
                    retType = new TypeReference("Adodb.Field");
                    // The suffix becomes an indexer only when it starts with ( and ends with );
                    // Substring drops those two characters, so ("name") turns into ["name"] and
                    // the text is the resolved reference followed by .Fields["name"], typed
                    // Adodb.Field.
                    string Index = Parameters.ToString();
                    if (Index.StartsWith("(") && Index.EndsWith(")"))
                        Index = "[" + Index.Substring(1, Index.Length - 2) + "]";
                    FuncCode = FuncCode + Converter.ResolveReference(Var) + ".Fields" + Index;
                }
                else if (ConversionHelpers.IsKnownComClass(sClType))
                {
                    retType = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(sClType));
                    // Known COM collection classes get the same paren-to-bracket rewrite without
                    // .Fields, and the result type is the item type returned by
                    // MapFieldCollectionToObject.
                    string Index = Parameters.ToString();
                    if (Index.StartsWith("(") && Index.EndsWith(")"))
                        Index = "[" + Index.Substring(1, Index.Length - 2) + "]";
                    FuncCode = FuncCode + Converter.ResolveReference(Var) + Index;
                }
                else
                    FuncCode = string.Concat(FuncCode, Converter.ResolveReference(Var), Parameters);
            }
            else
                FuncCode = string.Concat(FuncCode, Converter.ResolveReference(Var), Parameters);

            // Every branch above built FuncCode from ResolveReference, so the indexed form is
            // pushed with the type chosen for it.
            Converter.CurrentFrame.AddText(FuncCode, retType);
            return;
        }

        // A pending symbol is pushed as its type name instead of a variable reference, typed with
        // its own ResultType.
        if (Var.IsPending)
        {
            Converter.CurrentFrame.AddText(Var.ResultType.TypeName, Var.ResultType);
            return;
        }
        // A plain object reference goes through AddObjectReference, which receives the symbol as
        // well as the resolved text.
        Converter.CurrentFrame.AddObjectReference(Var, Converter.ResolveReference(Var));
    }

    /// <summary>
    /// Emits a New expression. Names not found as global symbols are instantiated directly; script
    /// classes found in the global table are instantiated through their resolved reference, with
    /// this passed to the constructor when their converter is ready and class embedding is on.
    /// </summary>
    public void EmitNewExpression(ExprState Expression)
    {
        SymbolNode ClassSymbol = Converter.Symbols.FindGlobal(Expression.Text);
        // Every class name, found or not, is recorded through RecordLower before the lookup result
        // is checked.
        Converter.BodyWriter.RecordLower(Expression.Text);
        if (ClassSymbol == null)
        {
            // A name that IsRegExpProgId accepts is replaced by the class name from
            // RegExpClassName and typed as that class.
            if (ConversionHelpers.IsRegExpProgId(Expression.Text))
            {
                Converter.CurrentFrame.AddText("new " + ConversionHelpers.RegExpClassName() + "()", new TypeReference(ConversionHelpers.RegExpClassName()));
                return;
            }
            // Any other unknown name is emitted as written, with empty parentheses.
            Converter.CurrentFrame.AddText("new " + Expression.Text + "()", new TypeReference(ConversionHelpers.RegExpClassName()));
            return;
        }

        // A class symbol with its own converter adds that converter's Value as an identifier to
        // the source before instantiation.
        if (ClassSymbol.Converter != null)
        {
            Converter.Source.AddIdentifier(ClassSymbol.Converter.Value);
            // When the class converter is ready and BuildContext.classEmbedIn is set, the instance
            // is built with this as the single constructor argument.
            if (ClassSymbol.Converter.IsReady && BuildContext.classEmbedIn)
            {
                Converter.CurrentFrame.AddText("new " + Converter.ResolveReference(ClassSymbol) + "(this)", new TypeReference(ClassSymbol));
                return;
            }
        }
        // Otherwise the parameterless constructor is used; the type reference is built from the
        // class symbol itself.
        Converter.CurrentFrame.AddText("new " + Converter.ResolveReference(ClassSymbol) + "()", new TypeReference(ClassSymbol));
    }

    /// <summary>
    /// Builds a synthetic expression for the With dot: text . and kind TokenWithdot, which
    /// EmitIdentifier and EmitObjectReference recognise and answer from the top of withTargets.
    /// </summary>
    public ExprState CreateDotReference()
    {
        ExprState Expression = new ExprState();
        Expression.Text = ".";
        Expression.Kind = (MemberFlags)Parser2.TokenWithdot;
        return Expression;
    }

    /// <summary>
    /// Opens a With block: the With expression already emitted onto the frame is popped and becomes
    /// the innermost target. The body matches PushFrame, and the stack is created on first use.
    /// </summary>
    public void OperatorCodes()
    {
        if (withTargets == null)
            withTargets = new Stack();
        ValueNode WithElement = Converter.CurrentFrame.PopNodes(1);
        withTargets.Push(WithElement);
    }

    /// <summary>
    /// Closes a With block. A stack that was never created is ignored, but an existing empty stack
    /// makes Stack.Pop throw InvalidOperationException.
    /// </summary>
    public void PopFrame()
    {
        if (withTargets == null)
            return;
        withTargets.Pop();
    }

    /// <summary>
    /// Opens a With block like OperatorCodes: the top frame node, the With expression just emitted,
    /// is popped and pushed as the innermost target.
    /// </summary>
    public void PushFrame()
    {
        if (withTargets == null)
            withTargets = new Stack();
        ValueNode WithElement = Converter.CurrentFrame.PopNodes(1);
        withTargets.Push(WithElement);
    }

    /// <summary>
    /// Closes a With block, but reports ErrInvalid_EndWith instead of returning silently when no
    /// With has ever been opened; an existing empty stack still throws from Pop.
    /// </summary>
    public void PopFrameOrReportError()
    {
        if (withTargets == null)
        {
            Converter.ReportError(ResourceLookup.GetString("ErrInvalid_EndWith"));
            return;
        }
        withTargets.Pop();
    }

    #endregion Expression

    #region MethodProperty

    /// <summary>
    /// Emits obj.member(args) as an expression node. Members of script-defined classes go to
    /// EmitIndexedCall; others are resolved by reflection in the order field, property, method,
    /// with an array-length fallback for count.
    /// </summary>
    public void EmitCallExpression(ExprState Expression)
    {
        TypeReference Type = null;
        Stack Params = null;
        ValueNode Parameters = null;
        int StackSize = 0;
        // Params is the stack of argument chains from DetachNodes; Peek leaves it intact so
        // EmitIndexedCall can still pop it. StackSize counts the nodes in the top chain, so a(1,
        // 2) gives 2.
        if (Expression.IsResolved)
        {
            Params = Converter.CurrentFrame.DetachNodes();
            Parameters = (ValueNode)Params.Peek();
            for (ValueNode Parameter = Parameters; Parameter != null; Parameter = Parameter.GetNext())
                StackSize++;
        }

        // The object node sits below the argument lists, so it is popped only after they are
        // detached.
        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        TypeReference ObjType = ObjExpression.GetTypeInfo();
        // A non-null SourceScope marks a script-defined class; the untouched Params stack and the
        // count are handed on.
        if (ObjType.SourceScope != null)
        {
            EmitIndexedCall(ObjExpression, Expression, ObjType.SourceScope, StackSize, Params);
            return;
        }
        // The top chain is popped only when it has nodes; Parameters still points at its first
        // node afterwards.
        if (StackSize > 0)
            Params.Pop();

        // Members is the reflection view of the object's type; it is null when the type has no
        // metadata.
        ReflectionLookup Lookup = ObjExpression.GetTypeInfo().Members;
        string FuncCode = ObjExpression.GetText() + ".";

        // Without metadata the member name is appended as written and typed with the default
        // mapping.
        if (Lookup == null)
        {
            Type = TypeMappings.DefaultMapping;
            FuncCode += Expression.Text;
        }
        else
        {
            // Fields win over properties, and methods are searched only when neither exists under
            // the name.
            FieldInfo Field = Lookup.FindField(Expression.Text);
            PropertyInfo Prop = Lookup.FindProperty(Expression.Text);

            // A field is emitted with its reflected name and a parenthesized argument list, empty
            // when there are no arguments, so f with 1 and 2 gives obj.f(1, 2).
            if (Field != null)
            {
                FuncCode += Field.Name;
                Type = new TypeReference(Field.FieldType.FullName);
                FuncCode += "(";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }
            else if (Prop != null)
            {
                // A readable property is emitted by its reflected name followed by its arguments
                // in parentheses.
                if (Prop.CanRead)
                {
                    FuncCode += Prop.Name;
                    // Collections accepted by IsSpecialCollectionType are typed by kind: cookie
                    // collections as System.Web.HttpCookie, static-object collections as
                    // CustomMapping, and the rest as System.Object[], read through .GetValues
                    // before the argument list.
                    if (ConversionHelpers.IsSpecialCollectionType(Prop.PropertyType.FullName))
                    {
                        if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                            Type = new TypeReference("System.Web.HttpCookie");
                        else if (ConversionHelpers.IsStaticObjectsCollection(Prop.PropertyType.FullName))
                            Type = TypeMappings.CustomMapping;
                        else
                        {
                            Type = new TypeReference("System.Object[]");
                            FuncCode += ".GetValues";
                        }
                    }
                    else if (ConversionHelpers.IsKnownComClass(Prop.PropertyType.FullName) && StackSize > 0)
                        Type = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(Prop.PropertyType.FullName));
                    else if (ConversionHelpers.IsAdoRecordsetType(Lookup.TypeName) && Prop.Name.ToLower().Equals("activeconnection"))
                        Type = new TypeReference("ADODB.Connection");
                    else
                    {
                        // Otherwise the property's own type is used; with arguments on a type that
                        // has default members, the type from GetTypeReference replaces it, since
                        // the arguments then index that default member.
                        Type = new TypeReference(Prop.PropertyType.FullName);
                        if (StackSize > 0 && Type.Members != null && Type.Members.HasDefaultMembers())
                        {
                            TypeReference SubType = Type.Members.GetTypeReference();
                            if (SubType != null)
                                Type = SubType;
                        }
                    }

                    FuncCode += "(";
                    while (Parameters != null)
                    {
                        FuncCode += Parameters.GetText();
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
                else
                {
                    // A non-readable property is read through its get accessor method, named by
                    // reflection, whose return type becomes the result; GetParameterCode converts
                    // each argument for the accessor parameter at the same position, so there must
                    // be no more arguments than accessor parameters.
                    MethodInfo MethGet = Prop.GetGetMethod();
                    FuncCode += MethGet.Name;
                    Type = new TypeReference(MethGet.ReturnType.FullName);
                    ParameterInfo[] MethodParams = MethGet.GetParameters();
                    FuncCode += "(";
                    int NumParam = 0;
                    while (Parameters != null)
                    {
                        FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                        NumParam++;
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
            }
            else
            {
                // Candidates are looked up by name and argument count; BestOverloadIndex then
                // picks one from the actual argument nodes.
                ArrayList Methodes = Lookup.FindMethods(Expression.Text, StackSize);
                if (Methodes != null)
                {
                    if (Parameters != null)
                    {
                        int MethodeNum = ConversionHelpers.BestOverloadIndex(Parameters, Methodes);
                        MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
                        FuncCode += Meth.Name;

                        // FuncCode already holds object text, dot and reflected name, so the
                        // lowercased compare matches only when the object text is Server in any
                        // case; the first argument must also be flagged before its unquoted text
                        // is read as a ProgID.
                        if (FuncCode.ToLower().Equals("server.createobject") && Parameters.IsFlagged)
                        {
                            string ProgId = Parameters.GetUnquotedText();
                            // The ProgID is recorded through RecordLower before it is mapped.
                            Converter.BodyWriter.RecordLower(ProgId);
                            // A browser-type ProgID becomes Request.Browser typed
                            // HttpBrowserCapabilities; any other ProgID becomes a type reference
                            // whose creation text comes from BuildCreateObjectExpression. Both
                            // return early, without an argument list.
                            if (ConversionHelpers.IsBrowserTypeProgId(ProgId))
                            {
                                FuncCode = "Request.Browser";
                                Type = new TypeReference("System.Web.HttpBrowserCapabilities");
                            }
                            else
                            {
                                Type = new TypeReference(ProgId);
                                FuncCode = ConversionHelpers.BuildCreateObjectExpression(Type);
                            }
                            Converter.CurrentFrame.AddText(FuncCode, Type);
                            return;
                        }

                        // A normal method call takes the chosen overload's return type, and each
                        // argument is converted against the parameter at its position.
                        Type = new TypeReference(Meth.ReturnType.FullName);
                        ParameterInfo[] MethodParams = Meth.GetParameters();
                        FuncCode += "(";
                        int NumParam = 0;
                        while (Parameters != null)
                        {
                            FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                            NumParam++;
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                    else
                    {
                        // With no arguments the script's own spelling of the name is used and the
                        // type stays null, so the default mapping is applied at the end.
                        FuncCode = FuncCode + Expression.Text + "()";
                    }
                }
                else if (ObjType != null && ObjType.IsArray && Expression.Text.ToLower().Equals("count"))
                {
                    FuncCode = ObjExpression.GetText();
                    FuncCode += ".Length";
                    Converter.CurrentFrame.AddText(FuncCode, TypeMappings.Int32Mapping);
                    return;
                }
            }
        }

        // Branches that set no type fall back to the default mapping before the text is pushed.
        if (Type == null)
            Type = TypeMappings.DefaultMapping;

        Converter.CurrentFrame.AddText(FuncCode, Type);
    }

    /// <summary>
    /// Emits obj.member(args) like EmitCallExpression, but first remaps member names for
    /// browser-capabilities and XML types, maps key on special collections to Keys, omits
    /// parentheses for a plain property read, and supports a second argument list on special
    /// collections.
    /// </summary>
    public void EmitMemberExpression(ExprState Expression)
    {
        TypeReference Type = null;
        Stack Params = null;
        ValueNode Parameters = null;
        int StackSize = 0;
        if (Expression.IsResolved)
        {
            Params = Converter.CurrentFrame.DetachNodes();
            Parameters = (ValueNode)Params.Peek();
            for (ValueNode Parameter = Parameters; Parameter != null; Parameter = Parameter.GetNext())
                StackSize++;
        }

        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        TypeReference ObjType = ObjExpression.GetTypeInfo();
        if (ObjType.SourceScope != null)
        {
            EmitIndexedCall(ObjExpression, Expression, ObjType.SourceScope, StackSize, Params);
            return;
        }

        ReflectionLookup Lookup = ObjExpression.GetTypeInfo().Members;
        string FuncCode = ObjExpression.GetText() + ".";
        if (StackSize > 0)
            Params.Pop();

        if (Lookup == null)
        {
            // Unlike EmitCallExpression, count on an array is recognised here even when the type
            // has no metadata.
            if (ObjType != null && ObjType.IsArray && Expression.Text.ToLower().Equals("count"))
            {
                FuncCode = ObjExpression.GetText();
                FuncCode += ".Length";
                Converter.CurrentFrame.AddText(FuncCode, TypeMappings.Int32Mapping);
                return;
            }
            Type = TypeMappings.DefaultMapping;
            FuncCode += Expression.Text;
        }
        else
        {
            // Browser-capabilities members are renamed through MapVersionProperty, and the renamed
            // text is used for every lookup below.
            if (ConversionHelpers.IsBrowserCapabilitiesType(Lookup.TypeName))
                Expression.Text = ConversionHelpers.MapVersionProperty(Expression.Text);
            else if (XmlMemberMapper.IsXmlNamespace(Lookup.TypeName))
            {
                // For XML types, members that IsSpecialXmlMember accepts are handed entirely to
                // XmlMemberMapper.EmitMemberCall and this method returns without pushing anything
                // itself; other members are only renamed.
                if (XmlMemberMapper.IsSpecialXmlMember(Expression.Text))
                {
                    XmlMemberMapper.EmitMemberCall(Converter, Expression.Text, ObjExpression, Parameters, StackSize);
                    return;
                }
                Expression.Text = XmlMemberMapper.MapMemberName(Lookup.TypeName, Expression.Text);
            }

            // On special collections the member key, in any case, is looked up as Keys.
            if (ConversionHelpers.IsSpecialCollectionType(Lookup.TypeName) && Expression.Text.ToLower().Equals("key"))
                Expression.Text = "Keys";

            FieldInfo Field = Lookup.FindField(Expression.Text);
            PropertyInfo Prop = Lookup.FindProperty(Expression.Text);

            if (Field != null)
            {
                FuncCode += Field.Name;
                Type = new TypeReference(Field.FieldType.FullName);
                FuncCode += "(";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }
            else if (Prop != null)
            {
                if (Prop.CanRead)
                {
                    FuncCode += Prop.Name;

                    // NeedIndexEnd asks for a second argument list after the first; NeedValues
                    // inserts .Values before it for cookie collections.
                    bool NeedIndexEnd = false;
                    bool NeedValues = false;
                    if (ConversionHelpers.IsSpecialCollectionType(Prop.PropertyType.FullName))
                    {
                        // With the top chain already popped, a non-empty Params means a second
                        // list follows, as in obj.Coll("x")(2); the result is then typed string,
                        // and non-cookie collections get .GetValues after the property name.
                        if (Params != null && Params.Count > 0)
                        {
                            Type = TypeMappings.StringMapping;
                            if (!ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                                FuncCode += ".GetValues";
                            else
                                NeedValues = true;
                            NeedIndexEnd = true;
                        }
                        else if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                            Type = new TypeReference("System.Web.HttpCookie");
                        else if (StackSize > 0)
                            Type = TypeMappings.StringMapping;
                        else
                            Type = new TypeReference(Prop.PropertyType.FullName);
                    }
                    else if (ConversionHelpers.IsKnownComClass(Prop.PropertyType.FullName) && StackSize > 0)
                        Type = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(Prop.PropertyType.FullName));
                    else if (ConversionHelpers.IsAdoRecordsetType(Lookup.TypeName) && Prop.Name.ToLower().Equals("activeconnection"))
                        Type = new TypeReference("ADODB.Connection");
                    else
                    {
                        Type = new TypeReference(Prop.PropertyType.FullName);
                        if (StackSize > 0 && Type.Members != null && Type.Members.HasDefaultMembers())
                        {
                            TypeReference SubType = Type.Members.GetTypeReference();
                            if (SubType != null)
                                Type = SubType;
                        }
                    }

                    // Parentheses are added only when there are arguments, so a plain property
                    // read stays obj.Prop.
                    bool bParam = false;
                    if (Parameters != null)
                    {
                        FuncCode += "(";
                        bParam = true;
                    }
                    while (Parameters != null)
                    {
                        FuncCode += Parameters.GetText();
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    if (bParam)
                        FuncCode += ")";

                    if (NeedIndexEnd)
                    {
                        if (NeedValues)
                            FuncCode += ".Values";
                        // The second chain is popped from Params; string, variant and custom
                        // indexes are kept, and other indexes are shifted by one, so
                        // obj.Coll("x")(2) becomes obj.Coll.GetValues("x")(2 - 1).
                        FuncCode += "(";
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            TypeReference SubType = Parameters.GetTypeInfo();
                            if (SubType.IsVariant() || SubType.Kind == MemberFlags.String || SubType.Kind == MemberFlags.Custom)
                                FuncCode += Parameters.GetText();
                            else
                                FuncCode = FuncCode + Parameters.GetText() + " - 1";
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                }
                else
                {
                    // Non-readable properties again go through the get accessor, with positional
                    // argument conversion.
                    MethodInfo MethGet = Prop.GetGetMethod();
                    FuncCode += MethGet.Name;
                    Type = new TypeReference(MethGet.ReturnType.FullName);
                    ParameterInfo[] MethodParams = MethGet.GetParameters();
                    FuncCode += "(";
                    int NumParam = 0;
                    while (Parameters != null)
                    {
                        FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                        NumParam++;
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
            }
            else
            {
                // Methods are looked up by name and argument count, and the best overload is
                // chosen from the argument nodes.
                ArrayList Methodes = Lookup.FindMethods(Expression.Text, StackSize);
                if (Methodes != null)
                {
                    if (Parameters != null)
                    {
                        int MethodeNum = ConversionHelpers.BestOverloadIndex(Parameters, Methodes);
                        MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
                        FuncCode += Meth.Name;

                        if (FuncCode.ToLower().Equals("server.createobject") && Parameters.IsFlagged)
                        {
                            string ProgId = Parameters.GetUnquotedText();
                            Converter.BodyWriter.RecordLower(ProgId);
                            if (ConversionHelpers.IsBrowserTypeProgId(ProgId))
                            {
                                FuncCode = "Request.Browser";
                                Type = new TypeReference("System.Web.HttpBrowserCapabilities");
                            }
                            else
                            {
                                Type = new TypeReference(ProgId);
                                FuncCode = ConversionHelpers.BuildCreateObjectExpression(Type);
                            }
                            Converter.CurrentFrame.AddText(FuncCode, Type);
                            return;
                        }

                        Type = new TypeReference(Meth.ReturnType.FullName);
                        ParameterInfo[] MethodParams = Meth.GetParameters();
                        FuncCode += "(";
                        int NumParam = 0;
                        while (Parameters != null)
                        {
                            FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                            NumParam++;
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                    else
                    {
                        // Without arguments the first candidate's reflected name and return type
                        // are used, unlike EmitCallExpression, which keeps the script spelling and
                        // the default type.
                        MethodInfo Meth = (MethodInfo)Methodes[0];
                        FuncCode += Meth.Name;
                        FuncCode += "()";
                        Type = new TypeReference(Meth.ReturnType.FullName);
                    }
                }
                else if (ObjType != null && ObjType.IsArray && Expression.Text.ToLower().Equals("count"))
                {
                    FuncCode = ObjExpression.GetText();
                    FuncCode += ".Length";
                    Converter.CurrentFrame.AddText(FuncCode, TypeMappings.Int32Mapping);
                    return;
                }
            }
        }

        if (Type == null)
            Type = TypeMappings.DefaultMapping;

        Converter.CurrentFrame.AddText(FuncCode, Type);
    }

    /// <summary>
    /// Infers parameter types for a call on a script-defined class without emitting text. It
    /// consumes the argument lists and the object node and pushes nothing back; variant objects and
    /// other types stop after that. Any exception is swallowed.
    /// </summary>
    public void TryEmitNestedCall(ExprState Expression)
    {
        try
        {
            Stack Params = Converter.CurrentFrame.DetachNodes();
            ValueNode Parameters = (ValueNode)Params.Peek();
            ValueNode FirstParameter = Parameters;
            int StackSize = 0;
            for (; Parameters != null; Parameters = Parameters.GetNext())
                StackSize++;

            ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
            TypeReference ObjType = ObjExpression.GetTypeInfo();
            // A variant object has no known class, so no binding is attempted.
            if (ObjType.IsVariant())
                return;
            // Only SourceScope objects are bound, passing the head of the top argument chain and
            // its length.
            if (ObjType.SourceScope != null)
            {
                BindParameterValues(ObjExpression, Expression, ObjType.SourceScope, StackSize, FirstParameter);
                return;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Counterpart of TryEmitNestedCall for arguments pushed individually: PopScope yields the
    /// count, PopNodes returns that many nodes as a chain, and the object below them is popped
    /// last. Only script-defined classes are bound, and nothing is emitted.
    /// </summary>
    public void EmitCallFromStack(ExprState Expression)
    {
        int StackSize = Converter.CurrentFrame.PopScope();
        ValueNode Parameters = Converter.CurrentFrame.PopNodes(StackSize);
        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        TypeReference ObjType = ObjExpression.GetTypeInfo();
        if (ObjType.SourceScope != null)
            BindParameterValues(ObjExpression, Expression, ObjType.SourceScope, StackSize, Parameters);
    }

    /// <summary>
    /// Binds types for an assignment to a member of a script-defined class. PopNodes(2) returns the
    /// object node linked to the value node through GetNext; no argument lists are passed, so only
    /// the member's own type can be set.
    /// </summary>
    public void EmitIndexedAssignmentCheck(ExprState Expression, bool PopFirst)
    {
        ValueNode LastElement = Converter.CurrentFrame.PopNodes(2);
        TypeReference Type = LastElement.GetTypeInfo();
        if (Type.SourceScope != null)
        {
            // When PopFirst is set, a custom-kind value is resolved as a member access before its
            // type is read.
            if (LastElement.GetNext().GetKind() == MemberFlags.Custom && PopFirst)
                ConversionHelpers.ResolveMemberAccess(LastElement.GetNext());
            BindByRefArguments(LastElement, Expression.Text, Type.SourceScope, null, LastElement.GetNext());
        }
    }

    /// <summary>
    /// Binding for an indexed assignment: the value is on top, the argument lists below it and the
    /// object beneath those, so the pops must run in this order.
    /// </summary>
    public void EmitCallOnStack(ExprState Expression, bool PopFirst)
    {
        ValueNode Value = Converter.CurrentFrame.PopNodes(1);
        Stack Params = Converter.CurrentFrame.DetachNodes();
        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        TypeReference ObjType = ObjExpression.GetTypeInfo();
        if (ObjType.SourceScope != null)
        {
            if (Value.GetKind() == MemberFlags.Custom && PopFirst)
                ConversionHelpers.ResolveMemberAccess(Value);
            BindByRefArguments(ObjExpression, Expression.Text, ObjType.SourceScope, Params, Value);
        }
    }

    /// <summary>
    /// Emits obj.member(args) as an expression with C#-style indexers. It falls back to the
    /// object's defining symbol when reflection finds nothing, writes indexes in brackets, drops
    /// the Item name to index the object directly, fills missing optional arguments, appends extra
    /// argument lists and warns on unknown members. Exceptions are swallowed, and no node is pushed
    /// then.
    /// </summary>
    public void EmitMemberInvocation(ExprState Expression)
    {
        try
        {
            TypeReference Type = null;
            Stack Params = null;
            ValueNode Parameters = null;
            int StackSize = 0;
            if (Expression.IsResolved)
            {
                Params = Converter.CurrentFrame.DetachNodes();
                Parameters = (ValueNode)Params.Peek();
                for (ValueNode Parameter = Parameters; Parameter != null; Parameter = Parameter.GetNext())
                    StackSize++;
            }

            ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
            SymbolNode ObjSymbol = ObjExpression.GetDefinition();
            TypeReference ObjType = ObjExpression.GetTypeInfo();
            if (ObjType.SourceScope != null)
            {
                EmitObjectCallOrProperty(ObjExpression, Expression, ObjType.SourceScope, StackSize, Params);
                return;
            }
            if (StackSize > 0)
                Params.Pop();

            ReflectionLookup Lookup = ObjExpression.GetTypeInfo().Members;
            // FuncCode starts without a trailing dot here; each branch appends the dot together
            // with the member name, which lets Item be omitted.
            string FuncCode = ObjExpression.GetText();

            if (Lookup == null)
            {
                if (ObjType != null && ObjType.IsArray && Expression.Text.ToLower().Equals("count"))
                {
                    FuncCode = ObjExpression.GetText();
                    FuncCode += ".Length";
                    Converter.CurrentFrame.AddText(FuncCode, TypeMappings.Int32Mapping);
                    return;
                }

                Type = TypeMappings.DefaultMapping;
                bool isItem = false;
                // An item member on text that already ends in ] is applied as a further indexer,
                // so object text x[1] with item(2) yields x[1][2]; any other item keeps the dotted
                // call form.
                if (Expression.Text.ToLower().Equals("item"))
                {
                    if (FuncCode.EndsWith("]"))
                        isItem = true;
                    else
                        FuncCode = FuncCode + "." + Expression.Text;
                }
                else
                    FuncCode = FuncCode + "." + Expression.Text;

                // Arguments go in brackets for that item case and in parentheses otherwise.
                if (Expression.IsResolved)
                {
                    if (isItem)
                        FuncCode += "[";
                    else
                        FuncCode += "(";
                    while (Parameters != null)
                    {
                        FuncCode += Parameters.GetText();
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    if (isItem)
                        FuncCode += "]";
                    else
                        FuncCode += ")";
                }
            }
            else
            {
                if (ConversionHelpers.IsBrowserCapabilitiesType(Lookup.TypeName))
                    Expression.Text = ConversionHelpers.MapVersionProperty(Expression.Text);
                else if (XmlMemberMapper.IsXmlNamespace(Lookup.TypeName))
                {
                    if (XmlMemberMapper.IsSpecialXmlMember(Expression.Text))
                    {
                        XmlMemberMapper.EmitMemberCall(Converter, Expression.Text, ObjExpression, Parameters, StackSize);
                        return;
                    }
                    Expression.Text = XmlMemberMapper.MapMemberName(Lookup.TypeName, Expression.Text);
                }

                FieldInfo Field = Lookup.FindField(Expression.Text);
                // Field and property lookups fall back to the defining symbol's members when
                // reflection finds nothing.
                if (Field == null && ObjSymbol != null)
                    Field = ObjSymbol.FindField(Expression.Text);
                PropertyInfo Prop = Lookup.FindProperty(Expression.Text);
                if (Prop == null && ObjSymbol != null)
                    Prop = ObjSymbol.FindProperty(Expression.Text);

                if (Field != null)
                {
                    FuncCode = FuncCode + "." + Field.Name;
                    Type = new TypeReference(Field.FieldType.FullName);
                    // A field with arguments is indexed, each index coerced through CoerceToVbType
                    // to Int32.
                    if (Parameters != null)
                    {
                        FuncCode += "[";
                        while (Parameters != null)
                        {
                            FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.Int32);
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += "]";
                    }
                }
                else if (Prop != null)
                {
                    if (Prop.CanRead)
                    {
                        // The exact-case name Item is left out so the arguments index the object
                        // itself, turning d.Item(k) into d[k]; other spellings keep the name.
                        if (Prop.Name != "Item")
                            FuncCode = FuncCode + "." + Prop.Name;

                        bool NeedIndexEnd = false;
                        bool isCollection = false;
                        bool NeedValues = false;
                        // isCollection makes the first list be written as collection keys below;
                        // with a second list the result is typed string, and cookie collections
                        // insert .Values between the two lists.
                        if (ConversionHelpers.IsSpecialCollectionType(Prop.PropertyType.FullName))
                        {
                            isCollection = true;
                            if (Params != null && Params.Count > 0)
                            {
                                Type = TypeMappings.StringMapping;
                                if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                                    NeedValues = true;
                                NeedIndexEnd = true;
                            }
                            else if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                            {
                                // A cookie collection is typed HttpCookie when indexed and as the
                                // collection type itself when read whole.
                                if (StackSize > 0)
                                    Type = new TypeReference("System.Web.HttpCookie");
                                else
                                    Type = new TypeReference(Prop.PropertyType.FullName);
                            }
                            else if (ConversionHelpers.IsStaticObjectsCollection(Prop.PropertyType.FullName) || ConversionHelpers.IsApplicationOrSessionState(Prop.PropertyType.FullName))
                                Type = TypeMappings.CustomMapping;
                            else if (StackSize > 0)
                                Type = TypeMappings.StringMapping;
                            else
                                Type = new TypeReference(Prop.PropertyType.FullName);
                        }
                        else if (ConversionHelpers.IsKnownComClass(Prop.PropertyType.FullName) && StackSize > 0)
                            Type = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(Prop.PropertyType.FullName));
                        else if (ConversionHelpers.IsAdoRecordsetType(Lookup.TypeName) && Prop.Name.ToLower().Equals("activeconnection"))
                            Type = new TypeReference("ADODB.Connection");
                        else
                        {
                            Type = new TypeReference(Prop.PropertyType.FullName);
                            if (StackSize > 0 && Type.Members != null && Type.Members.HasDefaultMembers())
                            {
                                TypeReference SubType = Type.Members.GetTypeReference();
                                if (SubType != null)
                                    Type = SubType;
                            }
                        }

                        // Indexes are bracketed. For collections, string, variant and custom keys
                        // go through CoerceToVbType as String and other indexes are shifted by
                        // one, so index 3 is written 3 - 1.
                        bool bParam = false;
                        if (Parameters != null)
                        {
                            FuncCode += "[";
                            bParam = true;
                        }
                        while (Parameters != null)
                        {
                            if (isCollection)
                            {
                                TypeReference SubType = Parameters.GetTypeInfo();
                                if (SubType.IsVariant() || SubType.Kind == MemberFlags.String || SubType.Kind == MemberFlags.Custom)
                                    FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.String);
                                else
                                    FuncCode = FuncCode + Parameters.GetText() + " - 1";
                            }
                            else
                            {
                                FuncCode += Parameters.GetText();
                            }
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        if (bParam)
                            FuncCode += "]";

                        // The second list is bracketed and keyed the same way, so on a cookie
                        // collection obj.Cookies("c")("k") gives obj.Cookies[...].Values[...],
                        // each key coerced to string.
                        if (NeedIndexEnd)
                        {
                            if (NeedValues)
                                FuncCode += ".Values";
                            FuncCode += "[";
                            Parameters = (ValueNode)Params.Pop();
                            while (Parameters != null)
                            {
                                TypeReference SubType = Parameters.GetTypeInfo();
                                if (SubType.IsVariant() || SubType.Kind == MemberFlags.String || SubType.Kind == MemberFlags.Custom)
                                    FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.String);
                                else
                                    FuncCode = FuncCode + Parameters.GetText() + " - 1";
                                Parameters = Parameters.GetNext();
                                if (Parameters != null)
                                    FuncCode += ", ";
                            }
                            FuncCode += "]";
                        }
                    }
                    else
                    {
                        // A non-readable property is called through its get accessor with
                        // positionally converted arguments.
                        MethodInfo MethGet = Prop.GetGetMethod();
                        FuncCode = FuncCode + "." + MethGet.Name;
                        Type = new TypeReference(MethGet.ReturnType.FullName);
                        ParameterInfo[] MethodParams = MethGet.GetParameters();
                        FuncCode += "(";
                        int NumParam = 0;
                        while (Parameters != null)
                        {
                            FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                            NumParam++;
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                }
                else
                {
                    // key on a special collection is rewritten before the method lookup:
                    // StaticObjects uses Item and later drops the name to index the object in
                    // brackets, the others use Keys; both write the arguments as collection keys.
                    bool DictionariesOrCollectionMethod = false;
                    bool NoDictionariesNoCollectionMethod = false;
                    if (ConversionHelpers.IsSpecialCollectionType(Lookup.TypeName) && Expression.Text.ToLower().Equals("key"))
                    {
                        if (ConversionHelpers.IsStaticObjectsCollection(Lookup.TypeName))
                        {
                            Expression.Text = "Item";
                            NoDictionariesNoCollectionMethod = true;
                        }
                        else
                            Expression.Text = "Keys";
                        DictionariesOrCollectionMethod = true;
                    }

                    // An empty or null result from reflection falls back to the defining symbol's
                    // methods.
                    ArrayList Methodes = Lookup.FindMethods(Expression.Text, StackSize);
                    if (Methodes == null || Methodes.Count == 0)
                    {
                        if (ObjSymbol != null)
                            Methodes = ObjSymbol.FindMethods(Expression.Text, StackSize);
                    }

                    if (Methodes != null)
                    {
                        if (Parameters != null)
                        {
                            int MethodeNum = ConversionHelpers.BestOverloadIndex(Parameters, Methodes);
                            MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
                            // The name is omitted for the StaticObjects Item case so the brackets
                            // index the object.
                            if (!NoDictionariesNoCollectionMethod)
                                FuncCode = FuncCode + "." + Meth.Name;

                            // Same Server.CreateObject rewrite as in EmitCallExpression, returning
                            // early with the mapped type.
                            if (FuncCode.ToLower().Equals("server.createobject") && Parameters.IsFlagged)
                            {
                                string ProgId = Parameters.GetUnquotedText();
                                Converter.BodyWriter.RecordLower(ProgId);
                                if (ConversionHelpers.IsBrowserTypeProgId(ProgId))
                                {
                                    FuncCode = "Request.Browser";
                                    Type = new TypeReference("System.Web.HttpBrowserCapabilities");
                                }
                                else
                                {
                                    Type = new TypeReference(ProgId);
                                    FuncCode = ConversionHelpers.BuildCreateObjectExpression(Type);
                                }
                                Converter.CurrentFrame.AddText(FuncCode, Type);
                                return;
                            }

                            Type = new TypeReference(Meth.ReturnType.FullName);
                            ParameterInfo[] MethodParams = Meth.GetParameters();
                            if (!NoDictionariesNoCollectionMethod)
                                FuncCode += "(";
                            else
                                FuncCode += "[";

                            int NumParam = 0;
                            while (Parameters != null)
                            {
                                // Collection-key arguments keep string, variant and custom texts
                                // and shift others by one; ordinary arguments are converted for
                                // the parameter at the same position.
                                if (DictionariesOrCollectionMethod)
                                {
                                    TypeReference SubType = Parameters.GetTypeInfo();
                                    if (SubType.IsVariant() || SubType.Kind == MemberFlags.String || SubType.Kind == MemberFlags.Custom)
                                        FuncCode += Parameters.GetText();
                                    else
                                        FuncCode = FuncCode + Parameters.GetText() + " - 1";
                                }
                                else
                                {
                                    FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                                }
                                NumParam++;
                                Parameters = Parameters.GetNext();
                                if (Parameters != null)
                                    FuncCode += ", ";
                            }
                            // Parameters past the supplied arguments get default texts; for a
                            // three-parameter method called with one argument,
                            // GetOptionalParametersCode starts at index 1 and appends , d1, d2.
                            if (MethodParams.Length > StackSize)
                                FuncCode += GetOptionalParametersCode(MethodParams, StackSize);
                            if (!NoDictionariesNoCollectionMethod)
                                FuncCode += ")";
                            else
                                FuncCode += "]";
                        }
                        else
                        {
                            // Without arguments the script spelling is used and the return type
                            // comes from the first candidate.
                            FuncCode = FuncCode + "." + Expression.Text + "()";
                            Type = new TypeReference(((MethodInfo)Methodes[0]).ReturnType.FullName);
                        }
                    }
                    else
                    {
                        // With no method found, count on an array type becomes .Length typed
                        // Int32Mapping.
                        if (ObjType != null && ObjType.IsArray && Expression.Text.ToLower().Equals("count"))
                        {
                            FuncCode = ObjExpression.GetText();
                            FuncCode += ".Length";
                            Converter.CurrentFrame.AddText(FuncCode, TypeMappings.Int32Mapping);
                            return;
                        }

                        // An unknown member is emitted as written, with parenthesized arguments
                        // when present, typed default, and reported as a warning.
                        Type = TypeMappings.DefaultMapping;
                        FuncCode = FuncCode + "." + Expression.Text;
                        if (Expression.IsResolved)
                        {
                            FuncCode += "(";
                            while (Parameters != null)
                            {
                                FuncCode += Parameters.GetText();
                                Parameters = Parameters.GetNext();
                                if (Parameters != null)
                                    FuncCode += ", ";
                            }
                            FuncCode += ")";
                        }
                        Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
                    }
                }
            }

            // Chains still left in Params become trailing call suffixes in pop order; a further
            // list holding 2 adds (2) after the member text.
            if (Expression.IsResolved)
            {
                for (int i = Params.Count; i > 0; i--)
                {
                    Parameters = (ValueNode)Params.Pop();
                    FuncCode += "(";
                    for (; Parameters != null; Parameters = Parameters.Next)
                    {
                        FuncCode += Parameters.GetText();
                        if (Parameters.Next != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
            }

            // Branches without a type fall back to the default mapping.
            if (Type == null)
                Type = TypeMappings.DefaultMapping;

            Converter.CurrentFrame.AddText(FuncCode, Type);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Emits a method call written as a statement and writes it as a full line. Variant objects and
    /// unknown members become late-bound calls, script-defined classes go to EmitProcedureCall, and
    /// mail send calls become SmtpMail.Send. Known methods get the best overload, converted
    /// arguments, defaults for missing optional parameters and any extra lists. Exceptions are
    /// swallowed, and nothing is written then.
    /// </summary>
    public void EmitCallStatement(ExprState Expression)
    {
        try
        {
            Stack Params = Converter.CurrentFrame.DetachNodes();
            ValueNode Parameters = (ValueNode)Params.Peek();
            // For write, compared case-insensitively, custom-kind arguments are resolved as member
            // accesses before the count is taken.
            if (Expression.Text.ToLower().Equals("write"))
                ResolveAllArguments(Parameters);

            // FirstParameter keeps the head of the top chain, because the counting loop leaves
            // Parameters at null.
            ValueNode FirstParameter = Parameters;
            int StackSize = 0;
            for (; Parameters != null; Parameters = Parameters.GetNext())
                StackSize++;

            string FuncCode = null;
            ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
            SymbolNode ObjSymbol = ObjExpression.GetDefinition();
            TypeReference ObjType = ObjExpression.GetTypeInfo();

            if (ObjType.IsVariant())
            {
                // PushLateBoundCall leaves the call text on the frame; it is popped straight back
                // to write the line, so the frame serves as a scratch slot.
                PushLateBoundCall(ObjExpression, Expression.Text, Params);
                Converter.BodyWriter.WriteOutput(Converter.Indent);
                Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
                Converter.BodyWriter.WriteOutput(";\r\n");
                return;
            }
            if (ObjType.SourceScope != null)
            {
                // Script-defined classes receive the first chain and the count; EmitProcedureCall
                // writes the line itself.
                EmitProcedureCall(ObjExpression, Expression, ObjType.SourceScope, StackSize, FirstParameter);
                return;
            }
            // XML special members are emitted by XmlMemberMapper, whose result is popped from the
            // frame and written as the statement; other XML members are only renamed.
            if (XmlMemberMapper.IsXmlNamespace(ObjType.TypeName))
            {
                if (XmlMemberMapper.IsSpecialXmlMember(Expression.Text))
                {
                    XmlMemberMapper.EmitMemberCall(Converter, Expression.Text, ObjExpression, FirstParameter, StackSize);
                    Converter.BodyWriter.WriteOutput(Converter.Indent);
                    Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
                    Converter.BodyWriter.WriteOutput(";\r\n");
                    return;
                }
                Expression.Text = XmlMemberMapper.MapMemberName(ObjType.TypeName, Expression.Text);
            }

            ReflectionLookup Lookup = ObjType.Members;
            ArrayList Methodes = null;
            if (Lookup != null)
                Methodes = Lookup.FindMethods(Expression.Text, StackSize);
            // The defining symbol is consulted only when reflection returns null; an empty list
            // from reflection reaches the test below as is.
            if (Methodes == null && ObjSymbol != null)
                Methodes = ObjSymbol.FindMethods(Expression.Text, StackSize);

            if (Methodes == null || Methodes.Count == 0)
            {
                // When no method is found, a call that IsMailSendMethod accepts becomes
                // SmtpMail.Send: with no arguments the object itself is passed, so m.Send gives
                // SmtpMail.Send(m); with arguments those are passed, comma-separated by counting
                // against StackSize.
                if (ConversionHelpers.IsMailSendMethod(ObjType, Expression.Text))
                {
                    FuncCode = "SmtpMail.Send(";
                    if (StackSize == 0)
                        FuncCode += ObjExpression.GetText();
                    else
                    {
                        int Count = 0;
                        for (; FirstParameter != null; FirstParameter = FirstParameter.GetNext())
                        {
                            FuncCode += FirstParameter.GetText();
                            Count++;
                            if (Count != StackSize)
                                FuncCode += ", ";
                        }
                    }
                    FuncCode += ")";
                    Converter.BodyWriter.WriteOutput(Converter.Indent + FuncCode + ";\r\n");
                    return;
                }

                // Anything else is warned about and written as a late-bound call with all argument
                // lists.
                Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
                PushLateBoundCall(ObjExpression, Expression.Text, Params);
                Converter.BodyWriter.WriteOutput(Converter.Indent);
                Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
                Converter.BodyWriter.WriteOutput(";\r\n");
                return;
            }

            FuncCode = ObjExpression.GetText() + ".";
            // BestOverloadIndex chooses among the candidates from the first chain's nodes, which
            // are null when there are no arguments.
            int MethodeNum = ConversionHelpers.BestOverloadIndex(FirstParameter, Methodes);
            MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
            ParameterInfo[] MethodParams = Meth.GetParameters();
            FuncCode += Meth.Name;
            FuncCode += "(";

            int NumParam = 0;
            // The top chain is popped only now, after lookup, so the late-bound paths above still
            // found it in Params.
            if (FirstParameter != null)
                Params.Pop();
            while (FirstParameter != null)
            {
                FuncCode += GetParameterCode(FirstParameter, MethodParams[NumParam]);
                NumParam++;
                FirstParameter = FirstParameter.GetNext();
                if (FirstParameter != null)
                    FuncCode += ", ";
            }
            // Missing trailing parameters are filled with defaults; with no arguments StartIndex
            // is 0 and no leading comma is written.
            if (MethodParams.Length > StackSize)
                FuncCode += GetOptionalParametersCode(MethodParams, StackSize);
            FuncCode += ")";

            // Remaining chains are appended as further parenthesized argument lists, in pop order.
            for (int i = Params.Count; i > 0; i--)
            {
                ValueNode Extra = (ValueNode)Params.Pop();
                FuncCode += "(";
                while (Extra != null)
                {
                    FuncCode += Extra.GetText();
                    Extra = Extra.GetNext();
                    if (Extra != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }

            Converter.BodyWriter.WriteOutput(Converter.Indent + FuncCode + ";\r\n");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Emits a member used as a statement with no argument list. Fields and readable properties are
    /// written as a bare member access, non-readable properties through their get accessor, methods
    /// through their first candidate with every parameter defaulted, and mail send as SmtpMail.Send
    /// on the object.
    /// </summary>
    public void EmitMethodStatement(ExprState Expression)
    {
        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        string FuncCode = null;
        TypeReference ObjType = ObjExpression.GetTypeInfo();
        SymbolNode ObjSymbol = ObjExpression.GetDefinition();

        // Variant objects produce a late-bound member access with no argument lists, popped back
        // from the frame and written.
        if (ObjType.IsVariant())
        {
            PushLateBoundCall(ObjExpression, Expression.Text, null);
            Converter.BodyWriter.WriteOutput(Converter.Indent);
            Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
            Converter.BodyWriter.WriteOutput(";\r\n");
            return;
        }
        if (ObjType.SourceScope != null)
        {
            // Script-defined classes are handed to EmitProcedureCall with no arguments.
            EmitProcedureCall(ObjExpression, Expression, ObjType.SourceScope, 0, null);
            return;
        }

        ReflectionLookup Lookup = ObjType.Members;
        if (XmlMemberMapper.IsXmlNamespace(ObjType.TypeName))
        {
            if (XmlMemberMapper.IsSpecialXmlMember(Expression.Text))
            {
                XmlMemberMapper.EmitMemberCall(Converter, Expression.Text, ObjExpression, null, 0);
                Converter.BodyWriter.WriteOutput(Converter.Indent);
                Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
                Converter.BodyWriter.WriteOutput(";\r\n");
                return;
            }
            Expression.Text = XmlMemberMapper.MapMemberName(ObjType.TypeName, Expression.Text);
        }

        FuncCode = ObjExpression.GetText() + ".";
        MethodInfo Meth = null;

        // Field, property and method lookups each try reflection first and the defining symbol
        // second.
        if (Lookup != null || ObjSymbol != null)
        {
            FieldInfo Field = null;
            if (Lookup != null)
                Field = Lookup.FindField(Expression.Text);
            if (Field == null && ObjSymbol != null)
                Field = ObjSymbol.FindField(Expression.Text);

            PropertyInfo Prop = null;
            if (Lookup != null)
                Prop = Lookup.FindProperty(Expression.Text);
            if (Prop == null && ObjSymbol != null)
                Prop = ObjSymbol.FindProperty(Expression.Text);

            if (Field != null)
            {
                FuncCode += Field.Name;
            }
            else if (Prop != null)
            {
                // A readable property is written as obj.Prop; a non-readable one as a call to its
                // get accessor with empty parentheses.
                if (Prop.CanRead)
                    FuncCode += Prop.Name;
                else
                {
                    Meth = Prop.GetGetMethod();
                    FuncCode = FuncCode + Meth.Name + "()";
                }
            }
            else
            {
                ArrayList Methodes = null;
                if (Lookup != null)
                    Methodes = Lookup.FindMethods(Expression.Text, 0);
                if (Methodes == null && ObjSymbol != null)
                    Methodes = ObjSymbol.FindMethods(Expression.Text, 0);

                if (Methodes != null)
                {
                    // The first candidate found for zero arguments is used, and every parameter it
                    // declares is filled with a default, so two parameters give obj.M(d0, d1).
                    Meth = (MethodInfo)Methodes[0];
                    FuncCode = FuncCode + Meth.Name + "(";
                    ParameterInfo[] MethodParams = Meth.GetParameters();
                    if (MethodParams.Length > 0)
                        FuncCode += GetOptionalParametersCode(MethodParams, 0);
                    FuncCode += ")";
                }
                else if (ConversionHelpers.IsMailSendMethod(ObjType, Expression.Text))
                {
                    FuncCode = "SmtpMail.Send(";
                    FuncCode += ObjExpression.GetText();
                    FuncCode += ")";
                }
                else
                {
                    FuncCode += Expression.Text;
                    Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
                }
            }
        }
        else
        {
            // With neither metadata nor a defining symbol, the name is written as is and
            // ErrUnknow_ObjectType is reported with the object text.
            FuncCode += Expression.Text;
            Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectType", new object[] { ObjExpression.GetText() }));
        }

        // Branches that reach this point get the statement terminator and are written as one
        // indented line.
        FuncCode += ";\r\n";
        Converter.BodyWriter.WriteOutput(Converter.Indent + FuncCode);
    }

    /// <summary>
    /// Emits obj.member(args) as an expression, warning about unknown types and members. It
    /// distinguishes no metadata and no defining symbol, reflection metadata with a symbol
    /// fallback, and the defining symbol alone. Fields and properties take bracketed indexes, Item
    /// indexes the object directly, and special collections with arguments are typed as cookies or
    /// object arrays.
    /// </summary>
    public void EmitMemberAccessExpression(ExprState Expression)
    {
        TypeReference Type = null;
        Stack Params = null;
        ValueNode Parameters = null;
        int StackSize = 0;
        if (Expression.IsResolved)
        {
            Params = Converter.CurrentFrame.DetachNodes();
            Parameters = (ValueNode)Params.Peek();
            for (ValueNode Parameter = Parameters; Parameter != null; Parameter = Parameter.GetNext())
                StackSize++;
        }

        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        SymbolNode ObjSymbol = ObjExpression.GetDefinition();
        TypeReference ObjType = ObjExpression.GetTypeInfo();
        if (ObjType.SourceScope != null)
        {
            EmitObjectCallOrProperty(ObjExpression, Expression, ObjType.SourceScope, StackSize, Params);
            return;
        }
        if (StackSize > 0)
            Params.Pop();

        ReflectionLookup Lookup = ObjExpression.GetTypeInfo().Members;
        string FuncCode = ObjExpression.GetText() + ".";

        if (Lookup == null && ObjSymbol == null)
        {
            // This warning text is a literal rather than a resource lookup; the call is still
            // emitted as written, typed default.
            Converter.ReportWarning("Don't know the object type: '" + ObjExpression.GetText() + "'");
            Type = TypeMappings.DefaultMapping;
            FuncCode += Expression.Text;
            if (Expression.IsResolved)
            {
                FuncCode += "(";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }
        }
        else if (Lookup != null)
        {
            if (XmlMemberMapper.IsXmlNamespace(Lookup.TypeName))
            {
                if (XmlMemberMapper.IsSpecialXmlMember(Expression.Text))
                {
                    XmlMemberMapper.EmitMemberCall(Converter, Expression.Text, ObjExpression, Parameters, StackSize);
                    return;
                }
                Expression.Text = XmlMemberMapper.MapMemberName(Lookup.TypeName, Expression.Text);
            }

            FieldInfo Field = Lookup.FindField(Expression.Text);
            if (Field == null && ObjSymbol != null)
                Field = ObjSymbol.FindField(Expression.Text);
            PropertyInfo Prop = Lookup.FindProperty(Expression.Text);
            if (Prop == null && ObjSymbol != null)
                Prop = ObjSymbol.FindProperty(Expression.Text);

            if (Field != null)
            {
                FuncCode += Field.Name;
                Type = new TypeReference(Field.FieldType.FullName);
                // A field read without an index takes no brackets.
                if (StackSize > 0)
                    FuncCode += "[";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                if (StackSize > 0)
                    FuncCode += "]";
            }
            else if (Prop != null)
            {
                if (Prop.CanRead)
                {
                    // item in any case is dropped together with the trailing dot, so d.item(k)
                    // becomes d[k].
                    if (Prop.Name.ToLower() != "item")
                        FuncCode += Prop.Name;
                    else
                        FuncCode = FuncCode.Substring(0, FuncCode.Length - 1);

                    // A special collection with arguments is typed HttpCookie for cookies and an
                    // array of System.Object otherwise, without the .GetValues call that
                    // EmitCallExpression adds.
                    if (ConversionHelpers.IsSpecialCollectionType(Prop.PropertyType.FullName) && Parameters != null)
                    {
                        if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                            Type = new TypeReference("System.Web.HttpCookie");
                        else
                            Type = TypeReference.ArrayOf("System.Object");
                    }
                    else if (ConversionHelpers.IsKnownComClass(Prop.PropertyType.FullName) && StackSize > 0)
                        Type = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(Prop.PropertyType.FullName));
                    else if (ConversionHelpers.IsAdoRecordsetType(Lookup.TypeName) && Prop.Name.ToLower().Equals("activeconnection"))
                        Type = new TypeReference("ADODB.Connection");
                    else
                    {
                        Type = new TypeReference(Prop.PropertyType.FullName);
                        if (StackSize > 0 && Type.Members != null && Type.Members.HasDefaultMembers())
                        {
                            TypeReference SubType = Type.Members.GetTypeReference();
                            if (SubType != null)
                                Type = SubType;
                        }
                    }

                    bool bParam = false;
                    if (Parameters != null)
                    {
                        FuncCode += "[";
                        bParam = true;
                    }
                    while (Parameters != null)
                    {
                        FuncCode += Parameters.GetText();
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    if (bParam)
                        FuncCode += "]";
                }
                else
                {
                    MethodInfo MethGet = Prop.GetGetMethod();
                    FuncCode += MethGet.Name;
                    Type = new TypeReference(MethGet.ReturnType.FullName);
                    ParameterInfo[] MethodParams = MethGet.GetParameters();
                    FuncCode += "(";
                    int NumParam = 0;
                    while (Parameters != null)
                    {
                        FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                        NumParam++;
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
            }
            else
            {
                // Methods come from reflection first and the defining symbol when that gives none.
                ArrayList Methodes = Lookup.FindMethods(Expression.Text, StackSize);
                if (Methodes == null || Methodes.Count == 0)
                {
                    if (ObjSymbol != null)
                        Methodes = ObjSymbol.FindMethods(Expression.Text, StackSize);
                }

                if (Methodes != null)
                {
                    if (Parameters != null)
                    {
                        int MethodeNum = ConversionHelpers.BestOverloadIndex(Parameters, Methodes);
                        MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
                        FuncCode += Meth.Name;

                        if (FuncCode.ToLower().Equals("server.createobject") && Parameters.IsFlagged)
                        {
                            string ProgId = Parameters.GetUnquotedText();
                            Converter.BodyWriter.RecordLower(ProgId);
                            if (ConversionHelpers.IsBrowserTypeProgId(ProgId))
                            {
                                FuncCode = "Request.Browser";
                                Type = new TypeReference("System.Web.HttpBrowserCapabilities");
                            }
                            else
                            {
                                Type = new TypeReference(ProgId);
                                FuncCode = ConversionHelpers.BuildCreateObjectExpression(Type);
                            }
                            Converter.CurrentFrame.AddText(FuncCode, Type);
                            return;
                        }

                        Type = new TypeReference(Meth.ReturnType.FullName);
                        ParameterInfo[] MethodParams = Meth.GetParameters();
                        FuncCode += "(";
                        int NumParam = 0;
                        while (Parameters != null)
                        {
                            FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                            NumParam++;
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                    else
                    {
                        // Without arguments the script spelling and empty parentheses are used,
                        // and the type is left to the default mapping.
                        FuncCode = FuncCode + Expression.Text + "()";
                    }
                }
                else
                {
                    // Unknown members are emitted as written, typed default, with a warning.
                    Type = TypeMappings.DefaultMapping;
                    FuncCode += Expression.Text;
                    if (Expression.IsResolved)
                    {
                        FuncCode += "(";
                        while (Parameters != null)
                        {
                            FuncCode += Parameters.GetText();
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                    Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
                }
            }
        }
        else
        {
            // Only the defining symbol is known here, so fields, properties and methods are
            // searched through it alone; the emitted forms match the branch above, except that
            // item keeps its name.
            FieldInfo Field = ObjSymbol.FindField(Expression.Text);
            PropertyInfo Prop = ObjSymbol.FindProperty(Expression.Text);

            if (Field != null)
            {
                FuncCode += Field.Name;
                Type = new TypeReference(Field.FieldType.FullName);
                if (StackSize > 0)
                    FuncCode += "[";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                if (StackSize > 0)
                    FuncCode += "]";
            }
            else if (Prop != null)
            {
                if (Prop.CanRead)
                {
                    FuncCode += Prop.Name;

                    if (ConversionHelpers.IsSpecialCollectionType(Prop.PropertyType.FullName) && Parameters != null)
                    {
                        if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                            Type = new TypeReference("System.Web.HttpCookie");
                        else
                            Type = TypeReference.ArrayOf("System.Object");
                    }
                    else if (ConversionHelpers.IsKnownComClass(Prop.PropertyType.FullName) && StackSize > 0)
                        Type = new TypeReference(ConversionHelpers.MapFieldCollectionToObject(Prop.PropertyType.FullName));
                    else if (Lookup != null && ConversionHelpers.IsAdoRecordsetType(Lookup.TypeName) && Prop.Name.ToLower().Equals("activeconnection"))
                        Type = new TypeReference("ADODB.Connection");
                    else
                    {
                        Type = new TypeReference(Prop.PropertyType.FullName);
                        if (StackSize > 0 && Type.Members != null && Type.Members.HasDefaultMembers())
                        {
                            TypeReference SubType = Type.Members.GetTypeReference();
                            if (SubType != null)
                                Type = SubType;
                        }
                    }

                    bool bParam = false;
                    if (Parameters != null)
                    {
                        FuncCode += "[";
                        bParam = true;
                    }
                    while (Parameters != null)
                    {
                        FuncCode += Parameters.GetText();
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    if (bParam)
                        FuncCode += "]";
                }
                else
                {
                    MethodInfo MethGet = Prop.GetGetMethod();
                    FuncCode += MethGet.Name;
                    Type = new TypeReference(MethGet.ReturnType.FullName);
                    ParameterInfo[] MethodParams = MethGet.GetParameters();
                    FuncCode += "(";
                    int NumParam = 0;
                    while (Parameters != null)
                    {
                        FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                        NumParam++;
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
            }
            else
            {
                ArrayList Methodes = ObjSymbol.FindMethods(Expression.Text, StackSize);
                if (Methodes != null)
                {
                    if (Parameters != null)
                    {
                        int MethodeNum = ConversionHelpers.BestOverloadIndex(Parameters, Methodes);
                        MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
                        FuncCode += Meth.Name;

                        if (FuncCode.ToLower().Equals("server.createobject") && Parameters.IsFlagged)
                        {
                            string ProgId = Parameters.GetUnquotedText();
                            Converter.BodyWriter.RecordLower(ProgId);
                            if (ConversionHelpers.IsBrowserTypeProgId(ProgId))
                            {
                                FuncCode = "Request.Browser";
                                Type = new TypeReference("System.Web.HttpBrowserCapabilities");
                            }
                            else
                            {
                                Type = new TypeReference(ProgId);
                                FuncCode = ConversionHelpers.BuildCreateObjectExpression(Type);
                            }
                            Converter.CurrentFrame.AddText(FuncCode, Type);
                            return;
                        }

                        Type = new TypeReference(Meth.ReturnType.FullName);
                        ParameterInfo[] MethodParams = Meth.GetParameters();
                        FuncCode += "(";
                        int NumParam = 0;
                        while (Parameters != null)
                        {
                            FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                            NumParam++;
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                    else
                    {
                        FuncCode = FuncCode + Expression.Text + "()";
                    }
                }
                else
                {
                    Type = TypeMappings.DefaultMapping;
                    FuncCode += Expression.Text;
                    if (Expression.IsResolved)
                    {
                        FuncCode += "(";
                        while (Parameters != null)
                        {
                            FuncCode += Parameters.GetText();
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += ")";
                    }
                    Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
                }
            }
        }

        if (Type == null)
            Type = TypeMappings.DefaultMapping;

        Converter.CurrentFrame.AddText(FuncCode, Type);
    }

    /// <summary>
    /// Emits a statement call whose arguments were pushed individually: PopScope gives the count,
    /// PopNodes returns them as one chain, and the object is popped last. It handles Response.Write
    /// directly, then tries late binding, script classes, XML mapping, reflected or symbol methods
    /// and mail send, and ends with a warned late-bound call.
    /// </summary>
    public void EmitCallStatementWithArgs(ExprState Expression)
    {
        int StackSize = Converter.CurrentFrame.PopScope();
        ValueNode Parameters = Converter.CurrentFrame.PopNodes(StackSize);
        string FuncCode = "";
        ValueNode ObjExpression = Converter.CurrentFrame.PopNodes(1);
        SymbolNode ObjSymbol = ObjExpression.GetDefinition();
        TypeReference ObjType = ObjExpression.GetTypeInfo();

        // Write on an object typed exactly System.Web.HttpResponse is written without overload
        // lookup after resolving custom-kind arguments, so Response.Write a, b gives
        // Response.Write(a, b).
        if (Expression.Text.ToLower().Equals("write") && ObjType != null && ObjType.TypeName == "System.Web.HttpResponse")
        {
            string WriteCode = ObjExpression.GetText();
            WriteCode += ".Write(";
            ResolveAllArguments(Parameters);
            while (Parameters != null)
            {
                WriteCode += Parameters.GetText();
                Parameters = Parameters.GetNext();
                if (Parameters != null)
                    WriteCode += ", ";
            }
            WriteCode += ")";
            Converter.BodyWriter.WriteOutput(Converter.Indent);
            Converter.BodyWriter.WriteOutput(WriteCode);
            Converter.BodyWriter.WriteOutput(";\r\n");
            return;
        }

        // Variant objects are warned about, and the chain is wrapped in a one-entry stack so
        // PushLateBoundCall appends it as a single parenthesized list, giving obj.m(a, b), or
        // obj.m() when there are no arguments.
        if (ObjType.IsVariant())
        {
            Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectType", new object[] { ObjExpression.GetText() }));
            Stack LateParams = new Stack();
            LateParams.Push(Parameters);
            PushLateBoundCall(ObjExpression, Expression.Text, LateParams);
            Converter.BodyWriter.WriteOutput(Converter.Indent);
            Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
            Converter.BodyWriter.WriteOutput(";\r\n");
            return;
        }
        if (ObjType.SourceScope != null)
        {
            EmitProcedureCall(ObjExpression, Expression, ObjType.SourceScope, StackSize, Parameters);
            return;
        }

        ReflectionLookup Lookup = ObjType.Members;
        if (XmlMemberMapper.IsXmlNamespace(ObjType.TypeName))
        {
            if (XmlMemberMapper.IsSpecialXmlMember(Expression.Text))
            {
                XmlMemberMapper.EmitMemberCall(Converter, Expression.Text, ObjExpression, Parameters, StackSize);
                Converter.BodyWriter.WriteOutput(Converter.Indent);
                Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
                Converter.BodyWriter.WriteOutput(";\r\n");
                return;
            }
            Expression.Text = XmlMemberMapper.MapMemberName(ObjType.TypeName, Expression.Text);
        }

        ArrayList Methodes = null;
        if (Lookup != null)
            Methodes = Lookup.FindMethods(Expression.Text, StackSize);
        if (Methodes == null && ObjSymbol != null)
            Methodes = ObjSymbol.FindMethods(Expression.Text, StackSize);

        // A found method uses the best overload, converts arguments by position and fills missing
        // trailing parameters with defaults.
        if (Methodes != null)
        {
            FuncCode = FuncCode + ObjExpression.GetText() + ".";
            int MethodeNum = ConversionHelpers.BestOverloadIndex(Parameters, Methodes);
            MethodInfo Meth = (MethodInfo)Methodes[MethodeNum];
            ParameterInfo[] MethodParams = Meth.GetParameters();
            FuncCode += Meth.Name;
            FuncCode += "(";
            int NumParam = 0;
            while (Parameters != null)
            {
                FuncCode += GetParameterCode(Parameters, MethodParams[NumParam]);
                NumParam++;
                Parameters = Parameters.GetNext();
                if (Parameters != null)
                    FuncCode += ", ";
            }
            if (MethodParams.Length > StackSize)
                FuncCode += GetOptionalParametersCode(MethodParams, StackSize);
            FuncCode += ")";
        }
        else if (ConversionHelpers.IsMailSendMethod(ObjType, Expression.Text))
        {
            // Mail send takes the object when there are no arguments and the arguments otherwise.
            FuncCode = "SmtpMail.Send(";
            if (StackSize == 0)
                FuncCode += ObjExpression.GetText();
            else
            {
                int Count = 0;
                for (; Parameters != null; Parameters = Parameters.GetNext())
                {
                    FuncCode += Parameters.GetText();
                    Count++;
                    if (Count != StackSize)
                        FuncCode += ", ";
                }
            }
            FuncCode += ")";
        }
        else
        {
            // Unknown members are warned about and written late-bound, in the same form as the
            // variant case.
            Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
            Stack LateParams = new Stack();
            LateParams.Push(Parameters);
            PushLateBoundCall(ObjExpression, Expression.Text, LateParams);
            Converter.BodyWriter.WriteOutput(Converter.Indent);
            Converter.BodyWriter.WriteOutput(Converter.CurrentFrame.PopNodes(1).GetText());
            Converter.BodyWriter.WriteOutput(";\r\n");
            return;
        }

        Converter.BodyWriter.WriteOutput(Converter.Indent + FuncCode + ";\r\n");
    }

    #endregion MethodProperty

    #region Assignement

    /// <summary>
    /// Emits obj.member = value for a plain assignment. PopNodes(2) returns the object node linked
    /// to the value through GetNext. Script classes go to EmitLetProperty and variants to a
    /// late-bound assignment; otherwise fields, writable properties, set accessors and a redirect
    /// of open to a method call are tried. Exceptions are reported as errors.
    /// </summary>
    public void EmitLetAssignment(string ExpressionName, bool PopFirst)
    {
        try
        {
            ValueNode LastElement = Converter.CurrentFrame.PopNodes(2);
            TypeReference Type = LastElement.GetTypeInfo();
            // With PopFirst a custom-kind value is resolved as a member access before any branch
            // uses it.
            if (PopFirst && LastElement.GetNext().GetKind() == MemberFlags.Custom)
                ConversionHelpers.ResolveMemberAccess(LastElement.GetNext());

            if (Type.SourceScope != null)
            {
                EmitLetProperty(LastElement, ExpressionName, Type.SourceScope, null, LastElement.GetNext());
                return;
            }
            if (Type.IsVariant())
            {
                EmitLateBoundAssignment(LastElement, ExpressionName, null, LastElement.GetNext());
                return;
            }

            ReflectionLookup Lookup = Type.Members;
            // XML member names are mapped before the lookup.
            if (XmlMemberMapper.IsXmlNamespace(Type.TypeName))
                ExpressionName = XmlMemberMapper.MapMemberName(Type.TypeName, ExpressionName);

            // The line starts with the current indent, then the object text and a dot.
            string FuncCode = Converter.Indent;
            MethodInfo Meth = null;
            SymbolNode Var = LastElement.GetDefinition();
            FuncCode = FuncCode + LastElement.GetText() + ".";

            if (Lookup != null || Var != null)
            {
                FieldInfo Field = null;
                if (Lookup != null)
                    Field = Lookup.FindField(ExpressionName);
                if (Field == null && Var != null)
                    Field = Var.FindField(ExpressionName);

                PropertyInfo Prop = null;
                if (Lookup != null)
                    Prop = Lookup.FindProperty(ExpressionName);
                if (Prop == null && Var != null)
                    Prop = Var.FindProperty(ExpressionName);

                if (Field != null)
                {
                    FuncCode += Field.Name;
                    FuncCode = FuncCode + " = " + LastElement.GetNext().GetText();
                }
                else if (Prop != null)
                {
                    if (Prop.CanWrite)
                    {
                        FuncCode += Prop.Name;
                        // A writable property converts the value to the property type through
                        // ConvertEnumOrObject, whereas a field takes the value text unconverted.
                        FuncCode = FuncCode + " = " + ValueConverter.ConvertEnumOrObject(LastElement.GetNext(), Prop.PropertyType);
                    }
                    else
                    {
                        // A non-writable property uses its set accessor when reflection returns
                        // one, called with the value converted to the first parameter's type; with
                        // none, a warning is raised and a plain assignment written anyway.
                        Meth = Prop.GetSetMethod();
                        if (Meth == null)
                        {
                            Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrInvalid_Assignment", new object[] { Prop.Name }));
                            FuncCode = FuncCode + Prop.Name + " = ";
                            FuncCode += LastElement.GetNext().GetText();
                        }
                        else
                        {
                            FuncCode = FuncCode + Meth.Name + "(";
                            ParameterInfo[] ParamsMeth = Meth.GetParameters();
                            FuncCode += ValueConverter.ConvertEnumOrObject(LastElement.GetNext(), ParamsMeth[0].ParameterType);
                            FuncCode += ")";
                        }
                    }
                }
                else
                {
                    // Unknown members on array/object or XML types are warned about and written as
                    // a plain assignment.
                    if (ConversionHelpers.IsArrayOrObjectType(Type.TypeName) || XmlMemberMapper.IsXmlNamespace(Type.TypeName))
                    {
                        Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { ExpressionName }));
                    }
                    else
                    {
                        // open, in any case, is treated as a method call: both nodes and an
                        // argument count of 0 are pushed back, EmitCallStatementWithArgs writes
                        // the statement, and no assignment is written here.
                        if (ExpressionName.ToLower().Equals("open"))
                        {
                            ExprState FakeExpression = new ExprState();
                            FakeExpression.Text = ExpressionName;
                            FakeExpression.IsResolved = false;
                            Converter.CurrentFrame.AddNode(LastElement);
                            Converter.CurrentFrame.AddNode(LastElement.GetNext());
                            Converter.CurrentFrame.PushScope(0);
                            EmitCallStatementWithArgs(FakeExpression);
                            return;
                        }
                        Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { ExpressionName }));
                    }
                    FuncCode += ExpressionName;
                    FuncCode = FuncCode + " = " + LastElement.GetNext().GetText();
                }
            }
            else
            {
                // No metadata and no defining symbol: ErrUnknow_ObjectType is reported and a plain
                // assignment written.
                Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectType", new object[] { LastElement.GetText() }));
                FuncCode += ExpressionName;
                FuncCode = FuncCode + " = " + LastElement.GetNext().GetText();
            }

            FuncCode += ";\r\n";
            Converter.BodyWriter.WriteOutput(FuncCode);
        }
        catch (Exception e)
        {
            // Any exception becomes a conversion error carrying its message, and the line is not
            // written.
            Converter.ReportError(e.Message);
        }
    }

    /// <summary>
    /// Emits an assignment whose target has argument lists, such as obj.member(args) = value. The
    /// value is on top of the frame, the detached lists below it and the object beneath them.
    /// Variant, script-class and metadata-less targets are delegated; otherwise fields, cookie
    /// collections, writable properties, set accessors, dictionary keys, mail values and methods
    /// taking the value last are tried.
    /// </summary>
    public void EmitSetAssignment(string ExpressionName, bool PopFirst)
    {
        try
        {
            ValueNode Value = Converter.CurrentFrame.PopNodes(1);
            Stack Params = Converter.CurrentFrame.DetachNodes();
            // DeclareSize counts argument lists and FuncSize counts arguments in the top list, so
            // obj.c("a")("b") = v gives two lists and FuncSize 1.
            int DeclareSize = Params.Count;
            // With PopFirst, a custom-kind value is resolved as a member access first.
            if (PopFirst && Value.GetKind() == MemberFlags.Custom)
                ConversionHelpers.ResolveMemberAccess(Value);

            string FuncCode = Converter.Indent;
            int FuncSize = 0;
            ValueNode Parameters = null;
            if (Params != null && Params.Count > 0)
            {
                Parameters = (ValueNode)Params.Peek();
                for (; Parameters != null; Parameters = Parameters.GetNext())
                    FuncSize++;
            }

            ValueNode LastElement = Converter.CurrentFrame.PopNodes(1);
            SymbolNode Var = LastElement.GetDefinition();
            TypeReference Type = LastElement.GetTypeInfo();
            if (Type.IsVariant())
            {
                EmitLateBoundAssignment(LastElement, ExpressionName, Params, Value);
                return;
            }
            if (Type.SourceScope != null)
            {
                EmitLetProperty(LastElement, ExpressionName, Type.SourceScope, Params, Value);
                return;
            }

            ReflectionLookup Lookup = Type.Members;
            // Without reflection metadata the assignment is written late-bound, before any symbol
            // lookup.
            if (Lookup == null)
            {
                EmitLateBoundAssignment(LastElement, ExpressionName, Params, Value);
                return;
            }
            if (XmlMemberMapper.IsXmlNamespace(Type.TypeName))
                ExpressionName = XmlMemberMapper.MapMemberName(Type.TypeName, ExpressionName);

            FuncCode += LastElement.GetText();

            FieldInfo Field = Lookup.FindField(ExpressionName);
            if (Field == null && Var != null)
                Field = Var.FindField(ExpressionName);
            PropertyInfo Prop = Lookup.FindProperty(ExpressionName);
            if (Prop == null && Var != null)
                Prop = Var.FindProperty(ExpressionName);

            // A field is written with bracketed indexes from the top list, as obj.f[1, 2] = value.
            if (Field != null)
            {
                FuncCode = FuncCode + "." + Field.Name;
                FuncCode += "[";
                Parameters = (ValueNode)Params.Pop();
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += "]";
                FuncCode = FuncCode + " = " + Value.GetText();
            }
            else if (Prop != null)
            {
                // Cookie collections take the value coerced to string: one list writes
                // obj.Prop[k].Value = v, two lists write obj.Prop[k].Values[i] = v, with a numeric
                // i shifted down by one.
                if (ConversionHelpers.IsCookieCollectionType(Prop.PropertyType.FullName))
                {
                    if (DeclareSize == 1)
                    {
                        FuncCode = FuncCode + "." + Prop.Name;
                        FuncCode += "[";
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            FuncCode += Parameters.GetText();
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += "].Value = ";
                        FuncCode += ConversionHelpers.CoerceToVbType(Value, MemberFlags.String);
                    }
                    else
                    {
                        FuncCode = FuncCode + "." + Prop.Name + "[";
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            FuncCode += Parameters.GetText();
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += "].Values[";
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            TypeReference Type2 = Parameters.GetTypeInfo();
                            if (Type2.IsVariant() || Type2.Kind == MemberFlags.String || Type2.Kind == MemberFlags.Custom)
                                FuncCode += Parameters.GetText();
                            else
                                FuncCode = FuncCode + Parameters.GetText() + " - 1";
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        FuncCode += "]";
                        FuncCode = FuncCode + " = " + ConversionHelpers.CoerceToVbType(Value, MemberFlags.String);
                    }
                }
                else if (Prop.CanWrite)
                {
                    // Item in any case is omitted so the indexes apply to the object; its string,
                    // variant and custom keys go through CoerceToVbType as String, and other
                    // indexes are written as is.
                    bool isItem = false;
                    if (Prop.Name.ToLower() != "item")
                        FuncCode = FuncCode + "." + Prop.Name;
                    else
                        isItem = true;

                    // Brackets are written only when the top list has arguments, but the list is
                    // popped either way.
                    if (FuncSize > 0)
                        FuncCode += "[";
                    Parameters = (ValueNode)Params.Pop();
                    while (Parameters != null)
                    {
                        if (isItem)
                        {
                            TypeReference SubType = Parameters.GetTypeInfo();
                            if (SubType.IsVariant() || SubType.Kind == MemberFlags.String || SubType.Kind == MemberFlags.Custom)
                                FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.String);
                            else
                                FuncCode += Parameters.GetText();
                        }
                        else
                        {
                            FuncCode += Parameters.GetText();
                        }
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    if (FuncSize > 0)
                        FuncCode += "]";

                    // ADO Fields-type properties get .Value after an index, as in
                    // rs.Fields[x].Value = v; other types get a property appended when
                    // MapValueHolderProperty returns a name for them.
                    if (ConversionHelpers.IsAdoFieldsType(Prop.PropertyType.FullName))
                    {
                        if (FuncSize > 0)
                            FuncCode += ".Value";
                    }
                    else
                    {
                        string sOpt = ConversionHelpers.MapValueHolderProperty(Prop.PropertyType.FullName);
                        if (sOpt != null)
                            FuncCode = FuncCode + "." + sOpt;
                    }

                    FuncCode += " = ";
                    FuncCode += Value.GetText();
                }
                else
                {
                    // A non-writable property falls back to its public set accessor, called with
                    // the converted indexes, a comma and the value, giving obj.set_X(a,v) for
                    // index a.
                    MethodInfo MethPut = Prop.GetSetMethod(false);
                    if (MethPut != null)
                    {
                        FuncCode = FuncCode + "." + MethPut.Name;
                        FuncCode += "(";
                        ParameterInfo[] ParamsMeth = MethPut.GetParameters();
                        int NumParam = 0;
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            FuncCode += ValueConverter.ConvertEnumOrObject(Parameters, ParamsMeth[NumParam].ParameterType);
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                            NumParam++;
                        }
                        FuncCode += ",";
                        FuncCode += Value.GetText();
                        FuncCode += ")";
                    }
                    else
                    {
                        // With no public setter the property is written as an assignment anyway,
                        // with the same index and value-holder handling as the writable case.
                        FuncCode = FuncCode + "." + Prop.Name;
                        if (FuncSize > 0)
                            FuncCode += "[";
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            FuncCode += Parameters.GetText();
                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                        if (FuncSize > 0)
                            FuncCode += "]";

                        if (ConversionHelpers.IsAdoFieldsType(Prop.PropertyType.FullName))
                        {
                            if (FuncSize > 0)
                                FuncCode += ".Value";
                        }
                        else
                        {
                            string sOpt = ConversionHelpers.MapValueHolderProperty(Prop.PropertyType.FullName);
                            if (sOpt != null)
                                FuncCode = FuncCode + "." + sOpt;
                        }
                        FuncCode += " = ";
                        FuncCode += Value.GetText();
                    }
                }
            }
            else if (ConversionHelpers.IsScriptingDictionaryKey(Type.TypeName, ExpressionName))
            {
                // A target that IsScriptingDictionaryKey accepts becomes a setKey call with the
                // first node of the top list and the value.
                FuncCode += ".setKey(";
                Parameters = (ValueNode)Params.Pop();
                FuncCode += Parameters.GetText();
                FuncCode += ", ";
                FuncCode += Value.GetText();
                FuncCode += ")";
            }
            else if (ConversionHelpers.IsCdontsMailValue(Type.TypeName, ExpressionName))
            {
                // A target that IsCdontsMailValue accepts becomes a setValue call with the first
                // node of the top list and the value.
                FuncCode += ".setValue(";
                Parameters = (ValueNode)Params.Pop();
                FuncCode += Parameters.GetText();
                FuncCode += ", ";
                FuncCode += Value.GetText();
                FuncCode += ")";
            }
            else
            {
                // Unknown members on array/object or XML types are warned about and assigned
                // late-bound.
                if (ConversionHelpers.IsArrayOrObjectType(Type.TypeName) || XmlMemberMapper.IsXmlNamespace(Type.TypeName))
                {
                    Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { ExpressionName }));
                    EmitLateBoundAssignment(LastElement, ExpressionName, Params, Value);
                    return;
                }

                // Methods are sought with one more parameter than the arguments because the value
                // becomes the last argument, so obj.Put(a) = v is written obj.Put(a, v).
                ArrayList Methodes = Lookup.FindMethods(ExpressionName, FuncSize + 1);
                if (Methodes == null && Var != null)
                    Methodes = Var.FindMethods(ExpressionName, FuncSize + 1);
                if (Methodes != null)
                {
                    MethodInfo Meth = (MethodInfo)Methodes[0];
                    FuncCode = FuncCode + "." + Meth.Name;
                    ParameterInfo[] ParamsMeth = Meth.GetParameters();
                    FuncCode += "(";
                    int NumParam = 0;
                    if (Params != null && Params.Count > 0)
                    {
                        Parameters = (ValueNode)Params.Pop();
                        while (Parameters != null)
                        {
                            FuncCode += GetParameterCode(Parameters, ParamsMeth[NumParam]);
                            NumParam++;
                            Parameters = Parameters.GetNext();
                            FuncCode += ", ";
                        }
                    }
                    FuncCode += Value.GetText();
                    FuncCode += ")";
                }
                else
                {
                    // No matching method: the assignment is written late-bound and a warning
                    // follows.
                    EmitLateBoundAssignment(LastElement, ExpressionName, Params, Value);
                    Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { ExpressionName }));
                    return;
                }
            }

            // The terminator is added and the finished line written.
            FuncCode += ";\r\n";
            Converter.BodyWriter.WriteOutput(FuncCode);
        }
        catch (Exception e)
        {
            // A failure reports both an unknown-member warning and the exception message; nothing
            // is written.
            Converter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { ExpressionName }));
            Converter.ReportError(e.Message);
        }
    }

    #endregion Assignement

    #region WORKERS

    /// <summary>
    /// Infers parameter types of a script-defined procedure from the arguments at a call site,
    /// emitting no text. Missing, KindNone and KindFrozen members are reported as errors, and only
    /// KindPending and KindVoid members have their parameter entries updated.
    /// </summary>
    public void BindParameterValues(ValueNode ObjExpression, ExprState Expression, SymbolNode Scope, int StackSize, ValueNode Parameters)
    {
        // The member is searched in the symbol tree starting at the class scope's first child.
        SymbolNode Member = Converter.Symbols.FindInTree(Scope.FirstChild, Expression.Text);
        if (Member == null)
        {
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
            return;
        }
        if (Member.Kind == SymbolTable.KindNone || Member.Kind == SymbolTable.KindFrozen)
        {
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Member.LookupKey }));
            return;
        }
        if (Member.Kind == SymbolTable.KindPending || Member.Kind == SymbolTable.KindVoid)
        {
            // Entries are the member's formal parameters, paired with argument nodes by position.
            ValueNode Argument = Parameters;
            if (Member.Entries != null)
            {
                for (int i = 0; i < Member.Entries.Count; i++)
                {
                    SymbolNode Entry = (SymbolNode)Member.Entries[i];
                    // An untyped entry gets the default mapping before it is updated.
                    if (Entry.ResultType == null)
                        Entry.ResultType = TypeMappings.DefaultMapping;

                    SymbolNode Source = Argument.GetDefinition();
                    TypeReference ArgType = Argument.GetTypeInfo();
                    // A custom-kind argument is resolved as a member access when the entry cannot
                    // resolve its own type; the argument then counts as having no defining symbol,
                    // and its new type is read.
                    if (ArgType.Kind == MemberFlags.Custom && !Entry.CanResolve())
                    {
                        ConversionHelpers.ResolveMemberAccess(Argument);
                        Source = null;
                        ArgType = Argument.GetTypeInfo();
                    }

                    // An argument with a defining symbol is added as a source scope of the entry;
                    // without one, an entry already defined is marked not Accepted.
                    if (Source != null)
                        Entry.AddSourceScope(Source);
                    else if (Entry.IsDefined)
                        Entry.Accepted = false;

                    // Closed entries register the argument's symbol as their dependent before
                    // taking its type; open entries take the type first and then register
                    // themselves as dependents of that symbol; other entries just take the type.
                    if (Entry.IsClosed())
                    {
                        if (Source != null)
                            Entry.AddDependent(Source);
                        Entry.Update(ArgType);
                    }
                    else if (Entry.IsOpen())
                    {
                        Entry.Update(ArgType);
                        if (Source != null)
                            Source.AddDependent(Entry);
                    }
                    else
                    {
                        Entry.Update(ArgType);
                    }
                    Argument = Argument.GetNext();
                }
            }
        }
    }

    /// <summary>
    /// Writes a call statement on an instance of a script-defined class. Unknown members are
    /// written with their raw arguments and reported, KindNone and KindFrozen members are reported,
    /// and procedure kinds are written with ref markers and coerced arguments.
    /// </summary>
    public void EmitProcedureCall(ValueNode ObjExpression, ExprState Expression, SymbolNode Scope, int StackSize, ValueNode Parameters)
    {
        SymbolNode Member = Converter.Symbols.FindInTree(Scope.FirstChild, Expression.Text);
        string FuncCode = Converter.Indent;
        FuncCode = FuncCode + ObjExpression.GetText() + ".";

        // An unknown member is written as obj.name(args) using the argument texts unchanged, then
        // reported as an error.
        if (Member == null)
        {
            FuncCode += Expression.Text;
            FuncCode += "(";
            for (; Parameters != null; Parameters = Parameters.GetNext())
            {
                FuncCode += Parameters.GetText();
                if (Parameters.GetNext() != null)
                    FuncCode += ", ";
            }
            FuncCode += ")";
            Converter.BodyWriter.WriteOutput(FuncCode + ";\r\n");
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
            return;
        }

        if (Member.Kind == SymbolTable.KindNone || Member.Kind == SymbolTable.KindFrozen)
        {
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Member.LookupKey }));
        }
        else if (Member.Kind == SymbolTable.KindPending || Member.Kind == SymbolTable.KindVoid || Member.Kind == SymbolTable.KindDeferred)
        {
            // A deferred member with a read accessor is called through that accessor's name.
            if (Member.IsDeferred && Member.Context.ReadAccessor != null)
                Member = Member.Context.ReadAccessor;
            FuncCode += Member.Name;
            FuncCode += "(";
            if (Member.Entries != null)
            {
                // Entries and arguments are walked in step, and the loop stops when either runs
                // out.
                for (int i = 0; i < Member.Entries.Count && Parameters != null; i++)
                {
                    SymbolNode Entry = (SymbolNode)Member.Entries[i];
                    if (Entry.ResultType == null)
                        Entry.ResultType = TypeMappings.DefaultMapping;

                    TypeReference ArgType = Parameters.GetTypeInfo();
                    // A custom-kind argument is resolved as a member access when the entry cannot
                    // resolve its own type.
                    if (ArgType.Kind == MemberFlags.Custom && !Entry.CanResolve())
                    {
                        ConversionHelpers.ResolveMemberAccess(Parameters);
                        ArgType = Parameters.GetTypeInfo();
                    }
                    // A complete entry receiving an argument with a defining symbol, such as a
                    // variable n, gets a ref prefix.
                    if (Entry.IsComplete() && Parameters.GetDefinition() != null)
                        FuncCode += "ref ";
                    // A complete entry with a variant argument takes the text unchanged; otherwise
                    // CoerceToTypeRef converts the argument to the entry's type.
                    if (Entry.IsComplete() && ArgType.IsVariant())
                        FuncCode += Parameters.GetText();
                    else
                        FuncCode += ConversionHelpers.CoerceToTypeRef(Parameters, Entry.ResultType);

                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
            }
            FuncCode += ")";
        }
        Converter.BodyWriter.WriteOutput(FuncCode + ";\r\n");
    }

    /// <summary>
    /// Writes an assignment to a member of a script-defined class. Unknown members get a plain
    /// assignment and an error, KindNone members are assigned directly, at an index for arrays, and
    /// procedure kinds are written through their accessor, as a call when Ordinal is 0. Exceptions
    /// are swallowed.
    /// </summary>
    public void EmitLetProperty(ValueNode ObjExpression, string ExpressionName, SymbolNode Scope, Stack Params, ValueNode Value)
    {
        try
        {
            string FuncCode = Converter.Indent;
            FuncCode = FuncCode + ObjExpression.GetText() + ".";
            // The member is searched from the class scope's first child, as in the other
            // script-class emitters.
            SymbolNode Member = Converter.Symbols.FindInTree(Scope.FirstChild, ExpressionName);

            if (Member == null)
            {
                FuncCode += ExpressionName;
                FuncCode = FuncCode + " = " + Value.GetText();
                Converter.BodyWriter.WriteOutput(FuncCode + ";\r\n");
                Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { ExpressionName }));
                return;
            }

            if (Member.Kind == SymbolTable.KindNone)
            {
                // An array member is assigned at its index.
                FuncCode += Member.Name;
                // Indexes come from the top list and are coerced to Int32, as in obj.arr[i] = v.
                if (Member.IsArrayKnown() && Params != null && Params.Count > 0)
                {
                    ValueNode Parameters = (ValueNode)Params.Pop();
                    FuncCode += "[";
                    while (Parameters != null)
                    {
                        FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.Int32);
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += "]";
                }
                FuncCode = FuncCode + " = " + Value.GetText() + ";\r\n";
            }
            else if (Member.Kind == SymbolTable.KindPending || Member.Kind == SymbolTable.KindVoid || Member.Kind == SymbolTable.KindDeferred)
            {
                // A deferred member with an effective accessor is written through that accessor's
                // name.
                if (Member.IsDeferred && Member.Context.EffectiveAccessor != null)
                    Member = Member.Context.EffectiveAccessor;
                FuncCode += Member.Name;

                // Arguments stays null when there are none, so no comma is written before the
                // value.
                string Arguments = null;
                ValueNode Parameters = null;
                if (Params != null)
                    Parameters = (ValueNode)Params.Pop();
                while (Parameters != null)
                {
                    if (Arguments == null)
                        Arguments = "";
                    Arguments += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        Arguments += ", ";
                }

                // Ordinal 0 makes a call with the value as the last argument, so arguments a, b
                // and value v give obj.Name(a, b,v); other ordinals write obj.Name = v.
                if (Member.Ordinal == 0)
                {
                    FuncCode += "(";
                    if (Arguments != null)
                        FuncCode = FuncCode + Arguments + ",";
                    FuncCode += Value.GetText();
                    FuncCode += ")";
                }
                else
                {
                    FuncCode = FuncCode + " = " + Value.GetText();
                }
                FuncCode += ";\r\n";
            }
            Converter.BodyWriter.WriteOutput(FuncCode);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds a late-bound member access: obj.member followed by each argument chain in parentheses
    /// in pop order, pushed typed ReferenceMapping, which empties Params. A chain of a and b gives
    /// obj.m(a, b), and a null chain gives empty parentheses.
    /// </summary>
    private void PushLateBoundCall(ValueNode ObjExpression, string MemberName, Stack Params)
    {
        string FuncCode = ObjExpression.GetText() + ".";
        FuncCode += MemberName;
        if (Params != null)
        {
            for (int i = Params.Count; i > 0; i--)
            {
                ValueNode Parameters = (ValueNode)Params.Pop();
                FuncCode += "(";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }
        }
        Converter.CurrentFrame.AddText(FuncCode, TypeMappings.ReferenceMapping);
    }

    /// <summary>
    /// Writes a late-bound assignment as a statement, with the same argument rendering as
    /// PushLateBoundCall followed by = and the value; it also empties Params.
    /// </summary>
    private void EmitLateBoundAssignment(ValueNode ObjExpression, string MemberName, Stack Params, ValueNode Value)
    {
        string FuncCode = Converter.Indent;
        FuncCode = FuncCode + ObjExpression.GetText() + "." + MemberName;
        if (Params != null)
        {
            for (int i = Params.Count; i > 0; i--)
            {
                ValueNode Parameters = (ValueNode)Params.Pop();
                FuncCode += "(";
                while (Parameters != null)
                {
                    FuncCode += Parameters.GetText();
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }
        }
        FuncCode = FuncCode + " = " + Value.GetText();
        FuncCode += ";\r\n";
        Converter.BodyWriter.WriteOutput(FuncCode);
    }

    /// <summary>
    /// Infers types for an assignment to a member of a script-defined class. A KindNone member
    /// without a type takes the value's type; procedure kinds, through their effective accessor
    /// when deferred, have parameter entries updated from the top argument chain. The assigned
    /// value itself is not bound to an entry.
    /// </summary>
    public void BindByRefArguments(ValueNode ObjExpression, string MemberName, SymbolNode Scope, Stack Params, ValueNode Value)
    {
        SymbolNode Member = Converter.Symbols.FindInTree(Scope.FirstChild, MemberName);
        if (Member == null)
        {
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { MemberName }));
            return;
        }

        if (Member.Kind == SymbolTable.KindNone)
        {
            // A KindNone member that already has a type is left unchanged.
            if (Member.ResultType == null)
            {
                Member.ResultType = Value.GetTypeInfo();
                return;
            }
        }
        else if (Member.Kind == SymbolTable.KindPending || Member.Kind == SymbolTable.KindVoid || Member.Kind == SymbolTable.KindDeferred)
        {
            if (Member.IsDeferred && Member.Context.EffectiveAccessor != null)
                Member = Member.Context.EffectiveAccessor;

            ValueNode Argument = null;
            if (Params != null)
                Argument = (ValueNode)Params.Pop();

            if (Member.Entries != null && Argument != null)
            {
                // Entries and arguments advance together, stopping when either runs out.
                for (int i = 0; i < Member.Entries.Count && Argument != null; Argument = Argument.GetNext(), i++)
                {
                    SymbolNode Entry = (SymbolNode)Member.Entries[i];
                    if (Entry.ResultType == null)
                        Entry.ResultType = TypeMappings.DefaultMapping;

                    SymbolNode Source = Argument.GetDefinition();
                    TypeReference ArgType = Argument.GetTypeInfo();
                    if (ArgType.Kind == MemberFlags.Custom && !Entry.CanResolve())
                    {
                        ConversionHelpers.ResolveMemberAccess(Argument);
                        Source = null;
                        ArgType = Argument.GetTypeInfo();
                    }
                    if (Source != null)
                        Entry.AddSourceScope(Source);

                    if (Entry.IsClosed())
                    {
                        if (Source != null)
                            Entry.AddDependent(Source);
                        Entry.Update(ArgType);
                    }
                    else if (Entry.IsOpen())
                    {
                        // Open entries resolve the argument as a member access before taking its
                        // type, regardless of the custom-kind check above.
                        ConversionHelpers.ResolveMemberAccess(Argument);
                        Entry.Update(Argument.GetTypeInfo());
                        if (Source != null)
                            Source.AddDependent(Entry);
                    }
                    else
                    {
                        Entry.Update(ArgType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves, in place, each node of kind Custom in the chain as a member access, leaving other
    /// nodes untouched.
    /// </summary>
    public void ResolveAllArguments(ValueNode Parameters)
    {
        for (ValueNode Parameter = Parameters; Parameter != null; Parameter = Parameter.GetNext())
        {
            if (Parameter.GetKind() == MemberFlags.Custom)
                ConversionHelpers.ResolveMemberAccess(Parameter);
        }
    }

    /// <summary>
    /// Emits an expression on an instance of a script-defined class and pushes it with the member's
    /// type. Unknown members are pushed untyped with an error, KindNone and KindFrozen members are
    /// field reads bracket-indexed when arrays, and procedure kinds are calls with ref markers and
    /// coerced arguments unless deferred. Exceptions are logged through BuildContext.WriteLog.
    /// </summary>
    public void EmitObjectCallOrProperty(ValueNode ObjExpression, ExprState Expression, SymbolNode Scope, int StackSize, Stack Params)
    {
        try
        {
            string FuncCode = ObjExpression.GetText() + ".";
            SymbolNode Member = Converter.Symbols.FindInTree(Scope.FirstChild, Expression.Text);

            if (Member == null)
            {
                // For an unknown member the top chain is popped only when StackSize is positive,
                // and the text is pushed through the one-argument AddText without a type.
                ValueNode Parameters = null;
                if (StackSize > 0)
                    Parameters = (ValueNode)Params.Pop();
                FuncCode += Expression.Text;
                if (Parameters != null)
                {
                    FuncCode += "(";
                    while (Parameters != null)
                    {
                        FuncCode += Parameters.GetText();
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += ")";
                }
                Converter.CurrentFrame.AddText(FuncCode);
                Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
                return;
            }

            if (Member.Kind == SymbolTable.KindNone || Member.Kind == SymbolTable.KindFrozen)
            {
                FuncCode += Member.Name;
                // Array members take the top chain as bracketed Int32 indexes; arguments on a
                // non-array field are reported as ErrInvalid_Call.
                if (Member.IsArrayKnown() && Params != null && StackSize > 0)
                {
                    ValueNode Parameters = (ValueNode)Params.Pop();
                    FuncCode += "[";
                    for (int i = 0; i < StackSize; i++)
                    {
                        FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.Int32);
                        Parameters = Parameters.GetNext();
                        if (Parameters != null)
                            FuncCode += ", ";
                    }
                    FuncCode += "]";
                }
                else if (StackSize != 0)
                {
                    Converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Call", new object[] { Expression.Text }));
                }
            }
            else if (Member.Kind == SymbolTable.KindPending || Member.Kind == SymbolTable.KindVoid || Member.Kind == SymbolTable.KindDeferred)
            {
                // A deferred member with no read accessor is reported but still emitted by name.
                if (Member.IsDeferred && Member.Context.ReadAccessor == null)
                    Converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_PropertyCall", new object[] { Member.LookupKey }));

                FuncCode += Member.Name;
                // A property (deferred member) is read as a C# property, without a call.
                if (Member.Ordinal == 0 && !Member.IsDeferred)
                {
                    // Ordinal 0 non-deferred members are calls; the loop reads Entries by argument
                    // position, so the member needs at least as many entries as arguments.
                    FuncCode += "(";
                    ValueNode Parameters = null;
                    if (StackSize > 0)
                        Parameters = (ValueNode)Params.Pop();

                    if (Member.Entries != null && Member.Entries.Count > 0)
                    {
                        for (int i = 0; i < StackSize; i++)
                        {
                            SymbolNode Entry = (SymbolNode)Member.Entries[i];
                            // Untyped entries are set through Update here, rather than by
                            // assigning ResultType as the other binders do.
                            if (Entry.ResultType == null)
                                Entry.Update(TypeMappings.DefaultMapping);

                            TypeReference ArgType = Parameters.GetTypeInfo();
                            if (ArgType.Kind == MemberFlags.Custom && !Entry.CanResolve())
                            {
                                ConversionHelpers.ResolveMemberAccess(Parameters);
                                ArgType = Parameters.GetTypeInfo();
                            }
                            // A complete entry receiving an argument with a defining symbol gets a
                            // ref prefix; variant arguments to complete entries pass unchanged,
                            // and others are coerced to the entry type.
                            if (Entry.IsComplete() && Parameters.GetDefinition() != null)
                                FuncCode += "ref ";
                            if (Entry.IsComplete() && ArgType.IsVariant())
                                FuncCode += Parameters.GetText();
                            else
                                FuncCode += ConversionHelpers.CoerceToTypeRef(Parameters, Entry.ResultType);

                            Parameters = Parameters.GetNext();
                            if (Parameters != null)
                                FuncCode += ", ";
                        }
                    }
                    FuncCode += ")";
                }
            }
            // The member's own ResultType is pushed as the expression type.
            Converter.CurrentFrame.AddText(FuncCode, Member.ResultType);
        }
        catch (Exception e)
        {
            BuildContext.WriteLog(e.ToString());
        }
    }

    /// <summary>
    /// Handles calls on script-defined class instances for EmitCallExpression and
    /// EmitMemberExpression. Unknown members are reported and nothing is pushed; KindNone and
    /// KindFrozen members are emitted by name, indexed in parentheses when arrays; procedure kinds
    /// have their parameter entries bound from the argument chain.
    /// </summary>
    public void EmitIndexedCall(ValueNode ObjExpression, ExprState Expression, SymbolNode Scope, int StackSize, Stack Params)
    {
        SymbolNode Member = Converter.Symbols.FindInTree(Scope.FirstChild, Expression.Text);
        if (Member == null)
        {
            Converter.ReportError(ResourceLookup.GetFormattedString("ErrUnknow_ObjectMember", new object[] { Expression.Text }));
            return;
        }

        string FuncCode = ObjExpression.GetText() + ".";
        if (Member.Kind == SymbolTable.KindNone || Member.Kind == SymbolTable.KindFrozen)
        {
            FuncCode += Member.Name;
            // Array members take parenthesized Int32 indexes here, unlike the brackets in
            // EmitObjectCallOrProperty.
            if (Member.IsArrayKnown() && Params != null)
            {
                ValueNode Parameters = (ValueNode)Params.Pop();
                FuncCode += "(";
                for (int i = 0; i < StackSize; i++)
                {
                    FuncCode += ConversionHelpers.CoerceToVbType(Parameters, MemberFlags.Int32);
                    Parameters = Parameters.GetNext();
                    if (Parameters != null)
                        FuncCode += ", ";
                }
                FuncCode += ")";
            }
            else if (StackSize != 0)
            {
                Converter.ReportError(ResourceLookup.GetFormattedString("ErrInvalid_Call", new object[] { Expression.Text }));
            }
        }
        else if (Member.Kind == SymbolTable.KindPending || Member.Kind == SymbolTable.KindVoid || Member.Kind == SymbolTable.KindDeferred)
        {
            FuncCode += Member.Name;
            FuncCode += "(";
            ValueNode Argument = null;
            if (StackSize > 0)
                Argument = (ValueNode)Params.Pop();

            if (Member.Entries != null && Argument != null)
            {
                // Entries are paired with arguments by position, with the same source, dependency
                // and resolve rules as BindByRefArguments.
                for (int i = 0; i < Member.Entries.Count; i++)
                {
                    SymbolNode Entry = (SymbolNode)Member.Entries[i];
                    if (Entry.ResultType == null)
                        Entry.ResultType = TypeMappings.DefaultMapping;

                    SymbolNode Source = Argument.GetDefinition();
                    TypeReference ArgType = Argument.GetTypeInfo();
                    if (ArgType.Kind == MemberFlags.Custom && !Entry.CanResolve())
                    {
                        ConversionHelpers.ResolveMemberAccess(Argument);
                        Source = null;
                        ArgType = Argument.GetTypeInfo();
                    }
                    if (Source != null)
                        Entry.AddSourceScope(Source);

                    if (Entry.IsClosed())
                    {
                        if (Source != null)
                            Entry.AddDependent(Source);
                        Entry.Update(ArgType);
                    }
                    else if (Entry.IsOpen())
                    {
                        ConversionHelpers.ResolveMemberAccess(Argument);
                        Entry.Update(Argument.GetTypeInfo());
                        if (Source != null)
                            Source.AddDependent(Entry);
                    }
                    else
                    {
                        Entry.Update(ArgType);
                    }
                    Argument = Argument.GetNext();
                }
            }
        }
        // The text is pushed with the member's ResultType.
        Converter.CurrentFrame.AddText(FuncCode, Member.ResultType);
    }

    /// <summary>
    /// Returns a shared symbol for an omitted out parameter, keyed as 0 plus the parameter name, so
    /// parameter count uses key 0count. It is created once, at scope level 0 as KindNone, named
    /// _optcount with the given type, and later calls reuse it.
    /// </summary>
    private SymbolNode GetOptionalOutSymbol(string ParameterName, string TypeName)
    {
        string Key = "0" + ParameterName;
        SymbolNode Symbol = Converter.Symbols.Lookup(Key);
        if (Symbol == null)
        {
            Symbol = Converter.Symbols.Declare(Key);
            Symbol.Kind = SymbolTable.KindNone;
            Symbol.ScopeLevel = 0;
            Symbol.Name = "_opt" + ParameterName;
            Symbol.ResultType = new TypeReference(TypeName);
        }
        return Symbol;
    }

    /// <summary>
    /// Joins default texts for parameters from StartIndex on, with a comma before every index other
    /// than 0: StartIndex 1 on three parameters gives , d1, d2 for appending after existing
    /// arguments, and StartIndex 0 gives d0, d1, d2.
    /// </summary>
    private string GetOptionalParametersCode(ParameterInfo[] MethodParams, int StartIndex)
    {
        string FuncCode = "";
        for (int i = StartIndex; i < MethodParams.Length; i++)
        {
            if (i != 0)
                FuncCode += ", ";
            FuncCode += GetDefaultParameterValue(MethodParams[i]);
        }
        return FuncCode;
    }

    /// <summary>
    /// Returns C# text for a parameter's default. Enums use GetEnumDefaultValue, optional
    /// parameters use their declared default converted to text and shaped by kind, and other
    /// parameters get a zero-like literal of their kind.
    /// </summary>
    private string GetDefaultParameterValue(ParameterInfo Param)
    {
        if (Param.ParameterType.IsEnum)
            return GetEnumDefaultValue(Param);

        MemberFlags Kind;
        if (Param.IsOptional)
        {
            // Convert.ToString of Missing gives its type name, which marks an optional parameter
            // with no declared default.
            string Value = Convert.ToString(Param.DefaultValue);
            Kind = new TypeReference(Param.ParameterType.FullName).Kind;
            if (Value.Equals("System.Reflection.Missing"))
            {
                // An out parameter without a default is passed as out to the shared symbol from
                // GetOptionalOutSymbol, registered with BodyWriter; other such parameters fall to
                // the kind defaults below with Value null.
                if (Param.IsOut)
                {
                    SymbolNode OutSymbol = GetOptionalOutSymbol(Param.Name, Param.ParameterType.ToString());
                    if (OutSymbol != null)
                    {
                        Converter.BodyWriter.RegisterMember(OutSymbol);
                        return "out " + OutSymbol.Name;
                    }
                }
                else
                {
                    Value = null;
                }
            }

            // Kind decides the text: Variant is null regardless of Value, Boolean lowercases so
            // True becomes true, String wraps in quotes so abc becomes "abc", and numeric kinds
            // use Value or 0, with casts for byte and short.
            switch (Kind)
            {
                case MemberFlags.Variant:
                    return "null";
                case MemberFlags.Byte:
                    return Value ?? "(byte)0";
                case MemberFlags.Boolean:
                    return Value == null ? "false" : Value.ToLower();
                case MemberFlags.Char:
                    return Value ?? "' '";
                case MemberFlags.Decimal:
                case MemberFlags.DateTime2:
                case MemberFlags.Double:
                case MemberFlags.Single:
                case MemberFlags.Int32:
                case MemberFlags.Int64:
                    return Value ?? "0";
                case MemberFlags.Int16:
                    return Value ?? "(short)0";
                case MemberFlags.String:
                    return Value == null ? "null" : "\"" + Value + "\"";
                default:
                    return Value ?? "null";
            }
        }

        // Non-optional parameters get a literal of the parameter's kind: 0, (byte)0, (short)0,
        // false, a space character, or null for everything else.
        Kind = new TypeReference(Param.ParameterType.FullName).Kind;
        switch (Kind)
        {
            case MemberFlags.Byte:
                return "(byte)0";
            case MemberFlags.Boolean:
                return "false";
            case MemberFlags.Char:
                return "' '";
            case MemberFlags.Decimal:
            case MemberFlags.DateTime2:
            case MemberFlags.Double:
            case MemberFlags.Single:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return "0";
            case MemberFlags.Int16:
                return "(short)0";
            default:
                return "null";
        }
    }

    /// <summary>
    /// Names an enum default as FullName.Member when Enum.IsDefined accepts the value, so value 2
    /// of a type whose member Two is 2 gives Namespace.Type.Two; values it rejects fall back to
    /// ToString. Null, Missing and DBNull defaults return null.
    /// </summary>
    private string GetEnumDefaultValue(ParameterInfo Param)
    {
        System.Type ParamType = Param.ParameterType;
        object DefaultValue = Param.DefaultValue;
        if (DefaultValue == null)
            return null;
        if (DefaultValue is Missing || DefaultValue is DBNull)
            return null;
        if (ParamType.IsEnum && Enum.IsDefined(ParamType, DefaultValue))
            return ParamType.FullName + "." + Enum.GetName(ParamType, DefaultValue);
        return DefaultValue.ToString();
    }

    /// <summary>
    /// Renders one argument for a reflected parameter: a node of kind Optional is replaced by the
    /// parameter's default text, and any other node is converted to the parameter's type by
    /// ConvertEnumOrObject.
    /// </summary>
    private string GetParameterCode(ValueNode Parameter, ParameterInfo Param)
    {
        if (Parameter.GetKind() == MemberFlags.Optional)
            return GetDefaultParameterValue(Param);
        return ValueConverter.ConvertEnumOrObject(Parameter, Param.ParameterType);
    }

    #endregion WORKERS
}
