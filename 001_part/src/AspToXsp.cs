/*
 * HtmlFragmentReader reads HTML from a string and patches elements as the base reader returns
 * them. A script element without runat gets a lowercase "text/<language>" type, using javascript
 * when no language is given. An html element gets the XHTML namespace if it has none, and a
 * doctype element is skipped. RawXmlTextWriter writes string content unescaped.
 */
using System;

public class HtmlFragmentReader : HtmlReaderBase {
	
	//
	// Constructor
	//

	public HtmlFragmentReader (string str) {
		input = new System.IO.StringReader(str);		
		doc = "HTML";
		state = ErrorSeverity.Option2;
	}

	//
	// Public Methods
    //
    public override bool Read () {

		bool result = base.Read();

		if (result)  {

			if (curType == System.Xml.XmlNodeType.Element) {

				if (curName.Equals("script")) {

					// The tag is changed in place before the caller sees this node.
					fixScriptTag (curTag);
					return result;
				}
				else if (curName.Equals ("html")) {
					fixHtmlTag (curTag);
					return result;
				}
				else if (curName.Equals("doctype")) {
                    // The recursive call returns the node after the doctype, so consecutive
                    // doctypes are all skipped.
                    result = Read(); 
				}

			}
			return result;
		}
		return result;
	}

	//
	// Private Methods
	// 
	private void fixScriptTag (HtmlTag tag) {
		
		int pos = tag.getPos ("runat");
		HtmlAttribute attr = tag.getAt(pos);
		// A script tag that has a runat attribute is left unchanged.
		if (attr != null)
			return;

		pos = tag.getPos ("language");
		attr = tag.getAt(pos);
        string lang = "javascript";
        if (attr != null)
            lang = attr.Val;
		
		String type = "text/" + lang;

		pos = tag.getPos("type");
		attr = tag.getAt(pos);
		// An existing type attribute wins. Otherwise, for example, language="VBScript" becomes
		// type="text/vbscript" and the language attribute is removed.
		if (attr == null) {
			tag.setAt ("type",type.ToLower(), '\"', true);
			tag.removeAt ("language");		
		}

	}

	private void fixHtmlTag (HtmlTag tag) {
		
		int pos = tag.getPos ("xmlns");
		HtmlAttribute attr = tag.getAt(pos);
		if (attr == null) {
			tag.setAt ("xmlns", "http://www.w3.org/1999/xhtml", '\"', true);
		}
	}

}

//
// RawXmlTextWriter
//
// Provides raw output for text strings.
//

public class RawXmlTextWriter : System.Xml.XmlTextWriter {

	public RawXmlTextWriter (System.IO.Stream stream, System.Text.Encoding enc)
							: base (stream, enc ) {
	}

	public override void WriteString (string text) {
		// Markup inside text is written as it stands, not as escaped entities.
		base.WriteRaw(text);
	}

}
