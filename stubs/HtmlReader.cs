// Stand-in for the outside HTML reader that AspToXsp.cs (HtmlFragmentReader) and XmlFormatter.cs
// build on; it is not part of this program's own files. HtmlReaderBase is an XmlReader over HTML
// text: it reports elements (names lower-cased for HTML), attributes with or without quotes, text,
// comments and the doctype (as an empty element named "doctype"), makes empty elements of <br>,
// <img> and the like, and closes tags left open, so that XmlWriter.WriteNode writes well-formed
// markup. Text and attribute values are handed out as markup (RawXmlTextWriter writes them raw):
// a lone '<' or '&' is escaped, ASP blocks <% %> and script/style bodies are kept as written.
// HtmlTag holds the attributes of the current start tag; HtmlAttribute one of them.
using System;
using System.Collections;
using System.Text;
using System.Xml;

public class HtmlAttribute {

	public string Name;
	public string Val;

	public HtmlAttribute (string name, string val) {
		Name = name;
		Val = val;
	}
}

public class HtmlTag {

	internal ArrayList attributes = new ArrayList ();

	// Index of the attribute, or -1; HTML attribute names are not case-sensitive.
	public int getPos (string name) {
		for (int i = 0; i < attributes.Count; i++) {
			if (String.Compare (((HtmlAttribute) attributes[i]).Name, name, true) == 0)
				return i;
		}
		return -1;
	}

	public HtmlAttribute getAt (int pos) {
		if (pos < 0 || pos >= attributes.Count)
			return null;
		return (HtmlAttribute) attributes[pos];
	}

	// Sets the value of the attribute; when it is missing, it is added if add is true. The writer
	// quotes every value alike, so the quote the value is meant to have is not kept.
	public void setAt (string name, string value, char quote, bool add) {
		HtmlAttribute attr = getAt (getPos (name));
		if (attr != null)
			attr.Val = value;
		else if (add)
			attributes.Add (new HtmlAttribute (name, value));
	}

	public void removeAt (string name) {
		int pos = getPos (name);
		if (pos >= 0)
			attributes.RemoveAt (pos);
	}
}

// state: Option2 = input set, nothing read yet; Option1 = reading; Option0 = at the end (or closed,
// or no input). doc: the kind of document; "HTML" lower-cases names and applies HTML's empty
// elements and implied end tags.
public class HtmlReaderBase : XmlReader {

	protected System.IO.TextReader input;
	protected string doc;
	protected ErrorSeverity state;
	protected XmlNodeType curType = XmlNodeType.None;
	protected string curName = "";
	protected HtmlTag curTag;

	private class Node {
		public XmlNodeType type;
		public string name = "";
		public string value = "";
		public HtmlTag tag;
		public bool empty;
		public int depth;
	}

	private static readonly string[] emptyElements = { "area", "base", "basefont", "br", "col", "frame", "hr", "img", "input", "isindex", "link", "meta", "param", "wbr", "embed" };
	private static readonly string[] blockElements = { "p", "div", "table", "ul", "ol", "dl", "pre", "form", "blockquote", "address", "center", "hr", "h1", "h2", "h3", "h4", "h5", "h6" };

	private string text;
	private int pos;
	private ArrayList open = new ArrayList ();
	private Queue nodes = new Queue ();
	private string curValue = "";
	private bool curEmpty;
	private int curDepth;
	private int attrPos = -1;
	private bool onAttrValue;
	private XmlNameTable nameTable = new NameTable ();

	public override bool Read () {
		if (state == ErrorSeverity.Option0)
			return false;
		if (state == ErrorSeverity.Option2) {
			text = input.ReadToEnd ();
			pos = 0;
			state = ErrorSeverity.Option1;
		}
		attrPos = -1;
		onAttrValue = false;
		while (nodes.Count == 0 && Scan ()) {
		}
		if (nodes.Count == 0) {
			state = ErrorSeverity.Option0;
			curType = XmlNodeType.None;
			curName = "";
			curTag = null;
			curValue = "";
			curDepth = 0;
			return false;
		}
		Node n = (Node) nodes.Dequeue ();
		curType = n.type;
		curName = n.name;
		curValue = n.value;
		curTag = n.tag;
		curEmpty = n.empty;
		curDepth = n.depth;
		return true;
	}

