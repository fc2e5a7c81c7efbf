/*
 * Scans a string one character at a time and keeps a single cursor, position, into a char copy of
 * the text. Every Read method moves that shared cursor. Most of them call SkipBlanks, note the
 * start index and consume a run of matching characters. They then step back one with Unread, so
 * the character that stopped the run is read again by the next call. ReadChar returns '\0' at the
 * end without moving, so callers only Unread when the last character was not '\0'. ReadLine and
 * ReadLineEscaped also turn each line into text ready for a VB or C# string literal.
 */
using System;

//ASP2ASPX
public class CodeLexer
{
	/// <summary>
	/// Holds the same characters as text: reads index this array, while results are cut from text
	/// with Substring. The two must always be set together, as SetText does.
	/// </summary>
	public char[] chars;
	private String text;

	/// <summary>
	/// Index of the next character ReadChar will return; it equals length once the input is used
	/// up. Callers may also set it directly, as PeekToken does to rewind.
	/// </summary>
	public int position;
	private int length;
	public int savedPosition;
	public int lineStart;


	public CodeLexer()
	{
	}


	/// <summary>
	/// Replaces the input and rewinds the cursor and lineStart to the start, so any earlier
	/// position no longer applies.
	/// </summary>
	public void SetText( String value ) 
	{
		position = 0;
		lineStart = 0;

		chars = value.ToCharArray();

		text = value;

		length = chars.Length;
	}

	public CodeLexer( string value ) 
	{
		position = 0;
		lineStart = 0;

		chars = value.ToCharArray();

		text = value;

		length = chars.Length;
	}


	/// <summary>
	/// Returns a space for any negative index, so callers can look one before the start; any other
	/// index goes straight to the array.
	/// </summary>
	public char PeekAt( int pos )
	{
		if ( pos < 0 ) return ' ';

		return chars[ pos ];
	}


	/// <summary>
	/// At the end it returns '\0' and leaves position unchanged, so an Unread after it would step
	/// back over the last real character.
	/// </summary>
	public char ReadChar()
	{
		if ( position >= length )
			return '\0' ;

		char ch = chars[ position ] ;
		position ++ ;
		return ch;
	}

	/// <summary>
	/// Undoes one ReadChar that advanced the cursor; there is no bound check, so call it only after
	/// such a read.
	/// </summary>
	public void Unread()
	{
		position -- ;
	}

	public bool IsAtEnd()
	{
		return ( position >= length ) ;
	}

	public bool IsLetter( char ch )
	{
		if (
			(ch >= 'a' && ch <= 'z') || 
			(ch >= 'A' && ch <= 'Z')
		)
			return true ;
		else
			return false ;
	}


	public bool IsDigit( char ch )
	{
		return ( ( ch >= '0' ) && ( ch <= '9' ) ) ;
	}

	public bool IsBlank( char ch )
	{
		return ch == ' ' || ch == '\t' ;
	}
	
	public bool IsNewLine( char ch )
	{
		return ch == '\n' || ch == '\r';
	}

	public bool IsHexDigit( char ch )
	{
		return this . IsDigit( ch ) || ( ch >= 'a' && ch <= 'f' ) || ( ch >= 'A' && ch <= 'F' );
	}

	public bool IsLowDigit( char ch )
	{
		return ( ( ch >= '0' ) && ( ch <= '8' ) ) ;
	}


	/// <summary>
	/// Returns null at the end. Otherwise it reads up to the next \r or \n, consumes that one
	/// terminator and returns the text before it, escaped by EscapeForVbString. For "ab\ncd" from 0
	/// it returns "ab" and leaves position at 3. With \r\n the line ends at \r, so the next call
	/// reads only the \n and returns an empty string.
	/// </summary>
	public String ReadLine()
	{
		int saveIdx = position;

		if ( this.IsAtEnd() ) //end is null
			return null;

		char ch = this.ReadChar();
		for (   ;
				! this.IsNewLine( ch )
				&& ! this.IsAtEnd() ;
				ch = this.ReadChar() )
		{
		

		} //while


		// The loop stops on a newline or at the end; only in the newline case is the last
		// character read dropped from the slice.
		if ( this.IsNewLine( ch ) )
		{
			// not eof
			return EscapeForVbString(text.Substring(saveIdx, position-1-saveIdx));
		}
		else
		{
			// eof
			return EscapeForVbString(text.Substring(saveIdx));
		}


	}
	
