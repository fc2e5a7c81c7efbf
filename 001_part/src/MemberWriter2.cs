/*
 * Generates the C# source of one converted method or property accessor from the SymbolNode it is
 * built for. Code is gathered in three parts first: head text from AppendSource, local
 * declarations for members registered with Attach, and body text from AppendBody.
 * BuildMemberDeclaration or BuildAccessor then joins them with a signature or accessor header and
 * closing text. The indent depends on whether the owner's parent is a class.
 */
using System;
using System.Collections;

//ASP2ASPX
public class MemberWriter2: IPositionedNode
{
	private string headCode = null;
	private ArrayList usedMembers = null;
	private string bodyCode = null;
	
	/// <summary>
	/// Links both ways: this writer becomes the owner's sub, and the owner is kept for the Build
	/// methods.
	/// </summary>
	public MemberWriter2( SymbolNode sub )
	{
		this.Owner = sub;
		sub.sub = this;

		bodyCode = "";
	}
	
	/// <summary>
	/// Drops all collected text and the owner so the instance can be reused; Owner is null
	/// afterwards, so BuildAccessor and BuildMemberDeclaration must not run until a new owner is set.
	/// </summary>
	public void Reset()
	{
		headCode = null;
		Owner = null;

		if( usedMembers != null)
			usedMembers.Clear();
		usedMembers = null;
		bodyCode = null;
	}
	
	private SymbolNode owner = null;
	public SymbolNode Owner
	{
		get{ return owner; }
		set{ owner = value; }
	}

	private int referenceCount = 0;
	public int ReferenceCount
	{
		get{ return referenceCount; }
		// The setter adds rather than assigns, so setting ReferenceCount to 1 twice leaves 2.
		set{ referenceCount += value; }
	}

	/// <summary>
	/// True only when the count is exactly 1; then the Build methods return ValueText instead of a
	/// local named after the owner.
	/// </summary>
	public bool Index
	{
		get{ return referenceCount == 1; }
	}
	
	private string valueText = null;
	public string ValueText
	{
		get{ return valueText; }
		set{ valueText = value; }
	}

	public void AppendSource( string code )
	{
		// Text collected here is emitted first, ahead of the signature; the P_SYNOVEL_ZO_U marker in
		// it is later replaced by the current indentation.
		if ( headCode == null )
		{
			headCode = code ;
		}
		else
		{
			headCode = headCode + code;
		}
	}
	public void AppendBody( string code )
	{
		bodyCode += code ;
	}

	/// <summary>
	/// Registers a member to be declared as a local at the top of the output. A void owner is never
	/// added to its own list, members whose Parent is not the owner are ignored, and a repeat is
	/// not added twice. Each member that is added is flagged IsMarked.
	/// </summary>
	public void Attach( SymbolNode member )
	{
		if ( member == Owner && Owner.Kind == SymbolTable.KindVoid )
			return;

		if ( usedMembers == null )
			usedMembers = new ArrayList();

		if ( member.Parent != Owner )
			return;

		if ( !(usedMembers.Contains( member )) )
		{
			member.IsMarked = true;
			usedMembers.Add( member );
		}
	}

