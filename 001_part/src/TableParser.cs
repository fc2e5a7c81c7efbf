/*
 * Drives a table-driven shift-reduce parse over a token list and, as rules reduce, calls the
 * Statements, Operators, Arithmetic and References helpers and CodeContext to build translated
 * output. The constructor resets the shared ExprState slots and counters, calls Initialize with
 * the converter, attaches a VbLexer built from the items, runs Parse once and then calls Reset.
 * Parse keeps parallel state and value stacks sized by StackSize and reads the static tables to
 * choose a shift, reduce, accept or error for each lookahead. ExecutionScope carries the semantic
 * value being built: it is pushed with every state, refreshed from RuntimeState on each shift, and
 * set from the first right-hand-side value on each reduction before a rule action may replace it.
 */
using System.Collections;
using System;

public class TableParser:TranslationContext
{
    /// <summary>
    /// Flat list read by Parse when DefaultReduce gives -2: a (-1, state) pair marks where a
    /// state's entries begin, then (token, action) pairs follow up to an entry whose token is
    /// negative; that entry's second value is the action used when no token matches.
    /// </summary>
    public static int[] DefaultActionPairs;

    /// <summary>
    /// Target table shared by shifts and gotos: a shift index is ShiftBase[state] plus the token,
    /// and a goto index is GotoBase[nonterminal] plus the exposed state plus one.
    /// </summary>
    public static int[] NextStateTable;

    /// <summary>
    /// Per-state base offset; a value at or below ShiftLimit means the state tries no shift and
    /// goes straight to DefaultReduce.
    /// </summary>
    public static int[] ShiftBase;

    /// <summary>
    /// Per-nonterminal offset into NextStateTable; the entry at the base itself is the fallback
    /// goto target used when the computed slot fails its check.
    /// </summary>
    public static int[] GotoBase;

    /// <summary>
    /// Maps a rule number to the nonterminal it produces, which selects the GotoBase row after a
    /// reduction.
    /// </summary>
    public static int[] RuleNonterminal;

    /// <summary>
    /// Right-hand-side length per rule, popped from both stacks on reduction; for a zero-length
    /// rule nothing is popped.
    /// </summary>
    public static int[] RuleLength;

    /// <summary>
    /// Indexed by the state fetched from NextStateTable, not by the table slot: it holds the token
    /// a shift into that state must match, or the negated nonterminal for a goto, so a slot that
    /// belongs to another row is rejected.
    /// </summary>
    public static int[] TokenCheck;

    /// <summary>
    /// Per-state fallback action: -2 sends the lookup to DefaultActionPairs, 0 is a syntax error,
    /// and any other value is the rule number to reduce.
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
    /// Token number used in recovery: Parse pops states until one has a checked shift on it.
    /// </summary>
    public static int ErrorToken;

    public static int RuleCount;

    /// <summary>
    /// Shift lookups whose index falls outside 0 to TableLength - 1 count as no shift.
    /// </summary>
    public static int TableLength;

    /// <summary>
    /// Capacity of both stacks; a push past index StackSize - 1 ends Parse with result 1.
    /// </summary>
    public static int StackSize;

    public static int SlotHD;

    public static int ShiftLimit;

    public static int SlotJD;

    public static int SlotKD;

    public static int SlotLD;

    public static int SlotMD;

    public static int SlotND;

    public static int SlotOD;

    /// <summary>
    /// Current token number, or -1 when none is held; a negative lexer result is stored as 0, which
    /// Parse treats as end of input.
    /// </summary>
    private int lookahead = -1;

    /// <summary>
    /// Shifts still needed before another syntax error is reported; recovery sets it to 3 and each
    /// ordinary shift lowers it by one.
    /// </summary>
    private int errorRecovery = 0;

    /// <summary>
    /// Number of syntax errors reported through CodeContext during the parse.
    /// </summary>
    private int errorCount = 0;

