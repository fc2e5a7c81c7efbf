/*
 * Converts a list of source blocks into a stream of integer tokens for a parser. Attach links the
 * scanner to its parser and converter and loads the first block. After that, each NextToken call
 * reads one token, fills parser.RootValue with its text, kind and literal flag, and moves to the
 * next block when the current text runs out. Include blocks may be expanded in place into the
 * included file's nodes. Text blocks and unexpanded includes become a single marker line.
 * lastToken is kept between calls, because several cases depend on the token before them.
 */
using System;

public class Scanner : CodeLexer
{
	private PageConverter2 converter;            // reference to the page converter

	private string fileName;      // file name of the current source block
    /// <summary>
    /// Blocks still to be scanned. Include expansion changes this list in place, so blockIndex
    /// always refers to the current, possibly replaced, entry.
    /// </summary>
    private System.Collections.ArrayList blocks;// source blocks to scan
	private string currentText;
	/// <summary>
	/// The token last returned by NextToken. It decides newline collapsing, With-dot versus member
	/// access, a leading '=', and whether "default" is a modifier.
	/// </summary>
	private int lastToken;
	private int blockIndex = 0;
	private bool lineContinued = false;
	private bool isNested = false;

    /// <summary>
    /// Must stay in lowercase sorted order, because FindKeyword binary-searches it. Each entry
    /// pairs by index with keywordTokens, so any insertion must go in the same spot in both arrays.
    /// </summary>
    private string[] keywords = {//<sortable >
        "and", "byref", "byval", "call", "case", "class",
        "const", "dim", "do", "each", "else", "elseif",
        "empty", "end", "eqv", "erase", "exit", "explicit",
        "false", "for", "function", "get", "goto", "if",
        "imp", "in", "is", "let", "loop", "mod",
        "new", "next", "not", "nothing", "null", "on", 
        "option", "or", "preserve", "private", "property", "public", 
        "randomize", "redim", "rem", "resume", "select", "set", 
        "step", "sub", "then", "to", "true", "until", "wend",
        "while", "with", "xor",
		"zz_j_s_p_h_t_m_l_marker"};

    /// <summary>
    /// Parallel to keywords: the entry at index i is the token for keywords[i].
    /// </summary>
    private int[] keywordTokens = {
			Parser2.TokenAnd, Parser2.TokenByref, Parser2.TokenByval, Parser2.TokenCall, Parser2.TokenCase, Parser2.TokenClass,	
			Parser2.TokenConst, Parser2.TokenDim, Parser2.TokenDo, Parser2.TokenEach, Parser2.TokenElse, Parser2.TokenElseif, 
			Parser2.TokenEmpty, Parser2.TokenEnd, Parser2.TokenEqv, Parser2.TokenErase, Parser2.TokenExit, Parser2.TokenExplicit, 
			Parser2.TokenFalse, Parser2.TokenFor, Parser2.TokenFunction, Parser2.TokenGet, Parser2.TokenGoto, Parser2.TokenIf,
			Parser2.TokenImp, Parser2.TokenIn, Parser2.TokenIs, Parser2.TokenLet, Parser2.TokenLoop, Parser2.TokenMod, 
			Parser2.TokenNew, Parser2.TokenNext, Parser2.TokenNot, Parser2.TokenNothing, Parser2.TokenNull, Parser2.TokenOn, 
			Parser2.TokenOption, Parser2.TokenOr, Parser2.TokenPreserve, Parser2.TokenPrivate, Parser2.TokenProperty, Parser2.TokenPublic,
			Parser2.TokenRandomize, Parser2.TokenRedim, Parser2.TokenRem, Parser2.TokenResume, Parser2.TokenSelect, Parser2.TokenSet,
			Parser2.TokenStep, Parser2.TokenSub, Parser2.TokenThen, Parser2.TokenTo, Parser2.TokenTrue, 
			Parser2.TokenUntil, Parser2.TokenWend, Parser2.TokenWhile, Parser2.TokenWith, Parser2.TokenXor, Parser2.TokenMarker
    };

	// variables 
	private ParserBase parser = null;          // object to be populated with VBTokens
    // Methods

	public Scanner()
	{
	}

	public Scanner(System.Collections.ArrayList blocks, bool nested)
	{
		this.blocks = blocks;
		blockIndex = 0;
		isNested = nested;
	}

