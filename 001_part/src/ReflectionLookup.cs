/*
 * Answers name lookups against reflection metadata for one named .NET type. Field, property and
 * method searches ignore case, and they check the cached Fields, Properties or Methods arrays
 * before scanning each entry of Types in order. All default-member questions go through
 * GetDefaultMembers2, which HasDefaultMembers, GetTypeReference and SymbolNode.FindDefaultProperty
 * build on. TypeReference reads IsWrapped and NeedsCompile to choose its kind.
 */
using System;
using System.Reflection;

public class ReflectionLookup
{

	public ReflectionLookup(string s)
	{
	    TypeName=s; NeedsCompile = false ;
		IsSearchable=true ;
	}

	//
	// INSTANCE VARIABLE definition ------------------------------------------------
	//
	public bool IsSearchable = true;
	/// <summary>
	/// When true, TypeReference gives a type with this lookup the Reference kind instead of Custom.
	/// </summary>
	public bool IsWrapped = false ;
	public string TypeName = null;

	public ReflectionLookup LesserNode=null ;
	public ReflectionLookup GreaterNode=null;


	/// <summary>
	/// When true, TypeReference registers this lookup with ScriptComponentLoader and tries to swap
	/// it for a global script object of the same name.
	/// </summary>
	public bool NeedsCompile = false ;

	public MethodInfo[] Methods = null ;

	public FieldInfo[] Fields = null ;

	public PropertyInfo[] Properties=null ;

	/// <summary>
	/// Extra types scanned after the cached arrays by every Find method, and by GetDefaultMembers2
	/// when TargetType has no default members.
	/// </summary>
	public System.Type[] Types=null ;

	public string Alias = null ;

	public System.Type TargetType=null ;

	//
	// FUNCTIONS -------------------------------------------------------------------
	//

	public System.Reflection.FieldInfo FindField(string s)
	{			
		// chercher le fieldinfo
		if (Fields == null && Types == null) return null;

		// Both sides are lowercased, so a search for "count" returns a field named Count; the
		// first match in array order wins.
		if (Fields != null)
		{
			for (int n = 0;n<Fields.Length;n++) 
				if (s.ToLower().Equals(Fields[n].Name.ToLower())) return Fields[n];
		}
		if (Types != null)
		{
			for (int n=0 ;n<Types.Length;n++)
			{
				System.Reflection.FieldInfo [] f = Types[n].GetFields() ;
				for (int a = 0 ;a<f.Length;a+=1)
					if (s.ToLower().Equals(f[a].Name.ToLower())) return f[a] ;
			}
		}
		return null;
	}


	/// <summary>
	/// Builds a TypeReference from the FullName of the first default member's field type, property
	/// type or method return type, so a default property of type System.String gives
	/// TypeReference("System.String"). Any exception, including one from that constructor, yields
	/// null.
	/// </summary>
	public TypeReference GetTypeReference()
	{
		if (TargetType==null) return null;
		try
		{
			System.Reflection.MemberInfo[] Attrib = GetDefaultMembers2() ;									
			if (Attrib==null || Attrib.Length==0) return null;

			System.Reflection.MemberInfo binInfo = Attrib[0] ;
			TypeReference resT=null;
			if (binInfo.MemberType==System.Reflection.MemberTypes.Field)
			{
				resT=new TypeReference(((System.Reflection.FieldInfo)binInfo).FieldType.FullName);
				return resT;
			}
			if (binInfo.MemberType==System.Reflection.MemberTypes.Property)
			{
				resT=new TypeReference(((System.Reflection.PropertyInfo)binInfo).PropertyType.FullName);
				return resT;
			}
			if (binInfo.MemberType==System.Reflection.MemberTypes.Method)
			{
				resT=new TypeReference(((System.Reflection.MethodInfo)binInfo).ReturnType.FullName);
				return resT;
			}
		}
		catch { return null ; }
		return null;
	}

	/// <summary>
	/// GetDefaultMembers2 turns an empty array into null, so true means at least one member, except
	/// in the HttpCookie branch, which returns GetMember's array unchecked.
	/// </summary>
	public bool HasDefaultMembers()
	{
		if (TargetType==null) return false ;
		System.Reflection.MemberInfo[] Attrib = GetDefaultMembers2() ;	
		if (Attrib!=null) return true;
		return false ;
	}