	/// <summary>
	/// Same scan as ReadLine, but the line is escaped for a C# string literal instead.
	/// </summary>
	public String ReadLineEscaped()
	{
		int saveIdx = position;

		if ( this.IsAtEnd() ) //end is null
			return null;

		char ch = this.ReadChar();
		for (   ;
				! this.IsNewLine( ch )
				&& ! this.IsAtEnd() ;
				ch = this.ReadChar() )
		{
		

		} //while


		if ( this.IsNewLine( ch ) )
		{
			// not eof
			return EscapeForCSharpString(text.Substring(saveIdx, position-1-saveIdx));
		}
		else
		{
			// eof
			return EscapeForCSharpString(text.Substring(saveIdx));
		}


	}
	/// <summary>
	/// Rewrites text for a double-quoted C# literal. %&gt; is split so the result cannot close an
	/// ASP block, each backslash is doubled, each double quote gets a backslash, and any \n becomes
	/// a backslash and n.
	/// </summary>
	private String EscapeForCSharpString( String sentence )
	{
		String lret = "";
		int index = -1;
		int i = 0;

		sentence = sentence.Replace( "%>", "% >");

		for ( i = 0 ; i < sentence.Length ; i ++ )
		{
			// Copies the run since the previous backslash, then the backslash doubled. For a\b
			// this builds a\\ with index 1, and the tail b is added after the loop.
			if ( sentence[ i ] == '\\' )
			{
				lret = lret + sentence.Substring( index + 1, i - index - 1 ) + "\\\\";
				index = i;
			}
		}

		// An empty lret means no backslash was seen, so the text passes through unchanged.
		if ( lret == "" )
			lret = sentence;
		else
			lret = lret + sentence.Substring( index + 1);

		i = 0;
		sentence = lret;
		lret = "";
		// Quotes are handled after backslashes, so the backslash added before each quote is not
		// itself doubled.
		i = sentence.IndexOf("\"");
		index = 0;
		while ( i != -1 )
		{
			lret += sentence.Substring(index, i - index);
			lret += "\\\"";
			index = i + 1;
			i = sentence.IndexOf("\"", index);
		}
		if ( lret == "" )
			lret = sentence;
		else
			lret = lret + sentence.Substring( index);

        lret = lret.Replace("\n","\\n");
		return lret;
	}


	/// <summary>
	/// VB form of the escaping: newlines become spaces, %&gt; is split, backslashes are doubled and
	/// each double quote is doubled. So say "hi" comes out as say ""hi"".
	/// </summary>
	private static String EscapeForVbString( String sentence )
	{
		String lret = "";
		int index = -1;
		int i = 0;

		sentence = sentence.Replace('\n', ' ');
		sentence = sentence.Replace( "%>", "% >");

		for ( i = 0 ; i < sentence.Length ; i ++ )
		{
			if ( sentence[ i ] == '\\' )
			{
				lret = lret + sentence.Substring( index + 1, i - index - 1 ) + "\\\\";
				index = i;
			}
		}

		if ( lret == "" )
			lret = sentence;
		else
			lret = lret + sentence.Substring( index + 1);

		i = 0;
		sentence = lret;
		lret = "";
		i = sentence.IndexOf("\"");
		index = 0;
		while ( i != -1 )
		{
			lret += sentence.Substring(index, i - index);
			lret += "\"\"";
			index = i + 1;
			i = sentence.IndexOf("\"", index);
		}
		if ( lret == "" )
			lret = sentence;
		else
			lret = lret + sentence.Substring( index);

		return lret;
	}

	private bool IsOctalDigit( char ch )
	{
		return  ( ch >= '0' && ch <= '7' );
	}

	/// <summary>
	/// Consumes spaces and tabs; the first other character is put back unless the end was reached.
	/// </summary>
	public void SkipBlanks()
	{
		char c = this.ReadChar();
		for (   ;
				this.IsBlank( c ) ;
				c = this.ReadChar() )
		{

		} //while


		if (   ! this.IsBlank( c )
			&& c != '\0' ) 
				this.Unread();
	}

	//for copy to other parser
	public String SliceFrom( int beginPos )

	{
		// Returns the text from beginPos up to, but not including, the current position; beginPos
		// must be an earlier cursor value.
		return text.Substring( beginPos, position - beginPos );
	}