	public void LoadCurrentBlock()
 {
		// Resets the line base to the block's starting line and the column to zero before its text
		// is scanned.
		SourceBlock block = (SourceBlock )(blocks[blockIndex]);
		converter.BodyWriter.SetBlock(block);

		fileName = block.FileName;
		// Start with the block's line number and column 0 for each line.
        savedPosition = block.LineNumber;
		lineStart = 0;
		// For an include, the included file is first brought up to the converter's current mode.
		// It is removed from Source while its stage runs and inserted again afterwards.
		if (block.Kind == PageProcessor.KindInclude) 
		{
			SourceFile file = DocumentRegistry.Find(block.Path);

			bool expanded = false;
			if (file != null)
			{
				if (file.Order < converter.Mode) 
				{
					converter.Source.RemoveChild(file);
					// ExpiredException ends the conversion. Any other failure is recorded through
					// ReportWarning, and the file still counts as done for this mode.
					try
					{
						file.Order = converter.Mode;
						// Runs only the stage that matches the current mode, 0 to 4. Order records
						// that this file has done that stage.
						switch(converter.Mode)
						{
							case 0:file.EnsureTarget().RunPendingNodes();
								break;
							case 1:file.EnsureTarget().RunSecondaryNodes();
								break;
							case 2:file.EnsureTarget().RunEngineNodes();
								break;
							case 3:file.EnsureTarget().RunFinalNodes();
								break;
							case 4:file.EnsureTarget().FinishUpgrade();
								break;
						}
					}
					catch(ExpiredException e)
					{
						throw e;
					}
					catch(System.Exception e)
					{
						converter.ReportWarning("cs:vblexer.cs: 92: " + e.Message + " : " + e.StackTrace);
					}
					converter.Source.InsertChild(file);
				}
				 
				 SymbolNode dc = converter.Symbols.CurrentScope;
				// Only inside a symbol scope is the include replaced by the included file's common
				// nodes. Inserting them backwards at the same index keeps their order: with [A,
				// Inc, B], index 1 and nodes [X, Y], the list becomes [A, X, Y, B].
				if (dc != null)
				{
					int d = blockIndex;
					blocks.RemoveAt(d);
					System.Collections.ArrayList included = file.Target.GetCommonNodes();
					if (included != null)
					{
						for (int j = included.Count; j > 0; j--)
						{
							blocks.Insert(d, included[j - 1]);
						}
					}
					file.Lock();
					expanded = true;
				}
				else
				{
					file.Unlock();
				}

			}

			// In mode 0 an expanded include is never scanned itself. The block that now sits at
			// the same index is loaded instead, or empty text is set if the list has run out.
			if(converter.Mode == 0)
			{
				if(expanded)
				{
					if (blockIndex >= blocks.Count)
					{
						currentText = "";
						SetText(currentText);
						return;
					}
					LoadCurrentBlock();
					return;
				}
			}
			// Any include that was not expanded in mode 0 yields just the marker keyword line.
			currentText = "ZZ_J_S_P_H_T_M_L_MARKER\n";
		}
		else if (block.Kind == PageProcessor.KindText) 
		{
			currentText = "ZZ_J_S_P_H_T_M_L_MARKER\n";
		}
		else
		{
			currentText = block.Content + "\n";
		}

	    SetText(currentText);
    }

	/*
Constructor.
*/
	public Scanner(string text)
  {
		SetText(text);
		currentText = text;
	}
	
	/*
Read the next token from the input stream.

@return an integer value indicating the kind of token.
*/
	public int NextToken()
	{
		
		// Clears the value slot so that tokens without text do not carry over the previous token's
		// text or literal flag.
		parser.RootValue.Text = null;			// used for variable tokens
		parser.RootValue.IsLiteral = false;
		lineContinued = false;

		lastToken = ReadNextToken();
		// A comment token swallows the rest of the line as its text. The line end is consumed with
		// it, so the line count is advanced here.
		if (lastToken == Parser2.TokenRem)
		{			
			parser.RootValue.Text = ReadToEndOfLine().Trim();
			lineStart++;
		}

		// lineContinued is set while reading across a '_' continuation. A literal that follows one
		// gets a line break and one extra indent unit, so the output keeps the split line.
		if(lineContinued)
		{
			lineContinued = false;
			if(parser.RootValue.IsLiteral)
			{
				parser.RootValue.Text = "\r\n" + converter.Indent + converter.IndentUnit + parser.RootValue.Text;
			}
		}

		return lastToken;
	
	} // end NextToken()

