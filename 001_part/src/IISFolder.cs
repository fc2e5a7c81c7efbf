using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

public class SiteTreeLoader {
    
    public SiteTreeLoader() {  	}

    /// <summary>
    /// Static and shared by every load. Each load empties it before adding sites, and GetSiteName
    /// reads it by position.
    /// </summary>
    private static ArrayList a_roots = new ArrayList();
    public static ArrayList Sites
    {
        get { return a_roots; }
    }
    /// <summary>
    /// Any index other than -1 must be in range while the list is non-empty, and the entry must be
    /// a TypeLibEntry.
    /// </summary>
    public static string GetSiteName(int index) {
        // there is no web
        // server set up
        // yet            
        if (index == -1)
            return "";

        // no servers on this
        // machine at all
        if (a_roots.Count == 0)
            return "";

        TypeLibEntry uc = (TypeLibEntry) a_roots[index];
        return uc.Text;
    }
    public const string DefaultHostName = "localhost";

    private static StreamWriter writer = null;
    /// <summary>
    /// Fallback when the metabase cannot be read. It builds one "Default Web Site" from the Virtual
    /// Roots key, where each value name is a virtual path.
    /// </summary>
    private static FolderNode GetRegistryFolders() {
        // the root folder is <m/c name>
        FolderNode root = new FolderNode(Environment.MachineName);
        root.ImageIndex = 4;
        root.SelectedImageIndex = 4;
        // only one item of this type
        root.Ordinal = 0;
        root.IsExpandable = true;
        root.FolderPath = "";
        root.Expand();


        RegistryKey rkey = null;
        try {
            // on NT and XP we need to look here
            // to add entries
            string rpath =
                @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters\Virtual Roots";
            rkey = Registry.LocalMachine.OpenSubKey(rpath);
            if (rkey == null) // no web server set up
            {
                return root;
            }
            TypeLibEntry wr = new TypeLibEntry(0);
            wr.Text = "Default Web Site";
            // TypeLibEntry hides Ordinal and IsExpandable with members of other types. wr.Ordinal
            // sets the string, and only the casts below reach the FolderNode int and bool.
            wr.Ordinal = "Default Web Site";
            wr.HasOrdinal = "1";
            ((FolderNode)wr).IsExpandable = true;
            ((FolderNode)wr).Ordinal = 0;
            Sites.Add(wr);
            root.Nodes.Add(wr);


            string[] dkeys = rkey.GetValueNames();
            string val = null;
            foreach (string s in dkeys) {
                val  = rkey.GetValue(s).ToString();
                // Only the text before the first comma is kept, so "C:\web,x,y" becomes "C:\web".
                if (val.IndexOf(",") != -1)
                    val = val.Substring(0, val.IndexOf(","));

                // AddEntry stores the key with the indexer, compared case-insensitively, so a
                // virtual root replaces a subfolder mapping of the same name.
                wr.AddEntry(s, val);
                if (s.Equals("/")) {
                    wr.FolderPath = val;
                    ((FolderNode)wr).IsExpandable = false;
                    wr.IsLoading = true;
                    wr.Expand();

                    // A missing physical path throws here and ends loading through the catch.
                    string[] subdirs = Directory.GetDirectories(val);

                    if (subdirs.Length > 0) {
                        string fname = null;
                        string fullname = null;
                        string fullname1 = null;
                      
                        foreach (string s1 in subdirs) {
                            fullname = Path.GetFullPath(s1);
                            fname = Path.GetFileName(s1);
                         
                            fullname1 = fname;
                            if (fname != null && fname.Trim().Length > 0) {
                                fname = "/" + fname;
                                // Keeps a virtual root with this name that was added earlier.
                                // For example, a value "/Scripts" and a folder "scripts"
                                // share the key "/scripts".
                                wr.AddMapping(fname, fullname);
                                FolderNode uc = new FolderNode(fullname1);
                                uc.HasPath = true;
                                uc.FolderPath = fullname;
                                uc.SelectedImageIndex = 2;
                                uc.ImageIndex = 2;
                                uc.Ordinal = 0;
                                uc.Nodes.Add("");
                                wr.Nodes.Add(uc);
                            }
                        }
                    }

                }
            }
 
        }
        catch {
        }
        finally {
            if (rkey != null) rkey.Close();
            rkey = null;
        }
        return root;
    }