	/// <summary>
	/// Skips blanks, then takes the run of characters accepted by IsLowDigit. A blank that stops
	/// the run is consumed rather than put back, and Trim removes it from the result. For "12 x"
	/// from 0 it returns "12" with position at 3.
	/// </summary>
	public String ReadNumber()
	{
		String result ;
		int beginPos = 0 ;

		char ch = '\0' ;

		this.SkipBlanks();
		beginPos = position ;

		ch = this.ReadChar();
		for (   ;
				this.IsLowDigit( ch ) ;
				ch = this.ReadChar() )
		{

		} //while


		if (   ! this.IsBlank( ch )
			&& ch != '\0' ) //when EOF, not this.Unread();
				this.Unread();

		result = text.Substring( beginPos, position - beginPos ).Trim();

		return result;
	}


	/// <summary>
	/// Same pattern as ReadNumber, accepting 0-9, a-f and A-F.
	/// </summary>
	public String ReadHexNumber()
	{
		int beginPos = 0 ;


		char ch = '\0' ;
		this.SkipBlanks();
		beginPos = position ;

		ch = this.ReadChar();
		for (   ;
				this.IsHexDigit( ch ) ;
				ch = this.ReadChar() )
		{

		} //while


		if (   ! this.IsBlank( ch )
			&& ch != '\0' ) //when EOF, not this.Unread();
				this.Unread();

		return text.Substring( beginPos, position - beginPos ).Trim();
	}


	/// <summary>
	/// Reads a decimal literal that starts with a digit or a dot and continues through digits, dots
	/// and an exponent. After e or E a sign is consumed. Any other non-digit is put back and read
	/// again by the loop, so "1.5e-3" yields "1.5e-3" and "1ex" yields "1e".
	/// </summary>
	public String ReadNumericLiteral()
	{
		int beginPos = 0 ;

		char ch = '\0' ;
		this.SkipBlanks();
		beginPos = position ;

		ch = this.ReadChar();
		if (   this.IsDigit( ch ) 
			|| ch ==  '.')
		{
			while ( this.IsDigit( ch ) || 
					ch == '.' ||
					ch == 'e' ||
					ch == 'E' ) 
			{
				if (	(	ch ==  'e' ||
							ch == 'E' )  ) 
				{
					ch = this.ReadChar() ;
					if (	ch == '+' ||
							ch == '-' )
					{
						;
					}
					else if ( ! this.IsDigit( ch ) && ch != '\0' )
					{
						this.Unread() ;
					}
				}

				ch = this.ReadChar() ;

			} //while

			if (   ! this.IsBlank( ch ) &&
					ch != '\0' ) //when EOF, not this.Unread();
						this.Unread();

			return text.Substring( beginPos, position - beginPos ).Trim();
		}


		// Reached when the first character does not start a number; it stays consumed and is
		// returned alone, and '\0' at the end comes back as a one-character string, not null.
		return new string( ch, 1 );

	}

	//for reading variable name
	public String ReadToken()
	{
		// Reads an identifier that may contain dots (obj.prop stays one token), a double-quoted
		// string, or one other character. It returns null only at the end of input.
		int beginPos = 0 ;

		char ch = '\0' ;
		this.SkipBlanks();
		beginPos = position ;

		ch = this.ReadChar();
		if ( this.IsLetter( ch ) ||  ch == '_')
		{

			while ( this.IsLetter( ch ) || 
					this.IsDigit( ch ) || 
					ch == '_' || ch == '.' ) 
			{
				ch = this.ReadChar() ;

			} //while


			if (   ! this.IsBlank( ch ) &&
					ch != '\0' ) //when EOF, not this.Unread();
						this.Unread();

			return text.Substring( beginPos, position - beginPos ).Trim() ;
		}
		else if ( ch == '\"' )
		{
			// Reads to the closing quote, where a doubled quote continues the literal; the result
			// keeps its quotes, so "a""b" is returned whole. A newline ends an unclosed literal
			// and is put back for the next read.
			ch = this.ReadChar();
			while ( true )
			{
				while ( ch != '\"' &&
						! this.IsAtEnd() &&
						! this.IsNewLine( ch ) )
				{
					ch = this.ReadChar();
				}
				if ( ch != '\"' )
				{
					if ( this.IsNewLine( ch ) )
						this.Unread();
					break;
				}
				ch = this.ReadChar();
				if ( ch != '\"' )
				{
					if ( ch != '\0' )
						this.Unread();
					break;
				}
				ch = this.ReadChar();
			}
			return text.Substring( beginPos, position - beginPos ).Trim() ;
		}
		else if ( ch == '\0' )
		{
			return null;
		}
		else
		{
			return new string( ch, 1 );
		}
	}
	