	/// <summary>
	/// Returns a keyword or token constant, or the character itself for single-character
	/// punctuation. It returns 0 when every block is used up.
	/// </summary>
	public int ReadNextToken()
	{
		char ch;
		int start = 0;

		SkipBlanks(); // skip white space

		// At the end of a block it first returns one '\n', so the last statement is always ended.
		// Only on the next call does it advance to the following block.
		if (IsAtEnd())
		{
			if (lastToken != '\n')
			{
				return '\n';
			}

			blockIndex++;

			if (blockIndex < blocks.Count)
			{
				LoadCurrentBlock();
				return ReadNextToken();
			}
			else
			{
				return 0;
			}

		}
		else
		{
			start = position;                  // beginning of the token
		}

		ch = ReadChar();

		// Date literal: the text runs from '#' to the matching '#', with both delimiters kept, as
		// in "#1/2/2000#". If a line end comes first, the last character read goes on to the
		// checks below.
		if (ch == '#')
		{
			ch = ReadChar();
			while ( ch != '#' && !IsNewLine(ch))
				ch = ReadChar();
			if (ch == '#')
			{
				string s1 = SliceFrom(start).Trim();
				parser.RootValue.Text = s1;
				return Parser2.TokenDate;
			}
		}
		
		// Bracketed identifier: the brackets stay in the text. If the line ends before ']', the
		// newline is pushed back so it still becomes a token.
		if (ch == '[')
		{
			while ( ch != ']' && !IsNewLine(ch))
				ch = ReadChar();
			if (ch != ']')
			{
				Unread();
			}
			parser.RootValue.Text = SliceFrom(start);
			return Parser2.TokenIdent;
		}

		if (IsLetter(ch))
		{
			Unread();
			
			try
			{
				parser.RootValue.Text = ReadSymbol();
			}
			catch
			{
			}
			// A word right after '.' or a With-dot is a member name and is never treated as a
			// keyword, so ".End" gives an identifier.
			if (lastToken == '.' || lastToken == Parser2.TokenWithdot)
			{
				return Parser2.TokenIdent;
			}
            // After "public", "default" is a modifier only when Sub, Function or Property
            // follows; otherwise it is a plain identifier.
            if (lastToken == Parser2.TokenPublic && parser.RootValue.Text.ToLower().Equals("default"))
            {
                string subType = PeekToken();
                if (IsProcedureKeyword(subType))
                {
                    return Parser2.TokenDefault;
                }
                else
                {
                    return Parser2.TokenIdent;
                }
            }
            
			return LookupKeywordToken(parser.RootValue.Text);

		}

		if (IsDigit(ch))
		{
			Unread();
			parser.RootValue.Text = ReadNumericLiteral();

			// A literal such as "1.e5" becomes "1.0e5" by inserting a 0 after the dot.
			int ie = parser.RootValue.Text.ToLower().IndexOf(".e");
			string speciliString;
			if(ie != -1)
			{
				speciliString = parser.RootValue.Text.Substring(0, ie + 1);
				speciliString += "0";
				speciliString += parser.RootValue.Text.Substring(ie + 1);
				parser.RootValue.Text = speciliString;
			}	

			string d = parser.RootValue.Text;
			double r = 0;
			try
			{
				r = Double.Parse(d);
			}
			catch
			{
			}
			
			// Kind rule: any '.' makes it Double. An integer up to Int32.MaxValue is Int32.
			// "3000000000" parses above that limit and so becomes Double. A parse failure leaves r
			// at 0, which gives Int32.
			if (parser.RootValue.Text.IndexOf(".") != -1)
			{
				parser.RootValue.Kind = MemberFlags.Double;
			}
			else if(!(r > Int32.MaxValue))
			{
				parser.RootValue.Kind = MemberFlags.Int32;
			}
			else
			{
				parser.RootValue.Kind = MemberFlags.Double;
			}

			parser.RootValue.IsLiteral = true;

			// A trailing dot gets a zero, so "5." becomes "5.0".
			if (parser.RootValue.Text.EndsWith("."))
			{
				parser.RootValue.Text = parser.RootValue.Text + "0";
			}
			
			return Parser2.TokenNumber;
		}

		if (ch == '.')
		{
			// A dot followed by a digit, as in ".5", is read again from the dot as a Double
			// number.
			char char1 = ReadChar();

			if (IsDigit(char1))
			{
				Unread();
				Unread();
				parser.RootValue.Text = ReadNumericLiteral();
				parser.RootValue.Kind = MemberFlags.Double;
				parser.RootValue.IsLiteral = true;
				return Parser2.TokenNumber;
			}

			Unread();
			// A dot at a statement start or after whitespace opens a With member. After ')' or an
			// identifier it is member access. After any other token it is again a With-dot.
			if (lastToken == Parser2.TokenRem || lastToken == '\n' || lastToken == ':' ||
				Char.IsWhiteSpace(PeekAt(position - 2)))
			{
				return Parser2.TokenWithdot;
			}

			if (lastToken == ')')  // case lastToken is right bracket
			{
				return '.';
			}

			if (lastToken != Parser2.TokenIdent)   // case last token is not identifier
			{
				return Parser2.TokenWithdot;
			}

			return '.';
		}
		
		if (ch  == '&')
		{
			ch  = ReadChar();
			
			if (ch   == 'O' || ch  == 'o')
			{
				ch  = ReadChar();
				// "&O" followed by a digit is read as an octal literal and stored in decimal:
				// "&O17" becomes "15". Otherwise both characters are pushed back and '&' is
				// returned as plain punctuation.
				if (!IsLowDigit(ch ))
				{	
					Unread();
					Unread();
					ch  = '&';
				}
				else
				{
					Unread();
					string d = ReadNumber();

					int i = System.Convert.ToInt32(d, 8);

					parser.RootValue.Text = i.ToString();
					parser.RootValue.Kind = MemberFlags.Int32;
					parser.RootValue.IsLiteral = true;
					return Parser2.TokenNumber;
				}
			}
			else if (ch  == 'H' || ch  == 'h')
			{
				ch  = ReadChar();
                if (!IsHexDigit(ch))
				{	
					Unread();
					Unread();
					ch  = '&';
				}
				else
				{
					Unread();
					// A hex literal keeps its digits, behind a "0x" prefix: "&HFF" becomes "0xFF".
					parser.RootValue.Text = "0x" + ReadHexNumber();
					parser.RootValue.Kind = MemberFlags.Int32;
					parser.RootValue.IsLiteral = true;
					return Parser2.TokenNumber;
				}
			}
			else
			{
				Unread();
				ch  = '&';
			}
		}

		
		if (ch == '\'')
		{
			return Parser2.TokenRem;
		}

		
		// A '/' is a comment only when it is doubled. Otherwise the second character is pushed
		// back and '/' is division.
		if (ch == '/')
		{
			char char1 = ReadChar();
			if (char1 == '/')
			{
				return Parser2.TokenRem;
			}
			else
			{
				Unread();
				return '/';
			}
		}

		
		if (ch == '"')
		{
			Unread();
			parser.RootValue.Text = ConvertStringLiteral(ReadSymbol());
			parser.RootValue.Kind = MemberFlags.String;
			parser.RootValue.IsLiteral = true;
			return Parser2.TokenString;
		}

				
		if (ch == '?')
		{
			// After reporting the error, the '?' is still returned as a token.
			converter.ReportError(ResourceLookup.GetString("ErrInvalid_Char"));
		}
		
		else if (ch == '<')
		{
			char char2 = ch; //save incase we can't cancel and return it
			ch = ReadChar();	//look ahead
			if (ch == '>')
			{
				return Parser2.TokenNe;
			}
			else if (ch == '=')
			{
				return Parser2.TokenLe;
			}
			else
			{
				Unread();
				return char2;
			}
		}

		// check for greater than, greater than or equal to
		else if (ch == '>')
		{
			char char1 = ch; //same as above
			ch = ReadChar();	//look ahead
			if (ch == '=')
			{
				return Parser2.TokenGe;
			}
			else if (ch == '<')
			{
				return Parser2.TokenNe;
			}
			else
			{
				Unread();
				return char1;
			}
		}

		// check for equal
		else if (ch == '=')
		{
			char char1 = ch; //same as above
			ch = ReadChar();	//look ahead
			// The reversed forms "=>" and "=<" map to the same tokens as ">=" and "<=". A bare '='
			// at the start of the input or of a line becomes TokenEq, and elsewhere it stays the
			// '=' character.
			if (ch == '>')
			{
				return Parser2.TokenGe;
			}
			else if (ch == '<')
			{
				return Parser2.TokenLe;
			}
			else
			{
				Unread();
				if( lastToken == '\n' || lastToken == 0 )
					return Parser2.TokenEq;
				return char1;
			}		
		}

		else if (ch == ':')
		{
			// statement separator is returned as it is
		}

		// check for CR
		else if (IsNewLine(ch))
		{
			lineStart += 1;
			// Blank lines are counted but collapsed, so the parser never sees two '\n' tokens in a
			// row from here.
			if(lastToken == '\n')
				return ReadNextToken();
			return '\n';
		}

	      // check for _
		else if (ch.Equals('_'))
		{

			// skip white space for new Line token	
			SkipBlanks();
			ch = ReadChar();

			// then check if it's an NL token
			if(IsNewLine(ch))
			{
				// At this point
				//   skip all newlines until
				//   get one that that is not a \r
				lineContinued = true;

				lineStart += 1;
				int t = ReadNextToken();
				for(;t == '\n'; t = ReadNextToken())
				{
					lineStart += 1;
					// If the continuation runs to the end of the block, lastToken is set to '\n'.
					// The end-of-block branch then advances instead of returning '\n' again on
					// every call.
					if (IsAtEnd())
						lastToken = t;
				}
            
				return t;
			}
			else
			{
				Unread();
			}

			return '_';
		}

		return ch;

	} // end ReadNextToken()