	/// <summary>
	/// Emits a property accessor body: a get with a return, or a set block when the ordinal is
	/// nonzero and not Parser2.TokenGet.
	/// </summary>
	public string BuildAccessor()
	{
		// Accessors use a fixed eight-space indent. Output order is head text, accessor header,
		// used-member locals, body, then the closing text in Tcoded; with ordinal 0 no header or
		// closing brace is written.
		string t = "        ";

		string tmp = "";

		string Tcoded = t;

		if ( headCode != null )
		{
			tmp = tmp + headCode.Replace("P_SYNOVEL_ZO_U", t);
		}
		
		tmp = tmp + t;

		if ( Owner.Ordinal == Parser2.TokenGet )
		{
			if ( Index )
			{
				tmp = tmp + "  get \r\n";
				tmp = tmp + t + "  {\r\n";

				Tcoded = Tcoded + "    return " + valueText + ";\r\n";
				Tcoded = Tcoded + t+ "  }\r\n";
			}
			else
			{
				// When the count is not 1, the getter declares a local with the owner's type and
				// name and returns that local.
				tmp = tmp + "  get \r\n";
				tmp = tmp + t + "  {\r\n";

				tmp = tmp + t + "    " ;
				tmp = tmp + AspxCodeBuilder.GetCSharpType(Owner.ResultType) +" "+ Owner.Name +";\r\n";
				tmp = tmp + t ;

				Tcoded = Tcoded + "    return " + Owner.Name + ";\r\n";
				Tcoded = Tcoded + t+ "  }\r\n";
			}
		}
		else if ( Owner.Ordinal != 0 )
		{
			tmp = tmp + "  set { \r\n";
			Tcoded = Tcoded + "  }\r\n";
		}

		tmp = tmp + "\r\n" ;
		
		tmp = tmp + getUsedMember();
		
		tmp = tmp + bodyCode;

		tmp = tmp + Tcoded + "\r\n";

		return tmp;
	}

	/// <summary>
	/// Writes a full method: head text, signature, opening brace, a result local when needed,
	/// used-member locals, body and closing. Members of a class get an eight-space indent, unless
	/// their namespace starts with wsc:, and all others get four.
	/// </summary>
	public string BuildMemberDeclaration()
	{
		bool inClass = false;
		if ( Owner.Parent != null && Owner.Parent.Kind == SymbolTable.KindClosed && ! Owner.Namespace.StartsWith("wsc:") )
		{
			inClass = true;
		}

		string tmp = "";
		string Tcoded = "";

		string t = "    ";
		if ( inClass )
			t += t;

		if ( headCode != null )
		{
			tmp = tmp + headCode.Replace("P_SYNOVEL_ZO_U", t);
		}
		
		string name = Owner.Name;

		// class_initialize, in any letter case, becomes a public constructor named after the
		// parent class and later gets :base(). class_terminate becomes a finalizer.
		if ( inClass && Owner.Name.ToLower().Equals("class_initialize") )
		{
			//Constructor
			tmp = tmp + t + ("public "+ Owner.Parent.Name) ;

			Tcoded = Tcoded + t + "}";
		}
		else if ( inClass && Owner.Name.ToLower().Equals("class_terminate") )
		{
			//Destructor
			tmp = tmp + t + "~" + Owner.Parent.Name ;

			Tcoded = Tcoded + t + "}";
		}
		else if ( Owner.Kind == SymbolTable.KindPending )
		{
			// Pending kind is written as a method that returns a value: modifier, C# type, array
			// brackets when the rank is known, then the name.
			tmp = tmp + t + getModifier( Owner.ScopeLevel );

			tmp = tmp + AspxCodeBuilder.GetCSharpType(Owner.ResultType) ;
			
			if ( Owner.IsArrayKnown() )
				tmp = tmp + ValueConverter.BuildArrayBrackets( Owner.ArrayRank ) ;

			tmp = tmp + " " + Owner.Name ;

			if ( Index )
			{
				Tcoded = Tcoded + t + "    return " + valueText + ";\r\n";
			}
			else
			{
				Tcoded = Tcoded + t + "    return " + Owner.Name + ";\r\n";
			}

			Tcoded = Tcoded + t + "}";
		}
		else if ( Owner.Kind == SymbolTable.KindVoid )
		{
			tmp = tmp + t + getModifier( Owner.ScopeLevel );
			tmp = tmp + "void " + name;
			
			Tcoded = Tcoded + t + "}";
		}

		int count = Owner.Entries.Count;
		
		tmp = tmp + "(";
		
		SymbolNode p = null;
		
		// Each parameter is written as ref when IsComplete, then its C# type, [] when its rank is
		// known, and its name, joined by commas. Two entries a and b, with a complete, give (ref T
		// a, T b).
		for ( int i = 0 ; i < count ; i ++ )
		{
			p  = (SymbolNode)(Owner.Entries[i] ) ;
			if ( p.IsComplete() )
			{
				tmp = tmp + "ref " ;
			}

			tmp = tmp + AspxCodeBuilder.GetCSharpType(p.ResultType);
			
			if ( p.ArrayRankKnown )
				tmp = tmp + "[]" ;
			
			tmp = tmp + " " ;
			tmp = tmp + p.Name;

			if ( i != count - 1 )
			{
				tmp = tmp + ", " ;
			}
		}
		
		tmp = tmp + ") ";	
		
		if ( inClass && Owner.Name.ToLower().Equals("class_initialize") )
		{
			//Constructor
			tmp = tmp + ":base() ";
		}

		tmp = tmp + "\r\n";
		tmp = tmp + t + "{\r\n";



		// Outside the single-reference case the result is held in a local named after the method,
		// initialized by GetDefaultValue; the closing return line reads that local.
		if ( Owner.Kind == SymbolTable.KindPending && ! Index )
		{
			tmp = tmp + t + "    " ;
			tmp = tmp + AspxCodeBuilder.GetCSharpType(Owner.ResultType) ;

			if ( Owner.IsArrayKnown() )
				tmp = tmp + ValueConverter.BuildArrayBrackets( Owner.ArrayRank ) ;

			tmp = tmp + " " ;
			tmp = tmp + Owner.Name ;
			tmp = tmp + AspxCodeBuilder.GetDefaultValue(Owner) ;

			tmp = tmp + ";\r\n";
		}
		
		tmp = tmp + getUsedMember();
		
		tmp = tmp + bodyCode;

		tmp = tmp + Tcoded + "\r\n";

		return tmp;
	}

