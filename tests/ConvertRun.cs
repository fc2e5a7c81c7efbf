using System;
using System.IO;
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
}
