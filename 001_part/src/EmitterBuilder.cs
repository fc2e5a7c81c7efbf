/*
 * Turns parsed expression pieces into C# source text and pushes each result, with a type mapping,
 * onto the converter's current frame. Literal emitters push one value each. Operator emitters pop
 * their operands from the same frame: one for unary operators, two for binary ones, where the
 * first node is the left operand and GetNext gives the right. They then choose a result kind from
 * the operands' MemberFlags, coerce each side through ConversionHelpers.CoerceToVbType and push
 * the combined text. Each result goes back on the frame, so nested expressions build up bottom-up,
 * and the text pushed here becomes an operand of a later call. The kind rules depend on the
 * declared order of MemberFlags, since many of them compare kinds with < and >.
 */
using System;
public class EmitterBuilder {
    /// <summary>
    /// Converter whose CurrentFrame receives every emitted value. It is read afresh on each call,
    /// so a frame change inside the converter is picked up without rebinding.
    /// </summary>
    PageConverter2 converter;
    ParserBase parser = null;
    /// <summary>
    /// Reads parser.Host at once, so a null parser throws here rather than on the first emit.
    /// </summary>
    public EmitterBuilder(ParserBase parser) {
        this.converter = parser.Host;
        this.parser = parser;
    }
    /// <summary>
    /// Sends all later emits to another converter's frame; nodes already pushed stay where they
    /// are.
    /// </summary>
    public void SetContext(PageConverter2 converter) {
        this.converter = converter;
    }
    /// <summary>
    /// Pushes the literal's original text plus its parsed numeric value, typed by the token's Kind.
    /// Parsing uses the invariant culture, so a '.' decimal separator is read the same way whatever
    /// the machine's culture is, and "1.5" yields 1.5.
    /// </summary>
    public void EmitNumeric(ExprState value) {
        try {
            this.converter.CurrentFrame.AddTypedValue(value.Text, double.Parse(value.Text, System.Globalization.CultureInfo.InvariantCulture), new TypeReference(value.Kind));
        } catch {
            // Any text double.Parse rejects, such as an empty or non-numeric string, still goes
            // out with its text intact but with a numeric value of 0.0. The catch has no filter,
            // so every exception type ends up here.
            this.converter.CurrentFrame.AddTypedValue(value.Text, 0.0, new TypeReference(value.Kind));
        }
    }
    /// <summary>
    /// Strings get numeric value 0.0. The text is pushed exactly as given, including any quotes it
    /// already carries.
    /// </summary>
    public void EmitString(string text) {
        this.converter.CurrentFrame.AddTypedValue(text, 0.0, TypeMappings.StringMapping);
    }
    /// <summary>
    /// Matches "true" in any letter case through ToLower, so "True" or "TRUE" gets numeric value
    /// -1. Every other text, including "yes" or "1", gets 0. The original spelling is kept as the
    /// node's text.
    /// </summary>
    public void EmitBoolean(string text) {
        if (text.ToLower().Equals("true")) {
            this.converter.CurrentFrame.AddTypedValue(text, (-1), TypeMappings.BooleanMapping);
        } else {
            this.converter.CurrentFrame.AddTypedValue(text, 0.0, TypeMappings.BooleanMapping);
        }
    }
    /// <summary>
    /// Every '#' in the text becomes a double quote, not only the delimiters, and the result is
    /// wrapped in a Convert.ToDateTime call that runs at run time. For example, text "#abc#"
    /// becomes Convert.ToDateTime("abc"). It is added as plain text, so unlike the numeric literals
    /// it carries no parsed value.
    /// </summary>
    public void EmitDateTime(string text) {
        text = text.Replace("#", "\"");
        text = "Convert.ToDateTime(" + text + ")";
        this.converter.CurrentFrame.AddText(text, TypeMappings.DateTimeMapping);
    }
    /// <summary>
    /// Emits the C# empty-string field rather than a quoted literal, and types it with
    /// DefaultMapping rather than StringMapping.
    /// </summary>
    public void EmitEmptyString() {
        this.converter.CurrentFrame.AddTypedValue("string.Empty", 0.0, TypeMappings.DefaultMapping);
    }
    /// <summary>
    /// EmitBitwiseNot also calls this to carry a Null operand through as DBNull.Value.
    /// </summary>
    public void EmitDbNull() {
        this.converter.CurrentFrame.AddText("System.DBNull.Value", TypeMappings.NullMapping);
    }
    /// <summary>
    /// Plain C# null, typed with NothingMapping, which is a different mapping from the NullMapping
    /// used for DBNull.Value.
    /// </summary>
    public void EmitNull() {
        this.converter.CurrentFrame.AddText("null", TypeMappings.NothingMapping);
    }
    /// <summary>
    /// Pops one operand and resolves any member access on it before reading its kind. A Null
    /// operand carries through as DBNull.Value. A Boolean operand becomes a logical '!', and any
    /// other kind gets a bitwise '~'.
    /// </summary>
    public void EmitBitwiseNot() {
        ValueNode operand = this.converter.CurrentFrame.PopNodes(1);
        ConversionHelpers.ResolveMemberAccess(operand);
        MemberFlags kind = operand.GetKind();
        MemberFlags targetKind = kind;
        if (kind == MemberFlags.Null) {
            this.EmitDbNull();
        } else if (kind == MemberFlags.Boolean) {
            // A flagged operand, or one with a definition, is treated as a single term and needs
            // no parentheses. Any other text is wrapped so that '!' applies to the whole
            // expression: a text of a && b becomes !(a && b) instead of !a && b.
            if (operand.IsFlagged != false || operand.GetDefinition() != null) {
                this.converter.CurrentFrame.AddText("!" + operand.GetText(), TypeMappings.BooleanMapping);
            } else {
                this.converter.CurrentFrame.AddText("!(" + operand.GetText() + ")", TypeMappings.BooleanMapping);
            }
        } else {
            // '~' needs an integer, so kinds ordered above Int32, as well as Variant and
            // Reference, are coerced to Int32 and the result is typed Int32. Kinds below Int32 are
            // complemented as they are and keep their own mapping.
            if (kind > MemberFlags.Int32 || kind == MemberFlags.Variant || kind == MemberFlags.Reference) {
                targetKind = MemberFlags.Int32;
            }
            string code = "~";
            code = code + ConversionHelpers.CoerceToVbType(operand, targetKind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(targetKind));
        }
    }
    /// <summary>
    /// Pops one operand and resolves member access, then clamps its kind into the arithmetic range.
    /// Kinds at or above Double, and Variant, become Double; kinds below Int32 become Int32;
    /// anything in between is kept. A Null operand yields C# null with NullMapping, unlike
    /// EmitBitwiseNot, which yields DBNull.Value.
    /// </summary>
    public void EmitNegate() {
        ValueNode operand = this.converter.CurrentFrame.PopNodes(1);
        ConversionHelpers.ResolveMemberAccess(operand);
        MemberFlags kind = operand.GetKind();
        if (kind == MemberFlags.Null) {
            this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
        } else {
            if (kind >= MemberFlags.Double || kind == MemberFlags.Variant) {
                kind = MemberFlags.Double;
            }
            if (kind < MemberFlags.Int32) {
                kind = MemberFlags.Int32;
            }
            // Flagged operands are folded at translation time. The numeric value is negated and
            // '-' is put in front of the unquoted text, so an operand with text 5 and value 5 is
            // pushed as text -5 with value -5. The early return skips the coerced form below.
            if (operand.IsFlagged != false) {
                double value = 0;
                value = operand.GetNumericValue();
                value = -value;
                this.converter.CurrentFrame.AddTypedValue("-" + operand.GetUnquotedText(), value, TypeMappings.MappingFor(kind));
                return;
            }
            // Non-flagged operands are negated at run time on the coerced expression, typed by the
            // clamped kind.
            string code = "-";
            code = code + ConversionHelpers.CoerceToVbType(operand, kind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(kind));
        }
    }
    /// <summary>
    /// Pops two operands, left first and right through GetNext, and emits one result for the
    /// operator code op. Besides the usual symbols, letters select named operators: 'N' emits !=,
    /// 'L' &lt;=, 'G' &gt;=, 'A' and 'O' a logical or bitwise and/or, 'X' ^, 'Q' ~(a ^ b), 'M' (~a)
    /// | b, and 'I' a call to Equals. A code not listed pushes nothing, so the two popped operands
    /// are dropped from the frame.
    /// </summary>
    public void EmitBinaryOperator(char op) {
        ValueNode operand = this.converter.CurrentFrame.PopNodes(2);
        string code = null;
        MemberFlags leftKind = operand.GetKind();
        MemberFlags rightKind = operand.GetNext().GetKind();
        // For every operator except 'I', Custom operands are resolved through ResolveMemberAccess
        // and their kinds read again, so the rules below see the resolved kind. 'I' works on the
        // raw texts.
        if (op != 'I') {
            if (leftKind == MemberFlags.Custom) {
                ConversionHelpers.ResolveMemberAccess(operand);
                leftKind = operand.GetKind();
            }
            if (rightKind == MemberFlags.Custom) {
                ConversionHelpers.ResolveMemberAccess(operand.GetNext());
                rightKind = operand.GetNext().GetKind();
            }
        }
        // lowKind and highKind are the smaller and the larger of the two kinds by MemberFlags
        // order. Most cases take the result type from highKind and test both for Null.
        MemberFlags lowKind = (leftKind > rightKind) ? rightKind : leftKind;
        operand.GetTypeInfo();
        operand.GetNext().GetTypeInfo();
        MemberFlags highKind = (leftKind > rightKind) ? leftKind : rightKind;
        MemberFlags minKind;
        switch (op) {
        // Null on either side makes the sum null. A Custom or Reference high kind becomes Double
        // when the other side is ordered below String and is not Variant; otherwise it becomes
        // String.
        case '+':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            if (highKind == MemberFlags.Custom || highKind == MemberFlags.Reference) {
                if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                    highKind = MemberFlags.Double;
                }
                else {
                    highKind = MemberFlags.String;
                }
            }
            // A String result stays String only when the other side is textual too (String,
            // Variant, Reference or Char). With Int32 + String, for example, it turns into Double
            // addition. DateTime2 or Decimal on the other side sets String again.
            if (highKind == MemberFlags.String) {
                minKind = (leftKind > rightKind) ? rightKind : leftKind;
                if (minKind != MemberFlags.String && minKind != MemberFlags.Variant && minKind != MemberFlags.Reference && minKind != MemberFlags.Char) {
                    highKind = MemberFlags.Double;
                }
                if (minKind == MemberFlags.DateTime2 || minKind == MemberFlags.Decimal) {
                    highKind = MemberFlags.String;
                }
            }
            code = "";
            // Date arithmetic goes through OLE Automation doubles. Date sides are turned into
            // numbers with ToOADate, other sides are coerced to Double, and the sum goes back
            // through FromOADate, so a date plus 1 moves one day forward. ClientCodeFlag is set on
            // the converter's Source each time this form is emitted.
            if (highKind == MemberFlags.DateTime2) {
                this.converter.Source.ClientCodeFlag = true;
                code = "DateTime.FromOADate(";
                if (leftKind != MemberFlags.DateTime2) {
                    code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Double);
                } else {
                    code = code + "(" + operand.GetText() + ")";
                    code = code + ".ToOADate()";
                }
                code = code + " + ";
                if (rightKind != MemberFlags.DateTime2) {
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Double);
                } else {
                    code = code + "(" + operand.GetNext().GetText() + ")";
                    code = code + ".ToOADate()";
                }
                code = code + ")";
            }
            else if (highKind == MemberFlags.Char) {
                highKind = MemberFlags.String;
                code = "string.Concat(" + operand.GetText() + ", " + operand.GetNext().GetText() + ")";
            }
            else if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                if (lowKind == MemberFlags.Variant || lowKind == MemberFlags.Reference) {
                    code = operand.GetText() + " + " + operand.GetNext().GetText();
                }
                else {
                    highKind = lowKind;
                    code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                    code = code + " + ";
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                }
            }
            else {
                // The remaining numeric kinds are widened to at least Int32, so two operands of a
                // kind below Int32 produce an Int32 sum.
                if (highKind < MemberFlags.Int32) {
                    highKind = MemberFlags.Int32;
                }
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " + ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            }
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            break;
        // Concatenation, where only highKind is checked for Null. Two Null operands give an empty
        // string literal. One Null operand leaves the other operand's uncoerced text as the whole
        // result. Otherwise both sides are coerced to String and joined with '+', and the result
        // is typed as String.
        case '&':
            if (highKind == MemberFlags.Null) {
                if (leftKind == MemberFlags.Null && rightKind == MemberFlags.Null) {
                    code = "\"\"";
                }
                else if (leftKind == MemberFlags.Null) {
                    code = operand.GetNext().GetText();
                } else {
                    code = operand.GetText();
                }
                this.converter.CurrentFrame.AddText(code, TypeMappings.StringMapping);
            } else {
                code = ConversionHelpers.CoerceToVbType(operand, MemberFlags.String);
                code = code + " + ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.String);
                this.converter.CurrentFrame.AddText(code, TypeMappings.StringMapping);
            }
            break;
        // Null on either side yields null. The high kind is normalized in this order: Variant or
        // Reference to Double, then anything below Int32 up to Int32, then Custom or String to
        // Double. A String minus an Int32 is therefore numeric subtraction in Double.
        case '-':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
            } else {
                if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                    highKind = MemberFlags.Double;
                }
                if (highKind < MemberFlags.Int32) {
                    highKind = MemberFlags.Int32;
                }
                if (highKind == MemberFlags.Custom || highKind == MemberFlags.String) {
                    highKind = MemberFlags.Double;
                }
                code = "";
                // Same OA-date form as '+' but with subtraction; the difference of the two OA
                // values is passed to FromOADate, so the result is again a DateTime.
                if (highKind == MemberFlags.DateTime2) {
                    this.converter.Source.ClientCodeFlag = true;
                    code = "DateTime.FromOADate(";
                    if (leftKind != MemberFlags.DateTime2) {
                        code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Double);
                    } else {
                        code = code + "(" + operand.GetText() + ")";
                        code = code + ".ToOADate()";
                    }
                    code = code + " - ";
                    if (rightKind != MemberFlags.DateTime2) {
                        code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Double);
                    } else {
                        code = code + "(" + operand.GetNext().GetText() + ")";
                        code = code + ".ToOADate()";
                    }
                    code = code + ")";
                } else {
                    code = ConversionHelpers.CoerceToVbType(operand, highKind);
                    code = code + " - ";
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                }
                this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            }
            break;
        // Null yields null. Kinds ordered above Decimal, and Variant or Reference, multiply as
        // Double; kinds below Int32 are widened to Int32; other kinds keep their own.
        case '*':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            if (highKind > MemberFlags.Decimal) {
                highKind = MemberFlags.Double;
            }
            if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                highKind = MemberFlags.Double;
            }
            if (highKind < MemberFlags.Int32) {
                highKind = MemberFlags.Int32;
            }
            code = ConversionHelpers.CoerceToVbType(operand, highKind);
            code = code + " * ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            break;
        // Remainder always works on Int32-coerced operands and is typed Int32, so two Double
        // operands are coerced to Int32 first.
        case '%':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
            } else {
                highKind = MemberFlags.Int32;
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " % ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.Int32Mapping);
            }
            break;
        // Division is done in Double unless the higher kind is Decimal, so two Int32 operands
        // still give a fractional result: 7 and 2 give 3.5.
        case '/':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            if (highKind != MemberFlags.Decimal) {
                highKind = MemberFlags.Double;
            }
            code = ConversionHelpers.CoerceToVbType(operand, highKind);
            code = code + " / ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            break;
        // Integer division uses C# '/' on two Int32-coerced operands, and once both sides are
        // Int32 it truncates toward zero: 7 and 2 give 3, while -7 and 2 give -3.
        case '\\':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            highKind = MemberFlags.Int32;
            code = ConversionHelpers.CoerceToVbType(operand, highKind);
            code = code + " / ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.Int32Mapping);
            break;
        // A Null side makes the comparison false. A Reference high kind takes the other side's
        // kind unless that kind is Variant. A Custom high kind paired with a different kind
        // becomes Double or String, as in '+'. String results compare the String.Compare result
        // with 0, because C# has no > on strings.
        case '>':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("false", TypeMappings.BooleanMapping);
                return;
            }
            if (highKind == MemberFlags.Reference && lowKind != MemberFlags.Variant) {
                highKind = lowKind;
            }
            if (highKind == MemberFlags.Custom && leftKind != rightKind) {
                if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                    highKind = MemberFlags.Double;
                } else {
                    highKind = MemberFlags.String;
                }
            }
            if (highKind == MemberFlags.String) {
                code = "String.Compare(";
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + ", ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                code = code + ") > 0";
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else {
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " > ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            break;
        // Mirrors '>' using < and a negative String.Compare result.
        case '<':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.converter.CurrentFrame.AddText("false", TypeMappings.BooleanMapping);
                return;
            }
            if (highKind == MemberFlags.Reference && lowKind != MemberFlags.Variant) {
                highKind = lowKind;
            }
            if (highKind == MemberFlags.Custom && leftKind != rightKind) {
                if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                    highKind = MemberFlags.Double;
                } else {
                    highKind = MemberFlags.String;
                }
            }
            if (highKind == MemberFlags.String) {
                code = "String.Compare(";
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + ", ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                code = code + ") < 0";
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else {
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " < ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            break;
        // With Null on one side, equality becomes a DBNull test of the other side, and two Null
        // operands compare false. Non-null operands use the same Reference and Custom rules as
        // '>', then a plain == on the coerced texts, strings included.
        case '=':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                if (leftKind == MemberFlags.Null && rightKind == MemberFlags.Null) {
                    this.converter.CurrentFrame.AddText("false", TypeMappings.BooleanMapping);
                }
                else if (leftKind == MemberFlags.Null) {
                    this.converter.CurrentFrame.AddText("Convert.IsDBNull(" + operand.GetNext().GetText() + ")", TypeMappings.BooleanMapping);
                }
                else
                    this.converter.CurrentFrame.AddText("Convert.IsDBNull(" + operand.GetText() + ")", TypeMappings.BooleanMapping);
            }
            else
            {
                if (highKind == MemberFlags.Reference && lowKind != MemberFlags.Variant)
                {
                    highKind = lowKind;
                }
                if (highKind == MemberFlags.Custom && leftKind != rightKind)
                {
                    if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant)
                    {
                        highKind = MemberFlags.Double;
                    }
                    else
                    {
                        highKind = MemberFlags.String;
                    }
                }
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " == ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            break;
        // With one Null side, this becomes a C# != null check on the other side's raw text, not
        // the DBNull test used by '='. Two Null operands give false. Otherwise the same kind rules
        // as '=' apply, with !=.
        case 'N':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                if (leftKind == MemberFlags.Null && rightKind == MemberFlags.Null) {
                    this.converter.CurrentFrame.AddText("false", TypeMappings.BooleanMapping);
                }
                else if (leftKind == MemberFlags.Null) {
                    this.converter.CurrentFrame.AddText(operand.GetNext().GetText() + " != null", TypeMappings.BooleanMapping);
                }
                else
                    this.converter.CurrentFrame.AddText(operand.GetText() + " != null ", TypeMappings.BooleanMapping);
            }
            else
            {
                if (highKind == MemberFlags.Reference && lowKind != MemberFlags.Variant)
                {
                    highKind = lowKind;
                }
                if (highKind == MemberFlags.Custom && leftKind != rightKind)
                {
                    if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant)
                    {
                        highKind = MemberFlags.Double;
                    }
                    else
                    {
                        highKind = MemberFlags.String;
                    }
                }
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " != ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            break;
        // Chooses between logical and bitwise AND. A Boolean high kind uses &&. A Null paired with
        // a Boolean uses && with the Null side replaced by false. Any other mix with Null gives
        // null when both sides are Null, otherwise an Int32 & with the Null side replaced by 0. A
        // Boolean low kind uses &&, and everything else is an Int32 &. code starts as null, which
        // C# string concatenation treats as empty.
        case 'A':
            if (highKind == MemberFlags.Boolean)
            {
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " && ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else if (highKind == MemberFlags.Null && lowKind == MemberFlags.Boolean)
            {
                if (leftKind == MemberFlags.Null)
                {
                    code = code + "false";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Boolean);
                }
                code = code + " && ";
                if (rightKind == MemberFlags.Null)
                {
                    code = code + "false";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Boolean);
                }
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                if (highKind == lowKind)
                {
                    this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                    break;
                }
                if (leftKind == MemberFlags.Null)
                {
                    code = code + "0";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Int32);
                }
                code = code + " & ";
                if (rightKind == MemberFlags.Null)
                {
                    code = code + "0";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Int32);
                }
                this.converter.CurrentFrame.AddText(code, TypeMappings.Int32Mapping);
            }
            else if (lowKind == MemberFlags.Boolean)
            {
                code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Boolean);
                code = code + " && ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Boolean);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else
            {
                highKind = MemberFlags.Int32;
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " & ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            }
            break;
        // Identity test made by calling Equals on the left text with the right text as its
        // argument. There is no Null handling or coercion, and Custom operands were not resolved
        // above.
        case 'I':
            code = operand.GetText();
            code = code + ".Equals(";
            code = code + operand.GetNext().GetText();
            code = code + ")";
            this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            break;
        // Null gives false. Custom kinds are handled as in '>', but here a Reference high kind is
        // not replaced by the other side's kind.
        case 'L':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                this.converter.CurrentFrame.AddText("false", TypeMappings.BooleanMapping);
                return;
            }
            if (highKind == MemberFlags.Custom && leftKind != rightKind)
            {
                if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant)
                {
                    highKind = MemberFlags.Double;
                }
                else
                {
                    highKind = MemberFlags.String;
                }
            }
            if (highKind == MemberFlags.String)
            {
                code = "String.Compare(";
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + ", ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                code = code + ") <= 0";
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else
            {
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " <= ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            break;
        // Same rules as 'L' with >= and a non-negative String.Compare result.
        case 'G':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                this.converter.CurrentFrame.AddText("false", TypeMappings.BooleanMapping);
                return;
            }
            if (highKind == MemberFlags.Custom && leftKind != rightKind)
            {
                if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant)
                {
                    highKind = MemberFlags.Double;
                }
                else
                {
                    highKind = MemberFlags.String;
                }
            }
            if (highKind == MemberFlags.String)
            {
                code = "String.Compare(";
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + ", ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                code = code + ") >= 0";
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else
            {
                code = ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " >= ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            break;
        // Same decision tree as 'A' with || and |. Two Int32 operands give a bitwise | typed
        // Int32, and a Null paired with a Boolean becomes false || the other side.
        case 'O':
            if (highKind == MemberFlags.Boolean)
            {
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " || ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else if (highKind == MemberFlags.Null && lowKind == MemberFlags.Boolean)
            {
                if (leftKind == MemberFlags.Null)
                {
                    code = code + "false";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Boolean);
                }
                code = code + " || ";
                if (rightKind == MemberFlags.Null)
                {
                    code = code + "false";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Boolean);
                }
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                if (highKind == lowKind)
                {
                    this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                    break;
                }
                if (leftKind == MemberFlags.Null)
                {
                    code = code + "0";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Int32);
                }
                code = code + " | ";
                if (rightKind == MemberFlags.Null)
                {
                    code = code + "0";
                }
                else
                {
                    code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Int32);
                }
                this.converter.CurrentFrame.AddText(code, TypeMappings.Int32Mapping);
            }
            else if (lowKind == MemberFlags.Boolean)
            {
                code = code + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Boolean);
                code = code + " || ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), MemberFlags.Boolean);
                this.converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
            }
            else
            {
                highKind = MemberFlags.Int32;
                code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
                code = code + " | ";
                code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
                this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            }
            break;
        // Any Null side gives null; otherwise the result is an Int32 ^ of both sides.
        case 'X':
            if (lowKind == MemberFlags.Null || highKind == MemberFlags.Null)
            {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            highKind = MemberFlags.Int32;
            code = ConversionHelpers.CoerceToVbType(operand, highKind);
            code = code + " ^ ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            break;
        // Complements the Int32 XOR of the two sides, which sets the bits where both sides agree:
        // 5 and 3 give ~(5 ^ 3) = ~6 = -7.
        case 'Q':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            highKind = MemberFlags.Int32;
            code = "~(";
            code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
            code = code + " ^ ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            code = code + ")";
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            break;
        // Complements the left side, then ORs it with the right: 5 and 3 give (~5) | 3 = -6 | 3 =
        // -5.
        case 'M':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            highKind = MemberFlags.Int32;
            code = "(~" + ConversionHelpers.CoerceToVbType(operand, highKind) + ")";
            code = code + " | ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            this.converter.CurrentFrame.AddText(code, TypeMappings.MappingFor(highKind));
            break;
        // Exponentiation through Math.Pow on Double-coerced sides, always typed Double: 2 and 10
        // give 1024.
        case '^':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null)
            {
                this.converter.CurrentFrame.AddText("null", TypeMappings.NullMapping);
                return;
            }
            highKind = MemberFlags.Double;
            code = "Math.Pow(";
            code = code + ConversionHelpers.CoerceToVbType(operand, highKind);
            code = code + ", ";
            code = code + ConversionHelpers.CoerceToVbType(operand.GetNext(), highKind);
            code = code + ")";
            this.converter.CurrentFrame.AddText(code, TypeMappings.DoubleMapping);
            break;
        }
    }
    /// <summary>
    /// A flagged or defined operand is pushed back unchanged, so the same node returns to the frame
    /// with no parentheses. Any other operand's text is wrapped in parentheses and pushed with its
    /// own type info, which keeps its precedence in the emitted C#.
    /// </summary>
    public void EmitParenthesized() {
        ValueNode operand = this.converter.CurrentFrame.PopNodes(1);
        if (operand.IsFlagged != false || operand.GetDefinition() != null) {
            this.converter.CurrentFrame.AddNode(operand);
            return;
        }
        string code = "(" + operand.GetText() + ")";
        this.converter.CurrentFrame.AddText(code, operand.GetTypeInfo());
    }
}
