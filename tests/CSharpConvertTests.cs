/*
 * Checks the VBScript-to-C# conversion from end to end. Each test either converts the sample site
 * under tests/data or writes one script block into page.asp of a fresh GUID-named temp folder,
 * runs ConvertRun.Run with csharp set, and searches the produced text for expected lines. Two
 * tests also compile the code-behind output with csc through ConvertRun.Compile. The last one goes
 * further: it loads the built page.dll and invokes a converted function to compare its run-time
 * result. ConvertPage is the shared helper for the single-block cases, and no two runs share a
 * folder.
 */
using System;
using System.IO;
using Xunit;

public class CSharpConvertTests
{
	[Fact]
	public void ConvertsASiteToCSharp()
	{
		// Without codeBehind the converted code stays inline, so the assertions read default.aspx
		// itself.
		string output = ConvertRun.Run(ConvertRun.Sample("site"), csharp: true);
		string page = File.ReadAllText(Path.Combine(output, "default.aspx"));
		Assert.Contains("<%@ Page language=\"c#\"", page);
		// What the first passes gather: declarations with their inferred types, procedures, object types.
		Assert.Contains("int x = 0;", page);
		Assert.Contains("int Twice(int n)", page);
		// The object variable is declared with the library type the CreateObject call maps to and
		// starts as null; creation follows as a separate new statement.
		Assert.Contains("pellatia.scripting.FileSystemObject fso = null;", page);
		Assert.Contains("fso = new pellatia.scripting.FileSystemObject();", page);
		Assert.Contains("public class Person", File.ReadAllText(Path.Combine(output, "person.aspx")));
		string global = File.ReadAllText(Path.Combine(output, "Global.asax"));
		Assert.Contains("void Session_OnStart()", global);
		// global.asa's OBJECT tag (read upper-cased) names the library class as the library spells it.
		Assert.Contains("class=\"pellatia.scripting.Dictionary\"", global);
	}

	[Fact]
	public void ConvertedCodeBehindPagesCompile()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("site"), csharp: true, codeBehind: true);
		// Every generated .aspx.cs is compiled into one library with no extra options; Item1 is
		// the exit code and Item2 the compiler's text, shown when the assertion fails.
		var result = ConvertRun.Compile("csc", output, "", Directory.GetFiles(output, "*.aspx.cs"));
		Assert.True(result.Item1 == 0, result.Item2);
	}

	// Rules on the C# side.

	[Fact]
	public void ArrayElementGetsTheValueWholeArrayTheCast()
	{
		// arr is assigned both one element at a time and whole from Session, while parts takes its
		// type from Split before one element is reassigned.
		string page = ConvertPage("Dim arr(3), i\r\nFor i = 0 To 3\r\n  arr(i) = i * 2\r\nNext\r\narr = Session(\"list\")"
			+ "\r\nDim parts\r\nparts = Split(\"a,b\", \",\")\r\nparts(0) = Trim(parts(1))");
		Assert.Contains("arr[i] = i * 2;", page);
		// Only the whole-array assignment from Session gets the object[] cast; the element
		// assignment on the line above stays as written.
		Assert.Contains("arr = ((object[])Session[\"list\"]);", page);
		// An element assigned in the fourth pass leaves the array the type Split gave it.
		Assert.Contains("string[] parts = null;", page);
	}

	[Fact]
	public void ScriptClassPropertyIsReadWithoutACall()
	{
		// Box has a Property Get over a private field, and b is set to Nothing before it is set to
		// a new Box.
		string page = ConvertPage("Class Box\r\n  Private m\r\n  Public Property Get Size()\r\n    Size = m\r\n  End Property\r\nEnd Class\r\n"
			+ "Dim b\r\nSet b = Nothing\r\nSet b = New Box\r\nResponse.Write b.Size");
		Assert.Contains("Response.Write(b.Size);", page);
		// Nothing before the class does not make the variable late-bound.
		Assert.Contains("Box b = null;", page);
	}

	[Fact]
	public void AdoObjectWithoutProviderLibraryIsCreatedLateBound()
	{
		// With the default provider choice (0), an ADODB object keeps its Server.CreateObject call
		// instead of getting a typed new.
		string page = ConvertPage("Dim conn\r\nSet conn = Server.CreateObject(\"ADODB.Connection\")\r\nconn.Open \"dsn\"");
		Assert.Contains("conn = Server.CreateObject(\"ADODB.Connection\");", page);
		Assert.DoesNotContain("Not Upgraded", page);
	}

	[Fact]
	public void PassesTypeUndeclaredNamesParametersAndSelectors()
	{
		// u is used before any Dim, Later is called before its definition, and sel is never
		// assigned; the passes must still give all three a type.
		string page = ConvertPage("u = 5\r\nResponse.Write Later(u)\r\nFunction Later(k)\r\n  Later = k * 2\r\nEnd Function\r\n"
			+ "Select Case sel\r\nCase \"a\", \"b\"\r\n  Response.Write 1\r\nEnd Select");
		Assert.Contains("int u = 0;", page);
		Assert.Contains("int Later(int k)", page);
		Assert.Contains("string sel = \"\";", page);
		// Because sel is compared with string cases it becomes a string, and the Case list becomes
		// an || chain of equality tests.
		Assert.Contains("if (sel == \"a\" || sel == \"b\")", page);
	}

	[Fact]
	public void ScriptFunctionsKeepTheirMeaning()
	{
		string folder = Path.Combine(Path.GetTempPath(), "cs-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "page.asp"), "<%\r\nFunction Check()\r\n  Dim s, big\r\n  s = \"abcabc\"\r\n"
			+ "  big = 3000000000\r\n  Check = Join(Array(\"x\", \"y\")) & \"|\" & (InStrRev(s, \"b\", -1) = InStrRev(s, \"b\"))"
			+ " & \"|\" & Fix(7 / 2) & \"|\" & (Chr(65) + Chr(66)) & \"|\" & big\r\nEnd Function\r\n%>\r\n");
		// This test writes its own page because it needs code-behind output with aspNet20 set,
		// which ConvertPage does not give.
		string output = ConvertRun.Run(folder, csharp: true, codeBehind: true, aspNet20: true);
		var result = ConvertRun.Compile("csc", output, "", Path.Combine(output, "page.aspx.cs"));
		Assert.True(result.Item1 == 0, result.Item2);
		// The class is found under the namespace that ConvertRun sets, Sample, with a name built
		// from the page file name.
		Type page = System.Reflection.Assembly.Load(File.ReadAllBytes(Path.Combine(output, "page.dll"))).GetType("Sample.page_aspx_cs");
		// Each piece checks one meaning: Join uses a space, giving "x y"; InStrRev with start -1
		// matches the default, giving True; Fix(7 / 2) drops the .5, giving 3; + on two Chr
		// results joins them into "AB"; and 3000000000 survives past the int range.
		Assert.Equal("x y|True|3|AB|3000000000", page.GetMethod("Check").Invoke(Activator.CreateInstance(page), null));
	}

	/// <summary>Converts one script block, as page.asp of a new folder, to inline C#; gives page.aspx.</summary>
	static string ConvertPage(string script)
	{
		// Each call gets a GUID-named folder, so pages written by different tests never collide.
		string folder = Path.Combine(Path.GetTempPath(), "cs-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "page.asp"), "<%\r\n" + script + "\r\n%>\r\n");
		return File.ReadAllText(Path.Combine(ConvertRun.Run(folder, csharp: true), "page.aspx"));
	}
}