	public override void Close () {
		if (input != null)
			input.Close ();
		input = null;
		state = ErrorSeverity.Option0;
		curType = XmlNodeType.None;
	}

	//
	// Scanning: each call queues the nodes of one piece of markup; false at the end.
	//

	private bool IsHtml {
		get { return doc != null && String.Compare (doc, "HTML", true) == 0; }
	}

	private bool At (string s) {
		return String.Compare (text, pos, s, 0, s.Length, true) == 0;
	}

	private static bool IsNameChar (char c) {
		return Char.IsLetterOrDigit (c) || c == '_' || c == '-' || c == '.' || c == ':';
	}

	private string Fold (string name) {
		return IsHtml ? name.ToLowerInvariant () : name;
	}

	private void Add (XmlNodeType type, string name, string value, HtmlTag tag, bool empty, int depth) {
		Node n = new Node ();
		n.type = type;
		n.name = name;
		n.value = value;
		n.tag = tag;
		n.empty = empty;
		n.depth = depth;
		nodes.Enqueue (n);
	}

	private void EndOpen () {
		string name = (string) open[open.Count - 1];
		open.RemoveAt (open.Count - 1);
		Add (XmlNodeType.EndElement, name, "", null, false, open.Count);
	}

	private bool Scan () {
		if (pos >= text.Length) {
			if (open.Count == 0)
				return false;
			while (open.Count > 0)
				EndOpen ();
			return true;
		}
		if (At ("<!--")) {
			int end = text.IndexOf ("-->", pos + 4);
			if (end < 0)
				end = text.Length;
			string comment = text.Substring (pos + 4, end - pos - 4);
			pos = Math.Min (end + 3, text.Length);
			while (comment.IndexOf ("--") >= 0)
				comment = comment.Replace ("--", "- -");
			if (comment.EndsWith ("-"))
				comment += " ";
			Add (XmlNodeType.Comment, "", comment, null, false, open.Count);
			return true;
		}
		if (At ("<!")) {
			int end = text.IndexOf ('>', pos);
			if (end < 0)
				end = text.Length;
			string decl = text.Substring (pos + 2, end - pos - 2);
			pos = Math.Min (end + 1, text.Length);
			if (decl.StartsWith ("doctype", StringComparison.OrdinalIgnoreCase))
				Add (XmlNodeType.Element, Fold (decl.Substring (0, 7)), "", new HtmlTag (), true, open.Count);
			else
				Add (XmlNodeType.Comment, "", decl.Replace ("--", "- -"), null, false, open.Count);
			return true;
		}
		if (At ("</") && pos + 2 < text.Length && Char.IsLetter (text[pos + 2])) {
			int start = pos + 2;
			pos = start;
			while (pos < text.Length && IsNameChar (text[pos]))
				pos++;
			string name = Fold (text.Substring (start, pos - start));
			int end = text.IndexOf ('>', pos);
			pos = end < 0 ? text.Length : end + 1;
			int at = open.LastIndexOf (name);
			while (at >= 0 && open.Count > at)
				EndOpen ();
			return true;
		}
		if (text[pos] == '<' && pos + 1 < text.Length && Char.IsLetter (text[pos + 1])) {
			ScanStartTag ();
			return true;
		}
		ScanText ();
		return true;
	}

