/// <summary>
/// Accumulates converted page code in several buffers and assembles them into ASP.NET page markup,
/// a code-behind class body, or standalone C# class files. Callers stream text through
/// WriteCodeLine, WriteMemberLine, WriteOutput, WriteBlock and WriteRaw. Most of these writers
/// first forward to the nested builder set by AddNestedPage, then to the MemberWriter2 section set
/// by AttachSection, and only otherwise write into this builder's own header, body, members or
/// pending-code buffers. Symbols arriving through RegisterMember become field declarations,
/// sections become methods or grouped properties, and nested builders become classes. Once input is
/// consumed, GetFullOutput, GetCodeBehindText, GetPageCode, GetNestedText or SaveToFiles stitch the
/// buffers together, and Reset releases them.
/// </summary>
public class AspxCodeBuilder : IBindingTarget {
	/// <summary>
	/// Set to true on a nested builder by a parent's Accept; GenerateClass then emits the This
	/// field and the constructor that takes the engine when classEmbedIn is on.
	/// </summary>
	public bool IsReady {
		get { return this.modified; } 
		set { this.modified = value; }
	}
	public string Value {
		get { return this.namespaceName; } 
		// The stored namespace is trimmed, so " A.B " becomes "A.B"; SaveToFiles compares it
		// against import names and writes it as the namespace of the generated file.
		set { if (value != null) { this.namespaceName = value.Trim(); } else { this.namespaceName = null; } }
	}

	private string namespaceName = null;
	private bool modified = false;
	/// <summary>
	/// Main page text; once it exists, WriteBlock and WriteRaw append to it instead of to header,
	/// so the first WriteOutput call decides where later raw text lands.
	/// </summary>
	private System.Text.StringBuilder body = null;
	/// <summary>
	/// Raw text and include directives written before any body text exists; it is emitted ahead of
	/// the body by the output methods.
	/// </summary>
	private System.Text.StringBuilder header = null;
	/// <summary>
	/// True while the body ends inside an open "&lt;%" block, so the next raw text or output method
	/// must emit "%&gt;" first.
	/// </summary>
	private bool inCodeBlock = false;
	public bool HasServerCode = false;
	/// <summary>
	/// Code lines held back while HasServerCode is set, each prefixed with a marker string that is
	/// replaced by the correct indentation once the destination (body, members or a section) is
	/// known.
	/// </summary>
	private System.Text.StringBuilder pendingCode = null;
	/// <summary>
	/// MemberWriter2 sections in declaration order; at most one per Owner, because AttachSection
	/// drops an earlier section with the same owner.
	/// </summary>
	private System.Collections.ArrayList sections = null;
	private System.Collections.ArrayList nestedPages = null;
	/// <summary>
	/// Section that currently receives output; non-null between AttachSection and DetachSection.
	/// </summary>
	private MemberWriter2 currentSection = null;
	/// <summary>
	/// Nested builder that currently receives nearly all writes; non-null between AddNestedPage and
	/// ClearParent or ClearSections.
	/// </summary>
	private AspxCodeBuilder currentNested = null;
	private PageConverter2 converter = null;
	/// <summary>
	/// With LicenseValid false, output stops once the source has 310 or more lines; lineCount
	/// caches the count taken by IsOverLimit.
	/// </summary>
	private int lineLimit = 310, lineCount = 0;
	private bool limitReached = false;
	/// <summary>
	/// Set by Assign; when non-null the builder emits a class, so WriteOutput skips "&lt;%"
	/// wrapping and field and member lines get four extra spaces of indent.
	/// </summary>
	private string className = null;
	private SourceBlock block = null;
	/// <summary>
	/// Member declarations accumulated as a plain string by WriteMemberLine, including any pending
	/// code flushed ahead of each line.
	/// </summary>
	private string members = null;
	/// <summary>
	/// SymbolNode fields to declare, each added once and marked so RegisterMember skips it
	/// afterwards.
	/// </summary>
	private System.Collections.ArrayList fields = null;
	
	public AspxCodeBuilder(PageConverter2 converter) {
		this.converter = converter;
		this.lineCount = 0;
		// The limit flag starts equal to LicenseValid, so when that is already true IsOverLimit
		// returns true without counting lines.
		this.limitReached = global::BuildContext.LicenseValid;
	}

	/// <summary>
	/// Latching check: once limitReached is true it is returned directly. Otherwise, with
	/// LicenseValid false, the source lines are counted once and compared with lineLimit; for
	/// example 309 lines leave it false and 310 latch it true. If LicenseValid has become true it
	/// latches at once. Writers that consult it drop their input when it is true.
	/// </summary>
	private bool IsOverLimit {
		get {
			if (! this.limitReached) {
				if (! global::BuildContext.LicenseValid) {
					if (this.lineCount == 0) {
						this.lineCount = this.converter.Source.CountLines();
					} 
					if (this.lineCount >= this.lineLimit) {
						this.limitReached = true;
					}
				} else {
					this.limitReached = true;
				}
			}
			return this.limitReached;
		}
	}

	/// <summary>
	/// Turns this builder into a class generator; HasServerCode also becomes true, so later plain
	/// code lines are buffered in pendingCode instead of written directly.
	/// </summary>
	public void Assign(string name) {
		this.HasServerCode = true;
		this.className = name;
	}
	
