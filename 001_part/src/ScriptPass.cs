using System;
using System.Collections;
/// <summary>
/// Fourth pass of the C# conversion, with the same driver as ShiftReduceParser and its own tables.
/// It repeats the type inference of SemanticActionParser inside the procedure and class blocks of
/// the output pass, whose sections the host clears afterwards.
/// </summary>
public class ScriptPass : ParserBase {
    public static int[] SpecialTable, TargetTable, ActionBase, GotoBase, RuleSymbols, RuleLengths, CheckTable, DefaultActions;
    public static int TokenAnd, TokenByref, TokenByval, TokenCall, TokenCase, TokenConst, TokenDim, TokenDo, TokenEach, TokenElse,
        TokenElseif, TokenEq, TokenEqv, TokenExit, TokenFor, TokenFunction, TokenGe, TokenGoto, TokenMarker, TokenIf,
        TokenImp, TokenIn, TokenIs, TokenLe, TokenLoop, TokenMod, TokenNe, TokenNext, TokenNot, TokenOn,
        TokenOption, TokenOr, TokenPreserve, TokenPrivate, TokenPublic, TokenRandomize, TokenRedim, TokenRem, TokenResume, TokenSelect,
        TokenSet, TokenStep, TokenSub, TokenThen, TokenTo, TokenUntil, TokenWend, TokenWhile, TokenXor, TokenIdent,
        TokenNumber, TokenTrue, TokenFalse, TokenNothing, TokenNull, TokenEmpty, TokenString, TokenClass, TokenNew, TokenWith,
        TokenGet, TokenLet, TokenProperty, TokenWithdot, TokenDefault, TokenReserved, TokenDate, TokenEnd, TokenErase, TokenExplicit,
        ErrorToken, RuleCount, TableSize, StackDepth, SymbolCodeHD, ShiftLimit, SymbolCodeJD, SymbolCodeKD, SymbolCodeLD, SymbolCodeMD,
        SymbolCodeND, SymbolCodeOD;
    /// <summary>
    /// The value -1 means no lookahead token has been read yet, and 0 means end of input.
    /// </summary>
    int lookahead = -1;
    /// <summary>
    /// Counts down from 3 after an error. While it is above zero, a new error does not raise
    /// another syntax message.
    /// </summary>
    int errorRecovery = 0;
    int errorCount = 0;
    public ScriptPass(ArrayList items, PageConverter2 host) {
        base.CurrentValue = new ExprState();
        base.RootValue = new ExprState();
        errorRecovery = 0;
        errorCount = 0;
        lookahead = -1;
        // Initialize must bind the host before the scanner is attached and the parse runs.
        Initialize(host);
        Scanner scanner = new Scanner(items, true);
        scanner.Attach(this);
        Parse(scanner);
        scanner = null;
        ResetFields();
    }
    /// <summary>
    /// Returns 0 on accept or when the host reports open, and 1 on stack overflow or an error it
    /// cannot recover from.
    /// </summary>
    private int Parse(Scanner scanner) {
        int errorIndex = 0;
        int stateTop = -1;
        int valueTop = -1;
        int topValue = 0;
        int gotoIndex;
        int rule;
        int action;
        int state = 0;
        bool byReference = false;
        // The state stack and value stack move together. Both are capped at StackDepth.
        int[] states = new int[StackDepth];
        ExprState[] values = new ExprState[StackDepth];
        while (true) {
        try {
            if ((stateTop = stateTop + 1) > StackDepth - 1) {
                ReportError("pcyacc internal stack overflow", "", scanner);
                return 1;
            }
            states[stateTop] = state;
            valueTop++;
            if (base.CurrentValue == null) {
                values[valueTop] = base.CurrentValue;
            } else {
                values[valueTop] = (ExprState)base.CurrentValue.Clone();
            }
            bool shifted = false;
            while (true) {
                action = ActionBase[state];
                // Actions above ShiftLimit index TargetTable by the lookahead. A shift is valid
                // only when CheckTable confirms that the target state belongs to that token.
                if (action > ShiftLimit) {
                    if (lookahead < 0) {
                        lookahead = scanner.NextToken();
                        if (lookahead < 0) lookahead = 0;
                    }
                    action = action + lookahead;
                    if (action >= 0 && action < TableSize && CheckTable[action = TargetTable[action]] == lookahead) {
                        lookahead = -1;
                        if (base.RootValue == null) {
                            base.CurrentValue = base.RootValue;
                        } else {
                            base.CurrentValue = (ExprState)base.RootValue.Clone();
                        }
                        state = action;
                        if (errorRecovery > 0) {
                            errorRecovery--;
                        }
                        shifted = true;
                        break;
                    }
                }
                // -2 marks a state whose actions are listed in SpecialTable as (-1, state) followed
                // by (token, action) pairs up to a negative token.
                if ((action = DefaultActions[state]) == -2) {
                    if (lookahead < 0) {
                        lookahead = scanner.NextToken();
                        if (lookahead < 0) lookahead = 0;
                    }
                    errorIndex = 0;
                    while (SpecialTable[errorIndex] != -1 || SpecialTable[errorIndex + 1] != state) {
                        errorIndex += 2;
                    }
                    while (SpecialTable[errorIndex = errorIndex + 2] >= 0) {
                        if (SpecialTable[errorIndex] == lookahead) break;
                    }
                    // A negative action means accept, so the parse ends with 0.
                    if ((action = SpecialTable[errorIndex + 1]) < 0) { return 0; }
                }
                // A nonzero action here is a rule to reduce. Zero means a syntax error.
                if (action != 0) break;
                // At 3 no token has shifted since the last error: the bad lookahead is discarded,
                // and reaching end of input here stops the parse.
                if (errorRecovery == 3) {
                    if (lookahead == 0) return 1;
                    lookahead = -1;
                    continue;
                }
                if (errorRecovery == 0) {
                    // The syntax error message is only set when the state has token-based actions.
                    action = ActionBase[state];
                    if (action > ShiftLimit && action < TableSize) {
                        Host.ReportError(ResourceLookup.GetString("ErrSyntaxError"));
                    }
                    errorCount++;
                }
                errorRecovery = 3;
                // Unwinds the stacks until some state can shift the error token.
                while (stateTop >= 0) {
                    action = ActionBase[states[stateTop]] + ErrorToken;
                    if (action >= 0 && action < TableSize && CheckTable[TargetTable[action]] == ErrorToken) {
                        state = TargetTable[action];
                        shifted = true;
                        break;
                    }
                    stateTop--;
                    valueTop--;
                }
                if (!shifted) return 1;
                break;
            }
            if (shifted) continue;
            // On a reduction, the rule's length of entries is popped from both stacks. topValue
            // indexes the rule's last symbol, and CurrentValue starts as a copy of its first.
            stateTop = stateTop - RuleLengths[action];
            topValue = valueTop;
            valueTop = valueTop - RuleLengths[action];
            if (values[valueTop + 1] == null) {
                base.CurrentValue = values[valueTop + 1];
            } else {
                base.CurrentValue = (ExprState)values[valueTop + 1].Clone();
            }
            rule = action;
            action = RuleSymbols[action];
            // The goto target is checked against -symbol in CheckTable, else the symbol's default
            // goto is used.
            gotoIndex = GotoBase[action] + states[stateTop] + 1;
            if (gotoIndex >= TableSize || CheckTable[state = TargetTable[gotoIndex]] != -action) {
                state = TargetTable[GotoBase[action]];
            }
            if (Host.HasFailed()) return 0;
            switch (rule) {
                case 41:
                    Host.CurrentFrame.PushScope(0);
                    break;
                // A list of n items reaches Rank n-1 through rules 44 and 45. Rule 42 opens the
                // count with Rank + 1, and rule 43 adds Rank to the count already open.
                case 42:
                    Statements.WriteSpacedOperands(values[topValue - 1].Rank);
                    Host.CurrentFrame.PushScope(values[topValue - 1].Rank + 1);
                    break;
                case 43:
                    Statements.WriteSpacedOperandsIfAny(values[topValue - 1].Rank);
                    Host.CurrentFrame.PushScope(Host.CurrentFrame.PopScope() + values[topValue - 1].Rank);
                    break;
                case 44:
                    base.CurrentValue.Rank = 0;
                    break;
                case 45:
                    base.CurrentValue.Rank = values[topValue - 1].Rank + 1;
                    break;
                case 47:
                    Declarations.MarkAsReferenced(values[topValue]);
                    break;
                case 48:
                    Declarations.MarkAsWritten(values[topValue]);
                    break;
                case 49: Emitter.EmitBinaryOperator('+'); break;
                case 50: Emitter.EmitBinaryOperator('-'); break;
                case 51: Emitter.EmitBinaryOperator('*'); break;
                case 52: Emitter.EmitBinaryOperator('/'); break;
                case 53: Emitter.EmitBinaryOperator('>'); break;
                case 54: Emitter.EmitBinaryOperator('<'); break;
                case 55: Emitter.EmitBinaryOperator('\\'); break;
                case 56: Emitter.EmitBinaryOperator('='); break;
                case 57: Emitter.EmitBinaryOperator('^'); break;
                case 58: Emitter.EmitBinaryOperator('&'); break;
                case 59: Emitter.EmitBinaryOperator('N'); break;
                case 60: Emitter.EmitBinaryOperator('L'); break;
                case 61: Emitter.EmitBinaryOperator('G'); break;
                case 62: Emitter.EmitBinaryOperator('A'); break;
                case 63: Emitter.EmitBinaryOperator('O'); break;
                case 64: Emitter.EmitBinaryOperator('X'); break;
                case 65: Emitter.EmitBinaryOperator('Q'); break;
                case 66: Emitter.EmitBinaryOperator('M'); break;
                case 67: Emitter.EmitBinaryOperator('I'); break;
                case 68: Emitter.EmitBinaryOperator('%'); break;
                case 69:
                    Emitter.EmitBitwiseNot();
                    break;
                case 70:
                    Emitter.EmitNegate();
                    break;
                case 76:
                    Emitter.EmitNumeric(values[topValue]);
                    break;
                case 77:
                    Emitter.EmitString(values[topValue].Text);
                    break;
                case 78:
                    Emitter.EmitBoolean("true");
                    break;
                case 79:
                    Emitter.EmitBoolean("false");
                    break;
                case 80:
                    Emitter.EmitDateTime(values[topValue].Text);
                    break;
                case 81:
                    Emitter.EmitEmptyString();
                    break;
                case 82:
                    Emitter.EmitDbNull();
                    break;
                case 83:
                    Emitter.EmitNull();
                    break;
                case 84:
                    Host.CurrentFrame.PushArgCount(0);
                    break;
                case 85:
                    Host.CurrentFrame.PushArgCount(0);
                    Host.CurrentFrame.PushScope(0);
                    break;
                case 86:
                    Host.CurrentFrame.PushArgCount(Host.CurrentFrame.PopArgCount());
                    break;
                case 87:
                    Host.CurrentFrame.PushArgCount(Host.CurrentFrame.PopArgCount());
                    Host.CurrentFrame.PushScope(0);
                    break;
                case 88:
                    Designators.EmitMemberExpression(values[topValue]);
                    break;
                case 89:
                    Designators.EmitMemberExpression(values[topValue - 2]);
                    break;
                case 90:
                    values[topValue - 1].IsResolved = true;
                    Designators.EmitMemberExpression(values[topValue - 1]);
                    break;
                case 91:
                    Declarations.EmitIdentifierRef(values[topValue].Text, byReference);
                    break;
                case 92:
                    Declarations.EmitIdentifierRef(values[topValue - 2].Text, byReference);
                    break;
                case 100:
                    Declarations.EmitIdentifierRef(values[topValue].Text, false);
                    break;
                case 109:
                    Declarations.EmitIdentifierRef(values[topValue].Text, false);
                    break;
                case 101:
                case 110:
                    Declarations.EmitIdentifierRef(values[topValue - 2].Text, false);
                    break;
                case 93:
                case 111:
                    Statements.TranslateAssignment(values[topValue - 1].Text);
                    break;
                case 96:
                case 97:
                    Statements.TranslateAssignment(values[topValue - 2].Text);
                    break;
                case 98:
                case 99:
                    Designators.TryEmitNestedCall(values[topValue - 2]);
                    break;
                case 102:
                    Statements.ApplyParameterTypes(values[topValue - 1].Text);
                    break;
                case 105:
                    Designators.EmitCallFromStack(values[topValue - 1]);
                    break;
                case 108:
                    Designators.TryEmitNestedCall(values[topValue - 1]);
                    break;
                case 112:
                    Designators.EmitIdentifier(values[topValue]);
                    break;
                case 113:
                case 127:
                    Designators.EmitCallExpression(values[topValue]);
                    break;
                case 114:
                    base.CurrentValue = values[topValue - 1];
                    break;
                case 115:
                    base.CurrentValue = Designators.CreateDotReference();
                    break;
                case 116:
                    base.CurrentValue = values[topValue - 3];
                    break;
                case 117:
                    base.CurrentValue = values[topValue - 2];
                    values[topValue - 2].IsResolved = true;
                    break;
                case 118:
                    Designators.EmitIndexedAssignmentCheck(values[topValue - 2], true);
                    break;
                case 119:
                    Designators.EmitCallOnStack(values[topValue - 3], true);
                    break;
                case 120:
                    Statements.AssignValue(values[topValue - 2], true);
                    break;
                case 122:
                case 125:
                    Declarations.BuiltinCheck(values[topValue - 3].Text);
                    break;
                case 123:
                    Designators.EmitIndexedAssignmentCheck(values[topValue - 2], false);
                    break;
                case 124:
                    Designators.EmitCallOnStack(values[topValue - 3], false);
                    break;
                case 126:
                    Statements.AssignValue(values[topValue - 2], false);
                    break;
                case 128:
                    Designators.EmitNewExpression(values[topValue]);
                    break;
                case 129:
                    Designators.EmitNewExpression(values[topValue - 1]);
                    break;
                case 132:
                    Designators.PushFrame();
                    break;
                case 133:
                    Designators.PopFrame();
                    break;
                case 162:
                    Statements.InferBinaryResultType(values[topValue - 1].Text);
                    break;
                case 163:
                    Statements.InferTernaryResultType(values[topValue - 3].Text);
                    break;
                case 165:
                    base.CurrentValue = values[topValue - 3];
                    break;
                case 166:
                    base.CurrentValue = values[topValue];
                    Declarations.BuiltinCheck(values[topValue].Text);
                    break;
                case 168:
                    Statements.InferTypeOfOperand(values[topValue - 2].Text);
                    break;
                case 211:
                case 223:
                    Statements.NoOperation();
                    break;
                // Procedure, class and property blocks are opened and closed as in the output pass,
                // so that self references and the scopes of names are known before it runs.
                case 212:
                    Declarations.EmitEndSubroutine(true);
                    break;
                case 224:
                    Declarations.EmitEndSubroutine(false);
                    break;
                case 218:
                case 219:
                    Declarations.EmitBeginSubroutine(values[topValue], true);
                    byReference = true;
                    break;
                case 230:
                case 231:
                    Declarations.EmitBeginSubroutine(values[topValue], false);
                    byReference = true;
                    break;
                case 257:
                case 258:
                    byReference = true;
                    break;
                case 215:
                case 216:
                case 227:
                case 228:
                case 260:
                case 261:
                case 262:
                case 266:
                case 269:
                    byReference = false;
                    break;
                // The count opened by rule 85 or 87 is closed together with the parameter list.
                case 217:
                case 229:
                    byReference = false;
                    Host.CurrentFrame.PopScope();
                    break;
                // Select Case is read ahead here: the selector's kind, widened by each Case list, is
                // recorded for the output pass, and End Select passes it on to a selector variable.
                case 239:
                    Statements.BeginSelectStatement();
                    break;
                case 242:
                case 243:
                    Statements.ResolveBlockType();
                    break;
                case 244:
                    Statements.ResolveSelectType();
                    break;
                case 249:
                case 250:
                    Declarations.EmitBeginBlock(values[topValue - 1].Text);
                    break;
                case 251:
                    Declarations.EmitEndBlock();
                    break;
                case 263:
                    Declarations.EmitPropertyAccess(values[topValue].Text, Parser2.TokenGet);
                    break;
                case 265:
                    Declarations.EmitPropertyAccess(values[topValue].Text, Parser2.TokenLet);
                    break;
                case 268:
                    Declarations.EmitPropertyAccess(values[topValue].Text, Parser2.TokenSet);
                    break;
                case 264:
                case 267:
                case 270:
                    Host.Symbols.PopScope();
                    break;
            }
        } catch (Exception ex) {
            Host.ReportError(ex.ToString());
        }
        }
    }
    public void ReportError(string message, string detail, Scanner scanner) {
        System.Console.WriteLine(message + detail);
    }
}
