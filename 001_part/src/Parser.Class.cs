/// <summary>
/// Parses a list of source lines with a table-driven shift-reduce parser fed by a VbLexer, and
/// emits code through an action each time a grammar rule is reduced. The constructor sets up the
/// shared state (ExecutionScope, RuntimeState, CodeContext), calls Initialize, attaches the lexer
/// and runs Parse to completion before calling Reset, so all the work happens during construction.
/// Parse keeps a state stack and a parallel ExprState value stack. A shift copies RuntimeState into
/// ExecutionScope, and a reduce seeds ExecutionScope from the rule's first right-hand value;
/// whatever ExecutionScope holds after the rule's action is pushed as the value of the new
/// nonterminal. The actions pass values to the References, Statements, Operators and Arithmetic
/// emitters and to the scope and argument-count stacks of CodeContext.Results, while two locals,
/// modifiers and declaring, carry declaration context from one reduction to later ones.
/// </summary>
public class Parser : TranslationContext
{
	/// <summary>
	/// Lookup for states whose DefaultAction is -2: a (-1, state) header is followed by (token,
	/// action) pairs, and the list ends at a negative token entry; the entry after that terminator
	/// is the action used when no token matched.
	/// </summary>
	public static int[] ExceptionTable;
	/// <summary>
	/// Packed transition targets, indexed by ActionBase[state] + token for shifts and by
	/// DefaultTable[symbol] + state + 1 for gotos; slot DefaultTable[symbol] itself holds the
	/// fallback goto state.
	/// </summary>
	public static int[] TargetTable;
	/// <summary>
	/// Per-state offset into TargetTable; only states whose value exceeds ShiftBoundary try a shift
	/// on the lookahead, and the same offset is used when probing for ErrorToken during recovery.
	/// </summary>
	public static int[] ActionBase;
	/// <summary>
	/// Per-nonterminal offset into TargetTable for the goto lookup after a reduction.
	/// </summary>
	public static int[] DefaultTable;
	/// <summary>
	/// Left-hand nonterminal of each rule, indexed by rule number.
	/// </summary>
	public static int[] RuleSymbol;
	/// <summary>
	/// Number of right-hand symbols of each rule; a reduction pops exactly this many entries from
	/// both stacks, and zero pops nothing.
	/// </summary>
	public static int[] RuleLength;
	/// <summary>
	/// Indexed by a candidate target state, it holds the symbol that must have led there: the token
	/// code for a shift, or the negated nonterminal code for a goto; a mismatch means the packed
	/// slot belongs to another state.
	/// </summary>
	public static int[] CheckTable;
	/// <summary>
	/// Rule to reduce by in each state when no shift applies; -2 sends the lookup to
	/// ExceptionTable, and 0 is treated as a syntax error.
	/// </summary>
	public static int[] DefaultAction;

	/// <summary>
	/// Token codes. Within this class a few are read as values: TokenPreserve, TokenDim,
	/// TokenPublic, TokenDefault and TokenPrivate become the modifiers passed to declarations, and
	/// TokenGet, TokenLet and TokenSet tell EmitPropertyAccess which accessor is being opened.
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
	/// Pseudo-token shifted during error recovery; a state can recover only if ActionBase plus
	/// ErrorToken lands on a slot whose CheckTable entry equals ErrorToken.
	/// </summary>
	public static int ErrorToken;
	public static int RuleCount;
	/// <summary>
	/// Upper bound for every computed TargetTable index; a shift or goto index at or past it is
	/// treated as no entry.
	/// </summary>
	public static int TableLength;
	/// <summary>
	/// Capacity of both stacks allocated by Parse; pushing past it ends the parse with 1.
	/// </summary>
	public static int StackSize;
	public static int SymbolCodeHD;
	/// <summary>
	/// Threshold on ActionBase: states at or below it skip the shift probe and go straight to their
	/// default action.
	/// </summary>
	public static int ShiftBoundary;
	public static int SymbolCodeJD;
	public static int SymbolCodeKD;
	public static int SymbolCodeLD;
	public static int SymbolCodeMD;
	public static int SymbolCodeND;
	public static int SymbolCodeOD;

