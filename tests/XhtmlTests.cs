/*
 * Checks that XmlFormatter.Format turns loose HTML 4 markup (unquoted attributes, unclosed P and
 * BR, uppercase tags) into XHTML that an XML parser loads, then inspects the result by XPath.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

public class XhtmlTests
{
	[Fact]
	public void FormatTurnsHtmlIntoWellFormedXhtml()
	{
		string html = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0//EN\">\n<HTML>\n<HEAD><SCRIPT LANGUAGE=JavaScript>\nfunction f() { return 1; }\n</SCRIPT></HEAD>\n"
			+ "<BODY BGCOLOR=#ffffff>\n<P>First line<BR>second line\n<P>Para <IMG SRC=a.gif ALT='a picture'> two\n</BODY>\n</HTML>\n";

		string xhtml = XmlFormatter.Format(html);

		var settings = new XmlReaderSettings();
		// The default, Prohibit, throws on any DOCTYPE in the output; Ignore skips it.
		settings.DtdProcessing = DtdProcessing.Ignore;
		var doc = new XmlDocument();
		doc.Load(XmlReader.Create(new StringReader(xhtml), settings));
		// XPath matches unprefixed names only outside any namespace, so XHTML elements need this
		// prefix.
		var ns = new XmlNamespaceManager(doc.NameTable);
		ns.AddNamespace("x", "http://www.w3.org/1999/xhtml");
		Assert.Equal("html", doc.DocumentElement.LocalName);
		Assert.Equal("http://www.w3.org/1999/xhtml", doc.DocumentElement.NamespaceURI);
		var script = (XmlElement)doc.SelectSingleNode("//x:script", ns);
		Assert.Equal("text/javascript", script.GetAttribute("type"));
		Assert.False(script.HasAttribute("language"));
		Assert.Equal("#ffffff", ((XmlElement)doc.SelectSingleNode("//x:body", ns)).GetAttribute("bgcolor"));
		// The input's two unclosed P tags must come out as two sibling paragraphs directly under
		// body, not nested.
		Assert.Equal(2, doc.SelectNodes("/x:html/x:body/x:p", ns).Count);
		Assert.NotNull(doc.SelectSingleNode("//x:p[1]/x:br", ns));
		Assert.Equal("a.gif", ((XmlElement)doc.SelectSingleNode("//x:p[2]/x:img", ns)).GetAttribute("src"));
	}
}
