/*
 * Builds the main window, where a user picks an IIS site or a disk folder from one of two trees,
 * browses its entries in a list, sets conversion options and then opens a ConvertForm. The static
 * constructor builds both tree roots once, and the Load handler attaches them to the trees.
 * Selecting or clicking a tree node or list item writes the shared fields physicalPathLabel,
 * siteName and siteIndex. StartConversion reads those fields when a Convert or Migration Report
 * menu item fires. Before each context menu opens, its handler enables or disables Convert
 * according to what is selected.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;

using System.DirectoryServices;
using System.Diagnostics;
/// <summary>
/// The Main GUI of the Migration Tools
/// </summary>
public class MainForm : Form
{
  #region Fields

  private Panel mainPanel, topPanel, bottomPanel, leftPanel;
  private Splitter splitter;
  private TabControl leftTabs;
  private TabPage iisTab, fileTab;
  private TreeView iisTree, fileTree;
  private ListView fileList;
  private ColumnHeader nameColumn, pathColumn;
  private ImageList iisImages, smallFileImages;

  private ContextMenu treeMenu;
  public MenuItem IisConvertItem;
  private MenuItem treeSeparator, treeRefreshItem;
  private ImageList largeFileImages;

  private ContextMenu listMenu;
  public MenuItem ConvertItem;
  private MenuItem listSeparator1,listViewMenu, listLargeIconsItem, listSmallIconsItem, listDetailsItem, listListItem;

  private MainMenu mainMenu;
  private MenuItem fileMenu;
  private MenuItem helpSeparator, fileSeparator, viewMenu, helpMenu, exitItem;
  private MenuItem largeIconsItem, smallIconsItem, detailsItem, listItem;
  public MenuItem FileConvertItem;
  private ImageList tabImages;

  /// <summary>
  /// Created on first use by either help handler and then reused, so each handler overwrites only
  /// the StartInfo values it sets itself.
  /// </summary>
  private Process helpProcess=null;

  /// <summary>
  /// Stays -1 until a tree node is selected and is written only through the SiteIndex setter;
  /// StartConversion hands it to TypeLibraryLoader.ActiveIndex.
  /// </summary>
  private int siteIndex=-1;

  /// <summary>
  /// Text of the last selected node or list item; StartConversion passes it as the ConvertForm
  /// Namespace.
  /// </summary>
  private string siteName=null;
  private StatusBar statusBar;
  public StatusBarPanel StatusPanelRight;
  private Panel sitePanel;
  private Label siteCaptionLabel;
  private Panel pathPanel;
  private Label pathCaptionLabel;
  private Label siteLabel;
  private Label physicalPathLabel;
  private Panel rightPanel;
  private TabControl optionsTabs;
  private TabPage optionsTab;
  private Panel optionsTopPanel;
  private GroupBox versionGroup;
  private Panel versionPanel;
  private RadioButton asp20Radio, asp11Radio;
  private Panel languagePanel;
  private RadioButton csharpRadio, vbRadio;
  private GroupBox codeModelGroup;
  private Panel codeModelPanel;
  private RadioButton codeBehindRadio, codeInlineRadio;
  private GroupBox adoGroup;
  private Panel adoPanel;
  private RadioButton adoOleRadio;
  private RadioButton adoSqlRadio;
  
  private System.Windows.Forms.ToolTip toolTip;
  private RadioButton adoRcwRadio;
  private MenuItem listSeparator2;
  private MenuItem listRefreshItem;
  private MenuItem documentItem, onlineHelpItem, aboutItem;
  
  private IContainer components;

  public StatusBarPanel StatusPanelLeft;
  public StatusBarPanel StatusPanelMiddle;
  private GroupBox languageGroup;
  private GroupBox xhtmlGroup;
  private Panel xhtmlPanel;
  private CheckBox xhtmlCheck;
  /// <summary>
  /// Static, so both roots are built once by the static constructor and shared by every MainForm;
  /// MainForm_Load adds them to the trees.
  /// </summary>
  private static TreeNode fileRoot = null;
  private static TreeNode iisRoot = null;
  private RadioButton adoOracleRadio;
  private MenuItem listReportItem;
  private MenuItem treeReportItem;
  private MenuItem fileReportItem;
    #endregion

  #region Contructor
  public MainForm()
  {
    // Must run first, because the edition branches below read and change radio buttons and
    // languageGroup that it creates.
    InitializeComponent();

    Text ="ASP To ASP.NET";
    EditionChecks.ApplyEditionTitle(this);
    
    // When the check fails, the error box is shown and Environment.Exit ends the process inside
    // the constructor, so the window never appears.
    if(!EditionChecks.AlwaysEnabled)
    {
      System.Windows.Forms.MessageBox.Show(
                   BuildContext.LicenseErrorMessage,BuildContext.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Error);

      Environment.Exit(0);              
    }
    else
    {
      // Checked in order and the first true flag wins. Standard hides the language group and
      // forces VB; Professional hides it and forces C#. AlwaysVisible and Enterprise show both
      // choices with VB preselected. If no flag matches, the designer defaults remain: both
      // visible, VB checked.
      if(EditionChecks.AlwaysVisible)
      {
        csharpRadio.Visible=true;
        vbRadio.Visible=true;
        
        this.csharpRadio.Checked=false;
        this.vbRadio.Checked=true;
      }
      else if(EditionChecks.IsStandardEdition)
      {
        csharpRadio.Visible=false;
        vbRadio.Visible=false;

        this.csharpRadio.Checked=false;
        this.vbRadio.Checked=true;  
        languageGroup.Visible=false;
      }
      else if(EditionChecks.IsProfessionalEdition)
      {
        csharpRadio.Visible=false;
        vbRadio.Visible=false;
        
        this.csharpRadio.Checked=true;
        this.vbRadio.Checked=false;
        languageGroup.Visible=false;
      }
      else if(EditionChecks.IsEnterpriseEdition)
      {
        csharpRadio.Visible=true;
        vbRadio.Visible=true;

        this.csharpRadio.Checked=false;
        this.vbRadio.Checked=true; 
      }    
    }


  }

  #endregion
  #region Events
  //--File
  private void OnFileReport(object A,EventArgs B)
  {    
    // The three report handlers pass true and the three convert handlers pass false; otherwise
    // they follow the same path through StartConversion.
    StartConversion(true);
  }

  private void OnListReport(object A, System.EventArgs B)
  {    
    StartConversion(true);
  }

  private void OnTreeReport(object A, System.EventArgs B)
  {      
    StartConversion(true);
  }

  private void OnExit(object A, System.EventArgs B)
  {   
    Dispose(true); 
  }


  //--Help
  private void OnDocument(object A, System.EventArgs B)
  {    
    if(helpProcess==null) 
      helpProcess=new Process();

    helpProcess.EnableRaisingEvents=false;

    // Plain concatenation, so AppBasePath has to end with a directory separator for the path to
    // resolve.
    helpProcess.StartInfo.FileName =ConversionHelpers.AppBasePath+@"asp2aspx.chm"; 
      
    try
    {
      // Start throws when the file cannot be opened; the catch shows the message together with the
      // file name it tried.
      helpProcess.Start();
    }
    catch(Exception E)
    {
      System.Windows.Forms.MessageBox.Show(E.Message+": '"+
               helpProcess.StartInfo.FileName +"'","Error" ,MessageBoxButtons.OK,
              MessageBoxIcon.Error);
    }
  }

  private void OnOnlineHelp(object A, System.EventArgs B)
  {
    if(helpProcess==null) 
      helpProcess=new Process();

    // Reuses the shared Process with a browser executable and a fixed help address passed as its
    // argument.
    helpProcess.StartInfo.FileName = "iexplore"; 
    helpProcess.StartInfo.Arguments = "http://help.example/asp2aspx/vbhtml/index.htm"; 
      
    try
    {
      helpProcess.Start();
    }
    catch(Exception E)
    {
      System.Windows.Forms.MessageBox.Show(E.Message+": '"+
               helpProcess.StartInfo.FileName +"'","Error" ,MessageBoxButtons.OK,
              MessageBoxIcon.Error);
    }
  }

  private void OnAbout(object A, System.EventArgs B)
  {    
    try
    {
      // Shown modally and centred on this form; any exception while creating or showing it is
      // caught and ignored.
      AboutDialog fB = new AboutDialog();
      fB.Cursor=Cursors.Default;
      fB.StartPosition=FormStartPosition.CenterParent;
      fB.ShowDialog(this);
      fB=null;
    }
    catch
    {}
  }


  private void OnRefresh(object A, System.EventArgs B)
  {
  }

  //--ListView
  private void OnListMenuPopup(object A, System.EventArgs B)
  {
    // Takes only the first selected item; MultiSelect is false, so there is at most one.
    ListViewItem F=null;
    foreach(ListViewItem item in fileList.SelectedItems)
    {
      F=item;
      break;
    }
    
    if(F==null)
    {
      ConvertItem.Enabled=false;
      return ;
    }
    else
    {
      // The tree handlers fill the list only from ListItems entries of type FileItem, so this cast
      // holds for list entries.
      FileItem flI=(FileItem)F;
      string path=flI.Path;      
      bool isFolder=flI.IsDirectory;
      if(!isFolder)
      { 
        // The extension test ignores case. For example, "Index.ASP" gives ".ASP", lowered to
        // ".asp", so Convert is enabled; "site.css" disables it. Folders always enable it.
        string ext=Path.GetExtension(flI.Path);
        if(ext.ToLower().Equals(".asp")||ext.ToLower().Equals(".asa"))
        {
          ConvertItem.Enabled=true;
        }
        else
          ConvertItem.Enabled=false;
      }
      else
      {       
          ConvertItem.Enabled=true;
      }
    }

  }
  private void OnConvert(object A, System.EventArgs B)
  {  
     StartConversion(false);
  }

  private void OnFileConvert(object A, System.EventArgs B)
  {   
     StartConversion(false);
  }

  private void OnTreeConvert(object A, System.EventArgs B)
  {
     StartConversion(false);
  }

  private void StartConversion(bool reportOnly )
  {
    // An empty label means no node or item has been chosen yet, so no dialog opens.
    if(physicalPathLabel.Text=="")
      return ;

    // Static loader state is set before the ConvertForm is constructed, so the form sees the
    // current site index and mappings.
    TypeLibraryLoader.ActiveIndex=siteIndex;
    TypeLibraryLoader.PathMappings=SiteTreeLoader.Sites;
    ConvertForm F=new ConvertForm();
    F.ReportOnly=reportOnly;
    // Maps the ADO choice to ProviderMode: OLE gives 1, SQL 2, Oracle 3, and the default RCW radio
    // 0.
    if(adoOleRadio.Checked)
      F.ProviderMode=1;
    else if(adoSqlRadio.Checked)
      F.ProviderMode=2;
    else if(adoOracleRadio.Checked)
      F.ProviderMode=3;
    else
      F.ProviderMode=0;
    // Each option control is copied straight to a ConvertForm property, e.g. the code-behind radio
    // to EmbedClasses, the 2.0 radio to IsLicensed and the XHTML box to UseMemoryStream.
    F.SourcePath=physicalPathLabel.Text;

    F.EmbedClasses=codeBehindRadio.Checked;
    F.Namespace=siteName;
    F.IsLicensed=asp20Radio.Checked;
    F.UseMemoryStream=xhtmlCheck.Checked;
    F.UseCSharp=csharpRadio.Checked;
    // Modal, so this returns only after the conversion dialog is closed.
    F.ShowDialog(this);
    F=null;
  }

  //---ListView Menu
  private void OnViewList(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.List;
    fileList.Refresh();
  }

  private void OnViewDetails(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.Details;
    fileList.Refresh();
  }

  private void OnViewSmallIcons(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.SmallIcon;
    // Icon views need ArrangeIcons to lay the items out again after the view changes; the List and
    // Details handlers skip it.
    fileList.ArrangeIcons(ListViewAlignment.Top);
    fileList.Refresh();
  }

  private void OnViewLargeIcons(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.LargeIcon;
    fileList.ArrangeIcons(ListViewAlignment.Top);
    fileList.Refresh();
  }

  /// <summary>
  /// The context-menu View handlers below repeat the main View menu handlers one for one.
  /// </summary>
  private void OnListViewList(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.List;
    fileList.Refresh();
  }

  private void OnListViewDetails(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.Details;
    fileList.Refresh();
  }

  private void OnListViewSmallIcons(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.SmallIcon;
    fileList.ArrangeIcons(ListViewAlignment.Top);
    fileList.Refresh();
  }

  private void OnListViewLargeIcons(object A, System.EventArgs B)
  {
    fileList.View=System.Windows.Forms.View.LargeIcon;
    fileList.ArrangeIcons(ListViewAlignment.Top);
    fileList.Refresh();
  }
  /// <summary>
  /// Updates only the path and name; siteIndex keeps the value from the last tree selection, and
  /// StartConversion uses that value.
  /// </summary>
  private void OnListSelectionChanged(object A, System.EventArgs B)
  {
    FileItem F=null;
    foreach(ListViewItem item in fileList.SelectedItems)
    {
      if(item is FileItem)
        F=(FileItem)item;
      break;
    }
    
    if(F==null)
      return;

    physicalPathLabel.Text=F.Path;
    siteName=F.Text;
  }



  //--wTree Menu
  private void UpdateFileTreeMenu()
  {
    // Convert is enabled only when a node is selected and that node is not IsExpandable.
    if(fileTree.SelectedNode==null)
    {
      IisConvertItem.Enabled=false;
      return ;
    }

    // Nodes with IsExpandable set, and an empty selection, disable Convert.
    FolderNode iisN =(FolderNode)fileTree.SelectedNode;

    if(iisN.IsExpandable)
      IisConvertItem.Enabled=false;
    else
      IisConvertItem.Enabled=true;

  }

  private void UpdateIisTreeMenu()
  {
    if(iisTree.SelectedNode==null)
    {
      IisConvertItem.Enabled=false;
      return ;
    }

    FolderNode iisN =(FolderNode)iisTree.SelectedNode;
    if(iisN.IsExpandable)
      IisConvertItem.Enabled=false;
    else
      IisConvertItem.Enabled=true;
  }

  /// <summary>
  /// Same rule as OnListMenuPopup, but it sets IisConvertItem and tests the lowered path with
  /// EndsWith.
  /// </summary>
  private void UpdateListMenu()
  {
    FileItem F=null;
    foreach(ListViewItem item in fileList.SelectedItems)
    {
      if(item is FileItem)
        F=(FileItem)item;
      break;
    }
    
    if(F==null)
    {
      IisConvertItem.Enabled=false;
      return ;
    }

    if(F.IsDirectory)
    {
      IisConvertItem.Enabled=true;
      return ;
    }
    else
    {
      string ext=F.Path.ToLower();

      if(ext.EndsWith(".asp")||ext.EndsWith(".asa"))
        IisConvertItem.Enabled=true;
      else
        IisConvertItem.Enabled=false;
      return ;
    }

  }

  /// <summary>
  /// Both trees share treeMenu, so SourceControl decides which selection rule applies.
  /// </summary>
  private void OnTreeMenuPopup(object A, System.EventArgs B)
  {
    if(treeMenu.SourceControl==fileTree)
    {
      UpdateFileTreeMenu();
      return ;
    }
    else if(treeMenu.SourceControl==iisTree)
    {
      UpdateIisTreeMenu();
      return; 
    }
    else if(treeMenu.SourceControl==fileList)
    {
      UpdateListMenu();
      return; 
    }
  }

  #endregion
  #region Win Method

  /// <summary>
  /// Setting the index also refreshes the site label; if GetSiteName throws for the index, for
  /// example -1, the label is cleared instead.
  /// </summary>
  int SiteIndex
  {
    set
    {
      siteIndex=value;
      try
      {
        siteLabel.Text=SiteTreeLoader.GetSiteName(siteIndex);
      }
      catch
      {
        siteLabel.Text="";
      }
    }
  }
  /// <summary>
  /// Clean resources
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    // components owns the image lists and the tooltip, so they are released with the form.
    if( disposing )
      components?.Dispose();

    base.Dispose( disposing );
  }

  #region Code Generator Method
  /// <summary>
  /// Creates every control, sets docking and sizes, and wires each menu, list and tree event to the
  /// handlers in this class, with layout suspended until all settings are in place.
  /// </summary>
  private void InitializeComponent()
  {
    this.components = new System.ComponentModel.Container();
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
    mainPanel=new Panel();
    fileList=new ListView();
    nameColumn=new ColumnHeader();
    pathColumn=new ColumnHeader();
    listMenu= new ContextMenu();
    ConvertItem=new MenuItem();
    this.listReportItem=new MenuItem();
    listSeparator1 = new MenuItem();
    listViewMenu = new MenuItem();
    listLargeIconsItem = new MenuItem();
    listSmallIconsItem = new MenuItem();
    listDetailsItem = new MenuItem();
    listListItem = new MenuItem();
    this.listSeparator2=new MenuItem();
    this.listRefreshItem=new MenuItem();
    largeFileImages= new ImageList(this.components);
    smallFileImages = new ImageList(this.components);
    rightPanel=new Panel();
    optionsTabs=new TabControl();
    optionsTab=new TabPage();
    xhtmlGroup=new GroupBox();
    xhtmlPanel=new Panel();
    xhtmlCheck=new CheckBox();
    adoGroup=new GroupBox();
    adoPanel=new Panel();
    adoSqlRadio=new RadioButton();
    adoOracleRadio=new RadioButton();
    adoOleRadio=new RadioButton();
    adoRcwRadio=new RadioButton();
    codeModelGroup=new GroupBox();
    codeModelPanel=new Panel();
    codeBehindRadio=new RadioButton();
    codeInlineRadio=new RadioButton();
    languageGroup=new GroupBox();
    languagePanel=new Panel();
    csharpRadio=new RadioButton();
    vbRadio=new RadioButton();
    versionGroup=new GroupBox();
    versionPanel=new Panel();
    asp20Radio=new RadioButton();
    asp11Radio=new RadioButton();
    optionsTopPanel=new Panel();
    this.tabImages=new ImageList( this.components );
    splitter=new Splitter();
    leftPanel=new Panel();
    leftTabs=new TabControl();
    iisTab=new TabPage();
    iisTree=new TreeView();
    treeMenu=new ContextMenu();
    IisConvertItem=new MenuItem();
    this.treeReportItem=new MenuItem();
    treeSeparator=new MenuItem();
    treeRefreshItem=new MenuItem();
    iisImages=new ImageList(this.components);
    fileTab=new TabPage();
    fileTree=new TreeView();
    bottomPanel=new Panel();
    pathPanel=new Panel();
    this.physicalPathLabel=new Label();
    this.pathCaptionLabel=new Label();
    sitePanel=new Panel();
    siteLabel=new Label();
    siteCaptionLabel=new Label();
    topPanel=new Panel();
    mainMenu= new MainMenu();
    fileMenu=new MenuItem();
    FileConvertItem=new MenuItem();
    this.fileReportItem=new MenuItem();
    fileSeparator=new MenuItem();
    exitItem=new MenuItem();
    viewMenu=new MenuItem();
    largeIconsItem=new MenuItem();
    smallIconsItem=new MenuItem();
    detailsItem=new MenuItem();
    listItem=new MenuItem();
    helpMenu=new MenuItem();
    this.documentItem=new MenuItem();
    this.onlineHelpItem=new MenuItem();
    helpSeparator=new MenuItem();
    this.aboutItem=new MenuItem();
    this.statusBar=new StatusBar();
    this.StatusPanelLeft=new StatusBarPanel();
    this.StatusPanelMiddle=new StatusBarPanel();
    this.StatusPanelRight=new StatusBarPanel();
    toolTip = new System.Windows.Forms.ToolTip(this.components);
    mainPanel.SuspendLayout();
    rightPanel.SuspendLayout();
    optionsTabs.SuspendLayout();
    optionsTab.SuspendLayout();
    xhtmlGroup.SuspendLayout();
    xhtmlPanel.SuspendLayout();
    adoGroup.SuspendLayout();
    adoPanel.SuspendLayout();
    codeModelGroup.SuspendLayout();
    codeModelPanel.SuspendLayout();
    languageGroup.SuspendLayout();
    languagePanel.SuspendLayout();
    versionGroup.SuspendLayout();
    versionPanel.SuspendLayout();
    leftPanel.SuspendLayout();
    leftTabs.SuspendLayout();
    iisTab.SuspendLayout();
    fileTab.SuspendLayout();
    bottomPanel.SuspendLayout();
    pathPanel.SuspendLayout();
    sitePanel.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.StatusPanelLeft)).BeginInit();
    ((System.ComponentModel.ISupportInitialize)(this.StatusPanelMiddle)).BeginInit();
    ((System.ComponentModel.ISupportInitialize)(this.StatusPanelRight)).BeginInit();
    this.SuspendLayout();
    mainPanel.Controls.Add(this.fileList);
    mainPanel.Controls.Add(this.rightPanel);
    mainPanel.Controls.Add(this.splitter);
    mainPanel.Controls.Add(this.leftPanel);
    mainPanel.Controls.Add(this.bottomPanel);
    mainPanel.Controls.Add(this.topPanel);
    mainPanel.Dock=System.Windows.Forms.DockStyle.Fill;
    mainPanel.DockPadding.Bottom=2;
    mainPanel.DockPadding.Left=2;
    mainPanel.DockPadding.Right=2;
    mainPanel.DockPadding.Top=2;
    mainPanel.Location=new System.Drawing.Point(2,2);
    mainPanel.Name="panMain";
    mainPanel.Size=new System.Drawing.Size(692,519);
    mainPanel.TabIndex=0;
    fileList.BackColor=System.Drawing.SystemColors.Window;
    fileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]{this.nameColumn,
                                                                  this.pathColumn});
    fileList.ContextMenu=this.listMenu;
    fileList.Dock=System.Windows.Forms.DockStyle.Fill;
    fileList.FullRowSelect=true;
    fileList.LargeImageList=this.largeFileImages;
    fileList.Location=new System.Drawing.Point(224,10);
    fileList.MultiSelect=false;
    fileList.Name="fList";
    fileList.Size=new System.Drawing.Size(298,459);
    fileList.SmallImageList=this.smallFileImages;
    fileList.TabIndex=2;
    fileList.DoubleClick+=new System.EventHandler(this.OnListDoubleClick);
    fileList.SelectedIndexChanged+=new System.EventHandler(this.OnListSelectionChanged);
    nameColumn.Text="Name";
    nameColumn.Width=180;
    pathColumn.Text="Path";
    pathColumn.Width=255;
    listMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{this.ConvertItem,
                                                                this.listReportItem,
                                                                this.listSeparator1,
                                                                listViewMenu,
                                                                this.listSeparator2,
                                                                this.listRefreshItem});
    listMenu.Popup+=new System.EventHandler(this.OnListMenuPopup);
    this.ConvertItem.Index=0;
    this.ConvertItem.Shortcut=System.Windows.Forms.Shortcut.F5;
    this.ConvertItem.Text="Convert";
    this.ConvertItem.Click+=new System.EventHandler(this.OnConvert);
    this.listReportItem.Index=1;
    this.listReportItem.Shortcut=System.Windows.Forms.Shortcut.F10;
    this.listReportItem.Text="Migration Report";
    this.listReportItem.Click+=new System.EventHandler(this.OnListReport);
    this.listSeparator1.Index=2;
    this.listSeparator1.Text="-";
    listViewMenu.Index=3;
    listViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
                                                                this.listLargeIconsItem,
                                                                this.listSmallIconsItem,
                                                                this.listDetailsItem,
                                                                this.listListItem});
    listViewMenu.Text="View";
    this.listLargeIconsItem.Index=0;
    this.listLargeIconsItem.Text="Large Icons";
    this.listLargeIconsItem.Click+=new System.EventHandler(this.OnListViewLargeIcons);
    this.listSmallIconsItem.Index=1;
    this.listSmallIconsItem.Text="Small Icons";
    this.listSmallIconsItem.Click+=new System.EventHandler(this.OnListViewSmallIcons);
    this.listDetailsItem.Index=2;
    this.listDetailsItem.Text="Details";
    this.listDetailsItem.Click+=new System.EventHandler(this.OnListViewDetails);
    this.listListItem.Index=3;
    this.listListItem.Text="List";
    this.listListItem.Click+=new System.EventHandler(this.OnListViewList);
    this.listSeparator2.Index=4;
    this.listSeparator2.Text="-";
    this.listRefreshItem.Enabled=false;
    this.listRefreshItem.Index=5;
    this.listRefreshItem.Text="Refresh";
    largeFileImages.ImageSize=new System.Drawing.Size(32,32);

    largeFileImages.ImageStream=((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fImageList1.ImageStream")));
    largeFileImages.TransparentColor=System.Drawing.Color.Transparent;
    smallFileImages.ImageSize=new System.Drawing.Size(16,16);

    smallFileImages.ImageStream=((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fImageList.ImageStream")));
    smallFileImages.TransparentColor=System.Drawing.Color.Transparent;
    rightPanel.Controls.Add(this.optionsTabs);
    rightPanel.Dock=System.Windows.Forms.DockStyle.Right;
    rightPanel.Location=new System.Drawing.Point(522,10);
    rightPanel.Name="panRight";
    rightPanel.Size=new System.Drawing.Size(168,459);
    rightPanel.TabIndex=5;
    optionsTabs.Controls.Add(this.optionsTab);
    optionsTabs.Dock=System.Windows.Forms.DockStyle.Fill;
    optionsTabs.ImageList=this.tabImages;
    optionsTabs.Location=new System.Drawing.Point(0,0);
    optionsTabs.Multiline=true;
    optionsTabs.Name="tabControl2";
    optionsTabs.SelectedIndex=0;
    optionsTabs.Size=new System.Drawing.Size(168,459);
    optionsTabs.TabIndex=0;
    optionsTab.Controls.Add(this.xhtmlGroup);
    optionsTab.Controls.Add(this.adoGroup);
    optionsTab.Controls.Add(this.codeModelGroup);
    optionsTab.Controls.Add(this.languageGroup);
    optionsTab.Controls.Add(this.versionGroup);
    optionsTab.Controls.Add(this.optionsTopPanel);
    optionsTab.ImageIndex=2;
    optionsTab.Location=new System.Drawing.Point(4,23);
    optionsTab.Name="tabOpts";
    optionsTab.Size=new System.Drawing.Size(160,432);
    optionsTab.TabIndex=0;
    optionsTab.Text="Options";
    xhtmlGroup.Controls.Add(this.xhtmlPanel);
    xhtmlGroup.Dock=System.Windows.Forms.DockStyle.Top;
    xhtmlGroup.Location=new System.Drawing.Point(0,352);
    xhtmlGroup.Name="groupBox2";
    xhtmlGroup.Size=new System.Drawing.Size(160,72);
    xhtmlGroup.TabIndex=8;
    xhtmlGroup.TabStop=false;
    xhtmlPanel.Controls.Add(this.xhtmlCheck);
    xhtmlPanel.Dock=System.Windows.Forms.DockStyle.Fill;
    xhtmlPanel.DockPadding.Left=10;
    xhtmlPanel.Location=new System.Drawing.Point(3,17);
    xhtmlPanel.Name="panel4";
    xhtmlPanel.Size=new System.Drawing.Size(154,52);
    xhtmlPanel.TabIndex=0;
    xhtmlCheck.Dock=System.Windows.Forms.DockStyle.Top;
    xhtmlCheck.Location=new System.Drawing.Point(10,0);
    xhtmlCheck.Name="ckH2X";
    xhtmlCheck.Size=new System.Drawing.Size(144,32);
    xhtmlCheck.TabIndex=0;
    xhtmlCheck.Text="Html to XHtml";
    this.toolTip.SetToolTip(this.xhtmlCheck,"Convert Html to XHtml");
    adoGroup.Controls.Add(this.adoPanel);
    adoGroup.Dock=System.Windows.Forms.DockStyle.Top;
    adoGroup.Location=new System.Drawing.Point(0,232);
    adoGroup.Name="groupBox4";
    adoGroup.Size=new System.Drawing.Size(160,120);
    adoGroup.TabIndex=7;
    adoGroup.TabStop=false;
    adoPanel.Controls.Add(this.adoSqlRadio);
    adoPanel.Controls.Add(this.adoOracleRadio);
    adoPanel.Controls.Add(this.adoOleRadio);
    adoPanel.Controls.Add(this.adoRcwRadio);
    adoPanel.Dock=System.Windows.Forms.DockStyle.Fill;
    adoPanel.DockPadding.Left=10;
    adoPanel.Location=new System.Drawing.Point(3,17);
    adoPanel.Name="panel6";
    adoPanel.Size=new System.Drawing.Size(154,100);
    adoPanel.TabIndex=0;
    adoSqlRadio.Dock=System.Windows.Forms.DockStyle.Fill;
    adoSqlRadio.Location=new System.Drawing.Point(10,52);
    adoSqlRadio.Name="ckAdoSql";
    adoSqlRadio.Size=new System.Drawing.Size(144,24);
    adoSqlRadio.TabIndex=11;
    adoSqlRadio.Text="ADO to pellatia.ADOSql";
    this.toolTip.SetToolTip(this.adoSqlRadio,"Convert ADO to pellatia.ADOSql");
    adoOracleRadio.Dock=System.Windows.Forms.DockStyle.Bottom;
    adoOracleRadio.Location=new System.Drawing.Point(10,76);
    adoOracleRadio.Name="ckAdoOracle";
    adoOracleRadio.Size=new System.Drawing.Size(144,24);
    adoOracleRadio.TabIndex=12;
    adoOracleRadio.Text="ADO to pellatia.ADOOra";
    this.toolTip.SetToolTip(this.adoOracleRadio,"Convert ADO to pellatia.ADOOra");
    adoOleRadio.Dock=System.Windows.Forms.DockStyle.Top;
    adoOleRadio.Location=new System.Drawing.Point(10,24);
    adoOleRadio.Name="ckAdoOle";
    adoOleRadio.Size=new System.Drawing.Size(144,28);
    adoOleRadio.TabIndex=10;
    adoOleRadio.Text="ADO to pellatia.ADOOle";
    this.toolTip.SetToolTip(this.adoOleRadio,"Convert ADO to pellatia.ADOOle ");
    adoRcwRadio.Checked=true;
    adoRcwRadio.Dock=System.Windows.Forms.DockStyle.Top;
    adoRcwRadio.Location=new System.Drawing.Point(10,0);
    adoRcwRadio.Name="ckADODB";
    adoRcwRadio.Size=new System.Drawing.Size(144,24);
    adoRcwRadio.TabIndex=9;
    adoRcwRadio.TabStop=true;
    adoRcwRadio.Text="ADO to ADO RCW";
    this.toolTip.SetToolTip(this.adoRcwRadio,"Use ADO runtime callable wrapper(RCW) in ASP.NET");
    codeModelGroup.Controls.Add(this.codeModelPanel);
    codeModelGroup.Dock=System.Windows.Forms.DockStyle.Top;
    codeModelGroup.Location=new System.Drawing.Point(0,160);
    codeModelGroup.Name="groupBox3";
    codeModelGroup.Size=new System.Drawing.Size(160,72);
    codeModelGroup.TabIndex=6;
    codeModelGroup.TabStop=false;
    codeModelPanel.Controls.Add(this.codeBehindRadio);
    codeModelPanel.Controls.Add(this.codeInlineRadio);
    codeModelPanel.Dock=System.Windows.Forms.DockStyle.Fill;
    codeModelPanel.DockPadding.Left=10;
    codeModelPanel.Location=new System.Drawing.Point(3,17);
    codeModelPanel.Name="panel7";
    codeModelPanel.Size=new System.Drawing.Size(154,52);
    codeModelPanel.TabIndex=0;
    codeBehindRadio.Dock=System.Windows.Forms.DockStyle.Top;
    codeBehindRadio.Location=new System.Drawing.Point(10,24);
    codeBehindRadio.Name="ckBehind";
    codeBehindRadio.Size=new System.Drawing.Size(144,24);
    codeBehindRadio.TabIndex=8;
    codeBehindRadio.Text="Code-Behind";
    this.toolTip.SetToolTip(this.codeBehindRadio,"Code Behind");
    codeInlineRadio.Checked=true;
    codeInlineRadio.Dock=System.Windows.Forms.DockStyle.Top;
    codeInlineRadio.Location=new System.Drawing.Point(10,0);
    codeInlineRadio.Name="ckInline";
    codeInlineRadio.Size=new System.Drawing.Size(144,24);
    codeInlineRadio.TabIndex=7;
    codeInlineRadio.TabStop=true;
    codeInlineRadio.Text="Code-Inline";
    this.toolTip.SetToolTip(this.codeInlineRadio,"Inline Code");
    languageGroup.Controls.Add(this.languagePanel);
    languageGroup.Dock=System.Windows.Forms.DockStyle.Top;
    languageGroup.Location=new System.Drawing.Point(0,88);
    languageGroup.Name="lanGrop";
    languageGroup.Size=new System.Drawing.Size(160,72);
    languageGroup.TabIndex=4;
    languageGroup.TabStop=false;
    languagePanel.Controls.Add(this.csharpRadio);
    languagePanel.Controls.Add(this.vbRadio);
    languagePanel.Dock=System.Windows.Forms.DockStyle.Fill;
    languagePanel.DockPadding.Left=10;
    languagePanel.Location=new System.Drawing.Point(3,17);
    languagePanel.Name="panel5";
    languagePanel.Size=new System.Drawing.Size(154,52);
    languagePanel.TabIndex=0;
    csharpRadio.Dock=System.Windows.Forms.DockStyle.Top;
    csharpRadio.Location=new System.Drawing.Point(10,24);
    csharpRadio.Name="ckCS";
    csharpRadio.Size=new System.Drawing.Size(144,24);
    csharpRadio.TabIndex=6;
    csharpRadio.Text="VBScript to C#";
    this.toolTip.SetToolTip(this.csharpRadio,"Convert VBScript to C#");
    vbRadio.Checked=true;
    vbRadio.Dock=System.Windows.Forms.DockStyle.Top;
    vbRadio.Location=new System.Drawing.Point(10,0);
    vbRadio.Name="ckVB";
    vbRadio.Size=new System.Drawing.Size(144,24);
    vbRadio.TabIndex=5;
    vbRadio.TabStop=true;
    vbRadio.Text="VBScript to VB.NET";
    this.toolTip.SetToolTip(this.vbRadio,"Convert VBScript to VB.NET");
    versionGroup.Controls.Add(this.versionPanel);
    versionGroup.Dock=System.Windows.Forms.DockStyle.Top;
    versionGroup.Location=new System.Drawing.Point(0,16);
    versionGroup.Name="groupBox1";
    versionGroup.RightToLeft=System.Windows.Forms.RightToLeft.No;
    versionGroup.Size=new System.Drawing.Size(160,72);
    versionGroup.TabIndex=2;
    versionGroup.TabStop=false;
    versionPanel.Controls.Add(this.asp20Radio);
    versionPanel.Controls.Add(this.asp11Radio);
    versionPanel.Dock=System.Windows.Forms.DockStyle.Fill;
    versionPanel.DockPadding.Left=10;
    versionPanel.Location=new System.Drawing.Point(3,17);
    versionPanel.Name="panel8";
    versionPanel.Size=new System.Drawing.Size(154,52);
    versionPanel.TabIndex=0;
    asp20Radio.Checked=true;
    asp20Radio.Dock=System.Windows.Forms.DockStyle.Top;
    asp20Radio.Location=new System.Drawing.Point(10,24);
    asp20Radio.Name="ckASP20";
    asp20Radio.Size=new System.Drawing.Size(144,24);
    asp20Radio.TabIndex=4;
    asp20Radio.TabStop=true;
    asp20Radio.Text="ASP to ASP.NET 2.0";
    this.toolTip.SetToolTip(this.asp20Radio,"Convert ASP to ASP.NET 2.0");
    asp11Radio.Dock=System.Windows.Forms.DockStyle.Top;
    asp11Radio.ImageAlign=System.Drawing.ContentAlignment.TopLeft;
    asp11Radio.Location=new System.Drawing.Point(10,0);
    asp11Radio.Name="ckASP11";
    asp11Radio.Size=new System.Drawing.Size(144,24);
    asp11Radio.TabIndex=3;
    asp11Radio.Text="ASP to ASP.NET 1.1";
    this.toolTip.SetToolTip(this.asp11Radio,"Convert ASP to ASP.NET 1.1");
    optionsTopPanel.Dock=System.Windows.Forms.DockStyle.Top;
    optionsTopPanel.Location=new System.Drawing.Point(0,0);
    optionsTopPanel.Name="panel3";
    optionsTopPanel.Size=new System.Drawing.Size(160,16);
    optionsTopPanel.TabIndex=1;
    tabImages.ImageSize=new System.Drawing.Size(16,16);
    tabImages.ImageStream=((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tabImageList.ImageStream")));
    tabImages.TransparentColor=System.Drawing.Color.Transparent;
    splitter.BackColor=System.Drawing.SystemColors.Control;
    splitter.Location=new System.Drawing.Point(216,10);
    splitter.MinExtra=20;
    splitter.MinSize=20;
    splitter.Name="splitter1";
    splitter.Size=new System.Drawing.Size(8,459);
    splitter.TabIndex=3;
    splitter.TabStop=false;
    leftPanel.Controls.Add(this.leftTabs);
    leftPanel.Dock=System.Windows.Forms.DockStyle.Left;
    leftPanel.Location=new System.Drawing.Point(2,10);
    leftPanel.Name="panLeft1";
    leftPanel.Size=new System.Drawing.Size(214,459);
    leftPanel.TabIndex=2;
    leftTabs.Controls.Add(this.iisTab);
    leftTabs.Controls.Add(this.fileTab);
    leftTabs.Dock=System.Windows.Forms.DockStyle.Fill;
    leftTabs.ImageList=this.tabImages;
    leftTabs.Location=new System.Drawing.Point(0,0);
    leftTabs.Name="tabControl1";
    leftTabs.SelectedIndex=0;
    leftTabs.Size=new System.Drawing.Size(214,459);
    leftTabs.TabIndex=0;
    iisTab.Controls.Add(this.iisTree);
    iisTab.ImageIndex=0;
    iisTab.Location=new System.Drawing.Point(4,23);
    iisTab.Name="tabW";
    iisTab.Size=new System.Drawing.Size(206,432);
    iisTab.TabIndex=0;
    iisTab.Text="IIS";
    iisTree.ContextMenu=this.treeMenu;
    iisTree.Dock=System.Windows.Forms.DockStyle.Fill;
    iisTree.ImageList=this.iisImages;
    iisTree.Location=new System.Drawing.Point(0,0);
    iisTree.Name="wTree";
    iisTree.Size=new System.Drawing.Size(206,432);
    iisTree.Sorted=true;
    iisTree.TabIndex=0;
    this.toolTip.SetToolTip(this.iisTree,"IIS Information");
    iisTree.MouseDown+=new System.Windows.Forms.MouseEventHandler(this.OnIisTreeMouseDown);
    iisTree.AfterExpand+=new System.Windows.Forms.TreeViewEventHandler(this.OnIisTreeAfterExpand);
    iisTree.AfterCollapse+=new System.Windows.Forms.TreeViewEventHandler(this.OnIisTreeAfterCollapse);
    iisTree.AfterSelect+=new System.Windows.Forms.TreeViewEventHandler(this.OnIisTreeAfterSelect);
    iisTree.BeforeExpand+=new System.Windows.Forms.TreeViewCancelEventHandler(this.OnIisTreeBeforeExpand);
    treeMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
                                                                IisConvertItem,
                                                                this.treeReportItem,
                                                                treeSeparator,
                                                                treeRefreshItem
                                                              });
    treeMenu.Popup+=new System.EventHandler(this.OnTreeMenuPopup);
    IisConvertItem.Index=0;
    IisConvertItem.Shortcut=System.Windows.Forms.Shortcut.F5;
    IisConvertItem.Text="&Convert";
    IisConvertItem.Click+=new System.EventHandler(this.OnTreeConvert);
    this.treeReportItem.Index=1;
    this.treeReportItem.Shortcut=System.Windows.Forms.Shortcut.F10;
    this.treeReportItem.Text="&Migration Report";
    this.treeReportItem.Click+=new System.EventHandler(this.OnTreeReport);
    treeSeparator.Index=2;
    treeSeparator.Text="-";
    treeRefreshItem.Enabled=false;
    treeRefreshItem.Index=3;
    treeRefreshItem.Text="&Refresh";
    treeRefreshItem.Click+=new System.EventHandler(this.OnRefresh);
    iisImages.ImageSize=new System.Drawing.Size(16,16);
    iisImages.ImageStream=((System.Windows.Forms.ImageListStreamer)(resources.GetObject("wImagesList.ImageStream")));
    iisImages.TransparentColor=System.Drawing.Color.Transparent;
    fileTab.Controls.Add(this.fileTree);
    fileTab.ImageIndex=1;
    fileTab.Location=new System.Drawing.Point(4,23);
    fileTab.Name="tabF";
    fileTab.Size=new System.Drawing.Size(206,432);
    fileTab.TabIndex=1;
    fileTab.Text="File";
    fileTree.ContextMenu=this.treeMenu;
    fileTree.Dock=System.Windows.Forms.DockStyle.Fill;
    fileTree.ImageList=this.smallFileImages;
    fileTree.Location=new System.Drawing.Point(0,0);
    fileTree.Name="fTree";
    fileTree.Size=new System.Drawing.Size(206,432);
    fileTree.Sorted=true;
    fileTree.TabIndex=1;
    this.toolTip.SetToolTip(this.fileTree,"Folder");
    fileTree.MouseDown+=new System.Windows.Forms.MouseEventHandler(this.OnFileTreeMouseDown);
    fileTree.AfterExpand+=new System.Windows.Forms.TreeViewEventHandler(this.OnFileTreeAfterExpand);
    fileTree.AfterCollapse+=new System.Windows.Forms.TreeViewEventHandler(this.OnFileTreeAfterCollapse);
    fileTree.AfterSelect+=new System.Windows.Forms.TreeViewEventHandler(this.OnFileTreeAfterSelect);
    fileTree.BeforeExpand+=new System.Windows.Forms.TreeViewCancelEventHandler(this.OnFileTreeBeforeExpand);
    bottomPanel.Controls.Add(this.pathPanel);
    bottomPanel.Controls.Add(this.sitePanel);
    bottomPanel.Dock=System.Windows.Forms.DockStyle.Bottom;
    bottomPanel.Location=new System.Drawing.Point(2,469);
    bottomPanel.Name="panBom1";
    bottomPanel.Size=new System.Drawing.Size(688,48);
    bottomPanel.TabIndex=1;
    pathPanel.Controls.Add(this.physicalPathLabel);
    pathPanel.Controls.Add(this.pathCaptionLabel);
    pathPanel.Dock=System.Windows.Forms.DockStyle.Top;
    pathPanel.DockPadding.Bottom=8;
    pathPanel.Location=new System.Drawing.Point(0,28);
    pathPanel.Name="panel2";
    pathPanel.Size=new System.Drawing.Size(688,20);
    pathPanel.TabIndex=3;
    physicalPathLabel.Dock=System.Windows.Forms.DockStyle.Fill;
    physicalPathLabel.Location=new System.Drawing.Point(112,0);
    physicalPathLabel.Name="realPath";
    physicalPathLabel.Size=new System.Drawing.Size(576,12);
    physicalPathLabel.TabIndex=4;
    physicalPathLabel.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
    this.toolTip.SetToolTip(this.physicalPathLabel,"The phycal path of the the virtual path");
    pathCaptionLabel.Dock=System.Windows.Forms.DockStyle.Left;
    pathCaptionLabel.Font=new System.Drawing.Font("Verdana",8.25F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((System.Byte)(0)));
    pathCaptionLabel.Location=new System.Drawing.Point(0,0);
    pathCaptionLabel.Name="label1";
    pathCaptionLabel.Size=new System.Drawing.Size(112,12);
    pathCaptionLabel.TabIndex=2;
    pathCaptionLabel.Text="Physical Path:";
    pathCaptionLabel.TextAlign=System.Drawing.ContentAlignment.MiddleRight;
    sitePanel.Controls.Add(this.siteLabel);
    sitePanel.Controls.Add(this.siteCaptionLabel);
    sitePanel.Dock=System.Windows.Forms.DockStyle.Top;
    sitePanel.DockPadding.Top=8;
    sitePanel.Location=new System.Drawing.Point(0,0);
    sitePanel.Name="panel1";
    sitePanel.Size=new System.Drawing.Size(688,28);
    sitePanel.TabIndex=2;
    siteLabel.Dock=System.Windows.Forms.DockStyle.Fill;
    siteLabel.Font=new System.Drawing.Font("Verdana",8.25F,System.Drawing.FontStyle.Bold,System.Drawing.GraphicsUnit.Point,((System.Byte)(0)));
    siteLabel.Location=new System.Drawing.Point(112,8);
    siteLabel.Name="lbWebSite";
    siteLabel.Size=new System.Drawing.Size(576,20);
    siteLabel.TabIndex=1;
    siteLabel.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
    this.toolTip.SetToolTip(this.siteLabel,"the Active WebSite what you want to convert");
    siteCaptionLabel.Dock=System.Windows.Forms.DockStyle.Left;
    siteCaptionLabel.Font=new System.Drawing.Font("Verdana",8.25F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((System.Byte)(0)));
    siteCaptionLabel.Location=new System.Drawing.Point(0,8);
    siteCaptionLabel.Name="label2";
    siteCaptionLabel.Size=new System.Drawing.Size(112,20);
    siteCaptionLabel.TabIndex=0;
    siteCaptionLabel.Text="Active WebSite:";
    siteCaptionLabel.TextAlign=System.Drawing.ContentAlignment.MiddleRight;
    topPanel.Dock=System.Windows.Forms.DockStyle.Top;
    topPanel.Location=new System.Drawing.Point(2,2);
    topPanel.Name="panTop1";
    topPanel.Size=new System.Drawing.Size(688,8);
    topPanel.TabIndex=0;
    mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
                                                                fileMenu,
                                                                viewMenu,
                                                                helpMenu});
    fileMenu.Index=0;
    fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
                                                                FileConvertItem,
                                                                this.fileReportItem,
                                                                fileSeparator,
                                                                exitItem});
    fileMenu.Text="&File";
    FileConvertItem.Index=0;
    FileConvertItem.Text="&Convert";
    FileConvertItem.Click+=new System.EventHandler(this.OnFileConvert);
    this.fileReportItem.Index=1;
    this.fileReportItem.Text="M&igration Report";
    this.fileReportItem.Click+=new System.EventHandler(this.OnFileReport);
    fileSeparator.Index=2;
    fileSeparator.Text="-";
    exitItem.Index=3;
    exitItem.Text="&Exit";
    exitItem.Click+=new System.EventHandler(this.OnExit);
    viewMenu.Index=1;
    viewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
                                                                largeIconsItem,
                                                                smallIconsItem,
                                                                detailsItem,
                                                                listItem});
    viewMenu.Text="&View";
    largeIconsItem.Index=0;
    largeIconsItem.Text="Large Icons";
    largeIconsItem.Click+=new System.EventHandler(this.OnViewLargeIcons);
    smallIconsItem.Index=1;
    smallIconsItem.Text="Small Icons";
    smallIconsItem.Click+=new System.EventHandler(this.OnViewSmallIcons);
    detailsItem.Index=2;
    detailsItem.Text="Details";
    detailsItem.Click+=new System.EventHandler(this.OnViewDetails);
    listItem.Index=3;
    listItem.Text="List";
    listItem.Click+=new System.EventHandler(this.OnViewList);
    helpMenu.Index=2;
    helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
                                                                this.documentItem,
                                                                this.onlineHelpItem,
                                                                helpSeparator,
                                                                this.aboutItem});
    helpMenu.Text="&Help";
    this.documentItem.Index=0;
    this.documentItem.Text="Document";
    this.documentItem.Click+=new System.EventHandler(this.OnDocument);
    this.onlineHelpItem.Index=1;
    this.onlineHelpItem.Text="Online Help";
    this.onlineHelpItem.Click+=new System.EventHandler(this.OnOnlineHelp);
    helpSeparator.Index=2;
    helpSeparator.Text="-";
    this.aboutItem.Index=3;
    this.aboutItem.Text="About";
    this.aboutItem.Click+=new System.EventHandler(this.OnAbout);
    this.statusBar.Location=new System.Drawing.Point(2,521);
    this.statusBar.Name="statusBar1";
    this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[]{
                                                                        this.StatusPanelLeft,
                                                                        this.StatusPanelMiddle,
                                                                        this.StatusPanelRight});
    this.statusBar.ShowPanels=true;
    this.statusBar.Size=new System.Drawing.Size(692,22);
    this.statusBar.TabIndex=1;
    this.statusBar.Text="statusBar1";
    this.StatusPanelLeft.AutoSize=System.Windows.Forms.StatusBarPanelAutoSize.Spring;
    this.StatusPanelLeft.Width=225;
    this.StatusPanelMiddle.AutoSize=System.Windows.Forms.StatusBarPanelAutoSize.Spring;
    this.StatusPanelMiddle.Width=225;
    this.StatusPanelRight.Alignment=System.Windows.Forms.HorizontalAlignment.Right;
    this.StatusPanelRight.AutoSize=System.Windows.Forms.StatusBarPanelAutoSize.Spring;
    this.StatusPanelRight.Width=225;
    this.AutoScaleBaseSize=new System.Drawing.Size(6,14);
    this.ClientSize=new System.Drawing.Size(696,545);
    this.Controls.Add(this.mainPanel);
    this.Controls.Add(this.statusBar);
    this.DockPadding.All=2;
    this.Font=new System.Drawing.Font("Verdana",8.25F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((System.Byte)(0)));
    this.Icon=((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.Menu=this.mainMenu;
    this.Name="MainGUI";
    this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text="MainGUI";
    this.WindowState=System.Windows.Forms.FormWindowState.Maximized;
    this.Load+=new System.EventHandler(this.MainForm_Load);
    mainPanel.ResumeLayout(false);
    rightPanel.ResumeLayout(false);
    optionsTabs.ResumeLayout(false);
    optionsTab.ResumeLayout(false);
    xhtmlGroup.ResumeLayout(false);
    xhtmlPanel.ResumeLayout(false);
    adoGroup.ResumeLayout(false);
    adoPanel.ResumeLayout(false);
    codeModelGroup.ResumeLayout(false);
    codeModelPanel.ResumeLayout(false);
    languageGroup.ResumeLayout(false);
    languagePanel.ResumeLayout(false);
    versionGroup.ResumeLayout(false);
    versionPanel.ResumeLayout(false);
    leftPanel.ResumeLayout(false);
    leftTabs.ResumeLayout(false);
    iisTab.ResumeLayout(false);
    fileTab.ResumeLayout(false);
    bottomPanel.ResumeLayout(false);
    pathPanel.ResumeLayout(false);
    sitePanel.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.StatusPanelLeft)).EndInit();
    ((System.ComponentModel.ISupportInitialize)(this.StatusPanelMiddle)).EndInit();
    ((System.ComponentModel.ISupportInitialize)(this.StatusPanelRight)).EndInit();
    this.ResumeLayout(false);
}

  #endregion

  #endregion
  #region Form Init
  /// <summary>
  /// Runs after construction, so the edition checks have already passed.
  /// </summary>
  private void MainForm_Load(object A, System.EventArgs B)
  {
    fileTree.Nodes.Add(fileRoot);
    fileList.View=System.Windows.Forms.View.Details;
    fileList.LabelWrap=true;
    iisTree.Nodes.Add(iisRoot);

    Activate();

    // Preselects the target version from the running CLR: major version 1 selects ASP.NET 1.1,
    // anything else selects 2.0.
    if(Environment.Version.Major==1)
      asp11Radio.Checked=true;
    else
      asp20Radio.Checked=true;
  }
  #endregion

  #region WebSite TreeView

  private void OnIisTreeMouseDown(object A,MouseEventArgs E)
  {
    // Clicking the node that is already selected does not raise AfterSelect, so the path and name
    // are refreshed here instead.
    if(iisTree.SelectedNode!=null && iisTree.SelectedNode==iisTree.GetNodeAt(E.X,E.Y))
    {
      physicalPathLabel.Text=((FolderNode)iisTree.SelectedNode).FolderPath;
      siteName=iisTree.SelectedNode.Text;
    }
    // Selects whatever is under the cursor, so a right-click selects the node before treeMenu
    // opens; a click on empty space clears the selection.
    iisTree.SelectedNode=iisTree.GetNodeAt(E.X,E.Y);
  }

  private void OnIisTreeBeforeExpand(object A, System.Windows.Forms.TreeViewCancelEventArgs B)
  {
    try
    {
      // A first child with empty text is a placeholder and is removed on the first expand. A node
      // without children makes Nodes[0] throw, and the message is shown in a box.
      if(B.Node.Nodes[0].Text=="")
      {
        B.Node.Nodes[0].Remove();
        iisTree.SelectedNode=B.Node;
      }
    }
    catch(Exception E)
    {
      System.Windows.Forms.MessageBox.Show(E.Message,
      "Error" ,MessageBoxButtons.RetryCancel,
      MessageBoxIcon.Error);
    }
  }

  private void OnIisTreeAfterExpand(object A, System.Windows.Forms.TreeViewEventArgs B)
  {
    // Swaps image 2 for 3 on expand; collapse swaps it back, and nodes showing other images are
    // left unchanged.
    if (B.Node!=null&& B.Node.ImageIndex ==2)
    {
      B.Node.ImageIndex =3;
      B.Node.SelectedImageIndex =3;
    }
  }


  private void OnIisTreeAfterCollapse(object A, System.Windows.Forms.TreeViewEventArgs B)
  {
    if(B.Node!=null&&B.Node.ImageIndex ==3)
    {
      B.Node.ImageIndex =2;
      B.Node.SelectedImageIndex =2;
    }
  }

  private void OnIisTreeAfterSelect(object A, System.Windows.Forms.TreeViewEventArgs B)
  {
    object o=iisTree.SelectedNode;
    if(o==null)
      return;

    if( ! (o is FolderNode) )
      return ;

    FolderNode F=(FolderNode)o;

    // Cleared before refilling, so entries from the previously selected node never remain in the
    // list.
    fileList.Items.Clear();

    // Children are loaded through LoadChildren only when HasPath is set, IsLoading is not and
    // IsLeaf is set; otherwise ListItems is listed as already held.
    if(F.HasPath&&!F.IsLoading&&F.IsLeaf)
    {
      F.LoadChildren();
    }
    foreach(FileItem item in F.ListItems)
    {
      fileList.Items.Add(item);
    }


    physicalPathLabel.Text=F.FolderPath;
    siteName=F.Text;
    // Set last, after the path and name; the setter also refreshes the site label and falls back
    // to an empty label if SiteTreeLoader.GetSiteName throws for this index.
    SiteIndex=F.Ordinal;
  }

  /// <summary>
  /// Double-clicking a folder item selects its node in one of the trees, which raises that tree's
  /// AfterSelect and refills the list.
  /// </summary>
  private void OnListDoubleClick(object A, System.EventArgs B)
  {
    FileItem F=null;
    foreach(ListViewItem item in fileList.SelectedItems)
    {
      if( ! (item is FileItem) )
        break;

      F=(FileItem)item;
      break;
    }
    if(F==null)
      return ;
    // Only folder items that carry a Node navigate; HasOrdinal on that node decides whether the
    // IIS tree or the file tree receives the selection.
    if(!F.IsDirectory)
      return ;
    if(F.Node==null)
      return ;
    FolderNode iisN=(FolderNode)F.Node;
    if (iisN.HasOrdinal)
    {
      iisTree.SelectedNode=iisN;
      iisTree.Select();
      return ;  
    }
    else
    {
      fileTree.SelectedNode=F.Node;
      fileTree.Select();
      return ;  
    }

  }


  #endregion
  #region File TreeView

  /// <summary>
  /// Mirrors OnIisTreeMouseDown for the file tree.
  /// </summary>
  private void OnFileTreeMouseDown(object A,MouseEventArgs E)
  {
    if(fileTree.SelectedNode!=null && fileTree.SelectedNode==fileTree.GetNodeAt(E.X,E.Y))
    {
      physicalPathLabel.Text=((FolderNode)fileTree.SelectedNode).FolderPath;
      siteName=fileTree.SelectedNode.Text;
    }
    fileTree.SelectedNode=fileTree.GetNodeAt(E.X,E.Y);
  }

  /// <summary>
  /// Same placeholder removal as OnIisTreeBeforeExpand.
  /// </summary>
  private void OnFileTreeBeforeExpand(object A, System.Windows.Forms.TreeViewCancelEventArgs B)
  {
    try
    {
      if(B.Node.Nodes[0].Text=="")
      {
        B.Node.Nodes[0].Remove();
        fileTree.SelectedNode=B.Node;
      }
    }
    catch(Exception E)
    {
      System.Windows.Forms.MessageBox.Show(E.Message,"Error",
       MessageBoxButtons.RetryCancel,MessageBoxIcon.Error);
    }    
  }

  private void OnFileTreeAfterExpand(object A, System.Windows.Forms.TreeViewEventArgs B)
  {
    if(B.Node!=null&&B.Node.ImageIndex ==2)
    {
      B.Node.ImageIndex =3;
      B.Node.SelectedImageIndex =3;
    }  
  }

  private void OnFileTreeAfterCollapse(object A, System.Windows.Forms.TreeViewEventArgs B)
  {  
    if(B.Node!=null&&B.Node.ImageIndex ==3)
    {
      B.Node.ImageIndex =2;
      B.Node.SelectedImageIndex =2;
    }  
  }

  /// <summary>
  /// Mirrors OnIisTreeAfterSelect: clear the list, load children when needed, refill, then record
  /// path, name and site index.
  /// </summary>
  private void OnFileTreeAfterSelect(object A, System.Windows.Forms.TreeViewEventArgs B)
  {
    object node=fileTree.SelectedNode;
    if(node==null)
      return;

    if( ! (node is FolderNode) )
      return ;

    FolderNode iisN=(FolderNode)node;

    fileList.Items.Clear();

    if(iisN.HasPath&&!iisN.IsLoading&&iisN.IsLeaf)
    {
      iisN.LoadChildren();
    }

    foreach(FileItem item in iisN.ListItems)
    {
      fileList.Items.Add(item);
    }

    physicalPathLabel.Text=iisN.FolderPath;
    siteName=iisN.Text;
    SiteIndex=iisN.Ordinal;
  }
  #endregion

  #region Main
  /// <summary>
  /// main function
  /// </summary>
  [STAThread]
  static void Main()
  {
    // The static constructor has already built both roots by the time this instance is created.
    Application.Run(new MainForm());
  }
  #endregion

  #region Static Constructor
  /// <summary>
  /// Runs once before the first MainForm exists, so MainForm_Load always finds both roots assigned.
  /// </summary>
  static MainForm()
  {
    fileRoot =FolderNode.CreateComputerRoot();
    iisRoot =SiteTreeLoader.LoadSiteTree();
  }
  #endregion

}
