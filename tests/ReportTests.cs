/*
 * Runs the converter in report-only or full mode and checks the HTML migration report, the
 * hand-off to the browser, scriptlet classes and error lines. Report reads the report file under
 * ConversionHelpers.LogPath and flattens it, so table cells can be matched as space-separated runs
 * such as " default.asp 0 0". The browser launch is seen through the stub on PATH, which logs each
 * call to ConvertRun.BrowserLog; LastBrowserCall reads that log's last line. CallGreeter compiles
 * a converted scriptlet class together with a small caller and runs the caller through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The migration report, .wsc scriptlets, METADATA type libraries and the error paths, each run
/// through the convert dialog (ConvertRun) as MainForm starts it.
/// </summary>
public class ReportTests
{
	static readonly string ReportFile = ConversionHelpers.LogPath + "asp2aspx.htm";

	/// <summary>The report's text without its tags, spaces collapsed.</summary>
	static string Report()
	{
		// Tags and &nbsp; become spaces first, then every run of whitespace becomes one space, so
		// "<td>a</td><td>0</td>" reads " a 0 ".
		return Regex.Replace(Regex.Replace(File.ReadAllText(ReportFile), "<[^>]*>|&nbsp;", " "), @"\s+", " ");
	}

	/// <summary>A fresh copy of a sample in a folder whose name has capitals.</summary>
	static string SampleInCapitals(string name, string capitals)
	{
		string source = ConvertRun.Sample(name);
		// The copy is renamed in place, so only the last folder name changes and its parent GUID
		// folder stays.
		string named = Path.Combine(Path.GetDirectoryName(source), capitals);
		Directory.Move(source, named);
		return named;
	}

	static string LastBrowserCall()
	{
		string[] calls = File.ReadAllLines(ConvertRun.BrowserLog);
		// Each browser call is one line of the log, so the latest call is the last line.
		return calls[calls.Length - 1];
	}

	[Fact]
	public void ReportsOnAFolderAndHandsItToTheBrowser()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("report"), reportOnly: true);
		string report = Report();
		Assert.Contains(" default.asp 0 0", report);
		Assert.Contains(" other.asp 0 0", report);
		Assert.Contains("Included Files 3 inc/head.inc 0 0", report);
		Assert.Contains("Total File(s): 3 Converted: 3 Not converted: 0", report);
		Assert.Equal(ReportFile, LastBrowserCall());
		// Report-only mode writes the report but no converted page.
		Assert.False(File.Exists(Path.Combine(output, "default.aspx")));
	}

	[Fact]
	public void ConvertsAScriptletToAClassWithABuildScriptFor11()
	{
		// With aspNet20 left false the output targets ASP.NET 1.1, which is why a buildwsc.bat is
		// expected beside the class files.
		string output = ConvertRun.Run(SampleInCapitals("wsc", "MyComponents"));
		string code = File.ReadAllText(Path.Combine(output, "App_Code", "Sample.Calc.vb"));
		Assert.StartsWith("'", code);
		Assert.Contains("Namespace Sample", code);
		Assert.Contains("Public Class Calc", code);
		Assert.Contains("Function AddTwo(a As Object, b As Object)", code);
		Assert.Contains("Public Property Total As ", code);
		// A property's get and put without internalName are get_Name and put_Name.
		Assert.Equal("Dan Hi Dan", CallGreeter("vbc", Path.Combine(output, "App_Code", "Sample.Greeter.vb"),
			"Public Class Caller\n Public Shared Function Run() As String\n  Dim g As New Sample.Greeter()\n  g.Name = \"Dan\"\n  Return g.Name & \" \" & g.Hello()\n End Function\nEnd Class\n"));
		string build = File.ReadAllText(Path.Combine(output, "App_Code", "buildwsc.bat"));
		Assert.Contains("vbc.exe /out:..\\bin\\wsc.dll /target:library /imports:Microsoft.VisualBasic Sample.", build);
		Assert.Contains(" Sample.Calc.vb", build);

		// The same sample for ASP.NET 2.0 still gives the class under App_Code but no build
		// script.
		output = ConvertRun.Run(ConvertRun.Sample("wsc"), aspNet20: true);
		Assert.True(File.Exists(Path.Combine(output, "App_Code", "Sample.Calc.vb")));
		Assert.False(File.Exists(Path.Combine(output, "App_Code", "buildwsc.bat")));
	}

	[Fact]
	public void ConvertsAScriptletToACSharpClass()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("wsc"), csharp: true, aspNet20: true);
		Assert.Equal("Dan Hi Dan", CallGreeter("csc", Path.Combine(output, "App_Code", "Sample.Greeter.cs"),
			"public static class Caller { public static string Run() { var g = new Sample.Greeter(); g.Name = \"Dan\"; return g.Name + \" \" + g.Hello(); } }"));
	}

	/// <summary>
	/// Compiles a scriptlet's class with a caller from outside it, as the site's pages reach it;
	/// gives what the caller's Run returns.
	/// </summary>
	static string CallGreeter(string compiler, string classFile, string caller)
	{
		string folder = Path.GetDirectoryName(classFile);
		string callerFile = Path.Combine(folder, compiler == "vbc" ? "caller.vb" : "caller.cs");
		// The caller file sits beside the class file, and Compile writes page.dll into that same
		// folder.
		File.WriteAllText(callerFile, caller);
		var result = ConvertRun.Compile(compiler, folder, compiler == "vbc" ? "-imports:Microsoft.VisualBasic" : "", classFile, callerFile);
		Assert.True(result.Item1 == 0, result.Item2);
		// Run is static, so it is invoked with a null target.
		return (string)Assembly.Load(File.ReadAllBytes(Path.Combine(folder, "page.dll"))).GetType("Caller").GetMethod("Run").Invoke(null, null);
	}

	[Fact]
	public void ReportsATypeLibraryThatCannotBeLoaded()
	{
		// The source is a single page, not a folder, so the report holds just this one file.
		ConvertRun.Run(Path.Combine(ConvertRun.Sample("typelib"), "default.asp"), reportOnly: true);
		Assert.Contains("Error Failed to load the type library 'C:\\PROGRAM FILES\\COMMON FILES\\SYSTEM\\ADO\\MSADO15.DLL'.", Report());
		Assert.Contains("Not converted: 1", Report());
		Assert.Contains("Fail to load type library", File.ReadAllText(ConversionHelpers.LogPath + "debug.log"));
	}

	[Fact]
	public void ReportsErrorsWithTheirLines()
	{
		ConvertRun.Run(ConvertRun.Sample("errors"), reportOnly: true);
		string report = Report();
		// After flattening, each row reads file, counts, the table header, then the number, type,
		// line and description of the message.
		Assert.Contains("syntax.asp 1 0 # Type Line No. Description 1 Error 3 Syntax error", report);
		Assert.Contains("missing.asp 1 0 # Type Line No. Description 1 Error 2 Can't find the included file 'nothere.inc'.", report);
		Assert.Contains("progid.asp 1 0 # Type Line No. Description 1 Error 3 Invalid ProgID 'No.Such.Thing'.", report);
		// A line continuation that ends the block is an error too, and the conversion still ends.
		Assert.Contains("continued.asp 1 0 # Type Line No. Description 1 Error 4 Syntax error", report);
		// The five files that fail are counted here.
		Assert.Contains("Not converted: 5", report);
	}

	[Fact]
	public void ConvertsAnEmptyFolderToAnEmptyReport()
	{
		// The folder holds no files at all, so the report must still be written, opened in the
		// browser and list zeros.
		string empty = Path.Combine(Path.GetTempPath(), "asp-" + Guid.NewGuid().ToString("N"), "Empty");
		Directory.CreateDirectory(empty);
		string output = ConvertRun.Run(empty);
		Assert.Contains("Total File(s): 0 Converted: 0 Not converted: 0", Report());
		Assert.Equal(ReportFile, LastBrowserCall());
		// No output file is written anywhere under the output folder.
		Assert.Empty(Directory.GetFiles(output, "*", SearchOption.AllDirectories));
	}

	[Fact]
	public void FindsAnIncludeUnderAFolderNamedInCapitals()
	{
		// The include must still be found when the site folder's name has capitals, and the page
		// must convert fully.
		string output = ConvertRun.Run(SampleInCapitals("report", "MySite"));
		Assert.Contains("Total File(s): 3 Converted: 3 Not converted: 0", Report());
		Assert.Contains("Dim n As Integer", File.ReadAllText(Path.Combine(output, "default.aspx")));
	}
}
