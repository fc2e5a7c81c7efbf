/*
 * Describes a type inferred for a script value: a MemberFlags kind, a target-language type name,
 * an array flag and rank, and either reflection metadata in Members or the SymbolNode of a
 * script-defined class in SourceScope. BuildContext.UseCSharp picks C# or VB spellings in both the
 * kind and the string constructors. The string constructor maps .NET and keyword names to
 * primitive kinds; other names become Custom with a ReflectionLookup from TypeLibraryLoader, which
 * may be replaced by a global script object when NeedsCompile is set.
 */
using System;

public class TypeReference
{
	/// <summary>
	/// Set when the type is a script-defined class; Members is then null.
	/// </summary>
	public SymbolNode SourceScope=null;
	
	public MemberFlags Kind = MemberFlags.Variant;

	// the name of the type in no script or c#

	public string TypeName =null;

	/// <summary>
	/// Null for primitive kinds and for script-defined classes; SymbolNode member searches skip a
	/// type when it is null.
	/// </summary>
	public ReflectionLookup Members = null;

	public bool IsArray = false;

	// if it's an array the dimension of the array
	public int Rank=0;

	/// <summary>
	/// A script class type: Custom kind named after the node, with no reflection metadata.
	/// </summary>
	public TypeReference(SymbolNode def)
	{
		SourceScope=def; Members=null; TypeName=def.Name; Kind=MemberFlags.Custom; Rank=0;
	}

	/// <summary>
	/// Both ArrayOf overloads build an array type: IsArray is set, even when the kind is not Array.
	/// </summary>
	public static TypeReference ArrayOf(MemberFlags cat) { TypeReference res = new TypeReference(cat) ; res.IsArray=true ; return res ; }
	/// <summary>
	/// Used only by Clone, which sets the fields itself.
	/// </summary>
	private TypeReference() {}
	
	public TypeReference Clone()
	{
		TypeReference res = new TypeReference() ;
		// Rank is not copied, so a cloned array type starts at Rank 0.
		res.IsArray=IsArray; res.Kind=Kind ; res.Members=Members ; res.TypeName=TypeName ; res.SourceScope=SourceScope ;
		return res;
	}
	
	public static TypeReference ArrayOf(string s) { TypeReference res = new TypeReference(s) ; res.IsArray=true ; return res; }

	/// <summary>
	/// TypeName comes from the language table for the kind; the Array kind also sets IsArray.
	/// </summary>
	public TypeReference(MemberFlags cat)
	{
		Kind=cat;
		if (BuildContext.UseCSharp) { SetCSharpTypeName(); return; }
		SetVbTypeName();
		
	}
	
	private void SetVbTypeName()
	{
		switch (Kind) 
		{
			// Variant and Reference share one name, as do Null and Custom.
			case MemberFlags.Variant : case MemberFlags.Reference : TypeName= "Variant" ; break ;
			case MemberFlags.Byte : TypeName="Byte"  ; break ;
			case MemberFlags.Boolean : TypeName="Boolean" ; break ;
			case MemberFlags.Char : TypeName="Char" ; break ;
			// VB keeps Decimal as Decimal, while the C# table below spells it double.
			case MemberFlags.Decimal : TypeName="Decimal" ; break ;
			case MemberFlags.DateTime2 : TypeName="Date" ; break ;
			case MemberFlags.Double : TypeName="Double" ; break ;
			case MemberFlags.Single : TypeName="Single" ; break ;
			case MemberFlags.Int32 : TypeName="Integer" ; break ;
			case MemberFlags.Int64 : TypeName="Long" ; break ;
			case MemberFlags.Null : TypeName="Object" ; break ;
			case MemberFlags.Custom : TypeName="Object" ; break ;
			case MemberFlags.Int16 : TypeName="Short" ; break ;
			case MemberFlags.String : TypeName="String" ; break ;
			case MemberFlags.Optional : TypeName="optional" ; break ;
			case MemberFlags.Array : TypeName="Array" ; IsArray=true ; break ;
		}
	}