	//for read full variable name
	public String PeekToken()
	{
		// Looks ahead with ReadSymbol, not ReadToken, so a dotted name stops at its first dot.
		// Restoring position leaves the cursor where it was.
		int  savedPos = position;

		String result = this.ReadSymbol();
		position = savedPos;

		return result;
	}

	//for reading variable name
	public String ReadSymbol()
	{
		// Same as ReadToken except that a dot ends an identifier, so obj.prop comes back as obj
		// and the dot is the next one-character symbol.
		int beginPos = 0 ;

		char ch = '\0' ;
		this.SkipBlanks();
		beginPos = position ;

		ch = this.ReadChar();
		if ( this.IsLetter( ch ) ||  ch == '_')
		{

			while ( this.IsLetter( ch ) || 
					this.IsDigit( ch ) || 
					ch == '_' ) 
			{
				ch = this.ReadChar() ;

			} //while


			if (   ! this.IsBlank( ch ) &&
					ch != '\0' ) //when EOF, not this.Unread();
						this.Unread();

			return text.Substring( beginPos, position - beginPos ).Trim() ;
		}
		else if ( ch == '\"' )
		{
			ch = this.ReadChar();
			while ( true )
			{
				while ( ch != '\"' &&
						! this.IsAtEnd() &&
						! this.IsNewLine( ch ) )
				{
					ch = this.ReadChar();
				}
				if ( ch != '\"' )
				{
					if ( this.IsNewLine( ch ) )
						this.Unread();
					break;
				}
				ch = this.ReadChar();
				if ( ch != '\"' )
				{
					if ( ch != '\0' )
						this.Unread();
					break;
				}
				ch = this.ReadChar();
			}
			return text.Substring( beginPos, position - beginPos ).Trim() ;
		}
		else if ( ch == '\0' )
		{
			return null;
		}
		else
		{
			return new string( ch, 1 );
		}
	}


	/// <summary>
	/// Unlike ReadLine, the result keeps the newline that ended it and is not escaped: for "ab\ncd"
	/// from 0 it returns "ab\n". At the end it returns an empty string, not null.
	/// </summary>
	public String ReadToEndOfLine()
	{
		int pos = position;

		for ( char c = this.ReadChar() ; !this.IsNewLine(c) && !this.IsAtEnd(); c = this.ReadChar())
		{
			; //do nothing
		}

		return text.Substring( pos, position - pos );
	}


	public String GetFileName()
	{
		return null ;
	}


	/// <summary>
	/// A quoted name is returned with its quotes and stops at the closing quote, a newline or the
	/// end. An unquoted name runs over letters, digits and . \ / _ -, and the character that stops
	/// it is consumed but left out. So "a/b.asp x" gives "a/b.asp" with the cursor after the space.
	/// </summary>
	public String ReadFileName()
	{
		int beginPos = 0 ;

		char ch = '\0' ;
		this.SkipBlanks();
		beginPos = position ;

		ch = this.ReadChar();

		if ( ch == '\"' )
		{
			ch = this.ReadChar();
			while ( ch != '\"' &&
					! this.IsAtEnd() &&
					! this.IsNewLine( ch ) )
			{
				ch = this.ReadChar();
			}

			return text.Substring( beginPos, position - beginPos ).Trim() ;
		}


		while ( this.IsLetter( ch ) || 
				this.IsDigit( ch ) || 
				ch == '.' || ch == '\\' || ch == '/' || ch == '_' || ch == '-') 
		{
			ch = this.ReadChar() ;
		} //while

		// At the end the last read returned '\0' without advancing, so nothing extra was consumed
		// and the whole slice is kept.
		if ( this.IsAtEnd() )
			return text.Substring( beginPos, position - beginPos );
		else
			return text.Substring( beginPos, position - beginPos - 1);
	}


	public int GetLineNumber()
	{
		return 0 ;
	}
}
