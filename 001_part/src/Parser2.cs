/*
 * Turns a list of tokens into emitted output by running a table-driven LR parse. The constructor
 * builds the helper objects, attaches a Scanner to this parser, runs Parse to completion and then
 * clears every shared field. Parse keeps a state stack and a parallel stack of ExprState values.
 * It shifts or reduces by reading the static tables, and on each reduction it runs that rule's
 * action. The actions call the Statements, Emitter, Designators and Declarations helpers and
 * Host.CurrentFrame to write output. Between reductions, they pass data through CurrentValue, the
 * modifiers and inProcedure locals, and the value stack.
 */
using System;
using System.Collections;
public class Parser2: ParserBase
{
    /// <summary>
    /// Holds pairs of ints. A header pair (-1, state) opens the list for one state. After it come
    /// (token, action) pairs, ended by a pair whose first value is negative. The second value of
    /// that end pair is the action used when no listed token matches. A negative action means
    /// accept.
    /// </summary>
    public static int[] ExceptionTable;
    /// <summary>
    /// Packed array of target states, shared by shifts and gotos. It is indexed by a row or goto
    /// base plus an offset.
    /// </summary>
    public static int[] NextTable;
    /// <summary>
    /// One base offset per state into NextTable. A state's shift for a token is read at base +
    /// token. The same base + ErrorToken is used to find a state that can shift the error token.
    /// </summary>
    public static int[] RowBaseTable;
    /// <summary>
    /// One base per left-hand-side symbol. The goto after a reduction is read at base + exposed
    /// state + 1. The entry at the base itself is the fallback target.
    /// </summary>
    public static int[] GotoBaseTable;
    /// <summary>
    /// Maps a rule number to the index of its left-hand-side symbol, which is then used with
    /// GotoBaseTable.
    /// </summary>
    public static int[] RuleLhsTable;
    /// <summary>
    /// Number of right-hand-side symbols of each rule. It is how many entries a reduction pops from
    /// both stacks.
    /// </summary>
    public static int[] RuleLengthTable;
    /// <summary>
    /// Indexed by a target state, not by table position. A shift into a state is valid only when
    /// the entry equals the lookahead token. A goto is valid only when the entry equals the negated
    /// left-hand-side index. This is how entries packed by different rows are told apart.
    /// </summary>
    public static int[] CheckTable;
    /// <summary>
    /// Per-state action when no shift applies. The value 0 means a syntax error, -2 means look the
    /// lookahead up in ExceptionTable, and any other value is the rule number to reduce.
    /// </summary>
    public static int[] DefaultActionTable;
    /// <summary>
    /// Token numbers. In this file they are also used as values of the modifiers local
    /// (TokenPreserve, TokenDim, TokenPublic, TokenDefault, TokenPrivate) and as the property
    /// access kind (TokenGet, TokenLet, TokenSet) passed to Declarations.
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
    /// Token number of the error symbol that error recovery tries to shift in some state on the
    /// stack.
    /// </summary>
    public static int ErrorToken;
    public static int RuleCount;
    /// <summary>
    /// Upper bound, exclusive, for any index computed into NextTable before it is read.
    /// </summary>
    public static int TableLength;
    public static int StackSize;
    public static int ParseConstant75;
    /// <summary>
    /// Row bases at or below this value mark states that never look up a shift row and go straight
    /// to DefaultActionTable.
    /// </summary>
    public static int ShiftBoundary;
    public static int ParseConstant77;
    public static int ParseConstant78;
    public static int ParseConstant79;
    public static int ParseConstant80;
    public static int ParseConstant81;
    public static int ParseConstant82;
    /// <summary>
    /// -1 means no token is buffered. The next lookup then calls scanner.NextToken. A negative
    /// token from the scanner is stored as 0, which acts as the end-of-input marker.
    /// </summary>
    int lookahead = -1;
    /// <summary>
    /// Set to 3 on a syntax error and lowered by one on each successful token shift. While it is
    /// above 0, a new error is recovered from without being counted, and at 3 the next error
    /// discards tokens instead.
    /// </summary>
    int errorFlag = 0;
    /// <summary>
    /// Counts only errors met while errorFlag is 0, so a burst of errors close together counts
    /// once.
    /// </summary>
    int errorCount = 0;
    /// <summary>
    /// The whole parse happens inside the constructor, and its result is not kept.
    /// </summary>
    public Parser2(System.Collections.ArrayList tokens, PageConverter2 host)
    {
        // Both values start as fresh objects. On every shift, CurrentValue becomes a Clone of
        // RootValue, and that clone is what is pushed as the shifted token's value.
        CurrentValue = new ExprState();
        RootValue = new ExprState();
        errorFlag = 0;
        errorCount = 0;
        lookahead = -1;
        Host = host;
        // Must run before Parse, because every rule action reaches the helpers through the fields
        // that Initialize assigns.
        this.Initialize(host);
        Scanner scanner = new Scanner(tokens, false);
        scanner.Attach(this);
        Parse(scanner);
        scanner = null;
        // After this, Host and all helpers are null. A later call into a rule action on this
        // instance would fail, so the object is only good for one parse.
        ResetFields();
    }
    /// <summary>
    /// Returns 0 on accept and 1 on stack overflow or on an error it cannot recover from. Every
    /// rule action runs inside the try block, and an exception is passed to Host.ReportError before
    /// the loop goes on.
    /// </summary>
    int Parse(Scanner scanner)
    {
        // yyn holds, by turns, a table index, a target state, a rule number and a left-hand-side
        // index. Each step reloads it before it is read.
        int yyn = 0;
        // yyj and yysp start at -1, so the first push puts the start state and its value at index
        // 0. They move together, except during error recovery where both are lowered as a pair.
        int yyj = -1;
        int yysp = -1;
        int top = 0;
        int i, yym, yyxp, token;
        // modifiers carries the declaration modifier set by rules 148 to 153 into the declaration
        // and header rules that read it. Rules 20, 21, 218, 230 and the property headers set it
        // back to 0.
        int yystate = 0, modifiers = 0;
        // Passed to Declarations.EmitVariableReference by rules 90 and 91. Procedure header rules
        // set it to true and procedure end rules set it back to false.
        bool inProcedure = false;
        // StackSize is both the depth limit of the state stack and the length of the value
        // stack, and the overflow check below depends on both being equal.
        int[] yystatestack = new int[StackSize];
        ExprState[] yyvaluestack = new ExprState[StackSize];
        // Leaves only through a return. That happens on accept, on stack overflow, on an error it
        // cannot recover from, or when Host.HasFailed() is true.
        for (; ; )
        {
            // One iteration is one push followed by either a shift or a reduction with its action.
            // An exception inside it ends only that iteration.
            try
            {
                // yyj is the index of the top state. Pushing one past StackSize - 1 would
                // run off the array, so the parse stops with result 1 instead.
                if (++yyj > StackSize - 1)
                {
                    Report("pcyacc internal stack overflow", "", scanner);
                    return 1;
                }
                // The value slot gets a Clone of CurrentValue rather than the same reference, so
                // later changes to CurrentValue do not alter what this slot holds.
                yystatestack[yyj] = yystate;
                yysp++;
                if (CurrentValue == null)
                {
                    yyvaluestack[yysp] = CurrentValue;
                }
                else
                {
                    yyvaluestack[yysp] = (ExprState)CurrentValue.Clone();
                }
                // shifted means yystate already names the next state to push, either from a token
                // shift or from an error-token shift. readNext is set only by case 3 of the error
                // switch, to retry the same state with a fresh token.
                bool shifted = false;
                bool readNext = true;
                while (readNext)
                {
                    readNext = false;
                    // When a row base exceeds ShiftBoundary the state has a shift or reduce row
                    // to look up. Otherwise it goes straight to the default action.
                    if ((yyn = RowBaseTable[yystate]) > ShiftBoundary)
                    {
                        // The token is read only when the state needs it. States that reduce by
                        // default never pull a token early.
                        if (lookahead < 0)
                        {
                            lookahead = token = scanner.NextToken();
                            if (token < 0)
                                lookahead = 0;
                        }
                        // For example, with a row base of 40 and lookahead 5, the index is 45. The
                        // shift goes to NextTable[45] only if CheckTable at that state equals 5.
                        // Otherwise the default action is used. A negative index or an index of
                        // TableLength or more also falls through to the default.
                        if ((yyn += lookahead) >= 0 && yyn < TableLength &&
                            CheckTable[yyn = NextTable[yyn]] == lookahead)
                        {
                            // Marks the token as consumed, so the next lookup reads a new one.
                            lookahead = -1;
                            if (RootValue == null)
                            {
                                CurrentValue = RootValue;
                            }
                            else
                            {
                                CurrentValue = (ExprState)RootValue.Clone();
                            }
                            yystate = yyn;
                            // After three shifts in a row with no new error, errorFlag is back to
                            // 0, and the next error is counted again.
                            if (errorFlag > 0)
                            {
                                errorFlag--;
                            }
                            shifted = true;
                            // Leaves the inner loop. The shifted check below then skips the
                            // reduction, and the outer loop pushes yystate.
                            break;
                        }
                    }
                    // Also reached when the shift check fails, because the failed check leaves a
                    // state number in yyn.
                    if ((yyn = DefaultActionTable[yystate]) == -2)
                    {
                        if (lookahead < 0)
                        {
                            lookahead = token = scanner.NextToken();
                            if (token < 0)
                                lookahead = 0;
                        }
                        // Scans pair by pair for the header (-1, yystate) of this state. yyxp then
                        // points at its -1.
                        for (yyxp = 0;
                            ExceptionTable[yyxp] != -1 ||
                            ExceptionTable[yyxp + 1] != yystate;
                            yyxp += 2)
                        {
                        }
                        // The pre-increment steps to the token of each following pair. The scan
                        // stops at a pair whose token equals the lookahead or at the negative end
                        // marker. In both cases yyxp + 1 holds the action to use.
                        while (ExceptionTable[yyxp += 2] >= 0)
                            if (ExceptionTable[yyxp] == lookahead)
                                break;
                        // A negative action here is accept, and the parse returns 0. An action of
                        // 0 falls into the error handling below, and any other value is reduced
                        // like a default action.
                        if ((yyn = ExceptionTable[yyxp + 1]) < 0)
                            return 0;
                    }
                    // Any case that sets shifted leaves the inner loop with yystate already set to
                    // the state that takes the error token. The offending lookahead is kept for
                    // the next lookup.
                    if (yyn == 0)
                    {
                        switch (errorFlag)
                        {
                            // A fresh error: it is counted, and errorFlag goes to 3 so the next
                            // three shifts must succeed before another error is counted.
                            case 0:
                                errorCount++;
                                errorFlag = 3;
                                // Pops states until one can shift the error token ErrorToken.
                                // If the stack empties first, there is no recovery and the parse
                                // returns 1.
                                while (yyj >= 0)
                                {
                                    // Checks whether the state at stack position yyj has a valid
                                    // shift on ErrorToken, using the same index and check rule as
                                    // an ordinary token shift.
                                    if ((yyn = RowBaseTable[yystatestack[yyj]] + ErrorToken) >= 0 &&
                                        yyn < TableLength && CheckTable[NextTable[yyn]] == ErrorToken)
                                    {
                                        yystate = NextTable[yyn];
                                        shifted = true;
                                        break;
                                    }
                                    yyn = RowBaseTable[yystatestack[yyj--]];
                                    // The value stack is popped along with the state stack, so the
                                    // two stay the same height.
                                    yysp--;
                                }
                                if (!shifted)
                                    return 1;
                                break;
                            // An error within three shifts of the last one. It is recovered from
                            // in the same way but not counted again.
                            case 1:
                            case 2:
                                errorFlag = 3;
                                while (yyj >= 0)
                                {
                                    if ((yyn = RowBaseTable[yystatestack[yyj]] + ErrorToken) >= 0 &&
                                        yyn < TableLength && CheckTable[NextTable[yyn]] == ErrorToken)
                                    {
                                        yystate = NextTable[yyn];
                                        shifted = true;
                                        break;
                                    }
                                    yyn = RowBaseTable[yystatestack[yyj--]];
                                    yysp--;
                                }
                                if (!shifted)
                                    return 1;
                                break;
                            // An error right after recovery, with no shift since. The lookahead is
                            // dropped and the same state is tried with the next token. At end of
                            // input (lookahead 0) nothing is left to drop, so the parse returns 1.
                            case 3:
                                if (lookahead == 0)
                                    return 1;
                                lookahead = -1;
                                // Runs the inner loop again in the same state without pushing
                                // anything.
                                readNext = true;
                                break;
                        }
                    }
                }
                if (shifted)
                {
                    // Goes back to the top of the outer loop, which pushes the new state and the
                    // value now in CurrentValue.
                    continue;
                }
                // Both stacks pop the rule length. top keeps the old value-stack top, so the actions
                // read the right-hand-side values as yyvaluestack[top - k], where k = length - 1 -
                // position. For example, in a rule of length 3, top - 2 is its first symbol.
                yyj -= RuleLengthTable[yyn];
                top = yysp;
                yysp -= RuleLengthTable[yyn];
                // yysp + 1 is the slot of the first popped symbol, so the left-hand side starts
                // with a Clone of that symbol's value. For a rule of length zero, it is the slot
                // just above the current top, which holds whatever was last stored there.
                if (yyvaluestack[yysp + 1] == null)
                {
                    CurrentValue = yyvaluestack[yysp + 1];
                }
                else
                {
                    CurrentValue = (ExprState)yyvaluestack[yysp + 1].Clone();
                }
                // Keeps the rule number, because yyn is reused for the left-hand-side index in the
                // goto lookup.
                yym = yyn;
                yyn = RuleLhsTable[yyn];
                // For example, with a goto base of 100 and exposed state 7, the index is 108.
                // NextTable[108] is used if its CheckTable entry equals the negated left-hand-side
                // index. Otherwise, or when 108 is not below TableLength, the fallback at
                // NextTable[100] is used.
                if ((i = GotoBaseTable[yyn] + yystatestack[yyj] + 1) >= TableLength ||
                    CheckTable[yystate = NextTable[i]] != -yyn)
                {
                    yystate = NextTable[GotoBaseTable[yyn]];
                }

                // Stops with 0 before running the action whenever Host.HasFailed() returns true, so
                // the reduction's output is never written.
                if (Host.HasFailed())
                {
                    return 0;
                }
                // Puts the rule number back for the action switch. yystate already holds the goto
                // target, and it stays in place even if the action throws.
                yyn = yym;

                // Rules with no case here keep the default left-hand-side value set above. Actions
                // that assign CurrentValue choose the value that the next push stores for the
                // left-hand side.
                switch (yyn)
                {
                    // Passes the Text of the rule's last symbol to Statements.WriteComment.
                    case 17:
                        Statements.WriteComment(yyvaluestack[top].Text);
                        break;
                    case 20:
                        modifiers = 0;
                        break;
                    case 21:
                        modifiers = 0;
                        break;
                    case 37:
                        Statements.WriteIndentOnly();
                        break;
                    // Rules 40 to 42 keep a scope count on Host.CurrentFrame. Rule 41 pushes the
                    // operand rank plus one, and rule 42 pops the top count and pushes it plus the
                    // rank. For example, 41 with rank 2 pushes 3, and a following 42 with rank 1
                    // replaces the 3 with 4.
                    case 40:
                        Host.CurrentFrame.PushScope(0);
                        break;
                    case 41:
                        Statements.WriteSpacedOperands(yyvaluestack[top - 1].Rank);
                        Host.CurrentFrame.PushScope(yyvaluestack[top - 1].Rank + 1);
                        break;
                    case 42:
                        Statements.WriteSpacedOperandsIfAny(yyvaluestack[top - 1].Rank);
                        Host.CurrentFrame.PushScope(Host.CurrentFrame.PopScope() + yyvaluestack[top - 1].Rank);
                        break;
                    // Rule 43 starts a rank at 0, and rule 44 sets it to the rank of the symbol
                    // before the last one plus one. A chain of 43 then 44 then 44 gives ranks 0, 1
                    // and 2. Rules 41 and 42 read these ranks.
                    case 43:
                        CurrentValue.Rank = 0;
                        break;
                    case 44:
                        CurrentValue.Rank = yyvaluestack[top - 1].Rank + 1;
                        break;
                    // Rules 48 to 67 each pass their own character code to
                    // Emitter.EmitBinaryOperator, which decides what each code emits.
                    case 48:
                        Emitter.EmitBinaryOperator('+');
                        break;
                    case 49:
                        Emitter.EmitBinaryOperator('-');
                        break;
                    case 50:
                        Emitter.EmitBinaryOperator('*');
                        break;
                    case 51:
                        Emitter.EmitBinaryOperator('/');
                        break;
                    case 52:
                        Emitter.EmitBinaryOperator('>');
                        break;
                    case 53:
                        Emitter.EmitBinaryOperator('<');
                        break;
                    case 54:
                        Emitter.EmitBinaryOperator('\\');
                        break;
                    case 55:
                        Emitter.EmitBinaryOperator('=');
                        break;
                    case 56:
                        Emitter.EmitBinaryOperator('^');
                        break;
                    case 57:
                        Emitter.EmitBinaryOperator('&');
                        break;
                    case 58:
                        Emitter.EmitBinaryOperator('N');
                        break;
                    case 59:
                        Emitter.EmitBinaryOperator('L');
                        break;
                    case 60:
                        Emitter.EmitBinaryOperator('G');
                        break;
                    case 61:
                        Emitter.EmitBinaryOperator('A');
                        break;
                    case 62:
                        Emitter.EmitBinaryOperator('O');
                        break;
                    case 63:
                        Emitter.EmitBinaryOperator('X');
                        break;
                    case 64:
                        Emitter.EmitBinaryOperator('Q');
                        break;
                    case 65:
                        Emitter.EmitBinaryOperator('M');
                        break;
                    case 66:
                        Emitter.EmitBinaryOperator('I');
                        break;
                    case 67:
                        Emitter.EmitBinaryOperator('%');
                        break;
                    case 68:
                        Emitter.EmitBitwiseNot();
                        break;
                    case 69:
                        Emitter.EmitNegate();
                        break;
                    case 74:
                        Emitter.EmitParenthesized();
                        break;
                    // Rules 75 to 82 emit literals. Rule 75 passes the whole ExprState of the last
                    // symbol, while rules 76 and 79 pass only its Text.
                    case 75:
                        Emitter.EmitNumeric(yyvaluestack[top]);
                        break;
                    case 76:
                        Emitter.EmitString(yyvaluestack[top].Text);
                        break;
                    case 77:
                        Emitter.EmitBoolean("true");
                        break;
                    case 78:
                        Emitter.EmitBoolean("false");
                        break;
                    case 79:
                        Emitter.EmitDateTime(yyvaluestack[top].Text);
                        break;
                    case 80:
                        Emitter.EmitEmptyString();
                        break;
                    case 81:
                        Emitter.EmitDbNull();
                        break;
                    case 82:
                        Emitter.EmitNull();
                        break;
                    // Rules 83 to 86 manage the argument count stack on Host.CurrentFrame. Rules
                    // 85 and 86 push back the value they pop, and rules 84 and 86 also push a
                    // scope count of 0.
                    case 83:
                        Host.CurrentFrame.PushArgCount(0);
                        break;
                    case 84:
                        Host.CurrentFrame.PushArgCount(0);
                        Host.CurrentFrame.PushScope(0);
                        break;
                    case 85:
                        Host.CurrentFrame.PushArgCount(Host.CurrentFrame.PopArgCount());
                        break;
                    case 86:
                        Host.CurrentFrame.PushArgCount(Host.CurrentFrame.PopArgCount());
                        Host.CurrentFrame.PushScope(0);
                        break;
                    // Rules 87 to 89 emit the same member invocation and differ only in where the
                    // designator sits in the rule. Rule 89 also sets IsResolved on that value
                    // before passing it.
                    case 87:
                        Designators.EmitMemberInvocation(yyvaluestack[top]);
                        break;
                    case 88:
                        Designators.EmitMemberInvocation(yyvaluestack[top - 2]);
                        break;
                    case 89:
                        yyvaluestack[top - 1].IsResolved = true;
                        Designators.EmitMemberInvocation(yyvaluestack[top - 1]);
                        break;
                    // Inside a procedure body this passes true. Rules 165 and 167 emit loop
                    // variable references with false regardless of inProcedure.
                    case 90:
                        Declarations.EmitVariableReference(yyvaluestack[top].Text, inProcedure);
                        break;
                    case 91:
                        Declarations.EmitVariableReference(yyvaluestack[top - 2].Text, inProcedure);
                        break;
                    case 92:
                        Statements.TranslateIdentifierReference(yyvaluestack[top - 1].Text);
                        break;
                    // Rules 95 and 96 pass false to TranslateCallStatement, and rule 110 passes
                    // true.
                    case 95:
                        Statements.TranslateCallStatement(yyvaluestack[top - 2], false);
                        break;
                    case 96:
                        Statements.TranslateCallStatement(yyvaluestack[top - 2], false);
                        break;
                    case 97:
                        Designators.EmitCallStatement(yyvaluestack[top - 2]);
                        break;
                    case 98:
                        Designators.EmitCallStatement(yyvaluestack[top - 2]);
                        break;
                    case 99:
                        Statements.TranslateSubCall(yyvaluestack[top]);
                        break;
                    case 100:
                        Statements.TranslateSubCall(yyvaluestack[top - 2]);
                        break;
                    case 101:
                        Statements.TranslateFunctionCall(yyvaluestack[top - 1]);
                        break;
                    case 102:
                        Designators.EmitMethodStatement(yyvaluestack[top]);
                        break;
                    case 103:
                        Designators.EmitMethodStatement(yyvaluestack[top - 2]);
                        break;
                    case 104:
                        Designators.EmitCallStatementWithArgs(yyvaluestack[top - 1]);
                        break;
                    case 105:
                        Designators.EmitMethodStatement(yyvaluestack[top]);
                        break;
                    case 106:
                        Designators.EmitMethodStatement(yyvaluestack[top - 2]);
                        break;
                    case 107:
                        Designators.EmitCallStatement(yyvaluestack[top - 1]);
                        break;
                    case 108:
                        Statements.TranslateSubCall(yyvaluestack[top]);
                        break;
                    case 109:
                        Statements.TranslateSubCall(yyvaluestack[top - 2]);
                        break;
                    case 110:
                        Statements.TranslateCallStatement(yyvaluestack[top - 1], true);
                        break;
                    case 111:
                        Designators.EmitObjectReference(yyvaluestack[top]);
                        break;
                    case 112:
                        Designators.EmitMemberAccessExpression(yyvaluestack[top]);
                        break;
                    // Rules 113, 115, 116, 164 and 165 make the left-hand-side value the same
                    // object as a stack entry, not a Clone of it. In rule 116 the IsResolved flag
                    // set on that entry is therefore visible on the left-hand-side value.
                    case 113:
                        CurrentValue = yyvaluestack[top - 1];
                        break;
                    case 114:
                        CurrentValue = Designators.CreateDotReference();
                        break;
                    case 115:
                        CurrentValue = yyvaluestack[top - 3];
                        break;
                    case 116:
                        CurrentValue = yyvaluestack[top - 2];
                        yyvaluestack[top - 2].IsResolved = true;
                        break;
                    // Rules 117 to 121 pass true and rules 122 to 125 pass false for the same
                    // assignment kinds. Set assignments take the Text four symbols from the end,
                    // and let assignments take it three from the end.
                    case 117:
                        Designators.EmitLetAssignment(yyvaluestack[top - 2].Text, true);
                        break;
                    case 118:
                        Designators.EmitSetAssignment(yyvaluestack[top - 3].Text, true);
                        break;
                    case 119:
                        Statements.TranslateLetStatement(yyvaluestack[top - 2], true);
                        break;
                    case 120:
                        Statements.TranslateOutputExpression();
                        break;
                    case 121:
                        Statements.TranslatePropertyLet(yyvaluestack[top - 3], true);
                        break;
                    case 122:
                        Designators.EmitLetAssignment(yyvaluestack[top - 2].Text, false);
                        break;
                    case 123:
                        Designators.EmitSetAssignment(yyvaluestack[top - 3].Text, false);
                        break;
                    case 124:
                        Statements.TranslatePropertyLet(yyvaluestack[top - 3], false);
                        break;
                    case 125:
                        Statements.TranslateLetStatement(yyvaluestack[top - 2], false);
                        break;
                    case 126:
                        Designators.EmitMemberAccessExpression(yyvaluestack[top]);
                        break;
                    case 127:
                        Designators.EmitNewExpression(yyvaluestack[top]);
                        break;
                    case 128:
                        Designators.EmitNewExpression(yyvaluestack[top - 1]);
                        break;
                    // Rule 131 pushes a frame through Designators, and rule 132 pops it or reports
                    // an error.
                    case 131:
                        Designators.PushFrame();
                        break;
                    case 132:
                        Designators.PopFrameOrReportError();
                        break;
                    // Declaration rules read the modifiers value that an earlier modifier rule
                    // (148 to 153) left in place. Rules 139 and 142 to 146 mark the declared value
                    // as resolved before emitting it.
                    case 137:
                        Declarations.EmitDeclaration(modifiers, yyvaluestack[top].Text);
                        break;
                    case 138:
                        Declarations.EmitFieldDeclaration(modifiers, yyvaluestack[top - 2]);
                        break;
                    case 139:
                        yyvaluestack[top - 3].IsResolved = true;
                        Declarations.EmitFieldDeclaration(modifiers, yyvaluestack[top - 3]);
                        break;
                    case 140:
                        Declarations.EmitDeclaration(modifiers, yyvaluestack[top].Text);
                        break;
                    case 141:
                        Declarations.EmitFieldDeclaration(modifiers, yyvaluestack[top - 2]);
                        break;
                    case 142:
                        yyvaluestack[top - 3].IsResolved = true;
                        Declarations.EmitFieldDeclaration(modifiers, yyvaluestack[top - 3]);
                        break;
                    case 143:
                        yyvaluestack[top - 3].IsResolved = true;
                        Declarations.EmitArrayAllocation(yyvaluestack[top - 3]);
                        break;
                    case 144:
                        yyvaluestack[top - 3].IsResolved = true;
                        Declarations.EmitArrayAllocation(yyvaluestack[top - 3]);
                        break;
                    case 145:
                        yyvaluestack[top - 3].IsResolved = true;
                        Declarations.EmitRedimPreserve(yyvaluestack[top - 3]);
                        break;
                    case 146:
                        yyvaluestack[top - 3].IsResolved = true;
                        Declarations.EmitRedimPreserve(yyvaluestack[top - 3]);
                        break;
                    // The modifier code is simply the token number of the keyword. Rule 152
                    // combines two token numbers with a bitwise OR.
                    case 148:
                        modifiers = TokenPreserve;
                        break;
                    case 149:
                        modifiers = TokenDim;
                        break;
                    case 151:
                        modifiers = TokenPublic;
                        break;
                    // The modifier flags are combined as bits, so TokenPublic and
                    // TokenDefault must not share any set bit.
                    case 152:
                        modifiers = TokenPublic | TokenDefault;
                        break;
                    case 153:
                        modifiers = TokenPrivate;
                        break;
                    case 154:
                        Declarations.EmitConstant(yyvaluestack[top - 2].Text);
                        break;
                    case 155:
                        Declarations.EmitConstant(yyvaluestack[top - 2].Text);
                        break;
                    // Rules 161 and 162 start the same simple loop from values at different
                    // positions. Rule 162 marks its value resolved first, and rule 166 ends the
                    // loop.
                    case 160:
                        Statements.WriteBreak();
                        break;
                    case 161:
                        Statements.TranslateSimpleForLoop(yyvaluestack[top - 1]);
                        break;
                    case 162:
                        yyvaluestack[top - 3].IsResolved = true;
                        Statements.TranslateSimpleForLoop(yyvaluestack[top - 3]);
                        break;
                    case 164:
                        CurrentValue = yyvaluestack[top - 3];
                        break;
                    // Makes the loop variable's own value the left-hand-side value and emits a
                    // reference to it outside procedure scope.
                    case 165:
                        CurrentValue = yyvaluestack[top];
                        Declarations.EmitVariableReference(yyvaluestack[top].Text, false);
                        break;
                    case 166:
                        Statements.EndForLoop();
                        break;
                    // Emits the loop variable reference before TranslateForEach is called with the
                    // same value.
                    case 167:
                        Declarations.EmitVariableReference(yyvaluestack[top - 2].Text, false);
                        Statements.TranslateForEach(yyvaluestack[top - 2]);
                        break;
                    case 168:
                        Statements.EndIf();
                        break;
                    // Rules 175, 181, 182 and 183 write the if, else-if, else and end parts as
                    // each part is reduced. Rule 168 also ends an if.
                    case 175:
                        Statements.BeginIf();
                        break;
                    case 181:
                        Statements.BeginElseIf();
                        break;
                    case 182:
                        Statements.BeginElse();
                        break;
                    case 183:
                        Statements.EndIf();
                        break;
                    case 189:
                        Statements.WriteExitLoop();
                        break;
                    case 194:
                        Statements.EndLoopBlock();
                        break;
                    case 195:
                        Statements.EndDoWhile();
                        break;
                    case 196:
                        Statements.EndDoUntil();
                        break;
                    // Rules 197 to 202 open the Do loop forms. Rules 194 to 196 close them, and
                    // rules 204 to 206 handle the While form.
                    case 197:
                        Statements.BeginDoWhile();
                        break;
                    case 198:
                        Statements.BeginDoWhile();
                        break;
                    case 199:
                        Statements.BeginWhileNot();
                        break;
                    case 200:
                        Statements.BeginWhileNot();
                        break;
                    case 201:
                        Statements.BeginDo();
                        break;
                    case 202:
                        Statements.BeginDo();
                        break;
                    case 204:
                        Statements.EndWhile();
                        break;
                    case 205:
                        Statements.BeginWhile();
                        break;
                    case 206:
                        Statements.BeginWhile();
                        break;
                    case 210:
                        Statements.WriteReturnValue();
                        break;
                    // Rules 211 and 223 pass true and false to EmitEndSubroutine. Rules 217 and
                    // 229 begin a subroutine with modifier 0, while rules 218 and 230 pass the
                    // pending modifiers and then clear them.
                    case 211:
                        Declarations.EmitEndSubroutine(true);
                        break;
                    case 214:
                        inProcedure = false;
                        break;
                    case 215:
                        inProcedure = false;
                        break;
                    // Besides leaving procedure scope, this pops one scope count off
                    // Host.CurrentFrame.
                    case 216:
                        inProcedure = false;
                        Host.CurrentFrame.PopScope();
                        break;
                    case 217:
                        Declarations.EmitBeginSubroutine(yyvaluestack[top], true, 0);
                        inProcedure = true;
                        break;
                    case 218:
                        Declarations.EmitBeginSubroutine(yyvaluestack[top], true, modifiers);
                        inProcedure = true;
                        modifiers = 0;
                        break;
                    case 222:
                        Statements.WriteReturnValue();
                        break;
                    case 223:
                        Declarations.EmitEndSubroutine(false);
                        break;
                    case 226:
                        inProcedure = false;
                        break;
                    case 227:
                        inProcedure = false;
                        break;
                    case 228:
                        inProcedure = false;
                        Host.CurrentFrame.PopScope();
                        break;
                    case 229:
                        Declarations.EmitBeginSubroutine(yyvaluestack[top], false, 0);
                        inProcedure = true;
                        break;
                    case 230:
                        Declarations.EmitBeginSubroutine(yyvaluestack[top], false, modifiers);
                        inProcedure = true;
                        modifiers = 0;
                        break;
                    // Passes only the Text of the last symbol to Statements.WriteErase.
                    case 231:
                        Statements.WriteErase(yyvaluestack[top].Text);
                        break;
                    // Rules 238 to 243 write the select and case parts as they are reduced.
                    case 238:
                        Statements.SelectStatement();
                        break;
                    case 240:
                        Statements.CaseElseStatement();
                        break;
                    case 241:
                        Statements.CaseStatement();
                        break;
                    case 242:
                        Statements.CaseStatement();
                        break;
                    case 243:
                        Statements.EndSelectStatement();
                        break;
                    case 244:
                        Statements.WriteOnErrorResumeNext();
                        break;
                    case 245:
                        Statements.WriteOnErrorGoto0();
                        break;
                    // Rules 248 and 249 open a block named by the Text of the symbol before the
                    // last one, and rule 250 closes it.
                    case 248:
                        Declarations.EmitBeginBlock(yyvaluestack[top - 1].Text);
                        break;
                    case 249:
                        Declarations.EmitBeginBlock(yyvaluestack[top - 1].Text);
                        break;
                    case 250:
                        Declarations.EmitEndBlock();
                        break;
                    case 255:
                        Statements.WriteEarlyReturn();
                        break;
                    // Rules 256 to 261 only switch inProcedure, except rule 258, which ends a
                    // subroutine with false.
                    case 256:
                        inProcedure = true;
                        break;
                    case 257:
                        inProcedure = true;
                        break;
                    case 258:
                        Declarations.EmitEndSubroutine(false);
                        break;
                    case 259:
                        inProcedure = false;
                        break;
                    case 260:
                        inProcedure = false;
                        break;
                    case 261:
                        inProcedure = false;
                        break;
                    // Property access kinds are told apart by TokenGet, TokenLet and
                    // TokenSet. Each header then clears modifiers so they do not carry over
                    // to the next declaration.
                    case 262:
                        Declarations.EmitPropertyAccess(yyvaluestack[top].Text, TokenGet, modifiers);
                        modifiers = 0;
                        break;
                    case 264:
                        Declarations.EmitPropertyAccess(yyvaluestack[top].Text, TokenLet, modifiers);
                        modifiers = 0;
                        break;
                    case 265:
                        inProcedure = false;
                        break;
                    case 267:
                        Declarations.EmitPropertyAccess(yyvaluestack[top].Text, TokenSet, modifiers);
                        modifiers = 0;
                        break;
                    case 268:
                        inProcedure = false;
                        break;
                    // Rules 270 and 271 write a plain randomize statement, and rule 272 writes one
                    // with a seed.
                    case 270:
                        Statements.WriteRandomize();
                        break;
                    case 271:
                        Statements.WriteRandomize();
                        break;
                    case 272:
                        Statements.WriteRandomizeWithSeed();
                        break;
                }
            }
            catch (Exception ev)
            {
                Host.ReportError(ev.ToString());
            }
        }
    }
    /// <summary>
    /// Writes the message and detail joined with no separator. The only call here is the stack
    /// overflow case, which passes an empty detail.
    /// </summary>
    public void Report(string message, string detail, Scanner scanner)
    {
        Console.WriteLine(message + detail);
    }
}
