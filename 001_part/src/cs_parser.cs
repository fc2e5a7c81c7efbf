/*
 * Two shift-reduce parsers driven by tables run over a token list. Each constructor wraps the
 * items in a VbLexer, attaches itself, runs Parse once and then calls Reset. Parse keeps a state
 * stack and a matching stack of ExprState values. ActionBase, ActionTable and CheckTable choose
 * shifts; DefaultReduce and ExceptionTable choose reductions; RuleLhs, RuleLength and GotoBase
 * give the state after each reduction. A symbol's value is whatever ExecutionScope holds when its
 * state is pushed, so rule actions that assign ExecutionScope set the value of the reduced symbol.
 */
using System;
/// <summary>
/// Parse reads the static tables and limits below directly, so they have to hold this grammar's
/// tables before any instance is built. Being static, they are shared by every DefinitionParser.
/// </summary>
public class DefinitionParser : TranslationContext
{
/// <summary>
/// ActionTable is packed: a state's ActionBase plus a token code, or a nonterminal's GotoBase plus
/// a state, gives a slot, and CheckTable at the target state confirms the entry. ExceptionTable is
/// a flat list of pairs: a pair (-1, state) opens that state's (token, action) pairs, and the list
/// ends with a pair whose first value is negative.
/// </summary>
public static int[] ExceptionTable; public static int[] ActionTable; public static int[] ActionBase ;public static int[] GotoBase ;public static int[] RuleLhs;
/// <summary>
/// RuleLength is the number of right-hand symbols popped per rule. DefaultReduce gives a rule per
/// state, where 0 means error and -2 means the ExceptionTable list decides.
/// </summary>
public static int[] RuleLength; public static int[] CheckTable; public static int[] DefaultReduce;
public static int TokenAnd;public static int TokenByref;public static int TokenByval;public static int TokenCall;public static int TokenCase;public static int TokenConst;public static int TokenDim;public static int TokenDo;public static int TokenEach;public static int TokenElse;public static int TokenElseif;
public static int TokenEq;public static int TokenEqv;public static int TokenExit;public static int TokenFor;public static int TokenFunction;public static int TokenGe;public static int TokenGoto;public static int TokenMarker;public static int TokenIf;public static int TokenImp;
public static int TokenIn;public static int TokenIs;public static int TokenLe;public static int TokenLoop;public static int TokenMod;public static int TokenNe;public static int TokenNext;public static int TokenNot;public static int TokenOn;public static int TokenOption;
public static int TokenOr;public static int TokenPreserve;public static int TokenPrivate;public static int TokenPublic;public static int TokenRandomize;public static int TokenRedim;public static int TokenRem;public static int TokenResume;public static int TokenSelect;public static int TokenSet;
public static int TokenStep;public static int TokenSub;public static int TokenThen;public static int TokenTo;public static int TokenUntil;public static int TokenWend;public static int TokenWhile;public static int TokenXor;public static int TokenIdent;public static int TokenNumber;
public static int TokenTrue;public static int TokenFalse;public static int TokenNothing;public static int TokenNull;public static int TokenEmpty;public static int TokenString;public static int TokenClass;public static int TokenNew;public static int TokenWith;public static int TokenGet;
/// <summary>
/// ErrorToken is added to a stacked state's ActionBase during recovery to find a state that can
/// shift the error token.
/// </summary>
public static int TokenLet;public static int TokenProperty;public static int TokenWithdot;public static int TokenDefault;public static int TokenReserved;public static int TokenDate;public static int TokenEnd;public static int TokenErase;public static int TokenExplicit;public static int ErrorToken;
/// <summary>
/// TableLength bounds every index into ActionTable and MaxStackDepth sizes both stacks. A state
/// whose ActionBase is at or below ShiftLimit never reads a token to shift and goes straight to its
/// default reduction.
/// </summary>
public static int RuleCount;public static int TableLength;public static int MaxStackDepth;public static int TokenCodeHD;public static int ShiftLimit;public static int TokenCodeJD;public static int TokenCodeKD;public static int TokenCodeLD;public static int TokenCodeMD;public static int TokenCodeND;
/// <summary>
/// lookahead is -1 while no token is held and 0 once the lexer reports end of input. errorFlag is 3
/// right after an error and drops by one per shift, so errorCount only counts a new error once
/// three shifts have passed.
/// </summary>
public static int TokenCodeOD;private int lookahead=-1;private int errorFlag=0;private int errorCount=0;
/// <summary>
/// Fresh ExprState objects and cleared counters mean the parse starts with no token held and no
/// recovery under way; the lexer is attached before Parse first calls Advance.
/// </summary>
public DefinitionParser(System.Collections.ArrayList items,PageConverter converter){ExecutionScope=new ExprState(); RuntimeState=new ExprState(); errorFlag=0;errorCount=0;lookahead=-1;Initialize(converter);VbLexer lexer=new VbLexer(items,true); lexer.Attach(this);
// The int Parse returns is dropped, and Reset runs whether the parse accepted, stopped on an error
// or failed.
Parse(lexer);Reset();}
/// <summary>
/// Returns 0 when the tables accept or when CodeContext.HasFailed is true after a reduction.
/// Returns 1 on stack overflow, on an error that no stacked state recovers from, or on end of input
/// while still recovering.
/// </summary>
private int Parse(VbLexer lexer){int tableIndex=0;int stateTop=-1;int valueTop=-1;int top=0;int gotoIndex,rule,action;int state=0;int[] states=new int[MaxStackDepth];ExprState[] values=new ExprState[MaxStackDepth];
 // Each pass pushes the current state and a copy of ExecutionScope, so later changes to
 // ExecutionScope do not alter values already on the stack. An exception anywhere in the pass is
 // handed to CodeContext.ReportError, and the loop goes on with the next pass.
 for (;;){try{if((stateTop=stateTop+1)>MaxStackDepth-1){ReportError("pcyacc internal stack overflow","",lexer); return 1;} states[stateTop]=state; valueTop++; if(ExecutionScope==null){values[valueTop]=ExecutionScope;} else{values[valueTop]=(ExprState)ExecutionScope.Clone();}
 bool shifted=false;
 // The inner loop ends either with shifted set or with action holding a rule to reduce; it repeats
 // only when recovery discards a token.
 for (;;){action=ActionBase[state];if ( action>ShiftLimit)
{if(lookahead<0){lookahead=lexer.Advance();if(lookahead<0){lookahead=0;}} action+=lookahead;if(action>=0&&action<TableLength)
{if(CheckTable[action=ActionTable[action]]==lookahead){lookahead=-1;if(RuntimeState==null){ExecutionScope=RuntimeState;}else{ExecutionScope=(ExprState)RuntimeState.Clone();}
state=action;if(errorFlag>0){errorFlag--;}shifted=true;break;}}}

// A -2 default makes the rule depend on the token: the first loop finds the (-1, state) pair
// opening this state's list and steps past it.
if((action=DefaultReduce[state])==-2){if(lookahead<0){lookahead=lexer.Advance();if(lookahead<0){lookahead=0;}} tableIndex=0;while(ExceptionTable[tableIndex]!=-1||ExceptionTable[tableIndex+1]!=state){tableIndex+=2;} tableIndex+=2;
// The second loop stops at the lookahead's pair or at the closing pair, whose action then applies.
// A negative action accepts and returns 0, a nonzero action is a rule to reduce, and 0 falls
// through to error handling.
while(ExceptionTable[tableIndex]>=0&&ExceptionTable[tableIndex]!=lookahead){tableIndex+=2;}if((action=ExceptionTable[tableIndex+1])<0){return 0;}}if(action!=0){break;}
// With errorFlag at 3 no shift has happened since the last error, so the lookahead is dropped and
// the same state retried; at end of input the parse returns 1.
if(errorFlag==3){if(lookahead==0){return 1;} lookahead=-1;continue;}if(errorFlag<0||errorFlag>3){break;}
// States and their values are popped until one whose ActionBase plus ErrorToken slot passes the
// check for ErrorToken; its target becomes the state as if the error token were shifted. An empty
// stack returns 1.
if(errorFlag==0){errorCount++;}errorFlag=3; while(stateTop>=0){action=ActionBase[states[stateTop]]+ErrorToken; if(action>=0&&action<TableLength&&CheckTable[ActionTable[action]]==ErrorToken)
{state=ActionTable[action];shifted=true;break;}stateTop--;valueTop--;} if(!shifted){return 1;}break;}
// After a shift the outer loop pushes the new state; otherwise action holds the rule to reduce.
if(shifted){continue;}
// top keeps the last right-hand symbol's index, so values[top-k] is k places earlier. For a rule
// of length 3 with valueTop 10, top is 10, valueTop becomes 7 and the first symbol is values[8],
// that is values[top-2].
stateTop-=RuleLength[action];top=valueTop;valueTop-=RuleLength[action];
// The reduced value defaults to a copy of the first right-hand value. The goto slot is GotoBase of
// the nonterminal plus the uncovered state plus one, checked against the negated nonterminal; on a
// mismatch the entry at GotoBase itself is used.
if(values[valueTop+1]==null){ExecutionScope=values[valueTop+1];}else{ExecutionScope=(ExprState)values[valueTop+1].Clone();}rule=action; action=RuleLhs[action];gotoIndex=GotoBase[action]+states[stateTop]+1;if(gotoIndex>=TableLength||CheckTable[state=ActionTable[gotoIndex]]!=-action){state=ActionTable[GotoBase[action]];}
// The failure check runs after the goto and before the rule's action, so no action runs once
// CodeContext reports failure.
if(CodeContext.HasFailed()){return 0;}
 // Each case handles one rule and reads values by offset from top; rules not listed keep the
 // default value.
 switch(rule){ default:break;case 91:{ base.Arithmetic.EmitIdentifier(values[top].Text); break;}
case 92:{ base.Arithmetic.EmitIdentifier(values[top-2].Text); break;}case 93:{ base.Arithmetic.EmitIdentifier(values[top-1].Text); break;}case 112:{ base.Arithmetic.EmitIdentifier(values[top].Text); break;}
// Rule 115 makes ExecutionScope the stacked object itself, not a copy, then sets its Text to ".",
// so the reduced symbol carries that text.
case 115:{ base.ExecutionScope=values[top];values[top].Text=".";break;}case 120:{ base.Arithmetic.EmitIdentifier(values[top-2].Text); break;}
case 122:{ base.Arithmetic.EmitIdentifier(values[top-3].Text); break;}
case 125:{ base.Arithmetic.EmitIdentifier(values[top-3].Text); break;}case 126:{ base.Arithmetic.EmitIdentifier(values[top-2].Text); break;}case 144:{ base.Arithmetic.EmitIdentifier(values[top-3].Text); break;}
case 145:{ base.Arithmetic.EmitIdentifier(values[top-3].Text); break;}case 146:{ base.Arithmetic.EmitIdentifier(values[top-3].Text); break;}case 147:{ base.Arithmetic.EmitIdentifier(values[top-3].Text); break;}case 166:{ base.Arithmetic.EmitIdentifier(values[top].Text); break;}
case 168:{ base.Arithmetic.EmitIdentifier(values[top-2].Text); break;}
// Rules 263, 265 and 268 pass the last symbol's text with Parser's TokenGet, TokenLet or TokenSet
// to EmitPropertyWrite.
case 249:{ base.Arithmetic.ResolveVariable(values[top-1].Text); break;}case 263:{ base.Arithmetic.EmitPropertyWrite(values[top].Text,Parser.TokenGet); break;}case 265:{ base.Arithmetic.EmitPropertyWrite(values[top].Text,Parser.TokenLet); break;}
case 268:{ base.Arithmetic.EmitPropertyWrite(values[top].Text,Parser.TokenSet); break;}
// Rules 218, 219, 230 and 231 resolve the last symbol's text as a subroutine, each passing false.
case 230:{ base.Arithmetic.ResolveSubroutine(values[top].Text,false); break;}case 231:{ base.Arithmetic.ResolveSubroutine(values[top].Text,false); break;}case 232:{ base.Arithmetic.EmitIdentifier(values[top].Text); break;}
case 250:{ base.Arithmetic.ResolveVariable(values[top-1].Text); break;}
case 218:{ base.Arithmetic.ResolveSubroutine(values[top].Text,false); break;}case 219:{ base.Arithmetic.ResolveSubroutine(values[top].Text,false); break;}
// Rules 212, 224, 251, 264, 267 and 270 only pop a symbol scope and read no stacked values.
case 251:{ CodeContext.Symbols.PopScope(); break;}
case 264:{ CodeContext.Symbols.PopScope(); break;}
case 267:{ CodeContext.Symbols.PopScope(); break;}
case 212:{ CodeContext.Symbols.PopScope(); break;}
case 224:{ CodeContext.Symbols.PopScope(); break;}
case 270:{ CodeContext.Symbols.PopScope(); break;}
 }}catch(System.Exception ex){CodeContext.ReportError(ex.ToString());}}}public void ReportError(string message,string detail,VbLexer lexer)
{Console.WriteLine(message+detail);}
}// class DefinitionParser

