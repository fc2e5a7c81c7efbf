/*
 * A dialog that takes a source path and options from its caller, lets the user pick an output
 * folder, and runs the conversion on a worker thread. The caller sets properties such as
 * SourcePath, ReportOnly, EmbedClasses and Namespace after construction, because their setters
 * touch controls built by InitializeComponent. OnConvertClick checks and normalizes the output
 * path, copies every option into static BuildContext and ConversionHelpers fields, calls
 * BuildContext.Initialize, and then starts RunConversion. The worker converts a top-level
 * global.asa first, then a folder tree or a single page, and writes the report. It then hands
 * OnConversionFinished and StopAndClose to the UI thread, and StopAndClose resets BuildContext
 * before closing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

public class ConvertForm : System.Windows.Forms.Form {
    private System.Windows.Forms.Panel outerPanel;
    private System.Windows.Forms.Panel innerPanel;
    private System.Windows.Forms.GroupBox mainGroup;
    private System.Windows.Forms.Panel namespaceRowPanel;
    private System.Windows.Forms.Panel outputPanel;
    private System.Windows.Forms.Panel sourcePanel;
    private System.Windows.Forms.TextBox outputPathBox;
    private System.Windows.Forms.Button browseButton;
    private System.Windows.Forms.Label outputCaption;
    private System.Windows.Forms.Panel bottomPanel;
    private System.Windows.Forms.Panel statusPanel;
    private System.Windows.Forms.Label statusCaption;
    private System.Windows.Forms.Panel progressPanel;
    private System.Windows.Forms.Panel buttonPanel;
    private System.Windows.Forms.Button convertButton;
    private System.Windows.Forms.Label sourcePathLabel;
	public System.Windows.Forms.ProgressBar progressBar;
    private System.Windows.Forms.Label sourceCaption;
	public System.Windows.Forms.Label statusLabel;
    private System.Windows.Forms.Label namespaceCaption;
    private System.Windows.Forms.Panel namespaceSpacer;
    public System.Windows.Forms.TextBox namespaceBox;
    private System.Windows.Forms.Button cancelButton;
	private Panel namespacePanel;
    private System.Windows.Forms.ToolTip toolTip;
	private System.ComponentModel.IContainer components;
	private PathPicker pathPicker;
	/// <summary>
	/// Set only by OnConvertClick, and cleared in StopAndClose after an abort is tried.
	/// </summary>
	private Thread workerThread;
	/// <summary>
	/// Copied from the text box on the UI thread so the worker never reads the control;
	/// OnConvertClick makes it absolute and ending in a separator unless in report-only mode.
	/// </summary>
	private String outputPath;
	/// <summary>
	/// Starts as a copy of SourcePath; RunConversion makes it absolute when it is a directory, and
	/// ConvertFolder uses it as the prefix to swap for outputPath.
	/// </summary>
	private String sourceRoot;
	private int providerMode;
	private bool isLicensed;
	private bool useCSharp;
	private bool embedClasses;
	private bool useMemoryStream;
	private String sourcePath;
	private bool reportOnly;
	 
	public ConvertForm()
	{
		pathPicker=null;
		workerThread=null;
		outputPath=null;
		sourceRoot=null;
		providerMode=0;
		isLicensed=false;
		useCSharp=false;
		embedClasses=false;
		useMemoryStream=false;
		sourcePath=null;
		reportOnly=false;
		InitializeComponent();
	}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.outerPanel = new System.Windows.Forms.Panel();
			this.innerPanel = new System.Windows.Forms.Panel();
			this.mainGroup = new System.Windows.Forms.GroupBox();
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.statusPanel = new System.Windows.Forms.Panel();
			this.statusLabel = new System.Windows.Forms.Label();
			this.statusCaption = new System.Windows.Forms.Label();
			this.progressPanel = new System.Windows.Forms.Panel();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.convertButton = new System.Windows.Forms.Button();
			this.namespaceRowPanel = new System.Windows.Forms.Panel();
			this.namespacePanel = new System.Windows.Forms.Panel();
			this.namespaceBox = new System.Windows.Forms.TextBox();
			this.namespaceSpacer = new System.Windows.Forms.Panel();
			this.namespaceCaption = new System.Windows.Forms.Label();
			this.outputPanel = new System.Windows.Forms.Panel();
			this.outputPathBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.outputCaption = new System.Windows.Forms.Label();
			this.sourcePanel = new System.Windows.Forms.Panel();
			this.sourcePathLabel = new System.Windows.Forms.Label();
			this.sourceCaption = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.outerPanel.SuspendLayout();
			this.innerPanel.SuspendLayout();
			this.mainGroup.SuspendLayout();
			this.bottomPanel.SuspendLayout();
			this.statusPanel.SuspendLayout();
			this.progressPanel.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.namespaceRowPanel.SuspendLayout();
			this.namespacePanel.SuspendLayout();
			this.outputPanel.SuspendLayout();
			this.sourcePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.outerPanel.Controls.Add(this.innerPanel);
			this.outerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outerPanel.DockPadding.All = 1;
			this.outerPanel.Location = new System.Drawing.Point(0, 0);
			this.outerPanel.Name = "panel1";
			this.outerPanel.Size = new System.Drawing.Size(514, 314);
			this.outerPanel.TabIndex = 0;
			// 
			// panel4
			// 
			this.innerPanel.Controls.Add(this.mainGroup);
			this.innerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.innerPanel.Location = new System.Drawing.Point(1, 1);
			this.innerPanel.Name = "panel4";
			this.innerPanel.Size = new System.Drawing.Size(512, 312);
			this.innerPanel.TabIndex = 2;
			// 
			// groupBox1
			// 
			this.mainGroup.Controls.Add(this.bottomPanel);
			this.mainGroup.Controls.Add(this.namespaceRowPanel);
			this.mainGroup.Controls.Add(this.outputPanel);
			this.mainGroup.Controls.Add(this.sourcePanel);
			this.mainGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainGroup.Location = new System.Drawing.Point(0, 0);
			this.mainGroup.Name = "groupBox1";
			this.mainGroup.Size = new System.Drawing.Size(512, 312);
			this.mainGroup.TabIndex = 0;
			this.mainGroup.TabStop = false;
			// 
			// panel3
			// 
			this.bottomPanel.Controls.Add(this.statusPanel);
			this.bottomPanel.Controls.Add(this.progressPanel);
			this.bottomPanel.Controls.Add(this.buttonPanel);
			this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bottomPanel.Location = new System.Drawing.Point(3, 152);
			this.bottomPanel.Name = "panel3";
			this.bottomPanel.Size = new System.Drawing.Size(506, 157);
			this.bottomPanel.TabIndex = 7;
			// 
			// panel5
			// 
			this.statusPanel.Controls.Add(this.statusLabel);
			this.statusPanel.Controls.Add(this.statusCaption);
			this.statusPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusPanel.DockPadding.Bottom = 8;
			this.statusPanel.DockPadding.Left = 2;
			this.statusPanel.DockPadding.Right = 8;
			this.statusPanel.DockPadding.Top = 8;
			this.statusPanel.Location = new System.Drawing.Point(0, 0);
			this.statusPanel.Name = "panel5";
			this.statusPanel.Size = new System.Drawing.Size(506, 69);
			this.statusPanel.TabIndex = 0;
			// 
			// status
			// 
			this.statusLabel.BackColor = System.Drawing.SystemColors.Control;
			this.statusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusLabel.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.statusLabel.Location = new System.Drawing.Point(58, 8);
			this.statusLabel.Name = "status";
			this.statusLabel.Size = new System.Drawing.Size(440, 53);
			this.statusLabel.TabIndex = 2;
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.statusCaption.Dock = System.Windows.Forms.DockStyle.Left;
			this.statusCaption.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.statusCaption.Location = new System.Drawing.Point(2, 8);
			this.statusCaption.Name = "label5";
			this.statusCaption.Size = new System.Drawing.Size(56, 53);
			this.statusCaption.TabIndex = 0;
			this.statusCaption.Text = "Status:";
			this.statusCaption.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel11
			// 
			this.progressPanel.Controls.Add(this.progressBar);
			this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressPanel.DockPadding.All = 8;
			this.progressPanel.Location = new System.Drawing.Point(0, 69);
			this.progressPanel.Name = "panel11";
			this.progressPanel.Size = new System.Drawing.Size(506, 32);
			this.progressPanel.TabIndex = 1;
			// 
			// procBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.progressBar.Location = new System.Drawing.Point(8, 8);
			this.progressBar.Name = "procBar";
			this.progressBar.Size = new System.Drawing.Size(490, 16);
			this.progressBar.TabIndex = 2;
			// 
			// panel13
			// 
			this.buttonPanel.Controls.Add(this.cancelButton);
			this.buttonPanel.Controls.Add(this.convertButton);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.DockPadding.All = 8;
			this.buttonPanel.Location = new System.Drawing.Point(0, 101);
			this.buttonPanel.Name = "panel13";
			this.buttonPanel.Size = new System.Drawing.Size(506, 56);
			this.buttonPanel.TabIndex = 2;
			// 
			// buCancel
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cancelButton.Location = new System.Drawing.Point(408, 8);
			this.cancelButton.Name = "buCancel";
			this.cancelButton.Size = new System.Drawing.Size(80, 24);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.toolTip.SetToolTip(this.cancelButton, "Cancel the converting process");
			this.cancelButton.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// bnConvert
			// 
			this.convertButton.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.convertButton.Location = new System.Drawing.Point(296, 8);
			this.convertButton.Name = "bnConvert";
			this.convertButton.Size = new System.Drawing.Size(96, 24);
			this.convertButton.TabIndex = 4;
			this.convertButton.Text = "Migrate ASP";
			this.toolTip.SetToolTip(this.convertButton, "start to convert");
			this.convertButton.Click += new System.EventHandler(this.OnConvertClick);
			// 
			// panel2
			// 
			this.namespaceRowPanel.Controls.Add(this.namespacePanel);
			this.namespaceRowPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.namespaceRowPanel.DockPadding.Bottom = 8;
			this.namespaceRowPanel.DockPadding.Left = 2;
			this.namespaceRowPanel.DockPadding.Right = 8;
			this.namespaceRowPanel.DockPadding.Top = 8;
			this.namespaceRowPanel.Location = new System.Drawing.Point(3, 99);
			this.namespaceRowPanel.Name = "panel2";
			this.namespaceRowPanel.Size = new System.Drawing.Size(506, 53);
			this.namespaceRowPanel.TabIndex = 0;
			// 
			// panNp
			// 
			this.namespacePanel.Controls.Add(this.namespaceBox);
			this.namespacePanel.Controls.Add(this.namespaceSpacer);
			this.namespacePanel.Controls.Add(this.namespaceCaption);
			this.namespacePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.namespacePanel.DockPadding.Bottom = 8;
			this.namespacePanel.DockPadding.Right = 8;
			this.namespacePanel.DockPadding.Top = 8;
			this.namespacePanel.Enabled = false;
			this.namespacePanel.Location = new System.Drawing.Point(2, 5);
			this.namespacePanel.Name = "panNp";
			this.namespacePanel.Size = new System.Drawing.Size(496, 40);
			this.namespacePanel.TabIndex = 0;
			// 
			// txtAppName
			// 
			this.namespaceBox.AutoSize = false;
			this.namespaceBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.namespaceBox.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.namespaceBox.Location = new System.Drawing.Point(110, 8);
			this.namespaceBox.Name = "txtAppName";
			this.namespaceBox.Size = new System.Drawing.Size(322, 24);
			this.namespaceBox.TabIndex = 2;
			this.namespaceBox.Text = "";
			this.toolTip.SetToolTip(this.namespaceBox, "the namespace for Code-Behind file");
			// 
			// panel10
			// 
			this.namespaceSpacer.Dock = System.Windows.Forms.DockStyle.Right;
			this.namespaceSpacer.Location = new System.Drawing.Point(432, 8);
			this.namespaceSpacer.Name = "panel10";
			this.namespaceSpacer.Size = new System.Drawing.Size(56, 24);
			this.namespaceSpacer.TabIndex = 1;
			// 
			// label2
			// 
			this.namespaceCaption.Dock = System.Windows.Forms.DockStyle.Left;
			this.namespaceCaption.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.namespaceCaption.Location = new System.Drawing.Point(0, 8);
			this.namespaceCaption.Name = "label2";
			this.namespaceCaption.Size = new System.Drawing.Size(110, 24);
			this.namespaceCaption.TabIndex = 0;
			this.namespaceCaption.Text = "Namespace:";
			this.namespaceCaption.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panASPX
			// 
			this.outputPanel.Controls.Add(this.outputPathBox);
			this.outputPanel.Controls.Add(this.browseButton);
			this.outputPanel.Controls.Add(this.outputCaption);
			this.outputPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.outputPanel.DockPadding.Bottom = 8;
			this.outputPanel.DockPadding.Left = 2;
			this.outputPanel.DockPadding.Right = 8;
			this.outputPanel.DockPadding.Top = 8;
			this.outputPanel.Location = new System.Drawing.Point(3, 59);
			this.outputPanel.Name = "panASPX";
			this.outputPanel.Size = new System.Drawing.Size(506, 40);
			this.outputPanel.TabIndex = 4;
			// 
			// aspxPath
			// 
			this.outputPathBox.AutoSize = false;
			this.outputPathBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outputPathBox.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.outputPathBox.Location = new System.Drawing.Point(112, 8);
			this.outputPathBox.Name = "aspxPath";
			this.outputPathBox.Size = new System.Drawing.Size(322, 24);
			this.outputPathBox.TabIndex = 0;
			this.outputPathBox.Text = "";
			this.toolTip.SetToolTip(this.outputPathBox, "The output directory");
			this.outputPathBox.WordWrap = false;
			// 
			// bnBrowse
			// 
			this.browseButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.browseButton.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.browseButton.Location = new System.Drawing.Point(434, 8);
			this.browseButton.Name = "bnBrowse";
			this.browseButton.Size = new System.Drawing.Size(64, 24);
			this.browseButton.TabIndex = 1;
			this.browseButton.Text = "Browse";
			this.browseButton.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// label4
			// 
			this.outputCaption.Dock = System.Windows.Forms.DockStyle.Left;
			this.outputCaption.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.outputCaption.Location = new System.Drawing.Point(2, 8);
			this.outputCaption.Name = "label4";
			this.outputCaption.Size = new System.Drawing.Size(110, 24);
			this.outputCaption.TabIndex = 5;
			this.outputCaption.Text = "Output Directory:";
			this.outputCaption.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel9
			// 
			this.sourcePanel.Controls.Add(this.sourcePathLabel);
			this.sourcePanel.Controls.Add(this.sourceCaption);
			this.sourcePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.sourcePanel.DockPadding.Bottom = 8;
			this.sourcePanel.DockPadding.Left = 2;
			this.sourcePanel.DockPadding.Right = 8;
			this.sourcePanel.DockPadding.Top = 8;
			this.sourcePanel.Location = new System.Drawing.Point(3, 19);
			this.sourcePanel.Name = "panel9";
			this.sourcePanel.Size = new System.Drawing.Size(506, 40);
			this.sourcePanel.TabIndex = 6;
			// 
			// aspPath
			// 
			this.sourcePathLabel.BackColor = System.Drawing.SystemColors.Control;
			this.sourcePathLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sourcePathLabel.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sourcePathLabel.Location = new System.Drawing.Point(112, 8);
			this.sourcePathLabel.Name = "aspPath";
			this.sourcePathLabel.Size = new System.Drawing.Size(386, 24);
			this.sourcePathLabel.TabIndex = 1;
			this.sourcePathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.sourcePathLabel, "ASP Path");
			// 
			// label1
			// 
			this.sourceCaption.Dock = System.Windows.Forms.DockStyle.Left;
			this.sourceCaption.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sourceCaption.Location = new System.Drawing.Point(2, 8);
			this.sourceCaption.Name = "label1";
			this.sourceCaption.Size = new System.Drawing.Size(110, 24);
			this.sourceCaption.TabIndex = 2;
			this.sourceCaption.Text = "ASP Path:";
			this.sourceCaption.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ConvertFrm
			// 
			this.AcceptButton = this.convertButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(8, 16);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(514, 314);
			this.Controls.Add(this.outerPanel);
			this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConvertFrm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ASP2ASPX ";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.outerPanel.ResumeLayout(false);
			this.innerPanel.ResumeLayout(false);
			this.mainGroup.ResumeLayout(false);
			this.bottomPanel.ResumeLayout(false);
			this.statusPanel.ResumeLayout(false);
			this.progressPanel.ResumeLayout(false);
			this.buttonPanel.ResumeLayout(false);
			this.namespaceRowPanel.ResumeLayout(false);
			this.namespacePanel.ResumeLayout(false);
			this.outputPanel.ResumeLayout(false);
			this.sourcePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private void OnBrowseClick(object sender,System.EventArgs e)
		{	
			// The picker is created on first use and reused by later clicks.
			if(pathPicker==null)
			{
				pathPicker=new PathPicker();
			}

			String picked=pathPicker.SelectFolder(this);
			// A null or empty result means nothing was chosen, so the current text stays.
			if(picked==null || picked.Length==0)
			{
				return;
			}
			// If the picked path is a file, its containing folder becomes the output directory.
			if(File.Exists(picked))
			{
				outputPathBox.Text=Path.GetDirectoryName(picked);
			}
			else
			{
				outputPathBox.Text=Path.GetFullPath(picked);
			}
		
		}
		private void OnCloseClick(object sender,System.EventArgs e)
		{
			this.Dispose(true);
		}
		private void OpenReport()
		{
			Process process=new System.Diagnostics.Process();
			process.EnableRaisingEvents=false;
			process.StartInfo.FileName="iexplore";

			// LogPath is joined to the file name with no separator, so it must already end in one.
			String reportFile=ConversionHelpers.LogPath;
			reportFile=reportFile+"asp2aspx.htm";
			process.StartInfo.Arguments=reportFile;

			process.Start();
		}
		private void StopAndClose()
		{
			try
			{
				// The abort sits in its own empty catch so that a failure there cannot stop the
				// reset and Close in the finally block.
				try
				{
					if(workerThread!=null)
					{
						workerThread.Abort();
					} 
				}
				catch
				{
				}
			}
			finally
			{
				workerThread=null;
				try
				{
					// BuildContext is static, so it is reset here to keep state from this run out
					// of the next dialog.
					BuildContext.Reset();
				}
				catch
				{
				}
				base.Close();
			}
		
	
		}
	 
		private void OnConvertClick(object sender,System.EventArgs e)
		{
			// Disabling the button blocks a second start; each validation failure below turns it
			// back on before returning.
			convertButton.Enabled=false;
		  
			outputPath=outputPathBox.Text;
			if(!reportOnly)
			{
				if(outputPath.Trim().Length==0)
				{
					MessageBox.Show("Please specify an output path for the generated ASP.NET","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
					convertButton.Enabled=true;
					return;
				}

				// The folder is created before GetFullPath and the separator check, so a new path
				// is accepted.
				if(!Directory.Exists(outputPath))
				{
					Directory.CreateDirectory(outputPath);
				}
				outputPath=Path.GetFullPath(outputPath);

				// Targets are later built by plain concatenation, such as outputPath plus a file
				// name, so the trailing separator is required.
				if(!outputPath.EndsWith(new String(Path.DirectorySeparatorChar,1)))
				{
					outputPath=outputPath+Path.DirectorySeparatorChar;
				}

				// Compares the folders case-insensitively with one trailing separator each, so
				// C:\site\ as source and C:\Site as output are rejected as the same folder.
				if((sourcePath.TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar).ToLower().Equals(outputPath.ToLower()))
				{
					MessageBox.Show("In order to avoid rewriting the original INCLUDED and HTML files, \n the ASP.NET directory (output) must be the different from the \nASP file directory.","Warning",MessageBoxButtons.OK,MessageBoxIcon.Error);
					convertButton.Enabled=true;
					return;
				}
			}

		 
			// The report-only flag travels as BuildContext.LicenseValid; when true, embedding is
			// turned off below, and ConvertFolder and the reference copy skip non-page files.
			BuildContext.LicenseValid=reportOnly;
			BuildContext.CurrentProgress=this;
			ConversionHelpers.ProviderMode=providerMode;
			ConversionHelpers.UseXmlFallback=0;
			BuildContext.CurrentProgress=this;
			BuildContext.IsLicensed=isLicensed;
			BuildContext.EmbedClasses=embedClasses;
			BuildContext.UseCSharp=useCSharp;
			BuildContext.UseMemoryStream=useMemoryStream;
		
			
			if(BuildContext.LicenseValid)
			{
				BuildContext.EmbedClasses=false;
			}
			// The namespace text is handed over through BuildContext.LicenseKey.
			BuildContext.LicenseKey=namespaceBox.Text;
		 
			this.Cursor=Cursors.WaitCursor;
			try
			{
				// Initialize runs on the UI thread before the worker starts, so the worker sees
				// prepared static state; a failure here or in Start is shown and no thread runs.
				BuildContext.Initialize();
				ThreadStart start=new ThreadStart(RunConversion);
				workerThread=new Thread(start);
				workerThread.Start();
			  
			}
			catch(System.Exception ex)
			{
					MessageBox.Show(ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				
			}

			
		}

		public int ProviderMode
		{
			set{providerMode=value;}
		}
		public bool IsLicensed
		{
			set{isLicensed=value;}
		}
		public bool UseCSharp
		{
			set{useCSharp=value;}
		}
		public bool ReportOnly
		{
			set
			{
				reportOnly=value;
				// Report-only mode locks the output and namespace inputs, since OnConvertClick
				// then skips output path checks.
				if(reportOnly)
				{
					outputPanel.Enabled=false;
					namespacePanel.Enabled=false;
					convertButton.Text="Report";
				}
				else
				{
					outputPanel.Enabled=true;
					namespacePanel.Enabled=true;
				}
			}
		}
		public bool EmbedClasses
		{
			set{embedClasses=value;}

		}

		public bool UseMemoryStream
		{
			set{useMemoryStream=value;}
		}

		public String Namespace
		{
			set
			{
				 // Only enables the namespace input if EmbedClasses was set first, so the order of
				 // the two setters matters.
				 if(embedClasses)
				 {
					 namespacePanel.Enabled=true;

				 }
				// Null values and names containing a colon, space or dot are ignored and leave the
				// box unchanged; MyApp is accepted, My.App is not.
				if(value==null)
				{
					return;
				}
				
				if(value.IndexOf(":")!=-1)
				{
					return;
				}
				if(value.IndexOf(" ")!=-1)
				{
					return;
				}
				if(value.IndexOf(".")!=-1)
				{
					return;
				}
				namespaceBox.Text=value; 
			}
		}

		public String SourcePath
		{
			get
			{
				return sourcePath;
			}
			set
			{
				sourcePath=value;
		
				sourcePathLabel.Text=sourcePath;
				sourceRoot=sourcePath;
				// This default covers a path that is neither an existing directory nor an existing
				// file.
				String folder=Path.GetDirectoryName(sourcePath);
				if(Directory.Exists(sourcePath))
				{
					folder=sourcePath;
				}
				else if(File.Exists(sourcePath))
				{
					folder=Path.GetDirectoryName(sourcePath);
				}

				String check=folder;
				// A trailing separator is cut so the suffix attaches to the folder name: C:\site\
				// or C:\site\a.asp both give C:\site.net.
				if(check.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					folder=folder.Substring(0,folder.Length-1);
				} 
				outputPathBox.Text=folder+".net";
			}
		}

		

		private void RunConversion()
		{
		  
			try
			{
				BuildContext.ProjectPath=outputPath;
				if(Directory.Exists(sourceRoot))
				{
					sourceRoot=Path.GetFullPath(sourceRoot);
					// BuildContext.OutputPath gets the absolute source folder, while the
					// destination was stored in ProjectPath above.
					BuildContext.OutputPath=sourceRoot;
					 

					String[] asaFiles=Directory.GetFiles(sourceRoot,"*.asa");
					if(asaFiles!=null && asaFiles.Length>0)
					{
						
						String globalFile=null;
						// Only the first file in the top folder whose name is exactly global.asa,
						// in any letter case, is converted here; ConvertFolder skips such files
						// later.
						for(int i=0;i<asaFiles.Length;i++)
						{
							if(asaFiles[i].ToLower().EndsWith(Path.DirectorySeparatorChar+"global.asa"))
							{
								globalFile=asaFiles[i];
								break;
							}
						}
						if(globalFile!=null)
						{
							// If this throws, the catches below trace the message and the folder
							// walk is skipped, but the report is still written.
							ConvertGlobalAsa(globalFile);
						}
					}
					ConvertDirectory(sourceRoot);
				}
				else
				{
					String folder=Path.GetDirectoryName(sourceRoot);
					BuildContext.OutputPath=Path.GetFullPath(folder);
					 
					String[] asaFiles=Directory.GetFiles(folder,"*.asa");
					if(asaFiles!=null && asaFiles.Length>0)
					{
						
						String globalFile=null;
						for(int i=0;i<asaFiles.Length;i++)
						{
							if(asaFiles[i].ToLower().EndsWith(Path.DirectorySeparatorChar+"global.asa"))
							{
								globalFile=asaFiles[i];
								break;
							}
						}
						if(globalFile!=null)
						{
							ConvertGlobalAsa(globalFile);
						}
					}

					String target=outputPath+Path.GetFileName(sourceRoot);
					// Drops the last three characters and appends aspx, so default.asp becomes
					// default.aspx.
					target=target.Substring(0,target.Length-3)+"aspx";

					 
					ConvertSingleFile(sourceRoot,target);
				}
			}
			catch(ExpiredException ex)
			{
				BuildContext.WriteTrace(ex.Message);
			}
			catch(System.Exception ex)
			{
				BuildContext.WriteTrace(ex.Message);
			}

			// Both catches fall through, so the report is written after success or failure.
			ReportGenerator.WriteReport(sourceRoot);
	 
			// The report must exist before the browser opens it, and closing comes last. The dialog
			// belongs to the UI thread, so the worker hands both steps to it.
			if(this.InvokeRequired)
			{
				this.BeginInvoke(new MethodInvoker(this.OnConversionFinished));
				this.BeginInvoke(new MethodInvoker(StopAndClose));
				return;
			}
			this.OnConversionFinished();
			StopAndClose();
		}
		private void OnConversionFinished()
		{
			convertButton.Enabled=true;
			this.Cursor=Cursors.Default;
			this.OpenReport();
				 
		}
	 

	

		private static void ConvertPage(String source,String target)
		{
			// A source already in DocumentRegistry is not converted again.
			if(DocumentRegistry.Contains(source))
			{
				return;
			}
		
			PageProcessor processor=new PageProcessor();
			System.Threading.Thread.Sleep(100);
			processor.LoadFile(source,target);
		}
	
		private void OnFormLoad(object sender,EventArgs e)
		{	
			// Forces report-only mode when EditionChecks.AlwaysVisible is set and TrialState is
			// not 100.
			if(EditionChecks.AlwaysVisible && TrialLicense.TrialState!=100)
			{
				ReportOnly=true;
			}
		}

		private void OnCancelClick(object sender,System.EventArgs e)
		{
			// Closing mid-run aborts the worker, so no report is written for that run.
			StopAndClose();
		}

		private void ConvertGlobalAsa(String source)
		{
			try
			{
				// IsGlobalAsa is static, so every exit path below clears it again. If it
				// were left true, the pages converted later would be affected.
				ConversionHelpers.IsGlobalAsa=true;
				PageProcessor processor=new PageProcessor();
				String target=outputPath+Path.DirectorySeparatorChar+"Global.asax";
			  
				processor.UpgradeFile(source,target);
				ConversionHelpers.IsGlobalAsa=false;
			  
			}
			catch(ExpiredException ex)
			{
				ConversionHelpers.IsGlobalAsa=false;
				BuildContext.WriteTrace(ex.Message);
				MessageBox.Show("ASP2ASPX has expired, please purchase ASP2ASPX final version.","Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
				// Rethrown so RunConversion stops before converting the rest of the site.
				throw ex;
			}
			catch(System.Exception ex)
			{
				ConversionHelpers.IsGlobalAsa=false;
				throw ex;
			}

		}

		private void ConvertDirectory(String folder)
		{
			try
			{
				// In report-only mode, LicenseChecked is cleared before any page is converted.
				if(BuildContext.LicenseValid)
				{
					BuildContext.LicenseChecked=false;
				}
				ConvertFolder(folder);
				// RunBuild runs once, after the whole tree has been processed.
				BuildContext.RunBuild();

				try
				{

					if(!BuildContext.LicenseValid)
					{
						// Each reference is copied into a bin folder under the output path,
						// overwriting older copies; one failed copy is skipped without stopping
						// the rest.
						ArrayList references=BuildContext.References;
						if(references!=null)
						{
							String reference=null;
							String binFolder=outputPath;
							if(!binFolder.EndsWith(new String(Path.DirectorySeparatorChar,1)))
							{
								binFolder=binFolder+Path.DirectorySeparatorChar;
							}
							binFolder=binFolder+"bin"+Path.DirectorySeparatorChar;
							if(!Directory.Exists(binFolder))
							{
								Directory.CreateDirectory(binFolder);
							}

							String fileName=null;
							for(int i=0;i<references.Count;i++)
							{
								reference=references[i].ToString();
								fileName=Path.GetFileName(reference);
								try
								{
									File.Copy(reference,binFolder+fileName,true);
								}
								catch
								{
								}
							} 
						}
		

					}
				}
				catch(System.Exception ex)
				{
					BuildContext.WriteTrace(ex.Message);
				}
			} 
			catch(ExpiredException ex)
			{
				BuildContext.WriteTrace(ex.Message);
				// An expiry thrown from any file in the walk lands here, which also skips RunBuild
				// and the reference copy.
				MessageBox.Show("ASP2ASPX has expired, please purchase ASP2ASPX final version.","Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			catch(System.Exception ex)
			{
				BuildContext.ReportError(ex.Message);
			}
		}

		private void ConvertSingleFile(String source,String target)
		{
			
			try
			{
				// Same sequence as ConvertDirectory for one page, except that errors other than
				// expiry are swallowed without a trace.
				if(BuildContext.LicenseValid)
				{
					BuildContext.LicenseChecked=false;
				}
				ConvertPage(source,target);
				BuildContext.RunBuild();

				try
				{

					if(!BuildContext.LicenseValid)
					{
						ArrayList references=BuildContext.References;
						if(references!=null)
						{
							String reference=null;
							String binFolder=outputPath;
							if(!binFolder.EndsWith(new String(Path.DirectorySeparatorChar,1)))
							{
								binFolder=binFolder+Path.DirectorySeparatorChar;
							}
							binFolder=binFolder+"bin"+Path.DirectorySeparatorChar;
							if(!Directory.Exists(binFolder))
							{
								Directory.CreateDirectory(binFolder);
							}

							String fileName=null;
							for(int i=0;i<references.Count;i++)
							{
								reference=references[i].ToString();
								fileName=Path.GetFileName(reference);
								try
								{
									File.Copy(reference,binFolder+fileName,true);
								}
								catch
								{
								}
							} 
						}
		

					}
				}
				catch(System.Exception ex)
				{
					BuildContext.WriteTrace(ex.Message);
				}
				 
			} 
			catch(ExpiredException ex)
			{
				BuildContext.WriteTrace(ex.Message);
				MessageBox.Show("ASP2ASPX has expired, please purchase ASP2ASPX final version.","Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			catch
			{
			}

		}

		private void ConvertFolder(String folder)
		{
		   
			String[] files=Directory.GetFiles(folder,"*.*");
			String target=null;
			String lowerName=null;
			int i;

			if(files!=null)
			{
				for(i=0;i<files.Length;i++)
				{
					try
					{
						// The output path mirrors the source layout by replacing the sourceRoot
						// prefix with outputPath.
						target=files[i].Replace(sourceRoot,outputPath);
						lowerName=files[i].ToLower();
						// global.asa is skipped because RunConversion handles it before the walk;
						// .inc files are skipped further down.
						if(lowerName.EndsWith("global.asa"))
						{
							continue; 

						}
						else if(lowerName.EndsWith(".asp"))
						{
							target=target.Substring(0,target.Length-3)+"aspx";
							ConvertPage(files[i],target);   
						}
						else if(lowerName.EndsWith(".html") && !BuildContext.LicenseValid)
						{
							BuildContext.SetStatus("Parsing "+files[i]);
							FileConverter.ConvertFile(files[i],target);
							BuildContext.WriteTrace("Parsing "+files[i]+" Done ");
							 
						}
						else if(lowerName.EndsWith(".inc"))
						{
							continue;
						}
						else if(lowerName.EndsWith(".htm") && !BuildContext.LicenseValid)
						{
							BuildContext.SetStatus("Parsing "+files[i]);
							FileConverter.ConvertFile(files[i],target);
							BuildContext.WriteTrace("Parsing "+files[i]+" Done ");
								
						}
						else if(lowerName.EndsWith(".js") && !BuildContext.LicenseValid)
						{
							 
							BuildContext.SetStatus("Parsing "+files[i]);
							FileConverter.ConvertFile(files[i],target);
							BuildContext.WriteTrace("Parsing "+files[i]+" Done ");
								
						}
							 
						else if(!BuildContext.LicenseValid)
						{
							// Any other extension is copied unchanged, and .wsc files are also
							// registered with BuildContext.AddInclude.
							BuildContext.SetStatus("Copy "+files[i]);
							FileConverter.CopyFile(files[i],target);
							BuildContext.WriteTrace("Copying "+files[i]+" Done ");      
							if(lowerName.EndsWith(".wsc"))
							{
								BuildContext.AddInclude(files[i]);
							}
						}
					}
					catch(ExpiredException excep)
					{
						// Expiry is rethrown to end the whole walk, while other errors are
						// reported per file and the loop moves on.
						throw excep;
					}
					catch(System.Exception ex)
					{
						BuildContext.ReportError(ex.Message);
					}
				}
			}
		 
			// Files are handled before subfolders, which are then walked depth-first in the order
			// GetDirectories returns them.
			String[] subFolders=Directory.GetDirectories(folder);
			if(subFolders!=null)
			{
				for(int j=0;j<subFolders.Length;j++)
				{
					ConvertFolder(subFolders[j]);
				} 
			}
		}
		
	}
