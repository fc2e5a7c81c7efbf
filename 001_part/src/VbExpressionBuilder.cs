/*
 * Turns VB operands and operators into VB.NET expression text on the Results stack of a
 * PageConverter sink. Literal emitters push one node carrying text, an optional value and a type
 * mapping. EmitNot, EmitNegate and EmitGrouping pop one node and push one; EmitBinaryOperator pops
 * two nodes, reaching the right one through GetNext. Operand kinds are MemberFlags values compared
 * by their ordering, and the larger kind usually decides the type both sides are coerced to
 * through ConversionHelpers.CoerceToVbType, with per-operator widening or narrowing. Null operands
 * make most operators push a constant or an IsDBNull test.
 */
using System;
using System.Text;
public class VbExpressionBuilder {
    /// <summary>
    /// Destination whose Results stack every Emit method reads and writes; it starts as the
    /// context's CodeContext.
    /// </summary>
    private PageConverter sink;
    private TranslationContext context = null;
    public VbExpressionBuilder(TranslationContext context) {
        this.sink = context.CodeContext;
        this.context = context;
    }
    /// <summary>
    /// Redirects all later emits to another converter; the stored context is unchanged.
    /// </summary>
    public void SetSink(PageConverter sink) {
        this.sink = sink;
    }
    public void EmitValueLiteral(ExprState value) {
        try {
            // The text is parsed with the invariant culture, so "1.5" reads as 1.5 whatever the
            // locale. Text that fails to parse lands in the catch and is pushed with value 0,
            // keeping its original text.
            this.sink.Results.AddTypedValue(value.Text, double.Parse(value.Text, System.Globalization.CultureInfo.InvariantCulture), new TypeReference(value.Kind));
            return;
        } catch {
            this.sink.Results.AddTypedValue(value.Text, 0, new TypeReference(value.Kind));
        }
    }
    public void EmitStringLiteral(string text) {
        // String literals carry no numeric value, so 0 is stored with the string mapping.
        this.sink.Results.AddTypedValue(text, 0, TypeMappings.StringMapping);
    }
    public void EmitBooleanLiteral(string text) {
        // The comparison ignores case through ToLower. True is stored as -1, the VB numeric value
        // of True, and any other text as 0.
        if (text.ToLower().Equals("true")) {
            this.sink.Results.AddTypedValue(text, -1, TypeMappings.BooleanMapping);
        } else {
            this.sink.Results.AddTypedValue(text, 0, TypeMappings.BooleanMapping);
        }
    }
    public void EmitDateTime(string name) {
        // Pushes the name as DateTime-typed text with no numeric value.
        this.sink.Results.AddText(name, TypeMappings.DateTimeMapping);
    }
    public void EmitEmptyString() {
        // Uses the String.Empty expression text with the default mapping rather than the string
        // mapping.
        this.sink.Results.AddTypedValue("String.Empty", 0.0, TypeMappings.DefaultMapping);
    }
    public void EmitDbNull() {
        // VB Null is emitted as the DBNull value text with the null mapping.
        this.sink.Results.AddText("System.DBNull.Value", TypeMappings.NullMapping);
    }
    public void EmitNothing() {
        this.sink.Results.AddText("Nothing", TypeMappings.NothingMapping);
    }
    public void EmitNot() {
        ValueNode operand = this.sink.Results.PopNodes(1);
        // ResolveMemberAccess runs before GetKind, so the kind tested below is the one after
        // resolution.
        ConversionHelpers.ResolveMemberAccess(operand);
        MemberFlags kind = operand.GetKind();
        string text;
        text = "Not ";
        // A Boolean operand gives a logical Not of Boolean type. Any other kind is coerced to
        // Double, and the result is typed Double.
        if (kind == MemberFlags.Boolean) {
            text = text + operand.GetText();
        } else {
            text = text + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Double);
        }
        this.sink.Results.AddText(text, ((kind != MemberFlags.Boolean)? TypeMappings.DoubleMapping : TypeMappings.BooleanMapping));
    }
    public void EmitNegate() {
        ValueNode operand = this.sink.Results.PopNodes(1);
        ConversionHelpers.ResolveMemberAccess(operand);
        string text;
        // Negation always coerces to Double and types the result Double, whatever the operand
        // kind.
        text = "- " + ConversionHelpers.CoerceToVbType(operand, MemberFlags.Double);
        this.sink.Results.AddText(text, TypeMappings.DoubleMapping);
    }
    public void EmitBinaryOperator(char op) {
        // PopNodes(2) returns the left operand; the right operand is its GetNext.
        ValueNode left = this.sink.Results.PopNodes(2);
        string text = null;
        MemberFlags leftKind = left.GetKind();
        MemberFlags rightKind = left.GetNext().GetKind();
        // For Is the operands are left unresolved and their texts are joined as written. Every
        // other operator resolves Custom operands before ranking them.
        if (op != 'I') {
            if (leftKind == MemberFlags.Custom) {
                ConversionHelpers.ResolveMemberAccess(left);
                leftKind = left.GetKind();
            }
            if (rightKind == MemberFlags.Custom) {
                ConversionHelpers.ResolveMemberAccess(left.GetNext());
                rightKind = left.GetNext().GetKind();
            }
        }
        // lowKind and highKind are the smaller and larger kind by MemberFlags ordering; most
        // branches below widen or narrow highKind.
        MemberFlags lowKind = leftKind > rightKind? rightKind : leftKind;
        left.GetTypeInfo();
        left.GetNext().GetTypeInfo();
        MemberFlags highKind = leftKind > rightKind? leftKind : rightKind;
        MemberFlags minKind;
        switch (op) {
        case 'N':
            // <> with Null: two Null sides give false, and one Null side becomes a Not IsDBNull
            // test on the other operand.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                if (leftKind == MemberFlags.Null && rightKind == MemberFlags.Null) {
                    this.sink.Results.AddText(@"false", TypeMappings.BooleanMapping);
                } else if (leftKind == MemberFlags.Null) {
                    this.sink.Results.AddText("Not IsDBNull(" + left.GetNext().GetText() + ")", TypeMappings.BooleanMapping);
                } else {
                    this.sink.Results.AddText("Not IsDBNull(" + left.GetText() + ")", TypeMappings.BooleanMapping);
                }
            } else {
                // A Reference compared with a concrete kind is compared as that kind; Reference
                // against Reference or Variant stays Reference.
                if (highKind == MemberFlags.Reference) {
                    if (lowKind != MemberFlags.Reference && lowKind != MemberFlags.Variant) {
                        highKind = lowKind;
                    }
                }
                // With mixed kinds and a Custom side, the comparison runs as Double when the other
                // kind ranks below String and is not Variant, and as String otherwise.
                if (highKind == MemberFlags.Custom) {
                    if (leftKind != rightKind) {
                        if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                            highKind = MemberFlags.Double;
                        } else {
                            highKind = MemberFlags.String;
                        }
                    }
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " <> ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            }
            break;
        case 'H':
            break;
        case 'L':
            // <= with any Null side gives the constant false. Unlike =, <>, < and >, it has no
            // Reference adjustment.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText(@"false", TypeMappings.BooleanMapping);
            } else {
                if (highKind == MemberFlags.Custom) {
                    if (leftKind != rightKind) {
                        if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                            highKind = MemberFlags.Double;
                        } else {
                            highKind = MemberFlags.String;
                        }
                    }
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " <= ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            }
            break;
        case 'G':
            // >= follows the same Null and Custom rules as <=.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText(@"false", TypeMappings.BooleanMapping);
            } else {
                if (highKind == MemberFlags.Custom) {
                    if (leftKind != rightKind) {
                        if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                            highKind = MemberFlags.Double;
                        } else {
                            highKind = MemberFlags.String;
                        }
                    }
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " >= ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            }
            break;
        case 'O':
            // Or is logical only when the higher kind is Boolean; otherwise both sides become
            // Int32 and it is a bitwise Or typed Int32.
            if (highKind == MemberFlags.Boolean) {
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " Or ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            } else {
                highKind = MemberFlags.Int32;
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " Or ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case 'X':
            // Xor keeps kinds ranked up to Int32 and maps larger kinds, Variant and Reference to
            // Int32. The result takes the chosen kind's mapping.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                if (highKind > MemberFlags.Int32 || highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                    highKind = MemberFlags.Int32;
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " Xor ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case 'Q':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Eqv is written as the negated Xor of the two Int32-coerced operands.
                highKind = MemberFlags.Int32;
                text = "Not (";
                text += ConversionHelpers.CoerceToVbType(left, highKind);
                text += " Xor ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                text += ")";
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case 'M':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Imp is written as (Not a) Or b on Int32-coerced operands.
                highKind = MemberFlags.Int32;
                text = "(Not " + ConversionHelpers.CoerceToVbType(left, highKind) + ")";
                text += " Or ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case 'I':
            // Is joins the two texts as written and always types the result Boolean.
            text = left.GetText();
            text += " Is ";
            text += left.GetNext().GetText();
            this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            break;
        case 'P':
            break;
        case 'J':
            break;
        case 'K':
            break;
        case ']':
            break;
        case '\\':
            // Integer division with a Null side gives Nothing; otherwise both sides become Int32,
            // and so does the result.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                highKind = MemberFlags.Int32;
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " \\ ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.Int32Mapping);
            }
            break;
        case '^':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Exponentiation always coerces both sides to Double and yields Double.
                highKind = MemberFlags.Double;
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " ^ ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.DoubleMapping);
            }
            break;
        case '+':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // A Custom high kind in + becomes Double when the other side ranks below String
                // and is not Variant, and String otherwise.
                if (highKind == MemberFlags.Custom) {
                    if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                        highKind = MemberFlags.Double;
                    } else {
                        highKind = MemberFlags.String;
                    }
                }
                // A String high kind becomes a numeric Double sum unless the lower kind is String,
                // Variant, Reference or Char. A DateTime2 or Decimal lower kind switches it back
                // to String. Example: String with a lower-ranked Int32 coerces both sides to
                // Double.
                if (highKind == MemberFlags.String) {
                    minKind = leftKind > rightKind? rightKind : leftKind;
                    if (minKind != MemberFlags.String && minKind != MemberFlags.Variant && minKind != MemberFlags.Reference && minKind != MemberFlags.Char) {
                        highKind = MemberFlags.Double;
                    }
                    if (minKind == MemberFlags.DateTime2 || minKind == MemberFlags.Decimal) {
                        highKind = MemberFlags.String;
                    }
                }
                text = "";
                // Decimal sum: a Decimal side keeps its text and the other side is coerced to
                // Double.
                if (highKind == MemberFlags.Decimal) {
                    if (leftKind != MemberFlags.Decimal) {
                        text += ConversionHelpers.CoerceToVbType(left, MemberFlags.Double);
                    } else {
                        text += left.GetText();
                    }
                    text += " + ";
                    if (rightKind != MemberFlags.Decimal) {
                        text += ConversionHelpers.CoerceToVbType(left.GetNext(), MemberFlags.Double);
                    } else {
                        text += left.GetNext().GetText();
                    }
                } else if (highKind == MemberFlags.DateTime2) {
                    // Date sums set ClientCodeFlag on the source. They convert date operands with
                    // .ToOADate and other operands to Double, then wrap the sum in the conversion
                    // named by DateTimeConversionName.
                    this.sink.Source.ClientCodeFlag = true;
                    text = ConversionHelpers.DateTimeConversionName() + "(";
                    if (leftKind != MemberFlags.DateTime2) {
                        text += ConversionHelpers.CoerceToVbType(left, MemberFlags.Double);
                    } else {
                        text = text + "(" + left.GetText() + ")";
                        text += ".ToOADate";
                    }
                    text += " + ";
                    if (rightKind != MemberFlags.DateTime2) {
                        text += ConversionHelpers.CoerceToVbType(left.GetNext(), MemberFlags.Double);
                    } else {
                        text = text + "(" + left.GetNext().GetText() + ")";
                        text += ".ToOADate";
                    }
                    text += ")";
                } else if (highKind == MemberFlags.Char) {
                    // A Char high kind turns + into & concatenation with a String result.
                    highKind = MemberFlags.String;
                    text = left.GetText() + " & " + left.GetNext().GetText();
                } else if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                    // Variant or Reference high kinds add the texts as written, with no coercion.
                    text = left.GetText() + " + " + left.GetNext().GetText();
                } else {
                    // Kinds ranked below Int32 are widened to Int32 before the sum.
                    if (highKind < MemberFlags.Int32) {
                        highKind = MemberFlags.Int32;
                    }
                    if (highKind == MemberFlags.String) {
                        // In a String sum, a Variant or Custom left side and a Variant right side
                        // are kept uncoerced; the other operands go through CoerceToVbType.
                        if (leftKind == MemberFlags.Variant || leftKind == MemberFlags.Custom) {
                            text += left.GetText();
                        } else {
                            text += ConversionHelpers.CoerceToVbType(left, highKind);
                        }
                    } else {
                        text += ConversionHelpers.CoerceToVbType(left, highKind);
                    }
                    text += " + ";
                    if (highKind == MemberFlags.String && rightKind == MemberFlags.Variant) {
                        text += left.GetNext().GetText();
                    } else {
                        text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                    }
                }
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case '&':
            // & tests only highKind for Null. A Null side is dropped and the other text kept, and
            // two Null sides give a pair of quotes. The result is always String, and operands are
            // never coerced.
            if (highKind == MemberFlags.Null) {
                if (leftKind == MemberFlags.Null && rightKind == MemberFlags.Null) {
                    text = "\"\"";
                } else if (leftKind == MemberFlags.Null) {
                    text = left.GetNext().GetText();
                } else {
                    text = left.GetText();
                }
                this.sink.Results.AddText(text, TypeMappings.StringMapping);
            } else {
                text = left.GetText() + " & " + left.GetNext().GetText();
                this.sink.Results.AddText(text, TypeMappings.StringMapping);
            }
            break;
        case '-':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Subtraction maps Variant, Reference and Custom to Double and widens kinds below
                // Int32 to Int32. Decimal and DateTime2 are built the same way as in +.
                if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                    highKind = MemberFlags.Double;
                }
                if (highKind < MemberFlags.Int32) {
                    highKind = MemberFlags.Int32;
                }
                if (highKind == MemberFlags.Custom) {
                    highKind = MemberFlags.Double;
                }
                text = "";
                if (highKind == MemberFlags.Decimal) {
                    if (leftKind != MemberFlags.Decimal) {
                        text += ConversionHelpers.CoerceToVbType(left, MemberFlags.Double);
                    } else {
                        text += left.GetText();
                    }
                    text += " - ";
                    if (rightKind != MemberFlags.Decimal) {
                        text += ConversionHelpers.CoerceToVbType(left.GetNext(), MemberFlags.Double);
                    } else {
                        text += left.GetNext().GetText();
                    }
                } else if (highKind == MemberFlags.DateTime2) {
                    this.sink.Source.ClientCodeFlag = true;
                    text = ConversionHelpers.DateTimeConversionName() + "(";
                    if (leftKind != MemberFlags.DateTime2) {
                        text += ConversionHelpers.CoerceToVbType(left, MemberFlags.Double);
                    } else {
                        text = text + "(" + left.GetText() + ")";
                        text += ".ToOADate";
                    }
                    text += " - ";
                    if (rightKind != MemberFlags.DateTime2) {
                        text += ConversionHelpers.CoerceToVbType(left.GetNext(), MemberFlags.Double);
                    } else {
                        text = text + "(" + left.GetNext().GetText() + ")";
                        text += ".ToOADate";
                    }
                    text += ")";
                } else {
                    text = ConversionHelpers.CoerceToVbType(left, highKind);
                    text += " - ";
                    text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                }
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case '*':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Multiplication caps the kind at Double, maps Variant and Reference to Double,
                // and widens kinds below Int32 to Int32.
                if (highKind > MemberFlags.Double) {
                    highKind = MemberFlags.Double;
                }
                if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                    highKind = MemberFlags.Double;
                }
                if (highKind < MemberFlags.Int32) {
                    highKind = MemberFlags.Int32;
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " * ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case '%':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Mod caps the kind at Double and maps Variant and Reference to Double, but it
                // always types the result Int32.
                if (highKind > MemberFlags.Double) {
                    highKind = MemberFlags.Double;
                }
                if (highKind == MemberFlags.Variant || highKind == MemberFlags.Reference) {
                    highKind = MemberFlags.Double;
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " Mod ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.Int32Mapping);
            }
            break;
        case '/':
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("Nothing", TypeMappings.NullMapping);
            } else {
                // Division always coerces both sides to Double.
                highKind = MemberFlags.Double;
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " / ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        case '>':
            // > with any Null side gives false; otherwise it applies the same Reference and Custom
            // adjustments as =.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("false", TypeMappings.BooleanMapping);
            } else {
                if (highKind == MemberFlags.Reference) {
                    if (lowKind != MemberFlags.Reference && lowKind != MemberFlags.Variant) {
                        highKind = lowKind;
                    }
                }
                if (highKind == MemberFlags.Custom) {
                    if (leftKind != rightKind) {
                        if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                            highKind = MemberFlags.Double;
                        } else {
                            highKind = MemberFlags.String;
                        }
                    }
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " > ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            }
            break;
        case '<':
            // < with any Null side gives false; otherwise it applies the same Reference and Custom
            // adjustments as >.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                this.sink.Results.AddText("false", TypeMappings.BooleanMapping);
            } else {
                if (highKind == MemberFlags.Reference) {
                    if (lowKind != MemberFlags.Reference && lowKind != MemberFlags.Variant) {
                        highKind = lowKind;
                    }
                }
                if (highKind == MemberFlags.Custom) {
                    if (leftKind != rightKind) {
                        if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                            highKind = MemberFlags.Double;
                        } else {
                            highKind = MemberFlags.String;
                        }
                    }
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " < ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            }
            break;
        case '=':
            // = with Null: two Null sides give false, and one Null side becomes an IsDBNull test
            // on the other operand.
            if (highKind == MemberFlags.Null || lowKind == MemberFlags.Null) {
                if (leftKind == MemberFlags.Null && rightKind == MemberFlags.Null) {
                    this.sink.Results.AddText(@"false", TypeMappings.BooleanMapping);
                } else if (leftKind == MemberFlags.Null) {
                    this.sink.Results.AddText("IsDBNull(" + left.GetNext().GetText() + ")", TypeMappings.BooleanMapping);
                } else {
                    this.sink.Results.AddText("IsDBNull(" + left.GetText() + ")", TypeMappings.BooleanMapping);
                }
            } else {
                if (highKind == MemberFlags.Reference) {
                    if (lowKind != MemberFlags.Reference && lowKind != MemberFlags.Variant) {
                        highKind = lowKind;
                    }
                }
                if (highKind == MemberFlags.Custom) {
                    if (leftKind != rightKind) {
                        if (lowKind < MemberFlags.String && lowKind != MemberFlags.Variant) {
                            highKind = MemberFlags.Double;
                        } else {
                            highKind = MemberFlags.String;
                        }
                    }
                }
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " = ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            }
            break;
        case 'A':
            // And tests lowKind, so it is logical only when the smaller kind is Boolean. Otherwise
            // both sides become Int32 and the And is bitwise.
            if (lowKind == MemberFlags.Boolean) {
                text = ConversionHelpers.CoerceToVbType(left, MemberFlags.Boolean);
                text += " And ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), MemberFlags.Boolean);
                this.sink.Results.AddText(text, TypeMappings.BooleanMapping);
            } else {
                highKind = MemberFlags.Int32;
                text = ConversionHelpers.CoerceToVbType(left, highKind);
                text += " And ";
                text += ConversionHelpers.CoerceToVbType(left.GetNext(), highKind);
                this.sink.Results.AddText(text, TypeMappings.MappingFor(highKind));
            }
            break;
        }
    }
    /// <summary>
    /// A grouping is re-emitted in parentheses with its type kept.
    /// </summary>
    public void EmitGrouping() {
        ValueNode node = this.sink.Results.PopNodes(1);
        string text = "(" + node.GetText() + ")";
        this.sink.Results.AddText(text, node.GetTypeInfo());
    }
}