    private static void OpenLogFileIISFolder() {

    }
    public static void Log(string msg) {

    }
    private static void CloseLogFileIISFolder() {
            
    }

    // get the web server values from metabase
    public static FolderNode LoadSiteTree() {
        
        OpenLogFileIISFolder();
 
        FolderNode ul = null;
        // Any failure, such as a machine without IIS or without the ADSI provider, switches to the
        // registry. The partly built tree is dropped, and Sites is emptied again.
        try {
            Sites.Clear();
            // the root uc
            ul = new FolderNode(Environment.MachineName);
            ul.ImageIndex = 4;
            ul.SelectedImageIndex = 4;
            // only one item of this type
            ul.Ordinal = 0;
            ul.IsExpandable = true;
            ul.FolderPath = "";
            ul.Expand();

            // connect to ms metabase (on this machine)
            DirectoryEntry de =
                new DirectoryEntry("IIS://localhost/W3SVC");                
            TypeLibEntry ir = null;
            // ix is the index of the server we're adding
            int ix = -1;
            // ix counts only IIsWebServer children, from 0. It matches a site's position in Sites
            // only when Sites was empty before this call.
            foreach (DirectoryEntry dn in de.Children) {

                // our first call is to determine how
                // many web server instances we have
                // there will usually be just 1
                // this code handles all possibilities

                if (dn.SchemaClassName.ToLower().Equals("iiswebserver")) {
                    Log("\r\n" + dn.SchemaClassName + ";Path:= " + dn.Path);


                    // another root is detected
                    ix++;
                    ir = new TypeLibEntry(ix);                

                    // adds the list of 
                    // vroots for this instance
                    // to the internal map
                    ir.LoadFromMetabase(dn);
                    Sites.Add(ir);
                    ul.Nodes.Add(ir);
                    ir.Expand();
                }

            }
            de.Dispose();
            de = null;
        }
        catch {
            Sites.Clear();
            ul = GetRegistryFolders();
        }
        finally {
            CloseLogFileIISFolder();
        }
        return ul;
    }
}

/// <summary>
/// Site node. It hides FolderNode members with other meanings: IsExpandable returns the site index,
/// ListItems the path map (null until first filled), Ordinal the description string, and HasOrdinal
/// the instance name.
/// </summary>
public class TypeLibEntry : FolderNode {

    public TypeLibEntry(int ind) {
        this.index = ind;
        
        roots = null;
        instance = null;
        vpath = null;
    }
    private int index;
    public new int IsExpandable {
        get { return index; }
    }
    
    private Hashtable roots = null;
    public new Hashtable ListItems {
        get { return roots; }
    }

    public void AddMapping(string p1, string p2) {
        if (roots == null) {
            // Keys compare case-insensitively, so "/Images" and "/images" are one key.
            roots = new Hashtable(
                new CaseInsensitiveHashCodeProvider(),
                   new CaseInsensitiveComparer());
        }
        if (!roots.Contains(p1))
            roots.Add(p1, p2);
    }

    public void AddEntry(string p1, string p2) {
        if (roots == null) {
            roots = new Hashtable(
                new CaseInsensitiveHashCodeProvider(),
                   new CaseInsensitiveComparer());
        }

        // The indexer replaces a duplicate key, as in LoadFromMetabase.
        roots[p1] = p2;
        // "/" is recorded in the map only. Any other path also gets a child node, so "/scripts"
        // shows as "scripts".
        if (p1.Equals("/")) return;

        // process virtual directory
        // under this root
        string fname = p1;
        if (fname.StartsWith("/"))
            fname = fname.Substring(1);

        FolderNode ul = new FolderNode(fname);
        ul.HasPath = true;
        ul.FolderPath = p2;
        ul.SelectedImageIndex = 1;
        ul.ImageIndex = 1;
        ul.Ordinal = index;
        ul.Nodes.Add("");
        base.Nodes.Add(ul);
    }

    private string vpath;
    public new string Ordinal {
        get {  return vpath;  }
        set {  vpath = value; }
    }
    private string instance = null;
    public new string HasOrdinal {
        get {  return instance;  }
        set {  instance = value; }
    }