	/// <summary>
	/// Resets child sections and nested builders before clearing the lists so their buffers are
	/// released too, and drops the converter reference, so the builder cannot write again until a
	/// new one is created.
	/// </summary>
	public void Reset() {
		this.body = null;
		this.header = null;
		if (this.sections != null) {
			for (int i = 0; i < this.sections.Count; i ++) {
				((MemberWriter2) this.sections[i]).Reset() ;
			}
			this.sections.Clear();
		}
		this.sections = null;
		if (this.nestedPages != null) {
			for (int i = 0; i < this.nestedPages.Count; i ++) {
				((AspxCodeBuilder)this.nestedPages[i]).Reset() ;
			}
			this.nestedPages.Clear();
		}
		this.nestedPages = null;
		this.currentSection = null;
		this.currentNested = null;
		this.converter = null;
		this.className = null;
		this.block = null;
		this.pendingCode = null;
		this.members = null;
		if (this.fields != null) {
			this.fields.Clear();
		}
		this.fields = null;
		this.limitReached = false;
	}
	
	/// <summary>
	/// Stores the SourceBlock that the next WriteBlock(indent) call emits.
	/// </summary>
	public void SetBlock(SourceBlock block) {
		this.block = block;
	}
	
	/// <summary>
	/// Routes a statement line to the deepest nested builder, then stops if over the limit. With a
	/// current section or no server code, the line is indented and written straight away. Otherwise
	/// it is buffered with the marker so that WriteMemberLine, WriteOutput or AttachSection can
	/// place it later with the right indentation.
	/// </summary>
	public void WriteCodeLine(string line) {
		if (this.currentNested != null) {
			this.currentNested.WriteCodeLine(line);
			return;
		} 
		if (this.IsOverLimit) {
			return ;
		}
		if (this.currentSection != null) {
			WriteOutput(this.converter.Indent + line);
			return;
		} 
		if (this.HasServerCode == false) {
			this.WriteOutput(this.converter.Indent + line);
		} else {
			if (this.pendingCode == null) {
				this.pendingCode = new System.Text.StringBuilder();
			}
			this.pendingCode.Append("P_SYNOVEL_ZO_U").Append(line);
		}
	}
	
	/// <summary>
	/// Adds a member declaration line; nested builders and the current section take precedence, as
	/// in WriteCodeLine.
	/// </summary>
	public void WriteMemberLine(string line) {
		if (this.currentNested != null) {
			this.currentNested.WriteMemberLine(line);
			return;
		} 
		if (this.IsOverLimit) {
			return ;
		}
		if (this.currentSection != null) {
			WriteOutput(this.converter.Indent + line);
			return;
		} 
		bool hasModifier = false;
		// A line containing "public " or "private " anywhere counts as already having a modifier
		// and also switches the page to server-code output.
		if (line.IndexOf("public ") != -1 || line.IndexOf("private ") != -1) {
			hasModifier=true;
			this.HasServerCode = true;
		}
		string prefix = this.converter.IndentUnit;
		if (this.className != null) {
			prefix += "    ";
		}
		if (this.members == null) {
			this.members = "";
		}
		// Buffered code lines are flushed into members before this line, with the marker replaced
		// by the indent prefix, before any "public " is added to that prefix.
		if (this.pendingCode != null) {
			this.members += this.pendingCode.Replace("P_SYNOVEL_ZO_U", prefix);
		}
		// "public " is added to unmodified lines when the source stops lookup or classes are
		// embedded; for example with className set, EmbedClasses on and StopsLookup off, "int x;"
		// becomes IndentUnit + "    public int x;".
		if (this.converter.Source.StopsLookup) {
			if ( ! hasModifier) {
				prefix += "public ";
			}
		} else if (global::BuildContext.EmbedClasses && ! hasModifier) {
            prefix += "public ";
        }
		this.pendingCode = null;
		this.members += prefix + line;
	}
	