	public System.Reflection.MemberInfo[] GetDefaultMembers2()
	{
		if (TargetType==null) return null;
		System.Reflection.MemberInfo [] Attrib = TargetType.GetDefaultMembers() ;
		// For System.Web.HttpCookie the members named Value are returned instead, before any
		// fallback to Types.
		if (TypeName.Equals("System.Web.HttpCookie"))
		{
			Attrib = TargetType.GetMember("Value");
			return Attrib ;
		}
		if (Attrib ==null || (Attrib!=null && Attrib.Length==0))
		{
			if (Types !=null)
			{
				for (int n = 0 ; n<Types.Length ;n+=1)
				{
					Attrib = Types[n].GetDefaultMembers() ;
					if (Attrib !=null && Attrib.Length>0) return Attrib ;
				}
			}
		}
		// Callers only test for null, so an empty result is reported as null.
		if (Attrib!=null && Attrib.Length==0) return null ;
		return Attrib ;
	}

	public System.Reflection.PropertyInfo FindProperty(string s)
	{
		if (Properties!=null)
		for (int n = 0 ; n<Properties.Length ; n+=1)
		{
			if (s.ToLower().Equals(Properties[n].Name.ToLower())) return Properties[n] ;
		}
		if (Types!=null)
		for (int n = 0 ; n<Types.Length ; n+=1)
		{
			System.Reflection.PropertyInfo [] f = Types[n].GetProperties() ;
			for (int a = 0 ;a<f.Length;a+=1)
				if (s.ToLower().Equals(f[a].Name.ToLower())) return f[a] ;
		}
		return null ;
	}

	private bool IsRegexExecute(string fname)
	{ 
		if (TargetType==null) return false ;
		if (TargetType.FullName.Equals("System.Text.RegularExpressions.Regex") 
			&& fname.ToLower().Equals("execute")) return true;
		return false;
	}

	private bool IsRegexTest(string fname)
	{
		if (TargetType==null) return false ;
		if (TargetType.FullName.Equals("System.Text.RegularExpressions.Regex") 
			&& fname.ToLower().Equals("test")) return true;
		return false;
	}


	/// <summary>
	/// Collects each method whose name matches case-insensitively and has at least p parameters,
	/// first from Methods, then from every type in Types. FindMethods("replace", 2) keeps two- and
	/// three-parameter Replace overloads but drops one-parameter ones. On Regex, the script names
	/// Execute and Test are first mapped to Matches and IsMatch.
	/// </summary>
	public System.Collections.ArrayList FindMethods(string fname, int p)
	{
		if (IsRegexExecute(fname)) fname="Matches" ;
		if (IsRegexTest(fname)) fname="IsMatch" ;

		System.Collections.ArrayList res = new System.Collections.ArrayList();
		// chercher la methode
		System.Reflection.MethodInfo [] mm = Methods ; 
		// A null Methods array ends the search before Types is scanned.
		if (mm == null) return null;
		int T=mm.Length;

		System.Reflection.MethodInfo m=null ; int l=0;
		System.Reflection.ParameterInfo [] pi =null ;
		for (int i=0 ; i<T ; i+=1)
		{
			m=mm[i] ; l=0;
			try
			{
				pi=m.GetParameters();
			}
			catch
			{
				// A method whose parameters cannot be read counts as having none, so it matches
				// only when p is 0.
				pi=null ;
			}
			l=0;
			if (pi!=null) l=pi.Length ;
			if (m.Name.ToLower().Equals(fname.ToLower()) && l>=p) res.Add(m) ;
		}
		if (Types!=null)
		{
			for (int n=0 ;n<Types.Length;n+=1)
			{
				System.Reflection.MethodInfo [] m2 = Types[n].GetMethods() ;
				foreach (System.Reflection.MethodInfo mi in m2)
				{
					m=mi ; l=0;
					try
					{
						pi=m.GetParameters();
					}
					catch
					{
						pi=null ;
					}
					l=0;
					if (pi!=null) l=pi.Length ;
					
					if (m.Name.ToLower().Equals(fname.ToLower()) && l>=p) res.Add(m) ;
				}
			}
		}

		if (res.Count>0) return res;
		return null ;
	}

}
