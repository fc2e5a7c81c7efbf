/*
 * Turns constant values into C# literal text or conversion expressions for a target type, and
 * builds default-argument lists and array brackets for generated code. ConvertForType switches on
 * the target kind first and then on the value's source kind. Known numbers are folded to literals
 * by the private helpers, which parse with the invariant culture and fall back to a Convert call
 * or a cast when parsing or range conversion throws. ConvertEnumOrObject casts to enum targets and
 * hands other types to ConversionHelpers. BuildDefaultArguments walks reflected parameters and
 * writes each one's default value or a zero or null placeholder for its kind.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
/// <summary>
/// All members are static and the class has no fields.
/// </summary>
public class ValueConverter {
    /// <summary>
    /// Maps "true" in any letter case to "-1", the numeric value of VB's True; any other text,
    /// including non-boolean text, becomes "0".
    /// </summary>
    private static string BooleanToNumber(string value) {
        if (value.ToLower().Equals("true")) {
            return "-1";
        }
        return "0";
    }
    /// <summary>
    /// Appends ".0" so integer text becomes a double literal, e.g. "5" becomes "5.0". Text
    /// containing "e" or "E", and text starting with lowercase "0x", is returned unchanged, e.g.
    /// "1e3" or "0x1F".
    /// </summary>
    private static string EnsureFloatingLiteral(string value) {
        if (value.ToLower().IndexOf("e") != -1) {
            return value;
        }
        if (value.StartsWith("0x")) {
            return value;
        }
        return value + ".0";
    }
    /// <summary>
    /// Wraps the value in double quotes, inserting it as it is.
    /// </summary>
    private static string Quote(string value) {
        return "\"" + value + "\"";
    }
    /// <summary>
    /// Folds a number to "false" when it parses to 0 and to "true" otherwise, e.g. "0.0" gives
    /// false and "-1" gives true. Text that does not parse as a number becomes a runtime
    /// Convert.ToBoolean call on that text.
    /// </summary>
    private static string NumberToBoolean(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            return number == 0.0 ? "false" : "true";
        } catch {
            return "Convert.ToBoolean(" + value + ")";
        }
    }
    private static string ToDoubleLiteral(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            return number.ToString(CultureInfo.InvariantCulture);
        } catch {
            return "Convert.ToDouble(\"" + value + "\")";
        }
    }
    /// <summary>
    /// Convert.ToInt32 rounds half to even, so "2.5" gives "2" and "3.5" gives "4". A value outside
    /// the Int32 range throws OverflowException and lands in the fallback, which quotes the
    /// original text inside Convert.ToInt32.
    /// </summary>
    private static string ToInt32Literal(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            int num = Convert.ToInt32(number);
            return num.ToString();
        } catch {
            return "Convert.ToInt32(\"" + value + "\")";
        }
    }
    /// <summary>
    /// When parsing or conversion fails, the original text is emitted behind a "(long)" cast.
    /// </summary>
    private static string ToInt64Literal(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            long num = Convert.ToInt32(number);
            return num.ToString();
        } catch {
            return "(long)" + value;
        }
    }
    /// <summary>
    /// Rounds the same way as ToInt32Literal, but the fallback casts the raw text instead of
    /// quoting it, e.g. "x" gives "(int)x".
    /// </summary>
    private static string ToIntLiteral(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            int num = Convert.ToInt32(number);
            return num.ToString();
        } catch {
            return "(int)" + value;
        }
    }
    /// <summary>
    /// Convert.ToByte rounds and accepts 0 to 255, so "255.4" gives "255", while "256" or "-1"
    /// throws and becomes a "(byte)" cast of the original text.
    /// </summary>
    private static string ToByteLiteral(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            byte result = Convert.ToByte(number);
            return result.ToString();
        } catch {
            return "(byte)" + value;
        }
    }
    /// <summary>
    /// After rounding, the value must fit in -32768 to 32767; "40000" throws and yields
    /// "(short)40000".
    /// </summary>
    private static string ToInt16Literal(string value) {
        try {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            short num = Convert.ToInt16(number);
            return num.ToString();
        } catch {
            return "(short)" + value;
        }
    }
    /// <summary>
    /// Appends the C# decimal suffix unless the text already ends in an uppercase "M", e.g. "1.25"
    /// becomes "1.25M".
    /// </summary>
    private static string ToDecimalLiteral(string value) {
        if (value.EndsWith("M")) {
            return value;
        }
        return value + "M";
    }
    /// <summary>
    /// text, from GetUnquotedText, feeds the literal folding; text2, from GetText, is kept for
    /// strings and for runtime Convert calls. A Variant source going to a scalar target yields that
    /// target's zero form ("0", "false", "0.0", an empty string literal, "0M" or FromOADate(0.0)),
    /// whatever the node holds. A Char target always becomes a Convert.ToChar call; Custom and
    /// unlisted targets return text2 unchanged.
    /// </summary>
    public static string ConvertForType(ValueNode node, MemberFlags target) {
        TypeReference typeInfo = node.GetTypeInfo();
        MemberFlags sourceKind = typeInfo.Kind;
        string text = node.GetUnquotedText();
        string text2 = node.GetText();
        MemberFlags kind = target;
        switch (kind) {
        // For Variant or Reference targets, numbers and booleans pass through as text, Null
        // becomes the literal null, and strings and all other kinds keep text2.
        case MemberFlags.Variant:
        case MemberFlags.Reference:
            switch (sourceKind) {
            case MemberFlags.Boolean:
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
            case MemberFlags.Double:
                return text;
            case MemberFlags.String:
                return text2;
            case MemberFlags.Null:
                return "null";
            default:
                return text2;
            }
        // Integer sources are narrowed by a cast, and floating ones are folded with a range check.
        // A String source is folded as Int32 and then cast, e.g. text "7" gives "(byte)7".
        case MemberFlags.Byte:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0";
            case MemberFlags.Byte:
                return text;
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return "(byte)" + text;
            case MemberFlags.Single:
            case MemberFlags.Double:
                return ToByteLiteral(text);
            case MemberFlags.String:
                return "(byte)" + ToInt32Literal(text);
            case MemberFlags.Boolean:
                return "(byte)" + BooleanToNumber(text);
            default:
                return "Convert.ToByte(" + text2 + ")";
            }
        // Numeric sources are folded by NumberToBoolean, so a constant 0 becomes false; strings
        // and other kinds go through Convert.ToBoolean at run time.
        case MemberFlags.Boolean:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "false";
            case MemberFlags.Boolean:
                return text;
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
            case MemberFlags.Single:
            case MemberFlags.Double:
                return NumberToBoolean(text);
            default:
                return "Convert.ToBoolean(" + text2 + ")";
            }
        case MemberFlags.Char:
            return "Convert.ToChar(" + text2 + ")";
        // Byte and Int16 pass unchanged, wider integers are cast, and Double is folded with a
        // range check. A String is folded as Int32 and then cast, e.g. "12" becomes "(short)12".
        // Single is not listed and falls to Convert.ToInt16.
        case MemberFlags.Int16:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0";
            case MemberFlags.Byte:
            case MemberFlags.Int16:
                return text;
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return "(short)" + text;
            case MemberFlags.Boolean:
                return "(short)" + BooleanToNumber(text);
            case MemberFlags.Double:
                return ToInt16Literal(text);
            case MemberFlags.String:
                return "(short)" + ToInt32Literal(text);
            default:
                return "Convert.ToInt16(" + text2 + ")";
            }
        // Smaller integer kinds pass unchanged, since C# widens them to long implicitly; a String
        // source is folded by ToInt32Literal, e.g. "42" gives "42".
        case MemberFlags.Int64:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0";
            case MemberFlags.Byte:
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return text;
            case MemberFlags.Double:
                return ToInt64Literal(text);
            case MemberFlags.String:
                return ToInt32Literal(text);
            default:
                return "Convert.ToInt64(" + text2 + ")";
            }
        // Int64 is narrowed by an "(int)" cast, floating values are rounded by ToIntLiteral (e.g.
        // "2.5" becomes "2"), and Boolean becomes "-1" or "0". Byte is not listed and goes through
        // Convert.ToInt32.
        case MemberFlags.Int32:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0";
            case MemberFlags.Int16:
            case MemberFlags.Int32:
                return text;
            case MemberFlags.Int64:
                return "(int)" + text;
            case MemberFlags.Single:
            case MemberFlags.Double:
                return ToIntLiteral(text);
            case MemberFlags.String:
                return ToInt32Literal(text);
            case MemberFlags.Boolean:
                return BooleanToNumber(text);
            default:
                return "Convert.ToInt32(" + text2 + ")";
            }
        case MemberFlags.Single:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0";
            case MemberFlags.Byte:
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return "(float)" + EnsureFloatingLiteral(text);
            case MemberFlags.Single:
            case MemberFlags.Double:
                return "(float)" + text;
            case MemberFlags.String:
                return "(float)" + ToDoubleLiteral(text);
            case MemberFlags.Boolean:
                return BooleanToNumber(text);
            default:
                return "Convert.ToSingle(" + text2 + ")";
            }
        // Integer text is made a double literal, e.g. "3" becomes "3.0", while Single and Double
        // text is kept as written.
        case MemberFlags.Double:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0.0";
            case MemberFlags.Byte:
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return EnsureFloatingLiteral(text);
            case MemberFlags.Single:
            case MemberFlags.Double:
                return text;
            case MemberFlags.Boolean:
                return BooleanToNumber(text);
            case MemberFlags.String:
                return ToDoubleLiteral(text);
            default:
                return "Convert.ToDouble(" + text2 + ")";
            }
        // Numbers are quoted as written, e.g. 12.5 becomes "12.5" in quotes, and Boolean text is
        // quoted the same way; a string keeps its original text. The default label placed before
        // the String case changes nothing, since case order in a C# switch does not affect
        // matching.
        case MemberFlags.String:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "\"\"";
            case MemberFlags.Boolean:
                return "\"" + text + "\"";
            case MemberFlags.Byte:
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
            case MemberFlags.Single:
            case MemberFlags.Double:
                return Quote(text);
            default:
                return text2;
            case MemberFlags.String:
                return text2;
            }
        // The value text is passed to DateTime.FromOADate, which reads a double as an OLE
        // Automation date; a Variant source uses 0.0, the OLE Automation base.
        case MemberFlags.DateTime2:
            if (sourceKind == MemberFlags.Variant) {
                return "DateTime.FromOADate(0.0)";
            }
            return "DateTime.FromOADate(" + text2 + ")";
        case MemberFlags.Decimal:
            switch (sourceKind) {
            case MemberFlags.Variant:
                return "0M";
            case MemberFlags.Byte:
            case MemberFlags.Int16:
            case MemberFlags.Int32:
            case MemberFlags.Int64:
                return text;
            case MemberFlags.Single:
            case MemberFlags.Double:
                return ToDecimalLiteral(text);
            case MemberFlags.Boolean:
                return BooleanToNumber(text);
            case MemberFlags.String:
                string literal = ToDoubleLiteral(text);
                return literal.StartsWith("Convert.") ? "Convert.ToDecimal(" + literal + ")" : literal + "M";
            default:
                return "Convert.ToDecimal(" + text2 + ")";
            }
        case MemberFlags.Custom:
            return text2;
        default:
            return text2;
        }
    }
    /// <summary>
    /// For an enum type the result is a cast to the enum's full name. A flagged node contributes
    /// its numeric value truncated to int, e.g. 2.9 gives "(Ns.Kind)2"; any other node contributes
    /// its text. Other types go to ConversionHelpers.CoerceToTypeRef with a TypeReference built
    /// from the full name. If anything throws, the message is shown in a MessageBox and the
    /// CoerceToTypeRef call is made once more outside the try.
    /// </summary>
    public static string ConvertEnumOrObject(ValueNode node, Type type) {
        try {
            if (type.IsEnum) {
                string text = "(" + type.FullName + ")";
                if (node.IsFlagged) {
                    double number = node.GetNumericValue();
                    int num = (int)number;
                    text += num.ToString();
                } else {
                    text += node.GetText();
                }
                return text;
            }
            return ConversionHelpers.CoerceToTypeRef(node, new TypeReference(type.FullName));
        } catch (Exception ex) {
            MessageBox.Show(ex.Message);
        }
        return ConversionHelpers.CoerceToTypeRef(node, new TypeReference(type.FullName));
    }
    /// <summary>
    /// Returns null when there is no usable default. A default that names a defined member is
    /// written as the type's full name plus the member, e.g. "System.IO.FileMode.Open". Any other
    /// value, such as a combined flags value, falls back to ToString().
    /// </summary>
    private static string GetEnumDefaultValue(ParameterInfo parameter) {
        Type parameterType = parameter.ParameterType;
        object defaultValue = parameter.DefaultValue;
        if (defaultValue == null) {
            return null;
        }
        if (defaultValue is Missing || defaultValue is DBNull) {
            return null;
        }
        // When the default was the Missing marker or DBNull, null has already been returned above.
        // Enum.IsDefined throws on a null value.
        if (parameterType.IsEnum && Enum.IsDefined(parameterType, defaultValue)) {
            return parameterType.FullName + "." + Enum.GetName(parameterType, defaultValue);
        }
        return defaultValue.ToString();
    }
    /// <summary>
    /// Builds a comma-separated list with one entry per parameter from parameters[start] onward.
    /// The loop's increment clause appends text2 before i advances, so each entry follows its
    /// separator. Enum parameters use GetEnumDefaultValue, and optional ones use their declared
    /// default formatted with the invariant culture, falling back to a per-kind placeholder.
    /// Required ones get the placeholder.
    /// </summary>
    private static string BuildDefaultArguments(ParameterInfo[] parameters, int start) {
        string text = "";
        string text2 = null;
        ParameterInfo parameterInfo = null;
        for (int i = start; i < parameters.Length; text += text2, i++) {
            parameterInfo = parameters[i];
            // The comma is tied to index 0, not to start, so with start 2 and two int parameters
            // the result is ", 0, 0".
            if (i != 0) {
                text += ", ";
            }
            if (parameterInfo.ParameterType.IsEnum) {
                text2 = GetEnumDefaultValue(parameterInfo);
            } else if (parameterInfo.IsOptional) {
                // A null default is kept as null, so it reaches the per-kind defaults just as the
                // Missing marker does.
                text2 = parameterInfo.DefaultValue == null ? null : Convert.ToString(parameterInfo.DefaultValue, CultureInfo.InvariantCulture);
                MemberFlags kind = new TypeReference(parameterInfo.ParameterType.FullName).Kind;
                // Convert.ToString of the Missing marker gives its type name, so this check turns
                // "no default" into null and the switch below supplies the placeholder.
                if ("System.Reflection.Missing".Equals(text2)) {
                    text2 = null;
                }
                // Variant becomes null even when a default exists. Boolean defaults are lowercased
                // because Boolean.ToString gives "True" or "False". String defaults are quoted as
                // they are. Char falls back to a quoted space.
                switch (kind) {
                case MemberFlags.Variant:
                    text2 = "null";
                    break;
                case MemberFlags.Byte:
                    text2 = ((text2 == null) ? "(byte)0" : text2);
                    break;
                case MemberFlags.Boolean:
                    if (text2 == null) {
                        text2 = "false";
                    } else {
                        text2 = text2.ToLower();
                    }
                    break;
                case MemberFlags.Char:
                    text2 = ((text2 == null) ? "' '" : text2);
                    break;
                case MemberFlags.Int16:
                    text2 = ((text2 == null) ? "(short)0" : text2);
                    break;
                case MemberFlags.Int32:
                    text2 = ((text2 == null) ? "0" : text2);
                    break;
                case MemberFlags.Int64:
                    text2 = ((text2 == null) ? "0" : text2);
                    break;
                case MemberFlags.Single:
                    text2 = ((text2 == null) ? "0" : text2);
                    break;
                case MemberFlags.Double:
                    text2 = ((text2 == null) ? "0" : text2);
                    break;
                case MemberFlags.Decimal:
                    text2 = ((text2 == null) ? "0" : text2);
                    break;
                case MemberFlags.DateTime2:
                    text2 = ((text2 == null) ? "0" : text2);
                    break;
                case MemberFlags.String:
                    if (text2 == null) {
                        text2 = "null";
                    } else {
                        text2 = "\"" + text2 + "\"";
                    }
                    break;
                case MemberFlags.Custom:
                    text2 = ((text2 == null) ? "null" : text2);
                    break;
                case MemberFlags.Null:
                    text2 = ((text2 == null) ? "null" : text2);
                    break;
                case MemberFlags.Reference:
                    text2 = ((text2 == null) ? "null" : text2);
                    break;
                case MemberFlags.Array:
                    text2 = ((text2 == null) ? "null" : text2);
                    break;
                default:
                    text2 = ((text2 == null) ? "null" : text2);
                    break;
                }
            } else {
                // Required parameters get a typed zero or null: "(byte)0" and "(short)0" for the
                // narrow integers, "false", a quoted space for Char, "0" for the other numeric
                // kinds and DateTime2, and null for the rest.
                switch (new TypeReference(parameterInfo.ParameterType.FullName).Kind) {
                case MemberFlags.Variant:
                    text2 = "null";
                    break;
                case MemberFlags.Byte:
                    text2 = "(byte)0";
                    break;
                case MemberFlags.Boolean:
                    text2 = "false";
                    break;
                case MemberFlags.Char:
                    text2 = "' '";
                    break;
                case MemberFlags.Int16:
                    text2 = "(short)0";
                    break;
                case MemberFlags.Int32:
                    text2 = "0";
                    break;
                case MemberFlags.Int64:
                    text2 = "0";
                    break;
                case MemberFlags.Single:
                    text2 = "0";
                    break;
                case MemberFlags.Double:
                    text2 = "0";
                    break;
                case MemberFlags.Decimal:
                    text2 = "0";
                    break;
                case MemberFlags.DateTime2:
                    text2 = "0";
                    break;
                case MemberFlags.String:
                    text2 = "null";
                    break;
                case MemberFlags.Custom:
                    text2 = "null";
                    break;
                case MemberFlags.Null:
                    text2 = "null";
                    break;
                case MemberFlags.Reference:
                    text2 = "null";
                    break;
                case MemberFlags.Array:
                    text2 = "null";
                    break;
                default:
                    text2 = "null";
                    break;
                }
            }
        }
        return text;
    }
    /// <summary>
    /// Writes one comma for each dimension after the first, e.g. rank 3 gives "[,,]"; rank 1, 0 or
    /// a negative rank gives "[]".
    /// </summary>
    public static string BuildArrayBrackets(int rank) {
        string text = "[";
        for (int i = 1; i < rank; i++) {
            text += ",";
        }
        return text += "]";
    }
}
