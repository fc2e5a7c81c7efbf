using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

public class AboutDialog : System.Windows.Forms.Form
{
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.PictureBox pictureBox2;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.Label lbVersion;
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;

	public AboutDialog()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
		this.label1 = new System.Windows.Forms.Label();
		this.pictureBox2 = new System.Windows.Forms.PictureBox();
		this.label2 = new System.Windows.Forms.Label();
		this.lbVersion = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.label1.Location = new System.Drawing.Point(30, 30);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(180, 30);
		this.label1.TabIndex = 0;
		this.label1.Text = "Melrerix Software";
		this.label1.Click += new System.EventHandler(this.label1_Click);
		// 
		// pictureBox2
		// 
		this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
		this.pictureBox2.Location = new System.Drawing.Point(80, 80);
		this.pictureBox2.Name = "pictureBox2";
		this.pictureBox2.Size = new System.Drawing.Size(40, 40);
		this.pictureBox2.TabIndex = 2;
		this.pictureBox2.TabStop = false;
		this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
		// 
		// label2
		// 
		this.label2.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.label2.Location = new System.Drawing.Point(130, 90);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(140, 30);
		this.label2.TabIndex = 3;
		this.label2.Text = "ASP2ASPX ";
		this.label2.Click += new System.EventHandler(this.label2_Click);
		// 
		// lbVersion
		// 
		this.lbVersion.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.lbVersion.Location = new System.Drawing.Point(240, 120);
		this.lbVersion.Name = "lbVersion";
		this.lbVersion.Size = new System.Drawing.Size(40, 20);
		this.lbVersion.TabIndex = 4;
		this.lbVersion.Text = "v4.5";
		this.lbVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
		this.lbVersion.Click += new System.EventHandler(this.lbVersion_Click);
		// 
		// label4
		// 
		this.label4.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.label4.Location = new System.Drawing.Point(20, 170);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(330, 20);
		this.label4.TabIndex = 5;
		this.label4.Text = "Copyright 2002-2008 Melrerix. All Rights Reserved.";
		this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		this.label4.Click += new System.EventHandler(this.label4_Click);
		// 
		// AboutDialog
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.BackColor = System.Drawing.Color.LightSkyBlue;
		this.ClientSize = new System.Drawing.Size(372, 213);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.lbVersion);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.pictureBox2);
		this.Controls.Add(this.label1);
		this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.ImeMode = System.Windows.Forms.ImeMode.AlphaFull;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AboutDialog";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "ASP to ASP.NET";
		this.Click += new System.EventHandler(this.AboutDlg_Click);
		this.LostFocus += new System.EventHandler(this.AboutDlg_LostFocus);
		this.ResumeLayout(false);

	}
	#endregion

	/// <summary>
	/// Close rather than Dispose: a modal form that disposes itself leaves its owner disabled on Mono.
	/// </summary>
	private void AboutDlg_Click(object sender, System.EventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// Losing focus, such as when the user switches to another window, dismisses the box; the
	/// Visible check skips the close once the form is already hidden.
	/// </summary>
	private void AboutDlg_LostFocus(object sender, System.EventArgs e)
	{
		if(this.Visible)
			this.Close();

	}

	private void label4_Click(object sender, System.EventArgs e)
	{
		if(this.Visible)
			this.Close();
	}

	private void label1_Click(object sender, System.EventArgs e)
	{		
		if(this.Visible)
			this.Close();
	}

	private void label2_Click(object sender, System.EventArgs e)
	{
		if(this.Visible)
			this.Close();
	}

	private void pictureBox2_Click(object sender, System.EventArgs e)
	{
		if(this.Visible)
			this.Close();
	}

	private void lbVersion_Click(object sender, System.EventArgs e)
	{
		if(this.Visible)
			this.Close();
	}
}
