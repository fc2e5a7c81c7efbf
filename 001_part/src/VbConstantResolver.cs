/*
 * Replaces VB constant names in converted script with C# text. A static, case-insensitive table
 * maps each name to its replacement. The table starts from ten built-in string constants and takes
 * more entries from VBConsts.xml beside the binaries when that file exists. ResolveConstant writes
 * the mapped text, with a type, into the host's current frame. It records type references and
 * imports for values in a namespace and writes unknown names unchanged.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Resources;


//ASP2ASPX
public class VbConstantResolver
{
	public PageProcessor imports = null;


	ParserBase context = null;
	PageConverter2 host;


	public VbConstantResolver( ParserBase ctx )
	{
		this.context = ctx;
		this.host = ctx.Host;
		this.imports = this.host.Source;
	}


	static ReflectionLookup visualBasicConstants;
	static ReflectionLookup formType;
	static ReflectionLookup colorType;
	static ReflectionLookup stringType;

	static String[] constantNames;
	static String[] constantValues;
	static Hashtable constants = null;


	/// <summary>
	/// Builds the table once. XML entries are read after the built-ins, so an entry with the same
	/// name in any case replaces them. Each const node gives the name in attribute v and the text
	/// in c. Any load error is logged, and the table keeps what it already holds.
	/// </summary>
	static void LoadConstants()
	{
		int i;
		if ( constants == null)
		{
			constants = new Hashtable( CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default );

			for ( i = 0; i < constantNames.Length; i++ )
			{
				constants[ constantNames[i] ] = constantValues[i] ;
			}
		}

		String fileName = ConversionHelpers.BinPath + @"VBConsts.xml";

		try
		{
			if ( File.Exists( fileName ) )
			{
				XmlDocument doc = new XmlDocument();
				// With no XmlResolver, external references in the document are not fetched.
				doc.XmlResolver = null;
				doc.Load( fileName );

				XmlNode rootNode = doc.DocumentElement;
				if ( rootNode.HasChildNodes )
				{
					XmlNodeList nodes = rootNode.SelectNodes( "//Constants/const" );
					if ( nodes != null && nodes.Count > 0 )
					{
						foreach ( XmlNode node in nodes )
						{
							constants[ node.Attributes["v"].Value ] = node.Attributes["c"].Value;
						}
					}
				}
			}
		}
		catch ( Exception e )
		{
			BuildContext.WriteLog( e.ToString() );
		}

	}

	public static bool IsVbConstant( String name )
	{
		// Only names starting with vb, in any case, are looked up, even if the XML adds other
		// names.
		if ( ! name.ToLower().StartsWith( "vb" ) )
		{
			return false;
		}
		if ( constants == null )
		{
			LoadConstants();
		}

		if ( constants == null )
		{
			return false;
		}

		return constants.Contains( name );
	}

	public void ResolveConstant( String name )
	{
		if ( constants == null )
		{
			LoadConstants();
		}

		if ( constants == null )
		{
			this.host.CurrentFrame.AddText( name );
			return ;
		}

		if ( ! constants.Contains( name ) )
		{
			this.host.CurrentFrame.AddText( name );
			return;
		}

		// A value under one of four namespaces takes as its type name everything before its last
		// dot and loses the namespace prefix. System.Drawing.Color.Red, for example, is emitted as
		// Color.Red, typed System.Drawing.Color, with a System.Drawing import.
		String value = (String) constants[ name ];
		String typeName = null;
		int index = value.LastIndexOf(".");
		if ( value.StartsWith("Microsoft.VisualBasic.") )
		{
			typeName = value.Substring(0, index);
			BuildContext.AddTypeReference( visualBasicConstants.TargetType );
			this.imports.AddIdentifier( "Microsoft.VisualBasic");
			value = value.Substring("Microsoft.VisualBasic.".Length);
		}
		else if ( value.StartsWith("System.Windows.Forms.") )
		{
			typeName = value.Substring(0, index);
			BuildContext.AddTypeReference( formType.TargetType );
			this.imports.AddIdentifier( "System.Windows.Forms");
			value = value.Substring("System.Windows.Forms.".Length);
		}
		else if ( value.StartsWith("System.Drawing.") )
		{
			typeName = value.Substring(0, index);
			BuildContext.AddTypeReference( colorType.TargetType );
			this.imports.AddIdentifier( "System.Drawing");
			value = value.Substring("System.Drawing.".Length);
		}
		else if ( value.StartsWith("System.") )
		{
			typeName = value.Substring(0, index);
			BuildContext.AddTypeReference( stringType.TargetType );
			value = value.Substring("System.".Length);
		}

		// Other values are literals typed by their form: 0x text of at least ten characters is
		// long, quoted text is string, and the rest is int. So the built-in vbCrLf yields "\r\n"
		// as a string.
		if ( typeName == null )
		{
			if ( value.StartsWith("0x") && value.Length >= 10 )
			{
				typeName = "long";
			}
			else if ( value.StartsWith("\"") )
			{
				typeName = "string";
			}
			else
			{
				typeName = "int";
			}
		}

		this.host.CurrentFrame.AddText( value, new TypeReference( typeName ) );
	}






	public void Visit( Object obj )
	{
	}


	static VbConstantResolver()
	{
		visualBasicConstants = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Constants");
		formType = TypeLibraryLoader.LookupType("System.Windows.Forms.Form");
		colorType = TypeLibraryLoader.LookupType("System.Drawing.Color");
		stringType = TypeLibraryLoader.LookupType("System.String");

		// Names and values are parallel arrays matched by index; each value is already a quoted C#
		// literal.
		constantNames = new String[] {
			"vbCrLf",
			"vbNewLine",
			"vbCr",
			"vbLf",
			"vbBack",
			"vbFormFeed",
			"vbTab",
			"vbVerticalTab",
			"vbNullChar",
			"vbNullString",
		};

		constantValues = new String[] {
			"\"\\r\\n\"",
			"\"\\r\\n\"",
			"\"\\r\"",
			"\"\\n\"",
			"\"\\b\"",
			"\"\\f\"",
			"\"\\t\"",
			"\"\\v\"",
			"\"\\0\"",
			"\"\"",
		};
	}


}