	private void ScanStartTag () {
		int start = ++pos;
		while (pos < text.Length && IsNameChar (text[pos]))
			pos++;
		string name = Fold (text.Substring (start, pos - start));
		HtmlTag tag = new HtmlTag ();
		bool empty = false;
		while (pos < text.Length) {
			char c = text[pos];
			if (c == '>') {
				pos++;
				break;
			}
			if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '>') {
				empty = true;
				pos += 2;
				break;
			}
			if (!IsNameChar (c)) {
				pos++;
				continue;
			}
			start = pos;
			while (pos < text.Length && IsNameChar (text[pos]))
				pos++;
			string attrName = Fold (text.Substring (start, pos - start));
			string val = attrName;
			SkipSpace ();
			if (pos < text.Length && text[pos] == '=') {
				pos++;
				SkipSpace ();
				val = ScanValue ();
			}
			if (tag.getPos (attrName) < 0)
				tag.attributes.Add (new HtmlAttribute (attrName, Markup (val, true)));
		}
		if (IsHtml) {
			while (open.Count > 0 && ImpliesEnd ((string) open[open.Count - 1], name))
				EndOpen ();
			if (Array.IndexOf (emptyElements, name) >= 0)
				empty = true;
		}
		Add (XmlNodeType.Element, name, "", tag, empty, open.Count);
		if (empty)
			return;
		open.Add (name);
		if (IsHtml && (name == "script" || name == "style")) {
			int end = pos;
			while (end < text.Length && String.Compare (text, end, "</" + name, 0, name.Length + 2, true) != 0)
				end++;
			if (end > pos)
				Add (XmlNodeType.Text, "", text.Substring (pos, end - pos), null, false, open.Count);
			pos = end;
		}
	}

	// A start tag of next ends an open element that HTML lets the author leave unclosed.
	private bool ImpliesEnd (string openName, string next) {
		switch (openName) {
		case "p":
			return Array.IndexOf (blockElements, next) >= 0;
		case "li":
			return next == "li";
		case "dt":
		case "dd":
			return next == "dt" || next == "dd";
		case "option":
			return next == "option";
		case "td":
		case "th":
			return next == "td" || next == "th" || next == "tr" || next == "thead" || next == "tbody" || next == "tfoot";
		case "tr":
			return next == "tr" || next == "thead" || next == "tbody" || next == "tfoot";
		case "thead":
		case "tbody":
		case "tfoot":
			return next == "thead" || next == "tbody" || next == "tfoot";
		}
		return false;
	}

	private void SkipSpace () {
		while (pos < text.Length && Char.IsWhiteSpace (text[pos]))
			pos++;
	}

	// An attribute value, quoted or not; an ASP block <% %> inside it is taken whole.
	private string ScanValue () {
		char quote = pos < text.Length ? text[pos] : '\0';
		bool quoted = quote == '"' || quote == '\'';
		if (quoted)
			pos++;
		int start = pos;
		while (pos < text.Length) {
			char c = text[pos];
			if (At ("<%")) {
				int end = text.IndexOf ("%>", pos + 2);
				pos = end < 0 ? text.Length : end + 2;
				continue;
			}
			if (quoted ? c == quote : (Char.IsWhiteSpace (c) || c == '>'))
				break;
			pos++;
		}
		string val = text.Substring (start, pos - start);
		if (quoted && pos < text.Length)
			pos++;
		return val;
	}

	// Text up to the next tag, comment or declaration; ASP blocks <% %> belong to the text.
	private void ScanText () {
		int start = pos;
		while (pos < text.Length) {
			if (At ("<%")) {
				int end = text.IndexOf ("%>", pos + 2);
				pos = end < 0 ? text.Length : end + 2;
				continue;
			}
			if (pos > start && text[pos] == '<' && pos + 1 < text.Length
				&& (Char.IsLetter (text[pos + 1]) || text[pos + 1] == '!' || (text[pos + 1] == '/' && pos + 2 < text.Length && Char.IsLetter (text[pos + 2]))))
				break;
			pos++;
		}
		string s = text.Substring (start, pos - start);
		bool space = s.Trim ().Length == 0;
		Add (space ? XmlNodeType.Whitespace : XmlNodeType.Text, "", space ? s : Markup (s, false), null, false, open.Count);
	}

	// HTML text as markup: a '<' or '&' that starts no tag or reference is escaped (and '"' in an
	// attribute value); ASP blocks are kept as written.
	private static string Markup (string s, bool attribute) {
		StringBuilder sb = new StringBuilder ();
		for (int i = 0; i < s.Length; i++) {
			char c = s[i];
			if (c == '<' && i + 1 < s.Length && s[i + 1] == '%') {
				int end = s.IndexOf ("%>", i + 2);
				end = end < 0 ? s.Length : end + 2;
				sb.Append (s, i, end - i);
				i = end - 1;
			}
			else if (c == '<')
				sb.Append ("&lt;");
			else if (c == '&' && !IsReference (s, i))
				sb.Append ("&amp;");
			else if (c == '"' && attribute)
				sb.Append ("&quot;");
			else
				sb.Append (c);
		}
		return sb.ToString ();
	}

	private static bool IsReference (string s, int i) {
		int j = i + 1;
		if (j < s.Length && s[j] == '#')
			j++;
		int start = j;
		while (j < s.Length && Char.IsLetterOrDigit (s[j]))
			j++;
		return j > start && j < s.Length && s[j] == ';';
	}

	//
	// XmlReader
	//

	public override XmlNodeType NodeType {
		get {
			if (attrPos >= 0)
				return onAttrValue ? XmlNodeType.Text : XmlNodeType.Attribute;
			return curType;
		}
	}

	// Namespace declarations (xmlns, xmlns:x) are the only prefixed names reported as such.
	private bool OnXmlns {
		get {
			if (attrPos < 0 || onAttrValue)
				return false;
			string name = curTag.getAt (attrPos).Name;
			return name == "xmlns" || name.StartsWith ("xmlns:");
		}
	}

	public override string LocalName {
		get {
			if (attrPos >= 0) {
				if (onAttrValue)
					return "";
				string name = curTag.getAt (attrPos).Name;
				return OnXmlns && name != "xmlns" ? name.Substring (6) : name;
			}
			return (curType == XmlNodeType.Element || curType == XmlNodeType.EndElement) ? curName : "";
		}
	}

	public override string NamespaceURI {
		get { return OnXmlns ? "http://www.w3.org/2000/xmlns/" : ""; }
	}

	public override string Prefix {
		get { return OnXmlns && curTag.getAt (attrPos).Name != "xmlns" ? "xmlns" : ""; }
	}

	public override string Value {
		get {
			if (attrPos >= 0)
				return curTag.getAt (attrPos).Val;
			return curValue;
		}
	}

	public override int Depth {
		get {
			if (attrPos >= 0)
				return curDepth + (onAttrValue ? 2 : 1);
			return curDepth;
		}
	}

	public override string BaseURI {
		get { return ""; }
	}

	public override bool IsEmptyElement {
		get { return attrPos < 0 && curType == XmlNodeType.Element && curEmpty; }
	}

	public override int AttributeCount {
		get { return curType == XmlNodeType.Element ? curTag.attributes.Count : 0; }
	}

	public override bool EOF {
		get { return ReadState == ReadState.EndOfFile; }
	}

	public override ReadState ReadState {
		get {
			if (state == ErrorSeverity.Option2)
				return ReadState.Initial;
			if (state == ErrorSeverity.Option1)
				return ReadState.Interactive;
			return input == null ? ReadState.Closed : ReadState.EndOfFile;
		}
	}

	public override XmlNameTable NameTable {
		get { return nameTable; }
	}

	public override string GetAttribute (int i) {
		if (i < 0 || i >= AttributeCount)
			throw new ArgumentOutOfRangeException ("i");
		return curTag.getAt (i).Val;
	}

	public override string GetAttribute (string name) {
		if (curType != XmlNodeType.Element)
			return null;
		HtmlAttribute attr = curTag.getAt (curTag.getPos (name));
		return attr == null ? null : attr.Val;
	}

	public override string GetAttribute (string name, string namespaceURI) {
		return String.IsNullOrEmpty (namespaceURI) ? GetAttribute (name) : null;
	}

	public override bool MoveToAttribute (string name) {
		if (curType != XmlNodeType.Element)
			return false;
		int i = curTag.getPos (name);
		if (i < 0)
			return false;
		attrPos = i;
		onAttrValue = false;
		return true;
	}

	public override bool MoveToAttribute (string name, string ns) {
		return String.IsNullOrEmpty (ns) && MoveToAttribute (name);
	}

	public override bool MoveToFirstAttribute () {
		if (AttributeCount == 0)
			return false;
		attrPos = 0;
		onAttrValue = false;
		return true;
	}

	public override bool MoveToNextAttribute () {
		if (attrPos + 1 >= AttributeCount)
			return false;
		attrPos++;
		onAttrValue = false;
		return true;
	}

	public override bool MoveToElement () {
		if (attrPos < 0)
			return false;
		attrPos = -1;
		onAttrValue = false;
		return true;
	}

	public override bool ReadAttributeValue () {
		if (attrPos < 0 || onAttrValue)
			return false;
		onAttrValue = true;
		return true;
	}

	public override string LookupNamespace (string prefix) {
		return null;
	}

	public override void ResolveEntity () {
		throw new InvalidOperationException ("The HTML reader reports no entity references.");
	}
}
