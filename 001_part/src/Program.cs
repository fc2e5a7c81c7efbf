/*
 * Converts one parsed script page or component into ASP.NET output over several passes, then
 * writes the resulting files. The constructor builds the symbol table, pushing a class scope for
 * component sources, and a PageCompiler writer. Five pass methods each reset the table depth, set
 * Phase from 0 to 4, push the root scope again for component sources and hand the same item list
 * to a different parser. Parsers report through MarkFailed, ReportError and ReportWarning, which
 * attach ErrorLocation's file and line when it is set, and they shift the shared Indent string
 * through Begin and End. Flush then writes one output form: a line-limit notice page, a component
 * class file under App_Code, a markup page plus a VB code-behind file, or a single inline page.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Xml;

/// <summary>
/// Project-related compiler data and code.
/// </summary>
public class PageConverter : IScriptWriter {
    public const string NewLine = "\r\n";
    public SymbolTable Symbols;
    public PageCompiler Writer;
    public Stack ScopeStack;
    /// <summary>
    /// Replaced with a new ExpressionBuilder at the start of passes 2, 3 and 4; passes 0 and 1
    /// leave whatever builder was there, which is null until pass 2 has run once.
    /// </summary>
    public ExpressionBuilder Results;
    public PageProcessor Source;
    /// <summary>
    /// When set, errors, warnings and syntax-failure marks carry this lexer's file name and line
    /// number; when null they are reported to the source without a location.
    /// </summary>
    public VbLexer ErrorLocation = null;
    /// <summary>
    /// Current indentation for generated code; it starts at one unit, and Begin and End grow or
    /// shrink it by exactly IndentUnit.
    /// </summary>
    public string Indent = "    ";
    public string IndentUnit = "    ";
    public int Phase = 0;
    /// <summary>
    /// Only one saved indentation is kept, so a second ResetIndent before RestoreIndent overwrites
    /// the first saved value.
    /// </summary>
    string savedIndent = null;
    bool failed=false;
    public PageConverter(PageProcessor processor) {
        Symbols = new SymbolTable(this);
        Symbols.SetHost(processor);
        Symbols.SetCaseSensitive(false);
        ScopeStack = new Stack();
        Source = processor;
        // For a component source, the component itself becomes a scope: a symbol named by Caption
        // is declared, marked resolved with level 9 and the closed kind, and pushed before the
        // writer exists.
        if (processor.StopsLookup) {
            SymbolNode classSymbol = Symbols.Declare(processor.Caption);
            classSymbol.IsMarked = true;
            classSymbol.IsResolved = true;
            classSymbol.Level = 9;
            classSymbol.Kind = SymbolTable.KindClosed;
            Symbols.PushScope(classSymbol);
        }
        Writer = new PageCompiler(this);
        DeclareErrObject();
        Phase = 0;
    }
    /// <summary>
    /// After this call, the pass methods, Flush and the reporting methods can no longer run,
    /// because they dereference Symbols, Writer or Source.
    /// </summary>
    public void Release() {
        Symbols.Dispose();
        Symbols = null;
        
        // ScopeStack may already be null if Release runs a second time, so it is checked before
        // clearing.
        if (ScopeStack != null)
            ScopeStack.Clear();
        ScopeStack = null;

        Writer.Reset();
        Writer = null;

        Source = null;
    }
    /// <summary>
    /// Pass 0; the other four pass methods use the same steps with a different Phase value and
    /// parser class, each run over the same item list with this converter as host.
    /// </summary>
    public void ScanPage(ArrayList items) {
        Symbols.ResetDepth();
        Phase = 0;

        // The root scope is pushed again at the start of every pass for component sources, and
        // only for them.
        if (Source.StopsLookup) {
            Symbols.PushScope(Symbols.RootScope);
        }
        // The parser instance is not stored anywhere in this class.
        new ExpressionParser(items, this);
    }
    public void InsertItems(ArrayList items) {
        Symbols.ResetDepth();
        Phase = 1;

        if (Source.StopsLookup) {
            Symbols.PushScope(Symbols.RootScope);
        }

        new DefinitionParser(items, this);
    }
    public void RemoveItems(ArrayList items) {
        Symbols.ResetDepth();
        Phase = 2;
        // Passes 2 to 4 each start with an empty builder, so anything collected in an earlier pass
        // is no longer returned by GetResults.
        Results = new ExpressionBuilder();

        if (Source.StopsLookup) {
            Symbols.PushScope(Symbols.RootScope);
        }

        new ExpressionParser2(items, this);
    }
    public void EmitMarkup(ArrayList items) {
        Symbols.ResetDepth();
        Phase = 3;
        Results = new ExpressionBuilder();

        if (Source.StopsLookup) {
            Symbols.PushScope(Symbols.RootScope);
        }

        new TableParser(items, this);
        // The writer's member list is cleared only after the table pass's parser has been
        // constructed.
        Writer.ClearMembers();
    }
    public void ClearItems(ArrayList items) {
        Symbols.ResetDepth();
        Phase = 4;
        Results = new ExpressionBuilder();

        if (Source.StopsLookup) {
            Symbols.PushScope(Symbols.RootScope);
        }
        
        new Parser(items, this);
    }
    public void Begin() {
        // Begin and End must stay paired across a block.
        Indent += IndentUnit;
    }
    public void End() {
        // Strips IndentUnit.Length characters from the front, e.g. 8 spaces become 4. A 4-space
        // indent becomes empty, and an indent shorter than one unit makes Substring throw.
        Indent = Indent.Substring(IndentUnit.Length);
    }
    public void ResetIndent() {
        // Switches to a single-unit indent and remembers the old value for RestoreIndent.
        savedIndent = Indent;
        Indent = "    ";
    }
    public void RestoreIndent() {
        Indent = savedIndent;
    }
    public void MarkFailed() {
        // The flag read by HasFailed is never cleared in this class once set.
        failed = true;

        if (ErrorLocation != null)
            Source.MarkSyntaxError(ErrorLocation.GetFileName(), ErrorLocation.GetLineNumber());
        else
            Source.MarkSyntaxError();
    }
    public void ReportError(String st) {
        if (ErrorLocation != null)
            Source.ReportError(st, ErrorLocation.GetFileName(), ErrorLocation.GetLineNumber());
        else
            Source.ReportError(st);
    }
    public void ReportWarning(string st) {
        if (ErrorLocation != null)
            Source.ReportWarning(st, ErrorLocation.GetFileName(), ErrorLocation.GetLineNumber());
        else
            Source.ReportWarning(st);
    }
    public bool HasFailed() {
        return failed;
    }
    public SymbolTable GetSymbols() {
        return Symbols;
    }
    public ExpressionBuilder GetResults() {
        return Results;
    }
    public bool IsSuppressed() {
        return false;
    }
    public string GetClassName() {
        // Builds the class name from the output path. For example, a root folder of
        // "site\default.aspx" gives "default.aspx.vb", then "default_aspx_vb". WriteCodeBehindPage
        // derives the same name for its Inherits and Class text.
        string fileName = Source.GetRootFolder() + ".vb";

        string nameOfFile = Path.GetFileName(fileName);
        return nameOfFile.Replace(".", "_");
    }
    private void WriteCodeBehindPage() {
        // Writes two files: the markup page at the root-folder path, and a VB class at that path
        // with ".vb" appended, which the page names in its directive.
        string fileName = Source.GetRootFolder();
        string vbFileName = fileName + ".vb";
        string nameOfVbFile = Path.GetFileName(vbFileName);
        string strNewCode = "";

        // An existing file is deleted first because OpenWrite would otherwise keep old trailing
        // bytes when the new text is shorter; a missing file gets its parent folder created.
        FileInfo info = new FileInfo(fileName);
        if (info.Exists) {
            info.Delete();
        } else {
            info.Directory.Create();
        }

        StreamWriter sw = new StreamWriter(info.OpenWrite(), Encoding.Default);

        // Banner inside a server-side comment that names the original source file path.
        string text = "<%--\r\n";
        text = text + "     Generated by ASP2ASPX " + BuildContext.TargetFrameworkVersion + ". \r\n";
        text = text + "     ASP2ASPX home page: http://www.vendor-site.example\r\n";
        text = text + "     Original File Name: " + Source.GetFilePath() + "\r\n";
        text = text + "--%>\r\n\r\n";
        sw.Write(text);

        // Included files get no Page directive or Import directives, only the banner and the
        // generated code.
        if (Source.IsIncluded == false) {

            strNewCode = "<%@ Page ";

            // Each option is copied as key = value, with the key's original case kept. A language
            // value of "vbscript", in any case, is replaced by "VB". For example, {Language:
            // VBScript, CodePage: 65001} gives Language = "VB" CodePage = 65001. Other values are
            // written exactly as stored.
            if (Source.Options != null) {

                System.Collections.IDictionaryEnumerator dicEnum = Source.Options.GetEnumerator();

                while (dicEnum.MoveNext()) {
                    if (dicEnum.Key.ToString().ToLower().Equals("language")) {
                        if (dicEnum.Value.ToString().ToLower().Equals("vbscript"))  {
                            strNewCode += dicEnum.Key + " = \"VB\" ";
                        }
                        else {
                            strNewCode += dicEnum.Key + " = " + dicEnum.Value + " ";
                        }
                    }else {
                        strNewCode += dicEnum.Key + " = " + dicEnum.Value + " ";
                    }
                }
            }
            else {
                // Without options, the directive names VB as the language and nothing else from
                // the source.
                strNewCode += "language=\"vb\"";
            }

            // aspcompat is switched on whenever the source has server code.
            if (Source.HasServerCode == true ) {
                strNewCode += " aspcompat = true";
            }

            if (Source.IsOptionExplicit == true) {
                strNewCode += " Explicit=\"True\"";
            }

            // Ordinary pages get a Page directive that points at the VB file, and a global.asa
            // source gets an Application directive instead.
            if (ConversionHelpers.IsGlobalAsa == false) {

                string src = null;

                // The licensed flag picks CodeFile over src here, and it also picks Partial Class
                // over Class in the VB file below; CodeFile pairs with the partial class.
                if (BuildContext.IsLicensed == false) {
                    src = " src=";
                }
                else {
                    src = " CodeFile=";
                }

                src += "\"" + nameOfVbFile + "\" ";
                src += "Inherits=\"";
                // Inherits is the qualified prefix followed by the VB file name with its dots
                // replaced, e.g. prefix "Site." and "default.aspx.vb" give Site.default_aspx_vb.
                src += Source.GetQualifiedPrefix() + nameOfVbFile.Replace(".", "_") + "\"";

                strNewCode += src;

                strNewCode += " Debug=\"true\"%>";
                sw.WriteLine(strNewCode);
            }
            else {
                if (BuildContext.IsLicensed == false)
                    strNewCode = "<%@ Application language=\"VB\" src=\"" + nameOfVbFile + "\" Inherits=\"" + Source.GetQualifiedPrefix() + nameOfVbFile.Replace(".", "_") + "\"";
                else
                    strNewCode = "<%@ Application language=\"VB\" CodeFile=\"" + nameOfVbFile + "\" Inherits=\"" + Source.GetQualifiedPrefix() + nameOfVbFile.Replace(".", "_") + "\"";
                
                strNewCode += " %>";
                sw.WriteLine(strNewCode);
            }

            // Added before the Import loop, so this namespace appears in both the markup
            // directives and the VB Imports.
            if (Source.UsesObjectContext == true) {
                Source.AddIdentifier("System.EnterpriseServices");
            }

            strNewCode = "";

            // A global.asa source gets no Import directives in its markup file.
            if (ConversionHelpers.IsGlobalAsa == false) {
                for (int i = 0; i < Source.AllIdentifiers.Count; i++) {
                    strNewCode = "<%@ Import Namespace = \"";
                    strNewCode += Source.Identifiers[i].ToString();
                    strNewCode += "\" %>";

                    sw.WriteLine(strNewCode);
                }
            }
        }

        //write VBFile

        string vbCode = Writer.GetOutput();

        // Formatting is applied only to a page that is neither included nor the root, and only
        // when memory-stream output is on.
        if (Source.IsIncluded == false && Source.IsRoot == false && BuildContext.UseMemoryStream == true) {
            vbCode = XmlFormatter.Format(vbCode);
        }

        sw.Write(vbCode);

        sw.Close();

        info = new FileInfo(vbFileName);
        if (info.Exists) {
            info.Delete();
        }

        sw = new StreamWriter(info.OpenWrite(), Encoding.Default);

        // These are added after the markup Import directives were written, so that loop never saw
        // them; they are added ahead of the VB Imports loop.
        Source.AddIdentifier("System");
        Source.AddIdentifier("Microsoft.VisualBasic");

        foreach (String imports in Source.AllIdentifiers) {
            
            strNewCode = "Imports ";
            strNewCode += imports;

            sw.WriteLine(strNewCode);
        }

        String Tab = "  ";

        // A null namespace places the class at file level with no Namespace/End Namespace pair.
        // The embedded "\r\n" plus WriteLine leaves a blank line after the Namespace line.
        string namespaceName = Source.GetRelativeNamespace();
        if (namespaceName != null) {
            strNewCode = "Namespace " + namespaceName + "\r\n";
            sw.WriteLine(strNewCode);
        }

        if (BuildContext.IsLicensed == true)
            strNewCode = Tab + "Partial Class ";
        else
            strNewCode = Tab  + "Class ";


        // For default.aspx this gives "  Partial Class default_aspx_vb", and the Inherits line
        // goes on the next line of the same string.
        strNewCode += nameOfVbFile.Replace(".", "_") + "\r\n";

        if (ConversionHelpers.IsGlobalAsa == true) {
            strNewCode += "    Inherits System.Web.HttpApplication ";
        }
        else {
            strNewCode += "    Inherits System.Web.UI.Page";
        }
        
        sw.WriteLine(strNewCode);

        // GetConfigText supplies the whole class body between the header and End Class.
        vbCode = Writer.GetConfigText();

        sw.Write(vbCode);

        sw.WriteLine();

        strNewCode = Tab + "End Class";

        sw.WriteLine(strNewCode);

        if (namespaceName != null) {
            strNewCode = "End Namespace";
            sw.WriteLine(strNewCode);
        }

        //close stream
        sw.Close();

        // Separate class files are written only in the licensed CodeFile form, and only when
        // classes are not embedded in the page.
        if (BuildContext.IsLicensed == true && BuildContext.classEmbedIn == false) {
            Writer.WriteClassFiles(Source.GetRelativeNamespace(), Path.GetFileNameWithoutExtension(Source.GetRootFolder()));
        }
    }
    /// <summary>
    /// Builds VB property wrappers for each "property" element under the source's XML node, matched
    /// case-insensitively. It returns an empty string when there are none. WriteClassFile appends
    /// the result after the page declarations.
    /// </summary>
    private string BuildClassProperties() {
        //private properties, methods and events
        StringBuilder sb = new StringBuilder();
        XmlNode node = Source.GetXmlNode();
        string nodeName = null;
        string strTmp = null;
        string strTmp1 = null;
        SymbolNode @internal,@public;
       
        // ChildNodes also yields comments and text nodes; their names never equal "property", so
        // they are skipped.
        foreach (XmlNode chdNode in node.ChildNodes) {
            nodeName = chdNode.Name.ToLower();

           @internal = null; @public = null;
           strTmp1 = null;
            //Define Property
            if (nodeName.Equals("property")) {

                // The name attribute must exist and its symbol must be found in the root's first
                // child scope, because both results are dereferenced with no null check.
                strTmp = chdNode.Attributes["name"].Value;

                // The public name is looked up under the first child of the root scope, where
                // ScriptletComponent.ApplyMembers declared it.
                @public = Symbols.FindInTree(Symbols.RootScope.FirstChild, strTmp);

                strTmp1 = PageCompiler.GetVbType(@public.ResultType);

                // A property with no children is emitted only when it has an internalName. That
                // name's symbol becomes the backing field, read by Get and assigned by Set;
                // without internalName nothing is written.
                if (!chdNode.HasChildNodes)
                {
                    if (chdNode.Attributes["internalName"] != null) {
                        strTmp = chdNode.Attributes["internalName"].Value;
                        @internal = Symbols.FindInTree(Symbols.RootScope.FirstChild, strTmp);

                        sb.Append(IndentUnit);
                        sb.Append("Public Property " + @public.Name);
                        if (strTmp1 != null) {
                            sb.Append(" " + strTmp1);
                        }
                        sb.Append("\r\n");

                        sb.Append(IndentUnit + "  " + "Get" + "\r\n");
                        sb.Append(IndentUnit + IndentUnit + "Return " + @internal.Name + "\r\n");
                        sb.Append(IndentUnit + "  " + "End Get" + "\r\n");

                        sb.Append(IndentUnit + "  " + "Set(ByVal Value");
                        if (strTmp1 != null) {
                            sb.Append( " " + strTmp1 );
                        }
                        sb.Append( ")" + "\r\n" );

                        sb.Append( IndentUnit + IndentUnit + @internal.Name + " = Value " + "\r\n");
                        sb.Append(IndentUnit + "  " + "End Set" + "\r\n");
                        sb.Append(IndentUnit + "End Property" + "\r\n");
                    }
                } else {
                    // With get/put children, a child without internalName falls back to get_Name
                    // or put_Name. For example, property "Color" with only <get/> gives inGet
                    // "get_Color" and a ReadOnly property.
                    string childNodeName = null, inGet = null,inPut=null;

                    foreach(XmlNode chdChdNode in chdNode.ChildNodes){
                        childNodeName = chdChdNode.Name.ToLower();
                        if(childNodeName.Equals("get")){
                            if(chdChdNode.Attributes["internalName"] !=null){
                                inGet = chdChdNode.Attributes["internalName"].Value;
                            }else{
                                inGet = "get_" + strTmp;
                            }
                        }else if(childNodeName.Equals("put")){
                            if(chdChdNode.Attributes["internalName"] !=null){
                                inPut = chdChdNode.Attributes["internalName"].Value;
                            }else{
                                inPut = "put_" + strTmp;
                            }
                        }
                    }//end foreach.

                    // Nothing is written when the children hold neither get nor put. When only one
                    // is present, ReadOnly or WriteOnly is added.
                    if (inGet != null || inPut != null) {
                        sb.Append(IndentUnit);
                        sb.Append("Public");
                        if (inGet != null && inPut == null) {
                            sb.Append( " ReadOnly");
                        }else if(inPut != null && inGet == null){
                            sb.Append( " WriteOnly");
                        }

                        sb.Append(" Property " + @public.Name);
                        if (strTmp1 != null) {
                            sb.Append(" " + strTmp1);
                        }

                        sb.Append("\r\n");

                        if (inGet != null) {
                            @internal = Symbols.FindInTree(Symbols.RootScope.FirstChild, inGet);

                            sb.Append(IndentUnit + "  " + "Get" + "\r\n");
                            sb.Append(IndentUnit + IndentUnit + "Return ");
                            sb.Append(@internal.Name);
                            // An accessor symbol of the pending kind is called with "()", and any
                            // other kind is returned by name as is.
                            if (@internal.Kind == SymbolTable.KindPending) {
                                sb.Append("()");
                            }
                            sb.Append("\r\n");
                            sb.Append(IndentUnit + "  " + "End Get" + "\r\n");
                        }
                        if (inPut != null) {
                            sb.Append(IndentUnit + "  " + "Set");
                            @internal = Symbols.FindInTree(Symbols.RootScope.FirstChild, inPut);
                            sb.Append("(");
                            string vbdecl = null;
                            SymbolNode lt = null;
                            string pastr = "(";
                            // The Set parameter list copies the put symbol's entries in order,
                            // each with its VB type text when known. For entries a and b, this
                            // gives "Set(a T, b T)" with the body "put_X(a, b)".
                            for (int i = 0; i < @internal.Entries.Count; i++) {
                                lt = (SymbolNode)@internal.Entries[i];
                                sb.Append(lt.Name);
                                pastr += lt.Name;

                                vbdecl = PageCompiler.GetVbType(lt.ResultType);
                                if (vbdecl != null) {
                                    sb.Append(" " + vbdecl);
                                }
                                if (i != @internal.Entries.Count - 1) {
                                    sb.Append(", ");
                                    pastr += ", ";
                                }
                            }
                            pastr += ")";

                            sb.Append(")" + "\r\n");

                            sb.Append(IndentUnit + IndentUnit + @internal.Name + pastr + "\r\n");
                            sb.Append(IndentUnit + "  " + "End Set" + "\r\n");

                        }
                        sb.Append(IndentUnit + "End Property" + "\r\n");
                        
                    }//end inGet/inPut ..
                }//end set/get properities
            } //end property
        }

        return sb.ToString();
    }//end method BuildClassProperties()
    /// <summary>
    /// Writes a component as a standalone VB class under App_Code, named by Caption. Any exception
    /// is logged and reported as an error instead of propagating.
    /// </summary>
    private void WriteClassFile() {
        try {
            String destpath = BuildContext.ProjectPath + System.IO.Path.DirectorySeparatorChar + "App_Code";
            if (!Directory.Exists(destpath)) {
                System.IO.Directory.CreateDirectory(destpath);
            }

            string fileName = destpath + System.IO.Path.DirectorySeparatorChar +
                        Source.Caption + ".vb";

            FileInfo info = new FileInfo(fileName);
            if (info.Exists) {
                info.Delete();
            } else if (!info.Directory.Exists) {
                info.Directory.Create();
            }

            StreamWriter sw = new StreamWriter(info.OpenWrite(), Encoding.Default);

            // Same banner as the markup pages, but written as VB apostrophe comments.
            string text = "'\r\n";
            text = text + "'     Generated by ASP2ASPX " + BuildContext.TargetFrameworkVersion + ". \r\n";
            text = text + "'     ASP2ASPX home page: http://www.vendor-site.example\r\n";
            text = text + "'     Original File Name: " + Source.GetFilePath() + "\r\n";
            text = text + "'\r\n\r\n";
            sw.Write(text);

            //Write Import declare

            String   srcCode = " ";

            //for EnterpriseServices context
            if (Source.UsesObjectContext == true) {
                Source.AddIdentifier("System.EnterpriseServices");
            }

            srcCode = "";

            // A null identifier list skips the Imports lines entirely.
            if (Source.AllIdentifiers != null) {
                for (int i = 0; i < Source.AllIdentifiers.Count; i++) {
                    srcCode = "Imports ";
                    srcCode += Source.Identifiers[i].ToString();

                    sw.WriteLine(srcCode);
                }
            }

            String className = Source.Caption;

            // The caption is split at its last dot. "Shop.Cart" gives namespace "Shop" and class
            // "Cart", while a caption without dots gives no Namespace block.
            int val = className.LastIndexOf(".");
            String nsStr = null;
            String classname = null;
            if (val == -1) {
                classname = className;
            } else {
                nsStr = className.Substring(0, val);
                classname = className.Substring(val + 1);
            }

            if (nsStr != null) {
                srcCode = "Namespace " + nsStr;
                sw.WriteLine(srcCode);
            }

            srcCode = " Public Class " + classname;
            sw.WriteLine(srcCode);

            // The page output forms the start of the class body, and the generated property
            // wrappers follow it.
            String declStr = Writer.GetPageOutput();
            sw.Write(declStr);

            sw.Write(BuildClassProperties());

            srcCode = " End Class  ";
            sw.WriteLine(srcCode);

            if (nsStr != null) {
                srcCode = "End Namespace ";
                sw.WriteLine(srcCode);
            }

            sw.Close();
                
        } catch (Exception e) {
            BuildContext.WriteLog(e.ToString());
            ReportError("Create ASP.NET file failure: " + e.Message);
        }
    }

    /// <summary>
    /// Replaces the output page with a short notice that reports the counted lines, which include
    /// the lines of included files. Any existing file is deleted first, or its folder is created.
    /// </summary>
    private void WriteTrialLimitPage(int count) {
        string fileName = Source.GetRootFolder();

        FileInfo info = new FileInfo(fileName);

        if (info.Exists) {
            info.Delete();
        } else {
            info.Directory.Create();
        }

        try {
            StreamWriter sw = new StreamWriter(info.OpenWrite(), Encoding.Default);

            string text = null;

            text = "<%@ Page language=\"vb\" %>";
            sw.WriteLine(text);
            
            text = "\r\nSorry, ASP2ASPX trial version has " +300+ " lines limitation. " +
                "The total lines of '" + Path.GetFileName(Source.GetFilePath()) +
                "' are " + count + ".";
            sw.WriteLine(text);
            text = "The total lines of ASP file also contain the lines of its included files.";
            sw.WriteLine(text);
            sw.Close();

            sw = null;

        } catch {
        }
    }
    /// <summary>
    /// Decides which file form to write, checked in this order: line limit, component source,
    /// embedded classes, then an inline page. When LicenseValid is true it returns at once and
    /// writes nothing.
    /// </summary>
    public void Flush() {
        if (BuildContext.LicenseValid == true)
            return;

        // A count above 300, or a negative count, produces a warning and the notice page instead
        // of converted output.
        int count =Source.CountLines();
        
        if (count >300 || count < 0) {
            ReportWarning(ResourceLookup.GetString("Err_LineLimitation"));
            WriteTrialLimitPage(count);
            return ;
        }

        // Component sources go only to the App_Code class file.
        if (Source.StopsLookup) {//class
            WriteClassFile();
            return;
        }

        try {

            // A non-included page with embedded classes becomes markup plus code-behind. An
            // included one has its class files written first when they are not embedded, and then
            // falls through to the inline page below.
            if (BuildContext.EmbedClasses == true) {
                if (Source.IsIncluded == false) {
                    WriteCodeBehindPage();
                    return;
                }else {

                    if (BuildContext.classEmbedIn == false){
                        Writer.WriteClassFiles(Source.GetRelativeNamespace(), Path.GetFileNameWithoutExtension(Source.GetRootFolder()));
                    }
                }
            }

            string fileName = Source.GetRootFolder();

            FileInfo info = new FileInfo(fileName);
                if (info.Exists) {
                    info.Delete();
                } else {
                    info.Directory.Create();
                }

            StreamWriter sw = new StreamWriter(info.OpenWrite(), Encoding.Default);

            string text = "<%--\r\n";
            text = text + "     Generated by ASP2ASPX " + BuildContext.TargetFrameworkVersion + ". \r\n";
            text = text + "     ASP2ASPX home page: http://www.vendor-site.example\r\n";
            text = text + "     Original File Name: " + Source.GetFilePath() + "\r\n";
            text = text + "--%>\r\n\r\n";
            sw.Write(text);

            string srcCode = null;

            // The Page directive and Import directives are built only for non-included pages, in
            // the same way as in WriteCodeBehindPage, but with no src or CodeFile attribute.
            if (Source.IsIncluded == false) {
                srcCode = "<%@ Page ";

                if (Source.Options != null) {

                    System.Collections.IDictionaryEnumerator dicEnum = Source.Options.GetEnumerator();

                    while (dicEnum.MoveNext()) {
                        if (dicEnum.Key.ToString().ToLower().Equals("language")) {
                            if (dicEnum.Value.ToString().ToLower().Equals("vbscript")) {
                                srcCode += dicEnum.Key + " = \"VB\" ";
                            }
                            else {
                                srcCode += dicEnum.Key + " = " + dicEnum.Value + " ";
                            }
                        }
                        else {
                            srcCode += dicEnum.Key + " = " + dicEnum.Value + " ";
                        }
                    }
                }
                else {
                    srcCode += "language=\"vb\"";
                }

                if (Source.HasServerCode == true) {
                    srcCode += " aspcompat = true";
                }

                if (Source.IsOptionExplicit == true) {
                    srcCode += " Explicit=\"True\"";
                }

                srcCode += " Debug=\"true\"%>";
                // The directive is still built for global.asa, but it is written only for ordinary
                // pages.
                if (ConversionHelpers.IsGlobalAsa == false) {
                    sw .WriteLine(srcCode);
                }

                if (Source.UsesObjectContext == true) {
                    Source.AddIdentifier("System.EnterpriseServices");
                }

                srcCode = "";
                if (ConversionHelpers.IsGlobalAsa == false) {
                    for (int i = 0; i < Source.AllIdentifiers.Count; i++) {
                        srcCode = "<%@ Import Namespace = \"";
                        srcCode += Source.Identifiers[i].ToString();
                        srcCode += "\" %>";

                        sw.WriteLine(srcCode);
                    }
                }
            } 

            // The page output is written after any directives. It is formatted only for a
            // non-included, non-root page with memory-stream output on.
            srcCode = Writer.GetPageOutput();

            if (Source.IsIncluded == false && Source.IsRoot == false && BuildContext.UseMemoryStream == true) {
                srcCode = XmlFormatter.Format(Writer.GetPageOutput());
            }

            sw.Write(srcCode);

            sw.Close();
           
        } catch (Exception e) {
            BuildContext.WriteLog(e.ToString());
            ReportError("Create ASP.NET file failure" + e.Message);
        }
    }
    public void Close2() {
    }
    /// <summary>
    /// Returns the member name from ConversionHelpers for the symbol. When the current scope has
    /// the pending or void kind and the symbol's namespace differs from the current one, the
    /// matching child page's converter is first flagged to need a script block.
    /// </summary>
    public String ResolveSymbol(SymbolNode symbol) {
        SymbolNode current = null;
        if (Symbols != null) {
            current = Symbols.CurrentScope;
        }


        if (current != null) {

            if (current.Kind == SymbolTable.KindPending || current.Kind == SymbolTable.KindVoid) {

                // Both namespaces must be non-null for the comparison to run; if either is null,
                // no flag is set.
                if (symbol.Namespace != null && current.Namespace != null && !symbol.Namespace.Equals(current.Namespace)) {

                    PageProcessor nb = Source.FindChild(symbol.Namespace);

                    if (nb != null) {
                        //get compiler of it

                        PageConverter sc;
                        // If the child's engine is not a PageConverter, the cast throws and the
                        // empty catch skips the flag; the name is still resolved.
                        try {
                            sc = (PageConverter)nb.GetEngine();
                            if (sc.Writer != null) {
                                sc.Writer.NeedsScriptBlock = true;
                            }
                        } catch { }
                    }//~if(nb!=null)...
                }//~if...
            }//~outer if..
        }//~outer if..

        return ConversionHelpers.ResolveMemberName(Writer, symbol);
    }
    //~func...

    private void DeclareErrObject() {
        // Err is predeclared at level 0, marked resolved and typed as
        // Microsoft.VisualBasic.ErrObject, so lookups of it find a known type.
        SymbolNode symbol = Symbols.Declare("Err");
        symbol.IsMarked = true;
        symbol.IsResolved = true;
        symbol.Level = 0;
        symbol.Kind = SymbolTable.KindNone;
        symbol.ResultType = new TypeReference("Microsoft.VisualBasic.ErrObject");
    }
    /// <summary>
    /// Appends the writer's declarations only when they contain more than whitespace. ReadBuffer
    /// does the same with the member code.
    /// </summary>
    public void WriteBuffer(StringBuilder builder) {
        String st = null;

        st = Writer.GetDeclarations();

        if (st != null && st.Trim().Length > 0) {
            builder.Append(st);
        }
    }
    public void ReadBuffer(StringBuilder builder) {
        String st = null;

        st = Writer.GetMemberCode();

        if (st != null && st.Trim().Length > 0) {
            builder.Append(st);
        }
    }
    public void AppendExtras(StringBuilder builder) {
        if (BuildContext.classEmbedIn == true) {
            return;
        }

    }

    /// <summary>
    /// get compile lines.
    /// </summary>
    public int LineCount {
        // Each read recounts through the source instead of caching a value.
        get {
            return Source.CountLines();
        }
    }

}//~class...
