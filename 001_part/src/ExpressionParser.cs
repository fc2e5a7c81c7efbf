/*
 * Drives a table-driven shift-reduce parse of the token list passed to the constructor. It pulls
 * token codes from a VbLexer and uses the static action, goto and check tables to choose each
 * shift or reduce. A state stack and a parallel stack of ExprState values grow and shrink
 * together. ExecutionScope holds the current symbol's value: it is taken from RuntimeState on a
 * shift and from the first popped value on a reduce. Selected rule numbers trigger declarations on
 * Arithmetic or scope pops on CodeContext.Symbols, and errors are recovered by popping back to a
 * state that can shift ErrorToken.
 */
using System;
using System.Collections;
public class ExpressionParser : TranslationContext {
    /// <summary>
    /// Packed lookup for states whose default action is -2. It holds a (-1, state) header, then
    /// (token, action) pairs, and ends with a pair whose first entry is negative; that pair's
    /// second entry is the fallback action, and a negative fallback means accept.
    /// </summary>
    public static int[] ExpectedPairs;
    /// <summary>
    /// Candidate next state, indexed by ActionBase[state] plus a token code for shifts, or by
    /// GotoBase plus a state for gotos. An entry counts only when CheckOwner at the resulting state
    /// matches.
    /// </summary>
    public static int[] ShiftTargets;
    /// <summary>
    /// Per-state offset into ShiftTargets. A value not above ShiftLimit means the state has no
    /// shift entries and goes straight to its default action.
    /// </summary>
    public static int[] ActionBase;
    /// <summary>
    /// Per-nonterminal offset into ShiftTargets for gotos; ShiftTargets[GotoBase[goal]] itself is
    /// the fallback goto target.
    /// </summary>
    public static int[] GotoBase;
    /// <summary>
    /// Maps a rule number to the nonterminal it produces, which selects the goto after a reduction.
    /// </summary>
    public static int[] RuleNonterminal;
    /// <summary>
    /// Number of right-hand-side symbols per rule, which is how many entries both stacks lose on a
    /// reduce.
    /// </summary>
    public static int[] RuleLength;
    /// <summary>
    /// Ownership check for ShiftTargets entries: a token code for shift targets, or the negated
    /// nonterminal for goto targets. A mismatch means the entry belongs to a different state.
    /// </summary>
    public static int[] CheckOwner;
    /// <summary>
    /// Per-state default action: a rule number to reduce by, 0 for a syntax error, or -2 to search
    /// ExpectedPairs with the lookahead.
    /// </summary>
    public static int[] DefaultReduce;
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
    /// Token code shifted during error recovery; popping stops at the first state that can shift
    /// it.
    /// </summary>
    public static int ErrorToken;
    public static int RuleCount;
    /// <summary>
    /// Exclusive upper bound for computed indices into ShiftTargets; an index at or past it counts
    /// as no match.
    /// </summary>
    public static int TableLength;
    /// <summary>
    /// Capacity of both parse stacks; pushing past it prints an overflow message and the parse
    /// returns 1.
    /// </summary>
    public static int StackDepth;
    public static int ParseConstantHD;
    /// <summary>
    /// ActionBase must exceed this for a state to try shifting the lookahead.
    /// </summary>
    public static int ShiftLimit;
    public static int ParseConstantJD;
    public static int ParseConstantKD;
    public static int ParseConstantLD;
    public static int ParseConstantMD;
    public static int ParseConstantND;
    public static int ParseConstantOD;
    /// <summary>
    /// Current token code: -1 means no token is held and the next must be fetched, and 0 stands for
    /// end of input.
    /// </summary>
    private int lookahead = -1;
    /// <summary>
    /// Error recovery countdown. It is set to 3 on an error and drops by one per shifted token;
    /// while it is 3, a further error discards tokens instead of reporting again.
    /// </summary>
    private int errorFlag = 0;
    /// <summary>
    /// Counts only errors found while errorFlag was 0, so errors inside a recovery window are not
    /// counted.
    /// </summary>
    private int errorCount = 0;
    public ExpressionParser(ArrayList tokens, PageConverter converter) {
        // Both values start non-null, so the first push and the first shift go through Clone
        // rather than copying null.
        this.RuntimeState = new ExprState();
        this.ExecutionScope = new ExprState();
        this.errorFlag = 0;
        this.errorCount = 0;
        this.lookahead = -1;
        this.Initialize(converter);
        VbLexer lexer = new VbLexer(tokens, true);
        lexer.Attach(this);
        this.Parse(lexer);
        lexer = null;
        this.Reset();
    }
    /// <summary>
    /// Returns 0 on accept or when the code context reports open, and 1 on overflow or an
    /// unrecoverable error. Any exception inside a step is recorded through ReportError, and the loop
    /// goes on.
    /// </summary>
    private int Parse(VbLexer lexer) {
        int pairIndex = 0;
        int stateTop = -1;
        int valueTop = -1;
        int valueBase = 0;
        int rule, goal, next, action;
        int state = 0;
        bool hasModifier = false;
        // stateStack[i] and valueStack[i] describe the same grammar symbol; stateTop and valueTop
        // move in step.
        int[] stateStack = new int[StackDepth];
        ExprState[] valueStack = new ExprState[StackDepth];
        while (true) {
            try {
                // Each pass of the outer loop pushes the current state, whether it came from a
                // shift, a goto or error recovery.
                if ((++stateTop) > (StackDepth - 1)) {
                    this.ReportError("pcyacc internal stack overflow", "", lexer);
                    return 1;
                }
                stateStack[stateTop] = state;
                ++valueTop;
                // The value pushed with the state is ExecutionScope as left by the last shift or
                // reduce.
                if (this.ExecutionScope == null) {
                    valueStack[valueTop] = this.ExecutionScope;
                } else {
                    valueStack[valueTop] = (ExprState)this.ExecutionScope.Clone();
                }
                bool shifted = false;
                while (true) {
                    action = ActionBase[state];
                    if (action > ShiftLimit) {
                        // The lookahead is fetched only when a state needs it, and a negative
                        // return from Advance becomes 0, the end-of-input code.
                        if (this.lookahead < 0) {
                            this.lookahead = lexer.Advance();
                            if (this.lookahead < 0) {
                                this.lookahead = 0;
                            }
                        }
                        action += this.lookahead;
                        // Example: ActionBase[state] = 100 and lookahead 7 give index 107. The
                        // shift happens only if CheckOwner[ShiftTargets[107]] equals 7; otherwise
                        // the state's default action decides.
                        if (action >= 0 && action < TableLength && CheckOwner[action = ShiftTargets[action]] == this.lookahead) {
                            this.lookahead = -1;
                            // On a shift the lookahead is consumed, and the token's value is taken
                            // from RuntimeState into ExecutionScope.
                            if (this.RuntimeState == null) {
                                this.ExecutionScope = this.RuntimeState;
                            } else {
                                this.ExecutionScope = (ExprState)this.RuntimeState.Clone();
                            }
                            state = action;
                            // Three shifts after an error bring errorFlag back to 0, which turns
                            // error reporting on again.
                            if (this.errorFlag > 0) {
                                --this.errorFlag;
                            }
                            shifted = true;
                            break;
                        }
                    }
                    if ((action = DefaultReduce[state]) == -2) {
                        if (this.lookahead < 0) {
                            this.lookahead = lexer.Advance();
                            if (this.lookahead < 0) {
                                this.lookahead = 0;
                            }
                        }
                        // Finds the (-1, state) header for this state; the scan relies on such a
                        // header existing in the table.
                        for (pairIndex = 0; ExpectedPairs[pairIndex] != -1 || ExpectedPairs[pairIndex + 1] != state; pairIndex += 2) {
                        }
                        // Walks the (token, action) pairs until the lookahead matches or the
                        // negative terminator is reached; the terminator's partner is the fallback
                        // action.
                        for (pairIndex += 2; ExpectedPairs[pairIndex] >= 0; pairIndex += 2) {
                            if (ExpectedPairs[pairIndex] == this.lookahead) {
                                break;
                            }
                        }
                        // A negative action found here means accept, and the parse ends with 0.
                        if ((action = ExpectedPairs[pairIndex + 1]) < 0) {
                            return 0;
                        }
                    }
                    // Any nonzero action is the rule number to reduce by; 0 falls through to error
                    // handling.
                    if (action != 0) {
                        break;
                    }
                    // Already recovering: at end of input the parse gives up with 1; otherwise the
                    // token is discarded and the same state is tried again.
                    if (this.errorFlag == 3) {
                        if (this.lookahead == 0) {
                            return 1;
                        }
                        this.lookahead = -1;
                        continue;
                    }
                    if (this.errorFlag < 0 || this.errorFlag > 3) {
                        break;
                    }
                    // Only a fresh error, outside a recovery window, is counted. It also marks the
                    // code context failed when the state has shift entries.
                    if (this.errorFlag == 0) {
                        action = ActionBase[state];
                        if (action > ShiftLimit && action < TableLength) {
                            this.CodeContext.MarkFailed();
                        }
                        ++this.errorCount;
                    }
                    this.errorFlag = 3;
                    // The stacks are popped until a state can shift the error token ErrorToken.
                    // If no state can, the parse fails.
                    while (stateTop >= 0) {
                        // Example: if the state at stateTop 3 can shift ErrorToken while those at
                        // 4 and 5 cannot, the stacks drop to 3. The error state is then pushed
                        // above it on the next pass.
                        action = ActionBase[stateStack[stateTop]] + ErrorToken;
                        if (action >= 0 && action < TableLength && CheckOwner[ShiftTargets[action]] == ErrorToken) {
                            state = ShiftTargets[action];
                            shifted = true;
                            break;
                        }
                        --stateTop;
                        --valueTop;
                    }
                    if (shifted) {
                        break;
                    }
                    return 1;
                }
                if (shifted) {
                    continue;
                }
                // A reduction pops RuleLength entries from both stacks. valueBase still points at
                // the old top, so valueBase, valueBase-1 and so on address the rule's
                // right-hand-side values from last to first.
                stateTop -= RuleLength[action];
                valueBase = valueTop;
                valueTop -= RuleLength[action];
                // The new symbol's value defaults to the first right-hand-side value. Example:
                // length 3 and valueTop 10 give valueBase 10 and valueTop 7, and the value is read
                // from index 8, which is also valueBase-2.
                if (valueStack[valueTop + 1] == null) {
                    this.ExecutionScope = valueStack[valueTop + 1];
                } else {
                    this.ExecutionScope = (ExprState)valueStack[valueTop + 1].Clone();
                }
                rule = action;
                goal = RuleNonterminal[action];
                // Goto lookup offset by the exposed state plus one. It is accepted when CheckOwner
                // holds -goal; otherwise the nonterminal's fallback target is used.
                next = GotoBase[goal] + stateStack[stateTop] + 1;
                if (next >= TableLength || CheckOwner[state = ShiftTargets[next]] != -goal) {
                    state = ShiftTargets[GotoBase[goal]];
                }
                // Once the context reports failure, no further semantic actions run and Parse
                // returns 0.
                if (this.CodeContext.HasFailed()) {
                    return 0;
                }
                // Semantic actions keyed by rule number; a rule not listed only performs the goto.
                switch (rule) {
                case 40: {
                    this.Arithmetic.EnableOptionExplicit();
                } break;
                case 91: {
                    this.Arithmetic.DeclareSharedConst(valueStack[valueBase].Text, hasModifier);
                } break;
                case 138: {
                    // The offset from valueBase selects which right-hand-side symbol holds the
                    // name. These variants read the last, the third-from-last or the
                    // fourth-from-last value.
                    this.Arithmetic.DeclareVariable(valueStack[valueBase].Text);
                } break;
                case 139: {
                    this.Arithmetic.DeclareVariable(valueStack[valueBase - 2].Text);
                } break;
                case 140: {
                    this.Arithmetic.DeclareVariable(valueStack[valueBase - 3].Text);
                } break;
                case 141: {
                    this.Arithmetic.DeclareVariable(valueStack[valueBase].Text);
                } break;
                case 142: {
                    this.Arithmetic.DeclareVariable(valueStack[valueBase - 2].Text);
                } break;
                case 143: {
                    this.Arithmetic.DeclareVariable(valueStack[valueBase - 3].Text);
                } break;
                case 155: {
                    this.Arithmetic.DeclareArray(valueStack[valueBase - 2].Text);
                } break;
                case 156: {
                    this.Arithmetic.DeclareArray(valueStack[valueBase - 2].Text);
                } break;
                // Rules 212, 224, 251, 264, 267 and 270 only pop a scope from CodeContext.Symbols.
                case 212: {
                    this.CodeContext.Symbols.PopScope();
                } break;
                // hasModifier carries the state of the last declaration item into DeclareSharedConst in rule 91.
                // Each variant sets or clears it.
                case 215: {
                    hasModifier = false;
                } break;
                case 216: {
                    hasModifier = false;
                } break;
                case 217: {
                    hasModifier = false;
                } break;
                case 218: {
                    this.Arithmetic.DeclareClassMember(valueStack[valueBase].Text, true);
                    hasModifier = true;
                } break;
                case 219: {
                    this.Arithmetic.DeclareClassMember(valueStack[valueBase].Text, true);
                    hasModifier = true;
                } break;
                case 224: {
                    this.CodeContext.Symbols.PopScope();
                } break;
                case 227: {
                    hasModifier = false;
                } break;
                case 228: {
                    hasModifier = false;
                } break;
                case 229: {
                    hasModifier = false;
                } break;
                case 230: {
                    this.Arithmetic.DeclareClassMember(valueStack[valueBase].Text, false);
                    hasModifier = true;
                } break;
                case 231: {
                    this.Arithmetic.DeclareClassMember(valueStack[valueBase].Text, false);
                    hasModifier = true;
                } break;
                case 249: {
                    this.Arithmetic.DeclareMe(valueStack[valueBase - 1].Text);
                } break;
                case 250: {
                    this.Arithmetic.DeclareMe(valueStack[valueBase - 1].Text);
                } break;
                case 251: {
                    this.CodeContext.Symbols.PopScope();
                } break;
                case 260: {
                    hasModifier = false;
                } break;
                case 261: {
                    hasModifier = false;
                } break;
                case 262: {
                    hasModifier = false;
                } break;
                case 263: {
                    // Property declarations pass Parser's Get, Let or Set token code to tell the
                    // accessor kinds apart.
                    this.Arithmetic.DeclareProperty(valueStack[valueBase].Text, Parser.TokenGet);
                    hasModifier = true;
                } break;
                case 264: {
                    this.CodeContext.Symbols.PopScope();
                } break;
                case 265: {
                    this.Arithmetic.DeclareProperty(valueStack[valueBase].Text, Parser.TokenLet);
                    hasModifier = true;
                } break;
                case 266: {
                    hasModifier = false;
                } break;
                case 267: {
                    this.CodeContext.Symbols.PopScope();
                } break;
                case 268: {
                    this.Arithmetic.DeclareProperty(valueStack[valueBase].Text, Parser.TokenSet);
                    hasModifier = true;
                } break;
                case 269: {
                    hasModifier = false;
                } break;
                case 270: {
                    this.CodeContext.Symbols.PopScope();
                } break;
                }
            }
            catch (Exception ex) {
                this.CodeContext.ReportError(ex.ToString());
            }
        }
    }
    /// <summary>
    /// Prints message and detail joined with no separator to standard output.
    /// </summary>
    public void ReportError(string message, string detail, VbLexer lexer) {
        Console.WriteLine(message + detail);
    }
}
