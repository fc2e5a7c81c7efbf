using System;
using System.IO;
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
		return Regex.Replace(Regex.Replace(File.ReadAllText(ReportFile), "<[^>]*>|&nbsp;", " "), @"\s+", " ");
	}

	/// <summary>A fresh copy of a sample in a folder whose name has capitals.</summary>
	static string SampleInCapitals(string name, string capitals)
	{
		string source = ConvertRun.Sample(name);
		string named = Path.Combine(Path.GetDirectoryName(source), capitals);
		Directory.Move(source, named);
		return named;
	}

	static string LastBrowserCall()
	{
		string[] calls = File.ReadAllLines(ConvertRun.BrowserLog);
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
		Assert.False(File.Exists(Path.Combine(output, "default.aspx")));
	}

	[Fact]
	public void ConvertsAScriptletToAClassWithABuildScriptFor11()
	{
		string output = ConvertRun.Run(SampleInCapitals("wsc", "MyComponents"));
		string code = File.ReadAllText(Path.Combine(output, "App_Code", "Sample.Calc.vb"));
		Assert.StartsWith("'", code);
		Assert.Contains("Namespace Sample", code);
		Assert.Contains("Public Class Calc", code);
		Assert.Contains("Function AddTwo(a As Object, b As Object)", code);
		Assert.Contains("Public Property Total As ", code);
		// A property's get and put without internalName are get_Name and put_Name.
		code = File.ReadAllText(Path.Combine(output, "App_Code", "Sample.Greeter.vb"));
		Assert.Contains("Public Property Name As Object\r\n      Get\r\n        Return get_Name()", code);
		Assert.Contains("Set(v As Object)\r\n        put_Name(v)", code);
		string build = File.ReadAllText(Path.Combine(output, "App_Code", "buildwsc.bat"));
		Assert.Contains("vbc.exe /out:..\\bin\\wsc.dll /target:library /imports:Microsoft.VisualBasic Sample.", build);
		Assert.Contains(" Sample.Calc.vb", build);

		output = ConvertRun.Run(ConvertRun.Sample("wsc"), aspNet20: true);
		Assert.True(File.Exists(Path.Combine(output, "App_Code", "Sample.Calc.vb")));
		Assert.False(File.Exists(Path.Combine(output, "App_Code", "buildwsc.bat")));
	}

	[Fact]
	public void ConvertsAScriptletToACSharpClass()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("wsc"), csharp: true, codeBehind: true, aspNet20: true);
		string code = File.ReadAllText(Path.Combine(output, "App_Code", "Sample.Greeter.cs"));
		Assert.Contains("public object Name { \r\n      get\r\n      {\r\n        return get_Name();", code);
		Assert.Contains("put_Name(value);", code);
	}

	[Fact]
	public void ReportsATypeLibraryThatCannotBeLoaded()
	{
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
		Assert.Contains("syntax.asp 1 0 # Type Line No. Description 1 Error 3 Syntax error", report);
		Assert.Contains("missing.asp 1 0 # Type Line No. Description 1 Error 2 Can't find the included file 'nothere.inc'.", report);
		Assert.Contains("progid.asp 1 0 # Type Line No. Description 1 Error 3 Invalid ProgID 'No.Such.Thing'.", report);
		Assert.Contains("Not converted: 4", report);
	}

	[Fact]
	public void ConvertsAnEmptyFolderToAnEmptyReport()
	{
		string empty = Path.Combine(Path.GetTempPath(), "asp-" + Guid.NewGuid().ToString("N"), "Empty");
		Directory.CreateDirectory(empty);
		string output = ConvertRun.Run(empty);
		Assert.Contains("Total File(s): 0 Converted: 0 Not converted: 0", Report());
		Assert.Equal(ReportFile, LastBrowserCall());
		Assert.Empty(Directory.GetFiles(output, "*", SearchOption.AllDirectories));
	}

	[Fact]
	public void FindsAnIncludeUnderAFolderNamedInCapitals()
	{
		string output = ConvertRun.Run(SampleInCapitals("report", "MySite"));
		Assert.Contains("Total File(s): 3 Converted: 3 Not converted: 0", Report());
		Assert.Contains("Dim n As Integer", File.ReadAllText(Path.Combine(output, "default.aspx")));
	}
}