	private static string getModifier( int modifier )
	{
		// Scope 0 is public when classes are embedded or the page is a class body (StopsLookup), as
		// its fields are; otherwise no modifier, leaving the C# default.
		if ( modifier == 0 )
		{
			if ( BuildContext.EmbedClasses || BuildContext.CurrentPage.StopsLookup )
				return "public " ;
			else
				return "" ;
		}
		else if ( modifier == Parser2.TokenPublic )
		{
			return "public " ;
		}
		else if ( modifier == ( Parser2.TokenPublic | Parser2.TokenDefault ) )
		{
			return "public " ;
		}
		else if ( modifier == Parser2.TokenPrivate )
		{
			// Private maps to protected when classes are embedded, otherwise to private; any value
			// not listed above falls through to no modifier.
			if ( BuildContext.EmbedClasses )
				return "protected " ;
			else
				return "private " ;
		}
		else
		{
			return "" ;
		}
	}

	/// <summary>
	/// Declares each attached member as a local one level deeper than the method indent, 8 or 12
	/// spaces, written as type, name and the text from GetDefaultValue. BuildAccessor uses the same
	/// rule rather than its own eight spaces; with nothing attached the result is empty.
	/// </summary>
	private string getUsedMember()
	{
		bool inClass = false;
		if ( Owner.Parent != null && Owner.Parent.Kind == SymbolTable.KindClosed && ! Owner.Namespace.StartsWith("wsc:") )
		{
			inClass = true;
		}

		string t = "    ";
		if ( inClass )
			t += "    ";

		t += "    ";
		//offset

		string lret = "";

		if (usedMembers != null)
		{
			foreach( SymbolNode m in usedMembers )
			{
				lret = lret + t;
				lret = lret+ AspxCodeBuilder.GetCSharpType( m.ResultType ) ;
				lret = lret + " ";
				lret = lret + m.Name ;
				lret = lret+ AspxCodeBuilder.GetDefaultValue( m ) ;

				lret = lret + ";\r\n";
			}
			return lret ;
		}
		return "";
	}
}