    /// <summary>
    /// A failure anywhere ends loading silently. If ServerComment was not read by then, the label
    /// falls back to the instance name.
    /// </summary>
    public void LoadFromMetabase(DirectoryEntry de)
    {
        // the w3svc instance (usually integer)
        // ex: 1, 2, 3, ..
        instance = de.Name;
        this.IsLoading = true;
        this.HasPath = true;
        // get comment for entry
        try {
            // the schema actually contains
            // only path's to the virtual
            // root on the server (physical path)
            // and it's comment
            vpath = de.Properties["ServerComment"].Value.ToString();
            if (roots == null) {
                roots = new Hashtable(
                    new CaseInsensitiveHashCodeProvider(),
                       new CaseInsensitiveComparer());
            }
            // (now add any virtual directories)
            string vir = null;
            string pat = null;

            // the main root directory
            DirectoryEntry de1 = new DirectoryEntry("IIS://localhost/W3SVC/" + instance + "/Root");

            vir = de1.Name.ToLower();
            pat = de1.Properties["Path"].Value.ToString();
          
            FolderNode ul = null;
            string s1 = null;
            // base the item
            SelectedImageIndex = 0;
            this.ImageIndex = 0;
            // This sets the int FolderNode.Ordinal, so the base HasOrdinal is true for site index
            // 0 and up. Child nodes carry the same index.
            base.Ordinal = this.index;
            // that is "/"
            if (vir.Equals("root")) {
                vir = "/";
                this.FolderPath = pat;
                SiteTreeLoader.Log(" Root  : " + pat);

                // get all directories under the base directory
                string[] arrDirs = Directory.GetDirectories(pat);
                if (arrDirs.Length > 0) {
                    SiteTreeLoader.Log(" Subdirectory : ");
                    string fname = null;
                    string fullname = null;

                    foreach (string s0 in arrDirs) {

                        fullname = Path.GetFullPath(s0);
                        fname = Path.GetFileName(s0);

                        s1 = fname;
                        if (fname != null && fname.Trim().Length > 0) {
                            fname = "/" + fname.ToLower();
                            // Physical subfolders are written first. A virtual directory of the
                            // same name, written below with the indexer, replaces the entry. For
                            // example, folder "images" and virtual dir "Images" leave "/images"
                            // mapped to the virtual dir's path, while both still get a node.
                            roots[fname] = fullname;
                            SiteTreeLoader.Log("    " + fname + " : " + fullname);

                            ul = new FolderNode(s1);
                            ul.HasPath = true;
                            ul.FolderPath = fullname;
                            ul.SelectedImageIndex = 2;
                            ul.ImageIndex = 2;
                            ul.Ordinal = this.index;
                            ul.Nodes.Add("");
                            base.Nodes.Add(ul);
                        }
                    }
                }
            }
            roots[vir] = pat;

            SiteTreeLoader.Log(" Virtual Directory : ");
            foreach (DirectoryEntry de2 in de1.Children) {
                if (!de2.SchemaClassName.ToLower().Equals("iiswebvirtualdir"))
                    // only virtual dir types
                    continue;
                
                vir = de2.Name.ToLower();
                s1 = de2.Name;
                pat = de2.Properties["Path"].Value.ToString();
                // Drops one trailing separator, so "C:\web\" becomes "C:\web".
                if (pat.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    // we want to robustly handle the various virtual
                    // directory specifications we might receive
                    pat = pat.Substring(0,pat.Length-1);
                
                vir = "/" + vir;
                roots[vir] = pat;
                SiteTreeLoader.Log("    " + vir + " : " + pat);
                ul = new FolderNode(s1);
                ul.Ordinal = this.index;
                ul.FolderPath = pat;
                ul.HasPath = true;
                ul.SelectedImageIndex = 1;
                ul.ImageIndex = 1;
                ul.Nodes.Add("");
                base.Nodes.Add(ul);
            }

            de1.Dispose();
            de1 = null;

        } catch {
        }
        // Still null when ServerComment could not be read.
        if (vpath == null)
            vpath = instance;

        base.Text = vpath;
    }
}