	private void SetCSharpTypeName()
	{
		switch (Kind) 
		{
			case MemberFlags.Variant : case MemberFlags.Reference : TypeName= "object" ; break ;
			case MemberFlags.Byte : TypeName="byte"  ; break ;
			case MemberFlags.Boolean : TypeName="bool" ; break ;
			case MemberFlags.Char : TypeName="char" ; break ;
			case MemberFlags.Decimal : TypeName="double" ; break ;
			case MemberFlags.DateTime2 : TypeName="DateTime" ; break ;
			case MemberFlags.Double : TypeName="double" ; break ;
			case MemberFlags.Single : TypeName="float" ; break ;
			case MemberFlags.Int32 : TypeName="int" ; break ;
			case MemberFlags.Int64 : TypeName="long" ; break ;
			case MemberFlags.Null : TypeName="object" ; break ;
			case MemberFlags.Custom : TypeName="object" ; break ;
			case MemberFlags.Int16 : TypeName="short" ; break ;
			case MemberFlags.String : TypeName="string" ; break ;
			case MemberFlags.Optional : TypeName="optional" ; break ;
			case MemberFlags.Array : TypeName="Array" ; IsArray=true ; break ;
		}
	}

	// parse the input of a type like class.subclass.type and check if it's primitive or not
	private void ParseVbType(string s)
	{
		// A trailing & is dropped, and names ending in Enum or starting with the listed prefix are
		// treated as System.Int32.
		if (s.EndsWith("&")) s=s.Substring(0,s.Length-1) ;
		if (s.EndsWith("Enum") || s.StartsWith("pellatia.adodb.AdoEnums")) s="System.Int32" ;

		if (s.EndsWith("]")) 
		{
			// Any name ending in ] becomes the plain Array kind without a Rank, so
			// "System.String[]" loses its element type here.
			Kind=MemberFlags.Array ; IsArray=true ; TypeName="Array" ; return ;
		}
		else if (s.Equals("System.Double") || s.Equals("double")) 
		{
			Kind=MemberFlags.Double ; TypeName="Double" ; return ;
		}
		else if (s.Equals("System.Boolean") || s.Equals("bool") || s.Equals("Boolean"))
		{
			Kind = MemberFlags.Boolean ; TypeName="Boolean" ; return ;
		}
		else if (s.Equals("System.String") || s.Equals("string")) 
		{
			Kind=MemberFlags.String ; TypeName="String" ; return ;
		}
		else if (s.Equals("System.Byte") || s.Equals("System.SByte") || s.Equals("byte"))
		{
			Kind=MemberFlags.Byte ; TypeName="Byte" ; return ;
		}
		else if (s.Equals("System.Char") || s.Equals("char"))
		{
			Kind=MemberFlags.Char ; TypeName="Char" ; return ;
		}
		else if (s.Equals("System.Int16") || s.Equals("short"))
		{
			Kind=MemberFlags.Int16 ; TypeName="Short" ; return ;
		}
		else if (s.Equals("System.Int32") || s.Equals("int")) 
		{
			Kind=MemberFlags.Int32 ; TypeName="Integer" ; return ;
		}
		else if (s.Equals("System.Int64") || s.Equals("long")) 
		{
			Kind=MemberFlags.Int64 ; TypeName="Long" ; return ;
		}
		else if (s.Equals("System.Object") || s.Equals("Object")) 
		{
			Kind=MemberFlags.Custom; TypeName=s ; return ;
		}
		else if (s.Equals("System.Single") || s.Equals("float")) 
		{
			Kind=MemberFlags.Single  ; TypeName="Single" ; return ;
		}
		else if (s.Equals("System.DateTime"))
		{
			Kind=MemberFlags.DateTime2 ; TypeName="Date" ; return ;
		}
		else if (s.Equals("System.Decimal"))
		{
			// System.Decimal is given the Double kind.
			Kind=MemberFlags.Double ; TypeName="Double" ; return ;
		}
		else if (s.Equals("System.DBNull"))
		{
			Kind=MemberFlags.Null ; TypeName="NULL" ; return ;
		}
		else 
		{
			// Unrecognised names become Custom with a lookup from TypeLibraryLoader; a wrapped
			// lookup then turns the kind into Reference while TypeName keeps the given name.
			Kind=MemberFlags.Custom ; TypeName=s ;

			// search className in the .net library and store the ReflectionLookup within the TypeReference
			Members=TypeLibraryLoader.LookupType(s); if (Members.IsWrapped) Kind=MemberFlags.Reference;

			if (Members.NeedsCompile)
			{
				// When a global script object with this name exists, the type is retargeted to it
				// as a script class.
				ScriptComponentLoader.RegisterComponent(Members); SymbolNode d=BuildContext.FindGlobalObject(s) ; 

				if (d!=null)
				{ SourceScope=d ; Members=null ; TypeName=d.Name ; Kind=MemberFlags.Custom ; Rank=0 ; }
			}
		}
				
	}

