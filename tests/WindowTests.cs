using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The window as MainForm.Main starts it (without Application.Run): the IIS tree from the stand-in,
/// the file tree and list, the options reaching the convert dialog, Help and About. A modal box
/// blocks the test thread, so a timer hands each dialog on (and closes it). This machine has no
/// trial record, so the window is 'Expired'.
/// </summary>
public class WindowTests
{
	// stubs/iis-site writes the site key into the run's registry folder (see ConvertRun) before
	// MainForm's static constructor reads it. "/images" shares its name with a folder of the site.
	static readonly string Site = WriteSiteKey();

	static string WriteSiteKey()
	{
		string site = ConvertRun.Sample("site");
		Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(ConvertRun.Stubs, "iis-site") + "\" \"" + site + "\" \"/images=" + Path.Combine(site, "inc") + "\" \"/lib=" + Path.Combine(site, "inc") + "\"") { UseShellExecute = false }).WaitForExit();
		return site;
	}

	[Fact]
	public void WindowListsSitesAndFilesAndHandsItsOptionsToTheDialog()
	{
		MainForm m = new MainForm();
		m.Show();
		Application.DoEvents();
		try
		{
			Assert.Equal(" Expired", m.StatusPanelRight.Text);
			Assert.False(m.FileConvertItem.Visible || m.ConvertItem.Visible || m.IisConvertItem.Visible);

			ListView list = (ListView)Field(m, "fileList");
			TreeNode web = ((TreeView)Field(m, "iisTree")).Nodes[0].Nodes[0];
			Assert.Equal("Default Web Site", web.Text);
			Assert.Equal(Path.Combine(Site, "inc"), ((TypeLibEntry)web).ListItems["/images"]);
			web.Nodes.Cast<TreeNode>().Single(n => n.Text == "lib").Expand();
			Assert.Contains("footer.inc", Names(list));

			// File tab: from "/" down to the site, double-clicking each folder in the list.
			((TabControl)Field(m, "leftTabs")).SelectedIndex = 1;
			TreeView files = (TreeView)Field(m, "fileTree");
			files.SelectedNode = files.Nodes[0].Nodes[0];
			foreach (string part in Site.Split('/').Where(p => p.Length > 0))
			{
				Select(list, part);
				Call(m, "OnListDoubleClick");
			}
			Assert.Equal(Site, ((Label)Field(m, "physicalPathLabel")).Text);
			foreach (string name in new[] { "style.css", "default.asp", "global.asa", "inc" })
			{
				Select(list, name);
				Call(m, "OnListMenuPopup");
				Assert.Equal(name != "style.css", m.ConvertItem.Enabled);
			}
			foreach (View view in new[] { View.LargeIcon, View.SmallIcon, View.List, View.Details })
			{
				Call(m, "OnView" + view.ToString().Replace("Icon", "Icons"));
				Assert.Equal(view, list.View);
			}

			Select(list, "default.asp");
			foreach (string option in new[] { "csharpRadio", "codeBehindRadio", "asp11Radio", "adoOracleRadio" })
				((RadioButton)Field(m, option)).Checked = true;
			((CheckBox)Field(m, "xhtmlCheck")).Checked = true;
			var settings = new Dictionary<string, object>();
			WithDialogs(() => Call(m, "StartConversion", false), d =>
			{
				foreach (string f in new[] { "providerMode", "useCSharp", "embedClasses", "isLicensed", "useMemoryStream", "sourcePath", "reportOnly" })
					settings[f] = Field(d, f);
				d.Close();
			});
			Assert.Equal(new object[] { 3, true, true, false, true, Path.Combine(Site, "default.asp"), true }, settings.Values.ToArray());
			// Report from the dialog: its worker hands the finish to the UI thread, which opens the
			// report and closes the dialog (the timer closes it after 30 s otherwise).
			Control.CheckForIllegalCrossThreadCalls = true;
			int ticks = 0;
			WithDialogs(() => Call(m, "StartConversion", true), d => { if (ticks++ == 0) Call(d, "OnConvertClick"); else if (ticks == 100) d.Close(); });
			Control.CheckForIllegalCrossThreadCalls = false;
			Assert.True(ticks < 100);
			Assert.Contains("asp2aspx.htm", File.ReadAllText(ConvertRun.BrowserLog));

			// Help: the help file is not shipped (its error box); the online page goes to the browser stand-in.
			Assert.Equal(new[] { "Error" }, WithDialogs(() => Call(m, "OnDocument")));
			Call(m, "OnOnlineHelp");
			for (int i = 0; i < 50 && !(File.Exists(ConvertRun.BrowserLog) && File.ReadAllText(ConvertRun.BrowserLog).Contains("http")); i++)
				System.Threading.Thread.Sleep(100);
			Assert.Contains("http", File.ReadAllText(ConvertRun.BrowserLog));
			// About closes on a click and gives the window back.
			Assert.Equal(new[] { "ASP to ASP.NET" }, WithDialogs(() => Call(m, "OnAbout"), d => Call(d, "AboutDlg_Click")));
			Assert.True(m.Enabled);
		}
		finally
		{
			m.Dispose();
			// Back to the state that the other tests begin from (a passed trial check).
			TrialLicense.TrialState = 100;
			PageProcessor.DebugMode = true;
		}
	}

	[Fact]
	public void RootDriveKeepsItsNodeWhenMyComputerIsCollapsedAndExpanded()
	{
		PathPicker picker = new PathPicker();
		picker.Show();
		MainForm m = new MainForm();
		m.Show();
		((TabControl)Field(m, "leftTabs")).SelectedIndex = 1;
		Application.DoEvents();
		try
		{
			foreach (TreeView tree in new[] { (TreeView)Field(picker, "folderView"), (TreeView)Field(m, "fileTree") })
			{
				TreeNode computer = tree.Nodes[0];
				Assert.Empty(WithDialogs(() => { computer.Collapse(); computer.Expand(); }));
				Assert.Equal(Environment.GetLogicalDrives().Length, computer.Nodes.Count);
				Assert.DoesNotContain("", computer.Nodes.Cast<TreeNode>().Select(n => n.Text));
			}
		}
		finally
		{
			picker.Dispose();
			m.Dispose();
			TrialLicense.TrialState = 100;
			PageProcessor.DebugMode = true;
		}
	}

	[Fact]
	public void SourceFolderIsRefusedAsOutputFolder()
	{
		string site = ConvertRun.Sample("report");
		ConvertForm form = new ConvertForm();
		form.ReportOnly = false;
		form.SourcePath = site;
		((TextBox)Field(form, "outputPathBox")).Text = site;
		Assert.Equal(new[] { "Warning" }, WithDialogs(() => Call(form, "OnConvertClick")));
		Assert.Null(Field(form, "workerThread"));
		form.Dispose();
	}

	/// <summary>Runs open; a timer hands each modal dialog it shows to onDialog (by default closes
	/// it) and gathers their captions.</summary>
	static List<string> WithDialogs(Action open, Action<Form> onDialog = null)
	{
		var seen = new List<string>();
		var timer = new Timer { Interval = 300 };
		timer.Tick += (s, e) =>
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
			{
				seen.Add(f.Text);
				(onDialog ?? (d => d.Close()))(f);
			}
		};
		timer.Start();
		try { open(); }
		finally { timer.Dispose(); }
		return seen;
	}

	static void Select(ListView list, string text)
	{
		list.Items.Cast<ListViewItem>().First(i => i.Text == text).Selected = true;
	}

	static string[] Names(ListView list)
	{
		return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
	}

	static object Field(object o, string name)
	{
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>Calls a private method; an event handler gets (o, EventArgs.Empty).</summary>
	static void Call(object o, string name, params object[] args)
	{
		MethodInfo method = o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
		method.Invoke(o, args.Length == 0 && method.GetParameters().Length == 2 ? new object[] { o, EventArgs.Empty } : args);
	}
}
