/*
 * Runs a table-driven LR parse over a token list and, on selected grammar reductions, records
 * declarations through Declarations and closes symbol scopes on Host.Symbols. The static arrays
 * hold the packed parse tables, and the static ints hold token and symbol codes. The constructor
 * sets up the shared CurrentValue and RootValue slots, calls Initialize, wraps the tokens in a
 * Scanner attached to this parser, runs Parse to its end, and then calls ResetFields. Parse keeps
 * parallel state and value stacks: each push stores a copy of CurrentValue, and each reduction
 * pops a rule's length off both stacks before running that rule's action.
 */
using System;
using System.Collections;
public class ParserTables : ParserBase {
    /// <summary>
    /// Packed tables read by Parse. ActionBase gives a state's offset into TargetTable. CheckTable
    /// confirms that an entry belongs to the expected token, or, when negated, to the expected
    /// nonterminal. DefaultActions holds a state's fallback rule, where -2 means look in
    /// SpecialTable. GotoBase gives a nonterminal's offset for gotos. RuleSymbols and RuleLengths
    /// give each rule's left-hand symbol and the number of stack entries it pops.
    /// </summary>
    public static int[] SpecialTable;
    public static int[] TargetTable;
    public static int[] ActionBase;
    public static int[] GotoBase;
    public static int[] RuleSymbols;
    public static int[] RuleLengths;
    public static int[] CheckTable;
    public static int[] DefaultActions;
    /// <summary>
    /// Token codes from the scanner; Parse matches the lookahead code against CheckTable entries.
    /// </summary>
    public static int TokenAnd;
    public static int TokenByref;
    public static int TokenByval;
    public static int TokenCall;
    public static int TokenCase;
    public static int TokenConst;
    public static int TokenDim;
    public static int TokenDo;
    public static int TokenEach;
    public static int TokenElse;
    public static int TokenElseif;
    public static int TokenEq;
    public static int TokenEqv;
    public static int TokenExit;
    public static int TokenFor;
    public static int TokenFunction;
    public static int TokenGe;
    public static int TokenGoto;
    public static int TokenMarker;
    public static int TokenIf;
    public static int TokenImp;
    public static int TokenIn;
    public static int TokenIs;
    public static int TokenLe;
    public static int TokenLoop;
    public static int TokenMod;
    public static int TokenNe;
    public static int TokenNext;
    public static int TokenNot;
    public static int TokenOn;
    public static int TokenOption;
    public static int TokenOr;
    public static int TokenPreserve;
    public static int TokenPrivate;
    public static int TokenPublic;
    public static int TokenRandomize;
    public static int TokenRedim;
    public static int TokenRem;
    public static int TokenResume;
    public static int TokenSelect;
    public static int TokenSet;
    public static int TokenStep;
    public static int TokenSub;
    public static int TokenThen;
    public static int TokenTo;
    public static int TokenUntil;
    public static int TokenWend;
    public static int TokenWhile;
    public static int TokenXor;
    public static int TokenIdent;
    public static int TokenNumber;
    public static int TokenTrue;
    public static int TokenFalse;
    public static int TokenNothing;
    public static int TokenNull;
    public static int TokenEmpty;
    public static int TokenString;
    public static int TokenClass;
    public static int TokenNew;
    public static int TokenWith;
    public static int TokenGet;
    public static int TokenLet;
    public static int TokenProperty;
    public static int TokenWithdot;
    public static int TokenDefault;
    public static int TokenReserved;
    public static int TokenDate;
    public static int TokenEnd;
    public static int TokenErase;
    public static int TokenExplicit;
    /// <summary>
    /// Code of the error pseudo-token; recovery pops states until one of them can shift it.
    /// </summary>
    public static int ErrorToken;
    public static int RuleCount;
    /// <summary>
    /// Upper bound for indexes into TargetTable; a computed index at or past it counts as no entry.
    /// </summary>
    public static int TableSize;
    /// <summary>
    /// Size of both parse stacks; a push past StackDepth - 1 ends Parse with 1.
    /// </summary>
    public static int StackDepth;
    public static int SymbolCodeHD;
    /// <summary>
    /// States whose ActionBase exceeds ShiftLimit have token-indexed shift entries; all other
    /// states go straight to their default action.
    /// </summary>
    public static int ShiftLimit;
    public static int SymbolCodeJD;
    public static int SymbolCodeKD;
    public static int SymbolCodeLD;
    public static int SymbolCodeMD;
    public static int SymbolCodeND;
    public static int SymbolCodeOD;
    /// <summary>
    /// lookahead is -1 when no token is buffered and 0 at end of input, because negative scanner
    /// codes are mapped to 0. errorRecovery is set to 3 after a syntax error and drops by one on
    /// each shift; while it is above 0, new errors are not reported.
    /// </summary>
    int lookahead = -1;
    int errorRecovery = 0;
    int errorCount = 0;
    /// <summary>
    /// The whole parse happens inside the constructor, and the return code of Parse is not kept, so
    /// the outcome shows only through reports made via Host and the console.
    /// </summary>
    public ParserTables(ArrayList tokens, PageConverter2 converter) {
        base.CurrentValue = new ExprState();
        base.RootValue = new ExprState();
        errorRecovery = 0;
        errorCount = 0;
        lookahead = -1;
        Initialize(converter);
        Scanner scanner = new Scanner(tokens, true);
        scanner.Attach(this);
        Parse(scanner);
        scanner = null;
        ResetFields();
    }
    /// <summary>
    /// Returns 0 on accept or when Host reports failure, and 1 on stack overflow or a syntax error
    /// that cannot be recovered. Each outer iteration pushes the current state and a copy of
    /// CurrentValue; the inner loop then picks a shift, a reduce or an error step.
    /// </summary>
    private int Parse(Scanner scanner) {
        int errorIndex = 0;
        int stateTop = -1;
        int valueTop = -1;
        int topValue = 0;
        int gotoIndex;
        int rule;
        int action;
        int token;
        int state = 0;
        bool declarationFlag = false;
        int[] states = new int[StackDepth];
        ExprState[] values = new ExprState[StackDepth];
        while (true) {
        try {
            // stateTop is advanced before the check, so the stacks hold at most StackDepth
            // entries: with StackDepth 150, the 151st push returns 1.
            if ((stateTop = stateTop + 1) > StackDepth - 1) {
                ReportError("pcyacc internal stack overflow", "", scanner);
                return 1;
            }
            states[stateTop] = state;
            valueTop++;
            // Values are cloned on push, so later changes to CurrentValue leave stacked entries
            // untouched; a null value is stored as it is.
            if (base.CurrentValue == null) {
                values[valueTop] = base.CurrentValue;
            } else {
                values[valueTop] = (ExprState)base.CurrentValue.Clone();
            }
            bool shifted = false;
            while (true) {
                action = ActionBase[state];
                // Shift lookup. The token is read only when it is needed, and ActionBase +
                // lookahead indexes TargetTable. The shift is taken only if CheckTable at the
                // target state equals the lookahead, so a base of 100 with token 7 checks
                // TargetTable[107].
                if (action > ShiftLimit) {
                    if (lookahead < 0) {
                        lookahead = token = scanner.NextToken();
                        if (token < 0) lookahead = 0;
                    }
                    action = action + lookahead;
                    if (action >= 0 && action < TableSize) {
                        if (CheckTable[action = TargetTable[action]] == lookahead) {
                            // Consuming the token clears lookahead, and CurrentValue becomes a
                            // fresh clone of RootValue for the next symbol.
                            lookahead = -1;
                            if (base.RootValue == null) {
                                base.CurrentValue = base.RootValue;
                            } else {
                                base.CurrentValue = (ExprState)base.RootValue.Clone();
                            }
                            state = action;
                            if (this.errorRecovery > 0) {
                                errorRecovery--;
                            }
                            shifted = true;
                            break;
                        }
                    }
                }
                // -2 means the action depends on the lookahead and is listed in SpecialTable.
                // Entries are pairs: a (-1, state) header, followed by (token, action) pairs that
                // end at a negative token, and that final pair's action is the default. A negative
                // action there means accept, and Parse returns 0.
                if ((action = DefaultActions[state]) == -2) {
                    if (lookahead < 0) {
                        lookahead = token = scanner.NextToken();
                        if (token < 0) lookahead = 0;
                    }

                    errorIndex = 0;
                    while (SpecialTable[errorIndex] != -1 || SpecialTable[errorIndex + 1] != state) {
                        errorIndex += 2;
                    }
                    while (SpecialTable[errorIndex = errorIndex + 2] >= 0) {
                        if (SpecialTable[errorIndex] == lookahead) break;
                    }
                    if ((action = SpecialTable[errorIndex + 1]) < 0) { return 0; }
                }
                // A nonzero action is the number of a rule to reduce; 0 is a syntax error, handled
                // according to the current errorRecovery level.
                if (action != 0) break;
                switch (errorRecovery) {
                    // On a first error, a report is made only if the state has token shift
                    // entries. States are then popped until one can shift ErrorToken, and parsing
                    // continues from there; if the stack empties, Parse returns 1.
                    case 0:
                        action = ActionBase[state];
                        if (action > ShiftLimit && action < TableSize) {
                            Host.ReportError(ResourceLookup.GetString("ErrSyntaxError"));
                        }
                        errorCount++;
                        errorRecovery = 3;
                        while (stateTop >= 0) {
                            action = ActionBase[states[stateTop]] + ErrorToken;
                            if (action >= 0 && action < TableSize && CheckTable[TargetTable[action]] == ErrorToken) {
                                state = TargetTable[action];
                                shifted = true;
                                break;
                            }
                            action = ActionBase[states[stateTop]];
                            stateTop--;
                            valueTop--;
                        }
                        if (!shifted) return 1;
                        break;
                    // Errors during recovery are not reported, and the recovery count goes back to
                    // 3.
                    case 1:
                    case 2:
                        errorRecovery = 3;
                        while (stateTop >= 0) {
                            action = ActionBase[states[stateTop]] + ErrorToken;
                            if (action >= 0 && action < TableSize && CheckTable[TargetTable[action]] == ErrorToken) {
                                state = TargetTable[action];
                                shifted = true;
                                break;
                            }
                            action = ActionBase[states[stateTop]];
                            stateTop--;
                            valueTop--;
                        }
                        if (!shifted) return 1;
                        break;
                    // Discards the offending lookahead and retries in the same state, unless the
                    // lookahead is end of input.
                    case 3:
                        if (lookahead == 0) return 1;
                        lookahead = -1;
                        break;
                }
                if (shifted) break;
            }
            if (shifted) continue;
            // Reduce: pops the rule's length off both stacks. topValue keeps the index of the
            // rule's last symbol, so values[topValue - k] is the value k symbols before it.
            // CurrentValue starts as a copy of the first symbol's value: a rule of length 3 with
            // valueTop 10 leaves valueTop at 7 and copies values[8].
            stateTop = stateTop - RuleLengths[action];
            topValue = valueTop;
            valueTop = valueTop - RuleLengths[action];
            if (values[valueTop + 1] == null) {
                base.CurrentValue = values[valueTop + 1];
            } else {
                base.CurrentValue = (ExprState)values[valueTop + 1].Clone();
            }
            {
                rule = action;
                action = RuleSymbols[action];
                // Goto: GotoBase of the rule's nonterminal plus the uncovered state plus 1 indexes
                // TargetTable. The entry is accepted when CheckTable holds the negated nonterminal
                // code; otherwise the nonterminal's default target at TargetTable[GotoBase] is
                // used.
                gotoIndex = GotoBase[action] + states[stateTop] + 1;
                if (gotoIndex >= TableSize || CheckTable[state = TargetTable[gotoIndex]] != -action) {
                    state = TargetTable[GotoBase[action]];
                }
                // Rule actions are skipped once Host reports failure, and Parse returns 0, the
                // same code as on success.
                if (Host.HasFailed()) return 0;
                // Semantic actions by rule number; the offset from topValue picks the symbol whose
                // Text names the declared item. declarationFlag is set by the procedure and
                // property declarations and cleared by rules 215-217, 227-229, 260-262, 266 and
                // 269. Rule 91 passes it to DeclareDefaultInstance. Scopes are popped on rules
                // 212, 224, 251 and 259.
                switch(rule)
                {
				  case 40:
				    Declarations.EnableOptionExplicit();
				    break;
				  case 91:
				    Declarations.DeclareDefaultInstance(values[topValue].Text, declarationFlag);
				    break;
				  case 138:
				    Declarations.DeclareHiddenVariable(values[topValue].Text);
				    break;
				  case 139:
				    Declarations.DeclareHiddenVariable(values[topValue - 2].Text);
				    break;
				  case 140:
				    Declarations.DeclareHiddenVariable(values[topValue - 3].Text);
				    break;
				  case 141:
				    Declarations.DeclareHiddenVariable(values[topValue].Text);
				    break;
				  case 142:
				    Declarations.DeclareHiddenVariable(values[topValue - 2].Text);
				    break;
				  case 143:
				    Declarations.DeclareHiddenVariable(values[topValue - 3].Text);
				    break;
				  case 155:
				    Declarations.DeclareArrayField(values[topValue - 2].Text);
				    break;
				  case 156:
				    Declarations.DeclareArrayField(values[topValue - 2].Text);
				    break;
				  case 168:
				  case 194:
				    break;
				  case 212:
                    Host.Symbols.PopScope();
				    break;
				  case 213:
				  case 214:
				    break;
				  case 215:
				    declarationFlag = false;
				    break;
				  case 216:
				    declarationFlag = false;
				    break;
				  case 217:
				    declarationFlag = false;
				    break;
				  case 218:
				    Declarations.DeclareProcedure(values[topValue].Text, true);
				    declarationFlag = true;
				    break;
				  case 219:
				    Declarations.DeclareProcedure(values[topValue].Text, true);
				    declarationFlag = true;
				    break;
				  case 220:
				  case 221:
				  case 222:
				  case 223:
				    break;
				  case 224:
                    Host.Symbols.PopScope();
				    break;
				  case 225:
				  case 226:
				    break;
				  case 227:
				    declarationFlag = false;
				    break;
				  case 228:
				    declarationFlag = false;
				    break;
				  case 229:
				    declarationFlag = false;
				    break;
				  case 230:
				    Declarations.DeclareProcedure(values[topValue].Text, false);
				    declarationFlag = true;
				    break;
				  case 231:
				    Declarations.DeclareProcedure(values[topValue].Text, false);
				    declarationFlag = true;
				    break;
				  case 249:
				    Declarations.DeclareClassInstance(values[topValue - 1].Text);
				    break;
				  case 250:
				    Declarations.DeclareClassInstance(values[topValue - 1].Text);
				    break;
				  case 251:
                    Host.Symbols.PopScope();
				    break;
				  case 252:
				  case 253:
				  case 254:
				  case 255:
				  case 256:
				  case 257:
				  case 258:
				    break;
				  case 259:
				    Host.Symbols.PopScope();
				    break;
				  case 260:
				    declarationFlag = false;
				    break;
				  case 261:
				    declarationFlag = false;
				    break;
				  case 262:
				    declarationFlag = false;
				    break;
				  case 263:
				    Declarations.DeclareProperty(values[topValue].Text, Parser2.TokenGet);
				    declarationFlag = true;
				    break;
				  case 264:
				    break;
				  case 265:
				    Declarations.DeclareProperty(values[topValue].Text, Parser2.TokenLet);
				    declarationFlag = true;
				    break;
				  case 266:
				    declarationFlag = false;
				    break;
				  case 267:
				    break;
				  case 268:
				    Declarations.DeclareProperty(values[topValue].Text, Parser2.TokenSet);
				    declarationFlag = true;
				    break;
				  case 269:
				    declarationFlag = false;
				    break;
				  case 270:
				  case 271:
				  case 272:
				  case 273:
				    break;
				}
			 }
			} catch(Exception ex) {
			    // Any exception from a step is reported through Host, and the loop keeps running
			    // with the stacks as they are.
			    Host.ReportError(ex.ToString());
			}
		}
    }
    /// <summary>
    /// Writes the message and detail to the console with no separator between them.
    /// </summary>
    public void ReportError(string message, string detail, Scanner scanner) {
        System.Console.WriteLine(message + detail);
    }
}
