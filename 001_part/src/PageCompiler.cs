/*
 * Buffers converted page output and assembles it as page text, Visual Basic class source, or
 * standalone .vb files. A header holds text written before any body exists, and a body mixes "<%
 * ... %>" code with literal markup. Declarations, field symbols, procedures and nested classes are
 * kept separately. While parsing, callers push text through WriteCodeLine, AddDeclaration,
 * WriteResponse, WriteRaw and RegisterField; AddProcedure/EndProcedure and
 * AddNestedClass/DetachParent set a routing state, so most writes go first to the active nested
 * PageCompiler, then to the current MemberWriter, and only otherwise into this instance's buffers.
 * The IsBlocked gate, set from BuildContext flags and a source line count, silently drops most
 * writes, and the Get* methods then read the buffers in fixed orders.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.IO;
using System.Text;

public class PageCompiler : IBindingTarget
{
    #region " 실행 환경의 의존 상태 체크 및 제어 "

    /// <summary>
    /// Once blocked is true it stays true until Reset. When BuildContext.LicenseValid is false, the
    /// source's lines are counted on first use, and the instance blocks when that count reaches
    /// lineLimit; for example, a 400-line source with the limit 311 blocks on the first check. When
    /// LicenseValid is true, the first check blocks immediately.
    /// </summary>
    private bool IsBlocked { get { if (!this.blocked) {
            if (!BuildContext.LicenseValid) {
                // A lineCount of zero also means "not counted yet", so a source that really counts
                // zero lines is recounted on every check.
                if (this.lineCount == 0) this.lineCount = this.converter.Source.CountLines();
                if (this.lineCount >= this.lineLimit) this.blocked = true;
            } else this.blocked = true;
        }
        return this.blocked; } }
    #endregion " 실행 환경의 의존 상태 체크 및 제어 "

    private string source = null;
    /// <summary>
    /// Input is trimmed, and null is stored as null. WriteClassFiles uses this value as the
    /// Namespace name of the generated class file and leaves it out of that file's Imports.
    /// </summary>
    public string Value { set {if(value != null){ this.source = value.Trim(); }else{ this.source = null; }} get {return this.source;} }
    /// <summary>
    /// A parent compiler's Accept sets this on the nested compiler; together with
    /// BuildContext.classEmbedIn it makes GenerateClass add the This field and constructor.
    /// </summary>
    public bool IsReady { set {this.isReady = value;} get {return this.isReady;} }
    private bool isReady = false;
    private StringBuilder body = null;
    private StringBuilder header = null;
    /// <summary>
    /// True while the body ends inside an unclosed "&lt;%" block, so the next literal write must
    /// first append "%&gt;" and the output getters must close it.
    /// </summary>
    private bool scriptOpen = false;
    /// <summary>
    /// Once true, top-level code lines are deferred into pendingCode, and GetPageOutput puts fields
    /// and declarations inside a server-side script element instead of separate "&lt;% %&gt;"
    /// blocks.
    /// </summary>
    public bool NeedsScriptBlock = false;
    /// <summary>
    /// Each deferred line is prefixed with the marker "P_ANXIN_ZO_U". AddDeclaration or WriteBody
    /// replaces the markers with indentation when flushing; AddProcedure hands the text over with
    /// the markers still in it.
    /// </summary>
    private StringBuilder pendingCode = null;
    private ArrayList procedures = null;
    private ArrayList nestedClasses = null;
    /// <summary>
    /// The procedure whose body is being written; while set, code and response text go to it
    /// instead of to this page's body.
    /// </summary>
    private MemberWriter currentProcedure = null;
    /// <summary>
    /// The nested class being written; while set, almost every write is forwarded to it until
    /// DetachParent or ClearMembers clears it.
    /// </summary>
    private PageCompiler currentClass = null;
    private PageConverter converter = null;
    private int lineLimit = 311;
    private int lineCount = 0;
    private string className = null;
    private SourceBlock currentBlock = null;
    private string declarations = null;
    private ArrayList fields = null;
    private bool blocked = false;
    /// <summary>
    /// blocked starts equal to BuildContext.LicenseValid, so when that flag is true every gated
    /// write is dropped from the start; otherwise IsBlocked decides on first use.
    /// </summary>
    public PageCompiler(PageConverter converter)
    {
        this.converter = converter;
        this.lineCount = 0;
        this.blocked = BuildContext.LicenseValid;
    }
    /// <summary>
    /// A class name switches this compiler to class-body mode: WriteBody stops adding "&lt;%"
    /// delimiters, and AddDeclaration indents by an extra four spaces.
    /// </summary>
    public void Assign(string name)
    {
        this.NeedsScriptBlock = true;
        this.className = name;
    }
    /// <summary>
    /// Resets each held procedure and nested compiler before dropping the lists. Afterwards
    /// converter is null, so any later call that reaches this.converter throws a
    /// NullReferenceException. lineCount, isReady, NeedsScriptBlock and scriptOpen keep their
    /// values; blocked is cleared, so IsBlocked re-evaluates using the already stored line count.
    /// </summary>
    public void Reset()
    {
        this.body = null;
        this.header = null;
        if (this.procedures != null) {
            for (int idx = 0; idx < this.procedures.Count; idx++) {
                ((MemberWriter)this.procedures[idx]).Reset();
            }
            this.procedures.Clear();
        }
        this.procedures = null;
        if (this.nestedClasses != null) {
            for (int idx = 0; idx < this.nestedClasses.Count; idx++) {
                ((PageCompiler)this.nestedClasses[idx]).Reset();
            }
            this.nestedClasses.Clear();
        }
        this.nestedClasses = null;
        this.currentProcedure = null;
        this.currentClass = null;
        this.converter = null;
        this.className = null;
        this.currentBlock = null;
        this.pendingCode = null;
        this.declarations = null;
        if(this.fields != null){
            this.fields.Clear();
        }
        this.fields = null;
        this.blocked = false;
    }
    public void SetCurrentBlock(SourceBlock block)
    {
        this.currentBlock = block;
    }
    /// <summary>
    /// Routing order is nested class, then the blocked gate, then current procedure, then page
    /// body. Top-level code goes straight to the body until NeedsScriptBlock is set; after that it
    /// waits in pendingCode for the next declaration, body write or procedure.
    /// </summary>
    public void WriteCodeLine(string code)
    {
        if (this.currentClass != null) {
            this.currentClass.WriteCodeLine(code);
            return;
        }
        if (this.IsBlocked) return;
        if (this.currentProcedure != null) {
            this.WriteBody(this.converter.Indent + code);
            return;
        }
        if (!this.NeedsScriptBlock) {
            this.WriteBody(this.converter.Indent + code);
            return;
        }
        if(this.pendingCode == null) this.pendingCode = new StringBuilder();
        this.pendingCode.Append("P_ANXIN_ZO_U").Append(code);
    }
    /// <summary>
    /// A declaration containing "Public " or "Private " forces script-block output. Any deferred
    /// code is flushed into declarations first, so statement order is kept.
    /// </summary>
    public void AddDeclaration(string code)
    {
        if (this.currentClass != null) {
            this.currentClass.AddDeclaration(code);
            return;
        }
        if (this.IsBlocked) return;
        if (this.currentProcedure != null) {
            this.WriteBody(this.converter.Indent + code);
            return;
        }
        if ((code.IndexOf("Public ") != -1) || (code.IndexOf("Private ") != -1)) {
            this.NeedsScriptBlock = true;
        }
        string space = this.converter.IndentUnit;
        // Class declarations sit one level deeper because GenerateClass wraps them in a Class
        // block.
        if (this.className != null) space += "    ";
        if (this.declarations == null) this.declarations = "";
        // StringBuilder.Replace changes the builder in place, and the concatenation then takes its
        // text.
        if (this.pendingCode != null) this.declarations = this.declarations + this.pendingCode.Replace("P_ANXIN_ZO_U", space);
        this.pendingCode = null;
        // In class-body mode (StopsLookup) or when classes are embedded, local declarations become
        // public members. For example, "Dim x" becomes "Public x", and "Const k = 1" becomes
        // "Public Const k = 1".
        if (this.converter.Source.StopsLookup) {
            code = code.Replace("Dim ", "Public ");
            code = code.Replace("Const ", "Public Const ");
        }else if (BuildContext.EmbedClasses) {
            code = code.Replace("Dim ", "Public ");
            code = code.Replace("Const ", "Public Const ");
        }
        this.declarations += space + code;
    }
    /// <summary>
    /// body is created before the blocked check, so even a blocked instance ends up with a non-null
    /// body after the first call. From then on, WriteResponse and WriteRaw append to the body
    /// instead of the header.
    /// </summary>
    public void WriteBody(string code)
    {
        if (this.body == null) this.body = new StringBuilder();
        if (this.IsBlocked) return;
        if (this.currentClass != null) {
            this.currentClass.WriteBody(code);
            return;
        }
        if (this.currentProcedure != null) {
            // Inside a procedure the text is handed to the procedure through AppendBody and never
            // reaches this body.
            this.currentProcedure.AppendBody(code);
            return;
        }
        // A class body needs no "<% %>" delimiters, so text is appended as is after any deferred
        // code.
        if (this.className != null) {
            if (this.pendingCode != null) {
                this.body.Append(this.pendingCode.ToString().Replace("P_ANXIN_ZO_U", this.converter.Indent));
                this.pendingCode = null;
            }
            this.body.Append(code);
        } else {
            // The first page-level write opens a "<%" block; in StopsLookup mode no delimiter is
            // written and each write is indented one unit instead.
            if (!this.scriptOpen) {
                if (!this.converter.Source.StopsLookup) {
                    this.body.Append("<%").Append("\r\n");
                }
            }
            if (this.pendingCode != null) {
                this.body.Append(this.pendingCode.ToString().Replace("P_ANXIN_ZO_U", this.converter.Indent));
                this.pendingCode = null;
            }
            if (this.converter.Source.StopsLookup) {
                code = this.converter.IndentUnit + code;
            }
            this.body.Append(code);
            this.scriptOpen = true;
        }
    }
    /// <summary>
    /// Used when a parent forwards response text here. It only acts while this compiler has a
    /// current procedure; otherwise the text is not written anywhere. The text is always emitted
    /// with a trailing vbCr.
    /// </summary>
    private void WriteResponse(string prefix, string text)
    {
        if (this.currentProcedure != null) {
            this.EmitResponseWrites(prefix, text, true);
        }
    }
    /// <summary>
    /// Same as the string overload, but takes the content and the line-break choice from the block
    /// itself.
    /// </summary>
    private void WriteResponse(string prefix, SourceBlock block)
    {
        if (this.currentProcedure != null) {
            this.EmitResponseWrites(prefix, block.Content, block.IsLiteral);
        }
    }
    /// <summary>
    /// Emits the current block: include blocks become a directive, and other blocks become literal
    /// markup or, inside a procedure, Response.Write statements. It relies on SetCurrentBlock
    /// having been called first.
    /// </summary>
    public void WriteResponse(string prefix)
    {
        // Include blocks become an include directive. This branch runs before the IsBlocked check,
        // so include directives are still emitted while the instance is blocked.
        if (this.currentBlock.Kind == PageProcessor.KindInclude) {
            // The include path is resolved against the source's root folder before being placed in
            // the directive.
            string outFileName = this.currentBlock.ResolvePath(this.converter.Source.GetRootFolder());
            if (this.currentClass != null) {
                // The nested class receives the directive text itself. Through the private
                // overload, it only appears there as a Response.Write line inside that class's
                // current procedure.
                this.currentClass.WriteResponse(prefix, "<!--#include file=\"" + outFileName + "\"-->");
                return;
            }
            if (this.currentProcedure != null) {
                // Inside a procedure the included block's content is written out as Response.Write
                // calls instead of a directive.
                this.EmitResponseWrites(prefix, this.currentBlock.Content, this.currentBlock.IsLiteral);
                return;
            }
            if (this.body != null) {
                if (this.scriptOpen) {
                    // An open code block must be closed before literal markup can follow.
                    this.body.Append("%>").Append("\r\n");
                }
                this.scriptOpen = false;
                this.body.Append("<!--#include file=\"" + outFileName + "\"-->");
            } else {
                // With no body yet, the text goes to the header, which every output getter places
                // before the body.
                if (this.header == null) this.header = new StringBuilder();
                this.header.Append("<!--#include file=\"").Append(outFileName).Append("\"-->");
            }
            return;
        }
        if (this.IsBlocked) return;
        if (this.currentClass != null) {
            this.currentClass.WriteResponse(prefix, this.currentBlock);
            return;
        }
        if (this.currentProcedure != null) {
            this.EmitResponseWrites(prefix, this.currentBlock.Content, this.currentBlock.IsLiteral);
            return;
        }
        if (this.body != null) {
            if (this.scriptOpen) {
                this.body.Append("%>").Append("\r\n");
            }
            this.scriptOpen = false;
            // Newlines are normalized to CRLF before the markup is appended.
            this.body.Append(this.currentBlock.Content.Replace("\n", "\r\n"));
        } else {
            if (this.header == null) this.header = new StringBuilder();
            this.header.Append(this.currentBlock.Content.Replace("\n", "\r\n"));
        }
    }
    /// <summary>
    /// Returns true only when a nested class is active and the symbol is at level 0, unresolved and
    /// not KindFrozen. As a side effect it marks that nested class IsReady, which later gives it
    /// the This constructor in GenerateClass.
    /// </summary>
    public bool Accept(SymbolNode symbol)
    {
        if (symbol.Level == 0) {
            if (this.currentClass != null) {
                if (!symbol.IsResolved) {
                    if (symbol.Kind != SymbolTable.KindFrozen) {
                        this.currentClass.IsReady = true;
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Reports a non-shared-member warning when Accept succeeds, then keeps only unmarked,
    /// unresolved, non-propagating symbols of KindNone at scope level 0. A kept symbol goes to the
    /// nested class, to the current procedure when its Level is at least 1, or otherwise into this
    /// compiler's fields.
    /// </summary>
    public void RegisterField(SymbolNode symbol)
    {
        if (this.Accept(symbol)) {
            this.converter.ReportWarning(ResourceLookup.GetFormattedString("ErrNonShared_Member", new object[] { symbol.LookupKey }));
        }
        if (symbol.Kind != SymbolTable.KindNone) return;
        if (symbol.ScopeLevel != 0) return;
        if (symbol.IsResolved || symbol.Propagates) return;
        if (symbol.IsMarked) return;
        if (this.currentClass != null) {
            this.currentClass.RegisterField(symbol);
            return;
        }
        if (this.currentProcedure != null) {
            if (symbol.Level >= 1) {
                this.currentProcedure.Attach(symbol);
                return;
            }
        }
        if (this.fields == null) this.fields = new ArrayList();
        // Setting IsMarked makes later calls for the same symbol return early at the IsMarked
        // check, so no field is declared twice.
        if (!this.fields.Contains(symbol)) {
            symbol.IsMarked = true;
            this.fields.Add(symbol);
        }
    }
    /// <summary>
    /// Makes the procedure current and replaces any earlier entry with the same Owner. A
    /// redefinition therefore keeps only the latest writer, placed at the end of the list. Deferred
    /// top-level code moves into the new procedure's text.
    /// </summary>
    public void AddProcedure(MemberWriter procedure)
    {
        this.NeedsScriptBlock = true;
        if (this.currentClass != null) {
            this.currentClass.AddProcedure(procedure);
            return;
        }
        this.currentProcedure = procedure;
        if (this.procedures == null) {
            this.procedures = new ArrayList();
        }
        // The count is taken before the loop, but the loop breaks right after the single Remove,
        // so the list changing size does no harm.
        int count = this.procedures.Count;
        MemberWriter item = null;
        SymbolNode o = procedure.Owner;
        for (int idx = 0; idx < count; idx++) {
            item = (MemberWriter)this.procedures[idx];
            if (item.Owner == o) {
                this.procedures.Remove(item);
                break;
            }
        }
        if (this.pendingCode != null) {
            procedure.AppendText(this.pendingCode.ToString());
            this.pendingCode = null;
        }
        this.procedures.Add(procedure);
    }
    /// <summary>
    /// Unlike Reset, this drops the member lists without resetting them and keeps body,
    /// declarations and fields. It also forgets an open "&lt;%" block, so no closing "%&gt;" is
    /// added for it later.
    /// </summary>
    public void ClearMembers()
    {
        this.nestedClasses = null;
        this.procedures = null;
        this.currentProcedure = null;
        this.currentClass = null;
        this.scriptOpen = false;
    }
    /// <summary>
    /// While a nested class is active, this ends the procedure inside that class, not this
    /// compiler's own; leaving the class needs DetachParent.
    /// </summary>
    public void EndProcedure()
    {
        if (this.currentClass != null) {
            this.currentClass.EndProcedure();
            return;
        }
        this.currentProcedure = null;
    }
    /// <summary>
    /// The nested compiler becomes the routing target for later writes and is kept for output by
    /// GenerateClass in the Get* methods.
    /// </summary>
    public void AddNestedClass(PageCompiler nested)
    {
        this.NeedsScriptBlock = true;
        this.currentClass = nested;
        if (this.nestedClasses == null) this.nestedClasses = new ArrayList();
        this.nestedClasses.Add(nested);
    }

    public void DetachParent()
    {
        this.currentClass = null;
    }
    /// <summary>
    /// BuildContext.SplitScriptEndTag chooses whether literal "&lt;/script&gt;" text gets broken
    /// apart in the generated strings.
    /// </summary>
    private void EmitResponseWrites(string prefix, string text, bool addLineBreak)
    {
        if (BuildContext.SplitScriptEndTag) {
            this.EmitSplitWrites(prefix, text, addLineBreak);
        }else{
            this.EmitPlainWrites(prefix, text, addLineBreak);
        }
    }
    /// <summary>
    /// Each non-empty line from CodeLexer becomes one statement. For example, with prefix "    "
    /// and a line break requested, the line &lt;b&gt;Hi&lt;/b&gt; becomes:
    /// Response.Write("&lt;b&gt;Hi&lt;/b&gt;" &amp; vbCr). The result goes through WriteBody, so it
    /// follows the usual routing.
    /// </summary>
    private void EmitPlainWrites(string prefix, string text, bool addLineBreak)
    {
        StringBuilder builder = new StringBuilder();
        CodeLexer h = new CodeLexer(text);
        string line = h.ReadLine();
        while (line != null) {
            if (line.Length > 0) {
                builder.Append(prefix).Append("Response.Write(\"").Append(line).Append("\"");
                if (addLineBreak) {
                    builder.Append(" & vbCr)");
                }else{
                    builder.Append(")");
                }
                builder.Append("\r\n");
            }
            line = h.ReadLine();
        }
        this.WriteBody(builder.ToString());
    }
    /// <summary>
    /// Splits each line two characters into its first "&lt;/script&gt;" match, found
    /// case-insensitively. For example, a&lt;/script&gt;b gives idx 1, p1 "a&lt;/" and p2
    /// "script&gt;b", which produces Response.Write("a&lt;/" &amp; "script&gt;b"). The literal end
    /// tag therefore never appears whole in the generated code. Only the first match on a line is
    /// split.
    /// </summary>
    private void EmitSplitWrites(string prefix, string text, bool addLineBreak)
    {
        StringBuilder builder = new StringBuilder();
        CodeLexer h = new CodeLexer(text);
        string line = h.ReadLine();
        while (line != null) {
            if (line.Length > 0) {
                int idx = line.ToLower().IndexOf("</script>");
                if (idx == -1) {
                    builder.Append(prefix).Append("Response.Write(\"").Append(line).Append("\"");
                } else {
                    string p1 = line.Substring(0, idx + 2);
                    string p2 = line.Substring(idx + 2);
                    builder.Append(prefix).Append("Response.Write(\"").Append(p1).Append("\" & \"").Append(p2).Append("\"");
                }
                if (addLineBreak) {
                    builder.Append(" & vbCr)");
                } else {
                    builder.Append(")");
                }
                builder.Append("\r\n");
            }
            line = h.ReadLine();
        }
        this.WriteBody(builder.ToString());
    }

    /// <summary>
    /// Literal text, like the markup path of WriteResponse, but "%&gt;" gets no newline after it
    /// and the text is appended without newline normalization.
    /// </summary>
    public void WriteRaw(string text)
    {
        if (this.currentClass != null) {
            this.currentClass.WriteRaw(text);
            return;
        }
        if (this.IsBlocked) return;
        if (this.body != null) {
            if (this.scriptOpen) {
                this.body.Append("%>");
            }
            this.scriptOpen = false;
            this.body.Append(text);
        }else{
            if (this.header == null) this.header = new StringBuilder();
            this.header.Append(text);
        }
    }
    /// <summary>
    /// The fixed eight-space indent places these lines two levels deep, inside Namespace and Class.
    /// They give generated classes the same Response, Request, Application, Server and Session
    /// names a page has, bound from HttpContext.Current when an instance is created.
    /// </summary>
    private string GetContextFields()
    {
        string space = "        ";
        string buff = "";
        buff = buff + space + "Private Response As HttpResponse = HttpContext.Current.Response\r\n";
        buff = buff + space + "Private Request As HttpRequest = HttpContext.Current.Request\r\n";
        buff = buff + space + "Private Application As HttpApplicationState = HttpContext.Current.Application\r\n";
        buff = buff + space + "Private Server As HttpServerUtility = HttpContext.Current.Server\r\n";
        buff = buff + space + "Private Session As HttpSessionState = HttpContext.Current.Session\r\n";
        return buff;
    }
    /// <summary>
    /// Writes the parts in this order: the class header, context fields, field declarations, the
    /// class-mode body, declarations, methods, properties, the optional This constructor, and End
    /// Class.
    /// </summary>
    public string GenerateClass()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("    Public Class " + this.className + "\r\n");
        builder.Append(this.GetContextFields());
        string temp = this.GetFieldDeclarations();
        if (temp != null) {
            if (temp.Trim().Length > 0) {
                builder.Append(temp);
            }
        }
        string temp2;
        if (this.body != null) {
            temp2 = this.body.ToString();
            if (temp2.Trim().Length > 0) {
                builder.Append(temp2);
            }
        }
        if (this.declarations != null) {
            if (this.declarations.Trim().Length > 0) {
                builder.Append(this.declarations);
            }
        }
        
        bool hasClassInitialize = false;
        if (this.procedures != null ) {
            if (this.procedures.Count > 0) {
                int count = this.procedures.Count;
                MemberWriter item = null;
                ArrayList remainList = null;
                for (int idx = 0; idx < count; idx++) {
                    item = (MemberWriter)this.procedures[idx];
                    // Owners with Ordinal 0 are plain methods and are written at once; the rest
                    // are property accessors, grouped later by BuildProperty.
                    if (item.Owner.Ordinal == 0) {
                        if (item.Owner.Name.ToLower().Equals("class_initialize")) hasClassInitialize = true;
                        builder.Append(item.BuildMethodCode());
                        builder.Append("\r\n");
                    }else{
                        if (remainList == null) remainList = new ArrayList();
                        remainList.Add(item);
                    }
                }
                // Each pass emits one whole property. The loop ends only because BuildProperty
                // removes every accessor it writes, including the item at index 0, from
                // remainList.
                while (remainList != null && remainList.Count > 0) {
                    item = (MemberWriter)remainList[0];
                    builder.Append(this.BuildProperty(item.Owner.Context, ref remainList));
                }
            }
        }
        // With classEmbedIn and IsReady, the class gets a This field of the current page's engine
        // type and a constructor that stores it. When a Class_Initialize method was written, the
        // constructor first calls Me.New().
        if ((BuildContext.classEmbedIn) && this.IsReady) {
            builder.Append("        Private This As " + BuildContext.CurrentPage.GetEngineName());
            builder.Append("\r\n");
            builder.Append("        Sub New(");
            builder.Append("This As " + BuildContext.CurrentPage.GetEngineName() + ")").Append("\r\n");
            if (hasClassInitialize) {
                builder.Append("            Me.New()").Append("\r\n");
            }
            builder.Append("            Me.This = This\r\n");
            builder.Append("        End Sub\r\n");
        }
        builder.Append("    End Class\r\n");
        return builder.ToString();
    }
    /// <summary>
    /// The property is named and typed from FirstAccessor. The read accessor takes FirstAccessor's
    /// result type before it is built. The read, second and write accessors are written in that
    /// order, and each written one is removed from the caller's remainList.
    /// </summary>
    private string BuildProperty(PropertyAccessors accessors, ref ArrayList remainList)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("        Public " + accessors.AccessPrefix);
        builder.Append("Property ").Append(accessors.FirstAccessor.Name).Append(" ");
        builder.Append(this.GetPropertyType(accessors.FirstAccessor)).Append("\r\n");
        if (accessors.ReadAccessor != null) {
            accessors.ReadAccessor.ResultType = accessors.FirstAccessor.ResultType;
            builder.Append(accessors.ReadAccessor.sub.BuildAccessor());
            remainList.Remove(accessors.ReadAccessor.sub);
        }
        if (accessors.SecondAccessor != null) {
            builder.Append(accessors.SecondAccessor.sub.BuildAccessor());
            remainList.Remove(accessors.SecondAccessor.sub);
        }
        if (accessors.WriteAccessor != null) {
            builder.Append(accessors.WriteAccessor.sub.BuildAccessor());
            remainList.Remove(accessors.WriteAccessor.sub);
        }
        builder.Append("        End Property\r\n");
        return builder.ToString();
    }
    /// <summary>
    /// Header, then body, then "%&gt;" when a block is still open. scriptOpen is left as it is, so
    /// calling this again gives the same text.
    /// </summary>
    public string GetOutput()
    {
        string buff = "";
        if (this.header != null) {
            buff = buff + this.header;
        }
        if (this.body != null) {
            buff = buff + this.body;
            if (this.scriptOpen) {
                buff = buff + "%>";
            }
        }
        return buff;
    }
    /// <summary>
    /// Field declarations followed by declaration text; no wrappers are added.
    /// </summary>
    public string GetDeclarations()
    {
        StringBuilder sb = new StringBuilder();
        string temp = this.GetFieldDeclarations();
        if (temp != null) {
            sb.Append(temp);
        }
        if (this.declarations != null) {
            sb.Append(this.declarations);
        }
        return sb.ToString();
    }
    /// <summary>
    /// Unlike GenerateClass, a CRLF is appended after every procedure, accessors included. Nested
    /// classes are included only when BuildContext.IsLicensed is false or classEmbedIn is true. In
    /// the remaining case WriteClassFiles, which requires IsLicensed, is the path that writes them
    /// out.
    /// </summary>
    public string GetMemberCode()
    {
        StringBuilder sb = new StringBuilder();
        if (this.procedures != null) {
            if (this.procedures.Count > 0) {
                int count = this.procedures.Count;
                MemberWriter item = null;
                ArrayList remainList = null;
                for (int idx = 0; idx < count; idx++) {
                    item = (MemberWriter)this.procedures[idx];
                    if (item.Owner.Ordinal == 0) {
                        sb.Append(item.BuildMethodCode());
                    }else{
                        if (remainList == null) remainList = new ArrayList();
                        remainList.Add(item);
                    }
                    sb.Append("\r\n");
                }
                while (remainList != null && remainList.Count > 0) {
                    item = (MemberWriter)remainList[0];
                    sb.Append(this.BuildProperty(item.Owner.Context, ref remainList));
                }
            }
        }
        if ((!BuildContext.IsLicensed) || BuildContext.classEmbedIn) {
            if (this.nestedClasses != null) {
                for (int i = 0; i < this.nestedClasses.Count; i++) {
                    sb.Append(((PageCompiler)this.nestedClasses[i]).GenerateClass());
                }
            }
        }
        return sb.ToString();
    }
    /// <summary>
    /// Writes one file per nested class to ProjectPath/App_Code[/namespace
    /// folders]/filePrefix.className.vb; a namespace such as "A.B" becomes the folders A and B. It
    /// does nothing when IsLicensed is false or no nested classes exist.
    /// </summary>
    public void WriteClassFiles(string nameSpace, string filePrefix)
    {
        if (!BuildContext.IsLicensed) return;
        if (this.nestedClasses == null) return;
        if (this.nestedClasses.Count == 0) return;
        string codePath = BuildContext.ProjectPath + Path.DirectorySeparatorChar + "App_Code";
        if (!Directory.Exists(codePath)) {
            Directory.CreateDirectory(codePath);
        }
        if (nameSpace != null) {
            string tempPath = nameSpace.Replace(".", "" + Path.DirectorySeparatorChar);
            // The dot-to-separator replacement keeps the length the same, so cutting
            // LicenseKey.Length characters removes exactly that leading prefix from the path.
            if (nameSpace.StartsWith(BuildContext.LicenseKey)) {
                tempPath = tempPath.Substring(BuildContext.LicenseKey.Length);
            }
            codePath = (codePath + Path.DirectorySeparatorChar + tempPath);
            if (!Directory.Exists(codePath)) {
                Directory.CreateDirectory(codePath);
            }
        }
        string path2 = null;
        FileInfo info = null;
        StreamWriter writer = null;
        string tmpS2 = null;
        string tmpS3 = null;
        foreach (PageCompiler tMdl in this.nestedClasses) {
            try {
                path2 =  codePath + Path.DirectorySeparatorChar + filePrefix + "." + tMdl.className + ".vb";
                // An existing file is logged and deleted, so each run overwrites it.
                if (File.Exists(path2)){
                    BuildContext.WriteLog(" Overwrite : " + path2);
                    File.Delete(path2);
                }
                info = new FileInfo(path2);
                writer = new StreamWriter(info.OpenWrite(), Encoding.Default);
                converter.Source.AddIdentifier("System");
                converter.Source.AddIdentifier("System.Web");
                converter.Source.AddIdentifier("System.Web.SessionState");
                // The class text is generated before the Imports lines are written out.
                tmpS3 = tMdl.GenerateClass();
                foreach (string imports in converter.Source.AllIdentifiers) {
                    // The class's own namespace is not imported into its file.
                    if (imports == tMdl.Value) continue;
                    tmpS2 = ("Imports ");
                    tmpS2 += imports;
                    writer.WriteLine(tmpS2);
                }
                tmpS2 = "Namespace " + tMdl.Value + "\r\n";
                writer.WriteLine(tmpS2);
                writer.WriteLine(tmpS3);
                writer.WriteLine("End NameSpace\r\n");
                
                writer.Close();
                writer = null;
            }catch(Exception e){
                BuildContext.WriteLog(e.ToString());
            }
        }
    }
    /// <summary>
    /// All content comes from the source processor's FinalizeEngines; this compiler's buffers are
    /// not used.
    /// </summary>
    public string GetConfigText()
    {
        StringBuilder sb = new StringBuilder();
        PageProcessor mdl = this.converter.Source;
        mdl.FinalizeEngines(sb);
        return sb.ToString();
    }
    /// <summary>
    /// Like GetMemberCode with declarations in front, but nested classes are always included,
    /// whatever the license and embedding flags.
    /// </summary>
    public string GetFullOutput()
    {
        StringBuilder sb = new StringBuilder();
        string temp = this.GetFieldDeclarations();
        if (temp != null) {
            sb.Append(temp);
        }
        if (this.declarations != null) {
            sb.Append(this.declarations);
        }
        if (this.procedures != null) {
            if (this.procedures.Count > 0) {
                int count = this.procedures.Count;
                MemberWriter item = null;
                ArrayList remainList = null;
                for (int idx = 0; idx < count; idx++) {
                    item = (MemberWriter)this.procedures[idx];
                    if (item.Owner.Ordinal == 0) {
                        sb.Append(item.BuildMethodCode());
                    }else{
                        if (remainList == null) remainList = new ArrayList();
                        remainList.Add(item);
                    }
                    sb.Append("\r\n");
                }
                while (remainList != null && remainList.Count > 0) {
                    item = (MemberWriter)remainList[0];
                    sb.Append(this.BuildProperty(item.Owner.Context, ref remainList));
                }
            }
        }
        if (this.nestedClasses != null) {
            for (int i = 0; i < this.nestedClasses.Count; i++) {
                sb.Append(((PageCompiler)this.nestedClasses[i]).GenerateClass());
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Used in StopsLookup mode: fields and ScriptObjects become public members, and the body
    /// becomes the code of a parameterless Sub New. ScriptObjects are given new instances inside
    /// New only when a body exists.
    /// </summary>
    private string GetClassBody()
    {
        string code = "";
        string scriptResultStr = this.GetPublicFields();
        if (scriptResultStr != null) {
            code += scriptResultStr;
        }
        if (this.declarations != null) {
            code += this.declarations;
        }
        if (this.converter.Source.ScriptObjects != null) {
            foreach (SymbolNode temp in this.converter.Source.ScriptObjects) {
                code += this.converter.IndentUnit + "Public " + temp.Name + " As " + temp.ResultType.TypeName + "\r\n";
            }
        }
        code = code + this.converter.IndentUnit + "Public Sub New() \r\n";
        if (this.body != null) {
            if (this.converter.Source.ScriptObjects != null) {
                foreach (SymbolNode temp in this.converter.Source.ScriptObjects) {
                    code = code + this.converter.IndentUnit + this.converter.IndentUnit + temp.Name + " = New " + temp.ResultType.TypeName + "\r\n";
                }
            }
            code += this.body;
        }
        code = code + this.converter.IndentUnit + "End Sub \r\n";
        if (this.procedures != null) {
            if (this.procedures.Count > 0) {
                int count = this.procedures.Count;
                MemberWriter item = null;
                ArrayList remainList = null;
                for (int idx = 0; idx < count; idx++) {
                    item = (MemberWriter)this.procedures[idx];
                    if (item.Owner.Ordinal == 0) {
                        code += item.BuildMethodCode();
                    } else {
                        if (remainList == null) remainList = new ArrayList();
                        remainList.Add(item);
                    }
                    code += "\r\n";
                }
                while (remainList != null && remainList.Count > 0) {
                    item = (MemberWriter)remainList[0];
                    code += this.BuildProperty(item.Owner.Context, ref remainList);
                }
            }
        }
        return code;
    }
    /// <summary>
    /// Same text as GetOutput, but clears scriptOpen, so a second call no longer adds "%&gt;".
    /// </summary>
    public string GetCodeOutput()
    {
        string buff = "";
        if (this.header != null) {
            buff = buff + this.header;
        }
        if (this.body != null) {
            buff = buff + this.body;
            if (this.scriptOpen) {
                buff = buff + "%>";
            }
            this.scriptOpen = false;
        }
        return buff;
    }
    /// <summary>
    /// StopsLookup returns class-body text, and included sources with embedded classes return plain
    /// code output. Otherwise fields and declarations go in their own "&lt;% %&gt;" blocks before
    /// the body, or, when NeedsScriptBlock is set, into a script element after it, followed by
    /// procedures, nested classes and "&lt;/script&gt;". Adding a procedure or nested class always
    /// sets NeedsScriptBlock.
    /// </summary>
    public string GetPageOutput()
    {
        if (this.converter.Source.StopsLookup) {
            return this.GetClassBody();
        }
        if ((BuildContext.EmbedClasses)&&(this.converter.Source.IsIncluded)) {
            return this.GetCodeOutput();
        }
        string buff = "";
        if (this.header != null) {
            buff = buff + this.header;
        }
        string scriptResultStr = this.GetFieldDeclarations();
        if (scriptResultStr != null && !this.NeedsScriptBlock) {
            buff += "<%\r\n";
            buff += scriptResultStr;
            buff += "%>\r\n";
        }
        if (this.declarations != null && !this.NeedsScriptBlock) {
            buff += "<%\r\n";
            buff += this.declarations;
            buff += "%>\r\n";
        }
        if (this.body != null) {
            buff = buff + this.body;
            if (this.scriptOpen) {
                buff = buff + "%>";
            }
            this.scriptOpen = false;
        }
        if (this.NeedsScriptBlock) {
            buff = buff + "<script language=\"vb\" runat=\"server\">\r\n\r\n";
            if (scriptResultStr != null) {
                buff += scriptResultStr;
            }
            if (this.declarations != null) {
                buff += this.declarations;
            }
        }
        if (this.procedures != null) {
            if (this.procedures.Count > 0) {
                int count = this.procedures.Count;
                MemberWriter item = null;
                ArrayList remainList = null;
                for (int idx = 0; idx < count; idx++) {
                    item = (MemberWriter)this.procedures[idx];
                    if (item.Owner.Ordinal == 0) {
                        buff += item.BuildMethodCode();
                    }else{
                        if (remainList == null) remainList = new ArrayList();
                        remainList.Add(item);
                    }
                    buff += "\r\n";
                }
                while (remainList != null && remainList.Count > 0) {
                    item = (MemberWriter)remainList[0];
                    buff += this.BuildProperty(item.Owner.Context, ref remainList);
                }
            }
        }
        string buff2 = "";
        if (this.nestedClasses != null) {
            for (int i = 0; i < this.nestedClasses.Count; i++) {
                buff2 += ((PageCompiler)this.nestedClasses[i]).GenerateClass();
            }
        }
        buff = buff + buff2;
        if (this.NeedsScriptBlock) {
            buff = buff + "</script>";
        }
        return buff;
    }
    /// <summary>
    /// A missing result type is replaced in place with TypeMappings.DefaultMapping, so the
    /// property's symbol keeps that type afterwards.
    /// </summary>
    private string GetPropertyType(SymbolNode symbol)
    {
        PropertyAccessors accessors = symbol.Context;
        SymbolNode property = accessors.FirstAccessor;
        if (property.ResultType == null) property.ResultType = TypeMappings.DefaultMapping;
        return GetVbType(property.ResultType);
    }
    /// <summary>
    /// Returns null when no field was ever registered and an empty string when the list is empty;
    /// GetClassBody treats both as nothing to add.
    /// </summary>
    private string GetPublicFields()
    {
        string code = "";
        if (this.fields != null) {
            foreach (SymbolNode temp in this.fields) {
                code += this.converter.IndentUnit + "Public " + temp.Name + " " + GetVbType(temp.ResultType) + "  " + GetVbTypeSuffix(temp.ResultType);
                code += "\r\n";
            }
            return code;
        }
        return null;
    }
    /// <summary>
    /// Fields are declared with Public when classes are embedded, otherwise with Dim. For example,
    /// an Int32 field named count gives IndentUnit + "Dim count As Integer  " + CRLF.
    /// </summary>
    private string GetFieldDeclarations()
    {
        string code = "";
        if (this.fields != null) {
            SymbolNode gTemp = null;
            for (int i = 0; i < this.fields.Count; i++) {
                gTemp = (SymbolNode)this.fields[i];
                if (BuildContext.EmbedClasses) {
                    code += this.converter.IndentUnit + "Public " + gTemp.Name + " " + GetVbType(gTemp.ResultType) + "  " + GetVbTypeSuffix(gTemp.ResultType);
                }else{
                    code += this.converter.IndentUnit + "Dim " + gTemp.Name + " " + GetVbType(gTemp.ResultType) + "  " + GetVbTypeSuffix(gTemp.ResultType);
                }
                code += "\r\n";
            }
            return code;
        }
        return null;
    }
    /// <summary>
    /// Maps the type kind to an "As" clause; kinds not listed give an empty string. A Custom type
    /// with a SourceScope keeps its name and, when BuildContext.IsReady is true, registers that
    /// scope's converter Value as an identifier. Without a scope, only qualified library names are
    /// kept (normalized); all others fall back to Object.
    /// </summary>
    public static string GetVbType(TypeReference va)
    {
        MemberFlags type = va.Kind;
        string structName;
        switch (type) {
            case MemberFlags.Variant:case MemberFlags.Reference:return "As Object";
            case MemberFlags.Byte:return "As Byte";
            case MemberFlags.Boolean:return "As Boolean";
            case MemberFlags.Char:return "As Char";
            case MemberFlags.Decimal:return "As Decimal";
            case MemberFlags.DateTime2:return "As Date";
            case MemberFlags.Double:return "As Double";
            case MemberFlags.Single:return "As Single";
            case MemberFlags.Int32:return "As Integer";
            case MemberFlags.Int64:return "As Long";
            case MemberFlags.Null:return "As Object";
            case MemberFlags.Custom:
                structName = va.TypeName;
                if(structName == null)return "As Object";
                if (va.SourceScope != null) {
                    if (BuildContext.IsReady) {
                        if (va.SourceScope.Converter != null) {
                            BuildContext.CurrentPage.AddIdentifier(va.SourceScope.Converter.Value);
                        }
                    }
                    return "As " + structName;
                }else{
                    if (ConversionHelpers.IsQualifiedLibraryName(structName)) return "As " + ConversionHelpers.NormalizeClassName(structName);
                    return "As Object";
                }
            case MemberFlags.Int16: return "As Short";
            case MemberFlags.String: return "As String";
            case MemberFlags.Array: return "As Object";
        }
        return "";
    }
    /// <summary>
    /// Gives a trailing Visual Basic comment for the declaration. Null types get " ' DBNULL.Value".
    /// A Custom type that GetVbType turned into Object keeps its original name as a comment, such
    /// as "' Foo". Every other case gives an empty string.
    /// </summary>
    public static string GetVbTypeSuffix(TypeReference va)
    {
        MemberFlags type = va.Kind;
        string structName;
        switch (type) {
            case MemberFlags.Variant:
            case MemberFlags.Reference:
                return "";
            case MemberFlags.Byte:
                return "";
            case MemberFlags.Boolean:
                return "";
            case MemberFlags.Char:
                return "";
            case MemberFlags.Decimal:
                return "";
            case MemberFlags.DateTime2:
                return "";
            case MemberFlags.Double:
                return "";
            case MemberFlags.Single:
                return "";
            case MemberFlags.Int32:
                return "";
            case MemberFlags.Int64:
                return "";
            case MemberFlags.Null:
                return " ' DBNULL.Value";
            case MemberFlags.Custom:
                structName = va.TypeName;
                if (va.SourceScope != null)
                    return "";
                if (structName == null)return "";
                if (ConversionHelpers.IsQualifiedLibraryName(structName)) {
                    return "";
                }
                return "' " + structName;
            case MemberFlags.Int16:
                return "";
            case MemberFlags.String:
                return "";
            case MemberFlags.Array:
                return "";
        }
        return "";
    }
    /// <summary>
    /// Acts only when BuildContext.LicenseValid is true; the name is passed unchanged to the
    /// source's AddInclude.
    /// </summary>
    public void RegisterName(string name)
    {
        if (!BuildContext.LicenseValid) return;
        this.converter.Source.Source.AddInclude(name);
    }
    /// <summary>
    /// Lowercases the name before registering it as a reference.
    /// </summary>
    public void RegisterLowerName(string name)
    {
        if (!BuildContext.LicenseValid) return;
        this.converter.Source.Source.AddReference(name.ToLower());
    }
    /// <summary>
    /// Lowercases the name before registering it as an import.
    /// </summary>
    public void GlobalOptions(string name)
    {
        if (!BuildContext.LicenseValid) return;
        this.converter.Source.Source.AddImport(name.ToLower());
    }
    public string GetEmptyText()
    {
        return "";
    }
    /// <summary>
    /// Attaches the symbol and returns true only when no nested class is active and a procedure is
    /// current. Unlike RegisterField, this does not forward into a nested class and applies no
    /// filtering.
    /// </summary>
    public bool ForwardToProcedure(SymbolNode symbol)
    {
        if (this.currentClass == null) {
            if (this.currentProcedure != null) {
                this.currentProcedure.Attach(symbol);
                return true;
            }
        }
        return false;
    }
}
#pragma warning restore 1591
