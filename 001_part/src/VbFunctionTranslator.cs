/*
 * Turns a call to one of the built-in script functions listed in FunctionNames into the text of a
 * VB expression with a result type, and adds the pair to the page converter's results.
 * IndexOfFunction maps a name to its position by binary search. TranslateFunction takes that
 * position, detaches the translated argument chain from the converter's results, and chooses the
 * emitted name and result type for each function. For many functions it looks up overloads by name
 * and argument count on System.Math or Microsoft.VisualBasic classes, so each argument can be
 * coerced to a parameter type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;





/// <summary>
/// One instance is built per TranslationContext and is tied to the converter that context held at
/// construction. The name tables and reflection lookups are static and shared by every instance.
/// </summary>
public class VbFunctionTranslator
{
    /// <summary>
    /// These are reflection views of the classes whose overloads are searched by name and argument
    /// count. Static initializers load them once, before the class is first used, and every
    /// translator instance reads them.
    /// </summary>
    private static ReflectionLookup MathLookup = TypeLibraryLoader.LookupType("System.Math");
    private static ReflectionLookup StringsLookup = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Strings");
    private static ReflectionLookup InformationLookup = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Information");
    private static ReflectionLookup DateAndTimeLookup = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.DateAndTime");
    private static ReflectionLookup ConversionLookup = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Conversion");

    /// <summary>
    /// The converter is copied from the context in the constructor. Later changes to CodeContext,
    /// including Reset setting it to null, do not reach this field.
    /// </summary>
    private PageConverter pageConverter;
    /// <summary>
    /// The context is kept alongside the converter. TranslateFunction reaches the converter only
    /// through pageConverter.
    /// </summary>
    private TranslationContext context = null;
    public VbFunctionTranslator(TranslationContext gs)
    {
        this.pageConverter = gs.CodeContext;
        context = gs;
    }
    /// <summary>
    /// Binary search over FunctionNames that returns the matching position, or -1 when the name is
    /// not listed. Both sides are lowercased, so the match ignores case. The search only works
    /// while the array stays in ascending order under this same lowercase CompareTo, which is
    /// culture-sensitive.
    /// </summary>
    public static int IndexOfFunction(string t)
    {
        int l = 0;
        int u = 0;
        int m;
        int v;
        // The argument must not be null, or ToLower throws before the search begins.
        t = t.ToLower();

        u = FunctionNames.Length - 1;
        // A worked trace for "cos" over the 103 names: m goes 51 (join, u=50), 25 (datevalue,
        // u=24), 12 (chrb, l=13), 18 (csng, u=17), 15 (clng, l=16), 16 (cos), and the search
        // returns 16.
        while (u >= l)
        {
            m = (u + l) / 2;
            v = t.CompareTo(FunctionNames[m].ToLower());
            if (v == 0) return m;
            else if (v > 0) l = m + 1;
            else if (v < 0) u = m - 1;
        }
        return -1;
    }

    /// <summary>
    /// index is a position from IndexOfFunction. It selects the name from FunctionNames and, cast
    /// to XmlNodeKind, selects the case below, so the enum values and array positions must line up.
    /// hasArguments says whether the converter's results hold an argument list to detach. The
    /// method's output is the text and type added to pageConverter.Results. Any exception has its
    /// stack trace written to Trace and is not rethrown.
    /// </summary>
    public void TranslateFunction(int index, bool hasArguments)
    {

        try
        {
            Stack prs = null;
            ValueNode x=null;
            TypeReference y = null;
            int n=0;
            // z stays true except for IsArray, TypeName and VarType. The arguments of those three
            // are not passed through ResolveMemberAccess.
            bool z = true;
            switch ((XmlNodeKind)index)
            {
                case XmlNodeKind.IsArray:
                case XmlNodeKind.TypeName:
                case XmlNodeKind.VarType:
                    z = false;
                    break;
            }
            ValueNode ps;
            if (hasArguments)
            {
                // The detached stack holds argument chains. The first pop is the call's own
                // arguments, and any entries left afterwards are appended later as extra
                // parenthesized index groups.
                prs = pageConverter.Results.DetachNodes();
                x = (ValueNode)prs.Pop();
                ps = x;
                // This walk counts the arguments into n, which drives every overload lookup by
                // arity. For example, Round(a, 2) gives n = 2, so Round overloads are searched
                // with a count of 2. When hasArguments is false, x stays null and n stays 0.
                while (ps != null)
                {
                    n++;
                    if (z)
                        ConversionHelpers.ResolveMemberAccess(ps);
                    ps = ps.GetNext();
                }
            }
            // method stays null for functions without a reflection lookup. That later picks the
            // plain argument join instead of per-parameter coercion. ctf marks the date functions
            // whose Object parameters are treated as DateTime. r collects the emitted text.
            ArrayList list = null;
            MethodInfo method = null;
            int gc = 0;
            string r = "";
            bool ctf = false;
            // The name is registered before the switch, so it is recorded even for cases that
            // return early.
            pageConverter.Writer.RegisterName(FunctionNames[index]);
            switch ((XmlNodeKind)index)
            {
                // The Math cases share one pattern. The result type is the chosen overload's
                // return type, and the text is built from the found method's name, so Abs(v) is
                // emitted as Math.Abs(...) typed by that overload.
                case XmlNodeKind.Abs:
                    list = MathLookup.FindMethods("Abs", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                // Array is built directly as an Object array initializer from the raw argument
                // texts. For example, Array(1, "a") gives new Object(){1,"a"}, and no arguments
                // give new Object(){}. It returns early, so no coercion or index groups apply.
                case XmlNodeKind.Array:
                    r = "new Object(){";
                    while (x != null)
                    {
                        r += x.GetText();
                        x = x.GetNext();
                        if (x != null)
                            r += ",";
                    }
                    r += "}";
                    y= new TypeReference(typeof(Object[]).FullName);
                    pageConverter.Results.AddText(r,y);
                    return;
                // The byte-oriented B variants are emitted under their plain names, so AscB
                // becomes Asc. The same is done below for ChrB, InStrB, LeftB, LenB, MidB and
                // RightB.
                case XmlNodeKind.Asc:
                case XmlNodeKind.AscB:
                    y = new TypeReference(typeof(Int32).FullName);
                    r = "Asc";
                    break;
                case XmlNodeKind.AscW:
                    y = new TypeReference(typeof(Int32).FullName);
                    r = "AscW";
                    break;
                case XmlNodeKind.Atn:
                    list = MathLookup.FindMethods("Atan", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                // A date argument gets .ToOADate() with a Double mapping before the numeric
                // conversion, so CBool(d) is emitted as CBool(d.ToOADate()). This case reads x, so
                // it expects at least one argument. The same step repeats in CByte, CCur, CDbl,
                // CInt, CLng and CSng.
                case XmlNodeKind.CBool:
                    y = new TypeReference(typeof(bool).FullName);
                    r = "CBool";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                case XmlNodeKind.CByte:
                    y = new TypeReference(typeof(byte).FullName);
                    r = "CByte";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                // CCur is emitted as CDec and typed decimal.
                case XmlNodeKind.CCur:
                    y = new TypeReference(typeof(decimal).FullName);
                    r = "CDec";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                case XmlNodeKind.CDate:
                    y = new TypeReference(typeof(DateTime).FullName);
                    // CDate sets the source's ClientCodeFlag before emitting a plain CDate call.
                    this.pageConverter.Source.ClientCodeFlag = true;
                    r = "CDate";
                    break;
                case XmlNodeKind.CDbl:
                    y = new TypeReference(typeof(double).FullName);
                    r = "CDbl";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                case XmlNodeKind.Chr:
                case XmlNodeKind.ChrB:
                    y = new TypeReference(typeof(Char).FullName);
                    r = "Chr";
                    break;
                case XmlNodeKind.ChrW:
                    y = new TypeReference(typeof(Char).FullName);
                    r = "ChrW";
                    break;
                case XmlNodeKind.CInt:
                    y = new TypeReference(typeof(int).FullName);
                    r = "CInt";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                case XmlNodeKind.CLng:
                    y = new TypeReference(typeof(long).FullName);
                    r = "CLng";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                case XmlNodeKind.Cos:
                    list = MathLookup.FindMethods("Cos", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                // When the first argument is flagged, its unquoted text is registered in lower
                // case and used as a type name. The call is then replaced by an object creation
                // expression, or by Request.Browser for a browser-type ProgId, and the method
                // returns without emitting the argument list.
                case XmlNodeKind.CreateObject:
                    if (x.IsFlagged)
                    {
                        string d = x.GetUnquotedText();
                        pageConverter.Writer.RegisterLowerName(d);

                        if (ConversionHelpers.IsBrowserTypeProgId(d))
                        {
                            r = "Request.Browser";
                            y = new TypeReference("System.Web.HttpBrowserCapabilities");
                            pageConverter.Results.AddText(r, y);
                            return;
                        }
                        else
                        {
                            y = new TypeReference(d);
                            r = ConversionHelpers.BuildCreateObjectExpression(y);
                            pageConverter.Results.AddText(r, y);
                            return;
                        }
                    }
                    else //dynamic call
                    {
                        // When the argument is not flagged, the call is kept as a late-bound
                        // CreateObject typed Object, and the source's ServerCodeFlag is set.
                        pageConverter.Source.ServerCodeFlag= true;
                        y = new TypeReference(typeof(Object).FullName);
                        r = "CreateObject";
                    }
                    break;
                case XmlNodeKind.CSng:
                    y = new TypeReference(typeof(float).FullName);
                    r = "CSng";
                    if (x.GetKind() == MemberFlags.DateTime2)
                    { //handle dates
                        x.Append(".ToOADate()", TypeMappings.DoubleMapping);
                    }
                    break;
                case XmlNodeKind.CStr:
                    y = new TypeReference(typeof(string).FullName);
                    r = "CStr";
                    break;
                // Because "(" is always appended after the switch, Date is emitted as Today() and
                // Now as Now().
                case XmlNodeKind.Date:
                    y = new TypeReference(typeof(DateTime).FullName);
                    r = "Today";
                    break;
                // The date functions set ctf, so in the coercion loop any System.Object parameter
                // of the chosen overload is coerced as DateTime. For example, the date argument of
                // DateAdd is coerced that way when the overload declares it as Object.
                case XmlNodeKind.DateAdd:
                    y = new TypeReference(typeof(DateTime).FullName);
                    ctf = true;
                    list = DateAndTimeLookup.FindMethods("DateAdd", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "DateAdd";
                    break;
                case XmlNodeKind.DateDiff:
                    y = new TypeReference(typeof(long).FullName);
                    ctf = true;
                    list = DateAndTimeLookup.FindMethods("DateDiff", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "DateDiff";
                    break;
                case XmlNodeKind.DatePart:
                    y = new TypeReference(typeof(int).FullName);
                    ctf = true;
                    list = DateAndTimeLookup.FindMethods("DatePart", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "DatePart";
                    break;
                case XmlNodeKind.DateSerial:
                    y = new TypeReference(typeof(DateTime).FullName);
                    ctf = true;
                    list = DateAndTimeLookup.FindMethods("DateSerial", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "DateSerial";
                    break;
                case XmlNodeKind.DateValue:
                    y = new TypeReference(typeof(DateTime).FullName);
                    ctf = true;
                    list = DateAndTimeLookup.FindMethods("DateValue", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "DateValue";
                    break;
                // Day and the other date-part functions below look up overloads but leave ctf
                // false. Their Object parameters therefore stay Object during coercion.
                case XmlNodeKind.Day:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Day", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Day";
                    break;
                // Eval is still emitted as a call, but an unsupported-function error is reported
                // only while the converter's Phase is 4.
                case XmlNodeKind.Eval:
                    y = new TypeReference(typeof(Object).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "EVal" }));
                    r = "Eval";
                    break;
                case XmlNodeKind.Exp:
                    list = MathLookup.FindMethods("Exp", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                // Filter resolves an overload by argument count in every case. The hand-built text
                // is used only when all four arguments are given.
                case XmlNodeKind.Filter:
                    y = new TypeReference(MemberFlags.Array);
                    string compareText;
                    double compareValue;
                    list = StringsLookup.FindMethods("Filter", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    // The four-argument form emits the source array as written, the match text
                    // coerced to String, and the include flag coerced to Boolean. The compare
                    // argument is mapped on its own, and the method returns early with the array
                    // type.
                    if (n == 4)
                    {
                        r = "Filter(";
                        r += x.GetText() + ", ";
                        x = x.GetNext();
                        r += ConversionHelpers.CoerceToVbType(x, MemberFlags.String) + ", ";
                        x = x.GetNext();
                        r += ConversionHelpers.CoerceToVbType(x, MemberFlags.Boolean) + ", ";
                        x = x.GetNext();

                        // A flagged compare argument is parsed as a double with the current
                        // culture. 0 gives CompareMethod.Binary and any other number gives
                        // CompareMethod.Text, so Filter(a, "x", True, 1) ends in
                        // CompareMethod.Text. Text that fails to parse falls back to the raw
                        // argument text.
                        if (x.IsFlagged)
                        {
                            try
                            {
                                compareText = x.GetUnquotedText();
                                compareValue = double.Parse(compareText);
                                if (compareValue == 0)
                                    r += "CompareMethod.Binary";
                                else
                                    r += "CompareMethod.Text";
                            }
                            catch
                            {
                                r += x.GetText();
                            }

                        }
                        else
                            r += x.GetText();
                        r += ")";
                        pageConverter.Results.AddText(r, y);
                        return;
                    }
                    else
                        r = "Filter";
                    break;
                // Fix and Int come from the Conversion lookup. Both the result type and the
                // emitted name come from the chosen overload.
                case XmlNodeKind.Fix:
                    list = ConversionLookup.FindMethods("Fix", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = method.Name;
                    break;
                // Only the first argument's type info is set, here to Double. Later arguments keep
                // their own types. Hex and Oct do the same.
                case XmlNodeKind.FormatCurrency:
                    y = new TypeReference(typeof(string).FullName);
                    r = "FormatCurrency";
                    x.SetTypeInfo(TypeMappings.DoubleMapping);
                    break;
                // FormatDateTime marks its first argument as DateTime before the call is emitted.
                case XmlNodeKind.FormatDateTime:
                    y = new TypeReference(typeof(string).FullName);
                    x.SetTypeInfo(TypeMappings.DateTimeMapping);
                    r = "FormatDateTime";
                    break;
                case XmlNodeKind.FormatNumber:
                    y = new TypeReference(typeof(string).FullName);
                    x.SetTypeInfo(TypeMappings.DoubleMapping);
                    r = "FormatNumber";
                    break;
                case XmlNodeKind.FormatPercent:
                    y = new TypeReference(typeof(string).FullName);
                    x.SetTypeInfo(TypeMappings.DoubleMapping);
                    r = "FormatPercent";
                    break;
                // GetLocale ignores its arguments and emits the session LCID property typed Int32.
                // It returns early, so no parentheses are appended.
                case XmlNodeKind.GetLocale:
                    r = "System.Web.HttpContext.Current.Session.LCID";
                    pageConverter.Results.AddText(r, TypeMappings.Int32Mapping);
                    return;
                // With one or two arguments, a moniker starting with "script:" in any case is
                // resolved to a component name. If that name matches a global object, an object
                // creation expression is emitted and the method returns. Otherwise the call falls
                // through as GetObject typed with the custom mapping.
                case XmlNodeKind.GetObject:
                    y = TypeMappings.CustomMapping;
                    r = "GetObject";
                    if (n == 2 || n == 1)
                    {
                        string moniker = x.GetUnquotedText();
                        string componentName = null;
                        // The null check covers GetUnquotedText returning null, which leaves
                        // componentName null and skips the lookup.
                        if (moniker != null && moniker.ToLower().StartsWith("script:"))
                            componentName = ScriptComponentLoader.ResolveComponent(moniker);
                        if (componentName != null)
                        {
                            SymbolNode idMatch = BuildContext.FindGlobalObject(componentName);
                            if (idMatch != null)
                            {
                                y = new TypeReference(idMatch);
                                r = ConversionHelpers.BuildCreateObjectExpression(y);
                                pageConverter.Results.AddText(r, y);
                                return;
                            }
                        }
                    }
                    break;
                // GetRef follows the same rule as Eval: it is emitted typed Delegate, and an error
                // is reported only in Phase 4.
                case XmlNodeKind.GetRef:
                    y = new TypeReference(typeof(Delegate).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "GetRef" }));
                    r = "GetRef";
                    break;
                case XmlNodeKind.Hex:
                    y = new TypeReference(typeof(string).FullName);
                    x.SetTypeInfo(TypeMappings.DoubleMapping);
                    r = "Hex";
                    break;
                case XmlNodeKind.Hour:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Hour", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Hour";
                    break;
                case XmlNodeKind.InputBox:
                    y = new TypeReference(typeof(string).FullName);
                    r = "InputBox";
                    break;
                case XmlNodeKind.InStr:
                case XmlNodeKind.InStrB:
                    y = new TypeReference(typeof(int).FullName);
                    list = StringsLookup.FindMethods("InStr", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "InStr";
                    break;
                case XmlNodeKind.InStrRev:
                    y = new TypeReference(typeof(int).FullName);
                    list = StringsLookup.FindMethods("InStrRev", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "InStrRev";
                    break;
                case XmlNodeKind.Int:
                    list = ConversionLookup.FindMethods("Int", n); 
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = method.Name;
                    break;
                case XmlNodeKind.IsArray:
                    y = new TypeReference(typeof(bool).FullName);
                    r = "IsArray";
                    break;
                case XmlNodeKind.IsDate:
                    y = new TypeReference(typeof(bool).FullName);
                    r = "IsDate";
                    break;
                // IsEmpty is emitted as IsNothing and IsNull as IsDBNull, both typed bool.
                case XmlNodeKind.IsEmpty:
                    y = new TypeReference(typeof(bool).FullName);
                    r = "IsNothing";
                    break;
                case XmlNodeKind.IsNull:
                    y = new TypeReference(typeof(bool).FullName);
                    r = "IsDBNull";
                    break;
                case XmlNodeKind.IsNumeric:
                    y = new TypeReference(typeof(bool).FullName);
                    r = "IsNumeric";
                    break;
                // IsObject, SetLocale and the ScriptEngine functions report only a warning in
                // Phase 4, unlike the error for Eval and GetRef. Their calls are emitted
                // unchanged.
                case XmlNodeKind.IsObject:
                    y = new TypeReference(typeof(bool).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "IsObject" }));
                    r = "IsObject";
                    break;
                case XmlNodeKind.Join:
                    y = new TypeReference(typeof(string).FullName);
                    list = StringsLookup.FindMethods("Join", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Join";
                    break;
                case XmlNodeKind.LBound:
                    y = new TypeReference(typeof(int).FullName);
                    r = "LBound";
                    break;
                case XmlNodeKind.LCase:
                    y = new TypeReference(typeof(string).FullName);
                    r = "LCase";
                    break;
                case XmlNodeKind.Left:
                case XmlNodeKind.LeftB:
                    y = new TypeReference(typeof(string).FullName);
                    r = "Left";
                    break;
                case XmlNodeKind.Len:
                case XmlNodeKind.LenB:
                    y = new TypeReference(typeof(int).FullName);
                    r = "Len";
                    break;
                case XmlNodeKind.LoadPicture:
                    y = TypeMappings.CustomMapping;
                    r = "LoadPicture";
                    break;
                case XmlNodeKind.Log:
                    list = MathLookup.FindMethods("Log", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                case XmlNodeKind.LTrim:
                    y = new TypeReference(typeof(string).FullName);
                    r = "LTrim";
                    break;
                case XmlNodeKind.Mid:
                case XmlNodeKind.MidB:
                    y = new TypeReference(typeof(string).FullName);
                    r = "Mid";
                    break;
                case XmlNodeKind.Minute:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Minute", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Minute";
                    break;
                case XmlNodeKind.Month:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Month", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Month";
                    break;
                case XmlNodeKind.MonthName:
                    y = new TypeReference(typeof(string).FullName);
                    list = DateAndTimeLookup.FindMethods("MonthName", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "MonthName";
                    break;
                case XmlNodeKind.MsgBox:
                    y = new TypeReference(typeof(Object).FullName);
                    r = "MsgBox";
                    break;
                case XmlNodeKind.Now:
                    y = new TypeReference(typeof(DateTime).FullName);
                    r = "Now";
                    break;
                case XmlNodeKind.Oct:
                    y = new TypeReference(typeof(string).FullName);
                    x.SetTypeInfo(TypeMappings.DoubleMapping);
                    r = "Oct";
                    break;
                case XmlNodeKind.Replace:
                    y = new TypeReference(typeof(string).FullName);
                    list = StringsLookup.FindMethods("Replace", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Replace";
                    break;
                case XmlNodeKind.RGB:
                    y = new TypeReference(typeof(int).FullName);
                    list = InformationLookup.FindMethods("RGB", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "RGB";
                    break;
                case XmlNodeKind.Right:
                case XmlNodeKind.RightB:
                    y = new TypeReference(typeof(string).FullName);
                    r = "Right";
                    break;
                // Rnd marks its argument as Single only when one is present, since x is null with
                // no arguments. The result is typed Double.
                case XmlNodeKind.Rnd:
                    y = new TypeReference(typeof(Double).FullName);
                    if (n > 0)
                        x.SetTypeInfo(TypeMappings.SingleMapping);
                    r = "Rnd";
                    break;
                case XmlNodeKind.Round:
                    list = MathLookup.FindMethods("Round", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                case XmlNodeKind.RTrim:
                    y = new TypeReference(typeof(string).FullName);
                    r = "RTrim";
                    break;
                case XmlNodeKind.ScriptEngine:
                    y = new TypeReference(typeof(string).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "ScriptEngine" }));
                    r = "ScriptEngine";
                    break;
                case XmlNodeKind.ScriptEngineBuildVersion:
                    y = new TypeReference(typeof(int).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "ScriptEngineBuildVersion" }));
                    r = "ScriptEngineBuildVersion";
                    break;
                case XmlNodeKind.ScriptEngineMajorVersion:
                    y = new TypeReference(typeof(int).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "ScriptEngineMajorVersion" }));
                    r = "ScriptEngineMajorVersion";
                    break;
                case XmlNodeKind.ScriptEngineMinorVersion:
                    y = new TypeReference(typeof(int).FullName);
                    if (pageConverter.Phase == 4)
                        pageConverter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "ScriptEngineMinorVersion" }));
                    r = "ScriptEngineMinorVersion";
                    break;
                case XmlNodeKind.Second:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Second", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Second";
                    break;
                case XmlNodeKind.SetLocale:
                    r = "SetLocale";
                    if (pageConverter.Phase == 4)
                         pageConverter.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[] { "SetLocale" }));
                    y = new TypeReference(typeof(int).FullName);
                    break;
                // Sgn and Sqr look up Math.Sign and Math.Sqrt. The emitted text uses the found
                // method's name, such as Math.Sign(...).
                case XmlNodeKind.Sgn:
                    list = MathLookup.FindMethods("Sign", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                case XmlNodeKind.Sin:
                    list = MathLookup.FindMethods("Sin", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                // Space marks its count argument as Int32. It has no overload lookup, so the
                // arguments are joined as written.
                case XmlNodeKind.Space:
                    y = new TypeReference(typeof(string).FullName);
                    x.SetTypeInfo(TypeMappings.Int32Mapping);
                    r = "Space";
                    break;
                // Split is typed as a string array with no overload lookup. An index after it, as
                // in Split(s, ",")(0), is appended later and turns the type into Object.
                case XmlNodeKind.Split:
                    y = new TypeReference(typeof(string[]).FullName);
                    r = "Split";
                    break;
                case XmlNodeKind.Sqr:
                    list = MathLookup.FindMethods("Sqrt", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                case XmlNodeKind.StrComp:
                    y = new TypeReference(typeof(int).FullName);
                    r = "StrComp";
                    break;
                // The arguments are swapped into the String constructor's order, character first
                // then count. For example, String(3, "a") becomes new String("a", 3). The method
                // reads the second argument directly, so it expects two arguments, and it returns
                // early.
                case XmlNodeKind.String:
                    y = new TypeReference(typeof(string).FullName);
                    r = "new String(";
                    ValueNode character = x.GetNext();
                    r += character.GetText();
                    r += ", ";
                    r += x.GetText();
                    r += ")";
                    pageConverter.Results.AddText(r, y);
                    return;
                case XmlNodeKind.StrReverse:
                    y = new TypeReference(typeof(string).FullName);
                    r = "StrReverse";
                    break;
                case XmlNodeKind.Tan:
                    list = MathLookup.FindMethods("Tan", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    y = new TypeReference(method.ReturnType.FullName);
                    r = "Math." + method.Name;
                    break;
                // Time is emitted as TimeOfDay() typed DateTime. Timer is emitted as Timer() typed
                // float.
                case XmlNodeKind.Time:
                    r = "TimeOfDay";
                    y = new TypeReference(typeof(DateTime).FullName);
                    break;
                case XmlNodeKind.Timer:
                    r = "Timer";
                    y= new TypeReference(typeof(float).FullName);
                    break;
                case XmlNodeKind.TimeSerial:
                    y = new TypeReference(typeof(DateTime).FullName);
                    list = DateAndTimeLookup.FindMethods("TimeSerial", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "TimeSerial";
                    break;
                case XmlNodeKind.TimeValue:
                    y = new TypeReference(typeof(DateTime).FullName);
                    list = DateAndTimeLookup.FindMethods("TimeValue", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "TimeValue";
                    break;
                case XmlNodeKind.Trim:
                    y = new TypeReference(typeof(string).FullName);
                    r = "Trim";	
                    break;
                case XmlNodeKind.TypeName:
                    y = new TypeReference(typeof(String).FullName);
                    r = "TypeName";
                    break;
                case XmlNodeKind.UBound:
                    y = new TypeReference(typeof(int).FullName);
                    r = "UBound";
                    break;
                case XmlNodeKind.UCase:
                    y = new TypeReference(typeof(string).FullName);
                    r = "UCase";
                    break;
                case XmlNodeKind.VarType:
                    y = new TypeReference(typeof(int).FullName);
                    r = "VarType";
                    break
                    ;
                // Weekday is looked up under its own name, but the emitted text is spelled
                // WeekDay.
                case XmlNodeKind.Weekday:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Weekday", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "WeekDay";
                    break;
                case XmlNodeKind.WeekdayName:
                    y = new TypeReference(typeof(string).FullName);
                    list = DateAndTimeLookup.FindMethods("WeekdayName", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "WeekdayName";
                    break;
                case XmlNodeKind.Year:
                    y = new TypeReference(typeof(int).FullName);
                    list = DateAndTimeLookup.FindMethods("Year", n);
                    gc = ConversionHelpers.BestOverloadIndex(x, list);
                    method = (MethodInfo)list[gc];
                    r = "Year";
                    break;
            }
            // The opening parenthesis is added for every case that reaches here, so functions with
            // no arguments are emitted with empty parentheses.
            r += "(";
            if (hasArguments)
            {
                // With a chosen overload, each argument is coerced to the matching parameter type
                // and joined with ", ". Without one, each argument's text is used as written.
                if (method != null)
                {
                    ParameterInfo[] param = method.GetParameters();
                    int i = 0;
                    TypeReference it = null;
                    SymbolNode it2 = null;
                    while (x != null)
                    {
                        // Parameters are taken by argument position, so this loop needs the chosen
                        // overload to have at least as many parameters as there are arguments.
                        it = new TypeReference(param[i].ParameterType.FullName);
                        if (ctf && it.TypeName.Equals("System.Object")) //lose object for date stuff
                            it = TypeMappings.DateTimeMapping;
                        // When the argument has a symbol definition, that definition is updated
                        // with the parameter type before the argument text is coerced.
                        it2 = x.GetDefinition();
                        if (it2 != null)
                            it2.Update(it);
                        r += ConversionHelpers.CoerceToTypeRef(x, it);
                        i++;
                        x = x.GetNext();
                        if (x != null)
                            r += ", ";
                    }
                }
                else
                {
                    while (x != null)
                    {
                        r += x.GetText();
                        x = x.GetNext();
                        if (x != null)
                            r += ", ";
                    }
                }

            }
            r += ")";
            // Each chain left on the stack becomes one parenthesized group after the call. For
            // example, Split(s, ",")(0) gets "(0)" appended.
            if (prs != null)
            {
                if (prs.Count > 0)
                {
                    int i = 0;
                    // The count is read once before the loop, because each Pop lowers prs.Count.
                    int p = prs.Count;
                    for (i = 0; i < p; i++)
                    {
                        x = (ValueNode)prs.Pop();
                        r+="(";//get the indexes
                        while(x!=null)
                        {
                            r+=x.GetText();
                            x=x.GetNext();
                            if(x!=null)
                                r+=", ";
                        }
                        r+=")";
                    }
                    // Once an index group is appended, the result type is Object whatever the
                    // function's own type was.
                    y = new TypeReference(typeof(Object).FullName);
                }
            }
            pageConverter.Results.AddText(r, y);
        }
        catch(Exception f)
        {
            // The stack trace is the only record of the failure. Nothing is rethrown to the
            // caller.
            Trace.WriteLine(f.StackTrace);
        }
    }
	/// <summary>
	/// Positions in this array are the indexes IndexOfFunction returns, and TranslateFunction casts
	/// them to XmlNodeKind. The array must stay in ascending lowercase order for the binary search,
	/// and inserting a name shifts the index of every name after it.
	/// </summary>
	private static string[] FunctionNames = {
		"Abs"            ,"Array"          ,"Asc"           ,"AscB"             ,"AscW"         ,"Atn"              ,"CBool"         ,"CByte"
		,"CCur"          ,"CDate"          ,"CDbl"          ,"Chr"              ,"ChrB"         ,"ChrW"             ,"CInt"          ,"CLng"
		,"Cos"           , "CreateObject"  ,"CSng"          ,"CStr"             ,"Date"         ,"DateAdd"          ,"DateDiff"      ,"DatePart"
		,"DateSerial"    ,"DateValue"      ,"Day"           ,"Eval"             ,"Exp"          ,"Filter"           ,"Fix"           ,"FormatCurrency"
		,"FormatDateTime","FormatNumber"   ,"FormatPercent" ,"GetLocale"        ,"GetObject"    ,"GetRef"           ,"Hex"           ,"Hour"
		,"InputBox"      ,"InStr"          ,"InStrB"        ,"InStrRev"         ,"Int"          ,"IsArray"          ,"IsDate"        ,"IsEmpty"
		,"IsNull"        ,"IsNumeric"      ,"IsObject"      ,"Join"             ,"LBound"       ,"LCase"            ,"Left"          ,"LeftB"
		,"Len"           ,"LenB"           ,"LoadPicture"   ,"Log"              ,"LTrim"        ,"Mid"              ,"MidB"          ,"Minute"
		,"Month"         ,"MonthName"      ,"MsgBox"        ,"Now"              ,"Oct"          ,"Replace"          ,"RGB"
		,"Right"         ,"RightB"         ,"Rnd"           ,"Round"            ,"RTrim"        ,"ScriptEngine"     ,"ScriptEngineBuildVersion","ScriptEngineMajorVersion"
		,"ScriptEngineMinorVersion"        ,"Second"         ,"SetLocale"     ,"Sgn"              ,"Sin"            ,"Space"
		,"Split"         ,"Sqr"            ,"StrComp"       ,"String"           ,"StrReverse"   ,"Tan"              ,"Time"          ,"Timer"
		,"TimeSerial"    ,"TimeValue"      ,"Trim"          ,"TypeName"         ,"UBound"       ,"UCase"            ,"VarType"       ,"Weekday"
		,"WeekdayName"   ,"Year"
	};

	/// <summary>
	/// Rnd is in FunctionNames, but Randomize is not, so IndexOfFunction returns -1 for Randomize.
	/// </summary>
	public static string[] RandomNames = { "Rnd","Randomize"	};

	/// <summary>
	/// This list also holds names such as LSet, RSet, StrDup, Format and GetChar that are not in
	/// FunctionNames.
	/// </summary>
	public static string[] StringFunctionNames = { "Asc"				,"AscW"				,"Chr"				,"ChrW"				,"Filter"			,"InStr"
		,"Join"			,"LCase"			,"Len"				,"Replace"			,"Space"			,"Split"
		,"LSet"			,"RSet"				,"StrDup"			,"StrReverse"		,"UCase"			,"Format"
		,"FormatCurrency",	"FormatDateTime",    "FormatNumber"   	,"FormatPercent"	,"GetChar"			,"Left"
		,"LTrim"		,"Mid"				,"Right"			,"RTrim"			,"Trim"				,"StrComp"
	};

	public static string[] ObjectCreationNames = { "CreateObject",	"GetObject" };

	/// <summary>
	/// This list includes IsDBNull and IsNothing, the names that IsNull and IsEmpty are emitted as,
	/// beside names such as Err and QBColor that TranslateFunction never emits.
	/// </summary>
	public static string[] InformationFunctionNames = {
		"Err"			,"Erl"				,"IsArray"			,"IsDate"			,"IsDBNull"			,"IsNothing"
		,"IsError"		,"IsReference"		,"IsNumeric"		,"LBound"			,"UBound"			,"TypeName"
		,"SystemTypeName","VbTypeName"		,"QBColor"			,"RGB"				,"VarType"
	};
	
	/// <summary>
	/// These are the date and time names that the translator looks up through the DateAndTime
	/// reflection view.
	/// </summary>
	public static string[] DateFunctionNames = {
		"DateAdd"		,"DateDiff"			,"DatePart"			,"DateAdd"			,"DateDiff"			,"DatePart"
		,"DateSerial"	,"TimeSerial"		,"DateValue"		,"TimeValue"		,"Year"				,"Month"
		,"Day"			,"Hour"				,"Minute"			,"Second"			,"Weekday"			,"MonthName"
		,"WeekdayName"	
	};

	/// <summary>
	/// Fix and Int come through the Conversion lookup. Hex and Oct are emitted as plain calls, and
	/// Str and Val are not in FunctionNames.
	/// </summary>
	public static string[] ConversionFunctionNames = { "Fix"				,"Int"				,"Hex"				,"Oct"				,"Str"				,"Val"
	};

	/// <summary>
	/// These are the script names of the math functions. Abs, Atn, Cos, Exp, Log, Round, Sgn, Sin,
	/// Sqr and Tan resolve through System.Math, while Fix and Int use Conversion.
	/// </summary>
	public static string[] MathFunctionNames = {
		"Abs"			,"Atn"				,"Cos"				,"Exp"				,"Fix"				,"Int"
		,"Log"			,"Rnd"				,"Sgn"				,"Sin"				,"Sqr"				,"Tan"
		,"Round"
	};
	
	/// <summary>
	/// These are the byte-oriented variants, each of which TranslateFunction emits under its plain
	/// name, such as LenB as Len.
	/// </summary>
	private static string[] ByteFunctionNames = { "AscB"				,"ChrB"				,"InStrB"			,"LeftB"			,"LenB"				,"MidB"	,"RightB"
	};
}
