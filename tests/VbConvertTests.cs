using System;
using System.Collections;
using System.IO;
using Xunit;

/// <summary>Job 3, Convert, to VB.NET: the sample site under tests/data/site and the rules its output rests on.</summary>
public class VbConvertTests
{
	static string Read(string output, string name)
	{
		return File.ReadAllText(Path.Combine(output, name));
	}

	[Fact]
	public void ConvertsTheSiteToVisualBasicCodeBehind()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("site"), codeBehind: true, aspNet20: true);

		// Pages with their code, and global.asa as Global.asax.
		Assert.Contains("CodeFile=\"default.aspx.vb\" Inherits=\"Sample.default_aspx_vb\"", Read(output, "default.aspx"));
		string code = Read(output, "default.aspx.vb");
		Assert.Contains("Partial Class default_aspx_vb", code);
		Assert.Contains("Public arr(3) As Object", code);
		Assert.Contains("Public Function Twice(n As Integer) As Integer", code);
		Assert.Contains("<%@ Application language=\"VB\" CodeFile=\"Global.asax.vb\"", Read(output, "Global.asax"));
		string global = Read(output, "Global.asax.vb");
		Assert.Contains("Inherits System.Web.HttpApplication", global);
		Assert.Contains("Public Sub Session_OnStart()", global);

		// Includes (file and virtual); the include's function and the page's class go to the page's code.
		string person = Read(output, "person.aspx");
		Assert.Contains("<!--#include file=\"inc/header.inc\"-->", person);
		Assert.Contains("<!--#include file=\"inc/footer.inc\"-->", person);
		Assert.Contains("Visits: <%= Application(\"visits\") %>", Read(output, "inc/footer.inc"));
		Assert.DoesNotContain("Can't find the included file", File.ReadAllText(ConversionHelpers.LogPath + "debug.log"));
		string personCode = Read(output, "person.aspx.vb");
		Assert.Contains("Public Function PageTitle(name As Object) As String", personCode);
		Assert.Contains("Public Class Person", personCode);
		Assert.Contains("Public Property Name As Object", personCode);
		Assert.Contains("Set(value As Object)", personCode);

		// Server.CreateObject mapped onto the two libraries, which are copied to bin/.
		string objects = Read(output, "objects.aspx");
		Assert.Contains("fso = New pellatia.scripting.FileSystemObject()", objects);
		Assert.Contains("dict = New pellatia.scripting.Dictionary()", objects);
		Assert.Contains("ad = New pellatia.mswc.AdRotator()", objects);
		Assert.Contains("counters = New pellatia.mswc.Counters()", objects);
		Assert.Contains("Response.Write(CDate(\"2020-01-02\"))", objects);
		Assert.Contains("Public folder As pellatia.scripting.Folder", Read(output, "objects.aspx.vb"));
		// Markup after an OBJECT tag on its line stays, and a script's src is read from the page's folder.
		Assert.Contains("<p>after the object</p>", objects);
		Assert.Contains("Public Function Shout(text As String) As String", Read(output, "objects.aspx.vb"));
		Assert.True(File.Exists(Path.Combine(output, "bin", "pellatia.scripting.dll")));
		Assert.True(File.Exists(Path.Combine(output, "bin", "pellatia.mswc.dll")));

		// Other files: links to .asp pages rewritten, the rest copied.
		Assert.Contains("href=\"default.aspx\"", Read(output, "index.html"));
		// Includes that include each other; every page link on a line is rewritten, in any case.
		Assert.Contains("<a href=\"A.aspx\">A</a> <a href=\"B.aspx\">B</a>", Read(output, "links.aspx"));
		Assert.Contains("page + \".aspx\"", Read(output, "menu.js"));
		Assert.Equal(File.ReadAllBytes(Path.Combine(ConvertRun.Data, "site", "images", "logo.gif")), File.ReadAllBytes(Path.Combine(output, "images", "logo.gif")));
		Assert.True(File.Exists(Path.Combine(output, "style.css")));

		// A page over 300 lines gets the trial notice instead of its code.
		Assert.Contains("300 lines limitation", Read(output, "long.aspx"));
	}

	[Fact]
	public void ConvertedCodeBehindCompilesWithVbc()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("site"), codeBehind: true, aspNet20: true);

		// ASP.NET compiles page code with System.Web and System.Web.SessionState among its default imports.
		var result = ConvertRun.Compile("vbc", output, "-imports:System.Web,System.Web.SessionState",
			Path.Combine(output, "person.aspx.vb"), Path.Combine(output, "objects.aspx.vb"));
		Assert.True(result.Item1 == 0, result.Item2);
	}

	[Fact]
	public void InlineAndAspNet11Output()
	{
		string source = ConvertRun.Sample("site");
		string inline = ConvertRun.Run(source, output: source + ".inline");
		Assert.False(File.Exists(Path.Combine(inline, "default.aspx.vb")));
		string page = Read(inline, "default.aspx");
		Assert.Contains("<script language=\"vb\" runat=\"server\">", page);
		Assert.Contains("Dim arr(3) As Object", page);
		Assert.Contains("Sub Application_OnStart()", Read(inline, "Global.asax"));
		// An include keeps its own script block when the code stays inline.
		Assert.Contains("Function PageTitle(name As Object) As String", Read(inline, "inc/header.inc"));
		// A class's constructor is public even when its Class_Initialize is private.
		Assert.Contains("Public Sub New()", Read(inline, "person.aspx"));

		string behind11 = ConvertRun.Run(source, codeBehind: true, output: source + ".11");
		Assert.Contains("src=\"default.aspx.vb\" Inherits=\"Sample.default_aspx_vb\"", Read(behind11, "default.aspx"));
		Assert.Contains("  Class default_aspx_vb", Read(behind11, "default.aspx.vb"));
		Assert.DoesNotContain("Partial", Read(behind11, "default.aspx.vb"));
	}

	[Fact]
	public void ProviderChoiceMapsAdo()
	{
		string site = ConvertRun.Sample("site");
		string source = Path.Combine(site, "data.asp");
		string rcw = Read(ConvertRun.Run(source, provider: 0, output: site + ".rcw"), "data.aspx");
		string sql = Read(ConvertRun.Run(source, provider: 2, output: site + ".sql"), "data.aspx");
		// No ADO type library can be imported here, so the objects stay late-bound under both choices.
		Assert.Contains("conn = Server.CreateObject(\"ADODB.Connection\")", rcw);
		Assert.Contains("conn = Server.CreateObject(\"pellatia.adodb.Connection\")", sql);
	}

	[Fact]
	public void XhtmlOptionRewritesHtmlAndPages()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("site"), xhtml: true);
		Assert.Contains("<p>About this site<br /><img src=\"images/logo.gif\" /></p>", Read(output, "about.htm"));
		string index = Read(output, "index.html");
		Assert.Contains("<html xmlns=\"http://www.w3.org/1999/xhtml\">", index);
		Assert.Contains("<input type=\"checkbox\" checked=\"checked\" />", index);
		string page = Read(output, "default.aspx");
		Assert.Contains("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\"", page);
		Assert.Contains("<p><%= Twice(x) %></p>", page);
	}

	[Fact]
	public void VirtualIncludeResolvesThroughTheIisSiteMapping()
	{
		string source = ConvertRun.Sample("site");
		TypeLibEntry site = new TypeLibEntry(0);
		site.AddMapping("/", source);
		site.AddMapping("/inc", Path.Combine(source, "inc"));
		TypeLibraryLoader.PathMappings = new ArrayList { site };
		TypeLibraryLoader.ActiveIndex = 0;
		try
		{
			string output = ConvertRun.Run(source);
			Assert.DoesNotContain("Can't find the included file", File.ReadAllText(ConversionHelpers.LogPath + "debug.log"));
			Assert.True(File.Exists(Path.Combine(output, "inc", "footer.inc")));
		}
		finally
		{
			TypeLibraryLoader.PathMappings = null;
			TypeLibraryLoader.ActiveIndex = -1;
		}
	}
}