	/// <summary>
	/// Current token code: -1 means no token is held, and 0 stands for end of input because a
	/// negative result from lexer.Advance is mapped to 0.
	/// </summary>
	private int lookahead = (-1);
	/// <summary>
	/// Tokens still to be shifted before error recovery ends: set to 3 on an error and decremented
	/// on each shift; while it is 3, a further error discards the lookahead instead of popping
	/// states.
	/// </summary>
	private int errorRecovery = 0;
	/// <summary>
	/// Counts only the errors that start a fresh recovery, that is, those met while errorRecovery
	/// is 0.
	/// </summary>
	private int errorCount = 0;

	/// <summary>
	/// CodeContext is assigned before Parse because the rule actions and the HasFailed check read
	/// it, and the lexer is attached to this instance before Parse asks it for the first token.
	/// </summary>
	public Parser (System.Collections.ArrayList lines, PageConverter converter)
	{  base.ExecutionScope = new ExprState ();
	   RuntimeState = new ExprState ();
	   this.errorRecovery = 0;
	   this.errorCount = 0;
	   this.lookahead = (-1);
	   CodeContext = converter;

	   this.Initialize (converter);

	   VbLexer lexer = new VbLexer (lines, false);
	   lexer.Attach (this);

	   this.Parse (lexer);
	   lexer = null;
	   // Reset runs once parsing has stopped, whichever way Parse returned.
	   this.Reset ();
	}

