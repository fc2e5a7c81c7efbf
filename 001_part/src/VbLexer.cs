/*
 * Turns a list of source blocks into integer tokens for a parser. Attach must run first: it stores
 * the translation context and its page, makes this lexer the page's error location and loads the
 * first block. Each Advance clears the context's RuntimeState and calls ScanToken, which writes
 * the token's text, kind and literal flag there, then records the text for error messages. When a
 * block is used up, ScanToken emits one newline and loads the next block, expanding include blocks
 * into the list, and it returns 0 after the last block.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Globalization;

public class VbLexer : CodeLexer
{
	private PageConverter page;

	private string fileName;

	/// <summary>
	/// Shared with the caller, because include expansion removes and inserts entries in place.
	/// </summary>
	private ArrayList blocks;

	private string currentText;

	/// <summary>
	/// The previous token code, which decides how a dot, a lone =, newlines and block ends are
	/// read.
	/// </summary>
	private int lastToken;

	private int blockIndex = 0;

	/// <summary>
	/// Set by ScanToken when it crosses a line continuation during the current Advance.
	/// </summary>
	private bool continued = false;

	private bool mode = false;

	private ArrayList recentTokens = new ArrayList();

	/// <summary>
	/// Sorted for FindKeyword's binary search and parallel to keywordTokens, which maps each entry
	/// to the token at the same index. The last word is the lowercase form of the marker line that
	/// LoadCurrentBlock writes for text and include blocks.
	/// </summary>
	private string[] keywords = new string[] { "and", "byref", "byval", "call", "case", "class", "const", "dim", "do", "each", "else", "elseif", "empty", "end", "eqv", "erase", "exit", "explicit", "false", "for", "function", "get", "goto", "if", "imp", "in", "is", "let", "loop", "mod", "new", "next", "not", "nothing", "null", "on", "option", "or", "preserve", "private", "property", "public", "randomize", "redim", "rem", "resume", "select", "set", "step", "sub", "then", "to", "true", "until", "wend", "while", "with", "xor", "zane_j_s_p_h_t_m_l_yuri" };

	private int[] keywordTokens = new int[] { Parser.TokenAnd, Parser.TokenByref, Parser.TokenByval, Parser.TokenCall, Parser.TokenCase, Parser.TokenClass, Parser.TokenConst, Parser.TokenDim, Parser.TokenDo, Parser.TokenEach, Parser.TokenElse, Parser.TokenElseif, Parser.TokenEmpty, Parser.TokenEnd, Parser.TokenEqv, Parser.TokenErase, Parser.TokenExit, Parser.TokenExplicit, Parser.TokenFalse, Parser.TokenFor, Parser.TokenFunction, Parser.TokenGet, Parser.TokenGoto, Parser.TokenIf, Parser.TokenImp, Parser.TokenIn, Parser.TokenIs, Parser.TokenLet, Parser.TokenLoop, Parser.TokenMod, Parser.TokenNew, Parser.TokenNext, Parser.TokenNot, Parser.TokenNothing, Parser.TokenNull, Parser.TokenOn, Parser.TokenOption, Parser.TokenOr, Parser.TokenPreserve, Parser.TokenPrivate, Parser.TokenProperty, Parser.TokenPublic, Parser.TokenRandomize, Parser.TokenRedim, Parser.TokenRem, Parser.TokenResume, Parser.TokenSelect, Parser.TokenSet, Parser.TokenStep, Parser.TokenSub, Parser.TokenThen, Parser.TokenTo, Parser.TokenTrue, Parser.TokenUntil, Parser.TokenWend, Parser.TokenWhile, Parser.TokenWith, Parser.TokenXor, Parser.TokenMarker };

	private TranslationContext context = null;

	public VbLexer()
	{
	}

	public VbLexer(ArrayList sourceBlocks, bool mode)
	{
		this.blocks = sourceBlocks;
		this.blockIndex = 0;
		this.mode = mode;
	}

	/// <summary>
	/// Sets savedPosition to the block's starting line and resets lineStart for GetLineNumber. An
	/// include file whose Order is behind the page's Phase is taken out of page.Source, brought up
	/// to that phase and put back. Order is set before the phase step runs, so the file counts as
	/// current from then on. Code blocks get a trailing newline. Text blocks, and include blocks
	/// other than those expanded in phase 0, become the single marker line.
	/// </summary>
	public void LoadCurrentBlock()
	{
		SourceBlock block = (SourceBlock)this.blocks[this.blockIndex];
		this.page.Writer.SetCurrentBlock(block);
		this.fileName = block.FileName;
		savedPosition = block.LineNumber;
		lineStart = 0;
		if (block.Kind == PageProcessor.KindInclude)
		{
			SourceFile file = DocumentRegistry.Find(block.Path);
			bool expanded = false;
			if (file != null)
			{
				if (file.Order < this.page.Phase)
				{
					this.page.Source.RemoveChild(file);
					try
					{
						file.Order = this.page.Phase;
						// Phases 0 to 4 each run one step on the file's target, and any other
						// Phase value runs none.
						switch (this.page.Phase)
						{
						case 0:
							file.EnsureTarget().RunPendingNodes();
							break;
						case 1:
							file.EnsureTarget().RunSecondaryNodes();
							break;
						case 2:
							file.EnsureTarget().RunEngineNodes();
							break;
						case 3:
							file.EnsureTarget().RunFinalNodes();
							break;
						case 4:
							file.EnsureTarget().FinishUpgrade();
							break;
						}
					}
					catch (ExpiredException expired)
					{
						// This exception is thrown again so it reaches the caller; any other
						// failure is only logged, and InsertChild still runs afterwards.
						throw expired;
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.StackTrace);
					}
					this.page.Source.InsertChild(file);
				}
				// With a current scope, the include block is replaced by the file's common nodes
				// and the file is locked. Without one, the file is unlocked and the block stays.
				SymbolNode scope = this.page.Symbols.CurrentScope;
				if (scope != null)
				{
					int index = this.blockIndex;
					this.blocks.RemoveAt(index);
					ArrayList included = file.Target.GetCommonNodes();
					if (included != null)
					{
						// Inserting from the last node back at one index keeps the order: nodes a,
						// b, c go in as c, then b, then a, and read a, b, c.
						for (int i = included.Count; i > 0; i--)
						{
							this.blocks.Insert(index, included[i - 1]);
						}
					}
					expanded = true;
					file.Lock();
				}
				else
				{
					file.Unlock();
				}
			}
			if (this.page.Phase == 0)
			{
				if (expanded)
				{
					// When the include was the last block and added no nodes, the index is past
					// the list, and empty text lets ScanToken finish.
					if (this.blockIndex >= this.blocks.Count)
					{
						this.currentText = "";
						this.SetText(this.currentText);
						return;
					}
					this.LoadCurrentBlock();
					return;
				}
			}
			this.currentText = "ZANE_J_S_P_H_T_M_L_YURI\n";
		}
		else if (block.Kind == PageProcessor.KindText)
		{
			this.currentText = "ZANE_J_S_P_H_T_M_L_YURI\n";
		}
		else
		{
			this.currentText = block.Content + "\n";
		}
		this.SetText(this.currentText);
	}

	public VbLexer(string text)
	{
		this.SetText(text);
		this.currentText = text;
	}

	/// <summary>
	/// Text and IsLiteral are cleared first, so operator tokens, which set neither, leave Text
	/// null.
	/// </summary>
	public int Advance()
	{
		this.context.RuntimeState.Text = null;
		this.context.RuntimeState.IsLiteral = false;
		this.continued = false;
		this.lastToken = this.ScanToken();
		if (this.lastToken == Parser.TokenRem)
		{
			this.context.RuntimeState.Text = this.ReadToEndOfLine().Trim();
			lineStart++;
		}
		// When a continuation was crossed before a literal, the literal's text is prefixed with _,
		// a line break and the page's Indent and IndentUnit, so the break is kept in the output.
		if (this.continued && this.context.RuntimeState.IsLiteral)
		{
			this.context.RuntimeState.Text = "_\r\n" + this.page.Indent + this.page.IndentUnit + this.context.RuntimeState.Text;
		}
		this.RememberToken(this.context.RuntimeState.Text);
		return this.lastToken;
	}

	/// <summary>
	/// Keeps only the last five tokens. A token without text is stored as its code turned into a
	/// character, so 40 is stored as (.
	/// </summary>
	private void RememberToken(string token)
	{
		if (this.recentTokens.Count >= 5)
		{
			this.recentTokens.RemoveAt(0);
		}
		if (token == null)
		{
			token = ((char)this.lastToken).ToString();
		}
		this.recentTokens.Add(token);
	}

	public string GetRecentTokens()
	{
		string result = "";
		foreach (string token in this.recentTokens)
		{
			if (token == "ZANE_J_S_P_H_T_M_L_YURI")
			{
				result += " HTMLBLOCK ";
			}
			else
			{
				result = result + token + " ";
			}
		}
		return result;
	}

	public int ScanToken()
	{
		char ch;
		int start = 0;
		this.SkipBlanks();
		if (this.IsAtEnd())
		{
			// One newline token (10) always comes before the next block is loaded, so the last
			// line of every block is ended.
			if (this.lastToken != 10)
			{
				return 10;
			}
			this.blockIndex++;
			if (this.blockIndex < this.blocks.Count)
			{
				this.LoadCurrentBlock();
				return this.ScanToken();
			}
			return 0;
		}
		start = position;
		ch = this.ReadChar();
		// If the line ends before a closing #, the characters read are dropped, and the newline
		// character falls through to the newline branch below.
		if (ch == '#')
		{
			ch = this.ReadChar();
			for (; ch != '#' && !this.IsNewLine(ch); ch = this.ReadChar())
			{
			}
			if (ch == '#')
			{
				string dateText = this.SliceFrom(start).Trim();
				this.context.RuntimeState.Text = dateText;
				return Parser.TokenDate;
			}
		}
		// When the line ends before a ], the newline is unread so that it still forms its own
		// token.
		if (ch == '[')
		{
			for (; ch != ']' && !this.IsNewLine(ch); ch = this.ReadChar())
			{
			}
			if (ch != ']')
			{
				this.Unread();
			}
			this.context.RuntimeState.Text = this.SliceFrom(start);
			return Parser.TokenIdent;
		}
		if (this.IsLetter(ch))
		{
			this.Unread();
			try
			{
				this.context.RuntimeState.Text = this.ReadSymbol();
			}
			catch
			{
			}
			// After a member dot, any word, even a keyword, is an identifier, so obj.End gives
			// TokenIdent. Default after Public is TokenDefault only when Sub, Function or Property
			// follows.
			if (this.lastToken == 46 || this.lastToken == Parser.TokenWithdot)
			{
				return Parser.TokenIdent;
			}
			if (this.lastToken == Parser.TokenPublic && this.context.RuntimeState.Text.ToLower().Equals("default"))
			{
				string nextWord = PeekToken();
				if (this.IsProcedureKeyword(nextWord))
				{
					return Parser.TokenDefault;
				}
				return Parser.TokenIdent;
			}
			return this.LookupKeywordToken(this.context.RuntimeState.Text);
		}
		if (this.IsDigit(ch))
		{
			this.Unread();
			this.context.RuntimeState.Text = this.ReadNumericLiteral();
			string numberText = this.context.RuntimeState.Text;
			double number = 0d;
			try
			{
				number = double.Parse(numberText, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			// With a dot, the value is Double and its text is rewritten in invariant form, so 1.50
			// becomes 1.5. Without one it is Int32 unless it is above int.MaxValue, so 3000000000
			// is Double. A failed parse leaves 0, which gives Int32.
			if (this.context.RuntimeState.Text.IndexOf(".") != -1)
			{
				this.context.RuntimeState.Kind = MemberFlags.Double;
				this.context.RuntimeState.Text = number.ToString(CultureInfo.InvariantCulture);
			}
			else if (!(number > int.MaxValue))
			{
				this.context.RuntimeState.Kind = MemberFlags.Int32;
			}
			else
			{
				this.context.RuntimeState.Kind = MemberFlags.Double;
			}
			this.context.RuntimeState.IsLiteral = true;
			return Parser.TokenNumber;
		}
		if (ch == '.')
		{
			char next = this.ReadChar();
			if (this.IsDigit(next))
			{
				// The digit and the dot are both unread so that .5 is read whole, and this text is
				// not rewritten.
				this.Unread();
				this.Unread();
				this.context.RuntimeState.Text = this.ReadNumericLiteral();
				this.context.RuntimeState.Kind = MemberFlags.Double;
				this.context.RuntimeState.IsLiteral = true;
				return Parser.TokenNumber;
			}
			// After this unread, position is just past the dot, so PeekAt(position - 2) below is
			// the character before it.
			this.Unread();
			// A dot at the start of a statement or after whitespace begins a With member access
			// (TokenWithdot). After ')' or a name it is a member dot (46).
			if (this.lastToken == Parser.TokenRem || this.lastToken == 10 || this.lastToken == 58 || char.IsWhiteSpace(this.PeekAt(position - 2)))
			{
				return Parser.TokenWithdot;
			}
			if (this.lastToken == 41)
			{
				return 46;
			}
			// After any token other than an identifier, such as = in x = .y, the dot is read as
			// TokenWithdot.
			if (this.lastToken != Parser.TokenIdent)
			{
				return Parser.TokenWithdot;
			}
			return 46;
		}
		// &O followed by an octal digit, and &H followed by a hex digit, are Int32 literals kept
		// in that form, such as &HFF. Otherwise the characters read are unread and & is returned
		// as itself.
		if (ch == '&')
		{
			ch = this.ReadChar();
			if (ch == 'O' || ch == 'o')
			{
				ch = this.ReadChar();
				if (!this.IsLowDigit(ch))
				{
					this.Unread();
					this.Unread();
					ch = '&';
				}
				else
				{
					this.Unread();
					this.context.RuntimeState.Text = "&O" + this.ReadNumber();
					this.context.RuntimeState.Kind = MemberFlags.Int32;
					this.context.RuntimeState.IsLiteral = true;
					return Parser.TokenNumber;
				}
			}
			else if (ch == 'H' || ch == 'h')
			{
				ch = this.ReadChar();
				if (!this.IsHexDigit(ch))
				{
					this.Unread();
					this.Unread();
					ch = '&';
				}
				else
				{
					this.Unread();
					this.context.RuntimeState.Text = "&H" + this.ReadHexNumber();
					this.context.RuntimeState.Kind = MemberFlags.Int32;
					this.context.RuntimeState.IsLiteral = true;
					return Parser.TokenNumber;
				}
			}
			else
			{
				this.Unread();
				ch = '&';
			}
		}
		else
		{
			// An apostrophe or // starts a comment (TokenRem), whose rest of line Advance then
			// reads. A single / gives 47.
			if (ch == '\'')
			{
				return Parser.TokenRem;
			}
			if (ch == '/')
			{
				char following = this.ReadChar();
				if (following == '/')
				{
					return Parser.TokenRem;
				}
				this.Unread();
				return 47;
			}
			if (ch == '"')
			{
				this.Unread();
				this.context.RuntimeState.Text = this.ReadSymbol();
				this.context.RuntimeState.Kind = MemberFlags.String;
				this.context.RuntimeState.IsLiteral = true;
				// With SplitScriptEndTag set, the literal is cut two characters into </script> and
				// rejoined with a closing quote, & and an opening quote. So a</script> becomes the
				// pieces a</ and script> joined by &.
				if (BuildContext.SplitScriptEndTag)
				{
					string text = this.context.RuntimeState.Text;
					int index = text.ToLower().IndexOf("</script>");
					if (index != -1)
					{
						string head = text.Substring(0, index + 2);
						string tail = text.Substring(index + 2);
						this.context.RuntimeState.Text = head + "\" & \"" + tail;
					}
				}
				return Parser.TokenString;
			}
			// A ? is reported as an invalid character, and if ReportError returns, the ? is
			// returned as its own code.
			if (ch == '?')
			{
				this.page.ReportError(ResourceLookup.GetString("ErrInvalid_Char"));
			}
			else
			{
				// Two-character comparisons: <> and >< give TokenNe, <= and =< give TokenLe, and
				// >= and => give TokenGe.
				if (ch == '<')
				{
					char first = ch;
					ch = this.ReadChar();
					if (ch == '>')
					{
						return Parser.TokenNe;
					}
					if (ch == '=')
					{
						return Parser.TokenLe;
					}
					this.Unread();
					return first;
				}
				if (ch == '>')
				{
					char first = ch;
					ch = this.ReadChar();
					if (ch == '=')
					{
						return Parser.TokenGe;
					}
					if (ch == '<')
					{
						return Parser.TokenNe;
					}
					this.Unread();
					return first;
				}
				if (ch == '=')
				{
					char first = ch;
					ch = this.ReadChar();
					if (ch == '>')
					{
						return Parser.TokenGe;
					}
					if (ch == '<')
					{
						return Parser.TokenLe;
					}
					this.Unread();
					// A lone = is TokenEq only as the first token of a line or of the input, and
					// anywhere else it is returned as =.
					if (this.lastToken == 10 || this.lastToken == 0)
					{
						return Parser.TokenEq;
					}
					return first;
				}
				// A colon skips every branch below and is returned as its code 58.
				if (ch != ':')
				{
					if (this.IsNewLine(ch))
					{
						lineStart++;
						// A run of newlines collapses into one token 10, while lineStart still
						// counts each line.
						if (this.lastToken == 10)
						{
							return this.ScanToken();
						}
						return 10;
					}
					else if (ch == '_')
					{
						// An _ before a line end is a continuation: the break and any blank lines
						// after it are skipped, and the next real token is returned. Otherwise _
						// gives 95.
						this.SkipBlanks();
						ch = this.ReadChar();
						if (this.IsNewLine(ch))
						{
							this.continued = true;
							lineStart++;
							int token = this.ScanToken();
							for (; token == 10; token = this.ScanToken())
							{
								lineStart++;
								// At the end of the block, lastToken is set to 10, so the next
								// ScanToken moves on to the next block. Without it, ScanToken
								// would return 10 again and keep this loop running.
								if (this.IsAtEnd())
									this.lastToken = token;
							}
							return token;
						}
						this.Unread();
						return 95;
					}
				}
			}
		}
		return ch;
	}

	private int LookupKeywordToken(string word)
	{
		int index = this.FindKeyword(word);
		if (index != -1)
		{
			return this.keywordTokens[index];
		}
		return Parser.TokenIdent;
	}

	/// <summary>
	/// lineStart counts the newlines crossed since savedPosition. A newline token has already
	/// counted its own line, so it gets no +1. With savedPosition 20, a token on the first line and
	/// the newline that ends that line both report 21.
	/// </summary>
	public int GetLineNumber()
	{
		if (this.lastToken == 10)
		{
			return savedPosition + lineStart;
		}
		return savedPosition + lineStart + 1;
	}

	private bool IsProcedureKeyword(string word)
	{
		word = word.ToLower();
		if (word.Equals("sub") || word.Equals("function") || word.Equals("property"))
		{
			return true;
		}
		return false;
	}

	private int FindKeyword(string word)
	{
		int low = 0;
		int high = 0;
		int middle = 0;
		word = word.ToLower();
		high = this.keywords.Length - 1;
		while (high >= low)
		{
			middle = (high + low) / 2;
			int comparison = word.CompareTo(this.keywords[middle]);
			if (comparison == 0)
			{
				return middle;
			}
			else if (comparison > 0)
			{
				low = middle + 1;
			}
			else if (comparison < 0)
			{
				high = middle - 1;
			}
		}
		return -1;
	}

	/// <summary>
	/// Must run before Advance, which reads context. It loads the first block through
	/// LoadCurrentBlock, which reads page.
	/// </summary>
	public void Attach(TranslationContext translation)
	{
		this.context = translation;
		this.page = translation.CodeContext;
		this.page.ErrorLocation = this;
		this.LoadCurrentBlock();
	}

	/// <summary>
	/// Before any block sets fileName, or when a block has none, the path of the page's source is
	/// used.
	/// </summary>
	public string GetFileName()
	{
		if (this.fileName == null)
		{
			return this.page.Source.GetFilePath();
		}
		return this.fileName;
	}
}
