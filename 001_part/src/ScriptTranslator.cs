/*
 * Converts parsed VB-style script statements into C# source for an ASP.NET page, and keeps the
 * inferred types of script symbols up to date as it goes. Operands arrive as ValueNodes on
 * mBuilder.CurrentFrame. Each method pops the nodes its statement needs and looks names up in
 * mBuilder.Symbols. It then either pushes new expression text back onto the frame or writes a
 * finished line through mBuilder.BodyWriter. Types move between symbols through Update,
 * AddDependent and Propagate, so several methods only infer types and write nothing. Select Case
 * first records and widens the selector's kind in a MemberDescriptor tied to the Select line; the
 * switch or if-chain translation of that same line later finds it through FindEntryAtCurrentLine.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

/// <summary>
/// Translates parsed script statements into C# source text, appending each line to the builder's
/// body writer. Block statements push a marker onto the builder's scope stack and the matching end
/// statement pops it; a mismatch is reported through ReportError rather than thrown.
/// </summary>
public class ScriptTranslator
{
    /// <summary>
    /// The converter every method works against: its Symbols table, CurrentFrame operand stack,
    /// ScopeStack of block markers, Indent and BodyWriter. The constructor takes it from the
    /// parser's Host, and SetContext replaces it.
    /// </summary>
    private PageConverter2 mBuilder;
    /// <summary>
    /// Parser whose Expressions.ConvertFunctionCall is used when a name is not a declared symbol
    /// but VbFunctionConverter knows it as a built-in function.
    /// </summary>
    private ParserBase mMaker = null;
    /// <summary>
    /// Numbers the temporary variables that TranslateForEach declares (__each1, __each2, ...). It
    /// is set to zero only in the constructor and only ever increases, so names stay distinct for
    /// every For Each this instance translates.
    /// </summary>
    private int mForEachCount = 0;

    public ScriptTranslator(ParserBase Maker)
    {
        mMaker = Maker;
        mForEachCount = 0;
        mBuilder = Maker.Host;
    }

    /// <summary>
    /// Redirects all later lookups and output to another converter. mForEachCount keeps counting,
    /// so __each names continue from the previous context.
    /// </summary>
    public void SetContext(PageConverter2 v)
    {
        mBuilder = v;
    }

    /// <summary>
    /// Moves the top operand behind a run of space entries. The node is popped, Level + 1 spaces
    /// are added as OptionalMapping text, and the node is pushed back. Because Level is incremented
    /// first, Level 0 gives one space and Level 2 gives three.
    /// </summary>
    public void WriteSpacedOperands(int Level)
    {
        Level++;
        ValueNode Node = mBuilder.CurrentFrame.PopNodes(1);
        for(int i = 0; i < Level; i++)
        {
            mBuilder.CurrentFrame.AddText(" ", TypeMappings.OptionalMapping);
        }
        mBuilder.CurrentFrame.AddNode(Node);
    }

    /// <summary>
    /// Same as WriteSpacedOperands, but with exactly Level spaces. For Level 0 it returns before
    /// popping, so the frame is left untouched.
    /// </summary>
    public void WriteSpacedOperandsIfAny(int Level)
    {
        if(Level == 0)
        {
            return;
        }
        ValueNode Node = mBuilder.CurrentFrame.PopNodes(1);
        for(int i = 0; i < Level; i++)
        {
            mBuilder.CurrentFrame.AddText(" ", TypeMappings.OptionalMapping);
        }
        mBuilder.CurrentFrame.AddNode(Node);
    }

    /// <summary>
    /// Builds the reference text for a name used with arguments and pushes it onto the frame with a
    /// type for later inference; it writes no line. An unknown name that VbFunctionConverter
    /// recognises is converted as a built-in call. Any other unknown name pushes nothing and
    /// reports no error.
    /// </summary>
    public void TranslateAssignment(String Name)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        if(v == null)
        {
            int tIndex = VbFunctionConverter.FindFunctionIndex(Name);
            if(tIndex != -1)
            {
                mMaker.Expressions.ConvertFunctionCall(tIndex, true);
            }
            return;
        }
        if(v.ResultType == null)
        {
            v.Update(TypeMappings.DefaultMapping);
        }
        // A plain variable known to be an array. After BuildIndexList runs on the frame, only the
        // bare name is pushed. Its type is the element type: IsArray is cleared on the result of
        // Clone rather than on v.ResultType itself.
        if(v.IsArrayKnown() && v.Kind == SymbolTable.KindNone)
        {
            mBuilder.CurrentFrame.BuildIndexList();
            TypeReference tElement = v.ResultType.Clone();
            tElement.IsArray = false;
            mBuilder.CurrentFrame.AddText(v.Name, tElement);
            return;
        }
        // Every remaining branch detaches all argument lists from the frame. Only the procedure
        // branch below reads them, and only the first list, for parameter type inference.
        Stack tArguments = mBuilder.CurrentFrame.DetachNodes();
        TypeReference tResult = TypeMappings.DefaultMapping;
        if(v.Kind == SymbolTable.KindPending || v.Kind == SymbolTable.KindVoid)
        {
            // For a KindPending or KindVoid symbol, each parameter is paired in order with the
            // nodes of the first argument list, stopping when the arguments run out. An unset
            // parameter type defaults to DefaultMapping first. The pushed text is v.Name alone,
            // with the symbol's ResultType; argument text is not emitted here.
            tResult = v.ResultType;
            ValueNode tNode = (ValueNode)tArguments.Pop();
            SymbolNode tSource = null;
            if(v.Entries != null)
            {
                for(int i = 0; i < v.Entries.Count; i++)
                {
                    SymbolNode tParam = (SymbolNode)v.Entries[i];
                    if(tParam.ResultType == null)
                    {
                        tParam.ResultType = TypeMappings.DefaultMapping;
                    }
                    if(tNode == null)
                    {
                        break;
                    }
                    // tSource is the symbol that defines the argument node, or null. A Custom-kind
                    // argument is resolved through ResolveMemberAccess unless the parameter
                    // CanResolve; its type is then re-read and its source dropped, so no link to a
                    // symbol is made.
                    tSource = tNode.GetDefinition();
                    TypeReference tType = tNode.GetTypeInfo();
                    if(tType.Kind == MemberFlags.Custom && !tParam.CanResolve())
                    {
                        global::ConversionHelpers.ResolveMemberAccess(tNode);
                        tSource = null;
                        tType = tNode.GetTypeInfo();
                    }
                    // With a source symbol, the parameter records that symbol's scope. Without
                    // one, a parameter that IsDefined is marked as not Accepted.
                    if(tSource != null)
                    {
                        tParam.AddSourceScope(tSource);
                    }
                    else if(tParam.IsDefined)
                    {
                        tParam.Accepted = false;
                    }
                    // The direction of the dependency follows the parameter's state. A closed
                    // parameter adds the argument's symbol to its own dependents before taking the
                    // type. An open parameter takes the type first and is then added to the
                    // argument symbol's dependents.
                    if(tParam.IsClosed())
                    {
                        if(tSource != null)
                        {
                            tParam.AddDependent(tSource);
                        }
                        tParam.Update(tType);
                    }
                    else if(tParam.IsOpen())
                    {
                        tParam.Update(tType);
                        if(tSource != null)
                        {
                            tSource.AddDependent(tParam);
                        }
                    }
                    else
                    {
                        tParam.Update(tType);
                    }
                    tNode = tNode.GetNext();
                }
            }
            mBuilder.CurrentFrame.AddText(v.Name, tResult);
            return;
        }
        // A symbol named request, in any letter case, yields String text unless its ResultType
        // matches one of the cases below, which overwrite tResult.
        if(v.Name.ToLower().Equals("request"))
        {
            tResult = TypeMappings.StringMapping;
        }
        if(v.ResultType != null)
        {
            // Result type of indexing an object. A known COM class maps through
            // MapFieldCollectionToObject, and an ADO recordset gives adodb.field. Otherwise the
            // first default member is looked up by reflection. Only when it is a property whose
            // public getter takes parameters, that is an indexer, does the getter's return type
            // become the result.
            if(global::ConversionHelpers.IsKnownComClass(v.ResultType.TypeName))
            {
                tResult = new TypeReference(global::ConversionHelpers.MapFieldCollectionToObject(v.ResultType.TypeName));
            }
            else if(global::ConversionHelpers.IsAdoRecordsetType(v.ResultType.TypeName))
            {
                tResult = new TypeReference("adodb.field");
            }
            else
            {
                // Any exception from the reflection lookup, such as dereferencing a null Members,
                // is swallowed, and tResult keeps its earlier value.
                try
                {
                    ReflectionLookup tLookup = v.ResultType.Members;
                    MemberInfo[] tMembers = tLookup.GetDefaultMembers2();
                    if(tMembers != null && tMembers.Length > 0)
                    {
                        PropertyInfo tProperty = tLookup.FindProperty(tMembers[0].Name);
                        if(tProperty != null)
                        {
                            MethodInfo tGetter = tProperty.GetGetMethod(false);
                            if(tGetter != null)
                            {
                                ParameterInfo[] tParameters = tGetter.GetParameters();
                                if(tParameters.Length > 0)
                                {
                                    tResult = new TypeReference(tGetter.ReturnType.FullName);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        // As in the procedure branch, only the name is pushed; the detached argument lists are not
        // written.
        mBuilder.CurrentFrame.AddText(v.Name, tResult);
    }

    /// <summary>
    /// Performs only the parameter-type inference step of TranslateAssignment, using the argument
    /// list counted by PopScope(). No text is emitted. Unlike TranslateAssignment, it does not stop when
    /// the arguments run out first.
    /// </summary>
    public void ApplyParameterTypes(String Name)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        if(v == null)
        {
            return;
        }
        // PopScope gives the argument count of the current list, and PopNodes returns the first of
        // that many chained nodes. Both are taken off the frame even when the symbol turns out not
        // to be a procedure.
        int tCount = mBuilder.CurrentFrame.PopScope();
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(tCount);
        if(v.Kind == SymbolTable.KindPending || v.Kind == SymbolTable.KindVoid)
        {
            SymbolNode tSource = null;
            if(v.Entries != null)
            {
                for(int i = 0; i < v.Entries.Count; i++)
                {
                    SymbolNode tParam = (SymbolNode)v.Entries[i];
                    if(tParam.ResultType == null)
                    {
                        tParam.ResultType = TypeMappings.DefaultMapping;
                    }
                    // The pairing matches TranslateAssignment's. Custom arguments are resolved
                    // unless the parameter CanResolve, and the dependency direction depends on
                    // whether the parameter IsClosed or IsOpen.
                    tSource = tNode.GetDefinition();
                    TypeReference tType = tNode.GetTypeInfo();
                    if(tType.Kind == MemberFlags.Custom && !tParam.CanResolve())
                    {
                        global::ConversionHelpers.ResolveMemberAccess(tNode);
                        tSource = null;
                        tType = tNode.GetTypeInfo();
                    }
                    if(tSource != null)
                    {
                        tParam.AddSourceScope(tSource);
                    }
                    else if(tParam.IsDefined)
                    {
                        tParam.Accepted = false;
                    }
                    if(tParam.IsClosed())
                    {
                        if(tSource != null)
                        {
                            tParam.AddDependent(tSource);
                        }
                        tParam.Update(tType);
                    }
                    else if(tParam.IsOpen())
                    {
                        tParam.Update(tType);
                        if(tSource != null)
                        {
                            tSource.AddDependent(tParam);
                        }
                    }
                    else
                    {
                        tParam.Update(tType);
                    }
                    tNode = tNode.GetNext();
                }
            }
        }
    }

    /// <summary>
    /// Flags the current scope's writer when an assignment targets a KindPending or KindDeferred
    /// symbol that is that scope, and only while mBuilder.Mode is 3. A deferred symbol matches when
    /// the current scope shares its Context object; any other symbol matches only when it is the
    /// current scope itself. ReferenceCount becomes 1 when mBuilder.CanNest holds and 2 otherwise.
    /// </summary>
    private void MarkSelfReference(SymbolNode v)
    {
        if(mBuilder.Mode != 3)
        {
            return;
        }
        if(v.Kind != SymbolTable.KindPending && v.Kind != SymbolTable.KindDeferred)
        {
            return;
        }
        SymbolNode tCurrent = mBuilder.Symbols.CurrentScope;
        if(v.IsDeferred)
        {
            if(tCurrent.Context != null && object.ReferenceEquals(tCurrent.Context, v.Context))
            {
                if(mBuilder.CanNest)
                {
                    ((MemberWriter2)tCurrent.sub).ReferenceCount = 1;
                    return;
                }
                ((MemberWriter2)tCurrent.sub).ReferenceCount = 2;
                return;
            }
        }
        else if(v == tCurrent)
        {
            if(mBuilder.CanNest)
            {
                ((MemberWriter2)tCurrent.sub).ReferenceCount = 1;
                return;
            }
            ((MemberWriter2)tCurrent.sub).ReferenceCount = 2;
        }
    }

    /// <summary>
    /// Type-tracking pass for an assignment; no text is written. An unknown target is declared as a
    /// KindNone symbol at ScopeLevel 0. A typed assignment resolves member access on the value; an
    /// untyped one seals the target and records the value node as one of its sources.
    /// </summary>
    public void AssignValue(ExprState Expression, bool IsTyped)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Expression.Text);
        if(v == null)
        {
            v = mBuilder.Symbols.Declare(Expression.Text);
            v.ScopeLevel = 0;
            v.Kind = SymbolTable.KindNone;
        }
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
        if(IsTyped)
        {
            global::ConversionHelpers.ResolveMemberAccess(tNode);
        }
        else
        {
            v.SetSealed(true);
            v.AddSource(tNode);
        }
        // A non-propagating target takes the value's type directly. For a KindPending target, the
        // value's defining symbol also gains the target as a dependent. A propagating target is
        // updated and then passes its type on through Propagate.
        if(!v.Propagates)
        {
            MarkSelfReference(v);
            if(v.Kind == SymbolTable.KindPending)
            {
                v.Update(tNode.GetTypeInfo());
                SymbolNode tSource = tNode.GetDefinition();
                if(tSource != null)
                {
                    tSource.AddDependent(v);
                }
            }
            else if(tNode != null)
            {
                v.Update(tNode.GetTypeInfo());
            }
        }
        else
        {
            v.Update(tNode.GetTypeInfo());
            v.Propagate();
        }
    }

    /// <summary>
    /// Sets the result type of a two-operand expression on symbol Name. PopNodes(2) returns the
    /// left operand chained to the right one, and one more frame entry beneath them is discarded.
    /// Custom operands are resolved first; then the lower and higher MemberFlags of the pair choose
    /// the type. Examples: two Int64 operands give Int32, and Int32 with Double gives Double.
    /// Reference or Variant with an operand no wider than Int64 gives Int32, otherwise
    /// DefaultMapping.
    /// </summary>
    public void InferBinaryResultType(String Name)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        ValueNode tLeft = mBuilder.CurrentFrame.PopNodes(2);
        mBuilder.CurrentFrame.PopNodes(1);
        TypeReference tLeftType = tLeft.GetTypeInfo();
        TypeReference tRightType = tLeft.GetNext().GetTypeInfo();
        MemberFlags tLeftKind = tLeftType.Kind;
        MemberFlags tRightKind = tRightType.Kind;
        if(tLeftKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tLeft);
            tLeftType = tLeft.GetTypeInfo();
            tLeftKind = tLeftType.Kind;
        }
        if(tRightKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tLeft.GetNext());
            tRightType = tLeft.GetNext().GetTypeInfo();
            tRightKind = tRightType.Kind;
        }
        MemberFlags tMin = tLeftKind > tRightKind ? tRightKind : tLeftKind;
        MemberFlags tMax = tLeftKind > tRightKind ? tLeftKind : tRightKind;
        if(tMax == MemberFlags.Reference || tMax == MemberFlags.Variant)
        {
            if(tMin <= MemberFlags.Int64)
            {
                v.Update(TypeMappings.Int32Mapping);
                return;
            }
            v.Update(TypeMappings.DefaultMapping);
            return;
        }
        if(tMax <= MemberFlags.Double)
        {
            if(tMax <= MemberFlags.Int64)
            {
                v.Update(TypeMappings.Int32Mapping);
                return;
            }
            v.Update(TypeMappings.DoubleMapping);
            return;
        }
        // When String or Custom is the wider kind, the result is Int32 if the other operand is no
        // wider than Int64, and Double otherwise. Any wider kind above String gives Double.
        if(tMax == MemberFlags.Custom || tMax == MemberFlags.String)
        {
            if(tMin <= MemberFlags.Int64)
            {
                v.Update(TypeMappings.Int32Mapping);
                return;
            }
            v.Update(TypeMappings.DoubleMapping);
            return;
        }
        if(tMax > MemberFlags.String)
        {
            v.Update(TypeMappings.DoubleMapping);
            return;
        }
        // Only kinds ordered above Double and below String, other than Custom, reach this point,
        // and they keep their own kind.
        v.Update(new TypeReference(tMax));
    }

    /// <summary>
    /// Three-operand counterpart of InferBinaryResultType. PopNodes(3) gives the first of three
    /// chained operands, one more entry is discarded, and each Custom operand is resolved before
    /// the kinds are compared. A widest kind of Reference or Variant gives DefaultMapping, and
    /// three kinds no wider than Int64 give Int32.
    /// </summary>
    public void InferTernaryResultType(String Name)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        ValueNode tFirst = mBuilder.CurrentFrame.PopNodes(3);
        mBuilder.CurrentFrame.PopNodes(1);
        TypeReference tFirstType = tFirst.GetTypeInfo();
        TypeReference tSecondType = tFirst.GetNext().GetTypeInfo();
        TypeReference tThirdType = tFirst.GetNext().GetNext().GetTypeInfo();
        MemberFlags tFirstKind = tFirstType.Kind;
        MemberFlags tSecondKind = tSecondType.Kind;
        MemberFlags tThirdKind = tThirdType.Kind;
        if(tFirstKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tFirst);
            tFirstType = tFirst.GetTypeInfo();
            tFirstKind = tFirstType.Kind;
        }
        if(tSecondKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tFirst.GetNext());
            tSecondType = tFirst.GetNext().GetTypeInfo();
            tSecondKind = tSecondType.Kind;
        }
        if(tThirdKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tFirst.GetNext().GetNext());
            tThirdType = tFirst.GetNext().GetNext().GetTypeInfo();
            tThirdKind = tThirdType.Kind;
        }
        MemberFlags tMin = tFirstKind > tSecondKind ? tSecondKind : tFirstKind;
        MemberFlags tMax = tFirstKind > tSecondKind ? tFirstKind : tSecondKind;
        tMax = tMax > tThirdKind ? tMax : tThirdKind;
        tMin = tMax > tThirdKind ? tThirdKind : tMax;
        if(tMax == MemberFlags.Reference || tMax == MemberFlags.Variant)
        {
            v.Update(TypeMappings.DefaultMapping);
            return;
        }
        if(tMax <= MemberFlags.Int64)
        {
            v.Update(TypeMappings.Int32Mapping);
            return;
        }
        if(tMax == MemberFlags.String || tMax == MemberFlags.Custom)
        {
            if(tMin <= MemberFlags.Int64)
            {
                v.Update(TypeMappings.Int32Mapping);
            }
            else if(tMin <= MemberFlags.Double)
            {
                v.Update(TypeMappings.DoubleMapping);
            }
            v.Update(TypeMappings.DoubleMapping);
            return;
        }
        // Other widest kinds are kept as they are; for example Int32, Int32 and Double give
        // Double.
        v.Update(new TypeReference(tMax));
    }

    /// <summary>
    /// Gives symbol Name a type derived from the popped operand, declaring the symbol if needed and
    /// registering it with BodyWriter. The checks run in order and the first match wins: a source
    /// array symbol, a known COM class, a cookie or Application/Session state type (String), the
    /// operand's first default member, and finally ReferenceMapping.
    /// </summary>
    public void InferTypeOfOperand(String Name)
    {
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
        TypeReference tType = tNode.GetTypeInfo();
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        if(v == null)
        {
            v = mBuilder.Symbols.Declare(Name);
        }
        if(v != null)
        {
            mBuilder.BodyWriter.RegisterMember(v);
        }
        string tTypeName = tType.TypeName;
        ReflectionLookup tLookup = tType.Members;
        SymbolNode tSource = tNode.GetDefinition();
        if(tSource != null && tSource.IsArrayKnown())
        {
            // The new type is built from the source array's ResultType.Kind alone.
            v.Update(new TypeReference(tSource.ResultType.Kind));
            return;
        }
        if(global::ConversionHelpers.IsKnownComClass(tTypeName))
        {
            v.Update(new TypeReference(global::ConversionHelpers.MapFieldCollectionToObject(tTypeName)));
            return;
        }
        if(tType.TypeName != null && !tType.IsArray)
        {
            if(global::ConversionHelpers.IsCookieType(tTypeName) || global::ConversionHelpers.IsApplicationOrSessionState(tTypeName))
            {
                v.Update(TypeMappings.StringMapping);
                return;
            }
        }
        // The first default member decides. A property gives its PropertyType, a field gives its
        // FieldType, and a method gives the ReturnType of the first entry FindMethods returns. A
        // default member of any other member type leaves v unchanged, while a null member list
        // falls through to ReferenceMapping.
        if(tLookup != null)
        {
            MemberInfo[] tMembers = tLookup.GetDefaultMembers2();
            if(tMembers != null)
            {
                MemberInfo tMember = tMembers[0];
                if(tMember.MemberType == MemberTypes.Property)
                {
                    PropertyInfo tProperty = tLookup.FindProperty(tMember.Name);
                    v.Update(new TypeReference(tProperty.PropertyType.FullName));
                    return;
                }
                if(tMember.MemberType == MemberTypes.Field)
                {
                    FieldInfo tField = tLookup.FindField(tMember.Name);
                    v.Update(new TypeReference(tField.FieldType.FullName));
                    return;
                }
                if(tMember.MemberType == MemberTypes.Method)
                {
                    ArrayList tMethods = tLookup.FindMethods(tMember.Name, 0);
                    v.Update(new TypeReference(((MethodInfo)tMethods[0]).ReturnType.FullName));
                }
                return;
            }
        }
        v.Update(TypeMappings.ReferenceMapping);
    }

    public void NoOperation()
    {
    }

    /// <summary>
    /// In a KindPending scope the return carries the scope's own name; in any other scope a bare
    /// return is written. Example: a KindPending scope named Total writes the indent followed by
    /// return Total;.
    /// </summary>
    public void WriteReturnValue()
    {
        SymbolNode tCurrent = mBuilder.Symbols.CurrentScope;
        String caller = null;
        if(tCurrent.Kind == SymbolTable.KindPending)
        {
            caller = mBuilder.Indent + "return " + tCurrent.Name + ";\r\n";
        }
        else
        {
            caller = mBuilder.Indent + "return ;\r\n";
        }
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Written through WriteCodeLine without mBuilder.Indent. Text follows // directly, so any
    /// leading space must come from Text.
    /// </summary>
    public void WriteComment(String Text)
    {
        mBuilder.BodyWriter.WriteCodeLine("//" + Text + "\r\n");
    }

    /// <summary>
    /// Writes only the current indent, through WriteBlock, with no line ending.
    /// </summary>
    public void WriteIndentOnly()
    {
        mBuilder.BodyWriter.WriteBlock(mBuilder.Indent);
    }

    /// <summary>
    /// Fallbacks for calls that cannot be resolved. The name is emitted as written, with the
    /// frame's argument text from BuildCallSuffix() or WrapInParens(), or with empty parentheses.
    /// </summary>
    private void WriteUnresolvedCall(ExprState Call)
    {
        string tArguments = mBuilder.CurrentFrame.BuildCallSuffix();
        mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + Call.Text + tArguments + ";\r\n");
    }

    private void WriteUnresolvedFunction(ExprState Call)
    {
        string tArguments = mBuilder.CurrentFrame.WrapInParens();
        mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + Call.Text + tArguments + ";\r\n");
    }

    private void WriteUnresolvedSub(ExprState Call)
    {
        mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + Call.Text + "();\r\n");
    }

    /// <summary>
    /// Writes a procedure call as a statement. For a declared symbol, the detached argument lists
    /// are consumed: the first is matched to the parameters, and the rest are appended as further
    /// parenthesised suffixes. Any exception during lookup or text building ends in
    /// WriteUnresolvedCall, with no error reported.
    /// </summary>
    public void TranslateCallStatement(ExprState Call, bool IsCallKeyword)
    {
        try
        {
            SymbolNode v = mBuilder.Symbols.Lookup(Call.Text);
            if(v == null)
            {
                // An undeclared built-in is converted as an expression, popped back off the frame
                // and written as its own statement.
                int tIndex = VbFunctionConverter.FindFunctionIndex(Call.Text);
                if(tIndex != -1)
                {
                    mMaker.Expressions.ConvertFunctionCall(tIndex, true);
                    ValueNode tResult = mBuilder.CurrentFrame.PopNodes(1);
                    mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + tResult.GetText() + ";\r\n");
                    return;
                }
                WriteUnresolvedCall(Call);
                mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Call.Text }));
                return;
            }
            Stack tArguments = mBuilder.CurrentFrame.DetachNodes();
            int tCount = 0;
            SymbolNode tParam = null;
            ValueNode tNode = null;
            String caller = null;
            // A symbol without Entries pops no list here, so every detached list, the first one
            // included, goes through the raw suffix loop below.
            if(v.Entries != null)
            {
                tCount = v.Entries.Count;
                tNode = (ValueNode)tArguments.Pop();
                caller = "(";
                for(int i = 0; i < tCount; i++)
                {
                    tParam = (SymbolNode)v.Entries[i];
                    if(tParam.ResultType == null)
                    {
                        tParam.ResultType = TypeMappings.DefaultMapping;
                    }
                    // A complete parameter whose argument has a defining symbol is passed with
                    // ref.
                    if(tParam.IsComplete() && tNode.GetDefinition() != null)
                    {
                        caller += "ref ";
                    }
                    // With exactly one parameter and no Call keyword, the argument text for a
                    // complete parameter gets an extra pair of parentheses.
                    if(tCount == 1 && !IsCallKeyword)
                    {
                        if(tParam.IsComplete())
                        {
                            caller = caller + "(" + tNode.GetText() + ")";
                        }
                        else
                        {
                            caller += tNode.GetText();
                        }
                    }
                    else
                    {
                        caller += tNode.GetText();
                    }
                    tNode = tNode.GetNext();
                    if(i != tCount - 1)
                    {
                        caller += ", ";
                    }
                }
                caller += ")";
            }
            // Remaining lists are written without coercion, in the order they are popped; for
            // example, lists (1) and then (2, 3) append (1)(2, 3).
            for(int j = tArguments.Count; j > 0; j--)
            {
                tNode = (ValueNode)tArguments.Pop();
                caller += "(";
                for(; tNode != null; tNode = tNode.Next)
                {
                    caller += tNode.GetText();
                    if(tNode.Next != null)
                    {
                        caller += ", ";
                    }
                }
                caller += ")";
            }
            mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + mBuilder.ResolveReference(v) + caller + ";\r\n");
        }
        catch
        {
            WriteUnresolvedCall(Call);
        }
    }

    /// <summary>
    /// Statement form of a declared name with no arguments: ResolveReference(v) plus (). Built-ins
    /// go through ConvertFunctionCall as in TranslateCallStatement. Other unknown names are written
    /// as name() with an undefined-variable error.
    /// </summary>
    public void TranslateSubCall(ExprState Call)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Call.Text);
        if(v == null)
        {
            int tIndex = VbFunctionConverter.FindFunctionIndex(Call.Text);
            if(tIndex != -1)
            {
                mMaker.Expressions.ConvertFunctionCall(tIndex, true);
                ValueNode tResult = mBuilder.CurrentFrame.PopNodes(1);
                mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + tResult.GetText() + ";\r\n");
                return;
            }
            WriteUnresolvedSub(Call);
            mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Call.Text }));
            return;
        }
        mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + mBuilder.ResolveReference(v) + "();\r\n");
    }

    /// <summary>
    /// Statement call whose argument count comes from PopScope. Each parameter takes the next
    /// argument, coerced to the parameter's ResultType through CoerceToTypeRef, with ref added as
    /// in TranslateCallStatement. Custom arguments are resolved first unless the parameter
    /// CanResolve.
    /// </summary>
    public void TranslateFunctionCall(ExprState Call)
    {
        try
        {
            SymbolNode v = mBuilder.Symbols.Lookup(Call.Text);
            if(v == null)
            {
                // Unknown names keep their parenthesised arguments. Execute and ExecuteGlobal, in
                // any letter case, are reported as unsupported statements, and everything else as
                // undefined.
                WriteUnresolvedFunction(Call);
                if(Call.Text.ToLower().Equals("execute"))
                {
                    mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Statement", new object[] { Call.Text }));
                }
                else if(Call.Text.ToLower().Equals("executeglobal"))
                {
                    mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Statement", new object[] { Call.Text }));
                }
                else
                {
                    mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Call.Text }));
                }
                return;
            }
            int tCount = mBuilder.CurrentFrame.PopScope();
            int tParamCount = v.Entries.Count;
            SymbolNode tParam = null;
            ValueNode tNode = mBuilder.CurrentFrame.PopNodes(tCount);
            String caller = "(";
            for(int i = 0; i < tParamCount; i++)
            {
                tParam = (SymbolNode)v.Entries[i];
                if(tParam.ResultType == null)
                {
                    tParam.ResultType = TypeMappings.DefaultMapping;
                }
                TypeReference tType = tNode.GetTypeInfo();
                if(tType.Kind == MemberFlags.Custom && !tParam.CanResolve())
                {
                    global::ConversionHelpers.ResolveMemberAccess(tNode);
                    tType = tNode.GetTypeInfo();
                }
                if(tParam.IsComplete() && tNode.GetDefinition() != null)
                {
                    caller += "ref ";
                }
                caller += global::ConversionHelpers.CoerceToTypeRef(tNode, tParam.ResultType);
                tNode = tNode.GetNext();
                if(i != tParamCount - 1)
                {
                    caller += ", ";
                }
            }
            caller += ")";
            mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + mBuilder.ResolveReference(v) + caller + ";\r\n");
        }
        catch
        {
            WriteUnresolvedFunction(Call);
        }
    }

    /// <summary>
    /// Uses the same match as MarkSelfReference, without its Mode check: a KindPending or
    /// KindDeferred symbol that is the current scope, or that shares the scope's Context when
    /// deferred. A match returns the current scope writer's Index value; anything else returns
    /// false.
    /// </summary>
    private bool IsSelfReference(SymbolNode v)
    {
        if(v.Kind != SymbolTable.KindPending && v.Kind != SymbolTable.KindDeferred)
        {
            return false;
        }
        SymbolNode tCurrent = mBuilder.Symbols.CurrentScope;
        if(v.IsDeferred)
        {
            if(tCurrent.Context != null && object.ReferenceEquals(tCurrent.Context, v.Context))
            {
                return ((MemberWriter2)tCurrent.sub).Index;
            }
        }
        else if(v == tCurrent)
        {
            return ((MemberWriter2)tCurrent.sub).Index;
        }
        return false;
    }

    /// <summary>
    /// Writes an assignment statement. An undeclared target still gets a line of the form name =
    /// value; along with an undefined-variable error.
    /// </summary>
    public void TranslateLetStatement(ExprState Expression, bool IsTyped)
    {
        String caller = "";
        try
        {
            SymbolNode v = mBuilder.Symbols.Lookup(Expression.Text);
            if(v == null)
            {
                ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
                mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + Expression.Text + " = " + tNode.GetText() + ";\r\n");
                mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Expression.Text }));
                return;
            }
            mBuilder.BodyWriter.RegisterMember(v);
            ValueNode tValue = mBuilder.CurrentFrame.PopNodes(1);
            if(IsTyped)
            {
                global::ConversionHelpers.ResolveMemberAccess(tValue);
            }
            // When IsSelfReference holds, the value text is stored as ValueText on the current
            // scope's MemberWriter2, and no line is written here.
            if(IsSelfReference(v))
            {
                MemberWriter2 tWriter = (MemberWriter2)mBuilder.Symbols.CurrentScope.sub;
                tWriter.ValueText = tValue.GetText();
            }
            else
            {
                caller += mBuilder.Indent;
                caller += v.Name;
                caller += " = ";
                // Typed assignments coerce the value to the target's ResultType; untyped ones copy
                // the value text as is. After writing, the value node is cleared and caller is set
                // to null.
                if(IsTyped)
                {
                    caller += global::ConversionHelpers.CoerceToTypeRef(tValue, v.ResultType);
                }
                else
                {
                    caller += tValue.GetText();
                }
                caller += ";\r\n";
                mBuilder.BodyWriter.WriteOutput(caller);
                tValue.Clear();
                caller = null;
            }
        }
        catch(Exception e)
        {
            // On failure, the exception message is reported, and whatever part of the line was
            // built so far is written, followed by the text ' Not Upgraded.
            mBuilder.ReportError(e.Message);
            mBuilder.BodyWriter.WriteOutput(caller);
            mBuilder.BodyWriter.WriteOutput("' Not Upgraded ");
        }
    }

    /// <summary>
    /// Writes an output expression. Inside a KindPending or KindVoid scope it becomes a
    /// Response.Write call. Elsewhere, including when there is no current scope, an inline block is
    /// written raw; for example, value x gives &lt;%= x %&gt;.
    /// </summary>
    public void TranslateOutputExpression()
    {
        String caller = "";
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
        global::ConversionHelpers.ResolveMemberAccess(tNode);
        if(mBuilder.Symbols.CurrentScope != null)
        {
            SymbolNode tCurrent = mBuilder.Symbols.CurrentScope;
            if(tCurrent.Kind == SymbolTable.KindPending || tCurrent.Kind == SymbolTable.KindVoid)
            {
                caller = caller + mBuilder.Indent + "Response.Write(";
                caller += tNode.GetText();
                caller += ");\r\n";
                mBuilder.BodyWriter.WriteOutput(caller);
                return;
            }
        }
        caller = "<%= ";
        caller += tNode.GetText();
        caller += " %>";
        mBuilder.BodyWriter.WriteRaw(caller);
    }

    /// <summary>
    /// Used for type tracking only, with no text written. The target is sealed when the assignment
    /// is typed. Only an array symbol takes the value's type, after dropping the top frame entry
    /// via BuildIndexList().
    /// </summary>
    public void TranslateSetStatement(ExprState Expression, bool IsTyped)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Expression.Text);
        // An unknown target is declared at ScopeLevel 0 as KindNone, as in AssignValue.
        if(v == null)
        {
            v = mBuilder.Symbols.Declare(Expression.Text);
            v.ScopeLevel = 0;
            v.Kind = SymbolTable.KindNone;
        }
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
        if(IsTyped)
        {
            global::ConversionHelpers.ResolveMemberAccess(tNode);
        }
        if(IsTyped)
        {
            v.SetSealed(true);
        }
        if(v.IsArrayKnown())
        {
            mBuilder.CurrentFrame.BuildIndexList();
            v.Update(tNode.GetTypeInfo());
        }
    }

    /// <summary>
    /// Writes an assignment to an indexed target. Depending on the target's type, the index lists
    /// still on the frame become brackets, call arguments, or the key of a Set or Add call.
    /// </summary>
    public void TranslatePropertyLet(ExprState Expression, bool IsTyped)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Expression.Text);
        if(v == null)
        {
            // An undeclared target is reported and then written with its indexes in parentheses;
            // for example, x with index 1 and value y gives x(1) = y;.
            mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Expression.Text }));
            ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
            string tIndexes = mBuilder.CurrentFrame.WrapInParens();
            string tText = mBuilder.Indent + Expression.Text + tIndexes + " = " + tNode.GetText() + ";\r\n";
            mBuilder.BodyWriter.WriteOutput(tText);
            return;
        }
        mBuilder.BodyWriter.RegisterMember(v);
        ValueNode tValue = mBuilder.CurrentFrame.PopNodes(1);
        if(IsTyped)
        {
            global::ConversionHelpers.ResolveMemberAccess(tValue);
        }
        // Without reflection members, an array target uses brackets and any other target uses
        // BuildCallSuffix.
        ReflectionLookup tLookup = v.ResultType.Members;
        if(tLookup == null)
        {
            string tLine = mBuilder.Indent;
            tLine += mBuilder.ResolveReference(v);
            if(v.IsArrayKnown())
            {
                tLine += mBuilder.CurrentFrame.WrapInBrackets();
            }
            else
            {
                tLine += mBuilder.CurrentFrame.BuildCallSuffix();
            }
            // An array element takes the element's kind, not the array type.
            tLine = tLine + " = " + (v.IsArrayKnown() ? global::ConversionHelpers.CoerceToVbType(tValue, v.ResultType.Kind) : global::ConversionHelpers.CoerceToTypeRef(tValue, v.ResultType)) + ";\r\n";
            mBuilder.BodyWriter.WriteOutput(tLine);
            return;
        }
        // A reflected type with a Set method, or failing that an Add method, gets a method call.
        // The first detached list supplies the key, and the value is chained after it so
        // BestOverloadIndex can match both. Each is then coerced to the chosen overload's
        // parameter types, giving <target>.Set(<key>, <value>);.
        ArrayList tMethods = tLookup.FindMethods("Set", 2);
        if(tMethods == null)
        {
            tMethods = tLookup.FindMethods("Add", 2);
        }
        if(tMethods != null)
        {
            Stack tStack = mBuilder.CurrentFrame.DetachNodes();
            ValueNode tKey = (ValueNode)tStack.Pop();
            tKey.SetNext(tValue);
            int tBest = global::ConversionHelpers.BestOverloadIndex(tKey, tMethods);
            MethodInfo tMethod = (MethodInfo)tMethods[tBest];
            ParameterInfo[] tParameters = tMethod.GetParameters();
            String tCall = mBuilder.Indent;
            tCall += mBuilder.ResolveReference(v);
            tCall = tCall + "." + tMethod.Name;
            tCall = tCall + "(" + global::ConversionHelpers.CoerceToTypeRef(tKey, new TypeReference(tParameters[0].ParameterType.FullName));
            tCall += ", ";
            tCall += global::ConversionHelpers.CoerceToTypeRef(tValue, new TypeReference(tParameters[1].ParameterType.FullName));
            tCall += ");\r\n";
            mBuilder.BodyWriter.WriteOutput(tCall);
            return;
        }
        String caller = "";
        // An ADO recordset target writes through .Fields[...], and a known COM class through an
        // indexer; both append .Value when the assignment is typed. Any other type uses a plain
        // indexer.
        if(global::ConversionHelpers.IsAdoRecordsetType(v.ResultType.TypeName))
        {
            caller = mBuilder.Indent;
            caller += mBuilder.ResolveReference(v);
            caller += ".Fields";
            caller += mBuilder.CurrentFrame.WrapInBrackets();
            if(IsTyped)
            {
                caller += ".Value";
            }
            caller = caller + " = " + tValue.GetText() + ";\r\n";
            mBuilder.BodyWriter.WriteOutput(caller);
            return;
        }
        if(global::ConversionHelpers.IsKnownComClass(v.ResultType.TypeName))
        {
            caller = mBuilder.Indent;
            caller += mBuilder.ResolveReference(v);
            caller += mBuilder.CurrentFrame.WrapInBrackets();
            if(IsTyped)
            {
                caller += ".Value";
            }
            caller = caller + " = " + tValue.GetText() + ";\r\n";
            mBuilder.BodyWriter.WriteOutput(caller);
            return;
        }
        caller = mBuilder.Indent;
        caller += mBuilder.ResolveReference(v);
        caller += mBuilder.CurrentFrame.WrapInBrackets();
        caller = caller + " = " + tValue.GetText() + ";\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Writes target = new Class(); after recording ClassName with RecordLower. A class declared in
    /// the script is named through ResolveReference, a RegExp ProgID is replaced by
    /// RegExpClassName, and any other name is used as written.
    /// </summary>
    public void TranslateNewObject(String Name, String ClassName)
    {
        mBuilder.BodyWriter.RecordLower(ClassName);
        String caller = mBuilder.Indent;
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        SymbolNode tClass = mBuilder.Symbols.Lookup(ClassName);
        if(tClass != null)
        {
            caller = caller + mBuilder.ResolveReference(v) + " = new " + mBuilder.ResolveReference(tClass) + "()";
        }
        else if(global::ConversionHelpers.IsRegExpProgId(ClassName))
        {
            caller = caller + mBuilder.ResolveReference(v) + " = new " + global::ConversionHelpers.RegExpClassName() + "()";
        }
        else
        {
            caller = caller + mBuilder.ResolveReference(v) + " = new " + ClassName + "()";
        }
        mBuilder.BodyWriter.WriteOutput(caller + ";\r\n");
    }

    /// <summary>
    /// Writes break; at the current indent, the same text as WriteExitLoop.
    /// </summary>
    public void WriteBreak()
    {
        String v;
        v = mBuilder.Indent + "break;\r\n";
        mBuilder.BodyWriter.WriteOutput(v);
    }

    /// <summary>
    /// Writes a C# for header from a For statement; the bounds and step are retyped to the loop
    /// variable's kind without further coercion. A ForMark is pushed so that EndForLoop can match
    /// it.
    /// </summary>
    public void TranslateSimpleForLoop(ExprState Loop)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Loop.Text);
        // An undeclared loop variable is declared and reported, and translation continues.
        if(v == null)
        {
            v = mBuilder.Symbols.Declare(Loop.Text);
            mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Loop.Text }));
        }
        TypeDescriptor tBlock = new TypeDescriptor();
        tBlock.Id = ForMark;
        mBuilder.ScopeStack.Push(tBlock);
        ValueNode tStep = null;
        int tDirection = 0;
        // When Loop.IsResolved, a step node sits above the two bounds and is popped first. A
        // flagged step has a numeric value that fixes the test: positive gives <=, zero or
        // negative gives >=. Any other step sets direction 100, which makes the test check the
        // step's sign at run time.
        if(Loop.IsResolved)
        {
            tStep = mBuilder.CurrentFrame.PopNodes(1);
            if(tStep.IsFlagged)
            {
                double d = tStep.GetNumericValue();
                tDirection = d > 0d ? 1 : -1;
            }
            else
            {
                tDirection = 100;
            }
        }
        // PopNodes(2) returns the start value chained to the limit.
        ValueNode tRange = mBuilder.CurrentFrame.PopNodes(2);
        tRange.GetTypeInfo();
        tRange.GetNext().GetTypeInfo();
        if(Loop.IsResolved)
        {
            tStep.GetTypeInfo();
            tStep.GetKind();
        }
        MemberFlags tKind = v.ResultType.Kind;
        tRange.SetKind(tKind);
        tRange.GetNext().SetKind(tKind);
        if(tStep != null)
        {
            tStep.SetKind(tKind);
        }
        // Examples: For i = 1 To 10 gives for(i = 1; i <= 10; i += 1). With Step -2 the test
        // becomes i >= 10 and the update i += -2. With Step n the test is (n > 0 && i <= 10) || (n
        // < 0 && i >= 10).
        StringBuilder t = new StringBuilder();
        String tName = mBuilder.ResolveReference(v);
        t.Append(mBuilder.Indent).Append("for(").Append(tName).Append(" = ").Append(tRange.GetText());
        t.Append("; ");
        if(tDirection != 100)
        {
            if(tDirection >= 0)
            {
                t.Append(tName).Append(" <= ").Append(tRange.GetNext().GetText()).Append("; ");
            }
            else
            {
                t.Append(tName).Append(" >= ").Append(tRange.GetNext().GetText()).Append("; ");
            }
        }
        else
        {
            t.Append("(").Append(tStep.GetText()).Append(" > 0 && ").Append(tName).Append(" <= ").Append(tRange.GetNext().GetText()).Append(")");
            t.Append(" || ");
            t.Append("(").Append(tStep.GetText()).Append(" < 0 && ").Append(tName).Append(" >= ").Append(tRange.GetNext().GetText()).Append(")");
            t.Append("; ");
        }
        t.Append(tName).Append(" += ");
        if(tStep == null)
        {
            t.Append("1)").Append("\r\n");
        }
        else
        {
            t.Append(tStep.GetText()).Append(")").Append("\r\n");
        }
        // Begin follows the opening brace. EndForLoop calls End before its closing brace, so both
        // braces share the header's indent.
        t.Append(mBuilder.Indent + "{").Append("\r\n");
        mBuilder.BodyWriter.WriteOutput(t.ToString());
        mBuilder.Begin();
    }

    /// <summary>
    /// For-loop translation that picks a common kind for start, limit and step, retypes all three
    /// to it, and coerces them against the loop variable's type. The step direction, the
    /// undeclared-variable handling and the ForMark push match TranslateSimpleForLoop.
    /// </summary>
    public void TranslateGeneralForLoop(ExprState Loop)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Loop.Text);
        if(v == null)
        {
            v = mBuilder.Symbols.Declare(Loop.Text);
            mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Loop.Text }));
        }
        TypeDescriptor tBlock = new TypeDescriptor();
        tBlock.Id = ForMark;
        mBuilder.ScopeStack.Push(tBlock);
        ValueNode tStep = null;
        int tDirection = 0;
        if(Loop.IsResolved)
        {
            tStep = mBuilder.CurrentFrame.PopNodes(1);
            if(tStep.IsFlagged)
            {
                double d = tStep.GetNumericValue();
                tDirection = d > 0d ? 1 : -1;
            }
            else
            {
                tDirection = 100;
            }
        }
        ValueNode tRange = mBuilder.CurrentFrame.PopNodes(2);
        TypeReference tFromType = tRange.GetTypeInfo();
        TypeReference tToType = tRange.GetNext().GetTypeInfo();
        TypeReference tStepType = null;
        MemberFlags tFromKind = tFromType.Kind;
        MemberFlags tToKind = tToType.Kind;
        // Without a step, the step kind counts as Int32 in the comparison below.
        MemberFlags tStepKind = MemberFlags.Int32;
        if(Loop.IsResolved)
        {
            tStepType = tStep.GetTypeInfo();
            tStepKind = tStep.GetKind();
        }
        if(tFromKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tRange);
            tFromType = tRange.GetTypeInfo();
            tFromKind = tFromType.Kind;
        }
        if(tToKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tRange.GetNext());
            tToType = tRange.GetNext().GetTypeInfo();
            tToKind = tToType.Kind;
        }
        if(tStep != null && tStepKind == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tStep);
            tStepType = tStep.GetTypeInfo();
            tStepKind = tStepType.Kind;
        }
        // The widest of the three kinds drives tKind. If all are no wider than Int64, the result
        // is Int32, as with Int32 bounds and no step. A kind such as Double that sits below String
        // is kept, so Int32 to Double gives Double. Reference, Variant and kinds from String
        // upward fall back to a narrower kind or to Double.
        MemberFlags tMin = tFromKind > tToKind ? tToKind : tFromKind;
        MemberFlags tMax = tFromKind > tToKind ? tFromKind : tToKind;
        tMax = tMax > tStepKind ? tMax : tStepKind;
        tMin = tMax > tStepKind ? tStepKind : tMax;
        MemberFlags tKind = tMax;
        if(tMax == MemberFlags.Reference || tMax == MemberFlags.Variant)
        {
            if(tMin < MemberFlags.String)
            {
                tKind = tMin;
            }
            else
            {
                tKind = MemberFlags.Double;
            }
        }
        else if(tMax <= MemberFlags.Int64)
        {
            tKind = MemberFlags.Int32;
        }
        else if(tMax >= MemberFlags.String)
        {
            if(tMin < MemberFlags.Double)
            {
                tKind = MemberFlags.Double;
            }
            else if(tMin < MemberFlags.String && tMin > MemberFlags.Double)
            {
                tKind = tMin;
            }
            else
            {
                tKind = MemberFlags.Double;
            }
        }
        else
        {
            tKind = tMax;
        }
        tRange.SetKind(tKind);
        tRange.GetNext().SetKind(tKind);
        if(tStep != null)
        {
            tStep.SetKind(tKind);
        }
        StringBuilder t = new StringBuilder();
        String tName = mBuilder.ResolveReference(v);
        TypeReference tLimitType = v.ResultType;
        // An Int32 or Double loop variable gets a one-line header. The limit is coerced to Double,
        // and the start and step to the variable's type, as in for(i = <start>; i <= <limit as
        // Double>; i += <step>).
        if(v.ResultType.Kind == MemberFlags.Int32 || v.ResultType.Kind == MemberFlags.Double)
        {
            tLimitType = TypeMappings.DoubleMapping;
            t.Append(mBuilder.Indent).Append("for(").Append(tName).Append(" = ").Append(global::ConversionHelpers.CoerceToTypeRef(tRange, v.ResultType));
            t.Append("; ");
            if(tDirection != 100)
            {
                if(tDirection >= 0)
                {
                    t.Append(tName).Append(" <= ").Append(global::ConversionHelpers.CoerceToTypeRef(tRange.GetNext(), tLimitType)).Append("; ");
                }
                else
                {
                    t.Append(tName).Append(" >= ").Append(global::ConversionHelpers.CoerceToTypeRef(tRange.GetNext(), tLimitType)).Append("; ");
                }
            }
            else
            {
                t.Append("(").Append(global::ConversionHelpers.CoerceToTypeRef(tStep, tLimitType)).Append(" > 0 && ").Append(tName).Append(" <= ").Append(global::ConversionHelpers.CoerceToVbType(tRange.GetNext(), tLimitType.Kind)).Append(")");
                t.Append(" || ");
                t.Append("(").Append(global::ConversionHelpers.CoerceToTypeRef(tStep, v.ResultType)).Append(" < 0 && ").Append(tName).Append(" >= ").Append(global::ConversionHelpers.CoerceToVbType(tRange.GetNext(), tLimitType.Kind)).Append(")");
                t.Append("; ");
            }
            t.Append(tName).Append(" += ");
            if(tStep == null)
            {
                t.Append("1)").Append("\r\n");
            }
            else
            {
                t.Append(global::ConversionHelpers.CoerceToTypeRef(tStep, v.ResultType)).Append(")").Append("\r\n");
            }
        }
        else
        {
            // Any other loop variable type gets a header spread over three lines. The test
            // compares the variable and the limit, both coerced to Double. The update is an
            // explicit assignment: the Double sum of name + step, coerced back to the variable's
            // type.
            t.Append(mBuilder.Indent).Append("for(").Append(tName).Append(" = ").Append(global::ConversionHelpers.CoerceToTypeRef(tRange, v.ResultType));
            t.Append(";").Append("\r\n");
            t.Append(mBuilder.Indent).Append("    ");
            if(tDirection != 100)
            {
                if(tDirection >= 0)
                {
                    t.Append(global::ConversionHelpers.CoerceToVbType(new ValueNode(tName, v.ResultType), MemberFlags.Double)).Append(" <= ").Append(global::ConversionHelpers.CoerceToVbType(tRange.GetNext(), MemberFlags.Double)).Append(";\r\n");
                }
                else
                {
                    t.Append(global::ConversionHelpers.CoerceToVbType(new ValueNode(tName, v.ResultType), MemberFlags.Double)).Append(" >= ").Append(global::ConversionHelpers.CoerceToVbType(tRange.GetNext(), MemberFlags.Double)).Append(";\r\n");
                }
            }
            else
            {
                t.Append("(").Append(global::ConversionHelpers.CoerceToVbType(tStep, MemberFlags.Double)).Append("> 0 && ");
                t.Append(global::ConversionHelpers.CoerceToVbType(new ValueNode(tName, v.ResultType), MemberFlags.Double)).Append(" <= ").Append(global::ConversionHelpers.CoerceToVbType(tRange.GetNext(), MemberFlags.Double)).Append(")");
                t.Append(" || ").Append("\r\n");
                t.Append(mBuilder.Indent).Append("    ");
                t.Append("(").Append(global::ConversionHelpers.CoerceToVbType(tStep, MemberFlags.Double)).Append(" < 0 && ");
                t.Append(global::ConversionHelpers.CoerceToVbType(new ValueNode(tName, v.ResultType), MemberFlags.Double)).Append(" >= ").Append(global::ConversionHelpers.CoerceToVbType(tRange.GetNext(), MemberFlags.Double)).Append(")");
                t.Append(";\r\n");
            }
            t.Append(mBuilder.Indent).Append("    ");
            t.Append(tName).Append(" = ");
            StringBuilder tSum = new StringBuilder();
            tSum.Append(global::ConversionHelpers.CoerceToVbType(new ValueNode(tName, v.ResultType), MemberFlags.Double));
            tSum.Append(" + ");
            if(tStep == null)
            {
                tSum.Append("1");
            }
            else
            {
                tSum.Append(global::ConversionHelpers.CoerceToVbType(tStep, MemberFlags.Double));
            }
            t.Append(global::ConversionHelpers.CoerceToTypeRef(new ValueNode(tSum.ToString(), TypeMappings.DoubleMapping), v.ResultType));
            t.Append(")").Append("\r\n");
        }
        t.Append(mBuilder.Indent + "{").Append("\r\n");
        mBuilder.BodyWriter.WriteOutput(t.ToString());
        mBuilder.Begin();
    }

    /// <summary>
    /// Closes both For and For Each blocks, since both push ForMark. A mismatched marker is
    /// reported, but End still runs and the brace is still written.
    /// </summary>
    public void EndForLoop()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id != ForMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
        }
        mBuilder.End();
        mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + "}\r\n");
    }

    /// <summary>
    /// Writes a foreach over the collection into a fresh __eachN temporary, then assigns the
    /// temporary to the loop variable at the top of the body. One frame entry is popped and
    /// discarded first, and the collection is the next one. Begin runs before the assignment line
    /// so that line is indented inside the body. Example: the second loop over items with variable
    /// x writes foreach(T __each2 in items), an opening brace, then x = __each2;, where T comes
    /// from GetCSharpType on x's ResultType.
    /// </summary>
    public void TranslateForEach(ExprState Loop)
    {
        mBuilder.CurrentFrame.PopNodes(1);
        TypeDescriptor tBlock = new TypeDescriptor();
        tBlock.Id = ForMark;
        mBuilder.ScopeStack.Push(tBlock);
        String tName = Loop.Text;
        SymbolNode v = mBuilder.Symbols.Lookup(tName);
        if(v == null)
        {
            v = mBuilder.Symbols.Declare(tName);
            mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { tName }));
        }
        String caller = mBuilder.Indent;
        mForEachCount++;
        ValueNode tCollection = mBuilder.CurrentFrame.PopNodes(1);
        TypeReference tType = tCollection.GetTypeInfo();
        // A cookie collection is enumerated through its .Values, typed String.
        if(tType.TypeName != null && !tType.IsArray && global::ConversionHelpers.IsCookieType(tType.TypeName))
        {
            tCollection.Append(".Values", TypeMappings.StringMapping);
        }
        String tEach = "__each" + mForEachCount.ToString();
        caller = caller + "foreach(" + AspxCodeBuilder.GetCSharpType(v.ResultType) + " " + tEach + " in ";
        caller = caller + tCollection.GetText() + ")\r\n";
        caller = caller + mBuilder.Indent + "{\r\n";
        mBuilder.Begin();
        caller = caller + mBuilder.Indent + mBuilder.ResolveReference(v) + " = " + tEach + ";\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// With no marker left, it reports an error and still closes a brace. A marker other than
    /// IfMark is reported, but End and the brace run anyway.
    /// </summary>
    public void EndIf()
    {
        String caller = null;
        if(mBuilder.ScopeStack.Count == 0)
        {
            mBuilder.ReportError("Expected statement ");
            mBuilder.End();
            caller = mBuilder.Indent + "}\r\n";
            mBuilder.BodyWriter.WriteOutput(caller);
            return;
        }
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();

        if(v.Id != IfMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
        }

        mBuilder.End();

        caller = mBuilder.Indent + "}\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// The header is built from the indent taken before Begin, so the if line and its brace sit at
    /// the outer level. The condition is resolved when it is Custom and coerced to Boolean.
    /// </summary>
    public void BeginIf()
    {
        TypeDescriptor tBlock = new TypeDescriptor();
        tBlock.Id = IfMark;
        mBuilder.ScopeStack.Push(tBlock);

        string v;
        v = mBuilder.Indent;

        ValueNode Node = mBuilder.CurrentFrame.PopNodes(1);

        MemberFlags tCode = Node.GetKind();

        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(Node);
        }

        v = v + "if (" + global::ConversionHelpers.CoerceToVbType(Node, MemberFlags.Boolean) + ")\r\n";
        v += mBuilder.Indent + "{\r\n";

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(v);
    }

    /// <summary>
    /// Only peeks, leaving IfMark for EndIf. Inside the If body, Indent is one IndentUnit deeper
    /// than the header, so j trims one unit to close the previous branch and open the else-if at
    /// the header's level. Depth does not change, so neither Begin nor End is called. Example: an
    /// indent of eight spaces with a four-space unit writes both lines at four spaces.
    /// </summary>
    public void BeginElseIf()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        if(v.Id != IfMark)
        {
            v = new TypeDescriptor();
            v.Id = IfMark;
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
        }

        String caller = null;
        String j = mBuilder.Indent.Substring(mBuilder.IndentUnit.Length);
        caller = j;

        ValueNode v2 = mBuilder.CurrentFrame.PopNodes(1);

        caller = caller + "}\r\n";
        caller = caller + j + "else if( ";

        MemberFlags tCode = v2.GetKind();

        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(v2);
        }

        caller = caller + global::ConversionHelpers.CoerceToVbType(v2, MemberFlags.Boolean) + ")\r\n";

        caller = caller + j + "{\r\n";

        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Uses the same indent handling as BeginElseIf to write the closing brace, else and the
    /// opening brace at the If header's level; the marker is only checked.
    /// </summary>
    public void BeginElse()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        if(v.Id != IfMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
        }

        String caller = null;
        String j = mBuilder.Indent.Substring(mBuilder.IndentUnit.Length);
        caller = j + "}\r\n";
        caller += j + "else\r\n";
        caller = caller + j + "{\r\n";

        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Same output as WriteBreak.
    /// </summary>
    public void WriteExitLoop()
    {
        String v;
        v = mBuilder.Indent + "break;\r\n";
        mBuilder.BodyWriter.WriteOutput(v);
    }

    /// <summary>
    /// Accepts either a DoMark or a LoopMark. On a mismatch the marker has already been popped, and
    /// the method reports and returns without End or a brace.
    /// </summary>
    public void EndLoopBlock()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id != DoMark && v.Id != LoopMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
            return;
        }

        mBuilder.End();

        String caller = mBuilder.Indent + "}\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Closes a do block from BeginDo with } while(cond);. End runs first, so the closing line sits
    /// at the do's indent.
    /// </summary>
    public void EndDoWhile()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id != DoMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
            return;
        }

        mBuilder.End();

        String caller = mBuilder.Indent;
        caller += "} while(";
        ValueNode node = mBuilder.CurrentFrame.PopNodes(1);
        MemberFlags tCode = node.GetKind();
        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(node);
        }
        caller += global::ConversionHelpers.CoerceToVbType(node, MemberFlags.Boolean);
        caller += ");\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// The Until form negates the Boolean-coerced condition, so cond is written as }
    /// while(!(cond));.
    /// </summary>
    public void EndDoUntil()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id != DoMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
            return;
        }

        mBuilder.End();

        String caller = mBuilder.Indent;
        caller += "} while(!(";
        ValueNode node = mBuilder.CurrentFrame.PopNodes(1);
        MemberFlags tCode = node.GetKind();
        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(node);
        }
        caller += global::ConversionHelpers.CoerceToVbType(node, MemberFlags.Boolean);
        caller += "));\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Opens a loop that runs while the condition is false, written as while(!(cond)). It pushes
    /// LoopMark, which EndLoopBlock accepts.
    /// </summary>
    public void BeginWhileNot()
    {
        TypeDescriptor v = new TypeDescriptor();
        v.Id = LoopMark;
        mBuilder.ScopeStack.Push(v);

        String caller = mBuilder.Indent + "while(!(";
        ValueNode node = mBuilder.CurrentFrame.PopNodes(1);

        MemberFlags tCode = node.GetKind();
        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(node);
        }

        caller += global::ConversionHelpers.CoerceToVbType(node, MemberFlags.Boolean);

        caller += "))\r\n";

        caller = caller + mBuilder.Indent + "{\r\n";

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Opens a bare do block under DoMark. The condition comes later from EndDoWhile or EndDoUntil,
    /// and EndLoopBlock also accepts this marker.
    /// </summary>
    public void BeginDo()
    {
        TypeDescriptor v = new TypeDescriptor();
        v.Id = DoMark;
        mBuilder.ScopeStack.Push(v);

        String caller = mBuilder.Indent;
        caller += "do\r\n";
        caller = caller + mBuilder.Indent + "{\r\n";
        mBuilder.Begin();
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// A while(cond) block under LoopMark, so it is closed by EndLoopBlock rather than by EndWhile.
    /// </summary>
    public void BeginDoWhile()
    {
        TypeDescriptor v = new TypeDescriptor();
        v.Id = LoopMark;
        mBuilder.ScopeStack.Push(v);

        String caller = mBuilder.Indent + "while(";
        ValueNode node = mBuilder.CurrentFrame.PopNodes(1);

        MemberFlags tCode = node.GetKind();
        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(node);
        }

        caller += global::ConversionHelpers.CoerceToVbType(node, MemberFlags.Boolean);

        caller += ")\r\n";

        caller = caller + mBuilder.Indent + "{\r\n";

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Pushes WhileMark, the only marker EndWhile accepts.
    /// </summary>
    public void BeginWhile()
    {
        TypeDescriptor tBlock = new TypeDescriptor();
        tBlock.Id = WhileMark;
        mBuilder.ScopeStack.Push(tBlock);

        String caller = mBuilder.Indent + "while(";
        ValueNode node = mBuilder.CurrentFrame.PopNodes(1);

        MemberFlags tCode = node.GetKind();
        if(tCode == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(node);
        }

        caller += global::ConversionHelpers.CoerceToVbType(node, MemberFlags.Boolean);

        caller += ")\r\n";

        caller = caller + mBuilder.Indent + "{\r\n";

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// A non-matching marker is popped and dropped with no error, no End and no brace.
    /// </summary>
    public void EndWhile()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id != WhileMark)
        {
            return;
        }
        mBuilder.End();

        mBuilder.BodyWriter.WriteOutput(mBuilder.Indent + "}\r\n");
    }

    /// <summary>
    /// Writes name = null ; followed by an // erase name comment, at the current indent.
    /// </summary>
    public void WriteErase(String name)
    {
        String v = "";
        v = mBuilder.Indent;
        v = v + name + " = null ; // erase " + name + "\r\n";
        mBuilder.BodyWriter.WriteOutput(v);
    }

    /// <summary>
    /// All four Select dispatchers read BuildContext.SelectCaseToIfThen on every call. The flag has
    /// to stay the same from Select to End Select, because the two forms push the same markers but
    /// write different braces and breaks.
    /// </summary>
    public void SelectStatement()
    {
        if(BuildContext.SelectCaseToIfThen)
        {
            MakeSelectWithIf();
            return;
        }
        MakeSelectWithSeq();
    }

    public void CaseStatement()
    {
        if(BuildContext.SelectCaseToIfThen)
        {
            MakeCaseWithIf();
            return;
        }
        MakeCaseWithSeq();
    }

    public void CaseElseStatement()
    {
        if(BuildContext.SelectCaseToIfThen)
        {
            MakeCaseElseWithIf();
            return;
        }
        MakeCaseElseWithSeq();
    }

    public void EndSelectStatement()
    {
        if(BuildContext.SelectCaseToIfThen)
        {
            MakeEndSelectWithIf();
            return;
        }
        MakeEndSelectWithSeq();
    }

    /// <summary>
    /// Switch form. The marker keeps the selector node and the MemberDescriptor that
    /// BeginSelectStatement created for this line. When that descriptor exists, its Kind, not the
    /// selector's own kind, is used to coerce the selector. Begin after the header indents the case
    /// labels.
    /// </summary>
    private void MakeSelectWithSeq()
    {
        ValueNode tSelector = mBuilder.CurrentFrame.PopNodes(1);

        if(tSelector.GetKind() == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tSelector);
        }

        TypeDescriptor tMarker = new TypeDescriptor();
        tMarker.Id = SelectMark;
        tMarker.Record = tSelector;
        mBuilder.ScopeStack.Push(tMarker);
        MemberDescriptor tLine = mBuilder.FindEntryAtCurrentLine();
        tMarker.Member = tLine;

        MemberFlags tCode = tSelector.GetKind();
        if(tMarker.Member != null)
        {
            tCode = tMarker.Member.Kind;
        }

        String caller = mBuilder.Indent;
        caller += "switch (";
        caller += global::ConversionHelpers.CoerceToVbType(tSelector, tCode);

        caller += ") {\r\n";

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// An open CaseMark from the previous Case is popped and closed with break; at the body's
    /// indent, followed by End. Each case value becomes its own label coerced to the Select's kind,
    /// so Case 1, 2 writes case 1: and case 2: on separate lines. Begin then indents the body, and
    /// a new CaseMark is pushed.
    /// </summary>
    private void MakeCaseWithSeq()
    {
        TypeDescriptor tMarker = new TypeDescriptor();
        tMarker.Id = CaseMark;

        TypeDescriptor tBlock = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        bool IsExitCaseElse = false;
        if(tBlock.Id == CaseMark)
        {
            mBuilder.ScopeStack.Pop();
            IsExitCaseElse = true;

            tBlock = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        }

        String caller = "";
        if(IsExitCaseElse)
        {
            caller = caller + mBuilder.Indent + "break;\r\n";
            mBuilder.End();
        }
        if(tBlock.Id != SelectMark)
        {
            tBlock = new TypeDescriptor();
            tBlock.Id = SelectMark;
            mBuilder.ReportError(ResourceLookup.GetString("ErrSyntaxError"));
        }

        int tCount = mBuilder.CurrentFrame.PopScope();
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(tCount);

        String tCasePrefix = mBuilder.Indent + "case ";
        MemberFlags tCode = tBlock.Record.GetTypeInfo().Kind;

        if(tBlock.Member != null)
        {
            tCode = tBlock.Member.Kind;
        }

        while(tNode != null)
        {
            caller = caller + tCasePrefix + global::ConversionHelpers.CoerceToVbType(tNode, tCode);
            caller += ":\r\n";
            tNode = tNode.GetNext();
        }

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
        mBuilder.ScopeStack.Push(tMarker);
    }

    /// <summary>
    /// Like MakeCaseWithSeq, but writes default:. End runs here whether or not a Case was open
    /// before.
    /// </summary>
    private void MakeCaseElseWithSeq()
    {
        TypeDescriptor v = new TypeDescriptor();
        v.Id = CaseMark;

        TypeDescriptor tMarker = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        bool IsExitCase = false;
        if(tMarker.Id == CaseMark)
        {
            mBuilder.ScopeStack.Pop();
            IsExitCase = true;
            tMarker = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        }

        String caller = "";
        if(IsExitCase)
        {
            caller = caller + mBuilder.Indent + "break;\r\n";
        }

        mBuilder.End();
        caller = caller + mBuilder.Indent + "default:\r\n";

        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
        mBuilder.ScopeStack.Push(v);
    }

    /// <summary>
    /// An open case gets its break and End before the Select marker is popped. The second End
    /// matches the Begin from MakeSelectWithSeq, before the switch's closing brace.
    /// </summary>
    private void MakeEndSelectWithSeq()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();

        String caller = "";

        if(v.Id == CaseMark)
        {
            caller = caller + mBuilder.Indent + "break;\r\n";
            mBuilder.End();
            v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        }

        if(v.Id != SelectMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
        }
        mBuilder.End();

        caller = caller + mBuilder.Indent + "}\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// The if-chain form writes nothing at Select; the first Case opens the if. Only the marker,
    /// holding the selector and the line's descriptor, is pushed.
    /// </summary>
    private void MakeSelectWithIf()
    {
        ValueNode tSelector = mBuilder.CurrentFrame.PopNodes(1);
        if(tSelector.GetKind() == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tSelector);
        }

        TypeDescriptor tMarker = new TypeDescriptor();
        tMarker.Id = SelectMark;
        tMarker.Record = tSelector;
        mBuilder.ScopeStack.Push(tMarker);
        MemberDescriptor tLine = mBuilder.FindEntryAtCurrentLine();
        tMarker.Member = tLine;
    }

    /// <summary>
    /// The first Case writes if (...); later ones close the previous body and write else if. Each
    /// value is compared with the selector, both coerced to the Select's kind, and the comparisons
    /// are joined by ||; the selector text is repeated in every comparison. Example: selector x
    /// with Case 1, 2 gives if (x == 1 || x == 2).
    /// </summary>
    private void MakeCaseWithIf()
    {
        TypeDescriptor tMarker = new TypeDescriptor();
        tMarker.Id = CaseMark;

        TypeDescriptor tBlock = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        bool IsExitCaseElse = false;
        if(tBlock.Id == CaseMark)
        {
            mBuilder.ScopeStack.Pop();
            IsExitCaseElse = true;

            tBlock = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        }

        if(IsExitCaseElse)
        {
            mBuilder.End();
        }
        if(tBlock.Id != SelectMark)
        {
            tBlock = new TypeDescriptor();
            tBlock.Id = SelectMark;
            mBuilder.ReportError(ResourceLookup.GetString("ErrSyntaxError"));
        }

        int tCount = mBuilder.CurrentFrame.PopScope();
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(tCount);

        String caller = mBuilder.Indent;
        if(IsExitCaseElse)
        {
            caller += "}\r\n";
            caller = caller + mBuilder.Indent + "else ";
        }
        caller += "if (";

        MemberFlags tCode = tBlock.Record.GetTypeInfo().Kind;
        if(tBlock.Member != null)
        {
            tCode = tBlock.Member.Kind;
        }

        while(tNode != null)
        {
            caller = caller + global::ConversionHelpers.CoerceToVbType(tBlock.Record, tCode) + " == " + global::ConversionHelpers.CoerceToVbType(tNode, tCode);
            tNode = tNode.GetNext();
            if(tNode != null)
            {
                caller += " || ";
            }
        }

        caller += ")\r\n";
        caller = caller + mBuilder.Indent + "{\r\n";
        mBuilder.Begin();
        mBuilder.BodyWriter.WriteOutput(caller);
        mBuilder.ScopeStack.Push(tMarker);
    }

    /// <summary>
    /// Closes the previous case body and opens an else block. End runs even when no case was open.
    /// </summary>
    private void MakeCaseElseWithIf()
    {
        TypeDescriptor v = new TypeDescriptor();
        v.Id = CaseMark;

        TypeDescriptor tMarker = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        if(tMarker.Id == CaseMark)
        {
            mBuilder.ScopeStack.Pop();
            tMarker = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        }

        mBuilder.End();

        String caller = mBuilder.Indent;
        caller += "}\r\n";
        caller = caller + mBuilder.Indent + "else\r\n";
        caller = caller + mBuilder.Indent + "{\r\n";
        mBuilder.Begin();

        mBuilder.BodyWriter.WriteOutput(caller);
        mBuilder.ScopeStack.Push(v);
    }

    /// <summary>
    /// Pops an open case, with End to match its Begin, then pops the Select marker. No second End
    /// follows, because MakeSelectWithIf never called Begin. The closing line is written as };.
    /// </summary>
    private void MakeEndSelectWithIf()
    {
        TypeDescriptor tBlock = (TypeDescriptor)mBuilder.ScopeStack.Pop();

        if(tBlock.Id == CaseMark)
        {
            mBuilder.End();
            tBlock = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        }

        if(tBlock.Id != SelectMark)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_Statement"));
        }

        String caller = mBuilder.Indent + "};\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// On Error statements are not translated. A comment line is written and a warning is recorded
    /// through ReportWarning.
    /// </summary>
    public void WriteOnErrorResumeNext()
    {
        String caller = mBuilder.Indent + "// On Error Resume Next (UNSUPPORT) \r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
        mBuilder.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Statement", new object[] { "On Error Resume Next" }));
    }

    /// <summary>
    /// Handled in the same way as On Error Resume Next. The warning names the statement
    /// generically, as On Error Goto ....
    /// </summary>
    public void WriteOnErrorGoto0()
    {
        String caller = mBuilder.Indent + "// On Error Goto 0 (UNSUPPORT)\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
        mBuilder.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Statement", new object[] { "On Error Goto ..." }));
    }

    /// <summary>
    /// Records Microsoft.VisualBasic, the namespace that holds VBMath, on the current page, then
    /// writes VBMath.Randomize();.
    /// </summary>
    public void WriteRandomize()
    {
        String v = mBuilder.Indent;
        BuildContext.CurrentPage.AddIdentifier("Microsoft.VisualBasic");
        v += "VBMath.Randomize();\r\n";
        mBuilder.BodyWriter.WriteOutput(v);
    }

    /// <summary>
    /// Seeded form: the popped seed is coerced to Double.
    /// </summary>
    public void WriteRandomizeWithSeed()
    {
        BuildContext.CurrentPage.AddIdentifier("Microsoft.VisualBasic");

        String v = mBuilder.Indent;
        v += "VBMath.Randomize(";
        ValueNode node = mBuilder.CurrentFrame.PopNodes(1);
        v += global::ConversionHelpers.CoerceToVbType(node, MemberFlags.Double);
        v += ");\r\n";
        mBuilder.BodyWriter.WriteOutput(v);
    }

    /// <summary>
    /// Builds the expression text for a name with its index or argument lists and pushes it onto
    /// the frame with the type it yields. Arrays, procedures and other objects each have their own
    /// branch. When no type is found, DefaultMapping is used.
    /// </summary>
    public void TranslateIdentifierReference(String Name)
    {
        SymbolNode v = mBuilder.Symbols.Lookup(Name);
        // An unknown built-in is converted by ConvertFunctionCall. Any other unknown name is
        // pushed as written, with its arguments in parentheses, and reported as undefined.
        if(v == null)
        {
            int cFunc = VbFunctionConverter.FindFunctionIndex(Name);
            if(cFunc != -1)
            {
                mMaker.Expressions.ConvertFunctionCall(cFunc, true);
                return;
            }
            String tName = Name + mBuilder.CurrentFrame.WrapInParens();
            mBuilder.CurrentFrame.AddText(tName);
            mBuilder.ReportError(ResourceLookup.GetFormattedString("ErrUndefined_Variable", new object[] { Name }));
            return;
        }

        Stack tIndexLists = mBuilder.CurrentFrame.DetachNodes();

        String caller = null;
        ValueNode tArg = null;

        caller = mBuilder.ResolveReference(v);

        TypeReference tType = null;

        // Array variable, named through v.Name rather than ResolveReference. The first list
        // becomes a bracketed index with each index coerced to Int32, and later lists are
        // bracketed as written; for example, a(i, j)(k) gives a[i, j][k].
        if(v.IsArrayKnown() && v.Kind == SymbolTable.KindNone)
        {
            caller = v.Name;
            tType = v.ResultType;
            tArg = (ValueNode)tIndexLists.Pop();
            caller += "[";
            while(tArg != null)
            {
                caller += global::ConversionHelpers.CoerceToVbType(tArg, MemberFlags.Int32);
                tArg = tArg.GetNext();
                if(tArg != null)
                {
                    caller += ", ";
                }
            }
            caller += "]";
            int tCount = tIndexLists.Count;
            for(int i = 0; i < tCount; i++)
            {
                tArg = (ValueNode)tIndexLists.Pop();
                caller += "[";
                while(tArg != null)
                {
                    caller += tArg.GetText();
                    tArg = tArg.GetNext();
                    if(tArg != null)
                    {
                        caller += ", ";
                    }
                }
                caller += "]";
            }
        }
        else if(v.Kind == SymbolTable.KindPending || v.Kind == SymbolTable.KindVoid)
        {
            // Procedure call. The first list fills the parameters as in TranslateFunctionCall,
            // stopping when the arguments run out, except that a complete parameter given a
            // Variant argument receives the text uncoerced. Extra lists are appended in
            // parentheses.
            tType = v.ResultType;
            tArg = (ValueNode)tIndexLists.Pop();
            caller += "(";
            TypeReference tArgType = null;
            if(v.Entries != null)
            {
                for(int i = 0; i < v.Entries.Count; i++)
                {
                    SymbolNode tFunc = (SymbolNode)v.Entries[i];
                    if(tFunc.ResultType == null)
                    {
                        tFunc.ResultType = TypeMappings.DefaultMapping;
                    }
                    if(tArg == null)
                    {
                        break;
                    }
                    tArgType = tArg.GetTypeInfo();
                    if(tArgType.Kind == MemberFlags.Custom && !tFunc.CanResolve())
                    {
                        global::ConversionHelpers.ResolveMemberAccess(tArg);
                        tArgType = tArg.GetTypeInfo();
                    }
                    if(tFunc.IsComplete() && tArg.GetDefinition() != null)
                    {
                        caller += "ref ";
                    }
                    if(tFunc.IsComplete() && tArgType.IsVariant())
                    {
                        caller += tArg.GetText();
                    }
                    else
                    {
                        caller += global::ConversionHelpers.CoerceToTypeRef(tArg, tFunc.ResultType);
                    }
                    tArg = tArg.GetNext();
                    if(tArg != null)
                    {
                        caller += ", ";
                    }
                }
            }
            caller += ")";
            int tCount = tIndexLists.Count;
            for(int i = 0; i < tCount; i++)
            {
                tArg = (ValueNode)tIndexLists.Pop();
                caller += "(";
                while(tArg != null)
                {
                    caller += tArg.GetText();
                    tArg = tArg.GetNext();
                    if(tArg != null)
                    {
                        caller += ", ";
                    }
                }
                caller += ")";
            }
        }
        else
        {
            // Other symbols: the type of an indexed value is first derived as in
            // TranslateAssignment, from an ADO recordset, a known COM class, or an indexer getter
            // found by reflection.
            String tTypeName = v.ResultType.TypeName;
            if(tTypeName != null)
            {
                if(global::ConversionHelpers.IsAdoRecordsetType(tTypeName))
                {
                    tType = new TypeReference("Adodb.Field");
                }
                else if(global::ConversionHelpers.IsKnownComClass(tTypeName))
                {
                    tType = new TypeReference(global::ConversionHelpers.MapFieldCollectionToObject(tTypeName));
                }
                else
                {
                    try
                    {
                        ReflectionLookup tLookup = v.ResultType.Members;
                        MemberInfo[] tMembers = tLookup.GetDefaultMembers2();
                        if(tMembers != null && tMembers.Length > 0)
                        {
                            PropertyInfo tProperty = tLookup.FindProperty(tMembers[0].Name);
                            if(tProperty != null)
                            {
                                MethodInfo tGetter = tProperty.GetGetMethod(false);
                                if(tGetter != null)
                                {
                                    ParameterInfo[] tParameters = tGetter.GetParameters();
                                    if(tParameters.Length > 0)
                                    {
                                        tType = new TypeReference(tGetter.ReturnType.FullName);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if(v.Name.ToLower().Equals("request"))
            {
                // Request with two lists is written as QueryString[key][n - 1], turning a
                // one-based position into a zero-based index; for example, request("a")(2) gives
                // <reference>.QueryString["a"][2 - 1]. Any other number of lists becomes plain
                // brackets, and that text is pushed as String at once.
                if(tIndexLists.Count == 2)
                {
                    caller += ".QueryString";
                    tArg = (ValueNode)tIndexLists.Pop();
                    caller += "[";
                    while(tArg != null)
                    {
                        caller += tArg.GetText();
                        tArg = tArg.GetNext();
                        if(tArg != null)
                        {
                            caller += ", ";
                        }
                    }
                    caller += "]";
                    tArg = (ValueNode)tIndexLists.Pop();
                    caller += "[";
                    caller = caller + tArg.GetText() + " - 1";
                    caller += "]";
                    tType = TypeMappings.StringMapping;
                }
                else
                {
                    while(tIndexLists != null && tIndexLists.Count > 0)
                    {
                        tArg = (ValueNode)tIndexLists.Pop();
                        caller += "[";
                        while(tArg != null)
                        {
                            caller += tArg.GetText();
                            tArg = tArg.GetNext();
                            if(tArg != null)
                            {
                                caller += ", ";
                            }
                        }
                        caller += "]";
                    }
                    tType = TypeMappings.StringMapping;
                    mBuilder.CurrentFrame.AddText(caller, tType);
                    return;
                }
            }
            else
            {
                // An ADO recordset reference is indexed through .Fields.
                if(tTypeName != null && global::ConversionHelpers.IsAdoRecordsetType(tTypeName))
                {
                    caller += ".Fields";
                }
                while(tIndexLists != null && tIndexLists.Count > 0)
                {
                    tArg = (ValueNode)tIndexLists.Pop();
                    caller += "[";
                    while(tArg != null)
                    {
                        caller += tArg.GetText();
                        tArg = tArg.GetNext();
                        if(tArg != null)
                        {
                            caller += ", ";
                        }
                    }
                    caller += "]";
                }
            }
            // A known array gets the Array type. A recordset or COM class type name replaces the
            // earlier type with Adodb.Field or with the mapped class.
            if(v.IsArrayKnown())
            {
                tType = new TypeReference(MemberFlags.Array);
            }
            else if(tTypeName != null)
            {
                if(global::ConversionHelpers.IsAdoRecordsetType(tTypeName))
                {
                    tType = new TypeReference("Adodb.Field");
                }
                else if(global::ConversionHelpers.IsKnownComClass(tTypeName))
                {
                    tType = new TypeReference(global::ConversionHelpers.MapFieldCollectionToObject(tTypeName));
                }
            }
        }
        if(tType == null)
        {
            mBuilder.CurrentFrame.AddText(caller, TypeMappings.DefaultMapping);
            return;
        }
        mBuilder.CurrentFrame.AddText(caller, tType);
    }

    /// <summary>
    /// Examines and pops only the top marker. Every mark constant is nonzero, so any leftover block
    /// marker reports a missing End.
    /// </summary>
    public void CheckBlocksClosed()
    {
        if(mBuilder.ScopeStack.Count == 0)
        {
            return;
        }
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id != 0)
        {
            mBuilder.ReportError(ResourceLookup.GetString("ErrExpected_End"));
        }
    }

    /// <summary>
    /// Unlike WriteReturnValue, writes a bare return; whatever the current scope's kind.
    /// </summary>
    public void WriteEarlyReturn()
    {
        String caller = mBuilder.Indent;

        caller += "return;\r\n";
        mBuilder.BodyWriter.WriteOutput(caller);
    }

    /// <summary>
    /// Closing step of the Select type pass. It pops an open CaseMark and the Select marker without
    /// calling End, since this pass writes nothing. When a symbol defines the selector, that symbol
    /// takes the kind collected in the line's MemberDescriptor.
    /// </summary>
    public void ResolveSelectType()
    {
        TypeDescriptor v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        if(v.Id == CaseMark)
        {
            v = (TypeDescriptor)mBuilder.ScopeStack.Pop();
        }
        if(v.Id == SelectMark && v.Record != null)
        {
            SymbolNode tSelectorSymbol = v.Record.GetDefinition();
            if(tSelectorSymbol != null && v.Member != null)
            {
                tSelectorSymbol.Update(new TypeReference(v.Member.Kind));
            }
        }
    }

    /// <summary>
    /// A pre-pass over a Case line that widens the Select's recorded kind with each case value's
    /// kind through MergeCaseKinds. An entry marked IsOptional keeps its kind.
    /// </summary>
    public void ResolveBlockType()
    {
        TypeDescriptor v = new TypeDescriptor();
        v.Id = CaseMark;
        TypeDescriptor tMarker = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        if(tMarker.Id == CaseMark)
        {
            mBuilder.ScopeStack.Pop();
            tMarker = (TypeDescriptor)mBuilder.ScopeStack.Peek();
        }
        if(tMarker.Id != SelectMark)
        {
            return;
        }
        int tCount = mBuilder.CurrentFrame.PopScope();
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(tCount);

        if(!tMarker.Member.IsOptional)
        {
            MemberFlags tCode = tMarker.Member.Kind;
            while(tNode != null)
            {
                tCode = MergeCaseKinds(tCode, tNode.GetKind());
                tNode = tNode.GetNext();
            }
            tMarker.Member.Kind = tCode;
        }
        // The pushed CaseMark is what the next Case pass, or ResolveSelectType, pops.
        mBuilder.ScopeStack.Push(v);
    }

    /// <summary>
    /// Opening step of the Select type pass. A MemberDescriptor stamped with the current line
    /// number is added to mBuilder.Entries, and FindEntryAtCurrentLine later returns it to the
    /// translation of that line. A concrete selector kind is fixed with IsOptional, with Double and
    /// Single becoming Int64. Variant, Custom and Reference stay open for ResolveBlockType to
    /// settle from the case values.
    /// </summary>
    public void BeginSelectStatement()
    {
        ValueNode tNode = mBuilder.CurrentFrame.PopNodes(1);
        if(tNode.GetKind() == MemberFlags.Custom)
        {
            global::ConversionHelpers.ResolveMemberAccess(tNode);
        }
        TypeDescriptor v = new TypeDescriptor();
        v.Id = SelectMark;
        v.Record = tNode;
        mBuilder.ScopeStack.Push(v);
        MemberDescriptor tEntry = new MemberDescriptor();
        tEntry.Position = mBuilder.Location.GetLineNumber();
        v.Member = tEntry;
        mBuilder.Entries.Add(tEntry);
        MemberFlags tCode = tNode.GetKind();
        if(tCode != MemberFlags.Variant && tCode != MemberFlags.Custom && tCode != MemberFlags.Reference)
        {
            if(tCode == MemberFlags.Double || tCode == MemberFlags.Single)
            {
                tCode = MemberFlags.Int64;
            }
            tEntry.IsOptional = true;
        }
        tEntry.Kind = tCode;
    }

    /// <summary>
    /// Combines two kinds. When the higher kind is Custom or Reference, the lower kind wins, except
    /// that Double or Single becomes Int32. A higher kind of Double or Single becomes Int64;
    /// otherwise the higher kind is kept. Examples: Custom with Int32 gives Int32, Custom with
    /// Double gives Int32, and Int32 with Double gives Int64.
    /// </summary>
    private MemberFlags MergeCaseKinds(MemberFlags v, MemberFlags v2)
    {
        MemberFlags low = v > v2 ? v2 : v;
        MemberFlags high = v > v2 ? v : v2;

        if(high == MemberFlags.Custom || high == MemberFlags.Reference)
        {
            if(low == MemberFlags.Double || low == MemberFlags.Single)
            {
                high = MemberFlags.Int32;
            }
            else
            {
                high = low;
            }
        }
        else if(high == MemberFlags.Double || high == MemberFlags.Single)
        {
            high = MemberFlags.Int64;
        }
        return high;
    }

    /// <summary>
    /// Block marker ids on ScopeStack, compared by value. Do and Loop have separate ids because
    /// EndDoWhile and EndDoUntil accept only DoMark. WhileMark is the only public one.
    /// </summary>
    private static int ForMark = 20;
    private static int IfMark = 10;
    private static int DoMark = 30;
    private static int LoopMark = 31;
    public static int WhileMark = 40;
    private static int SelectMark = 60;
    private static int CaseMark = 61;
}
