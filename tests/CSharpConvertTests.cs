using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class CSharpConvertTests
{
	[Fact]
	public void ConvertsASiteToCSharp()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("site"), csharp: true);
		string page = File.ReadAllText(Path.Combine(output, "default.aspx"));
		Assert.Contains("<%@ Page language=\"c#\"", page);
		// What the first passes gather: declarations with their inferred types, procedures, object types.
		Assert.Contains("int x = 0;", page);
		Assert.Contains("int Twice(int n)", page);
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
		string refs = ReferenceAssemblies();
		string args = "\"" + Csc() + "\" -nologo -noconfig -nostdlib -target:library -out:\"" + Path.Combine(output, "page.dll") + "\"";
		foreach (string r in new[] { "mscorlib", "System", "System.Data", "System.Drawing", "System.Web", "System.Xml", "Microsoft.VisualBasic" })
			args += " -r:\"" + Path.Combine(refs, r + ".dll") + "\"";
		foreach (string lib in new[] { "pellatia.mswc.dll", "pellatia.scripting.dll" })
			args += " -r:\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lib) + "\"";
		foreach (string page in Directory.GetFiles(output, "*.aspx.cs"))
			args += " \"" + page + "\"";
		int exitCode;
		string log = Execute(Dotnet(), args, out exitCode);
		Assert.True(exitCode == 0, log);
	}

	// Rules on the C# side.

	[Fact]
	public void ArrayElementGetsTheValueWholeArrayTheCast()
	{
		string page = ConvertPage("Dim arr(3), i\r\nFor i = 0 To 3\r\n  arr(i) = i * 2\r\nNext\r\narr = Session(\"list\")"
			+ "\r\nDim parts\r\nparts = Split(\"a,b\", \",\")\r\nparts(0) = Trim(parts(1))");
		Assert.Contains("arr[i] = i * 2;", page);
		Assert.Contains("arr = ((object[])Session[\"list\"]);", page);
		// An element assigned in the fourth pass leaves the array the type Split gave it.
		Assert.Contains("string[] parts = null;", page);
	}

	[Fact]
	public void ScriptClassPropertyIsReadWithoutACall()
	{
		string page = ConvertPage("Class Box\r\n  Private m\r\n  Public Property Get Size()\r\n    Size = m\r\n  End Property\r\nEnd Class\r\n"
			+ "Dim b\r\nSet b = Nothing\r\nSet b = New Box\r\nResponse.Write b.Size");
		Assert.Contains("Response.Write(b.Size);", page);
		// Nothing before the class does not make the variable late-bound.
		Assert.Contains("Box b = null;", page);
	}

	[Fact]
	public void AdoObjectWithoutProviderLibraryIsCreatedLateBound()
	{
		string page = ConvertPage("Dim conn\r\nSet conn = Server.CreateObject(\"ADODB.Connection\")\r\nconn.Open \"dsn\"");
		Assert.Contains("conn = Server.CreateObject(\"ADODB.Connection\");", page);
		Assert.DoesNotContain("Not Upgraded", page);
	}

	[Fact]
	public void PassesTypeUndeclaredNamesParametersAndSelectors()
	{
		string page = ConvertPage("u = 5\r\nResponse.Write Later(u)\r\nFunction Later(k)\r\n  Later = k * 2\r\nEnd Function\r\n"
			+ "Select Case sel\r\nCase \"a\", \"b\"\r\n  Response.Write 1\r\nEnd Select");
		Assert.Contains("int u = 0;", page);
		Assert.Contains("int Later(int k)", page);
		Assert.Contains("string sel = \"\";", page);
		Assert.Contains("if (sel == \"a\" || sel == \"b\")", page);
	}

	/// <summary>Converts one script block, as page.asp of a new folder, to inline C#; gives page.aspx.</summary>
	static string ConvertPage(string script)
	{
		string folder = Path.Combine(Path.GetTempPath(), "cs-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "page.asp"), "<%\r\n" + script + "\r\n%>\r\n");
		return File.ReadAllText(Path.Combine(ConvertRun.Run(folder, csharp: true), "page.aspx"));
	}

	static string Dotnet()
	{
		string host = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
		return host != null && File.Exists(host) ? host : "dotnet";
	}

	/// <summary>The newest SDK's compiler; "dotnet --list-sdks" lines read "10.0.401 [/usr/share/dotnet/sdk]".</summary>
	static string Csc()
	{
		int exitCode;
		string last = Execute(Dotnet(), "--list-sdks", out exitCode).Trim().Split('\n').Last().Trim();
		int bracket = last.IndexOf(" [");
		return Path.Combine(last.Substring(bracket + 2, last.Length - bracket - 3), last.Substring(0, bracket), "Roslyn", "bincore", "csc.dll");
	}

	static string ReferenceAssemblies()
	{
		string packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
		string package = Directory.GetDirectories(Path.Combine(packages, "microsoft.netframework.referenceassemblies.net48")).Max();
		return Path.Combine(package, "build", ".NETFramework", "v4.8");
	}

	static string Execute(string file, string args, out int exitCode)
	{
		ProcessStartInfo start = new ProcessStartInfo(file, args);
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		using (Process p = Process.Start(start))
		{
			string text = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			p.WaitForExit();
			exitCode = p.ExitCode;
			return text;
		}
	}
}