	/// <summary>
	/// The body builder is created before the limit check, so even dropped output makes later
	/// WriteBlock and WriteRaw text go to the body instead of the header.
	/// </summary>
	public void WriteOutput(string text) {
		if (this.body == null) {
			this.body = new System.Text.StringBuilder ();
		}
		if (this.IsOverLimit) {
			return ;
		}
		if (this.currentNested != null) {
			this.currentNested.WriteOutput(text);
			return;
		}
		if (this.currentSection != null) {
			this.currentSection.AppendBody(text);
			return;
		}
		// In class mode the body is raw class content: pending code is flushed with the
		// converter's indent and no "<%" markers are written.
		if (this.className != null) {
			if (this.pendingCode != null) {
				this.body.Append(this.pendingCode.ToString().Replace("P_SYNOVEL_ZO_U", this.converter.Indent));
				this.pendingCode = null;
			}
			this.body.Append(text);
			return;
		}
		// Opens a "<%" block only on the first write after raw text, and not for sources that stop
		// lookup, whose body is emitted later inside a constructor.
		if (this.inCodeBlock == false && this.converter.Source.StopsLookup == false) {
			this.body.Append("<%").Append("\r\n");
		}
		if (this.pendingCode != null) {
			this.body.Append(this.pendingCode.ToString().Replace("P_SYNOVEL_ZO_U", this.converter.Indent));
			this.pendingCode = null;
		}
		// For sources that stop lookup, text gets one extra IndentUnit because it ends up inside
		// the generated constructor body.
		if (this.converter.Source.StopsLookup) {
			text = this.converter.IndentUnit + text;
		}
		this.body.Append(text);
		this.inCodeBlock = true;
	}
	/// <summary>
	/// Used only for forwarding from a parent builder; it writes nothing unless this builder has a
	/// current section, and treats the text as literal with a trailing line break.
	/// </summary>
	private void WriteBlock(string indent, string text) {
		if (this.currentSection != null) {
			this.WriteResponse(indent, text, true);
		}
	}
	private void WriteBlock(string indent, SourceBlock source) {
		if (this.currentSection != null) {
			this.WriteResponse(indent, source.Content, source.IsLiteral);
		}
	}
	/// <summary>
	/// Emits the stored block. Include blocks become an include directive whose path is resolved
	/// against the source's root folder; other blocks are written as their content. The target is,
	/// in order, the nested builder, the current section as Response.Write calls, the body after
	/// closing any open code block, or otherwise the header. Only the non-include branch checks the
	/// line limit.
	/// </summary>
	public void WriteBlock(string indent) {
		string path;
		if (this.block.Kind == PageProcessor.KindInclude) {
			//is file
			path = this.block.ResolvePath(this.converter.Source.GetRootFolder());
			if (this.currentNested != null) {
				this.currentNested.WriteBlock(indent, "<!--#include file=\"" + path + "\"-->");
				return;
			}
			if (this.currentSection != null) {
				this.WriteResponse(indent, this.block.Content, this.block.IsLiteral);
				return;
			}
			if (this.body != null) {
				if (this.inCodeBlock) {
					this.body.Append("%>").Append("\r\n");
				}
				this.inCodeBlock = false;
				this.body.Append("<!--#include file=\"" + path + "\"-->");
				return;
			}
			if (this.header == null) {
				this.header = new System.Text.StringBuilder();
			}
			this.header.Append("<!--#include file=\"" + path + "\"-->");
		} else {
			if (this.currentNested != null) {
				this.currentNested.WriteBlock(indent, this.block);
				return;
			}
			if (this.IsOverLimit) {
				return ;
			}
			if (this.currentSection != null) {
				this.WriteResponse(indent, this.block.Content, this.block.IsLiteral);
				return;
			}
			if (this.body != null) {
				if (this.inCodeBlock) {
					this.body.Append("%>").Append("\r\n");
				}
				this.inCodeBlock = false;
				// Bare "\n" line ends are widened to "\r\n" so the block matches the CRLF text
				// built elsewhere.
				this.body.Append(this.block.Content.Replace("\n", "\r\n"));
				return;
			}
			if (this.header == null) {
				this.header = new System.Text.StringBuilder();
			}
			this.header.Append(this.block.Content.Replace("\n", "\r\n"));
		}
	}
	/// <summary>
	/// A top-level symbol that is unresolved and not frozen, seen while a nested builder is active,
	/// marks that builder ready so its class gets the constructor taking the engine; the true
	/// result makes RegisterMember report a warning.
	/// </summary>
	public bool Accept(SymbolNode symbol) {
		if (symbol.Level == 0 && this.currentNested != null && ! symbol.IsResolved && symbol.Kind != SymbolTable.KindFrozen) {
			this.currentNested.IsReady = true;
			return true;
		} 
		return false;
	}
	/// <summary>
	/// Attaches the symbol only when this builder itself holds the current section and no nested
	/// builder is active.
	/// </summary>
	public bool TryAddToSection(SymbolNode symbol) {
		if (this.currentNested == null && this.currentSection != null) {
			this.currentSection.Attach(symbol);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Filters symbols before declaring them: only kind None at scope level 0 that are unresolved,
	/// non-propagating and not yet marked pass. Survivors go to the nested builder, to the current
	/// section if their Level is at least 1, or otherwise into fields.
	/// </summary>
	public void RegisterMember(SymbolNode symbol) {
		if (this.Accept(symbol)) {
			this.converter.ReportWarning(ResourceLookup.GetFormattedString("ErrNonShared_Member", new object[] { symbol.Name }));
		}
		if (symbol.Kind != SymbolTable.KindNone || symbol.ScopeLevel != 0) {
			return ;
		}
		if (symbol.IsResolved || symbol.Propagates) {
			return ;
		}
		if (symbol.IsMarked) {
			return ;
		}
		if (this.currentNested != null) {
			this.currentNested.RegisterMember(symbol);
			return;
		}
		if (this.currentSection != null && symbol.Level >= 1) {
			this.currentSection.Attach(symbol);
			return;
		}
		if (this.fields == null) {
			this.fields = new System.Collections.ArrayList();
		}
		if ( ! this.fields.Contains(symbol)) {
			// Marking the symbol makes later calls return early at the IsMarked check, so each
			// symbol is declared once.
			symbol.IsMarked = true;
			if ( ! this.fields.Contains(symbol)) {
				this.fields.Add(symbol);
			}
		}
	}
	/// <summary>
	/// Makes the section current and records it. An earlier section with the same Owner is removed
	/// and the new one appended at the end, so redefining a member moves it to the end of the
	/// output order. HasServerCode is set even when the call is forwarded to a nested builder.
	/// </summary>
	public void AttachSection(MemberWriter2 section) {
		this.HasServerCode = true;
		if (this.currentNested != null) {
			this.currentNested.AttachSection(section);
			return;
		}
		this.currentSection = section;
		if (this.sections == null) {
			this.sections = new System.Collections.ArrayList();
		}
		int i;
		MemberWriter2 existing ;
		int count = this.sections.Count;
		SymbolNode owner = section.Owner;
		for (i=0; i < count; i++) {
			existing = (MemberWriter2) this.sections[i];
			if (existing.Owner == owner) {
				this.sections.Remove(existing);
				break;
			}
		}
		// Code buffered before the section started is handed to it as source text, marker
		// included, and the buffer is emptied.
		if (this.pendingCode != null) {
			section.AppendSource(this.pendingCode.ToString());
			this.pendingCode = null;
		}
		this.sections.Add(section);
	}
	/// <summary>
	/// Drops sections and nested builders without resetting them and closes any open code-block
	/// state.
	/// </summary>
	public void ClearSections() {
		this.nestedPages = null;
		this.sections = null;
		this.currentSection = null;
		this.currentNested = null;
		this.inCodeBlock = false;
	}
	/// <summary>
	/// Ends the section of the deepest active nested builder, or this builder's own section when
	/// none is nested.
	/// </summary>
	public void DetachSection() {
		if (this.currentNested != null) {
			this.currentNested.DetachSection();
			return ;
		} 
		this.currentSection = null;
	}
	/// <summary>
	/// Records a nested class builder and makes it the target of nearly all later writes until
	/// ClearParent or ClearSections.
	/// </summary>
	public void AddNestedPage(AspxCodeBuilder page) {
		this.HasServerCode = true;
		this.currentNested = page;
		if (this.nestedPages == null) {
			this.nestedPages = new System.Collections.ArrayList();
		}
		this.nestedPages.Add(page);
	}
	public void ClearParent() {
		this.currentNested = null;
	}
	/// <summary>
	/// Turns page text into Response.Write statements for the current section, choosing the variant
	/// that splits closing script tags when SplitScriptEndTag is set.
	/// </summary>
	private void WriteResponse(string indent, string text, bool newLine) {
		if (global::BuildContext.SplitScriptEndTag) {
			this.WriteScriptSafeResponse(indent, text, newLine);
			return;
		}
		this.WriteResponseLines(indent, text, newLine);
	}
	/// <summary>
	/// Each non-empty escaped line becomes indent + Response.Write("line\r\n"); with newLine true,
	/// or without the escaped line break when false, and empty lines are skipped. The combined
	/// statements go through WriteOutput, which sends them to the current section when reached from
	/// WriteBlock.
	/// </summary>
	private void WriteResponseLines(string indent, string text, bool newLine) {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		CodeLexer lexer = new CodeLexer(text);
		string line = lexer.ReadLineEscaped();
		while (line != null) {
			if (line.Length > 0) {
				output.Append(indent).Append("Response.Write(\"").Append(line);
				if (newLine) {
					output.Append("\\r\\n\");");
				} else {
					output.Append("\");");
				}
				output.Append("\r\n");
			}
			line = lexer.ReadLineEscaped();
		}
		this.WriteOutput(output.ToString());
	}
	public void WriteScriptSafeResponse(string indent, string text, bool newLine) {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		CodeLexer lexer = new CodeLexer(text);
		string line = lexer.ReadLineEscaped();
		while (line != null) {
			if (line.Length > 0) {
				// Splitting two characters into the tag keeps the literal closing tag out of the
				// generated string; for "a</script>b" the index is 1, giving
				// Response.Write("a</"+"script>b... so the server script block is not closed
				// early.
				int endTag = line.ToLower().IndexOf("</script>");
				if (endTag == -1) {
					output.Append(indent).Append("Response.Write(\"").Append(line);
				} else {
					string first = line.Substring(0, endTag + 2);
					string rest = line.Substring(endTag + 2);
					output.Append(indent).Append("Response.Write(\"" + first + "\"+\"" + rest);
				}
				if (newLine) {
					output.Append("\\r\\n\");");
				} else {
					output.Append("\");");
				}
				output.Append("\r\n");
			}
			line = lexer.ReadLineEscaped();
		}
		this.WriteOutput(output.ToString());
	}
	/// <summary>
	/// Appends text as is, with no line limit check and no section routing, closing an open code
	/// block with "%&gt;" without a line break; before any body exists the text goes to the header.
	/// </summary>
	public void WriteRaw(string text) {
		if (this.currentNested != null) {
			this.currentNested.WriteRaw(text);
			return;
		}
		if (this.body != null) {
			if (this.inCodeBlock) {
				this.body.Append("%>");
			}
			this.inCodeBlock = false;
			this.body.Append(text);
			return;
		}
		if (this.header == null) {
			this.header = new System.Text.StringBuilder();
		}
		this.header.Append(text);
	}
	/// <summary>
	/// Five private fields bound to HttpContext.Current let generated classes use Response,
	/// Request, Application, Server and Session by the same names as page code.
	/// </summary>
	private string GetIntrinsicFields() {
		string indent = "        ";
		string text = "";
		text = indent + "private HttpResponse Response = HttpContext.Current.Response;\r\n";
		text = text + indent + "private HttpRequest Request = HttpContext.Current.Request;\r\n";
		text = text + indent + "private HttpApplicationState Application = HttpContext.Current.Application;\r\n";
		text = text + indent + "private HttpServerUtility Server = HttpContext.Current.Server;\r\n";
		text = text + indent + "private HttpSessionState Session = HttpContext.Current.Session;\r\n";
		return text;
	}
	/// <summary>
	/// Builds one C# class: header, intrinsic fields, declared fields, body, members, then
	/// sections. Sections whose owner Ordinal is 0 are emitted as declarations in order; the others
	/// are collected and grouped into properties.
	/// </summary>
	public string GenerateClass() {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		output.Append("    ");
		output.Append("public class " + this.className + "\r\n");
		output.Append("    {\r\n");
		output.Append(this.GetIntrinsicFields());
		
		string fieldText = this.GetFields();
		if (fieldText != null) {
			output.Append(fieldText);
		}
		if (this.body != null) {
			output.Append(this.body);
		}
		if (this.members != null) {
			output.Append(this.members);
		}
		
		bool hasInitializer = false;
		if (this.sections != null && this.sections.Count > 0) {
			int count = this.sections.Count;
			MemberWriter2 section = null;
			System.Collections.ArrayList pending = null;
			for (int i = 0; i < count; i ++) {
				section = (MemberWriter2) this.sections[i];
				if (section.Owner.Ordinal == 0) {
					// A section named class_initialize, matched case-insensitively, makes the
					// engine constructor chain to this().
					if (section.Owner.Name.ToLower().Equals("class_initialize")) {
						hasInitializer = true;
					}
					output.Append(section.BuildMemberDeclaration());
					output.Append("\r\n");
				} else {
					if (pending == null) {
						pending = new System.Collections.ArrayList();
					}
					pending.Add(section);
				}
			}
			// Each pass builds the property for the first pending section; BuildProperty removes
			// every accessor section it emits from pending, and the loop ends only when those
			// removals empty the list.
			while (pending != null && pending.Count > 0) {
				section = (MemberWriter2)pending[0];
				output.Append(this.BuildProperty(section.Owner.Context, ref pending));
			}
		}
		if (global::BuildContext.classEmbedIn && this.IsReady) {
			output.Append("        private " + global::BuildContext.CurrentPage.GetEngineName() + " ");
			output.Append("This = null;\r\n");
			output.Append("        public " + this.className + "(");
			output.Append(global::BuildContext.CurrentPage.GetEngineName() + " me)");
			if (hasInitializer) {
				output.Append(" : this()");
			}
			output.Append("\r\n");
			output.Append("        {\r\n");
			output.Append("            this.This = me;\r\n");
			output.Append("        }\r\n");
		}
		
		output.Append("    }\r\n");
		return output.ToString();
	}
	/// <summary>
	/// Writes one public property typed and named after the first accessor, with get, second and
	/// set accessor bodies in that order, removing each used section from pending. The read
	/// accessor's ResultType is copied from the first accessor so the getter's type matches the
	/// property.
	/// </summary>
	public string BuildProperty(PropertyAccessors accessors, ref System.Collections.ArrayList pending) {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		output.Append("        public ");
		output.Append(this.GetFieldType(accessors.FirstAccessor)).Append(" ").Append(accessors.FirstAccessor.Name);
		output.Append("\r\n");
		output.Append("        {\r\n");
		if (accessors.ReadAccessor != null) {
			accessors.ReadAccessor.ResultType = accessors.FirstAccessor.ResultType;
			output.Append(accessors.ReadAccessor.sub.BuildAccessor());
			pending.Remove(accessors.ReadAccessor.sub);
		}
		if (accessors.SecondAccessor != null) {
			output.Append(accessors.SecondAccessor.sub.BuildAccessor());
			pending.Remove(accessors.SecondAccessor.sub);
		}
		if (accessors.WriteAccessor != null) {
			output.Append(accessors.WriteAccessor.sub.BuildAccessor());
			pending.Remove(accessors.WriteAccessor.sub);
		}
		output.Append("        }\r\n");
		return output.ToString();
	}
	/// <summary>
	/// Header then body, closing an open code block; inCodeBlock is cleared, so a repeated call
	/// returns the same text without a second "%&gt;".
	/// </summary>
	public string GetOutput() {
		string output = "";
		if (this.header != null) {
			output += this.header;
		}
		if (this.body != null) {
			output += this.body;
			if (this.inCodeBlock) {
				output += "%>";
			}
			this.inCodeBlock = false;
		}
		return output;
	}
	/// <summary>
	/// Field and member declarations only, without body, sections or nested classes.
	/// </summary>
	public string GetMemberText() {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		string fieldText = this.GetFields();
		if (fieldText != null) {
			output.Append(fieldText);
		}
		if (this.members != null) {
			output.Append(this.members);
		}
		return output.ToString();
	}
	/// <summary>
	/// Declarations of sections and grouped properties, with a line break after each collected
	/// section, followed by nested classes only when the build is not licensed or classes are
	/// embedded.
	/// </summary>
	public string GetNestedText() {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		if (this.sections != null && this.sections.Count > 0) {
			int count = this.sections.Count;
			MemberWriter2 section = null;
			System.Collections.ArrayList pending = null;
			for (int i = 0; i < count; i++) {
				section = (MemberWriter2) this.sections[i];
				if (section.Owner.Ordinal == 0) {
					output.Append(section.BuildMemberDeclaration());
				} else {
					if (pending == null) {
						pending = new System.Collections.ArrayList();
					}
					pending.Add(section);
				}
				output.Append("\r\n");
			}
			while (pending != null && pending.Count > 0) {
				section = (MemberWriter2)pending[0];
				output.Append(this.BuildProperty(section.Owner.Context, ref pending));
			}
		}
		if ( ! global::BuildContext.IsLicensed || global::BuildContext.classEmbedIn) {
			if (this.nestedPages != null) {
				for (int pageIndex=0; pageIndex < this.nestedPages.Count; pageIndex++) {
					output.Append(((AspxCodeBuilder)this.nestedPages[pageIndex]).GenerateClass());
				}
			}
		}
		return output.ToString ();
	}
	/// <summary>
	/// Writes each nested builder's class to its own file under App_Code, in a subfolder built from
	/// the namespace with dots turned into separators, for example "A.B" giving App_Code/A/B.
	/// Returns early when there are no nested builders.
	/// </summary>
	public void SaveToFiles(string targetNamespace, string prefix) {
		System.IO.FileInfo file = null;
		System.IO.StreamWriter writer = null;
		string line = null;
		string path = null;
		if (this.nestedPages == null || this.nestedPages.Count == 0) {
			return;
		}
		string folder = global::BuildContext.ProjectPath + System.IO.Path.DirectorySeparatorChar + "App_Code";
		if (System.IO.Directory.Exists(folder) == false) {
			System.IO.Directory.CreateDirectory(folder);
		}
		if (targetNamespace != null) {
			string subFolder = targetNamespace.Replace(".", System.IO.Path.DirectorySeparatorChar.ToString());
			// A namespace starting with the LicenseKey value has that prefix removed from the
			// subfolder path.
			if (targetNamespace.StartsWith(global::BuildContext.LicenseKey)) {
				subFolder = subFolder.Substring(global::BuildContext.LicenseKey.Length);
			}
			folder = folder + System.IO.Path.DirectorySeparatorChar + subFolder;
			if (System.IO.Directory.Exists(folder) == false) {
				System.IO.Directory.CreateDirectory(folder);
			}
		}
		
		foreach (AspxCodeBuilder page in this.nestedPages) {
			try {
				// File name is prefix + "." + class name + ".cs"; an existing file is logged and
				// deleted before it is rewritten.
				path = folder + System.IO.Path.DirectorySeparatorChar + prefix + "." + page.className + ".cs";
				if (System.IO.File.Exists(path)) {
					global::BuildContext.WriteLog(" Overwrite : " + path);
					System.IO.File.Delete(path);
				}
				file = new System.IO.FileInfo(path);
				writer = new System.IO.StreamWriter(file.OpenWrite(), System.Text.Encoding.Default);
				// Base imports are registered before GenerateClass runs, because GetCSharpType can
				// add more identifiers while the class is built and the using list is written
				// afterwards.
				this.converter.Source.AddIdentifier("System");
				this.converter.Source.AddIdentifier("System.Web");
				this.converter.Source.AddIdentifier("System.Web.SessionState");
				string classText = page.GenerateClass();
				foreach (string imp in this.converter.Source.AllIdentifiers) {
					// The page's own namespace is not imported into itself.
					if (imp == page.Value) {
						continue;
					}
					line = "using ";
					line = line + imp + ";\r\n";
					writer.Write(line);
				}
				line = "namespace " + page.Value + " {";
				writer.WriteLine(line);
				writer.WriteLine(classText);
				writer.WriteLine("}\r\n");
				writer.Close();
				writer = null;
			} catch (System.Exception e) {
				global::BuildContext.WriteLog(e.ToString());
			}
		}
	}
	/// <summary>
	/// Collects engine directive text from the source's FinalizeEngines into a new builder.
	/// </summary>
	public string GetDirectiveText() {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		PageProcessor source = this.converter.Source;
		
		source.FinalizeEngines(output);
		
		return output.ToString();
	}
	/// <summary>
	/// Code-only output: fields, members, sections and nested classes, without header or body.
	/// </summary>
	public string GetPageCode() {
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		string fieldText = this.GetFields();
		if (fieldText != null) {
			output.Append(fieldText);
		}
		if (this.members != null) {
			output.Append(this.members);
		}
		if (this.sections != null && this.sections.Count > 0) {
			int count = this.sections.Count;
			MemberWriter2 section = null;
			System.Collections.ArrayList pending = null;
			for (int i = 0; i < count; i ++) {
				section = (MemberWriter2) this.sections[i];
				if (section.Owner.Ordinal == 0) {
					output.Append(section.BuildMemberDeclaration());
				} else {
					if (pending == null) {
						pending = new System.Collections.ArrayList();
					}
					pending.Add(section);
				}
				output.Append("\r\n");
			}
			while (pending != null && pending.Count > 0) {
				section = (MemberWriter2)pending[0];
				output.Append(this.BuildProperty(section.Owner.Context, ref pending));
			}
		}
		if (this.nestedPages != null) {
			for (int pageIndex=0; pageIndex < this.nestedPages.Count; pageIndex++) {
				output.Append(((AspxCodeBuilder)this.nestedPages[pageIndex]).GenerateClass());
			}
		}
		return output.ToString();
	}
	/// <summary>
	/// Code-behind form used when the source stops lookup: public fields, members, script objects
	/// as public fields initialized with new, then a constructor holding the body, then sections.
	/// The constructor is named after the caption's last dot-separated part, so "Site.Default"
	/// gives "Default()".
	/// </summary>
	public string GetCodeBehindText() {
		string output = "";
		string fieldText = this.GetPublicFields();
		if (fieldText != null) {
			output += fieldText;
		}
		if (this.members != null) {
			output += this.members;
		}
		
		if (this.converter.Source.ScriptObjects != null) {
			foreach (SymbolNode scriptObject in this.converter.Source.ScriptObjects) {
				output = output + this.converter.IndentUnit + "public " + GetCSharpType(scriptObject.ResultType) + " " + scriptObject.Name;
				output = output + " = new " + GetCSharpType(scriptObject.ResultType) + "();\r\n";
			}
		}
		
		string caption = this.converter.Source.Caption;
		int dot = caption.LastIndexOf(".");
		string constructorName = null;
		if (dot == -1) {
			constructorName = caption;
		} else {
			constructorName = caption.Substring(dot + 1);
		}
		output = output + this.converter.IndentUnit + "public " + constructorName + "() { \r\n";
		if (this.body != null) {
			output += this.body;
		}
		output = output + this.converter.IndentUnit + "}\r\n";
		
		if (this.sections != null && this.sections.Count > 0) {
			int count = this.sections.Count;
			MemberWriter2 section = null;
			System.Collections.ArrayList pending = null;
			for (int i = 0; i < count; i ++) {
				section = (MemberWriter2) this.sections[i];
				if (section.Owner.Ordinal == 0) {
					output += section.BuildMemberDeclaration();
				} else {
					if (pending == null) {
						pending = new System.Collections.ArrayList();
					}
					pending.Add(section);
				}
				output += "\r\n";
			}
			while (pending != null && pending.Count > 0) {
				section = (MemberWriter2)pending[0];
				output += this.BuildProperty(section.Owner.Context, ref pending);
			}
		}
		return output;
	}
	public string GetPlainOutput() {
		string output = "";
		if (this.header != null) {
			output += this.header;
		}
		if (this.body != null) {
			output += this.body;
			if (this.inCodeBlock) {
				output += "%>";
			}
			this.inCodeBlock = false;
		}
		return output;
	}
	/// <summary>
	/// Chooses the output form: code-behind text for sources that stop lookup, plain header and
	/// body for included sources with embedded classes, otherwise full page markup.
	/// </summary>
	public string GetFullOutput() {
		if (this.converter.Source.StopsLookup) {
			return this.GetCodeBehindText();
		}
		if (this.converter.Source.IsIncluded) {
			if (global::BuildContext.EmbedClasses) {
				return this.GetPlainOutput();
			}
		}
		string output = "";
		if (this.header != null) {
			output += this.header;
		}
		string fieldText = this.GetFields();
		// Without server code, fields and members go inline in their own "<% %>" blocks ahead of
		// the body; with server code they move into the script block after it.
		if (fieldText != null && ! this.HasServerCode) {
			output += "<%\r\n";
			output += fieldText;
			output += "%>\r\n";
		}
		if (this.members != null && ! this.HasServerCode) {
			output += "<%\r\n";
			output += this.members;
			output += "%>\r\n";
		}
		if (this.body != null) {
			output += this.body;
			if (this.inCodeBlock) {
				output += "%>";
			}
			this.inCodeBlock = false;
		}
		// Everything after this point lands inside the server script block when HasServerCode is
		// true; sections and classes are still appended when it is false, but no script tags
		// surround them.
		if (this.HasServerCode) {
			output += "<script language=\"C#\" runat=\"server\">\r\n\r\n";
			if (fieldText != null) {
				output += fieldText;
			}
			if (this.members != null) {
				output += this.members;
			}
		}
		if (this.sections != null && this.sections.Count > 0) {
			int count = this.sections.Count;
			MemberWriter2 section = null;
			System.Collections.ArrayList pending = null;
			for (int i = 0; i < count; i ++) {
				section = (MemberWriter2) this.sections[i];
				if (section.Owner.Ordinal == 0) {
					output += section.BuildMemberDeclaration();
				} else {
					if (pending == null) {
						pending = new System.Collections.ArrayList();
					}
					pending.Add(section);
				}
				output += "\r\n";
			}
			while (pending != null && pending.Count > 0) {
				section = (MemberWriter2)pending[0];
				output += this.BuildProperty(section.Owner.Context, ref pending);
			}
		}
		string classes = "";
		if (this.nestedPages != null) {
			for (int pageIndex = 0; pageIndex < this.nestedPages.Count; pageIndex++) {
				classes += ((AspxCodeBuilder)this.nestedPages[pageIndex]).GenerateClass();
			}
		}
		output += classes;
		if (this.HasServerCode) {
			output += "</script>";
		}
		return output;
	}
	/// <summary>
	/// A missing result type is replaced in place on the symbol with the default mapping, so later
	/// reads of ResultType see the same type.
	/// </summary>
	private string GetFieldType(SymbolNode symbol) {
		if (symbol.ResultType == null) {
			symbol.ResultType = TypeMappings.DefaultMapping;
		}
		return GetCSharpType(symbol.ResultType);
	}
	/// <summary>
	/// Same as GetFields except every field is public; returns null when no field list exists.
	/// </summary>
	private string GetPublicFields() {
		string output = "";
		string prefix = this.converter.IndentUnit;
		if (this.className != null) {
			prefix += "    ";
		}
		prefix += "public ";
		if (this.fields != null) {
			SymbolNode field = null;
			for (int i = 0; i < this.fields.Count; i++) {
				field = (SymbolNode)this.fields[i];
				output = output + prefix + GetCSharpType(field.ResultType);
				if (field.IsArrayKnown()) {
					output += "[]";
				}
				output = output + " " + field.Name + GetDefaultValue(field) + ";\r\n";
			}
			return output;
		}
		return null;
	}
	/// <summary>
	/// Declares each registered field, adding "public " only when classes are embedded; for example
	/// an Int32 field named count gives prefix + "int count = 0;". Returns null when no field list
	/// exists.
	/// </summary>
	private string GetFields() {
		string output = "";
		string prefix = this.converter.IndentUnit;
		if (this.className != null) {
			prefix += "    ";
		}
		if (global::BuildContext.EmbedClasses) {
			prefix += "public ";
		}
		if (this.fields != null) {
			SymbolNode field = null;
			for (int i=0; i < this.fields.Count; i++) {
				field = (SymbolNode)this.fields[i];
				output = output + prefix + GetCSharpType(field.ResultType);
				if (field.IsArrayKnown()) {
					output += "[]";
				}
				output = output + " " + field.Name + GetDefaultValue(field) + ";\r\n";
			}
			return output;
		}
		return null;
	}
	/// <summary>
	/// Gives the C# initializer text for a declaration. It reads ResultType.Kind first, so
	/// ResultType must be set. A known array rank yields " = null"; DateTime2 yields no initializer
	/// and String yields an empty string literal.
	/// </summary>
	public static string GetDefaultValue(SymbolNode symbol) {
		MemberFlags kind = symbol.ResultType.Kind;
		if (symbol.ArrayRankKnown) {
			return " = null";
		}
		switch (kind) {
			case MemberFlags.Variant :
			case MemberFlags.Reference :
				return " = null";
				case MemberFlags.Byte :
					return " = 0";
					case MemberFlags.Boolean :
						return " = false";
						case MemberFlags.Char :
							return " = (char)0";
							case MemberFlags.Decimal :
								return " = 0";
								case MemberFlags.DateTime2 :
									return "";
									case MemberFlags.Double :
										return " = 0";
										case MemberFlags.Single :
											return " = 0";
											case MemberFlags.Int32 :
												return " = 0";
												case MemberFlags.Int64 :
													return " = 0";
													case MemberFlags.Null :
														return " = null";
														case MemberFlags.Custom :
															return " = null";
															case MemberFlags.Int16 :
																return " = 0";
																case MemberFlags.String :
																	return " = \"\"";
																	case MemberFlags.Array :
																		return " = null";
																		default :
																			return " = null";
				}
	}
	/// <summary>
	/// Maps a type reference to a C# type name, with "object" for null, Variant, Reference, Null,
	/// Array and unknown kinds.
	/// </summary>
	public static string GetCSharpType(TypeReference type) {
		if (type == null) {
			return "object";
		}
		MemberFlags kind = type.Kind;
		switch (kind) {
			case MemberFlags.Variant :
			case MemberFlags.Reference :
				return "object";
				case MemberFlags.Byte :
					return "byte";
					case MemberFlags.Boolean :
						return "bool";
						case MemberFlags.Char :
							return "char";
							case MemberFlags.Decimal :
								return "decimal";
								case MemberFlags.DateTime2 :
									return "DateTime";
									case MemberFlags.Double :
										return "double";
										case MemberFlags.Single :
											return "float";
											case MemberFlags.Int32 :
												return "int";
												case MemberFlags.Int64 :
													return "long";
													case MemberFlags.Null :
														return "object";
														// Custom types: a type from a converted source
														// returns its name and, when the build context is
														// ready, registers that source's namespace as an
														// import; qualified library names are normalized,
														// and names with no members fall back to "object".
														case MemberFlags.Custom :
															string typeName = type.TypeName;
															if (typeName == null) {
																return "object";
															}
															if (type.SourceScope != null) {
																if (global::BuildContext.IsReady) {
																	if (type.SourceScope.Converter != null) {
																		global::BuildContext.CurrentPage.AddIdentifier(type.SourceScope.Converter.Value);
																	}
																}
																return typeName;
															}
															if (ConversionHelpers.IsQualifiedLibraryName(typeName)) {
																return ConversionHelpers.NormalizeClassName(typeName);
															}
															if (type.Members == null) {
																return "object";
															}
															return typeName;
															case MemberFlags.Int16 :
																return "short";
																case MemberFlags.String :
																	return "string";
																	case MemberFlags.Array :
																		return "object";
																		default :
																			return "object";
				}
	}
	/// <summary>
	/// Returns trailing VB comment text noting the original type for loosely typed values; most
	/// kinds give an empty string, and a named custom type gives "' As " plus its name.
	/// </summary>
	public static string GetVisualBasicSuffix(TypeReference type) {
		MemberFlags kind = type.Kind;
		switch (kind) {
			case MemberFlags.Variant :
			case MemberFlags.Reference :
				return " ' As Object";
				case MemberFlags.Byte :
					return "";
					case MemberFlags.Boolean :
						return "";
						case MemberFlags.Char :
							return "";
							case MemberFlags.Decimal :
								return "";
								case MemberFlags.DateTime2 :
									return "";
									case MemberFlags.Double :
										return "";
										case MemberFlags.Single :
											return "";
											case MemberFlags.Int32 :
												return "";
												case MemberFlags.Int64 :
													return "";
													case MemberFlags.Null :
														return " ' DBNULL.Value";
														case MemberFlags.Custom :
															string typeName = type.TypeName;
															if (type.SourceScope != null) {
																return "";
																}
															if (typeName == null) {
																return "";
																}
															if (ConversionHelpers.IsQualifiedLibraryName(typeName)) {
																return "";
																}
															return "' As " + typeName;
															case MemberFlags.Int16 :
																return "";
																case MemberFlags.String :
																	return "";
																	case MemberFlags.Array :
																		return " ' Array ";
																		default :
																			return "";
				}
	}
	/// <summary>
	/// Recording of includes, references and compiler imports happens only when LicenseValid is
	/// true; references and imports are stored lowercased.
	/// </summary>
	public void RecordExact(string text) {
		if (! global::BuildContext.LicenseValid) {
			return ;
		}
		this.converter.Source.Source.AddInclude(text);
	}
	public void RecordLower(string text) {
		if (! global::BuildContext.LicenseValid) {
			return ;
		}
		this.converter.Source.Source.AddReference(text.ToLower());
	}
	public void CompilerOptions(string text) {
		if (! global::BuildContext.LicenseValid) {
			return ;
		}
		this.converter.Source.Source.AddImport(text.ToLower());
	}
	public string GetEmptyText() {
		return "";
	}
}