/// <summary>
/// The parse loop is the same as DefinitionParser's, but this class has its own static tables and
/// its actions emit expressions, literals, calls and assignments.
/// </summary>
public class ExpressionParser2 : TranslationContext{
public static int[] ExceptionTable; public static int[] ActionTable; public static int[] ActionBase ; public static int[] GotoBase ;public static int[] RuleLhs;public static int[] RuleLength;
public static int[] CheckTable; public static int[] DefaultReduce; public static int TokenAnd; public static int TokenByref;public static int TokenByval;public static int TokenCall;public static int TokenCase;public static int TokenConst;public static int TokenDim;public static int TokenDo;
public static int TokenEach;public static int TokenElse;public static int TokenElseif; public static int TokenEq; public static int TokenEqv;public static int TokenExit;public static int TokenFor;public static int TokenFunction;public static int TokenGe;
public static int TokenGoto;public static int TokenMarker;public static int TokenIf;public static int TokenImp; public static int TokenIn; public static int TokenIs; public static int TokenLe; public static int TokenLoop; public static int TokenMod;public static int TokenNe;
public static int TokenNext;public static int TokenNot;public static int TokenOn;public static int TokenOption; public static int TokenOr; public static int TokenPreserve; public static int TokenPrivate; public static int TokenPublic;public static int TokenRandomize; public static int TokenRedim;
public static int TokenRem;public static int TokenResume;public static int TokenSelect;public static int TokenSet;public static int TokenStep;public static int TokenSub;public static int TokenThen;public static int TokenTo;
public static int TokenUntil;public static int TokenWend;public static int TokenWhile;public static int TokenXor;public static int TokenIdent;public static int TokenNumber;public static int TokenTrue;public static int TokenFalse;public static int TokenNothing;public static int TokenNull;
public static int TokenEmpty;public static int TokenString;public static int TokenClass;public static int TokenNew;public static int TokenWith;public static int TokenGet;public static int TokenLet;public static int TokenProperty;public static int TokenWithdot;
public static int TokenDefault;public static int TokenReserved;public static int TokenDate;public static int TokenEnd;public static int TokenErase;public static int TokenExplicit;public static int ErrorToken;public static int RuleCount;public static int TableLength;
public static int MaxStackDepth;public static int TokenCodeHD;public static int ShiftLimit;public static int TokenCodeJD;public static int TokenCodeKD;public static int TokenCodeLD;public static int TokenCodeMD;public static int TokenCodeND;public static int TokenCodeOD;

/// <summary>
/// Set-up mirrors DefinitionParser: fresh ExprState objects, cleared recovery state and Initialize
/// with the converter before the lexer is attached.
/// </summary>
private int lookahead=-1;private int errorFlag=0;private int errorCount=0;public ExpressionParser2(System.Collections.ArrayList items,PageConverter converter){
ExecutionScope=new ExprState(); RuntimeState=new ExprState(); errorFlag=0;errorCount=0;lookahead=-1;Initialize(converter);VbLexer lexer=new VbLexer(items,true); lexer.Attach(this);

// Parse's result is dropped and Reset always runs afterwards.
Parse(lexer); Reset();}private int Parse(VbLexer lexer){
// flag is set by some rules (218, 219, 230, 231, 257, 258) and cleared by others. Rules 91 and 92
// pass its current value to EmitSafeReference, so the order in which rules reduce decides what it sees.
int tableIndex=0;int stateTop=-1;int valueTop=-1;int top=0;int gotoIndex,rule,action;int state=0;bool flag=false;
int[] states=new int[MaxStackDepth];ExprState[] values=new ExprState[MaxStackDepth];for (;;){try{
// Each pass pushes a copy of ExecutionScope. Exceptions are handed to CodeContext.ReportError, and
// parsing continues.
if((stateTop=stateTop+1)>MaxStackDepth-1){ReportError("pcyacc internal stack overflow","",lexer);return 1;}states[stateTop]=state;valueTop++;if(ExecutionScope==null){values[valueTop]=ExecutionScope;}else{values[valueTop]=(ExprState)ExecutionScope.Clone();}
bool shifted=false;
// Shifts use the same slot-and-check scheme on this class's tables, consuming the token and
// copying RuntimeState into ExecutionScope.
for (;;){action=ActionBase[state];if ( action>ShiftLimit){if(lookahead<0){lookahead=lexer.Advance();if(lookahead<0){lookahead=0;}}
action+=lookahead; if(action>=0&&action<TableLength){if(CheckTable[action=ActionTable[action]]==lookahead){lookahead=-1;if(RuntimeState==null){ExecutionScope=RuntimeState;}else{ExecutionScope=(ExprState)RuntimeState.Clone();}state=action;if(errorFlag>0){errorFlag--;}shifted=true;break;}}}
// A -2 default defers to the state's token list in ExceptionTable, where a negative action
// accepts.
if((action=DefaultReduce[state])==-2){if(lookahead<0){lookahead=lexer.Advance();if(lookahead<0){lookahead=0;}} tableIndex=0;while(ExceptionTable[tableIndex]!=-1||ExceptionTable[tableIndex+1]!=state){tableIndex+=2;} tableIndex+=2;
 while(ExceptionTable[tableIndex]>=0&&ExceptionTable[tableIndex]!=lookahead){tableIndex+=2;}if((action=ExceptionTable[tableIndex+1])<0){return 0;}}if(action!=0){break;}
// Recovery drops tokens while errorFlag is 3, and otherwise unwinds to a state that shifts
// ErrorToken.
if(errorFlag==3){if(lookahead==0){return 1;}lookahead=-1;continue;}if(errorFlag<0||errorFlag>3){break;}
if(errorFlag==0){errorCount++;}errorFlag=3;while(stateTop>=0){action=ActionBase[states[stateTop]]+ErrorToken;
if(action>=0&&action<TableLength&&CheckTable[ActionTable[action]]==ErrorToken){state=ActionTable[action];shifted=true;break;}stateTop--;valueTop--;}if(!shifted){return 1;}break;}
if(shifted){continue;}
stateTop-=RuleLength[action];top=valueTop;valueTop-=RuleLength[action];
if(values[valueTop+1]==null){ExecutionScope=values[valueTop+1];}else{ExecutionScope=(ExprState)values[valueTop+1].Clone();}rule=action; action=RuleLhs[action]; gotoIndex=GotoBase[action]+states[stateTop]+1;if(gotoIndex>=TableLength||CheckTable[state=ActionTable[gotoIndex]]!=-action){state=ActionTable[GotoBase[action]];}
if(CodeContext.HasFailed()){return 0;}
 // Rule 18 resets CodeContext.Results; other cases use the Results scope and argument-count
 // stacks, emit code or set flag.
 switch(rule){default:break;case 18:{CodeContext.Results.Reset();break;}
// Rule 42 opens a scope one above the second-last symbol's Rank, so a Rank of 2 opens scope 3.
case 41:{ CodeContext.Results.PushScope(0); break;}case 42:{ base.References.WriteIndentedValue(values[top-1].Rank); CodeContext.Results.PushScope(values[top-1].Rank+1); break;}case 43:{ base.References.WriteIndent(values[top-1].Rank);
// Rule 43 replaces the top scope with its sum with Rank: top 2 and Rank 3 give 5. Rule 45 sets the
// reduced Rank to one more than the second-last symbol's, so 4 gives 5.
CodeContext.Results.PushScope(CodeContext.Results.PopScope()+values[top-1].Rank); break;}case 44:{ base.ExecutionScope.Rank=0; break;}case 45:{ base.ExecutionScope.Rank=values[top-1].Rank+1; break;}case 47:{ base.Arithmetic.MarkUsageRead(values[top]); break;}
// Rules 49 to 68 each pass EmitBinaryOperator one fixed character per rule.
case 48:{ base.Arithmetic.MarkUsageWrite(values[top]); break;}case 49:{ base.Statements.EmitBinaryOperator('+'); break;}case 50:{ base.Statements.EmitBinaryOperator('-'); break;}case 51:{ base.Statements.EmitBinaryOperator('*'); break;}
case 52:{ base.Statements.EmitBinaryOperator('/'); break;}case 53:{ base.Statements.EmitBinaryOperator('>'); break;}case 54:{ base.Statements.EmitBinaryOperator('<'); break;}case 55:{ base.Statements.EmitBinaryOperator('\\'); break;}
case 56:{ base.Statements.EmitBinaryOperator('='); break;}case 57:{ base.Statements.EmitBinaryOperator('^'); break;}case 58:{ base.Statements.EmitBinaryOperator('&'); break;}case 59:{ base.Statements.EmitBinaryOperator('N'); break;}
case 60:{ base.Statements.EmitBinaryOperator('L'); break;}case 61:{ base.Statements.EmitBinaryOperator('G'); break;}case 62:{ base.Statements.EmitBinaryOperator('A'); break;}case 63:{ base.Statements.EmitBinaryOperator('O'); break;}
case 64:{ base.Statements.EmitBinaryOperator('X'); break;}case 65:{ base.Statements.EmitBinaryOperator('Q'); break;}case 66:{ base.Statements.EmitBinaryOperator('M'); break;}case 67:{ base.Statements.EmitBinaryOperator('I'); break;}
// Rule 76 passes the whole last value, 77 and 80 pass its Text, and 78 to 83 emit fixed literals
// without reading the stack.
case 68:{ base.Statements.EmitBinaryOperator('%'); break;}case 76:{ base.Statements.EmitValueLiteral(values[top]); break;}
case 77:{ base.Statements.EmitStringLiteral(values[top].Text); break;}case 78:{ base.Statements.EmitBooleanLiteral("true"); break;}case 79:{ base.Statements.EmitBooleanLiteral("false"); break;}
case 80:{ base.Statements.EmitDateTime(values[top].Text); break;}case 81:{ base.Statements.EmitEmptyString(); break;}case 82:{ base.Statements.EmitDbNull(); break;}
// Rules 86 and 87 pop the top argument count and push it straight back; 85 and 87 also open a
// scope of 0.
case 83:{ base.Statements.EmitNothing(); break;}case 84:{ CodeContext.Results.PushArgCount(0); break;}case 85:{ CodeContext.Results.PushArgCount(0); CodeContext.Results.PushScope(0); break;}case 86:{ CodeContext.Results.PushArgCount(CodeContext.Results.PopArgCount()); break;}
case 87:{ CodeContext.Results.PushArgCount(CodeContext.Results.PopArgCount()); CodeContext.Results.PushScope(0); break;}case 88:{ base.Operators.EmitMemberAccess(values[top]); break;}case 89:{ base.Operators.EmitMemberAccess(values[top-2]); break;}
// Rule 90 marks the stacked object resolved before EmitMemberAccess reads it, so the mark stays on
// that entry.
case 90:{ values[top-1].IsResolved=true; base.Operators.EmitMemberAccess(values[top-1]); break;}
// flag is cleared by rules 215 to 217, 227 to 229, 260 to 262, 266 and 269, while rule 232 always
// passes false.
case 91:{ base.Arithmetic.EmitSafeReference(values[top].Text,flag); break;}case 92:{ base.Arithmetic.EmitSafeReference(values[top-2].Text,flag); break;}
case 93:{ base.References.PushNamedValue(values[top-1].Text); break;}case 96:{ base.References.PushNamedValue(values[top-2].Text); break;}case 97:{ base.References.PushNamedValue(values[top-2].Text); break;}
case 98:{ base.Operators.EmitGuardedCall(values[top-2]); break;}case 99:{ base.Operators.EmitGuardedCall(values[top-2]); break;}case 102:{ base.References.ApplyArgumentTypes(values[top-1].Text); break;}
case 105:{ base.Operators.EmitObjectCall(values[top-1]); break;}case 108:{ base.Operators.EmitGuardedCall(values[top-1]); break;}case 111:{ base.References.PushNamedValue(values[top-1].Text); break;}
// Rules 114, 116 and 117 reuse an earlier stacked object as the reduced value, so rule 117's
// IsResolved mark shows in ExecutionScope too.
case 112:{ base.Operators.EmitVariable(values[top]); break;}case 113:{ base.Operators.EmitMemberReference(values[top]); break;}case 114:{ base.ExecutionScope=values[top-1]; break;}
case 115:{ base.ExecutionScope=base.Operators.CreateThisReference(); break;}case 116:{ base.ExecutionScope=values[top-3]; break;}
// Rules 118 and 123, 119 and 124, and 120 and 126 differ only in the boolean they pass.
case 117:{ base.ExecutionScope=values[top-2]; values[top-2].IsResolved=true; break;}case 118:{ base.Operators.EmitBoundSet(values[top-2],true); break;}case 119:{ base.Operators.EmitBoundAssign(values[top-3],true); break;}
case 120:{ base.References.AssignValue(values[top-2],true); break;}case 122:{ base.Arithmetic.EmitSymbolUse(values[top-3].Text); break;}case 123:{ base.Operators.EmitBoundSet(values[top-2],false); break;}
case 124:{ base.Operators.EmitBoundAssign(values[top-3],false); break;}case 125:{ base.Arithmetic.EmitSymbolUse(values[top-3].Text); break;}case 126:{ base.References.AssignValue(values[top-2],false); break;}
case 127:{ base.Operators.EmitMemberReference(values[top]); break;}case 128:{ base.Operators.EmitNewObject(values[top]); break;}case 129:{ base.Operators.EmitNewObject(values[top-1]); break;}
// Rules 139 to 147, except 141, call MarkAsLocked, and 140 and 143 to 147 mark the value resolved
// first.
case 132:{ base.Operators.BeginWithBlock(); break;}case 133:{ base.Operators.EndWithScope(); break;}case 139:{ base.Arithmetic.MarkAsLocked(values[top-2],true); break;}
case 140:{ values[top-3].IsResolved=true; base.Arithmetic.MarkAsLocked(values[top-3],true); break;}case 141:{ base.Arithmetic.EmitComment(values[top].Text); break;}case 142:{ base.Arithmetic.MarkAsLocked(values[top-2],true); break;}
case 143:{ values[top-3].IsResolved=true; base.Arithmetic.MarkAsLocked(values[top-3],true); break;}case 144:{ values[top-3].IsResolved=true; base.Arithmetic.MarkAsLocked(values[top-3],false); break;}case 145:{ values[top-3].IsResolved=true; base.Arithmetic.MarkAsLocked(values[top-3],false); break;}
case 146:{ values[top-3].IsResolved=true; base.Arithmetic.MarkAsLocked(values[top-3],false); break;}case 147:{ values[top-3].IsResolved=true; base.Arithmetic.MarkAsLocked(values[top-3],false); break;}case 155:{ base.Arithmetic.SetConstantType(values[top-2]); break;}
case 156:{ base.Arithmetic.SetConstantType(values[top-2]); break;}case 162:{ base.References.PushCombinedTypeOfTwo(values[top-1].Text); break;}case 163:{ base.References.PushCombinedTypeOfThree(values[top-3].Text); break;}
case 165:{ base.ExecutionScope=values[top-3]; break;}
// Rule 166 keeps the last symbol itself as the reduced value and also records its use.
case 166:{ base.ExecutionScope=values[top]; base.Arithmetic.EmitSymbolUse(values[top].Text); break;}case 168:{ base.References.ResolveReturnType(values[top-2].Text); break;}
// Entering a subroutine sets flag, so safe references reduced later get true until a clearing rule
// reduces.
case 218:{ base.Arithmetic.EnterSubroutine(values[top],false); flag=true; break;}case 219:{ base.Arithmetic.EnterSubroutine(values[top],false); flag=true; break;}
// These rules clear flag so that a later EmitSafeReference call gets false.
case 227:{flag=false; break;}case 228:{flag=false; break;}case 229:{flag=false; break;}
case 230:{ base.Arithmetic.EnterSubroutine(values[top],false); flag=true; break;}case 231:{ base.Arithmetic.EnterSubroutine(values[top],false); flag=true; break;}case 232:{ base.Arithmetic.EmitSafeReference(values[top].Text,false); break;}
case 249:{ base.Arithmetic.EnterVariableScope(values[top-1].Text); break;}case 250:{ base.Arithmetic.EnterVariableScope(values[top-1].Text); break;}
case 251:{ CodeContext.Symbols.PopScope(); break;}
case 212:{ CodeContext.Symbols.PopScope(); break;}
case 224:{ CodeContext.Symbols.PopScope(); break;}
case 270:{ CodeContext.Symbols.PopScope(); break;}
case 257:{ flag=true; break;}case 258:{ flag=true; break;}
case 260:{ flag=false; break;}case 261:{ flag=false; break;}case 262:{ flag=false; break;}
// The property rules use the same token codes per rule number as DefinitionParser's
// EmitPropertyWrite calls.
case 265:{ base.Arithmetic.EmitPropertyRead(values[top].Text,Parser.TokenLet); break;}case 268:{ base.Arithmetic.EmitPropertyRead(values[top].Text,Parser.TokenSet); break;}
case 263:{ base.Arithmetic.EmitPropertyRead(values[top].Text,Parser.TokenGet); break;}
case 266:{ flag=false; break;}case 269:{ flag=false; break;}
case 267:{ CodeContext.Symbols.PopScope(); break;}
case 264:{ CodeContext.Symbols.PopScope(); break;}
// An exception in any action goes to CodeContext.ReportError, and the next pass pushes the state
// the goto chose.
case 215:{flag=false; break;}case 216:{flag=false; break;}case 217:{flag=false; break;}}}catch(System.Exception ex){CodeContext.ReportError(ex.ToString());}}
}public void ReportError(string message,string detail,VbLexer lexer){Console.WriteLine(message+detail);}

} // class ExpressionParser2