	private bool IsProcedureKeyword(string word)
	{
		word = word.ToLower();
		if (word.Equals("sub") || word.Equals("function") || word.Equals("property"))
		{
			return true;
		}
		return false;
	}

	private string ConvertStringLiteral(string literal)
	{
		// Strips the outer quotes and re-escapes the body for C-style syntax. A backslash is
		// doubled and a doubled quote becomes \". For example, "a""b\c" yields "a\"b\\c".
		string inner = literal.Substring(1, literal.Length-2);
		System.Text.StringBuilder escaped = new System.Text.StringBuilder();
		char ch=' ';
		int length = inner.Length;
		for(int i = 0; i < length; i ++)
		{
			ch = inner[i];
			if(ch =='\\') 
			{
				escaped.Append("\\");escaped.Append("\\");
			} 
			else 
			{
				if(ch=='\"') 
				{
					i++;
					ch = inner[i];
					if(ch =='\"') 
					{
						escaped.Append('\\');escaped.Append('"');
						continue;
					} 
					else 
					{
						escaped.Append('\\');
						escaped.Append('"');
						i--;
					}
				}
				escaped.Append(ch);
			}
		}

		// When SplitScriptEndTag is set, a "</script>" inside the string is split into two joined
		// literals after "</". So x</script> becomes "x</"+"script>". Only the first occurrence,
		// found case-insensitively, is split.
		if (BuildContext.SplitScriptEndTag)
		{
			string s = escaped.ToString();
			int index = s.ToLower().IndexOf("<" + "/script>");
			if (index == -1)//not found
			{
				return "\"" + s + "\"";
			}
			else
			{
				string s1 = s.Substring(0, index+2);
				string s2 = s.Substring(index+2);

				return "\"" + s1 + "\"+\"" + s2 + "\"";
			}

		}
		return "\"" + escaped.ToString() + "\"";
	}


