using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A request for one page of a site folder, so that HttpContext.Current maps paths as ASP.NET does.</summary>
public class PageRequest : SimpleWorkerRequest
{
	readonly string page, root;
	public PageRequest(string root, string page, TextWriter output) : base(page.TrimStart('/'), "", output) { this.root = root; this.page = page; }
	public override string GetFilePath() { return page; }
	public override string GetUriPath() { return page; }
	public override string GetPathInfo() { return ""; }
	public override string GetFilePathTranslated() { return Path.Combine(root, page.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)); }
}

/// <summary>One site root for the whole run (the libraries map their data files once, statically).</summary>
public static class WebHost
{
	public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"))).FullName;
	static WebHost()
	{
		AppDomain.CurrentDomain.SetData(".appPath", Root + Path.DirectorySeparatorChar);
		AppDomain.CurrentDomain.SetData(".appVPath", "/");
	}

	/// <summary>Makes HttpContext.Current a request for the given page; returns the writer that receives its output.</summary>
	public static StringWriter Open(string page)
	{
		var output = new StringWriter();
		HttpContext.Current = new HttpContext(new PageRequest(Root, page, output));
		return output;
	}

	public static string File(string name, string text)
	{
		string path = Path.Combine(Root, name.Replace('/', Path.DirectorySeparatorChar));
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		System.IO.File.WriteAllText(path, text);
		return path;
	}

	public static string Flush(StringWriter output)
	{
		HttpContext.Current.Response.Flush();
		return output.ToString();
	}
}