	private int Parse (VbLexer lexer)
	{  int actionIndex = 0;
	   int stackTop = -1;
	   int valueTop = -1;
	   // Index of the last right-hand value of the rule being reduced, so valueStack[reduceTop -
	   // k] is the value k symbols before it; for a three-symbol rule, reduceTop - 2 is the first
	   // symbol.
	   int reduceTop = 0;
	   int gotoIndex, rule, action;
	   // Declaration modifiers set by rules 148 to 153 and read by the declaration, procedure and
	   // property rules; rules 20 and 21 clear it, and so do the procedure and property headers
	   // after using it.
	   int modifiers = 0;
	   int state = 0;
	   // Set by the procedure and property opening rules (217, 218, 229, 230, 256, 257) and
	   // cleared by their closing rules; rules 90 and 91 pass it to EmitIdentifierReference.
	   bool declaring = false;
	   // The state stack and the value stack are pushed and popped together, which keeps valueTop
	   // equal to stackTop.
	   int[] stateStack = new int [StackSize];		// state stack
	   ExprState[] valueStack = new ExprState [StackSize];		// value stack

	   // Each pass pushes the current state and a copy of ExecutionScope, then either shifts one
	   // token or reduces one rule.
	   while (true)
	   {  try
		  { if ((stackTop = stackTop + 1) > StackSize - 1)
		    { this.ReportError ("pcyacc internal stack overflow", "", lexer);
		      // Overflow is reported through ReportError and ends the parse without trying
		      // recovery.
		      return 1;
		    }

		    stateStack [stackTop] = state;

		    valueTop++;
		    // A clone is pushed so that actions which later change ExecutionScope leave the values
		    // already on the stack untouched; a null scope is pushed as is.
		    if (base.ExecutionScope == null)
		    { valueStack [valueTop] = base.ExecutionScope; }
		    else
		    { valueStack [valueTop] = (ExprState) base.ExecutionScope.Clone ();  }

		    // Set when a token or ErrorToken has been shifted, so the reduce code is skipped and
		    // the next pass pushes the new state.
		    bool shifted = false;
		    // Finds one action for the current state; it repeats only when level-3 recovery drops
		    // a token and tries the state again.
		    while (true)
		    {  if ((action = ActionBase [state]) > (ShiftBoundary))
			  { if (lookahead < 0) if ((lookahead = lexer.Advance ()) < 0) lookahead = 0;
			    // Example: with ActionBase[state] = 100 and lookahead 7, slot 107 of TargetTable
			    // is the candidate, and it is taken only if CheckTable at that target state equals
			    // 7.
			    if ((action = lookahead + action) >= 0 && action < TableLength)
			      if (CheckTable [action = TargetTable [action]] == lookahead)
				{   lookahead = (-1);

					  // The shifted token's value is taken from RuntimeState and becomes
					  // ExecutionScope, which the next pass pushes onto the value stack.
					  if (RuntimeState == null)	
					  { base.ExecutionScope = RuntimeState; }
					  else
					  { base.ExecutionScope = (ExprState) RuntimeState.Clone ();  }
					  
					  state = action;
						// Each successful shift moves error recovery one step back toward normal
						// mode.
						if (errorRecovery > 0) errorRecovery--;
					  shifted = true;
					  break;			// shift to next state
					}
			  }
		      // When no shift matched, the state's default rule applies; -2 means the choice
		      // depends on the lookahead, so the token is read before ExceptionTable is searched.
		      if ((action = DefaultAction [state]) == (-2))
		      { if (lookahead < 0) if ((lookahead = lexer.Advance ()) < 0) lookahead = 0;
			// Scans for the (-1, state) header that opens this state's entries; the loop has no
			// other stop, so every state whose default is -2 needs a header.
			for (actionIndex = 0; ExceptionTable [actionIndex] != (-1) || ExceptionTable [actionIndex + 1] != state; actionIndex = actionIndex + 2) ;
			// Walks the (token, action) pairs after the header and stops at the lookahead or at
			// the negative terminator, whose following entry then serves as the fallback action.
			while (ExceptionTable [actionIndex = actionIndex + 2] >= 0)
			{  if (ExceptionTable [actionIndex] == lookahead)
			    {  break;  }
			 }
			if ((action = ExceptionTable [actionIndex + 1]) < 0)
			{ return 0;  // reject parse actions not specified
			 }
		      }
		      // A nonzero action is the rule number to reduce by; 0 falls through to error
		      // handling.
		      if (action != 0)	// match
			 break;		// exit scanning loop

		      // The handling depends on how recent the last error is: 0 starts a new recovery, 1
		      // or 2 pop for ErrorToken again, and 3 drops the offending token.
		      switch (errorRecovery)
		      {  case 0:	
			   {  errorCount++;
			      // Three tokens must be shifted before another error is counted.
			      errorRecovery = 3;

			      // Pops states until one can shift the error token ErrorToken, using the same
			      // base/check lookup as a normal shift. If the stack empties, recovery fails.
			      while (stackTop >= 0)		
			      {  if ((action = ActionBase [stateStack [stackTop]] + ErrorToken) >= 0 && action < TableLength &&
				   CheckTable [TargetTable [action]] == ErrorToken)
				 {  state = TargetTable [action];  shifted = true;  break;  }

				 // Each failed state is popped together with its value.
				 action = ActionBase [stateStack [stackTop]];
				 stackTop--;
				 valueTop--;
			       }

			      // A non-empty stack means ErrorToken was shifted; this break leaves the switch
			      // and the break after it leaves the inner loop, so the new state is pushed next.
			      if (stackTop >= 0) break;
			      return 1;
			  }
			 // A further error within the recovery window pops for ErrorToken again but is not
			 // counted.
			 case 1:	
			 case 2:
			   { errorRecovery = 3;

			     while (stackTop >= 0)		
			     {  if ((action = ActionBase [stateStack [stackTop]] + ErrorToken) >= 0 && action < TableLength && 
				  CheckTable [TargetTable [action]] == ErrorToken)
				{  state = TargetTable [action];  shifted = true;  break;  }

				action = ActionBase [stateStack [stackTop]];
				stackTop--;
				valueTop--;
			      }

			     if (stackTop >= 0) break;
			     return 1;
			   }

			 // At level 3, an error at end of input (lookahead 0) ends the parse with 1; otherwise
			 // the offending token is dropped and the same state is tried with the next token.
			 case 3:	
			   { if (lookahead == 0) return 1;
			      lookahead = (-1);
			      continue;
			    }

			 default: break;
		      }
		      break;
		    }

		    if (shifted) continue;

		    // Example: for a rule of length 3 with valueTop at 10, reduceTop is 10, valueTop
		    // becomes 7, and the rule's values are at indexes 8, 9 and 10.
		    stackTop = stackTop - RuleLength [action];
		    reduceTop = valueTop;
		    valueTop = valueTop - RuleLength [action];

		    // The nonterminal's value defaults to a copy of its first right-hand value at valueTop
		    // + 1; for an empty rule that slot is just above the stack and holds whatever was last
		    // stored there.
		    if (valueStack [valueTop + 1] == null)
		    { base.ExecutionScope = valueStack [valueTop + 1]; }
		    else
		    { base.ExecutionScope = (ExprState) valueStack [valueTop + 1].Clone ();  }

		    // action processing

		    rule = action;
		    // action now holds the left-hand nonterminal, while rule keeps the rule number for the
		    // switch below.
		    action = RuleSymbol [action];
		    // The nonterminal's base plus the exposed state plus one gives the candidate slot; if
		    // that slot is out of range or its CheckTable entry is not the negated nonterminal,
		    // the fallback TargetTable[DefaultTable[symbol]] is used.
		    gotoIndex = DefaultTable [action] + stateStack [stackTop] + 1;
		    if (gotoIndex >= TableLength || CheckTable [state = TargetTable [gotoIndex]] != -action)
		    { state = TargetTable [DefaultTable [action]];  }

		    // Checked after every goto and before the rule's action runs, so a failure recorded by
		    // the converter stops parsing with 0.
		    if (CodeContext.HasFailed ()) { return 0; }

		    // Rules without a case keep only the default value copy; an action that assigns
		    // ExecutionScope replaces the value pushed for the nonterminal.
		    switch (rule)
		    {		
					case 17:
						{ base.References.WriteComment (valueStack [reduceTop].Text);
								 break;				}
					// Rules 20 and 21 discard any modifiers left from earlier declarations.
					case 20:
						{ modifiers = 0;
								 break;					}
					case 21:
						{ modifiers = 0;
								 break;					}
					case 37:
						{ base.References.WriteIndentation ();
								 break;					}
					// Rules 40 to 42 push a scope entry; rule 42 merges it with the previous top,
					// so a top of 2 with a Rank of 3 becomes one entry of 5.
					case 40:
						{ CodeContext.Results.PushScope (0);
								 break;					}
					case 41:
						{ base.References.WriteIndentedValue (valueStack[reduceTop - 1].Rank);
								 CodeContext.Results.PushScope (valueStack[reduceTop - 1].Rank + 1);
								 break;					}
					case 42:
						{ base.References.WriteIndent (valueStack[reduceTop - 1].Rank);
								 CodeContext.Results.PushScope (CodeContext.Results.PopScope () + valueStack[reduceTop - 1].Rank);
								 break;					}
					// Rules 43 and 44 count with Rank: the base form sets 0 and each extension
					// adds one to the preceding value, so three reductions in a row yield 0, 1 and
					// 2.
					case 43:
						{ base.ExecutionScope.Rank = 0;
								 break;					}
					case 44:
						{ base.ExecutionScope.Rank = valueStack[reduceTop - 1].Rank + 1;
								 break;					}
					// Rules 48 to 67 each emit one binary operator named by a one-character code;
					// the operands are reduced before the operator rule, so the operator is
					// emitted after them.
					case 48:
						{ base.Statements.EmitBinaryOperator ('+');
								 break;					}
					case 49:
						{ base.Statements.EmitBinaryOperator ('-');
								 break;				}
					case 50:
						{ base.Statements.EmitBinaryOperator ('*');
								 break;					}
					case 51:
						{ base.Statements.EmitBinaryOperator ('/');
								 break;					}
					case 52:
						{ base.Statements.EmitBinaryOperator ('>');
								 break;					}
					case 53:
						{ base.Statements.EmitBinaryOperator ('<');
								 break;					}
					case 54:
						{ base.Statements.EmitBinaryOperator ('\\');
						 break;						}
					case 55:
						{ base.Statements.EmitBinaryOperator ('=');
								 break;					}
					case 56:
						{ base.Statements.EmitBinaryOperator ('^');
								 break;					}
					case 57:
						{ base.Statements.EmitBinaryOperator ('&');
								 break;					}
					case 58:
						{ base.Statements.EmitBinaryOperator ('N');
								 break;					}
					case 59:
						{ base.Statements.EmitBinaryOperator ('L');
								 break;				}
					case 60:
						{ base.Statements.EmitBinaryOperator ('G');
								 break;					}
					case 61:
						{ base.Statements.EmitBinaryOperator ('A');
								 break;					}
					case 62:
						{ base.Statements.EmitBinaryOperator ('O');
								 break;					}
					case 63:
						{ base.Statements.EmitBinaryOperator ('X');
								 break;					}
					case 64:
						{ base.Statements.EmitBinaryOperator ('Q');
								 break;					}
					case 65:
						{ base.Statements.EmitBinaryOperator ('M');
								 break;					}
					case 66:
						{ base.Statements.EmitBinaryOperator ('I');
								 break;					}
					case 67:
						{ base.Statements.EmitBinaryOperator ('%');
								 break;					}
					case 68:
						{ base.Statements.EmitNot ();
								 break;					}
					case 69:
						{ base.Statements.EmitNegate ();
								 break;					}
					case 74:
						{ base.Statements.EmitGrouping ();
								 break;					}
					case 75:
						{ base.Statements.EmitValueLiteral (valueStack[reduceTop]);
								 break;					}
					case 76:
						{ base.Statements.EmitStringLiteral (valueStack[reduceTop].Text);
								 break;					}
					case 77:
						{ base.Statements.EmitBooleanLiteral ("true");
								 break;					}
					case 78:
						{ base.Statements.EmitBooleanLiteral ("false");
								 break;					}
					case 79:
						{ base.Statements.EmitDateTime (valueStack[reduceTop].Text);
								 break;					}
					case 80:
						{ base.Statements.EmitEmptyString ();
								 break;					}
					case 81:
						{ base.Statements.EmitDbNull ();
								 break;					}
					case 82:
						{ base.Statements.EmitNothing ();
								 break;					}
					// Rules 83 to 86 maintain the argument-count stack; 85 and 86 pop a count and
					// push it back unchanged, and 84 and 86 also push a scope entry of 0.
					case 83:
						{ CodeContext.Results.PushArgCount (0);
								 break;					}
					case 84:
						{ CodeContext.Results.PushArgCount (0);
								 CodeContext.Results.PushScope (0);
								 break;					}
					case 85:
						{ CodeContext.Results.PushArgCount (CodeContext.Results.PopArgCount ());
								 break;					}
					case 86:
						{ CodeContext.Results.PushArgCount (CodeContext.Results.PopArgCount ());
								 CodeContext.Results.PushScope (0);
								 break;					}
					// The call rules pick the callee's value by its position in the rule, for
					// example reduceTop - 2 for a symbol two places before the last.
					case 87:
						{ base.Operators.EmitFunctionCall (valueStack[reduceTop]);
								 break;					}
					case 88:
						{ base.Operators.EmitFunctionCall (valueStack[reduceTop - 2]);
								 break;					}
					// IsResolved is set on the stacked value before the emitter receives it, and
					// the same pattern recurs in the declaration, ReDim and For rules.
					case 89:
						{ valueStack[reduceTop - 1].IsResolved = true;
								base.Operators.EmitFunctionCall (valueStack[reduceTop-1]);
					 break;					}
					case 90:
						{ base.Arithmetic.EmitIdentifierReference (valueStack[reduceTop].Text, declaring);
								 break;					}
					case 91:
						{ base.Arithmetic.EmitIdentifierReference (valueStack[reduceTop - 2].Text, declaring);
								 break;					}
					case 92:
						{ base.References.WriteImplicitCall (valueStack[reduceTop - 1].Text);
								 break;					}
					case 95:
						{ base.References.WriteCallStatement (valueStack[reduceTop - 2], false);
								 break;					}
					case 96:
						{ base.References.WriteCallStatement (valueStack[reduceTop - 2], false);
								 break;					}
					case 97:
						{ base.Operators.EmitSubStatement (valueStack[reduceTop - 2]);
								 break;					}
					case 98:
						{ base.Operators.EmitSubStatement (valueStack[reduceTop - 2]);
								 break;					}
					case 99:
						{ base.References.WriteSubCall (valueStack[reduceTop]);
								 break;					}
					case 100:
						{ base.References.WriteSubCall (valueStack[reduceTop - 2]);
								 break;					}
					case 101:
						{ base.References.WriteExecuteStatement (valueStack[reduceTop - 1]);
								 break;					}
					case 102:
						{ base.Operators.EmitCallStatement (valueStack[reduceTop]);
								 break;					}
					case 103:
						{ base.Operators.EmitCallStatement (valueStack[reduceTop - 2]);
								 break;					}
					case 104:
						{ base.Operators.EmitCallWithStack (valueStack[reduceTop - 1]);
								 break;					}
					case 105:
						{ base.Operators.EmitCallStatement (valueStack[reduceTop]);
								 break;					}
					case 106:
						{ base.Operators.EmitCallStatement (valueStack[reduceTop - 2]);
								 break;					}
					case 107:
						{ base.Operators.EmitSubStatement (valueStack[reduceTop - 1]);
								 break;					}
					case 108:
						{ base.References.WriteSubCall (valueStack[reduceTop]);
								 break;					}
					case 109:
						{ base.References.WriteSubCall (valueStack[reduceTop - 2]);
								 break;					}
					case 110:
						{ base.References.WriteCallStatement (valueStack[reduceTop - 1], true);
								 break;					}
					case 111:
						{ base.Operators.EmitObjectExpression (valueStack[reduceTop]);
								 break;					}
					case 112:
						{ base.Operators.EmitValueExpression (valueStack[reduceTop]);
								 break;					}
					// Rules 113 to 116 make an earlier right-hand value the nonterminal's value in
					// place of the default copy; they assign the stacked object itself, not a
					// clone.
					case 113:
						{ base.ExecutionScope = valueStack[reduceTop - 1];
								 break;					}
					case 114:
						{ base.ExecutionScope = base.Operators.CreateThisReference ();
								 break;					}
					case 115:
						{ base.ExecutionScope = valueStack[reduceTop - 3];
								 break;					}
					case 116:
						{ base.ExecutionScope = valueStack[reduceTop - 2];
						 valueStack[reduceTop-2].IsResolved = true;
								break;					}
					case 117:
						{ base.Operators.EmitLetStatement (valueStack[reduceTop - 2].Text, true);
								 break;					}
					case 118:
						{ base.Operators.EmitSetStatement (valueStack[reduceTop - 3].Text, true);
								 break;					}
					case 119:
						{ base.References.WriteLetStatement (valueStack[reduceTop - 2], true);
								 break;					}
					case 120:
						{ base.References.WriteResponseWrite ();
								 break;					}
					case 121:
						{ base.References.WriteSetMember (valueStack[reduceTop - 3], true);
								 break;					}
					case 122:
						{ base.Operators.EmitLetStatement (valueStack[reduceTop - 2].Text, false);
								 break;					}
					case 123:
						{ base.Operators.EmitSetStatement (valueStack[reduceTop - 3].Text, false);
								 break;					}
					case 124:
						{ base.References.WriteSetMember (valueStack[reduceTop - 3], false);
								 break;					}
					case 125:
						{ base.References.WriteLetStatement (valueStack[reduceTop - 2], false);
								 break;					}
					case 126:
						{ base.Operators.EmitValueExpression (valueStack[reduceTop]);
								 break;					}
					case 127:
						{ base.Operators.EmitNewObject (valueStack[reduceTop]);
								 break;					}
					case 128:
						{ base.Operators.EmitNewObject (valueStack[reduceTop - 1]);
								 break;					}
					case 131:
						{ base.Operators.WriteWithBlock ();
								 break;					}
					case 132:
						{ base.Operators.WriteEndWith ();
								 break;					}
					// Variable declarations read modifiers but, unlike procedure and property
					// headers, leave it set.
					case 137:
						{ base.Arithmetic.EmitDeclaration (modifiers, valueStack[reduceTop].Text);
								 break;					}
					case 138:
						{ base.Arithmetic.EmitArrayDeclaration (modifiers, valueStack[reduceTop-2]);
								 break;					}
					case 139:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.Arithmetic.EmitArrayDeclaration (modifiers, valueStack[reduceTop-3]) ;
				break;					}
					case 140:
						{ base.Arithmetic.EmitDeclaration (modifiers, valueStack[reduceTop].Text);
								 break;					}
					case 141:
						{ base.Arithmetic.EmitArrayDeclaration (modifiers, valueStack[reduceTop-2]);
								 break;					}
					case 142:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.Arithmetic.EmitArrayDeclaration (modifiers, valueStack[reduceTop-3]);
				 break;					}
					case 143:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.Arithmetic.EmitReDim (valueStack[reduceTop-3]);
								 break;					}
					case 144:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.Arithmetic.EmitReDim (valueStack[reduceTop-3]);
								 break;					}
					case 145:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.Arithmetic.EmitReDimPreserve (valueStack[reduceTop-3]);
								 break;					}
					case 146:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.Arithmetic.EmitReDimPreserve (valueStack[reduceTop-3]);
								 break;					}
					case 148:
						{ modifiers = TokenPreserve;
								 break;					}
					case 149:
						{ modifiers = TokenDim;
								 break;					}
					case 151:
						{ modifiers = TokenPublic;
								 break;					}
					// The two token codes are combined with a bitwise OR, so the result keeps both
					// modifiers only when their codes have no bits in common.
					case 152:
						{ modifiers = TokenPublic | TokenDefault;
								 break;					}
					case 153:
						{ modifiers = TokenPrivate;
								 break;					}
					case 154:
						{ base.Arithmetic.EmitConst (valueStack[reduceTop - 2].Text);
								 break;					}
					case 155:
						{ base.Arithmetic.EmitConst (valueStack[reduceTop - 2].Text);
								 break;					}
					case 160:
						{ base.References.WriteExitFor ();
								 break;					}
					case 161:
						{ base.References.WriteForStatement (valueStack[reduceTop - 1]);
								 break;					}
					case 162:
						{ valueStack[reduceTop - 3].IsResolved = true;
				 base.References.WriteForStatement (valueStack[reduceTop-3]);
								 break;					}
					case 164:
						{ base.ExecutionScope = valueStack[reduceTop - 3];
								 break;					}
					// The identifier's own value becomes the result, and its reference is emitted
					// with declaring forced to false.
					case 165:
						{ base.ExecutionScope = valueStack[reduceTop];
								 base.Arithmetic.EmitIdentifierReference (valueStack[reduceTop].Text, false);
								 break;					}
					case 166:
						{ base.References.WriteNextStatement ();
								 break;					}
					// For Each emits the loop variable reference first and then the loop header
					// from the same value.
					case 167:
						{ base.Arithmetic.EmitIdentifierReference (valueStack[reduceTop-2].Text, false);
				 base.References.WriteForEachStatement (valueStack[reduceTop-2]);
								 break;					}
					case 168:
						{ base.References.WriteEndIf ();
								 break;					}
					case 175:
						{ base.References.WriteIfStatement ();
								 break;					}
					case 181:
						{ base.References.WriteElseIf ();
								 break;					}
					case 182:
						{ base.References.WriteElse ();
								 break;					}
					case 183:
						{ base.References.WriteEndIf ();
								 break;					}
					case 189:
						{ base.References.WriteExitDo ();
								 break;					}
					case 194:
						{ base.References.WriteLoopEnd ();
								 break;					}
					case 195:
						{ base.References.WriteLoopWhile ();
								 break;					}
					case 196:
						{ base.References.WriteLoopUntil ();
								 break;					}
					case 197:
						{ base.References.WriteDoWhile ();
								 break;					}
					case 198:
						{ base.References.WriteDoWhile ();
								 break;					}
					case 199:
						{ base.References.WriteDoUntil ();
								 break;					}
					case 200:
						{ base.References.WriteDoUntil ();
								 break;					}
					case 201:
						{ base.References.WriteDoLoop ();
								 break;					}
					case 202:
						{ base.References.WriteDoLoop ();
								 break;					}
					case 204:
						{ base.References.WriteWendStatement ();
								 break;					}
					case 205:
						{ base.References.WriteWhile ();
								 break;					}
					case 206:
						{ base.References.WriteWhile ();
								 break;					}
					case 210:
						{ base.References.WriteExitFunctionOrSub ();
								 break;					}
					// The true passed here, and the false in rule 223, match the flag that rules
					// 217 and 218, and rules 229 and 230, pass to EmitBeginSub.
					case 211:
						{ base.Arithmetic.EmitEndSub (true);
								 break;					}
					case 214:
						{ declaring = false;
								 break;					}
					case 215:
						{ declaring = false;
								 break;					}
					case 216:
						{ declaring = false;
				 CodeContext.Results.PopScope ();
								 break;					}
					// Rule 217 passes 0 as modifiers and leaves the local unchanged, while rule
					// 218 passes the current modifiers and then clears them.
					case 217:
						{ base.Arithmetic.EmitBeginSub (valueStack[reduceTop], true, 0);
				 declaring = true;
								 break;					}
					case 218:
						{ base.Arithmetic.EmitBeginSub (valueStack[reduceTop], true, modifiers);
				 declaring = true;
				 modifiers = 0;
								 break;					}
					case 222:
						{ base.References.WriteExitFunctionOrSub ();
								 break;					}
					case 223:
						{ base.Arithmetic.EmitEndSub (false);
								 break;					}
					case 226:
						{ declaring = false;
								 break;					}
					case 227:
						{ declaring = false;
								 break;					}
					case 228:
						{ declaring = false;
				 CodeContext.Results.PopScope ();
								 break;					}
					case 229:
						{ base.Arithmetic.EmitBeginSub (valueStack[reduceTop], false, 0);
				 declaring = true;
								 break;					}
					case 230:
						{ base.Arithmetic.EmitBeginSub (valueStack[reduceTop], false, modifiers);
				 declaring = true;
				 modifiers = 0;
								 break;					}
					case 231:
						{ base.References.WriteErase (valueStack[reduceTop].Text);
								 break;					}
					case 238:
						{ base.References.WriteSelectCase ();
								 break;					}
					case 240:
						{ base.References.WriteCaseElse ();
								 break;					}
					case 241:
						{ base.References.WriteCaseClause ();
								 break;					}
					case 242:
						{ base.References.WriteCaseClause ();
								 break;					}
					case 243:
						{ base.References.WriteEndSelect ();
								 break;					}
					case 244:
						{ base.References.WriteOnErrorResumeNext ();
								 break;					}
					case 245:
						{ base.References.WriteOnErrorGoto0 ();
								 break;					}
					case 248:
						{ base.Arithmetic.EmitBeginBlock (valueStack[reduceTop - 1].Text);
								 break;					}
					case 249:
						{ base.Arithmetic.EmitBeginBlock (valueStack[reduceTop - 1].Text);
								 break;					}
					case 250:
						{ base.Arithmetic.EmitEndScope ();
								 break;					}
					case 255:
						{ base.References.WriteExitProperty ();
								 break;					}
					// Property headers set declaring without calling EmitBeginSub; the accessor
					// rules below open the property through EmitPropertyAccess.
					case 256:
						{ declaring = true;
								 break;					}
					case 257:
						{ declaring = true;
								 break;					}
					case 258:
						{ base.Arithmetic.EmitEndSub (false);
								 break;					}
					case 259:
						{ declaring = false;
								 break;					}
					case 260:
						{ declaring = false;
								 break;					}
					case 261:
						{ declaring = false;
								 break;					}
					// The accessor kind is passed as a token code (TokenGet here, TokenLet and
					// TokenSet below), and modifiers is cleared once it has been used.
					case 262:
						{ base.Arithmetic.EmitPropertyAccess (valueStack[reduceTop].Text, TokenGet, modifiers);
						 modifiers = 0;
								 break;					}
					case 264:
						{ base.Arithmetic.EmitPropertyAccess (valueStack[reduceTop].Text, TokenLet, modifiers);
						 modifiers = 0;
								 break;					}
					case 265:
						{ declaring = false;
								 break;					}
					case 267:
						{ base.Arithmetic.EmitPropertyAccess (valueStack[reduceTop].Text, TokenSet, modifiers);
						 modifiers = 0;
								 break;					}
					case 268:
						{ declaring = false;
								 break;					}
					// Rules 270 and 271 emit the same call, and 272 is the form with a seed.
					case 270:
						{ base.References.WriteRandomize ();
								 break;					}
					case 271:
						{ base.References.WriteRandomize ();
								 break;					}
					case 272:
						{ base.References.WriteRandomizeWithSeed ();
								 break;					}
				}
		  }
		  catch(System.Exception ex)
		  { CodeContext.ReportError (ex.ToString ()); } 
		 }
	}

	/// <summary>
	/// Writes the message and detail to standard output, joined with no separator, and does not
	/// stop parsing by itself.
	/// </summary>
	public void ReportError (string message, string detail, VbLexer lexer)
	{	System.Console.WriteLine (message + detail);
		return;
    }
		
}