	private int LookupKeywordToken(string word)
	{
		int index = FindKeyword(word);
		if (index != -1)
		{
			return keywordTokens[index];
		}
		return Parser2.TokenIdent;
	}

	/*
Calculates the current line position plus 1.

@return the current position.
*/
	public int GetLineNumber()
	{
		if (lastToken == '\n')
        {
            return savedPosition + lineStart;
        } else {
		    return savedPosition + lineStart + 1;
        }
	}

	/// <summary>
	/// Case-insensitive binary search over the sorted keywords array. It returns the index into
	/// keywordTokens, or -1 for an ordinary identifier.
	/// </summary>
	private int FindKeyword(string word)
	{
		int low = 0;
		int high = 0;

		word = word.ToLower();
		high = (keywords.Length - 1);       // Begin binary search
		while (high >= low)                 // and end when low > high
		{
			int i;
			i = (high + low) / 2;
			int i2 = word.CompareTo(keywords[i]);
			if (i2 == 0)
			{
				return i;
			}
			if (i2 > 0)
			{
				low = (i + 1) | 0;              // If target > middle,
			}
			else if (i2 < 0)
			{
				high = (i - 1);              //   target < middle
			}
		}
		return -1;                       // Key not found.
	}



	/// <summary>
	/// Must be called before NextToken. It sets the parser and converter that the scanning code
	/// uses, registers this scanner as the converter's Location, and loads the first block.
	/// </summary>
	public void Attach(ParserBase owner)
	{
		parser = owner;
		converter = owner.Host;
		converter.Location = this;
		LoadCurrentBlock();
	}

	public string GetFileName()
 {
		// The path comes from the converter's source, not from the fileName of the current block.
		return converter.Source.GetFilePath();
	}
}
