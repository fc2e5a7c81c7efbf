/*
 * Represents one included source file shared by the pages that include it. It keeps the file's
 * name, the pages that include it, its resolved output path and a lazily built PageProcessor.
 * Creating one removes any page with the same path from BuildContext's page list, so the file is
 * not also built as a standalone page. GetRelativePath turns the output path into a link relative
 * to a given page, and the Lock and Unlock counters feed IsLocked.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;


public class SourceFile
{
    public String Name;
    public PageProcessor Target;

    public SourceFile(String name, PageProcessor owner, bool useProjectRoot)
    {
        // The name keeps its case, so the file can still be read on a case-sensitive file system.
        // Making this file also removes any page with the same path from the build list.
        Name = name;
        blnDedicateTS = useProjectRoot;
        Target = null;
        if (blnDedicateTS)
        {
            // With useProjectRoot the base folder is ProjectPath; otherwise it is the directory
            // name of the owner's root folder.
            strASPHome = BuildContext.ProjectPath;
        }
        else
        {
            strASPHome = System.IO.Path.GetDirectoryName(owner.GetRootFolder());
        }
        // Order starts at -1 and is set back to -1 whenever EnsureTarget creates a new target.
        order = -1;
        AddReference(owner);
        BuildContext.RemovePage(name);
    }

    public void Reset()
    {
        Name = null;
        Target = null;
        strASPHome = null;
        strASPXFile = null;
        if (needs != null) needs.Clear();
        needs = null;
        blnDedicateTS = false;
    }

    /// <summary>
    /// Lock and Unlock raise separate counters, and neither ever goes down. IsLocked is true once
    /// Lock has been called and Unlock never has, so after one Unlock the file stays unlocked.
    /// Reset does not touch the counters.
    /// </summary>
    public void Unlock()
    {
        cntNeedBy++;
    }

    public void Lock()
    {
        cntNeeds++;
    }

    public bool IsLocked
    {
        get { return ((cntNeeds > 0) && (cntNeedBy == 0)); }
    }

    public String Path
    {
        get { return strASPXFile; }
        set
        {

            String fileName = value;
            // A trailing ".asp" is matched without regard to case and becomes ".aspx" by replacing
            // its last three characters, so "inc/Menu.ASP" becomes "inc/Menu.aspx".
            if (fileName.ToLower().EndsWith(".asp"))
            {
                fileName = value.Substring(0, fileName.Length - 3) + "aspx";
            }

            // Without a base folder the value is stored exactly as given.
            if (strASPHome == null) strASPXFile = value;
            else
            {
                if (strASPHome.EndsWith(new String(System.IO.Path.DirectorySeparatorChar, 1)))
                {
                    strASPXFile = strASPHome + fileName;
                }
                else
                {
                    strASPXFile = strASPHome + System.IO.Path.DirectorySeparatorChar + fileName;
                }
                // GetFullPath resolves segments such as ".." into an absolute path.
                strASPXFile = System.IO.Path.GetFullPath(strASPXFile);
            }
            // The lowercased, converted name is what GetRelativePath falls back to.
            strEndFileName = fileName.ToLower();
        }
    }

    //---------------------------------------------------------------
    //  public gettter and setter
    //---------------------------------------------------------------
    public bool UseProjectRoot
    {
        get { return blnDedicateTS; }
        set { blnDedicateTS = value; }
    }

    //---------------------------------------------------------------
    //  returns the relative path for a path on asp location
    //---------------------------------------------------------------
    public String GetRelativePath(String aspPath)
    {

        // Without the project root, the lowercased name given to Path is returned as it stands.
        // Otherwise the project root is stripped from both the target's folder and aspPath's
        // folder, and both are split into segments. Shared leading segments are counted without
        // regard to case. The result has one "../" for each remaining segment of the page's
        // folder, then the target's remaining folders, then the file name, joined with '/'.
        if (!blnDedicateTS) return strEndFileName;

        try
        {
            String strProject = System.IO.Path.GetFullPath(BuildContext.ProjectPath);

            //work around some error caused for last dir(e.g. pages\)
            if (strProject.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
                strProject = strProject.Substring(0, strProject.Length - 1);

            String curLocation = System.IO.Path.GetFullPath(aspPath);
            int prefixLength = strProject.Length;



            String fullname = System.IO.Path.GetFullPath(strASPXFile);
            String fileName = System.IO.Path.GetFileName(fullname);

            String folder = System.IO.Path.GetDirectoryName(fullname);


            // Both paths must lie inside the project root. If one does not, Substring can throw,
            // and the catch returns the plain file name.
            folder = folder.Substring(prefixLength);
            String gotFullFolderDir = System.IO.Path.GetDirectoryName(curLocation);
            gotFullFolderDir = gotFullFolderDir.Substring(prefixLength);

            if (folder.StartsWith("" + System.IO.Path.DirectorySeparatorChar))
            {
                folder = folder.Substring(1);
            }

            if (folder.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
            {
                folder = folder.Substring(0, folder.Length - 1);
            }


            if (gotFullFolderDir.StartsWith("" + System.IO.Path.DirectorySeparatorChar))
            {
                gotFullFolderDir = gotFullFolderDir.Substring(1);
            }

            if (gotFullFolderDir.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
            {
                gotFullFolderDir = gotFullFolderDir.Substring(0, folder.Length - 1);
            }


            if (gotFullFolderDir.Length == 0)
                return strEndFileName;


            char[] sep = { System.IO.Path.DirectorySeparatorChar };


            String[] aspFolders = folder.Split(sep);
            String[] curArray = gotFullFolderDir.Split(sep);
            String result = null;

            if ((curArray == null) || (curArray.Length == 0))
                return strEndFileName;

            int max = Math.Min(aspFolders.Length, curArray.Length);
            int upCount = 0;
            for (upCount = 0; upCount < max; upCount++)
            {
                if (!aspFolders[upCount].ToLower().Equals(curArray[upCount].ToLower()))
                    break;
            }

            // With project C:\site, target C:\site\inc\menu.aspx and page C:\site\shop\cart.asp,
            // folder is "inc" and the page's folder is "shop". They share no segments, so finalUp
            // is 1 and the result is "../inc/menu.aspx".
            int finalUp = curArray.Length - upCount;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < finalUp; i++)
            {
                sb.Append("../");
            }

            for (int i = upCount; i < aspFolders.Length; i++)
            {
                if (aspFolders[upCount].Length > 0)
                {
                    sb.Append(aspFolders[i]);
                    sb.Append("/");
                }
            }
            sb.Append(fileName);
            result = sb.ToString();

            return result;
        }
        catch
        {
            return strEndFileName;
        }
    }

    //---------------------------------------------------------------
    //  returns the translated page
    //---------------------------------------------------------------
    public PageProcessor EnsureTarget()
    {
        // The target reads Name and writes to Path's current value, so Path should be set before
        // the first call.
        if (Target == null)
        {
            Target = new PageProcessor();
            Target.LoadIncludedFile(Name, strASPXFile);
            order = -1;
        }
        return Target;
    }

    //---------------------------------------------------------------
    //  returns the logic map, the page should check this first
    //---------------------------------------------------------------
    public SymbolNode ResolveObject(String name)
    {
        try
        {
            // A null Target or any exception gives null. The IsInitialized flag is set while
            // Lookup runs, so a nested call that reaches the same table in that time gets null
            // instead of starting another lookup.
            SymbolTable aSymbolTable = Target.GetEngine().GetSymbols();
            if (aSymbolTable.IsInitialized)
            {
                return null;
            }
            else
            {
                aSymbolTable.IsInitialized = true;
                SymbolNode logicMap = aSymbolTable.Lookup(name);
                aSymbolTable.IsInitialized = false;

                if (logicMap != null) return logicMap;

                return null;
            }
        }
        catch
        {
            return null;
        }
    }

    //---------------------------------------------------------------
    //  adds need by source
    //---------------------------------------------------------------
    public void AddReference(PageProcessor theTB)
    {
        // The list is created on first use. Each page is added once, compared with Contains.
        if (needs == null)
        {
            needs = new ArrayList();
        }

        if (!needs.Contains(theTB))
        {
            needs.Add(theTB);
        }

    }

    //---------------------------------------------------------------
    //  public getter
    //---------------------------------------------------------------

    public int ReferenceCount
    {
        // Returns 0 before any page has been added and after Reset.
        get
        {
            if (needs == null) return 0;
            return needs.Count;
        }
    }

    public ArrayList References
    {
        get { return needs; }
    }

    public int Order
    {
        get { return order; }
        set { order = value; }
    }

    private int order = -1;
    private bool blnDedicateTS = false;
    private String strEndFileName = null;
    private String strASPXFile = null;
    private String strASPHome = null;

    private int cntNeeds = 0;
    private int cntNeedBy = 0;

    private ArrayList needs = null;
}