	private void ParseCSharpType(string s)
	{
		if (s.EndsWith("&")) s=s.Substring(0,s.Length-1) ;
		if (s.EndsWith("Enum") || s.StartsWith("pellatia.adodb.AdoEnums")) s="System.Int32" ;
		


		if (s.EndsWith("]"))
		{
			// Rank is 1 plus the commas after the first [, and s keeps only the element name:
			// "System.Int32[,]" gives Rank 2 and then Kind Int32 and TypeName "int", with IsArray
			// still true.
			IsArray=true ; int p=s.IndexOf("[") ; Rank=1 ; string m=s ;
			s=s.Substring(0,p) ;
			while ((p=m.IndexOf(",",p))!=-1) { Rank+=1; p+=1; }
		}
		if (s.Equals("System.Double") || s.Equals("double")) 
		{ 
			Kind = MemberFlags.Double ; TypeName="double" ; return ;
		}
		else if (s.Equals("System.Boolean") || s.Equals("bool") || s.Equals("Boolean"))
		{
			Kind = MemberFlags.Boolean ; TypeName="bool" ; return ;
		}
		else if (s.Equals("System.String") || s.Equals("string")) 
		{
			Kind = MemberFlags.String ; TypeName="string" ; return ;
		}
		else if (s.Equals("System.Byte") || s.Equals("System.SByte") || s.Equals("byte"))
		{
			Kind = MemberFlags.Byte ; TypeName="byte" ; return ;
		}
		else if (s.Equals("System.Char") || s.Equals("char"))
		{
			Kind = MemberFlags.Char ; TypeName="char" ; return ;
		}
		else if (s.Equals("System.Int16") || s.Equals("short"))
		{
			Kind = MemberFlags.Int16 ; TypeName="short" ; return ;
		}
		else if (s.Equals("System.Int32") || s.Equals("int")) 
		{
			Kind = MemberFlags.Int32 ; TypeName="int" ; return ;
		}
		else if (s.Equals("System.Int64") || s.Equals("long")) 
		{
			Kind = MemberFlags.Int64 ; TypeName="long" ; return ;
		}
		else if (s.Equals("System.Object") || s.Equals("Object")) 
		{
			Kind=MemberFlags.Custom; TypeName=s ; return ;
		}
		else if (s.Equals("System.Single") || s.Equals("float")) 
		{
			Kind=MemberFlags.Single ; TypeName="float" ; return ;
		}
		else if (s.Equals("System.DateTime"))
		{
			Kind=MemberFlags.DateTime2 ; TypeName="DateTime" ; return ;
		}
		else if (s.Equals("System.Decimal"))
		{
			Kind=MemberFlags.Double ; TypeName="double" ; return ;
		}
		else if (s.Equals("System.DBNull"))
		{
			Kind=MemberFlags.Null ; TypeName="null" ; return ;
		}
		else 
		{
			// Unrecognised names become Custom and take their lookup from TypeLibraryLoader;
			// wrapped lookups become Reference, COM object types keep the given name, and other
			// non-compiled types take TargetType.FullName.
			Kind=MemberFlags.Custom ; 

			// search className in the .net library and store the ReflectionLookup within the TypeReference
			TypeName=s ; Members=TypeLibraryLoader.LookupType(s);
			if (Members.IsWrapped) { Kind = MemberFlags.Reference ; TypeName=s ; return ; }

			// NeedsCompile without a matching global object leaves TypeName as given.
			if (Members.NeedsCompile)
			{
				ScriptComponentLoader.RegisterComponent(Members); SymbolNode d=BuildContext.FindGlobalObject(s) ; 

				if (d!=null)
				{ SourceScope=d ; Members=null ; TypeName=d.Name ; Kind=MemberFlags.Custom; Rank=0 ; return ; }
			}

			else { if (ConversionHelpers.IsComObjectType(Members.TargetType)) { TypeName=s ; return ; } TypeName=Members.TargetType.FullName ; }
		}
				
	}

	public TypeReference(string s) 
	{ 
		// The name first goes through MapComClassName before either parser sees it.
		s=ConversionHelpers.MapComClassName(s) ;
		if (BuildContext.UseCSharp) { ParseCSharpType(s) ; return ; }
		ParseVbType(s) ; 
	}

	
	public bool IsVariant()
	{
		// Reference counts as Variant as well.
		if (Kind == MemberFlags.Variant || Kind == MemberFlags.Reference) return true ;
		return false ;
	} 


}
