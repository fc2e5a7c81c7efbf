using System;
using System.Collections;
/// <summary>
/// Second pass of the C# conversion, a table-driven LALR parser that runs in full inside the
/// constructor. Its reduce actions resolve the names the first pass declared and open and close the
/// scopes of classes, procedures and property accessors. The static tables and symbol codes must be
/// filled in before any instance is created.
/// </summary>
public class ShiftReduceParser : ParserBase {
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
    /// Counts down from 3 after an error. While it is above zero, a new error is not counted again.
    /// </summary>
    int errorRecovery = 0;
    int errorCount = 0;
    public ShiftReduceParser(ArrayList items, PageConverter2 host) {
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
                if (errorRecovery == 0) errorCount++;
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
                case 91:
                case 112:
                case 166:
                case 232:
                    Declarations.EmitBareIdentifier(values[topValue].Text);
                    break;
                case 93:
                    Declarations.EmitBareIdentifier(values[topValue - 1].Text);
                    break;
                case 92:
                case 120:
                case 126:
                case 168:
                    Declarations.EmitBareIdentifier(values[topValue - 2].Text);
                    break;
                case 122:
                case 125:
                case 144:
                case 145:
                case 146:
                case 147:
                    Declarations.EmitBareIdentifier(values[topValue - 3].Text);
                    break;
                // The leading dot of a With member becomes this rule's value as the text ".",
                // which EmitBareIdentifier passes over.
                case 115:
                    base.CurrentValue = values[topValue];
                    values[topValue].Text = ".";
                    break;
                // A class, procedure or property accessor scope is entered by its header and closed
                // by the rule that ends the block.
                case 249:
                case 250:
                    Declarations.EmitVariableRef(values[topValue - 1].Text);
                    break;
                case 218:
                case 219:
                case 230:
                case 231:
                    Declarations.EmitSubroutineRef(values[topValue].Text, false);
                    break;
                case 263:
                    Declarations.EmitPropertySetter(values[topValue].Text, Parser2.TokenGet);
                    break;
                case 265:
                    Declarations.EmitPropertySetter(values[topValue].Text, Parser2.TokenLet);
                    break;
                case 268:
                    Declarations.EmitPropertySetter(values[topValue].Text, Parser2.TokenSet);
                    break;
                case 212:
                case 224:
                case 251:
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
