/*
 * Converts one processed classic ASP page into ASP.NET output. A PageProcessor supplies the
 * source, its options and its namespaces, a SymbolTable holds the declared names, and an
 * AspxCodeBuilder collects the generated markup and C# text. The page goes through five item
 * passes: ScanPage, InsertItems, RemoveItems, EmitMarkup and ClearItems. Each pass resets symbol
 * depth, sets Mode to a value from 0 to 4 and hands this instance to a different parser as its
 * IScriptWriter. Flush then writes the result in one of three forms: a class file under App_Code,
 * an .aspx page with a separate .cs file, or a single .aspx file. Errors and warnings go back to
 * the PageProcessor, tagged with the Scanner's current file and line when Location is set.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;

public class PageConverter2 : IScriptWriter
{
	/// <summary>
	/// Statement terminator and line break use CRLF, matching the "\r\n" literals written directly
	/// elsewhere in this class.
	/// </summary>
	public const string StatementEnd=";\r\n";
	public const string NewLine="\r\n";

	public SymbolTable Symbols;
	public AspxCodeBuilder BodyWriter;
	/// <summary>
	/// CanNest reads the depth of this stack, and Release clears it.
	/// </summary>
	public Stack ScopeStack;
	/// <summary>
	/// RemoveItems, EmitMarkup and ClearItems replace this with a fresh ExpressionBuilder before
	/// their parser runs, and GetFrame hands it out. ScanPage and InsertItems leave the existing
	/// instance in place.
	/// </summary>
	public ExpressionBuilder CurrentFrame;
	public PageProcessor Source;
	/// <summary>
	/// Starts empty in the constructor and is searched by FindEntryAtCurrentLine, which matches on
	/// Position.
	/// </summary>
	public ArrayList Entries;
	/// <summary>
	/// While null, error, warning and failure reports reach the PageProcessor without a file name
	/// or line number.
	/// </summary>
	public Scanner Location = null;
	/// <summary>
	/// Begin appends one IndentUnit and End strips IndentUnit.Length characters from the front.
	/// With the four-space unit, two Begin calls give twelve spaces and one End drops back to
	/// eight.
	/// </summary>
	public string Indent = "    ";
	public string IndentUnit = "    ";
	/// <summary>
	/// Records the last pass run: 0 ScanPage, 1 InsertItems, 2 RemoveItems, 3 EmitMarkup, 4
	/// ClearItems.
	/// </summary>
	public int Mode = 0;
	/// <summary>
	/// Holds a single level, so a second SaveIndent before RestoreIndent overwrites the first saved
	/// value.
	/// </summary>
	private string savedIndent = null;
	private bool failed = false;

	public PageConverter2(PageProcessor source)
	{
		// Symbol lookup is case-insensitive. When the source StopsLookup, the page caption is
		// declared as a marked, resolved, level-9 closed symbol and pushed as a scope, so later
		// declarations sit inside it.
		Symbols = new SymbolTable(this);
		Symbols.SetHost(source);
		Symbols.SetCaseSensitive(false);
		ScopeStack = new Stack();
		Source = source;
		if (source.StopsLookup)
		{
			SymbolNode classNode = Symbols.Declare(source.Caption);
			classNode.IsMarked = true;
			classNode.IsResolved = true;
			classNode.Level = 9;
			classNode.Kind = SymbolTable.KindClosed;
			Symbols.PushScope(classNode);
		}
		BodyWriter = new AspxCodeBuilder(this);
		this.RegisterErrObject();
		Mode = 0;
		Entries = new ArrayList();
	}

	/// <summary>
	/// Disposes the symbol table and resets the BodyWriter, then drops references to them, to the
	/// scope stack and to the source. Only ScopeStack is null-checked before use.
	/// </summary>
	public void Release()
	{
		Symbols.Dispose();
		Symbols = null;
		if (ScopeStack != null)
		{
			ScopeStack.Clear();
		}
		ScopeStack = null;
		BodyWriter.Reset();
		BodyWriter = null;
		Source = null;
	}

	/// <summary>
	/// Linear scan that returns the first entry whose Position equals the Scanner's current line,
	/// or null when none matches. Location must be set before calling.
	/// </summary>
	public MemberDescriptor FindEntryAtCurrentLine()
	{
		int line = Location.GetLineNumber();
		foreach (MemberDescriptor entry in Entries)
		{
			if (entry.Position == line)
			{
				return entry;
			}
		}
		return null;
	}

	public bool CanNest
	{
		get
		{
			// True while the stack holds zero to two items; a third item makes this false.
			if (ScopeStack.Count > 2)
			{
				return false;
			}
			return true;
		}
	}

	public void ScanPage(ArrayList items)
	{
		// The root scope is pushed again only for StopsLookup sources. The parser is constructed
		// but not kept, so constructing it is what runs the pass.
		Symbols.ResetDepth();
		Mode = 0;
		if (Source.StopsLookup)
		{
			Symbols.PushScope(Symbols.RootScope);
		}
		new ParserTables(items, this);
	}

	public void InsertItems(ArrayList items)
	{
		Symbols.ResetDepth();
		Mode = 1;
		if (Source.StopsLookup)
		{
			Symbols.PushScope(Symbols.RootScope);
		}
		new ShiftReduceParser(items, this);
	}

	public void RemoveItems(ArrayList items)
	{
		Symbols.ResetDepth();
		Mode = 2;
		// A new frame is created before the parser runs, so expressions from an earlier pass are
		// not carried over.
		CurrentFrame = new ExpressionBuilder();
		if (Source.StopsLookup)
		{
			Symbols.PushScope(Symbols.RootScope);
		}
		new SemanticActionParser(items, this);
	}

	public void EmitMarkup(ArrayList items)
	{
		Symbols.ResetDepth();
		Mode = 3;
		CurrentFrame = new ExpressionBuilder();
		if (Source.StopsLookup)
		{
			Symbols.PushScope(Symbols.RootScope);
		}
		new ScriptPass(items, this);
		// After the script pass the BodyWriter's sections are cleared.
		BodyWriter.ClearSections();
	}

	public void ClearItems(ArrayList items)
	{
		Symbols.ResetDepth();
		Mode = 4;
		CurrentFrame = new ExpressionBuilder();
		if (Source.StopsLookup)
		{
			Symbols.PushScope(Symbols.RootScope);
		}
		new Parser2(items, this);
	}

	public void Begin()
	{
		Indent += IndentUnit;
	}

	public void End()
	{
		Indent = Indent.Substring(IndentUnit.Length);
	}

	public void SaveIndent()
	{
		// Replaces the indent with one fixed four-space level, independent of IndentUnit, until
		// RestoreIndent puts the saved value back.
		savedIndent = Indent;
		Indent = "    ";
	}

	public void RestoreIndent()
	{
		Indent = savedIndent;
	}

	public void MarkFailed()
	{
		// Sets the flag that HasFailed returns, then reports the syntax error with the Scanner's
		// file and line when they are known.
		failed = true;
		if (Location != null)
		{
			Source.MarkSyntaxError(Location.GetFileName(), Location.GetLineNumber());
			return;
		}
		Source.MarkSyntaxError();
	}

	public void ReportError(string message)
	{
		if (Location != null)
		{
			Source.ReportError(message, Location.GetFileName(), Location.GetLineNumber());
			return;
		}
		Source.ReportError(message);
	}

	public void ReportWarning(string message)
	{
		if (Location != null)
		{
			Source.ReportWarning(message, Location.GetFileName(), Location.GetLineNumber());
			return;
		}
		Source.ReportWarning(message);
	}

	public bool HasFailed()
	{
		return failed;
	}

	public SymbolTable GetSymbols()
	{
		return Symbols;
	}

	public ExpressionBuilder GetFrame()
	{
		return CurrentFrame;
	}

	/// <summary>
	/// Always false for this writer.
	/// </summary>
	public bool NeedsRewrite()
	{
		return false;
	}

	public string GetClassName()
	{
		// Appends ".cs" to the root folder path, keeps only the file name and turns every dot into
		// an underscore. For example, "out/default.aspx" becomes "default.aspx.cs", which becomes
		// "default_aspx_cs".
		string codeFilePath = Source.GetRootFolder() + ".cs";
		string codeFileName = Path.GetFileName(codeFilePath);
		return codeFileName.Replace(".", "_");
	}

	/// <summary>
	/// Writes two files: the .aspx page at the root folder path and its code file at that path plus
	/// ".cs". An existing file is deleted first; otherwise its directory is created, so OpenWrite
	/// starts on an empty file.
	/// </summary>
	private void ConvertFile()
	{

		string strFileToSave;
		string strPageName;
		string strPageNameHtml;
		string strPageNameCS;
	
		strPageNameHtml= Source.GetRootFolder();
		strPageNameCS=strPageNameHtml+".cs";
		// strPageName is the code file's name, such as "default.aspx.cs". The Inherits class and
		// the generated class both use it with dots replaced, such as "default_aspx_cs".
		strPageName= Path.GetFileName(strPageNameCS);
		strFileToSave=strPageNameHtml;
		FileInfo fi1=new FileInfo(strFileToSave);
		if(fi1.Exists)
		{
            fi1.Delete();
		}
		else
		{
			fi1.Directory.Create();
		}

		StreamWriter sw = new StreamWriter(fi1.OpenWrite(),System.Text.Encoding.Default);
		// A server-side comment header naming the generator, the target framework version and the
		// source file path.
		string strHeader="<%--"+NewLine;
		strHeader+="     Generated by ASP2ASPX "+ BuildContext.TargetFrameworkVersion +". "+NewLine;
		strHeader+="     ASP2ASPX home page: http://www.aspx-converter.example"+NewLine;
		strHeader+="     Original File Name: " + Source.GetFilePath()+NewLine;
		strHeader+="--%>"+NewLine+NewLine;

		sw.Write(strHeader);
		 
		
		// Included files get neither a directive nor imports, only the header and the body.
		if(!Source.IsIncluded)
		{
			string strOther="<%@ Page ";

			
			if (Source.Options != null)
			{ 
			
				IDictionaryEnumerator en=Source.Options.GetEnumerator();
				while (en.MoveNext())
				{
					// Every option except language (compared case-insensitively) is copied as key
					// = value. Language is then always written as C#.
					if(!en.Key.ToString().ToLower().Equals("language"))
					{
						strOther +=en.Key+" = "+en.Value+" ";

					}
				} 

				
			}  
			

			strOther+="language=\"C#\"";
			if(Source.HasServerCode)
			{
				strOther+=" aspcompat = true";

			}
			if(Source.IsOptionExplicit)
			{
				strOther+=" Explicit=\"True\"";
			}
			string strSRCKey=" src=";
			// Licensed builds point to the code file with CodeFile=, others with src=.
			if (BuildContext.IsLicensed)
			{
				strSRCKey = " CodeFile=";
			}
			// With IsGlobalAsa set the output is an Application directive and the class
			// derives from HttpApplication; otherwise it is a Page directive and the class derives
			// from System.Web.UI.Page.
			if (!ConversionHelpers.IsGlobalAsa)
			{
				strOther+=strSRCKey+"\""+strPageName +"\" "+"Inherits=\"" +Source.GetQualifiedPrefix() + strPageName.Replace(".","_")+"\"";
				strOther+=" Debug=\"true\"%>";   
				sw.WriteLine(strOther);
			}
			else
			{
				strOther="<%@ Application language=\"C#\" "+strSRCKey+"\"" +strPageName+"\"" + " Inherits=\"" + Source.GetQualifiedPrefix() + strPageName.Replace(".","_")+ "\"";
				strOther+=" %>";
				sw.WriteLine(strOther);
			}
			

			if (Source.UsesObjectContext)
			{
				// Added before the import loop so that it also gets an Import directive.
				Source.AddIdentifier("System.EnterpriseServices");
			}

			strOther="";

			if (Source.AllIdentifiers!=null)
			{
				if (Source.AllIdentifiers.Contains("Microsoft.VisualBasic"))
				{
					// When the VB namespace is in use, the assembly for its function converter is
					// added as a reference.
					BuildContext.AddReference(VbFunctionConverter.AssemblyLocation);
						 
				}
			}
			// One Import directive per namespace collected so far. The default namespaces are
			// added only further down, after this loop.
			for(int i=0;i<Source.AllIdentifiers.Count;i++)
			{
				
				strOther="<%@ Import Namespace = \"";
				strOther += Source.Identifiers[i].ToString();
				strOther+="\" %>";
				sw.WriteLine(strOther);
			}

			
			
		}
		
		
		
	
		string strContentOfASPXPage=BodyWriter.GetOutput();


		// Pages that are neither included nor root are passed through XmlFormatter when
		// UseMemoryStream is set.
		if (!Source.IsIncluded && !Source.IsRoot )
		{
			if(BuildContext.UseMemoryStream)
			{
				strContentOfASPXPage = XmlFormatter.Format(strContentOfASPXPage);
			}
		}

		sw.Write(strContentOfASPXPage);

		sw.Close();

		 
		
		// The code file gets the same delete-then-open-for-write treatment as the page.
		FileInfo fi=new FileInfo(strPageNameCS);
		if(fi.Exists)
		{
			fi.Delete();

		}
		
		 
		sw= new StreamWriter(fi.OpenWrite(), System.Text.Encoding.Default);

		
		
		// These defaults are added before the using loop, so the code file imports them together
		// with the page's own namespaces.
		Source.AddIdentifier("System");
		Source.AddIdentifier("System.Collections");
		Source.AddIdentifier("System.ComponentModel");
		Source.AddIdentifier("System.Data");
		Source.AddIdentifier("System.Drawing");
		Source.AddIdentifier("System.Web");
		Source.AddIdentifier("System.Web.SessionState");
		Source.AddIdentifier("System.Web.UI");
		Source.AddIdentifier("System.Web.UI.WebControls");
		Source.AddIdentifier("System.Web.UI.HtmlControls");

		for(int i=0;i<Source.AllIdentifiers.Count;i++)
		{ 
		
			string otherNS="using ";
			otherNS +=Source.Identifiers[i].ToString();
			otherNS+=";\r\n";
			sw.Write(otherNS);
		}

		if (ConversionHelpers.IsGlobalAsa)
		{
			string strSystem="using System;\r\n";
			sw.WriteLine(strSystem);
		}

		// The class is indented two spaces. A namespace wrapper is written only when
		// GetRelativeNamespace returns non-null, and its closing brace follows the class under the
		// same test.
		string strPrefix = "  ";
		string strNameSpace = Source.GetRelativeNamespace();
		if (strNameSpace != null)
		{
			string strNS = "namespace " + strNameSpace + " {\r\n";
			sw.WriteLine(strNS);
		}
		// Licensed builds declare the class partial; others declare a plain class. Either way it
		// derives from HttpApplication for the global file and from Page otherwise.
		if (BuildContext.IsLicensed)
		{
			strContentOfASPXPage= strPrefix + "public partial class "+
				strPageName.Replace(".","_");
		}
		else
		{
			strContentOfASPXPage= strPrefix +"public class "+
				strPageName.Replace(".","_");
		}
		strContentOfASPXPage+=" : ";

 

		if (ConversionHelpers.IsGlobalAsa)
		{
			strContentOfASPXPage+="System.Web.HttpApplication" ; 

		}
		else
		{
			strContentOfASPXPage+="System.Web.UI.Page";  

		}
		sw.WriteLine(strContentOfASPXPage);
		strContentOfASPXPage = strPrefix + "{";
		sw.WriteLine(strContentOfASPXPage);
		// The BodyWriter's directive text forms the whole class body.
		strContentOfASPXPage = BodyWriter.GetDirectiveText();
		sw.Write(strContentOfASPXPage);

		sw.WriteLine();

		strContentOfASPXPage = strPrefix + "}" + NewLine;
		sw.WriteLine(strContentOfASPXPage);
		if (strNameSpace != null)
		{
			strContentOfASPXPage = "} ";
			sw.WriteLine(strContentOfASPXPage);
		}
		sw.Close(); 

		// Licensed builds without classEmbedIn also have the BodyWriter save its own files, under
		// the namespace and the page name without its extension.
		if (BuildContext.IsLicensed && !BuildContext.classEmbedIn)
		{
			BodyWriter.SaveToFiles(strNameSpace, Path.GetFileNameWithoutExtension(strPageNameHtml));
		}

		
		
	}


    /// <summary>
    /// Replaces the output page with a minimal C# page whose text states the 300-line limit and the
    /// counted total, which includes the lines of included files. Any exception while writing is
    /// swallowed.
    /// </summary>
    private void CreatePageToWarn(int totalLines)
    {
        string strFileToSave;

        strFileToSave = Source.GetRootFolder();
        FileInfo fi1 = new FileInfo(strFileToSave);
        if (fi1.Exists)
        {
            fi1.Delete();
        }
        else
        {
            fi1.Directory.Create();
        }

        try
        {
            StreamWriter sw = new StreamWriter(fi1.OpenWrite(), System.Text.Encoding.Default);
            string strHeader = "<%@ Page language=\"C#\" %>";
            sw.WriteLine(strHeader);
            strHeader = "\r\nSorry, ASP2ASPX trial version has " + 300
                + " lines limitation. The total lines of '"
                + Path.GetFileName(Source.GetFilePath()) + "' are "
                + totalLines + ".";
            sw.WriteLine(strHeader);
            strHeader = "The total lines of ASP file also contain the lines of its included files.";
            sw.WriteLine(strHeader);
            sw.Close();
            sw = null;
        }
        catch
        {
        }
    }

	public void Flush()
	{
		// Output is written only in the branch where BuildContext.LicenseValid is false.
		if (BuildContext.LicenseValid)
		{
		}
		else
		{
			
			int totalLines = Source.CountLines();
			// A count of 300 passes and 301 does not. A negative count also takes the warning
			// path, which writes the notice page instead of the conversion.
			if(totalLines>300 || totalLines < 0)
			{
				this.ReportWarning(ResourceLookup.GetString("Err_LineLimitation"));
                this.CreatePageToWarn(totalLines);
				return ;
			}
			try
			{
				
				// The order of these checks picks the output form. StopsLookup sources become a
				// class file. With EmbedClasses, a non-included page goes through ConvertFile.
				// Everything else falls through to the single .aspx file below.
				if (Source.StopsLookup)
				{
					this.CreatePartialClass();
					return ;

				}
				if (BuildContext.EmbedClasses)
				{
					if(!Source.IsIncluded)
					{
						this.ConvertFile();
						return ;
					}
					if (!BuildContext.classEmbedIn)
					{
						// An included page with EmbedClasses has the BodyWriter save its files
						// unless classEmbedIn is set, and still gets the .aspx file below.
						BodyWriter.SaveToFiles(Source.GetRelativeNamespace(),
							Path.GetFileNameWithoutExtension(Source.GetRootFolder()));
					}
				}

				string strFileToSave;
			 

				strFileToSave=Source.GetRootFolder();
				FileInfo fi1=new FileInfo(strFileToSave);
				if(fi1.Exists)
				{
                    fi1.Delete();
				}
				else
				{
					fi1.Directory.Create();
				}

				StreamWriter sw = new StreamWriter(fi1.OpenWrite(),System.Text.Encoding.Default);
			 
				string strHeader="<%--"+NewLine;
				strHeader+="     Generated by ASP2ASPX "+ BuildContext.TargetFrameworkVersion+". "+NewLine;
				strHeader+="     ASP2ASPX home page: http://www.aspx-converter.example"+NewLine;
				strHeader+="     Original File Name: " + Source.GetFilePath()+NewLine;
				strHeader+="--%>"+NewLine+NewLine;

				sw.Write(strHeader);
				  
				if(!Source.IsIncluded)
				{
				

					string strOther="<%@ Page ";
					 

					if (Source.Options != null)
					{ 
				

						IDictionaryEnumerator en=Source.Options.GetEnumerator();
						while (en.MoveNext())
						{
							if(!en.Key.ToString().ToLower().Equals("language"))
							{
								strOther +=en.Key+" = "+en.Value+" ";

							}
						} 

				
					}  
				

					strOther+="language=\"c#\"";
					if(Source.HasServerCode)
					{
						strOther+=" aspcompat = true";

					}
					if(Source.IsOptionExplicit)
					{
						strOther+=" Explicit=\"True\"";
					}
					// Debug is appended before the global-file check. For the global file no Page
					// directive is written, but the imports below still are.
					strOther+=" Debug=\"true\"%>";
					// With IsGlobalAsa set no Page directive is written at all; the imports
					// below are still written.
					if (!ConversionHelpers.IsGlobalAsa)
					{
						sw.WriteLine(strOther);
					}
					if(Source.UsesObjectContext)
					{

						Source.AddIdentifier("System.EnterpriseServices");
  
					}

					strOther="";

					if (Source.AllIdentifiers!=null)
					{
						if (Source.AllIdentifiers.Contains("Microsoft.VisualBasic"))
						{
							BuildContext.AddReference(VbFunctionConverter.AssemblyLocation);
						}
					}
					for(int i=0;i<Source.AllIdentifiers.Count;i++)
					{
						
						strOther="<%@ Import Namespace = \"";
						strOther += Source.Identifiers[i].ToString();
						strOther+="\" %>";
						sw.WriteLine(strOther);
					}
					
				} 
		
				// GetFullOutput puts the whole converted page, code included, into this one file.
				string strContentOfASPXPage=BodyWriter.GetFullOutput();
 
				if (!Source.IsIncluded && !Source.IsRoot )
				{
					if(BuildContext.UseMemoryStream)
					{
						strContentOfASPXPage = XmlFormatter.Format(strContentOfASPXPage);

					}
				}

				sw.Write(strContentOfASPXPage);
		 
				sw.Close();

			}
			catch(Exception ex)
			{
				// Any exception is logged in full, and only its message is reported as an error.
				BuildContext.WriteLog(ex.ToString());
				this.ReportError("Create ASP.NET file failure: "+ex.Message);
			}

		}
		
		
		
	}

	public void Close2()
	{
	}

	public string ResolveReference(SymbolNode symbol)
	{
		SymbolNode currentScope = null;
		if (Symbols != null)
		{
			currentScope = Symbols.CurrentScope;
		}
		if (currentScope != null)
		{
			// When the current scope is pending or void and the symbol's namespace differs from
			// the scope's, the child page for that namespace has its converter's BodyWriter
			// flagged HasServerCode. A failed cast or any other exception there is ignored.
			if (currentScope.Kind == SymbolTable.KindPending || currentScope.Kind == SymbolTable.KindVoid)
			{
				if (symbol.Namespace != null && currentScope.Namespace != null && !symbol.Namespace.Equals(currentScope.Namespace))
				{
					PageProcessor page = Source.FindChild(symbol.Namespace);
					if (page != null)
					{
						try
						{
							PageConverter2 converter = (PageConverter2)page.GetEngine();
							if (converter.BodyWriter != null)
							{
								converter.BodyWriter.HasServerCode = true;
							}
						}
						catch
						{
						}
					}
				}
			}
		}
		// Whatever the branch above did, the returned name comes from
		// ConversionHelpers.ResolveMemberName.
		return ConversionHelpers.ResolveMemberName(BodyWriter, symbol);
	}

	private void RegisterErrObject()
	{
		// Declares Err so that references to it are written as Information.Err() with type
		// ErrObject, already marked and resolved.
		SymbolNode errNode = Symbols.Declare("Err");
		errNode.Name = "Information.Err()";
		errNode.IsMarked = true;
		errNode.IsResolved = true;
		errNode.Level = 9;
		errNode.Kind = SymbolTable.KindNone;
		errNode.ResultType = new TypeReference("Microsoft.VisualBasic.ErrObject");
	}

	/// <summary>
	/// Walks the top-level children of the source XML and emits C# properties only for property
	/// elements. Names are looked up in the tree under the root scope's first child. A property
	/// with no children produces a get/set pair over its internalName symbol, or nothing if it has
	/// no internalName.
	/// </summary>
	private string GetMethodsAndProperties()
	{
		StringBuilder sb=new StringBuilder();
		XmlNode root=Source.GetXmlNode();

		string strTag=null;
		string varName=null;
		string varName_Ext=null;

		foreach (XmlNode node in root.ChildNodes)
		{
            strTag = node.Name.ToLower();
            SymbolNode idName=null;
            SymbolNode innerName = null;
            varName_Ext=null;

			if (strTag.Equals("property"))
			{
				varName = node.Attributes["name"].Value;
				idName = Symbols.FindInTree(Symbols.RootScope.FirstChild, varName);
                varName_Ext=AspxCodeBuilder.GetCSharpType(idName.ResultType);
                if (!node.HasChildNodes)
                {
                    if (node.Attributes["internalName"] != null)
                    {
                        varName = node.Attributes["internalName"].Value;
                        innerName = Symbols.FindInTree(Symbols.RootScope.FirstChild, varName);
                        sb.Append(IndentUnit);
                        sb.Append("public ").Append(varName_Ext).Append(" ").Append(idName.Name);
                        sb.Append(NewLine);
                        sb.Append(IndentUnit).Append("{").Append(NewLine);
                        sb.Append(IndentUnit).Append("  get").Append(NewLine);
                        sb.Append(IndentUnit).Append("  {").Append(NewLine);
                        // The getter returns the inner field and the setter assigns value to it.
                        // For a property whose inner symbol resolves to mCount, this gives "return
                        // mCount;" and "mCount = value;".
                        sb.Append(IndentUnit + IndentUnit).Append("return ").Append(innerName.Name).Append(";\r\n");
                        sb.Append(IndentUnit + "  }").Append(NewLine);
                        sb.Append(IndentUnit + "  set ").Append(NewLine);
                        sb.Append(IndentUnit).Append("  {").Append(NewLine);
                        sb.Append(IndentUnit + IndentUnit).Append(innerName.Name).Append(" = value; ").Append(NewLine);
                        sb.Append(IndentUnit + "  }").Append(NewLine);
                        sb.Append(IndentUnit).Append("}").Append(NewLine);

                    }
                }
                else
                {
                    // With get or put children, a property is written over their internalName (or
                    // get_/put_ and its name); the getter calls the target with "()" only when its
                    // symbol kind is pending, and the setter always passes value as an argument.
                    string getM = null; string setM = null;
                    strTag = null;
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        strTag = childNode.Name.ToLower();
                        if (strTag.Equals("get"))
                        {
                            if (childNode.Attributes["internalName"] != null)
                            {
                                getM = childNode.Attributes["internalName"].Value;
                            }
                            else
                            {
                                // With no internalName on the get child, the target becomes "get_"
                                // plus the property name, such as get_Size for a property named
                                // Size.
                                getM = "get_" + varName;
                            }
                        }
                        else if (strTag.Equals("put"))
                        {
                            if (childNode.Attributes["internalName"] != null)
                            {
                                setM = childNode.Attributes["internalName"].Value;
                            }
                            else
                            {
                                setM = "put_" + varName;
                            }
                        }
                    }
                    // A property element with neither a get nor a put child writes nothing.
                    if (getM != null || setM != null)
                    {
                        sb.Append(IndentUnit);
                        sb.Append("public ").Append(varName_Ext).Append(" ").Append(idName.Name);
                        sb.Append(" { \r\n");
                        SymbolNode id1 = null;
                        if (getM != null)
                        {
                            id1 = Symbols.FindInTree(Symbols.RootScope.FirstChild, getM);

                            sb.Append(IndentUnit + "  ").Append("get").Append(NewLine);
                            sb.Append(IndentUnit + "  ").Append("{").Append(NewLine);

                            sb.Append(IndentUnit + IndentUnit).Append("return ");
                            sb.Append(id1.Name);
                            if (id1.Kind == SymbolTable.KindPending)
                            {
                                sb.Append("()");
                            }
                            sb.Append(";\r\n");

                            sb.Append(IndentUnit + "  ").Append("}").Append(NewLine);
                        }

                        if (setM != null)
                        {

                            sb.Append(IndentUnit + "  set").Append(NewLine);
                            id1 = Symbols.FindInTree(Symbols.RootScope.FirstChild, setM);
                            sb.Append(IndentUnit + "  {").Append(NewLine);
                            // For example, with a put target resolving to put_Size, this writes
                            // "put_Size(value);".
                            sb.Append(IndentUnit + IndentUnit).Append(id1.Name).Append("(value)").Append(";\r\n");
                            sb.Append(IndentUnit + "  }").Append(NewLine);
                        }
                        sb.Append(IndentUnit).Append("}").Append(NewLine);

                    }
                }

			}


		}
        
		return sb.ToString();
	}

	/// <summary>
	/// Writes a class file named after Caption into App_Code under the project path, creating that
	/// folder first. The class body is the BodyWriter's code-behind text followed by the properties
	/// from GetMethodsAndProperties. Any exception is logged and reported.
	/// </summary>
	private void CreatePartialClass()
	{
		
		try
		{
            string assemblyLocation = BuildContext.ProjectPath + System.IO.Path.DirectorySeparatorChar + "App_Code";

            if (!System.IO.Directory.Exists(assemblyLocation)) //if the directory didn't exist
                System.IO.Directory.CreateDirectory(assemblyLocation); 

			string strFileToSave;

			strFileToSave=assemblyLocation+System.IO.Path.DirectorySeparatorChar+ Source.Caption +".cs";
			FileInfo fi1=new FileInfo(strFileToSave);
			if(fi1.Exists)
			{
                fi1.Delete();
			}
			else
			{
				fi1.Directory.Create();
			}

			StreamWriter sw = new StreamWriter(fi1.OpenWrite(), System.Text.Encoding.Default);

			string strHeader="/*"+NewLine;
			strHeader+="     Generated by ASP2ASPX "+ BuildContext.TargetFrameworkVersion+". "+NewLine;
			strHeader+="     ASP2ASPX home page: http://www.aspx-converter.example"+NewLine;
			strHeader+="     Original File Name: " + Source.GetFilePath()+NewLine;
			strHeader+="*/"+NewLine+NewLine;

			sw.Write(strHeader);

			string strOther=" ";

			if (Source.UsesObjectContext)
			{
				Source.AddIdentifier("System.EnterpriseServices");
			}

			if (Source.AllIdentifiers != null && Source.AllIdentifiers.Contains("Microsoft.VisualBasic"))
			{
				BuildContext.AddReference(VbFunctionConverter.AssemblyLocation);

			}

			// "using System;" is always written first, ahead of the collected namespaces.
			sw.WriteLine("using System;");

			strOther="";
			for(int i=0;i<Source.AllIdentifiers.Count;i++)
			{
				
				strOther="using ";
				strOther += Source.Identifiers[i].ToString()+";";
				sw.WriteLine(strOther);
			} 

			string name2Test=Source.Caption;

			// Splits Caption at its last dot. "MyLib.Tools.Helper" gives namespace MyLib.Tools and
			// class Helper, while a caption without dots gets no namespace block.
			int dot=name2Test.LastIndexOf(".");
			
			string ns=null;
			string clsName=null;

			if (dot==-1)
			{
				clsName=name2Test;
			}
			else
			{

				ns=name2Test.Substring(0,dot);
				clsName=name2Test.Substring(dot+1);

			}

			if (ns!=null)
			{
				strOther="namespace "+ns;
				sw.WriteLine(strOther);
				sw.WriteLine("{ ");
			}
			strOther=" public class "+clsName+" { " ;
			sw.WriteLine(strOther);

			strHeader=BodyWriter.GetCodeBehindText();
			sw.Write(strHeader);
			sw.Write(GetMethodsAndProperties());


			sw.WriteLine(" }");

			if (ns!=null)
			{
				strOther="}";
				sw.WriteLine(strOther);
			}

			sw.Close();
		}
		catch(Exception ex)
		{
			BuildContext.WriteLog(ex.ToString());
			this.ReportError("Create ASP.NET file failure: "+ex.Message);
		}
	}

	public void WriteBuffer(StringBuilder buffer)
	{
		// Appends the member text only when it has non-whitespace content, so a blank result
		// leaves the buffer unchanged.
		string memberText = BodyWriter.GetMemberText();
		if (memberText != null && memberText.Trim().Length > 0)
		{
			buffer.Append(memberText);
		}
	}

	public void ReadBuffer(StringBuilder buffer)
	{
		// Same rule as WriteBuffer, applied to the BodyWriter's nested text.
		string nestedText = BodyWriter.GetNestedText();
		if (nestedText != null && nestedText.Trim().Length > 0)
		{
			buffer.Append(nestedText);
		}
	}

	public int LineCount
	{
		get
		{
			// Recounted through the source on every read.
			return Source.CountLines();
		}
	}

}
