/*
 * Shows a modal folder picker that fills its tree one level at a time. Each node that may have
 * children gets an empty-text placeholder child, so the tree shows an expand button. Expanding a
 * node swaps that placeholder for the real subfolders. On OK, SelectFolder returns the chosen
 * node's path, or null when the dialog is cancelled. FolderNode also loads folders and files into
 * FileItem rows for a list view, and CreateComputerRoot builds a drive tree with no dialog.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Drawing;
using System.ComponentModel;

public class FileItem : ListViewItem {
    string path;
    bool isDirectory = false;
    public string Path {
        get {
            return this.path;
        }
        set {
            this.path = value;
        }
    }
    public bool IsDirectory {
        get {
            return this.isDirectory;
        }
        set {
            this.isDirectory = value;
        }
    }
    /// <summary>
    /// items needs at least two entries, and the second becomes Path. Directory rows pass the
    /// folder path there, while file rows pass "" and set Path afterwards.
    /// </summary>
    public FileItem(string[] items) : base(items) {
        isDirectory = false;
        path = items[1];
    }
    public TreeNode Node {
        get {
            return this.tn;
        }
        set {
            this.tn = value;
        }
    }
    private TreeNode tn = null;
}

public class FolderNode : TreeNode {
    private string folderPath;
    private bool isServer = false;
    public bool IsExpandable {
        get {
            return this.isServer;
        }
        set {
            this.isServer = value;
        }
    }
    /// <summary>
    /// -1 marks a node without an ordinal, and HasOrdinal tests for exactly that value.
    /// </summary>
    private int iIndex = -1;
    public bool HasOrdinal {
        get {
            if (this.iIndex == -1)
                return false;
            else
                return true;
        }
    }
    public int Ordinal {
        get {
            return this.iIndex;
        }
        set {
            this.iIndex = value;
        }
    }
    ArrayList lst = new ArrayList();
    public ArrayList ListItems {
        get {
            return this.lst;
        }
    }
    private bool leaf;
    public bool IsLeaf {
        get {
            return this.leaf;
        }
        set {
            this.leaf = value;
        }
    }
    public string FolderPath {
        get {
            return this.folderPath;
        }
        set {
            this.folderPath = value;
        }
    }
    private bool expanded;
    public bool IsLoading {
        get {
            return this.expanded;
        }
        set {
            this.expanded = value;
        }
    }
    private bool hasPath;
    public bool HasPath {
        get {
            return this.hasPath;
        }
        set {
            this.hasPath = value;
        }
    }
    /// <summary>
    /// A new node starts with IsLoading false and IsLeaf true until children are looked at.
    /// </summary>
    public FolderNode() {
        this.expanded = false;
        this.leaf = true;
    }
    public FolderNode(string label) : base(label) {
        this.expanded = false;
        this.leaf = true;
    }
    /// <summary>
    /// Fills both the tree children and ListItems, subfolders first and then files. Any exception
    /// from the outer directory or file listing is swallowed, so the node keeps whatever was added
    /// before the failure.
    /// </summary>
    public void LoadChildren() {
        try {
            this.expanded = true;
            this.Nodes.Clear();
            FolderNode childNode = null;
            string sDir = folderPath;
            // explore the sub folders
            string[] subFolders = Directory.GetDirectories(sDir);
            string[] leafFolders = null;
            FileItem li;
            // A subfolder whose own listing throws, for example one denied access, is skipped
            // entirely: it gets no node and no list row.
            foreach (string sFolder in subFolders) {
                childNode = new FolderNode(Path.GetFileName(sFolder));
                try {
                    leafFolders = Directory.GetDirectories(sFolder);
                }
                catch {
                    continue;
                }
                // This decision sets the field on the node being loaded, and the check just below
                // reads it to decide whether the child gets a placeholder.
                if (leafFolders == null || leafFolders.Length == 0)
                    leaf = true;
                else
                    leaf = false;
                childNode.hasPath = true;
                childNode.folderPath = sFolder;
                childNode.ImageIndex = 2;
                // Children inherit the parent's ordinal, so every node below a root keeps the same
                // value.
                childNode.iIndex = this.iIndex;
                childNode.SelectedImageIndex = 2;
                // add a dummy node
                // we're just trying to put + button
                // before the nodes, nothing more
                if (!leaf)
                    childNode.Nodes.Add("");
                Nodes.Add(childNode);
                string[] str = { childNode.Text, childNode.folderPath };
                li = new FileItem(str);
                li.Node = childNode;
                li.IsDirectory = true;
                li.ImageIndex = 2;
                ListItems.Add(li);
            }

            // explore files
            subFolders = Directory.GetFiles(sDir);
            foreach (string sFolder in subFolders) {
                string[] str = { Path.GetFileName(sFolder), "" };
                li = new FileItem(str);
                // Overwrites the "" that the constructor took from the second column, so a file
                // row keeps its full path.
                li.Path = sFolder;
                li.IsDirectory = false;
                // File rows point at the folder node that lists them, while directory rows point
                // at their own child node.
                li.Node = this;
                li.ImageIndex = 4;
                li.StateImageIndex = 4;
                ListItems.Add(li);
            }
        }
        catch (Exception) {
        }
    }

    /// <summary>
    /// Builds the same drive tree as PathPicker.LoadFolderTree. It also marks the drive nodes with
    /// HasPath and Ordinal -1 and sets IsExpandable on the root and the drives.
    /// </summary>
    public static FolderNode CreateComputerRoot() {
        string[] arrDrives = Environment.GetLogicalDrives();
        string[] texts = new string[arrDrives.Length];
        string text = null;
        int i;
        for (i = 0; i < arrDrives.Length; i++) {
            text = arrDrives[i];
            // Strips the separator so the label is short. For example "C:\" ends with a separator
            // and is longer than 1, so it becomes "C:". A bare "/" has length 1 and is kept.
            if(text.EndsWith(Path.DirectorySeparatorChar.ToString()) && text.Length > 1)
                text = text.Replace(Path.DirectorySeparatorChar.ToString(), "");
            texts[i] = text;
        }

        FolderNode mycomp = null;

        FolderNode LocalComp = new FolderNode("My Computer");
        LocalComp.ImageIndex = 0;
        LocalComp.isServer = true ;
        LocalComp.SelectedImageIndex = 0;
        LocalComp.ExpandAll();
        
        for(i = 0; i < arrDrives.Length; i++) {
            mycomp = new FolderNode(texts[i]);
            mycomp.HasPath = true;
            mycomp.Ordinal = -1;
            // The label is trimmed, but the path keeps the original drive string, so it still
            // names the drive root.
            mycomp.folderPath = arrDrives[i];
            mycomp.ImageIndex = 1;
            mycomp.SelectedImageIndex = 1;
            mycomp.isServer = true;
            // add a dummy node
            // we're just trying to put + button
            // before the nodes, nothing more
            mycomp.Nodes.Add("");
            LocalComp.Nodes.Add(mycomp);
        }
        
        return LocalComp;
    }
}

public class PathPicker : Form {
    private ImageList imageList1;
    private GroupBox groupBox1;
    private Panel panel1;
    private Panel panel2;
    private Panel panel3;
    private TreeView folderView;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button bnOK;
    private System.Windows.Forms.Button bnCancel;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Set only in bnOK_Click and read by SelectFolder after the dialog closes.
    /// </summary>
    private string m_selectedstring = null;
    public PathPicker() {

        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();

        LoadFolderTree();
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Cancel closes the dialog through its DialogResult with no handler. OK goes through
    /// bnOK_Click, which sets the result itself. The tree is sorted, so added nodes appear in
    /// alphabetical order.
    /// </summary>
    private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PathPicker));
        this.imageList1 = new System.Windows.Forms.ImageList(this.components);
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.panel2 = new System.Windows.Forms.Panel();
        this.folderView = new System.Windows.Forms.TreeView();
        this.panel3 = new System.Windows.Forms.Panel();
        this.bnOK = new System.Windows.Forms.Button();
        this.bnCancel = new System.Windows.Forms.Button();
        this.panel1 = new System.Windows.Forms.Panel();
        this.label1 = new System.Windows.Forms.Label();
        this.panel2.SuspendLayout();
        this.panel3.SuspendLayout();
        this.panel1.SuspendLayout();
        this.SuspendLayout();
        //
        // imageList1
        //
        this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
        this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("myImages.ImageStream")));
        this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
        //
        // groupBox1
        //
        this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupBox1.Location = new System.Drawing.Point(8, 2);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(296, 300);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        //
        // panel2
        //
        this.panel2.Controls.Add(this.folderView);
        this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel2.Location = new System.Drawing.Point(10, 50);
        this.panel2.Name = "panel2";
        this.panel2.Size = new System.Drawing.Size(292, 194);
        this.panel2.TabIndex = 3;
        //
        // folderView
        //
        this.folderView.Dock = System.Windows.Forms.DockStyle.Fill;
        this.folderView.ImageList = this.imageList1;
        this.folderView.Location = new System.Drawing.Point(0, 0);
        this.folderView.Name = "folderView";
        this.folderView.Size = new System.Drawing.Size(292, 194);
        this.folderView.Sorted = true;
        this.folderView.TabIndex = 3;
        this.folderView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.folderView_AfterExpand);
        this.folderView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.folderView_AfterCollapse);
        this.folderView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.folderView_BeforeExpand);
        //
        // panel3
        //
        this.panel3.Controls.Add(this.bnOK);
        this.panel3.Controls.Add(this.bnCancel);
        this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panel3.DockPadding.All = 8;
        this.panel3.Location = new System.Drawing.Point(10, 244);
        this.panel3.Name = "panel3";
        this.panel3.Size = new System.Drawing.Size(292, 56);
        this.panel3.TabIndex = 2;
        //
        // bnOK
        //
        this.bnOK.Location = new System.Drawing.Point(141, 24);
        this.bnOK.Name = "bnOK";
        this.bnOK.Size = new System.Drawing.Size(72, 24);
        this.bnOK.TabIndex = 1;
        this.bnOK.Text = "OK";
        this.bnOK.Click += new System.EventHandler(this.bnOK_Click);
        //
        // bnCancel
        //
        this.bnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.bnCancel.Location = new System.Drawing.Point(219, 24);
        this.bnCancel.Name = "bnCancel";
        this.bnCancel.Size = new System.Drawing.Size(72, 24);
        this.bnCancel.TabIndex = 2;
        this.bnCancel.Text = "Cancel";
        //
        // panel1
        //
        this.panel1.Controls.Add(this.label1);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
        this.panel1.Location = new System.Drawing.Point(10, 10);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(292, 40);
        this.panel1.TabIndex = 0;
        //
        // label1
        //
        this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.label1.Location = new System.Drawing.Point(0, 0);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(292, 40);
        this.label1.TabIndex = 0;
        this.label1.Text = "Select the destination folder for the generated ASP.NET(.aspx) files";
        //
        // FolderSelect
        //
        this.AcceptButton = this.bnOK;
        this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
        this.CancelButton = this.bnCancel;
        this.ClientSize = new System.Drawing.Size(312, 310);
        this.Controls.Add(this.panel2);
        this.Controls.Add(this.panel3);
        this.Controls.Add(this.panel1);
        this.DockPadding.All = 10;
        this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        this.Name = "FolderSelect";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Browse for Folder";
        this.panel2.ResumeLayout(false);
        this.panel3.ResumeLayout(false);
        this.panel1.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Returns the chosen path only on OK. Cancel or closing the window gives null.
    /// </summary>
    public string SelectFolder(Form f) {
        DialogResult x = this.ShowDialog(f);
        if (x == DialogResult.OK)
            return m_selectedstring;
        else
            return null;
    }
    /// <summary>
    /// The root node has no FolderPath, so it stays null. Only the drive nodes below it carry
    /// paths.
    /// </summary>
    private void LoadFolderTree() {
        string[] arrDrives = Directory.GetLogicalDrives();
         
        FolderNode lc,LocalComp = null;
        lc = new FolderNode();
        lc.Text  = "My Computer";
        lc.ImageIndex = 0;
        lc.ExpandAll();
        folderView.Nodes.Add(lc);
        LocalComp  = lc;
        // reuse lc for every drive
        lc = null;
        // get just the text part
        // drop the path separator
        // character
        string desc = null;
        string[] texts = new string[arrDrives.Length];
        int i, j;

        for (j = 0; j < arrDrives.Length; j++)
        {
            desc = arrDrives[j];
            // Same trimming as in CreateComputerRoot: "C:\" is shown as "C:".
            if(desc.EndsWith(Path.DirectorySeparatorChar.ToString()) && desc.Length > 1)
                desc = desc.Replace(Path.DirectorySeparatorChar.ToString(), "");
            texts[j] = desc;
        }
        for (i = 0; i < arrDrives.Length; i++) {
            lc = new FolderNode();
            lc.Text = texts[i];
            lc.FolderPath = arrDrives[i];
            lc.ImageIndex = 1;
            lc.SelectedImageIndex = 1;
            lc.Nodes.Add("");
            LocalComp.Nodes.Add(lc);
        }

    }

    /// <summary>
    /// Placeholders are recognised by their empty text, so a node is filled only once. Later
    /// expansions see a real child and do nothing. The placeholder is removed before the listing
    /// runs. If the listing throws, for example on a drive that is not ready, the node stays empty
    /// and the error is shown.
    /// </summary>
    private void folderView_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
        try {
            // if this node has at least one '+'
            // child it means it has either never
            // been expanded before or has no children
            if (e.Node.Nodes[0].Text == "") {
                // remove the dummy node
                e.Node.Nodes[0].Remove();

                // cast the node to FolderNode
                // and expand it item by item
                FolderNode nn = (FolderNode)e.Node;
              ExploreDirectories(nn,nn.FolderPath);
            }

        }
        catch (Exception ee) {
            MessageBox.Show(ee.Message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
        }

        e.Node.GetNodeCount(false);
    }

    /// <summary>
    /// Images 2 and 3 form a pair that swaps on expand and collapse. Nodes with other images, such
    /// as drives, are left alone.
    /// </summary>
    private void folderView_AfterExpand(object sender,TreeViewEventArgs e) {
        
        if (e.Node != null && e.Node.ImageIndex == 2) {
            e.Node.ImageIndex = 3;
            e.Node.SelectedImageIndex = 3;
        }
    }

    private void folderView_AfterCollapse(object sender,TreeViewEventArgs e) {
        if (e.Node != null && e.Node.ImageIndex == 3) {
            e.Node.ImageIndex = 2;
            e.Node.SelectedImageIndex = 2;
        }
    }

    /// <summary>
    /// Unlike LoadChildren, an unreadable subfolder is still added, but without a placeholder, so
    /// it shows no expand button. The first GetDirectories on sDir is not caught and passes its
    /// exception up to folderView_BeforeExpand.
    /// </summary>
    private static void ExploreDirectories(FolderNode parentNode,string sDir) {
        FolderNode childNode = null;
        // Get the sub folders
        string[] subFolders = Directory.GetDirectories(sDir);
        string[] leafFolders = null;
        foreach (string sFolder in Directory.GetDirectories(sDir)) {
            childNode = new FolderNode();
            leafFolders = null;
            childNode.Text = Path.GetFileName(sFolder);
            childNode.FolderPath = sFolder;
            childNode.ImageIndex = 2;
            try {
                leafFolders = Directory.GetDirectories(sFolder);
            }
            catch {
            }
            if (leafFolders != null && leafFolders.Length > 0) {
                childNode.Nodes.Add("");
            }
            
            childNode.SelectedImageIndex = 2;
            parentNode.Nodes.Add(childNode);
        }
    }

    private void bnOK_Click(object sender,EventArgs e) {
        try {
            if (folderView.SelectedNode == null)
                return;
            // Choosing the root node gives a null FolderPath, so SelectFolder returns null even
            // though the dialog result is OK.
            m_selectedstring = ((FolderNode)folderView.SelectedNode).FolderPath;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        catch (Exception exception) {
            MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