 /// <summary>
 /// Runs the whole translation at construction. Both ExprState slots and the counters are set
 /// before Initialize, and the lexer is attached before Parse pulls tokens from it. The int
 /// returned by Parse is discarded, and Reset runs once Parse returns, whatever the result.
 /// </summary>
 public TableParser(ArrayList items, PageConverter converter)
 {this.ExecutionScope = new ExprState();
  this.RuntimeState = new ExprState();
  this.errorRecovery = 0;
  this.errorCount = 0;
  this.lookahead = -1;
  this.Initialize(converter);
  VbLexer lexer = new VbLexer(items, true);
  lexer.Attach(this);
  this.Parse(lexer);
  this.Reset();}

 /// <summary>
 /// Loops until accept or CodeContext.HasFailed (both return 0) or until a stack overflow or an
 /// unrecoverable syntax error (both return 1). Each outer pass pushes the current state and value;
 /// the inner loop then either shifts, which restarts the outer pass, or settles on a rule number
 /// that the code after it reduces.
 /// </summary>
 private int Parse(VbLexer lexer)
 {
    int index;
    // Both tops start at -1 so the first push lands at index 0; they move together, and top
    // records valueTop just before a reduction pops it.
    int stackTop = -1;
    int valueTop = -1;
    int top = 0;
    int gotoIndex;
    int production;
    int action;
    int state = 0;
    int token;
    // Kept across reductions: the procedure and parameter rules near the end of the switch set it,
    // and cases 91 and 92 pass it to EmitVariableReference.
    bool byReference = false;
    int[] stateStack = new int[StackSize];
    ExprState[] valueStack = new ExprState[StackSize];

    while (true)
    {
        // An exception in one step is reported through CodeContext.ReportError, and the outer loop
        // then runs again, pushing the current state once more.
        try
        {
            if ((stackTop = stackTop + 1) > StackSize - 1)
            {
                this.ReportError("pcyacc internal stack overflow", "", lexer);
                return 1;
            }
            stateStack[stackTop] = state;
            valueTop = valueTop + 1;
            // A null ExecutionScope is pushed as null; otherwise the pushed value is the one
            // returned by Clone.
            if (ExecutionScope == null)
            {
                valueStack[valueTop] = ExecutionScope;
            }
            else
            {
                valueStack[valueTop] = (ExprState) ExecutionScope.Clone();
            }

            bool restart = false;
            while (true)
            {
                // Shift lookup, for example: with ShiftBase[state] 40 and lookahead 7 the slot is
                // 47; if NextStateTable[47] is 12 and TokenCheck[12] is 7, the parser shifts into
                // state 12, otherwise it falls through to DefaultReduce.
                action = ShiftBase[state];
                if (action > ShiftLimit)
                {
                    // The lexer advances only when no token is held, so a token that fails a shift
                    // stays in place for the DefaultActionPairs lookup and for the states reached
                    // after reductions.
                    if (this.lookahead < 0)
                    {
                        if ((token = lexer.Advance()) >= 0)
                        {
                            this.lookahead = token;
                        }
                        else
                        {
                            this.lookahead = 0;
                        }
                    }
                    action = action + this.lookahead;
                    if (action >= 0 && action < TableLength)
                    {
                        if (TokenCheck[action = NextStateTable[action]] == this.lookahead)
                        {
                            // Consumes the token: lookahead goes back to -1 and the token's value,
                            // taken from RuntimeState, becomes ExecutionScope, which the next
                            // outer pass pushes with the new state.
                            this.lookahead = -1;
                            if (RuntimeState == null)
                            {
                                ExecutionScope = RuntimeState;
                            }
                            else
                            {
                                ExecutionScope = (ExprState) RuntimeState.Clone();
                            }
                            state = action;
                            // Ordinary shifts count down errorRecovery; the shift of the error
                            // token during recovery takes another path and leaves it at 3.
                            if (this.errorRecovery > 0)
                            {
                                this.errorRecovery--;
                            }
                            restart = true;
                            break;
                        }
                    }
                }
                // DefaultActionPairs lookup, for example: for state 5 laid out as -1,5, 3,20,
                // 9,21, then an entry with a negative token and action x, lookahead 9 yields rule
                // 21 and lookahead 4 reaches that negative entry and yields x.
                if ((action = DefaultReduce[state]) == -2)
                {
                    if (this.lookahead < 0)
                    {
                        if ((token = lexer.Advance()) >= 0)
                        {
                            this.lookahead = token;
                        }
                        else
                        {
                            this.lookahead = 0;
                        }
                    }
                    index = 0;
                    // Steps two at a time from index 0 to the (-1, state) marker; the second loop
                    // then moves to each following pair and stops on a matching token or on the
                    // first negative token.
                    while (DefaultActionPairs[index] != -1 || DefaultActionPairs[index + 1] != state)
                    {
                        index += 2;
                    }
                    while (DefaultActionPairs[index += 2] >= 0)
                    {
                        if (DefaultActionPairs[index] == this.lookahead)
                        {
                            break;
                        }
                    }
                    // A negative action is accept, so parsing ends with 0.
                    if ((action = DefaultActionPairs[index + 1]) < 0)
                    {
                        return 0;
                    }
                }
                // Action 0 is the error entry; any other value leaves the inner loop as the rule
                // number to reduce.
                if (action != 0)
                {
                    break;
                }

                bool recovering = false;
                bool reduceNow = false;
                // errorRecovery selects the response: 0 reports a new syntax error and enters
                // recovery, 1 or 2 re-enter recovery without a report because fewer than three
                // shifts have followed the last error, and 3 drops the lookahead instead.
                switch (this.errorRecovery)
                {
                    case 0:
                        CodeContext.ReportError(ResourceLookup.GetString("ErrSyntaxError"));
                        this.errorCount++;
                        recovering = true;
                        break;
                    case 1:
                    case 2:
                        recovering = true;
                        break;
                    case 3:
                        break;
                    default:
                        reduceNow = true;
                        break;
                }
                if (reduceNow)
                {
                    break;
                }
                if (recovering)
                {
                    // Pops state and value together until an exposed state has a checked shift on
                    // ErrorToken; the parser moves into that state and the next outer pass pushes
                    // it. If no state on the stack can shift it, the parse ends with 1.
                    this.errorRecovery = 3;
                    while (stackTop >= 0)
                    {
                        action = ShiftBase[stateStack[stackTop]] + ErrorToken;
                        if (action >= 0 && action < TableLength && TokenCheck[NextStateTable[action]] == ErrorToken)
                        {
                            state = NextStateTable[action];
                            restart = true;
                            break;
                        }
                        stackTop--;
                        valueTop--;
                    }
                    if (restart)
                    {
                        break;
                    }
                    return 1;
                }
                // The offending token is dropped and the same state is retried with the next
                // token; at end of input there is nothing left to drop, so the parse ends with 1.
                if (this.lookahead == 0)
                {
                    return 1;
                }
                this.lookahead = -1;
            }
            // A shift starts a new outer pass; reaching the code below means action holds a rule
            // number to reduce.
            if (restart)
            {
                continue;
            }

            // Pops one entry per right-hand-side symbol, for example with a three-symbol rule and
            // valueTop 10: top keeps 10, valueTop becomes 7, and the rule's values sit at 8, 9 and
            // 10.
            stackTop = stackTop - RuleLength[action];
            top = valueTop;
            valueTop = valueTop - RuleLength[action];
            // The new nonterminal's default value is the first right-hand-side value at valueTop +
            // 1, through Clone unless it is null; a rule action below may replace it.
            if (valueStack[valueTop + 1] == null)
            {
                ExecutionScope = valueStack[valueTop + 1];
            }
            else
            {
                ExecutionScope = (ExprState) valueStack[valueTop + 1].Clone();
            }
            production = action;
            action = RuleNonterminal[action];
            // Goto on the produced nonterminal n from the exposed state s: the slot is GotoBase[n]
            // + s + 1 and is accepted only when TokenCheck of the fetched state equals -n;
            // otherwise the default at NextStateTable[GotoBase[n]] is used.
            gotoIndex = GotoBase[action] + stateStack[stackTop] + 1;
            if (gotoIndex >= TableLength || TokenCheck[state = NextStateTable[gotoIndex]] != -action)
            {
                state = NextStateTable[GotoBase[action]];
            }
            // Stops with 0 before the rule action runs once CodeContext reports failure, the same
            // result as accept.
            if (CodeContext.HasFailed())
            {
                return 0;
            }

            // In the actions, valueStack[top] is the last right-hand-side value and valueStack[top
            // - k] the one k places before it, so top - 3 is the first symbol of a four-symbol
            // rule; rules with no case keep the default value.
            switch (production)
            {
                case 18:
                    CodeContext.Results.Reset();
                    break;
                case 41:
                    CodeContext.Results.PushScope(0);
                    break;
                case 42:
                    // The Rank of the symbol before the last is written as indentation and a scope
                    // one deeper is pushed; case 43 instead adds that Rank to the scope it pops.
                    References.WriteIndentedValue(valueStack[top - 1].Rank);
                    CodeContext.Results.PushScope(valueStack[top - 1].Rank + 1);
                    break;
                case 43:
                    References.WriteIndent(valueStack[top - 1].Rank);
                    CodeContext.Results.PushScope(CodeContext.Results.PopScope() + valueStack[top - 1].Rank);
                    break;
                case 44:
                    // Case 44 sets Rank 0 on the new value and case 45 sets one more than the Rank
                    // of the symbol before the last, so one 44 followed by two 45 reductions that
                    // each build on the previous result gives Rank 2.
                    ExecutionScope.Rank = 0;
                    break;
                case 45:
                    ExecutionScope.Rank = valueStack[top - 1].Rank + 1;
                    break;
                case 47:
                    Arithmetic.MarkUsageRead(valueStack[top]);
                    break;
                case 48:
                    Arithmetic.MarkUsageWrite(valueStack[top]);
                    break;
                case 49:
                    // Cases 49 to 68 each pass one operator character to EmitBinaryOperator; in
                    // bottom-up order the operand rules have already been reduced and their
                    // actions run.
                    Statements.EmitBinaryOperator('+');
                    break;
                case 50:
                    Statements.EmitBinaryOperator('-');
                    break;
                case 51:
                    Statements.EmitBinaryOperator('*');
                    break;
                case 52:
                    Statements.EmitBinaryOperator('/');
                    break;
                case 53:
                    Statements.EmitBinaryOperator('>');
                    break;
                case 54:
                    Statements.EmitBinaryOperator('<');
                    break;
                case 55:
                    Statements.EmitBinaryOperator('\\');
                    break;
                case 56:
                    Statements.EmitBinaryOperator('=');
                    break;
                case 57:
                    Statements.EmitBinaryOperator('^');
                    break;
                case 58:
                    Statements.EmitBinaryOperator('&');
                    break;
                case 59:
                    Statements.EmitBinaryOperator('N');
                    break;
                case 60:
                    Statements.EmitBinaryOperator('L');
                    break;
                case 61:
                    Statements.EmitBinaryOperator('G');
                    break;
                case 62:
                    Statements.EmitBinaryOperator('A');
                    break;
                case 63:
                    Statements.EmitBinaryOperator('O');
                    break;
                case 64:
                    Statements.EmitBinaryOperator('X');
                    break;
                case 65:
                    Statements.EmitBinaryOperator('Q');
                    break;
                case 66:
                    Statements.EmitBinaryOperator('M');
                    break;
                case 67:
                    Statements.EmitBinaryOperator('I');
                    break;
                case 68:
                    Statements.EmitBinaryOperator('%');
                    break;
                case 69:
                    Statements.EmitNot();
                    break;
                case 70:
                    Statements.EmitNegate();
                    break;
                case 76:
                    Statements.EmitValueLiteral(valueStack[top]);
                    break;
                case 77:
                    Statements.EmitStringLiteral(valueStack[top].Text);
                    break;
                case 78:
                    Statements.EmitBooleanLiteral("true");
                    break;
                case 79:
                    Statements.EmitBooleanLiteral("false");
                    break;
                case 80:
                    Statements.EmitDateTime(valueStack[top].Text);
                    break;
                case 81:
                    Statements.EmitEmptyString();
                    break;
                case 82:
                    Statements.EmitDbNull();
                    break;
                case 83:
                    Statements.EmitNothing();
                    break;
                case 84:
                    CodeContext.Results.PushArgCount(0);
                    break;
                case 85:
                    CodeContext.Results.PushArgCount(0);
                    CodeContext.Results.PushScope(0);
                    break;
                case 86:
                    CodeContext.Results.PushArgCount(CodeContext.Results.PopArgCount());
                    break;
                case 87:
                    CodeContext.Results.PushArgCount(CodeContext.Results.PopArgCount());
                    CodeContext.Results.PushScope(0);
                    break;
                case 88:
                    Operators.EmitMemberAccess(valueStack[top]);
                    break;
                case 89:
                    Operators.EmitMemberAccess(valueStack[top - 2]);
                    break;
                case 90:
                    // IsResolved is set on the stack entry itself before EmitMemberAccess receives
                    // it.
                    valueStack[top - 1].IsResolved = true;
                    Operators.EmitMemberAccess(valueStack[top - 1]);
                    break;
                case 91:
                    // Passes whatever byReference the latest setting rule left, while cases 100,
                    // 101, 109 and 110 always pass false.
                    Arithmetic.EmitVariableReference(valueStack[top].Text, byReference);
                    break;
                case 92:
                    Arithmetic.EmitVariableReference(valueStack[top - 2].Text, byReference);
                    break;
                case 93:
                    References.PushNamedValue(valueStack[top - 1].Text);
                    break;
                case 96:
                    References.PushNamedValue(valueStack[top - 2].Text);
                    break;
                case 97:
                    References.PushNamedValue(valueStack[top - 2].Text);
                    break;
                case 98:
                    Operators.EmitGuardedCall(valueStack[top - 2]);
                    break;
                case 99:
                    Operators.EmitGuardedCall(valueStack[top - 2]);
                    break;
                case 100:
                    Arithmetic.EmitVariableReference(valueStack[top].Text, false);
                    break;
                case 101:
                    Arithmetic.EmitVariableReference(valueStack[top - 2].Text, false);
                    break;
                case 102:
                    References.ApplyArgumentTypes(valueStack[top - 1].Text);
                    break;
                case 105:
                    Operators.EmitObjectCall(valueStack[top - 1]);
                    break;
                case 108:
                    Operators.EmitGuardedCall(valueStack[top - 1]);
                    break;
                case 109:
                    Arithmetic.EmitVariableReference(valueStack[top].Text, false);
                    break;
                case 110:
                    Arithmetic.EmitVariableReference(valueStack[top - 2].Text, false);
                    break;
                case 111:
                    References.PushNamedValue(valueStack[top - 1].Text);
                    break;
                case 112:
                    Operators.EmitVariable(valueStack[top]);
                    break;
                case 113:
                    Operators.EmitMemberReference(valueStack[top]);
                    break;
                case 114:
                    // The new value is the stack entry itself rather than a Clone of it; cases
                    // 116, 117, 165 and 166 do the same.
                    ExecutionScope = valueStack[top - 1];
                    break;
                case 115:
                    ExecutionScope = Operators.CreateThisReference();
                    break;
                case 116:
                    ExecutionScope = valueStack[top - 3];
                    break;
                case 117:
                    ExecutionScope = valueStack[top - 2];
                    // Since ExecutionScope and this stack entry are now the same object, marking
                    // IsResolved here marks the new value as well.
                    valueStack[top - 2].IsResolved = true;
                    break;
                case 118:
                    // Cases 118 to 126 pair up by the bool they pass: 118, 119 and 120 use true,
                    // 123, 124 and 126 use false.
                    Operators.EmitBoundSet(valueStack[top - 2], true);
                    break;
                case 119:
                    Operators.EmitBoundAssign(valueStack[top - 3], true);
                    break;
                case 120:
                    References.AssignValue(valueStack[top - 2], true);
                    break;
                case 122:
                    Arithmetic.EmitSymbolUse(valueStack[top - 3].Text);
                    break;
                case 123:
                    Operators.EmitBoundSet(valueStack[top - 2], false);
                    break;
                case 124:
                    Operators.EmitBoundAssign(valueStack[top - 3], false);
                    break;
                case 125:
                    Arithmetic.EmitSymbolUse(valueStack[top - 3].Text);
                    break;
                case 126:
                    References.AssignValue(valueStack[top - 2], false);
                    break;
                case 127:
                    Operators.EmitMemberReference(valueStack[top]);
                    break;
                case 128:
                    Operators.EmitNewObject(valueStack[top]);
                    break;
                case 129:
                    Operators.EmitNewObject(valueStack[top - 1]);
                    break;
                case 132:
                    Operators.BeginWithBlock();
                    break;
                case 133:
                    Operators.EndWithScope();
                    break;
                case 162:
                    References.PushCombinedTypeOfTwo(valueStack[top - 1].Text);
                    break;
                case 163:
                    References.PushCombinedTypeOfThree(valueStack[top - 3].Text);
                    break;
                case 165:
                    ExecutionScope = valueStack[top - 3];
                    break;
                case 166:
                    ExecutionScope = valueStack[top];
                    Arithmetic.EmitSymbolUse(valueStack[top].Text);
                    break;
                case 168:
                    References.ResolveReturnType(valueStack[top - 2].Text);
                    break;
                case 211:
                    References.NoOp();
                    break;
                case 212:
                    // EmitEndSub receives the same flag that cases 218 and 219 pass to
                    // EmitBeginSub; case 224 uses false as cases 230 and 231 do.
                    Arithmetic.EmitEndSub(true);
                    break;
                case 215:
                    byReference = false;
                    break;
                case 216:
                    byReference = false;
                    break;
                case 217:
                    byReference = false;
                    // Cases 217 and 229 clear byReference and also pop a Results scope.
                    CodeContext.Results.PopScope();
                    break;
                case 218:
                    Arithmetic.EmitBeginSub(valueStack[top], true);
                    // Every reduction that calls EmitBeginSub also sets byReference, and later
                    // EmitVariableReference calls pass it on.
                    byReference = true;
                    break;
                case 219:
                    Arithmetic.EmitBeginSub(valueStack[top], true);
                    byReference = true;
                    break;
                case 223:
                    References.NoOp();
                    break;
                case 224:
                    Arithmetic.EmitEndSub(false);
                    break;
                case 227:
                    byReference = false;
                    break;
                case 228:
                    byReference = false;
                    break;
                case 229:
                    byReference = false;
                    CodeContext.Results.PopScope();
                    break;
                case 230:
                    Arithmetic.EmitBeginSub(valueStack[top], false);
                    byReference = true;
                    break;
                case 231:
                    Arithmetic.EmitBeginSub(valueStack[top], false);
                    byReference = true;
                    break;
                case 249:
                    Arithmetic.EmitBeginBlock(valueStack[top - 1].Text);
                    break;
                case 250:
                    Arithmetic.EmitBeginBlock(valueStack[top - 1].Text);
                    break;
                case 251:
                    Arithmetic.EmitEndScope();
                    break;
                case 257:
                    byReference = true;
                    break;
                case 258:
                    byReference = true;
                    break;
                case 260:
                    byReference = false;
                    break;
                case 261:
                    byReference = false;
                    break;
                case 262:
                    byReference = false;
                    break;
                case 263:
                    // Each property kind is emitted with its token number from Parser (Get here,
                    // Let at 265, Set at 268), and cases 264, 267 and 270 pop a Symbols scope.
                    Arithmetic.EmitPropertyAccess(valueStack[top].Text, Parser.TokenGet);
                    break;
                case 264:
                    CodeContext.Symbols.PopScope();
                    break;
                case 265:
                    Arithmetic.EmitPropertyAccess(valueStack[top].Text, Parser.TokenLet);
                    break;
                case 266:
                    byReference = false;
                    break;
                case 267:
                    CodeContext.Symbols.PopScope();
                    break;
                case 268:
                    Arithmetic.EmitPropertyAccess(valueStack[top].Text, Parser.TokenSet);
                    break;
                case 269:
                    byReference = false;
                    break;
                case 270:
                    CodeContext.Symbols.PopScope();
                    break;
            }
        }
        catch (Exception e)
        {
            // The report is the exception's full ToString text; the loop then continues with
            // stackTop already advanced for this pass.
            CodeContext.ReportError(e.ToString());
        }
    }
 }

    /// <summary>
    /// Writes message and detail, joined with nothing between them, to the console; Parse calls it
    /// for stack overflow.
    /// </summary>
    public void ReportError(string message, string detail, VbLexer lexer)
    {System.Console.WriteLine(message+detail);}
}
