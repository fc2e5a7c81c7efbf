using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

/// <summary>
/// Runs the convert dialog the way MainForm.StartConversion sets it up, then presses Convert (or
/// Report) and waits for its worker thread. Tests begin behind the trial check: they start from the
/// state that a passed check leaves (PageProcessor.DebugMode set, TrialState 100).
/// </summary>
public static class ConvertRun
{
	public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
	public static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
	public static readonly string BrowserLog = Path.Combine(Path.GetTempPath(), "iexplore-" + Guid.NewGuid().ToString("N") + ".log");

	static ConvertRun()
	{
		Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
		Environment.SetEnvironmentVariable("IEXPLORE_LOG", BrowserLog);
		// A registry folder of the run's own, set before anything reads the registry (Mono reads it once).
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-" + Guid.NewGuid().ToString("N")));
	}

	/// <summary>A fresh copy of a sample under tests/data, so that every run starts from the same files.</summary>
	public static string Sample(string name)
	{
		string target = Path.Combine(Path.GetTempPath(), "asp-" + Guid.NewGuid().ToString("N"), name);
		Copy(Path.Combine(Data, name), target);
		return target;
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from))
			Copy(d, Path.Combine(to, Path.GetFileName(d)));
	}

	/// <summary>Converts (or reports on) a folder or a page; returns the output folder.</summary>
	public static string Run(string source, bool reportOnly = false, bool csharp = false, bool codeBehind = false,
		bool aspNet20 = false, int provider = 0, bool xhtml = false, string output = null)
	{
		PageProcessor.DebugMode = true;
		ConvertForm form = new ConvertForm();
		form.ReportOnly = reportOnly;
		form.ProviderMode = provider;
		form.SourcePath = source;
		form.EmbedClasses = codeBehind;
		form.Namespace = "Sample";
		form.IsLicensed = aspNet20;
		form.UseMemoryStream = xhtml;
		form.UseCSharp = csharp;
		if (output != null)
			Field(form, "outputPathBox").GetType().GetProperty("Text").SetValue(Field(form, "outputPathBox"), output);
		output = (string)Field(form, "outputPathBox").GetType().GetProperty("Text").GetValue(Field(form, "outputPathBox"));
		typeof(ConvertForm).GetMethod("OnConvertClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
		Thread worker = (Thread)Field(form, "workerThread");
		if (worker != null && !worker.Join(TimeSpan.FromMinutes(2)))
			throw new TimeoutException("conversion did not finish");
		return output;
	}

	static object Field(object o, string name)
	{
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>
	/// Compiles converted code as ASP.NET would, with the SDK's own compiler ("csc" or "vbc") against
	/// the net48 reference assemblies and the two libraries; gives the exit code and what the
	/// compiler printed.
	/// </summary>
	public static Tuple<int, string> Compile(string compiler, string output, string options, params string[] sources)
	{
		string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
		if (dotnet == null || !File.Exists(dotnet)) dotnet = "dotnet";
		// "dotnet --list-sdks" lines read "10.0.401 [/usr/share/dotnet/sdk]"; the newest is last.
		string sdk = Execute(dotnet, "--list-sdks").Item2.Trim().Split('\n').Last().Trim();
		string dll = Path.Combine(sdk.Substring(sdk.IndexOf('[') + 1).TrimEnd(']'), sdk.Substring(0, sdk.IndexOf(' ')), "Roslyn", "bincore", compiler + ".dll");
		string nuget = Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
		string refs = Path.Combine(nuget, "microsoft.netframework.referenceassemblies.net48", "1.0.3", "build", ".NETFramework", "v4.8");
		string args = "\"" + dll + "\" -nologo -noconfig -nostdlib -target:library -out:\"" + Path.Combine(output, "page.dll") + "\" " + options;
		if (compiler == "vbc")
			args += " -sdkpath:\"" + refs + "\"";
		foreach (string r in new[] { "mscorlib", "System", "System.Data", "System.Drawing", "System.Web", "System.Xml", "Microsoft.VisualBasic" })
			args += " -r:\"" + Path.Combine(refs, r + ".dll") + "\"";
		foreach (string lib in new[] { "pellatia.mswc.dll", "pellatia.scripting.dll" })
			args += " -r:\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lib) + "\"";
		foreach (string source in sources)
			args += " \"" + source + "\"";
		return Execute(dotnet, args);
	}

	static Tuple<int, string> Execute(string file, string args)
	{
		var start = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
		using (Process p = Process.Start(start))
		{
			string text = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			p.WaitForExit();
			return Tuple.Create(p.ExitCode, text);
		}
	}
}
