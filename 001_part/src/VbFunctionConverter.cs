/*
 * Turns a call to a VB-style built-in function into C#-syntax expression text with a result
 * TypeReference, and pushes that pair onto the host page's current frame. A caller first maps a
 * name to a FunctionNames position with FindFunctionIndex, a case-insensitive binary search. It
 * then passes that position to ConvertFunctionCall, which casts it to DomNodeKind to pick a case,
 * so the array order and the enum values must stay aligned. ConvertFunctionCall detaches the
 * argument and indexer lists from page.CurrentFrame and asks MapsToFramework whether to register
 * the Microsoft.VisualBasic identifier. It also uses the static ReflectionLookup fields to pick
 * library overloads whose parameter types drive argument coercion.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

public class VbFunctionConverter
{
	/// <summary>
	/// Each lookup is resolved by full type name once, when the class is initialized, and is shared
	/// by every instance. FindMethods on this one picks the System.Math overload for Abs, Atn (as
	/// Atan), Cos, Exp, Log, Round, Sqr (as Sqrt) and Tan, and each of those cases takes its result
	/// type from the chosen method's return type.
	/// </summary>
	private static ReflectionLookup mathType = TypeLibraryLoader.LookupType("System.Math");
	/// <summary>
	/// Used by the StrReverse case to choose the Strings.StrReverse overload that matches the
	/// argument count.
	/// </summary>
	private static ReflectionLookup stringsType = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Strings");
	private static ReflectionLookup systemStringType = TypeLibraryLoader.LookupType("System.String");
	/// <summary>
	/// The RGB case picks its overload from this type, and the shared tail then coerces each
	/// argument to that overload's parameter types.
	/// </summary>
	private static ReflectionLookup informationType = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Information");
	/// <summary>
	/// Supplies the GetObject overloads; the two-argument form and the unresolved one-argument
	/// script-component form rely on the chosen overload's parameters in the shared tail.
	/// </summary>
	private static ReflectionLookup interactionType = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Interaction");
	/// <summary>
	/// DateAdd, DateValue and TimeValue choose their overloads here; DateAdd and DateValue also set
	/// dateArguments, so object-typed parameters of these overloads are coerced as DateTime.
	/// </summary>
	private static ReflectionLookup dateAndTimeType = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.DateAndTime");
	/// <summary>
	/// Serves the Int case's overload lookup and also feeds AssemblyLocation below.
	/// </summary>
	private static ReflectionLookup conversionType = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Conversion");
	
	/// <summary>
	/// Static field initializers run in textual order, so conversionType must be declared above
	/// this line; moving this field above it would dereference a null lookup during type
	/// initialization. The value is the file path of the assembly that defines the resolved
	/// Conversion type.
	/// </summary>
	public static string AssemblyLocation = conversionType.TargetType.Assembly.Location;
	
	/// <summary>
	/// The parser's Host, taken in the constructor; every output of ConvertFunctionCall goes
	/// through it: CurrentFrame receives the expression, BodyWriter records names, Source receives
	/// client and server flags, and Mode 4 turns on the ReportWarning and ReportError notices.
	/// </summary>
	private PageConverter2 page;
	
	/// <summary>
	/// FindFunctionIndex binary-searches this array, so it must stay sorted in the order
	/// string.CompareTo gives after lower-casing each entry. Each position is also cast to
	/// DomNodeKind in ConvertFunctionCall and used for FunctionNames[index], so a name added here
	/// needs the enum value at the same position. It holds 103 names, from Abs at 0 to Year at 102.
	/// </summary>
	private static string[] FunctionNames = {
		"Abs",
		"Array",
		"Asc",
		"AscB",
		"AscW",
		"Atn",
		"CBool",
		"CByte",
		"CCur",
		"CDate",
		"CDbl",
		"Chr",
		"ChrB",
		"ChrW",
		"CInt",
		"CLng",
		"Cos",
		"CreateObject",
		"CSng",
		"CStr",
		"Date",
		"DateAdd",
		"DateDiff",
		"DatePart",
		"DateSerial",
		"DateValue",
		"Day",
		"Eval",
		"Exp",
		"Filter",
		"Fix",
		"FormatCurrency",
		"FormatDateTime",
		"FormatNumber",
		"FormatPercent",
		"GetLocale",
		"GetObject",
		"GetRef",
		"Hex",
		"Hour",
		"InputBox",
		"InStr",
		"InStrB",
		"InStrRev",
		"Int",
		"IsArray",
		"IsDate",
		"IsEmpty",
		"IsNull",
		"IsNumeric",
		"IsObject",
		"Join",
		"LBound",
		"LCase",
		"Left",
		"LeftB",
		"Len",
		"LenB",
		"LoadPicture",
		"Log",
		"LTrim",
		"Mid",
		"MidB",
		"Minute",
		"Month",
		"MonthName",
		"MsgBox",
		"Now",
		"Oct",
		"Replace",
		"RGB",
		"Right",
		"RightB",
		"Rnd",
		"Round",
		"RTrim",
		"ScriptEngine",
		"ScriptEngineBuildVersion",
		"ScriptEngineMajorVersion",
		"ScriptEngineMinorVersion",
		"Second",
		"SetLocale",
		"Sgn",
		"Sin",
		"Space",
		"Split",
		"Sqr",
		"StrComp",
		"String",
		"StrReverse",
		"Tan",
		"Time",
		"Timer",
		"TimeSerial",
		"TimeValue",
		"Trim",
		"TypeName",
		"UBound",
		"UCase",
		"VarType",
		"Weekday",
		"WeekdayName",
		"Year"
	};
	
	
	/// <summary>
	/// Randomize is listed here but not in FunctionNames, so FindFunctionIndex returns -1 for it.
	/// </summary>
	public static string[] RandomFunctionNames = {"Rnd", "Randomize"};
	
	
	/// <summary>
	/// A grouping of string function names; several of them (LSet, RSet, StrDup, Format, GetChar)
	/// are absent from FunctionNames, so FindFunctionIndex returns -1 for those.
	/// </summary>
	public static string[] StringFunctionNames = {
		"Asc",
		"AscW",
		"Chr",
		"ChrW",
		"Filter",
		"InStr",
		"Join",
		"LCase",
		"Len",
		"Replace",
		"Space",
		"Split",
		"LSet",
		"RSet",
		"StrDup",
		"StrReverse",
		"UCase",
		"Format",
		"FormatCurrency",
		"FormatDateTime",
		"FormatNumber",
		"FormatPercent",
		"GetChar",
		"Left",
		"LTrim",
		"Mid",
		"Right",
		"RTrim",
		"Trim",
		"StrComp"
	};
	
	/// <summary>
	/// The two object-creating names; both also appear in FunctionNames and have their own cases in
	/// ConvertFunctionCall.
	/// </summary>
	public static string[] ObjectFunctionNames = {"CreateObject", "GetObject"};
	
	/// <summary>
	/// A grouping of information function names; entries such as Err, IsDBNull, QBColor and
	/// VbTypeName are absent from FunctionNames and have no case in ConvertFunctionCall.
	/// </summary>
	public static string[] InformationFunctionNames = {
		"Err",
		"Erl",
		"IsArray",
		"IsDate",
		"IsDBNull",
		"IsNothing",
		"IsError",
		"IsReference",
		"IsNumeric",
		"LBound",
		"UBound",
		"TypeName",
		"SystemTypeName",
		"VbTypeName",
		"QBColor",
		"RGB",
		"VarType"
	};
	
	/// <summary>
	/// A grouping of date function names, each also present in FunctionNames; Date, Now, Time and
	/// Timer are not listed here.
	/// </summary>
	public static string[] DateFunctionNames = {
		"DateAdd",
		"DateDiff",
		"DatePart",
		"DateSerial",
		"TimeSerial",
		"DateValue",
		"TimeValue",
		"Year",
		"Month",
		"Day",
		"Hour",
		"Minute",
		"Second",
		"Weekday",
		"MonthName",
		"WeekdayName"
	};
	
	/// <summary>
	/// Str and Val appear here but not in FunctionNames, so a lookup for them returns -1.
	/// </summary>
	public static string[] NumericFunctionNames = {"Fix", "Int", "Hex", "Oct", "Str", "Val"};
	
	/// <summary>
	/// MapsToFramework compares each entry case-insensitively with the function name, so any name
	/// listed here counts as mapping to the framework and skips registration of the
	/// Microsoft.VisualBasic identifier. Int and Fix are not listed.
	/// </summary>
	private static string[] MathFunctionNames = {
		"Abs",
		"Atn",
		"Cos",
		"Exp",
		"Log",
		"Sgn",
		"Sin",
		"Sqr",
		"Tan",
		"Round"
	};
	
	/// <summary>
	/// In ConvertFunctionCall, ChrB, InStrB, LeftB, LenB, MidB and RightB share the case of their
	/// plain counterpart and emit the same character-based code; only AscB has its own case, which
	/// differs from Asc only in casting to byte.
	/// </summary>
	private static string[] ByteFunctionNames = {
		"AscB",
		"ChrB",
		"InStrB",
		"LeftB",
		"LenB",
		"MidB",
		"RightB"
	};
	
	private ParserBase parser = null;
	
	/// <summary>
	/// Keeps both the parser and its Host; the Host becomes page, which every later conversion
	/// writes to.
	/// </summary>
	public VbFunctionConverter(ParserBase parserBase)
	{
		page = parserBase.Host;
		parser = parserBase;
	}
	
	/// <summary>
	/// Returns the FunctionNames position of name, or -1 when it is absent. Both sides are
	/// lower-cased, so "ABS", "Abs" and "abs" all find position 0. A null name throws at ToLower.
	/// For example, "abs" starts with low 0 and high 102. It probes mid 51 ("join", smaller, so
	/// high 50), then 25 ("datevalue", high 24), then 12 ("chrb", high 11), then 5 ("atn", high 4),
	/// then 2 ("asc", high 1), and finally 0, where it matches.
	/// </summary>
	public static int FindFunctionIndex(string name)
	{
		int low, high, mid;
		low = 0;
		high = FunctionNames.Length - 1;
		name = name.ToLower();
		while (high >= low)
		{
			// low and high are both at most 102, so the sum cannot overflow; integer division
			// rounds down, so mid stays within the range.
			mid = (high + low) / 2;
			
			int comparison = name.CompareTo(FunctionNames[mid].ToLower());
			if (comparison == 0)
			{
				return mid;
			}
			else if (comparison > 0)
			{
				low = mid + 1;
			}
			else if (comparison < 0)
			{
				high = mid - 1;
			}
		}
		// Reached once high falls below low, meaning every candidate range was exhausted without a
		// match.
		return  - 1;
	}

	
	/// <summary>
	/// Decides, for a FunctionNames position, whether ConvertFunctionCall may skip registering the
	/// Microsoft.VisualBasic identifier. The result is true for the listed DomNodeKind values, for
	/// any name starting with "script" (the four ScriptEngine functions), and for any name in
	/// MathFunctionNames. Otherwise it is false: Replace, for instance, matches none of these, so
	/// its call registers the identifier. An index outside FunctionNames that matches no listed
	/// kind throws at FunctionNames[index].
	/// </summary>
	private bool MapsToFramework(int index)
	{
		// The comparisons run against the enum values, which is sound only while those values
		// equal the FunctionNames positions.
		if (index == (int) DomNodeKind.CBool || index == (int) DomNodeKind.CByte || index == (int) DomNodeKind.CCur || index == (int) DomNodeKind.CDate || index == (int) DomNodeKind.CDbl || index == (int) DomNodeKind.CInt || index == (int) DomNodeKind.CLng || index == (int) DomNodeKind.CreateObject || index == (int) DomNodeKind.CStr || index == (int) DomNodeKind.CSng || index == (int) DomNodeKind.Array || index == (int) DomNodeKind.IsNull || index == (int) DomNodeKind.IsObject || index == (int) DomNodeKind.GetLocale || index == (int) DomNodeKind.SetLocale || index == (int) DomNodeKind.String || index == (int) DomNodeKind.Chr || index == (int) DomNodeKind.ChrW || index == (int) DomNodeKind.LCase || index == (int) DomNodeKind.Len || index == (int) DomNodeKind.Space || index == (int) DomNodeKind.UCase || index == (int) DomNodeKind.Left || index == (int) DomNodeKind.LTrim || index == (int) DomNodeKind.Mid || index == (int) DomNodeKind.MidB || index == (int) DomNodeKind.Right || index == (int) DomNodeKind.RTrim || index == (int) DomNodeKind.Trim || index == (int) DomNodeKind.Asc || index == (int) DomNodeKind.AscB || index == (int) DomNodeKind.AscW || index == (int) DomNodeKind.InStr || index == (int) DomNodeKind.InStrB || index == (int) DomNodeKind.InStrRev || index == (int) DomNodeKind.Join || index == (int) DomNodeKind.Fix || index == (int) DomNodeKind.Oct || index == (int) DomNodeKind.Hex || index == (int) DomNodeKind.Date || index == (int) DomNodeKind.DateSerial || index == (int) DomNodeKind.Day || index == (int) DomNodeKind.Hour || index == (int) DomNodeKind.Minute || index == (int) DomNodeKind.Month || index == (int) DomNodeKind.Now || index == (int) DomNodeKind.Second || index == (int) DomNodeKind.Time || index == (int) DomNodeKind.Timer || index == (int) DomNodeKind.TimeSerial || index == (int) DomNodeKind.Year)
		{
			return true;
		}
		
		string functionName;
		functionName = FunctionNames[index];
		// This prefix test is checked before the Math list, so a name such as
		// ScriptEngineBuildVersion returns true without scanning MathFunctionNames.
		if (functionName.ToLower().StartsWith("script"))
			return true;
		
		functionName = functionName.ToLower();
		// A linear, case-insensitive scan over the short math list; Abs, Atn, Cos, Exp, Log, Sgn,
		// Sin, Sqr, Tan and Round return true here.
		foreach (string mathName in MathFunctionNames)
		{
			if (mathName.ToLower().Equals(functionName))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Builds the target-language expression for one built-in call. index is a FunctionNames
	/// position and picks the switch case through a cast to DomNodeKind. Cases that build the whole
	/// expression return early. The others set code to a callee name and break to the shared
	/// argument and indexer code at the end. Any exception is caught and its text handed to
	/// page.ReportWarning, so nothing propagates to the caller.
	/// </summary>
	public void ConvertFunctionCall(int index, bool hasArguments)
	{
		try
		{
			Stack indexStack = null;
			ValueNode argument = null;
			TypeReference resultType = null;
			int argumentCount = 0;
			bool resolveArguments = true;
			// These three cases still count their arguments, but their argument nodes are not
			// passed through ResolveMemberAccess.
			if (index == (int) DomNodeKind.TypeName || index == (int) DomNodeKind.VarType || index == (int) DomNodeKind.IsArray)
			{
				resolveArguments = false;
			}
			
			// A function that maps to the framework needs no Microsoft.VisualBasic identifier.
			// Every other function, such as Replace or Filter, adds it to the current page before
			// any code is built.
			if (!this.MapsToFramework(index))
			{
				BuildContext.CurrentPage.AddIdentifier("Microsoft.VisualBasic");
			}
			
			if (hasArguments)
			{
				// DetachNodes hands back a Stack. Its top entry is the call's own argument list, a
				// chain linked through GetNext, and any entries below it are index lists applied
				// to the call's result. After this pop, indexStack holds only those index lists.
				indexStack = page.CurrentFrame.DetachNodes();
				argument = (ValueNode)indexStack.Pop();
				// argumentCount is the length of the GetNext chain, and many cases choose a branch
				// by it. Without arguments, argument stays null and argumentCount stays 0, so
				// cases that read argument (CBool, Hex, Sin and others) throw
				// NullReferenceException, which the outer catch turns into a warning.
				for (ValueNode node = argument; node != null; node = node.GetNext())
				{
					argumentCount++;
					if (resolveArguments)
					{
						ConversionHelpers.ResolveMemberAccess(node);
					}
				}
			}
			ArrayList overloads = null;
			MethodInfo method = null;
			int overloadIndex = 0;
			string code = "";
			bool dateArguments = false;
			// The name is recorded exactly as spelled in FunctionNames, before any case runs, so
			// it is recorded even when the case later throws.
			page.BodyWriter.RecordExact(FunctionNames[index]);
			#region Codegeneration
			// Cases that call AddText and return own the entire expression. Cases that break set
			// code to a callee name (and possibly method), and the tail appends "(", the
			// arguments, ")" and any indexers. A kind with no case falls through with code "", so
			// only the parenthesized argument list is emitted.
			switch ((DomNodeKind)index)
			{
				case DomNodeKind.Abs:
					// FindMethods narrows the Math overloads to the argument count, and
					// BestOverloadIndex picks one for the argument chain. For example, if the
					// Double overload is chosen, resultType becomes System.Double and the tail
					// coerces the argument to System.Double. An empty overload list makes
					// overloads[0] throw, which the outer catch reports.
					overloads = mathType.FindMethods("Abs", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.Array:
					// The elements are written in source order with a bare comma, and the size
					// comes from argumentCount. For example, Array(1, 2) becomes "new object[2]
					// {1,2}", and with no arguments the result is "new object[0] {}".
					code = "new object["+argumentCount+"] {";
					while (argument != null)
					{
						code = code + argument.GetText();
						argument = argument.GetNext();
						if (argument != null)
							code = code + ",";
					}
					code = code + "}";
					resultType = TypeReference.ArrayOf(MemberFlags.Custom);
					// Once indexed, the result is an element rather than the array, so the type
					// switches from the Custom kind to ReferenceMapping.
					if ((!((indexStack == null)) && indexStack.Count > 0))
					{
						
						int dimensions = indexStack.Count;
						int dimension = 0;
						while (dimension < dimensions)
						{
							// Each pop yields one index list, whose entries are joined with ", ".
							// For example, Array(1, 2)(0) becomes "new object[2] {1,2}[0]".
							argument = (ValueNode)indexStack.Pop();
							code = code + "[";
							while (argument != null)
							{
								code = code + argument.GetText();
								argument = argument.GetNext();
								if (argument != null)
									code = code + ", ";
							}
							code = code + "]";
							dimension = dimension + 1;
						}
						
						resultType = TypeMappings.ReferenceMapping;
					}
					
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Asc:
					resultType = TypeMappings.Int16Mapping;
					// The argument is coerced to a string and its first character is cast. For
					// example, Asc(s) becomes "(short)(s[0])". An empty string makes that indexer
					// throw when the generated code runs.
					code = "(short)(";
					code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					code = code + "[0])";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.AscB:
					resultType = TypeMappings.ByteMapping;
					// The same first-character pattern as Asc, but cast to byte and typed
					// ByteMapping.
					code = "(byte)(";
					code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					code = code + "[0])";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.AscW:
					resultType = TypeMappings.Int32Mapping;
					// The same first-character pattern, cast to int and typed Int32Mapping.
					code = "(int)(";
					code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					code = code + "[0])";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Atn:
					// VB's Atn maps to Math.Atan; the overload is chosen the same way as for Abs.
					overloads = mathType.FindMethods("Atan", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.CBool:
					resultType = TypeMappings.BooleanMapping;
					code = "Convert.ToBoolean";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.CByte:
					resultType = TypeMappings.ByteMapping;
					code = "Convert.ToByte";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.CCur:
					resultType = TypeMappings.DecimalMapping;
					code = "Convert.ToDecimal";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.CDate:
					resultType = TypeMappings.DateTimeMapping;
					// CDate sets the page's ClientCodeFlag, and the callee name comes from
					// DateTimeConversionName; the tail then appends the raw argument text.
					page.Source.ClientCodeFlag = true;
					code = ConversionHelpers.DateTimeConversionName();
					break;
				case DomNodeKind.CDbl:
					resultType = TypeMappings.DoubleMapping;
					code = "Convert.ToDouble";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.Chr:
				case DomNodeKind.ChrB:
					// Chr and ChrB emit a plain char cast of the Int32-coerced argument; for
					// example, Chr(65) becomes "(char)(65)".
					code = "(char)(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32) + ")";
					resultType = TypeMappings.CharMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.ChrW:
					
					// The mask keeps only the low 16 bits. For example, ChrW(65601) becomes
					// "(char)(65601 & 65535)", which is 65 at run time.
					code = "(char)(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32) + " & 65535)";
					resultType = TypeMappings.CharMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.CInt:
					resultType = TypeMappings.Int32Mapping;
					code = "Convert.ToInt32";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.CLng:
					resultType = TypeMappings.Int64Mapping;
					code = "Convert.ToInt64";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.Cos:
					overloads = mathType.FindMethods("Cos", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;

					break;
				case DomNodeKind.CreateObject:
					// When the argument IsFlagged, its unquoted text is used as the ProgID during
					// conversion and becomes the static result type. Browser-capability ProgIDs
					// map to Request.Browser instead. Any other argument stays a run-time
					// Server.CreateObject call with CustomMapping as the result.
					if (argument.IsFlagged)
					{
						
						// The ProgID is recorded in lower case before the mapping is chosen.
						string progId = argument.GetUnquotedText();
						page.BodyWriter.RecordLower(progId);
						if (ConversionHelpers.IsBrowserTypeProgId(progId))
						{
							code = "Request.Browser";
							resultType = new TypeReference("System.Web.HttpBrowserCapabilities");
						}
						else
						{
							resultType = new TypeReference(progId);
							code = ConversionHelpers.BuildCreateObjectExpression(resultType);
						}
						page.CurrentFrame.AddText(code, resultType);
						return ;
					}
					
					// For a non-flagged argument, the ServerCodeFlag is set and the tail emits
					// "Server.CreateObject(<argument text>)" with raw argument text, because
					// method stays null.
					page.Source.ServerCodeFlag = true;
					resultType = TypeMappings.CustomMapping;
					code = "Server.CreateObject";
					break;
				case DomNodeKind.CSng:
					resultType = TypeMappings.SingleMapping;
					code = "Convert.ToSingle";
					if (argument.GetKind() == MemberFlags.DateTime2)
					{
						argument.Append(".ToOADate()", TypeMappings.DoubleMapping);
					}

					break;
				case DomNodeKind.CStr:
					resultType = TypeMappings.StringMapping;
					// CStr has no DateTime2 step; Convert.ToString accepts a DateTime directly.
					code = "Convert.ToString";
					break;
				case DomNodeKind.Date:
					resultType = TypeMappings.DateTimeMapping;
					// Date has no parameter list of its own; any arguments are dropped because the
					// case returns before the tail.
					code = "DateTime.Today";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.DateAdd:
					resultType = TypeMappings.DateTimeMapping;
					// With dateArguments set, the tail coerces any System.Object parameter of the
					// chosen DateAdd overload as DateTime rather than as object.
					dateArguments = true;
					overloads = dateAndTimeType.FindMethods("DateAdd", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					code = "DateAndTime.DateAdd";
					break;
				case DomNodeKind.DateDiff:
					resultType = TypeMappings.Int64Mapping;
					// Missing optional arguments are written out explicitly. For example,
					// DateDiff(i, a, b) becomes "DateAndTime.DateDiff(i, a, b,
					// Microsoft.VisualBasic.FirstDayOfWeek.Sunday,
					// (Microsoft.VisualBasic.FirstWeekOfYear)1)", with each argument coerced to
					// String or DateTime2. With any other argument count, no branch runs and the
					// result is "DateAndTime.DateDiff()".
					code = "DateAndTime.DateDiff(";
					if (argumentCount == 5)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						// Numeric VB constants become enum values through casts of the
						// Int32-coerced argument.
						code = code + "(Microsoft.VisualBasic.FirstDayOfWeek)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(Microsoft.VisualBasic.FirstWeekOfYear)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 4)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(Microsoft.VisualBasic.FirstDayOfWeek)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", (Microsoft.VisualBasic.FirstWeekOfYear)1";
					}
					else if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "Microsoft.VisualBasic.FirstDayOfWeek.Sunday, (Microsoft.VisualBasic.FirstWeekOfYear)1";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.DatePart:
					resultType = TypeMappings.Int32Mapping;
					// This follows the DateDiff pattern with one fewer leading argument. Two
					// arguments get Sunday and (FirstWeekOfYear)1, three get only the week-of-year
					// default, and four pass everything through.
					code = "DateAndTime.DatePart(";
					if (argumentCount == 4)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(Microsoft.VisualBasic.FirstDayOfWeek)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						argument = argument.GetNext();
						code = code + ", (Microsoft.VisualBasic.FirstWeekOfYear)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(Microsoft.VisualBasic.FirstDayOfWeek)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", (Microsoft.VisualBasic.FirstWeekOfYear)1";
					}
					else if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", Microsoft.VisualBasic.FirstDayOfWeek.Sunday, (Microsoft.VisualBasic.FirstWeekOfYear)1";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.DateSerial:
					resultType = TypeMappings.DateTimeMapping;
					// Each argument is coerced to Int32 and passed, in order, to a DateTime
					// constructor. For example, DateSerial(y, m, d) becomes "new DateTime(y, m,
					// d)". In Mode 4 a potential-issue warning naming DateTime is reported.
					code = "new DateTime(";
					while (argument != null)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						argument = argument.GetNext();
						if (argument != null)
						{
							code = code + ", ";
						}
					}
					code = code + ")";
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrPotential_Issue", new object[]{"DateTime"}));
					
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.DateValue:
					resultType = TypeMappings.DateTimeMapping;
					dateArguments = true;
					overloads = dateAndTimeType.FindMethods("DateValue", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					code = "DateAndTime.DateValue";
					break;
				case DomNodeKind.Day:
					resultType = TypeMappings.Int32Mapping;
					// Day, Hour, Second, Minute, Month and Year all read the matching DateTime
					// property of the DateTime2-coerced argument, for example "d.Day".
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
					code = code + ".Day";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Eval:
					resultType = TypeMappings.ReferenceMapping;
					// Eval is the one unsupported function here reported through ReportError
					// rather than ReportWarning in Mode 4; the call text "Eval(...)" is still
					// emitted.
					if (page.Mode == 4)
						page.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"Eval"}));
					
					code = "Eval";
					break;
				case DomNodeKind.Exp:
					overloads = mathType.FindMethods("Exp", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.Filter:
					resultType = TypeReference.ArrayOf(MemberFlags.String);
					// The first argument (the source array) is emitted as raw text without
					// coercion. With two arguments the defaults true and CompareMethod.Binary are
					// appended, so Filter(a, s) becomes "Strings.Filter(a, s, true,
					// CompareMethod.Binary)".
					code = "Strings.Filter(";
					if (argumentCount == 4)
					{
						code = code + argument.GetText() + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Boolean);
						code = code + ", ";
						argument = argument.GetNext();
						// A flagged compare argument is parsed as a double: 0 becomes
						// CompareMethod.Binary and any other number becomes CompareMethod.Text. If
						// parsing fails, the inner catch writes the argument's raw text instead,
						// and the outer handler is not reached. A non-flagged argument is cast
						// with (CompareMethod).
						if (argument.IsFlagged)
						{
							try
							{
								string compareText = argument.GetUnquotedText();
								double compareValue = System.Double.Parse(compareText);
								if (compareValue == 0.0)
								{
									code = code + "CompareMethod.Binary";
								}
								else
								{
									code = code + "CompareMethod.Text";
								}
							}
							catch
							{
								code = code + argument.GetText();
							}
						}
						else
						{
							code = code + "(CompareMethod)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						}
					}
					else if (argumentCount == 2)
					{
						code = code + argument.GetText() + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", true, CompareMethod.Binary";
					}
					else if (argumentCount == 3)
					{
						code = code + argument.GetText() + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Boolean);
						code = code + ", CompareMethod.Binary";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Fix:
					resultType = TypeMappings.Int32Mapping;
					// A C# cast from a floating value truncates toward zero. For example,
					// Fix(-2.7) becomes "(int)(-2.7)", which is -2 at run time.
					code = "(int)(" + argument.GetText() + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.FormatCurrency:
					resultType = TypeMappings.StringMapping;
					// The first argument is passed as raw text, the second is coerced to Int32,
					// and the rest are cast to TriState. Omitted trailing arguments are filled
					// with TriState.UseDefault, and with only one argument the digit count becomes
					// -1. For example, FormatCurrency(x, 2) ends with "2, TriState.UseDefault,
					// TriState.UseDefault, TriState.UseDefault)". Other counts give
					// "Strings.FormatCurrency()".
					code = "Strings.FormatCurrency(";
					if (argumentCount == 5)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 4)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", TriState.UseDefault";
					}
					else if (argumentCount == 3)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "TriState.UseDefault, TriState.UseDefault";
					}
					else if (argumentCount == 2)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "TriState.UseDefault, TriState.UseDefault, TriState.UseDefault";
					}
					else if (argumentCount == 1)
					{
						code += argument.GetText();
						code = code + ", -1, TriState.UseDefault, Microsoft.VisualBasic.TriState.UseDefault, Microsoft.VisualBasic.TriState.UseDefault";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.FormatDateTime:
					resultType = TypeMappings.StringMapping;
					// One argument gets DateFormat.GeneralDate appended; a second argument is cast
					// to DateFormat from its Int32 value.
					code = "Strings.FormatDateTime(";
					if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(DateFormat)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 1)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", DateFormat.GeneralDate";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.FormatNumber:
					resultType = TypeMappings.StringMapping;
					// The same argument filling as FormatCurrency. For example, FormatNumber(x)
					// becomes "Strings.FormatNumber(x, -1, TriState.UseDefault,
					// TriState.UseDefault, TriState.UseDefault)".
					code = "Strings.FormatNumber(";
					if (argumentCount == 5)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 4)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", TriState.UseDefault";
					}
					else if (argumentCount == 3)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "TriState.UseDefault, TriState.UseDefault";
					}
					else if (argumentCount == 2)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "TriState.UseDefault, TriState.UseDefault, TriState.UseDefault";
					}
					else if (argumentCount == 1)
					{
						code += argument.GetText();
						code = code + ", -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.FormatPercent:
					resultType = TypeMappings.StringMapping;
					// The same argument filling as FormatCurrency and FormatNumber, with
					// Strings.FormatPercent as the callee.
					code = "Strings.FormatPercent(";
					if (argumentCount == 5)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 4)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", TriState.UseDefault";
					}
					else if (argumentCount == 3)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "(TriState)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "TriState.UseDefault, TriState.UseDefault";
					}
					else if (argumentCount == 2)
					{
						code += argument.GetText();
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code = code + "TriState.UseDefault, TriState.UseDefault, TriState.UseDefault";
					}
					else if (argumentCount == 1)
					{
						code += argument.GetText();
						code = code + ", -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.GetLocale:
					resultType = TypeMappings.Int32Mapping;
					// The locale is read from the current HTTP session's LCID, so the generated
					// code needs a current HttpContext with a session when it runs.
					code = "System.Web.HttpContext.Current.Session.LCID";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.GetObject:
					// The overload is chosen first, so a two-argument call breaks to the tail,
					// where its arguments are coerced to that overload's parameter types.
					overloads = interactionType.FindMethods("GetObject", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = TypeMappings.CustomMapping;
					code = "Interaction.GetObject";
					if (argumentCount == 2)
					{
					}
					else if (argumentCount == 1)
					{
						// A one-argument path whose unquoted text starts with "script:" (in any
						// case) is resolved to a component name. If a global object exists under
						// that name, a creation expression typed by that object is emitted. If the
						// object lookup fails, the break leaves code as "Interaction.GetObject"
						// for the tail. Any other path becomes "Interaction.GetObject(path,
						// \"\")".
						string objectPath = argument.GetUnquotedText();
						string componentName = null;
						if (!((objectPath == null)) && objectPath.ToLower().StartsWith("script:"))
							componentName = ScriptComponentLoader.ResolveComponent(objectPath);
						
						if (!((componentName == null)))
						{
							SymbolNode globalObject = BuildContext.FindGlobalObject(componentName);
							if (((globalObject == null)))
								break;
							
							resultType = new TypeReference(globalObject);
							code = ConversionHelpers.BuildCreateObjectExpression(resultType);
							page.CurrentFrame.AddText(code, resultType);
							return ;
						}
						
						code = code + "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ", \"\")";
						page.CurrentFrame.AddText(code, resultType);
						return ;
					}
					
					break;
					
				case DomNodeKind.GetRef:
					resultType = TypeMappings.CustomMapping;
					// Like Eval, GetRef is reported through ReportError in Mode 4, but the call is
					// still emitted, here as "Interaction.GetRef(...)" through the tail.
					if (page.Mode == 4)
						page.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"GetRef"}));
					
					code = "Interaction.GetRef";
					break;
				case DomNodeKind.Hex:
					// A Boolean argument is re-kinded as Int32 before coercion.
					if (argument.GetTypeInfo().Kind == MemberFlags.Boolean)
					{
						argument.SetKind(MemberFlags.Int32);
					}
					
					resultType = TypeMappings.StringMapping;
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					// The "X" format gives upper-case hexadecimal. For example, 255 gives "FF",
					// and -1 as an Int32 gives the two's-complement "FFFFFFFF".
					code = code + ".ToString(\"X\")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Hour:
					resultType = TypeMappings.Int32Mapping;
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
					code = code + ".Hour";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.InputBox:
					resultType = TypeMappings.StringMapping;
					// InputBox, IsArray, IsDate, IsEmpty, IsNull, IsNumeric, TypeName, MsgBox and
					// LoadPicture break with only a callee name. Because method stays null, the
					// tail copies each argument's raw text uncoerced.
					code = "Interaction.InputBox";
					break;
				case DomNodeKind.InStr:
				case DomNodeKind.InStrB:
					resultType = TypeMappings.Int32Mapping;
					string text = null;
					string searchText = null;
					string startText = null;
					bool binaryCompare = true;
					// Four arguments are start, text, search and compare. A flagged compare whose
					// numeric value is 0 keeps binary (case-sensitive) search; any other value
					// switches to a case-insensitive search. A non-flagged compare stays binary.
					if (argumentCount == 4)
					{
						startText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						argument = argument.GetNext();
						text = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						searchText += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						if (argument.IsFlagged)
						{
							if (argument.GetNumericValue() == 0.0)
							{
								binaryCompare = true;
							}
							else
							{
								binaryCompare = false;
							}
						}
						else
						{
							binaryCompare = true;
						}
					}
					else if (argumentCount == 3)
					{
						// Three arguments are ambiguous. A first argument whose kind is not
						// String, Custom or Reference is taken as the start position; otherwise
						// the arguments are read as text, search and compare.
						MemberFlags firstKind = argument.GetKind();
						if (firstKind != MemberFlags.String && firstKind != MemberFlags.Custom && firstKind != MemberFlags.Reference)
						{
							startText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
							argument = argument.GetNext();
							text = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
							argument = argument.GetNext();
							searchText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
							binaryCompare = true;
						}
						else
						{
							startText = null;
							text = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
							argument = argument.GetNext();
							searchText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
							argument = argument.GetNext();
							if (argument.IsFlagged)
							{
								if (argument.GetNumericValue() == 0.0)
								{
									binaryCompare = true;
								}
								else
								{
									binaryCompare = false;
								}
							}
							else
							{
								binaryCompare = true;
							}
						}
					}
					else if (argumentCount == 2)
					{
						startText = null;
						text = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						searchText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						binaryCompare = true;
					}
					
					// The emitted IndexOf returns a zero-based position, or -1 when the text is
					// absent, and the one-based start has 1 subtracted. For example, InStr(3, s,
					// t) becomes "s.IndexOf(t, 3 - 1 )".
					code = text + ".IndexOf(" + searchText;
					if (!((startText == null)))
					{
						code = code + ", " + startText + " - 1 ";
					}
					
					if (!(binaryCompare))
					{
						code = code + ", StringComparison.CurrentCultureIgnoreCase";
					}
					
					code = code + ")";
					// Mode 4 adds a potential-issue warning naming IndexOf for every InStr and
					// InStrB conversion.
					if (page.Mode == 4)
					{
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrPotential_Issue", new object[]{"IndexOf"}));
					}
					
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.InStrRev:
					resultType = TypeMappings.Int32Mapping;
					string reverseText = null;
					string reverseSearch = null;
					string reverseStart = null;
					bool fromEnd = false;
					bool reverseBinary = true;
					if (argumentCount == 4)
					{
						reverseText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						reverseSearch = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						// A flagged start whose numeric value is -1 means searching from the end.
						// The start expression is then written as the text's length minus one
						// instead of start - 1.
						if (argument.IsFlagged)
						{
							if (argument.GetNumericValue() == (-1))
							{
								fromEnd = true;
							}
						}
						
						reverseStart = ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						argument = argument.GetNext();
						if (argument.IsFlagged)
						{
							if (argument.GetNumericValue() == 0.0)
							{
								reverseBinary = true;
							}
							else
							{
								reverseBinary = false;
							}
						}
						else
						{
							reverseBinary = true;
						}
					}
					else if (argumentCount == 3)
					{
						reverseText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						reverseSearch = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						if (argument.IsFlagged)
						{
							if (argument.GetNumericValue() == (-1))
							{
								fromEnd = true;
							}
						}
						
						reverseStart = ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						reverseBinary = true;
					}
					else if (argumentCount == 2)
					{
						reverseText = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						argument = argument.GetNext();
						reverseSearch = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						reverseStart = null;
						reverseBinary = true;
					}
					
					// The start argument and the compare choice are emitted only when a start
					// argument exists. For example, InStrRev(s, t, -1) becomes "s.LastIndexOf(t,
					// (s).Length - 1)", and InStrRev(s, t, 5) becomes "s.LastIndexOf(t, 5 - 1)".
					code = reverseText + ".LastIndexOf(" + reverseSearch;
					if (!((reverseStart == null)))
					{
						if (!(fromEnd))
						{
							code = code + ", " + reverseStart + " - 1";
						}
						else
						{
							code = code + ", (" + reverseText + ").Length - 1";
						}
						
						if (!(reverseBinary))
						{
							code = code + ", StringComparison.CurrentCultureIgnoreCase";
						}
					}
					
					code = code + ")";
					// Mode 4 adds a potential-issue warning naming LastIndexOf.
					if (page.Mode == 4)
					{
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrPotential_Issue", new object[]{"LastIndexOf"}));
					}
					
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Int:
					// Int resolves its overload on the Conversion type, so the callee and result
					// type follow the chosen method, for example "Conversion.Int" with a Double
					// result.
					overloads = conversionType.FindMethods("Int", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Conversion." + method.Name;
					break;
				case DomNodeKind.IsArray:
					resultType = TypeMappings.BooleanMapping;
					code = "Information.IsArray";
					break;
				case DomNodeKind.IsDate:
					resultType = TypeMappings.BooleanMapping;
					code = "Information.IsDate";
					break;
				case DomNodeKind.IsEmpty:
					resultType = TypeMappings.BooleanMapping;
					// VB's IsEmpty is emitted as Information.IsNothing, and IsNull is emitted as
					// Convert.IsDBNull on the next case.
					code = "Information.IsNothing";
					break;
				case DomNodeKind.IsNull:
					resultType = TypeMappings.BooleanMapping;
					code = "Convert.IsDBNull";
					break;
				case DomNodeKind.IsNumeric:
					resultType = TypeMappings.BooleanMapping;
					code = "Information.IsNumeric";
					break;
				case DomNodeKind.IsObject:
					resultType = TypeMappings.BooleanMapping;
					// IsObject produces a warning rather than an error in Mode 4, and emits a bare
					// "IsObject(...)" call with raw arguments.
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"IsObject"}));
					
					code = "IsObject";
					break;
				case DomNodeKind.Join:
					resultType = TypeMappings.StringMapping;
					// With one argument, the separator is emitted as a single space, giving
					// "String.Join(\" \", arr)".
					string separator = "\" \"";
					string items = null;
					// The first argument is passed as raw text, and a second argument is coerced
					// to String as the separator. With any other count, items stays null, giving
					// "String.Join(\" \", )".
					if (argumentCount == 2)
					{
						items = argument.GetText();
						separator = ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.String);
					}
					else if (argumentCount == 1)
					{
						items = argument.GetText();
					}
					
					code = "String.Join(" + separator + ", " + items + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.LBound:
					resultType = TypeMappings.Int32Mapping;
					code = "Information.LBound(";
					// An argument not typed as an array is cast with (Array). A single argument
					// gets dimension 1 appended, so LBound(a) becomes
					// "Information.LBound((Array)a, 1)" when a is not array-typed.
					if (argument.GetTypeInfo().IsArray)
					{
						code = code + argument.GetText();
					}
					else
					{
						code = code + "(Array)" + argument.GetText();
					}
					
					if (argumentCount == 2)
					{
						code = code + ", ";
						code = code + ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.Int32);
					}
					else if (argumentCount == 1)
					{
						code = code + ", 1";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.LCase:
					// A Null-kind argument is pushed back unchanged through AddNode, so the call
					// yields Null rather than a string expression. The same guard appears in Left,
					// Len, LTrim, Mid, Minute, Month, Oct, Right, RTrim, TimeValue, Trim, UCase,
					// Weekday and Year.
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					// Flagged arguments and arguments with a definition are used bare. Any other
					// expression is wrapped in parentheses so the member access applies to the
					// whole expression: for example, "x + y" becomes "(x + y).ToLower()" rather
					// than "x + y.ToLower()".
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}

					code = code + ".ToLower()";
					page.CurrentFrame.AddText(code, TypeMappings.StringMapping);
					return ;
				case DomNodeKind.Left:
				case DomNodeKind.LeftB:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}

					// Left keeps the first n characters. For example, Left(s, 3) becomes
					// "s.Substring(0, 3)", and in Mode 4 a potential-issue warning naming
					// Substring is reported.
					code = code + ".Substring(0, ";
					code = code + ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.Int32) + ")";
					if (page.Mode == 4)
					{
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrPotential_Issue", new object[]{"Substring"}));
					}
					
					page.CurrentFrame.AddText(code, TypeMappings.StringMapping);
					return ;
				case DomNodeKind.Len:
				case DomNodeKind.LenB:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}

					// Len and LenB both emit the Length property, which counts UTF-16 characters.
					code = code + ".Length";
					page.CurrentFrame.AddText(code, TypeMappings.Int32Mapping);
					return ;
				case DomNodeKind.LoadPicture:
					resultType = TypeMappings.CustomMapping;
					code = "LoadPicture";
					break;
				case DomNodeKind.Log:
					overloads = mathType.FindMethods("Log", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.LTrim:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}
					
					// TrimStart with no arguments removes all leading white-space characters, not
					// only spaces.
					code = code + ".TrimStart()";
					resultType = TypeMappings.StringMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Mid:
				case DomNodeKind.MidB:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}
					
					// The one-based VB start becomes zero-based by subtracting 1 in the emitted
					// text. For example, Mid(s, 2, 3) becomes "s.Substring(2 - 1, 3)", and Mid(s,
					// 2) becomes "s.Substring(2 - 1)".
					code = code + ".Substring(";
					ValueNode startArgument = argument.GetNext();
					if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(startArgument, MemberFlags.Int32);
						code = code + " - 1, ";
						code = code + ConversionHelpers.CoerceToVbType(startArgument.GetNext(), MemberFlags.Int32);
					}
					else if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(startArgument, MemberFlags.Int32);
						code = code + " - 1";
					}
					
					code = code + ")";
					resultType = TypeMappings.StringMapping;
					if (page.Mode == 4)
					{
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrPotential_Issue", new object[]{"Substring"}));
					}
					
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Minute:
					// Minute sets its result type before the Null guard; when the guard fires, the
					// node is pushed as-is and the type is not used.
					resultType = TypeMappings.Int32Mapping;
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
					code = code + ".Minute";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Month:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					resultType = TypeMappings.Int32Mapping;
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
					code = code + ".Month";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.MonthName:
					resultType = TypeMappings.StringMapping;
					code = "DateAndTime.MonthName(";
					// A missing abbreviate flag is emitted as false.
					if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						code = code + ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.Boolean);
					}
					else if (argumentCount == 1)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", false";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.MsgBox:
					resultType = TypeMappings.ReferenceMapping;
					code = "Interaction.MsgBox";
					break;
				case DomNodeKind.Now:
					resultType = TypeMappings.DateTimeMapping;
					code = "DateTime.Now";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Oct:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					resultType = TypeMappings.StringMapping;
					// Convert.ToString with base 8 gives the octal digits; for example, Oct(8)
					// becomes "10" at run time.
					code = "Convert.ToString(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32) + ", 8)";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Replace:
					resultType = TypeMappings.StringMapping;
					// The three-argument form fills start 1, count -1 and CompareMethod.Binary, so
					// Replace(s, a, b) becomes "Strings.Replace(s, a, b, 1 , -1,
					// CompareMethod.Binary)". The six-argument form maps a flagged compare of 0 to
					// Binary and any other value to Text, as in Filter.
					code = "Strings.Replace(";
					if (argumentCount == 6)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						if (argument.IsFlagged)
						{
							if (argument.GetNumericValue() == 0.0)
							{
								code = code + "CompareMethod.Binary";
							}
							else
							{
								code = code + "CompareMethod.Text";
							}
						}
						else
						{
							code = code + "(CompareMethod)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						}
					}
					else if (argumentCount == 5)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", CompareMethod.Binary";
					}
					else if (argumentCount == 4)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", -1, CompareMethod.Binary";
					}
					else if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", 1 , -1, CompareMethod.Binary";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.RGB:
					resultType = TypeMappings.Int32Mapping;
					// The result type stays Int32Mapping and is not taken from the chosen
					// overload's return type; the tail coerces the three color components to that
					// overload's parameters.
					overloads = informationType.FindMethods("RGB", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					code = "Information.RGB";
					break;
				case DomNodeKind.Right:
				case DomNodeKind.RightB:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					string rightSource = null;
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						rightSource = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						rightSource = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}
					
					code = rightSource + ".Substring(";
					// The source expression is written twice, so it is evaluated twice when the
					// generated code runs. For example, Right(s, 2) becomes "s.Substring(s.Length
					// - 2)".
					code = code + rightSource + ".Length - " + ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.Int32);
					code = code + ")";
					if (page.Mode == 4)
					{
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrPotential_Issue", new object[]{"Substring"}));
					}
					
					resultType = TypeMappings.StringMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Rnd:
					resultType = TypeMappings.SingleMapping;
					// A Rnd seed argument is retyped as SingleMapping before the tail copies its
					// text.
					if (argumentCount > 0)
					{
						argument.SetTypeInfo(TypeMappings.SingleMapping);
					}
					
					code = "VBMath.Rnd";
					break;
				case DomNodeKind.Round:
					overloads = mathType.FindMethods("Round", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.RTrim:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}
					
					code = code + ".TrimEnd()";
					resultType = TypeMappings.StringMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.ScriptEngine:
					resultType = TypeMappings.StringMapping;
					// Each ScriptEngine variant warns in Mode 4 and emits its bare name as the
					// callee, so the generated code calls a method of that name with the raw
					// arguments.
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"ScriptEngine"}));
					
					code = "ScriptEngine";
					break;
				case DomNodeKind.ScriptEngineBuildVersion:
					resultType = TypeMappings.Int32Mapping;
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"ScriptEngineBuildVersion"}));
					
					code = "ScriptEngineBuildVersion";
					break;
				case DomNodeKind.ScriptEngineMajorVersion:
					resultType = TypeMappings.Int32Mapping;
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"ScriptEngineMajorVersion"}));
					
					code = "ScriptEngineMajorVersion";
					break;
				case DomNodeKind.ScriptEngineMinorVersion:
					resultType = TypeMappings.Int32Mapping;
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"ScriptEngineMinorVersion"}));
					
					code = "ScriptEngineMinorVersion";
					break;
				case DomNodeKind.Second:
					resultType = TypeMappings.Int32Mapping;
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
					code = code + ".Second";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.SetLocale:
					// SetLocale warns in Mode 4 and emits "SetLocale(...)" typed as Int32.
					if (page.Mode == 4)
						page.ReportWarning(ResourceLookup.GetFormattedString("ErrUnsupport_Function", new object[]{"SetLocale"}));
					
					code = "SetLocale";
					resultType = TypeMappings.Int32Mapping;
					break;
				case DomNodeKind.Sgn:
					resultType = TypeMappings.Int32Mapping;
					code = "Math.Sign";
					// Math.Sign returns an int for both the double and decimal overloads, which
					// matches Int32Mapping. A non-Decimal argument is re-kinded as Double.
					if (argument.GetKind() != MemberFlags.Decimal)
						argument.SetKind(MemberFlags.Double);
					
					break;
				case DomNodeKind.Sin:
					resultType = TypeMappings.DoubleMapping;
					code = "Math.Sin";
					// Sin always re-kinds its argument to Double and types the result Double,
					// unlike Cos and Tan, which take their overloads from reflection.
					argument.SetKind(MemberFlags.Double);
					break;
				case DomNodeKind.Space:
					// Space(n) becomes "new String(' ',n)", repeating a space n times.
					code = "new String(' ',";
					resultType = TypeMappings.StringMapping;
					code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Split:
					// Missing arguments default to a " " delimiter, a limit of -1 and
					// CompareMethod.Binary, so Split(s) becomes "Strings.Split(s, \" \", -1 ,
					// CompareMethod.Binary)".
					code = "Strings.Split(";
					resultType = TypeReference.ArrayOf("System.String");
					if (argumentCount == 4)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						if (argument.IsFlagged)
						{
							if (argument.GetNumericValue() == 0.0)
							{
								code = code + "CompareMethod.Binary";
							}
							else
							{
								code = code + "CompareMethod.Text";
							}
						}
						else
						{
							code = code + "(CompareMethod)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						}
					}
					else if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", CompareMethod.Binary";
					}
					else if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", -1 , CompareMethod.Binary";
					}
					else if (argumentCount == 1)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", \" \", -1 , CompareMethod.Binary";
					}
					
					code = code + ")";
					// Indexing the split result narrows the result type from a string array to
					// StringMapping. For example, Split(s, d)(0) ends in "...)[0]".
					if ((!((indexStack == null)) && indexStack.Count > 0))
					{
						int splitDimensions = indexStack.Count;
						int splitDimension = 0;
						while (splitDimension < splitDimensions)
						{
							argument = (ValueNode)indexStack.Pop();
							code = code + "[";
							while (argument != null)
							{
								code = code + argument.GetText();
								argument = argument.GetNext();
								if (argument != null)
									code = code + ", ";
							}
							code = code + "]";
							splitDimension = splitDimension + 1;
						}
						
						resultType = TypeMappings.StringMapping;
					}
					
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Sqr:
					// VB's Sqr maps to Math.Sqrt, with the overload chosen as for Abs.
					overloads = mathType.FindMethods("Sqrt", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.StrComp:
					code = "String.Compare(";
					resultType = TypeMappings.Int32Mapping;
					if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						// The third argument is coerced to Boolean and lands in String.Compare's
						// ignoreCase position.
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Boolean);
					}
					else if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.String:
					// VB's String(n, c) takes the count first. The Null guard checks the character
					// argument, and the emitted constructor takes the first character of the
					// coerced second argument and then the count. For example, String(3, c)
					// becomes "new String(c[0], 3)".
					if (argument.GetNext().GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument.GetNext());
						return ;
					}
					
					resultType = TypeMappings.StringMapping;
					code = "new String(";
					ValueNode charArgument = argument.GetNext();
					code += ConversionHelpers.CoerceToVbType(charArgument, MemberFlags.String);
					code = code + "[0]";
					code = code + ", ";
					code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.StrReverse:
					overloads = stringsType.FindMethods("StrReverse", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = TypeMappings.StringMapping;
					code = "Strings.StrReverse";
					break;
				case DomNodeKind.Tan:
					overloads = mathType.FindMethods("Tan", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					resultType = new TypeReference(method.ReturnType.FullName);
					code = "Math." + method.Name;
					break;
				case DomNodeKind.Time:
					// The emitted value is the time elapsed since midnight, taken from
					// DateTime.Now.TimeOfDay.
					code = "DateTime.Now.TimeOfDay";
					resultType = TypeMappings.DateTimeMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Timer:
					// Timer gives seconds since midnight as a double; at 01:00:30.5 it evaluates
					// to 3630.5.
					code = "DateTime.Now.TimeOfDay.TotalSeconds";
					resultType = TypeMappings.DoubleMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.TimeSerial:
					resultType = TypeMappings.DateTimeMapping;
					// The arguments are coerced to Int32 and passed in order. For example,
					// TimeSerial(1, 30, 0) becomes "new TimeSpan(1, 30, 0)", one hour and thirty
					// minutes.
					code = "new TimeSpan(";
					while (argument != null)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						argument = argument.GetNext();
						if (argument != null)
						{
							code = code + ", ";
						}
					}
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.TimeValue:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					resultType = TypeMappings.DateTimeMapping;
					// TimeValue does not set dateArguments, so object parameters of its overload
					// keep System.Object in the tail.
					overloads = dateAndTimeType.FindMethods("TimeValue", argumentCount);
					overloadIndex = ConversionHelpers.BestOverloadIndex(argument, overloads);
					method = (MethodInfo)overloads[overloadIndex];
					code = "DateAndTime.TimeValue";
					break;
				case DomNodeKind.Trim:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}

					code = code + ".Trim()";
					resultType = TypeMappings.StringMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.TypeName:
					resultType = TypeMappings.StringMapping;
					code = "Information.TypeName";
					break;
				case DomNodeKind.UBound:
					resultType = TypeMappings.Int32Mapping;
					code = "Information.UBound(";
					if (argument.GetTypeInfo().IsArray)
					{
						code = code + argument.GetText();
					}
					else
					{
						code = code + "(Array)" + argument.GetText();
					}
					
					if (argumentCount == 2)
					{
						code = code + ", ";
						code = code + ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.Int32);
					}
					else if (argumentCount == 1)
					{
						code = code + ", 1";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.UCase:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					if (argument.IsFlagged || !((argument.GetDefinition() == null)))
					{
						code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.String);
					}
					else
					{
						code = "(" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.String) + ")";
					}

					code = code + ".ToUpper()";
					resultType = TypeMappings.StringMapping;
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.VarType:
					resultType = TypeMappings.Int32Mapping;
					// The cast applies to the result of the appended invocation, so VarType(x)
					// becomes "(int)Information.VarType(x)".
					code = "(int)Information.VarType";
					break;
				case DomNodeKind.Weekday:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					resultType = TypeMappings.Int32Mapping;
					// A missing first-day argument becomes FirstDayOfWeek.Sunday; a given one is
					// cast from its Int32 value.
					code = "DateAndTime.Weekday(";
					if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", ";
						code = code + "(Microsoft.VisualBasic.FirstDayOfWeek)" + ConversionHelpers.CoerceToVbType(argument.GetNext(), MemberFlags.Int32);
					}
					else if (argumentCount == 1)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
						code = code + ", Microsoft.VisualBasic.FirstDayOfWeek.Sunday";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.WeekdayName:
					resultType = TypeMappings.StringMapping;
					// Missing arguments default to abbreviate false and FirstDayOfWeek.Sunday, so
					// WeekdayName(n) becomes "DateAndTime.WeekdayName(n, false,
					// Microsoft.VisualBasic.FirstDayOfWeek.Sunday)".
					code = "DateAndTime.WeekdayName(";
					if (argumentCount == 3)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Boolean);
						argument = argument.GetNext();
						code = code + ", (Microsoft.VisualBasic.FirstDayOfWeek)" + ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
					}
					else if (argumentCount == 2)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", ";
						argument = argument.GetNext();
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Boolean);
						code = code + ", Microsoft.VisualBasic.FirstDayOfWeek.Sunday";
					}
					else if (argumentCount == 1)
					{
						code += ConversionHelpers.CoerceToVbType(argument, MemberFlags.Int32);
						code = code + ", false, Microsoft.VisualBasic.FirstDayOfWeek.Sunday";
					}
					
					code = code + ")";
					page.CurrentFrame.AddText(code, resultType);
					return ;
				case DomNodeKind.Year:
					if (argument.GetKind() == MemberFlags.Null)
					{
						page.CurrentFrame.AddNode(argument);
						return ;
					}
					
					resultType = TypeMappings.Int32Mapping;
					code = ConversionHelpers.CoerceToVbType(argument, MemberFlags.DateTime2);
					code = code + ".Year";
					page.CurrentFrame.AddText(code, resultType);
					return ;
			}
			#endregion
			
			code = code + "(";
			if (hasArguments)
			{
				// When a case chose a reflected overload, each argument is paired by position with
				// that method's parameters. The parameter type is pushed into the argument's
				// definition through Update, and the argument text is coerced to that type. More
				// arguments than parameters would make parameters[parameterIndex] throw, which the
				// outer catch reports.
				if (!((method == null)))
				{
					ParameterInfo[] parameters = method.GetParameters();
					int parameterIndex = 0;
					TypeReference parameterType = null;
					SymbolNode definition = null;
					while (argument != null)
					{
						parameterType = new TypeReference(parameters[parameterIndex].ParameterType.FullName);
						// Only cases that set dateArguments (DateAdd and DateValue) turn an object
						// parameter into DateTimeMapping, so a date argument is coerced as a date
						// rather than passed as object.
						if (dateArguments && parameterType.TypeName.Equals("System.Object"))
						{
							parameterType = TypeMappings.DateTimeMapping;
						}
						definition = argument.GetDefinition();
						if (!((definition == null)))
						{
							definition.Update(parameterType);
						}
						code += ConversionHelpers.CoerceToTypeRef(argument, parameterType);
						parameterIndex++;
						argument = argument.GetNext();
						if (argument != null)
						{
							code = code + ", ";
						}
					}
				}
				else
				{
					// Without a reflected method, the arguments are copied as raw text and joined
					// with ", ".
					while (argument != null)
					{
						code += argument.GetText();
						argument = argument.GetNext();
						if (argument != null)
						{
							code = code + ", ";
						}
					}
				}
			}
			
			code = code + ")";
			// Remaining stack entries are indexers on the call result, appended in pop order:
			// F(x)(1) emits "F(x)[1]". The result then takes ReferenceMapping, the same mapping Eval
			// and MsgBox results use.
			if ((!((indexStack == null)) && indexStack.Count > 0))
			{
				int indexCount = indexStack.Count;
				int indexNumber = 0;
				while (indexNumber < indexCount)
				{
					argument = (ValueNode)indexStack.Pop();
					code = code + "[";
					while (argument != null)
					{
						code = code + argument.GetText();
						argument = argument.GetNext();
						if (argument != null)
							code = code + ", ";
					}
					code = code + "]";
					indexNumber = indexNumber + 1;
				}
				
				resultType = TypeMappings.ReferenceMapping;
			}
			
			// This is the only push for cases that break. A failure anywhere before an AddText
			// leaves the frame without a node for this call, because the detached arguments are
			// not restored.
			page.CurrentFrame.AddText(code, resultType);
		}
		catch (System.Exception ex)
		{
			page.ReportWarning(ex.ToString());
		}
	}
}
