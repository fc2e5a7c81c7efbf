/*
 * Keeps all shared state for one conversion run in static members: the page list, a stack of the
 * page being worked on, built-in and global symbol lists, assembly references, include files,
 * messages and the debug log. Initialize must run before pages are loaded or built, because it
 * creates the lists that LoadPage, RegisterObject and FindBuiltInObject use without null checks.
 * Reset tears the state down again and closes the log. RunBuild reads Options.xml, then drives
 * every loaded page through four build passes, a license check, an upgrade pass and registry
 * processing, reporting progress to the optional ConvertForm on its UI thread. Errors go to the
 * current page's engine when a page is pushed, otherwise into Messages and the log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Xml;

//---------------------------------------------------------------
//  Translator Blackboard 
//---------------------------------------------------------------
public class BuildContext
{
    public const string PageBaseClass = "System.Web.UI.Page";

    //---------------------------------------------------------------
    //  public fields
    //---------------------------------------------------------------
    public static bool IsLicensed = false;
    public static bool UseCSharp = false;

    /// <summary>
    /// Backing field for EmbedClasses. classEmbedIn can only become true in ResetOptions, and only
    /// while this is already true and Options.xml asks for it.
    /// </summary>
    private static bool suppEmbedInClass = false;

    /// <summary>
    /// Backing value of LicenseKey, also used to build LicenseKeyPrefix. It is null until the key
    /// is set, and Reset clears it again.
    /// </summary>
    private static String strNameSpaceName = null;
    public static bool hasLicenseKey = false;
    /// <summary>
    /// Read by FileConverter.ConvertFile, which then buffers each converted file in memory and
    /// passes it through XmlFormatter before writing it out.
    /// </summary>
    public static bool UseMemoryStream = false;
    public static bool classEmbedIn = false;
    public static bool LicenseChecked = false;
    public static bool LicenseValid = false;

    public static bool EmbedClasses
    {
        get { return suppEmbedInClass; }
        set
        {
            // Clearing classEmbedIn means a changed setting only takes effect once ResetOptions
            // has read the options file again.
            suppEmbedInClass = value;
            classEmbedIn = false;
        }
    }

    /// <summary>
    /// Both options start true, and ResetOptions only ever sets them to false. Reset does not
    /// restore them, so a false read in one run stays false for later runs in the same process.
    /// </summary>
    public static bool SplitScriptEndTag = true;
    public static bool SelectCaseToIfThen = true;
    public static String TargetFrameworkVersion = "4.5";

    /// <summary>
    /// Reads Options.xml from ConversionHelpers.BinPath. When the file is missing, every option
    /// keeps its current value. Each value is lowercased and must equal the exact word, so "False"
    /// counts but " false" with a space does not. A load or parse error lands in the catch, which
    /// only clears classEmbedIn; an option already switched to false before the failure stays
    /// false. The two values are logged on every call.
    /// </summary>
    private static void ResetOptions()
    {

        String strConfigPath = ConversionHelpers.BinPath + "Options.xml";
        classEmbedIn = false;
        try
        {
            if (File.Exists(strConfigPath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(strConfigPath);
                XmlNode elem = doc.DocumentElement;
                if (elem.HasChildNodes)
                {
                    // The leading // matches an Options element at any depth, including the root
                    // element itself.
                    XmlNode attNode = elem.SelectSingleNode("//Options/ClassEmbedIn");
                    if (attNode != null)
                    {
                        if (attNode.InnerText != null)
                        {
                            if (attNode.InnerText.ToLower().Equals("true"))
                            {
                                // The file alone cannot switch class embedding on; EmbedClasses
                                // must already have been set to true.
                                if (suppEmbedInClass) classEmbedIn = true;
                            }
                        }
                    }

                    attNode = elem.SelectSingleNode("//Options/SplitScriptEndTag");
                    if (attNode != null)
                    {
                        if (attNode.InnerText != null)
                        {
                            if (attNode.InnerText.ToLower().Equals("false"))
                            {
                                SplitScriptEndTag = false;
                            }
                        }
                    }

                    attNode = elem.SelectSingleNode("//Options/SelectCaseToIfThenInCS");
                    if (attNode != null)
                    {
                        if (attNode.InnerText != null)
                        {
                            if (attNode.InnerText.ToLower().Equals("false"))
                            {
                                SelectCaseToIfThen = false;
                            }
                        }
                    }


                }
                doc = null;
            }

        }
        catch
        {
            classEmbedIn = false;
        }
        BuildContext.WriteLog("SplitScriptEndTag: " + BuildContext.SplitScriptEndTag);
        BuildContext.WriteLog("SelectCaseToIfThenInCS: " + BuildContext.SelectCaseToIfThen);
    }

    /// <summary>
    /// True only when EmbedClasses and IsLicensed are both true.
    /// </summary>
    public static bool IsReady
    {

        get
        {
            if (EmbedClasses)
            {
                if (IsLicensed)
                    return true;
                else
                    return false;
            }
            else
                return false;

        }
    }

    public static String LicenseKey
    {

        // The value must not be null, since Trim is called on it. hasLicenseKey is only ever set
        // here, so setting an empty key after a non-empty one leaves it true.
        set
        {
            strNameSpaceName = value.Trim();
            if (strNameSpaceName != "") hasLicenseKey = true;
        }

        get
        {
            return strNameSpaceName;
        }
    }

    public static String LicenseKeyPrefix
    {
        get
        {
            // Null and empty keys both give ""; any other key gets a trailing dot, so "Site" gives
            // "Site.".
            if (strNameSpaceName == null) return "";
            if (strNameSpaceName == "") return "";
            return strNameSpaceName + ".";
        }
    }

    public static String LicenseErrorMessage
    {
        get
        {
            // Includes ConversionHelpers.KeyPath. RunBuild shows this text before it ends the
            // process when the license check fails.
            return ("Fail to check the license key.  \r\n\r\n" +
            "1. Please make sure you have put the license key file in " + ConversionHelpers.KeyPath + ".\r\n\r\n" +
            "2. For evaluation customer, please contact sales@converter-vendor.example to order the software. \r\n\r\n" +
            "3. Please contact support@converter-vendor.example if this message always shows.\r\n\r\n");
        }
    }

    public static String ProductName
    {
        get
        {
            return LicenseState.LicenseErrorMessage;
        }
    }

    //---------------------------------------------------------------
    //  clean up
    //---------------------------------------------------------------
    public static void Reset()
    {
        // The log is closed first so that its closing timestamp is written. Each built-in
        // SymbolNode and each page then gets its own Reset before its list is dropped. Afterwards
        // items, builtInObjects, References and Messages are null, so Initialize must run again
        // before pages are loaded or messages are added.
        CloseLog();

        strNameSpaceName = null;

        hasLicenseKey = false;

        theExtraClassLogics = null;
        globalObjects = null;
        refferencedDlls = null;
        if (builtInObjects != null)
        {
            SymbolNode aLogicMap = null;
            for (int i = 0; i < builtInObjects.Count; i++)
            {
                aLogicMap = (SymbolNode)builtInObjects[i];
                aLogicMap.Reset();
                aLogicMap = null;
            }
            builtInObjects.Clear();
        }
        builtInObjects = null;
        RootPage = null;

        if (References != null)
        {
            References.Clear();
        }

        References = null;
        CurrentProgress = null;

        if (items != null)
        {
            PageProcessor aPage = null;
            for (int i = 0; i < items.Count; i++)
            {
                aPage = (PageProcessor)items[i];
                aPage.Reset();
                aPage = null;
            }
            items.Clear();
        }
        items = null;

        theCurrentClassLogic = null;

        if (pageStack != null)
        {
            pageStack.Clear();
        }

        pageStack = null;

        if (Messages != null)
        {
            Messages.Clear();
        }

        Messages = null;

        DocumentRegistry.ReleaseAll();
        ScriptComponentLoader.ResetLoadState();
        TypeLibLoader.Reserved();
    }


    public static void SetStatus(String strTitle)
    {
        // The conversion's worker thread hands each update to the dialog's UI thread.
        if (CurrentProgress != null && CurrentProgress.InvokeRequired)
        {
            // Invoke blocks until the UI thread has run the nested call, which then takes the
            // direct branch below.
            CurrentProgress.Invoke((MethodInvoker)delegate { SetStatus(strTitle); });
            return;
        }
        if (CurrentProgress != null)
        {
            CurrentProgress.statusLabel.Text = strTitle;
            // Refresh repaints the label at once instead of waiting for the next paint cycle.
            CurrentProgress.statusLabel.Refresh();
        }
    }

    public static void AdvanceProgress()
    {
        if (CurrentProgress == null) return;
        if (CurrentProgress.InvokeRequired)
        {
            CurrentProgress.Invoke(new MethodInvoker(AdvanceProgress));
            return;
        }
        // Stops at Maximum, because a ProgressBar throws ArgumentOutOfRangeException when Value is
        // set above Maximum.
        if (CurrentProgress.progressBar.Value + 1 > CurrentProgress.progressBar.Maximum) return;
        CurrentProgress.progressBar.Value = CurrentProgress.progressBar.Value + 1;
    }

    public static void WriteTrace(String msg)
    {
    }

    public static void AddMessage(String strInstr)
    {
        Messages.Add(new ErrorInfo(strInstr, "", 0, false));
    }

    public static void LoadAllPages()
    {
        // The root page is loaded first, followed by the extra pages in the order they were added,
        // so the build passes visit them in that order.
        if (RootPage != null) LoadPage(RootPage);

        if ((theExtraClassLogics != null))
        {
            foreach (PageProcessor extraPage in theExtraClassLogics)
            {
                LoadPage(extraPage);
            }
        }

    }

    //---------------------------------------------------------------
    //  init
    //---------------------------------------------------------------

    public static void Initialize()
    {

        // Clears per-run state. ProjectPath is set to null here, so callers assign it after
        // Initialize; WriteBuildScript later calls EndsWith on it. Messages is replaced and
        // hasErrors is cleared. InitLogicMaps can only run after builtInObjects exists, and
        // OpenDebug recreates debug.log for the new run.
        theExtraClassLogics = null;
        globalObjects = null;
        refferencedDlls = null;
        ProjectPath = null;

        // These lists must exist before InitLogicMaps fills builtInObjects and before pages are
        // loaded.
        builtInObjects = new ArrayList();
        References = new ArrayList();
        items = new ArrayList();

        theCurrentClassLogic = null;
        RootPage = null;
        Messages = new ArrayList();
        hasErrors = false;
        InitLogicMaps();
        pageStack = new Stack();
        DocumentRegistry.Initialize();
        OpenDebug();

    }

    //---------------------------------------------------------------
    //  returns the ASP Pages
    //---------------------------------------------------------------
    public static ArrayList Pages
    {
        // Returns the live list rather than a copy, so changes made through it affect the build
        // passes.
        get { return items; }
    }

    //---------------------------------------------------------------
    //  adds the assembly file of a type as reference
    //---------------------------------------------------------------
    public static void AddTypeReference(Type aType)
    {
        // Null types and types whose full name starts with "System." add no reference. The
        // module's file path is tried first and the assembly location second; if both throw, the
        // type is silently skipped.
        if (aType == null) return;
        if (aType.FullName.StartsWith("System.")) return;

        String strLocation = null;
        try
        {
            strLocation = aType.Module.FullyQualifiedName;
            AddReference(strLocation);
        }
        catch
        {
            try
            {
                strLocation = aType.Assembly.Location;
                AddReference(strLocation);
            }
            catch
            {
            }
        }
    }

    //---------------------------------------------------------------
    //  adds ref'd assemblies
    //---------------------------------------------------------------
    public static void AddReference(String strFile)
    {
        // Duplicates are found by exact, case-sensitive string comparison. References must exist,
        // which Initialize guarantees.
        if (!References.Contains(strFile))
        {
            References.Add(strFile);
        }
    }

    //---------------------------------------------------------------
    //  adds global objects
    //---------------------------------------------------------------
    public static void AddGlobalObject(SymbolNode aDictionaryClassLogic)
    {

        if (globalObjects == null)
        {
            // The list is created on first use. Nothing checks for duplicates, so FindGlobalObject
            // returns the first object added under a given key.
            globalObjects = new ArrayList();
        }
        globalObjects.Add(aDictionaryClassLogic);
    }

    //---------------------------------------------------------------
    //  writes the batch file that compiles the helper classes
    //---------------------------------------------------------------
    private static void WriteBuildScript()
    {
        // Runs only when unlicensed and global objects exist. It builds a single compiler command
        // line from the runtime directory that holds mscorlib, with output ..\bin\wsc.dll, one /r:
        // for each reference and one source file for each global object. The line goes to
        // App_Code\buildwsc.bat under ProjectPath, and any error is reported through ReportError.
        if (IsLicensed) return;
        if (globalObjects == null) return;

        Assembly coreAssembly = Assembly.Load("mscorlib.dll");
        String dll = Path.GetDirectoryName(coreAssembly.Location);

        String strCommandLine = "";

        // dll receives a trailing separator when the directory lacks one, so appending "csc.exe"
        // gives a full path in that directory.
        String strParentDir = dll;
        if (!strParentDir.EndsWith("" + Path.DirectorySeparatorChar))
            dll = strParentDir + Path.DirectorySeparatorChar;

        if (UseCSharp)
            strCommandLine = dll + "csc.exe ";
        else
            strCommandLine = dll + "vbc.exe ";

        strCommandLine += "/out:..\\bin\\wsc.dll /target:library ";

        String slnnewFileName = ProjectPath;
        // ProjectPath must be non-null here. The trailing separator is added to the shared field
        // itself, so the change lasts beyond this call.
        if (!slnnewFileName.EndsWith("" + Path.DirectorySeparatorChar))
        {
            ProjectPath = ProjectPath + (Path.DirectorySeparatorChar);
        }


        if (References != null)
        {
            String strFileName = null;
            foreach (String strFullName in References)
            {
                strFileName = Path.GetFileName(strFullName);
                // Only the file name of each reference is kept. The resulting ..\bin\ paths
                // resolve against the working directory at run time, so from App_Code they point
                // at the sibling bin folder.
                strCommandLine = strCommandLine + "/r:" + "..\\bin" + Path.DirectorySeparatorChar + strFileName + " ";
            }
        }

        if (!UseCSharp)
        {
            strCommandLine += "/imports:Microsoft.VisualBasic" + " ";
        }

        String strFilesToBeCompiled = null;
        if (UseCSharp)
            strFilesToBeCompiled = ".cs";
        else
            strFilesToBeCompiled = ".vb";
        foreach (SymbolNode aLogicMap in globalObjects)
        {
            // Each global object contributes its Name plus the language extension; a Name of
            // "Cart" adds "Cart.cs" when UseCSharp is set.
            strCommandLine = strCommandLine + aLogicMap.Name + strFilesToBeCompiled + " ";
        }

        FileInfo fi = null;
        StreamWriter sw = null;
        try
        {

            fi = new FileInfo(ProjectPath + "App_Code" + Path.DirectorySeparatorChar + "buildwsc.bat");
            //delete first
            if (fi.Exists)
            {
                // OpenWrite does not truncate, so an existing longer file is deleted first to
                // avoid leaving its tail behind the new line.
                fi.Delete();
            }

            // Encoding.Default is the system's ANSI code page on .NET Framework.
            sw = new StreamWriter(fi.OpenWrite(), System.Text.Encoding.Default);

            sw.WriteLine(strCommandLine);
            sw.Close();
        }
        catch (Exception ex)
        {
            ReportError(ex.Message);
        }
    }

    //---------------------------------------------------------------
    //  adds included files
    //---------------------------------------------------------------
    public static void AddInclude(String strFile)
    {

        // The list is created on first use and keeps each file once. RunBuild hands every entry to
        // a new ScriptComponentLoader between build passes 3 and 4.
        if (refferencedDlls == null)
        {
            refferencedDlls = new ArrayList();
        }
        if (!refferencedDlls.Contains(strFile))
        {
            refferencedDlls.Add(strFile);
        }
    }

    public static void AddExtraPage(PageProcessor aStandardClassLogic)
    {

        // Nothing checks for duplicates. LoadAllPages loads these pages, and RunBuild also runs
        // its final and upgrade steps on them directly.
        if (theExtraClassLogics == null)
        {
            theExtraClassLogics = new ArrayList();
        }
        theExtraClassLogics.Add(aStandardClassLogic);
    }

    //---------------------------------------------------------------
    //  adds page to collection
    //---------------------------------------------------------------
    public static void LoadPage(PageProcessor aPage)
    {
        // Appends without a duplicate check; items must exist.
        SetStatus("Loading " + aPage.GetFilePath());
        items.Add(aPage);
    }



    public static PageProcessor CurrentPage
    {
        get { return theCurrentClassLogic; }
    }

    /// <summary>
    /// Pushes and pops must pair up. CurrentPage always mirrors the top of the stack, and
    /// ReportError and ReportWarning route messages to that page.
    /// </summary>
    public static void PushPage(PageProcessor curNB)
    {
        theCurrentClassLogic = curNB;
        pageStack.Push(curNB);
    }


    public static void PopPage()
    {
        try
        {
            // Pop on an empty stack throws InvalidOperationException, which reaches the caller.
            pageStack.Pop();
            if (pageStack.Count > 0)
            {
                theCurrentClassLogic = (PageProcessor)pageStack.Peek();
            }
            else
            {
                theCurrentClassLogic = null;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }


    /// <summary>
    /// Matches the file path without regard to case and removes only the first match. SourceFile's
    /// constructor calls this for each included file.
    /// </summary>
    public static void RemovePage(String name)
    {
        PageProcessor aNB = null;
        for (int i = 0; i < items.Count; i++)
        {
            aNB = (PageProcessor)items[i];
            if (aNB.GetFilePath().ToLower().Equals(name.ToLower()))
            {
                items.Remove(aNB);
                return;
            }
        }
    }

    public static bool HasErrors
    {
        get { return hasErrors; }
    }

    /// <summary>
    /// The error goes to the current page's engine when possible. When no page is pushed, or the
    /// engine call throws, it is logged, hasErrors is set and a fatal entry is added to Messages.
    /// HasErrors therefore only counts errors that no page handled.
    /// </summary>
    public static void ReportError(String strMessage)
    {
        bool blnReported = false;
        if (theCurrentClassLogic != null)
        {
            try
            {
                theCurrentClassLogic.GetEngine().ReportError(strMessage);
                blnReported = true;
            }
            catch
            {
            }
        }
        if (!blnReported)
        {
            WriteLog(strMessage);
            hasErrors = true;
            Messages.Add(new ErrorInfo(strMessage, "", 0, true));
        }
    }

    /// <summary>
    /// Unlike ReportError, there is no try here, so an exception from the page engine reaches the
    /// caller.
    /// </summary>
    public static void ReportWarning(String strInstr)
    {
        if (theCurrentClassLogic != null)
        {
            theCurrentClassLogic.GetEngine().ReportWarning(strInstr);
            return;
        }
        Messages.Add(new ErrorInfo(strInstr, "", 0, false));
    }

    public static void RunBuild()
    {

        try
        {
            //get the parameter
            ResetOptions();


            PageProcessor theASPPage = null;
            // Every page can advance the bar at most five times, once in each of passes 1 to 4 and
            // once more in the upgrade pass. Three pages therefore give Maximum 15. Extra pages
            // never advance the bar.
            int totalNumber = items.Count * 5;

            if (CurrentProgress != null && CurrentProgress.InvokeRequired)
            {
                CurrentProgress.Invoke((MethodInvoker)delegate { CurrentProgress.progressBar.Maximum = totalNumber; CurrentProgress.progressBar.Value = 0; });
            }
            else if (CurrentProgress != null)
            {
                CurrentProgress.progressBar.Maximum = totalNumber;
                CurrentProgress.progressBar.Value = 0;
            }
            // Pass 1 iterates a snapshot array. An ArrayList enumerator would throw if
            // RunPendingNodes added pages, and pages added here are not visited until pass 2.
            // Pages whose path DocumentRegistry already contains skip this pass, and their
            // progress step with it.
            Object[] pageList = items.ToArray();
            foreach (PageProcessor page in pageList)
            {
                if (!DocumentRegistry.Contains(page.GetFilePath()))
                {
                    SetStatus("Building(1) " + page.GetFilePath());
                    AdvanceProgress();
                    page.RunPendingNodes();
                    System.Threading.Thread.Sleep(10);
                }
            }

            // Passes 2 to 4 index into the live list, so pages added during earlier passes are
            // included. Each page pauses 10 ms after its step.
            for (int i = 0; i < items.Count; i++)
            {
                theASPPage = (PageProcessor)items[i];
                SetStatus("Building(2) " + theASPPage.GetFilePath());
                AdvanceProgress();
                try
                {
                    theASPPage.RunSecondaryNodes();
                }
                catch (StackOverflowException ex)
                {
                    theASPPage.ReportError(ex.Message + ex.StackTrace);
                }
                System.Threading.Thread.Sleep(10);
            }

            for (int i = 0; i < items.Count; i++)
            {
                theASPPage = (PageProcessor)items[i];
                SetStatus("Building(3) " + theASPPage.GetFilePath());
                AdvanceProgress();
                try
                {
                    theASPPage.RunEngineNodes();
                }
                catch (StackOverflowException ex)
                {
                    theASPPage.ReportError(ex.Message + ex.StackTrace);
                }
                System.Threading.Thread.Sleep(10);
            }

            // Script components are loaded after pass 3 has finished and before pass 4 starts.
            if (refferencedDlls != null)
            {
                foreach (String dicClassLogic in refferencedDlls)
                {
                    new ScriptComponentLoader(dicClassLogic);
                }
            }

            for (int i = 0; i < items.Count; i++)
            {
                theASPPage = (PageProcessor)items[i];
                SetStatus("Building(4) " + theASPPage.GetFilePath());
                AdvanceProgress();
                try
                {
                    theASPPage.RunFinalNodes();
                }
                catch (StackOverflowException ex)
                {
                    theASPPage.ReportError(ex.Message + ex.StackTrace);
                }
                System.Threading.Thread.Sleep(10);
            }

            // Extra pages go through RunFinalNodes here without a progress step, and the status
            // text reuses the "Building(4)" label.
            if (theExtraClassLogics != null)
            {
                foreach (PageProcessor aStandardClassLogic in theExtraClassLogics)
                {
                    SetStatus("Building(4) " + aStandardClassLogic.GetFilePath());
                    aStandardClassLogic.RunFinalNodes();
                    System.Threading.Thread.Sleep(10);
                }
            }

            // Outside DebugMode, an invalid license shows the message and ends the whole process
            // with exit code 0, so the upgrade pass, registry processing and script writing never
            // run.
            if ((!PageProcessor.DebugMode) && (!BuildContext.LicenseValid))
            {
                MessageBox.Show(BuildContext.LicenseErrorMessage, "License Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
                return;
            }

            // Shared state is synced after all final passes and before any page is upgraded.
            DocumentRegistry.SyncSharedState();

            for (int i = 0; i < items.Count; i++)
            {
                theASPPage = (PageProcessor)items[i];
                SetStatus("Upgrading " + theASPPage.GetFilePath());
                AdvanceProgress();
                try
                {
                    theASPPage.FinishUpgrade();
                }
                catch (StackOverflowException ex)
                {
                    theASPPage.ReportError(ex.Message + ex.StackTrace);
                }
                System.Threading.Thread.Sleep(10);
            }
            if (theExtraClassLogics != null)
            {
                foreach (PageProcessor aStandardClassLogic in theExtraClassLogics)
                {
                    SetStatus("Upgrading " + aStandardClassLogic.GetFilePath());
                    aStandardClassLogic.FinishUpgrade();
                    System.Threading.Thread.Sleep(10);
                }
            }

            DocumentRegistry.ProcessAll();

            if (theExtraClassLogics != null)
            {
                // WriteBuildScript is reached only when extra pages exist, and it also returns
                // early when the program is licensed or no global objects were added.
                WriteBuildScript();
            }


        }
        catch (ExpiredException ex)
        {
            // ExpiredException reaches the caller. Any other exception becomes one fatal message
            // holding its full ToString text, and the build stops at the step where it was thrown.
            throw ex;
        }
        catch (System.Exception ex)
        {
            ReportError(ex.ToString());
        }
    }

    private static string FirstLetterToUpper(string str)
    {
        // Capitalises only the first letter and lowercases the rest, so "reQUEST" becomes
        // "Request". An empty string throws in Substring, so str must be non-empty.
        string strResult = str.Substring(0, 1).ToUpper();
        strResult += str.ToLower().Substring(1);
        return strResult;
    }

    /// <summary>
    /// scope is not used. The registered object is marked resolved with the given type name.
    /// </summary>
    public static void RegisterObject(String id, String scope, string progId)
    {
        // The id is normalised the same way, so "myCONN" is stored as "Myconn". Unlike the entries
        // made by InitLogicMaps, Level, IsMarked and Kind keep their defaults. Lookups return the
        // first matching entry, so an entry added after one with the same key is never found.
        id = FirstLetterToUpper(id);
        SymbolNode newLogicMap = new SymbolNode(id);
        newLogicMap.ResultType = new TypeReference(progId);
        newLogicMap.IsResolved = true;

        builtInObjects.Add(newLogicMap);
    }

    public static SymbolNode FindGlobalObject(String name)
    {
        // Compares LookupKey without regard to case. Returns null when nothing matches or when no
        // global object has been added; name must be non-null.
        name = name.ToLower();

        if (globalObjects != null)
        {
            foreach (SymbolNode aCL in globalObjects)
            {
                if (aCL.LookupKey.ToLower().Equals(name))
                {
                    return aCL;
                }
            }
        }
        return null;
    }

    public static SymbolNode FindBuiltInObject(String name)
    {
        // Compares LookupKey without regard to case and returns the first match. builtInObjects
        // must exist, so this throws after Reset and before the next Initialize.
        SymbolNode foundLogicMap = null;
        name = name.ToLower();
        for (int i = 0; i < builtInObjects.Count; i++)
        {
            foundLogicMap = (SymbolNode)builtInObjects[i];
            if (foundLogicMap.LookupKey.ToLower().Equals(name)) return foundLogicMap;
        }
        return null;
    }

    /// <summary>
    /// Adds six resolved, marked, level-0 entries with KindNone, mapping Application, Session,
    /// Server, Response, Request and ObjectContext to their System.Web and
    /// System.EnterpriseServices types.
    /// </summary>
    private static void InitLogicMaps()
    {
        //create dynamically created maps
        SymbolNode aLogicMap = new SymbolNode("Application");
        aLogicMap.ResultType = new TypeReference("System.Web.HttpApplicationState");
        builtInObjects.Add(aLogicMap);
        aLogicMap.Level = 0;
        aLogicMap.IsMarked = true;
        aLogicMap.Kind = SymbolTable.KindNone;
        aLogicMap.IsResolved = true;

        aLogicMap = new SymbolNode("Session");
        aLogicMap.ResultType = new TypeReference("System.Web.SessionState.HttpSessionState");
        aLogicMap.IsMarked = true;
        aLogicMap.Level = 0;
        builtInObjects.Add(aLogicMap);
        aLogicMap.IsResolved = true;
        aLogicMap.Kind = SymbolTable.KindNone;

        aLogicMap = new SymbolNode("Server");
        aLogicMap.IsMarked = true;
        aLogicMap.Level = 0;
        aLogicMap.ResultType = new TypeReference("System.Web.HttpServerUtility");
        builtInObjects.Add(aLogicMap);
        aLogicMap.IsResolved = true;
        aLogicMap.Kind = SymbolTable.KindNone;

        aLogicMap = new SymbolNode("Response");
        aLogicMap.IsMarked = true;
        aLogicMap.IsResolved = true;
        aLogicMap.Level = 0;
        aLogicMap.ResultType = new TypeReference("System.Web.HttpResponse");
        builtInObjects.Add(aLogicMap);
        aLogicMap.Kind = SymbolTable.KindNone;

        aLogicMap = new SymbolNode("Request");
        builtInObjects.Add(aLogicMap);
        aLogicMap.IsResolved = true;
        aLogicMap.IsMarked = true;
        aLogicMap.Level = 0;
        aLogicMap.ResultType = new TypeReference("System.Web.HttpRequest");
        aLogicMap.Kind = SymbolTable.KindNone;

        aLogicMap = new SymbolNode("ObjectContext");
        // This entry is created as "ObjectContext" but its Name is then set to "ContextUtil", the
        // name of its result type.
        aLogicMap.Name = "ContextUtil";
        builtInObjects.Add(aLogicMap);
        aLogicMap.IsResolved = true;
        aLogicMap.IsMarked = true;
        aLogicMap.Level = 0;
        aLogicMap.ResultType = new TypeReference("System.EnterpriseServices.ContextUtil");
        aLogicMap.Kind = SymbolTable.KindNone;
    }


    private static void OpenDebug()
    {
        //try to delete it
        FileInfo aFileInfo = new FileInfo(ConversionHelpers.LogPath + "debug.log");
        try
        {
            if (aFileInfo.Exists)
            {
                aFileInfo.Delete();
            }
        }
        catch
        { }
        theDebugFileStream = aFileInfo.CreateText();
        WriteLog(DateTime.Now.ToString());

        //Log Machine Environments
        WriteLog(Environment.OSVersion.ToString());
        WriteLog(Environment.Version.ToString());
        WriteLog("DisplayName: " + Application.CurrentCulture.DisplayName);
    }

    public static void WriteLog(String message)
    {
        // Writes to the console when no log file is open, as before Initialize or after Reset.
        if (theDebugFileStream != null)
            theDebugFileStream.WriteLine(message);
        else
            Console.WriteLine(message);
    }

    public static void CloseLog()
    {
        // Writes a closing timestamp before closing. Because the field is then set to null,
        // calling this again does nothing.
        if (theDebugFileStream != null)
        {
            theDebugFileStream.WriteLine(DateTime.Now.ToString());
            theDebugFileStream.Close();
        }
        theDebugFileStream = null;
    }

    /// <summary>
    /// Optional progress dialog. While it is null, SetStatus and AdvanceProgress do nothing.
    /// </summary>
    public static ConvertForm CurrentProgress = null;

    private static ArrayList builtInObjects;
    public static ArrayList References;
    private static ArrayList items;
    private static ArrayList globalObjects;
    private static ArrayList refferencedDlls = null;
    private static ArrayList theExtraClassLogics = null;

    public static PageProcessor RootPage = null;

    public static Stack pageStack;
    private static PageProcessor theCurrentClassLogic = null;

    /// <summary>
    /// The field initializer provides a list before the first Initialize, which replaces it; Reset
    /// sets it to null.
    /// </summary>
    public static ArrayList Messages = new ArrayList();

    /// <summary>
    /// Set only by the fallback path of ReportError and cleared by Initialize.
    /// </summary>
    private static bool hasErrors = false;

    public static String ProjectPath = null;
    public static String OutputPath = null;

    /// <summary>
    /// A format string with one placeholder, {0}, for the number of converted lines.
    /// </summary>
    public static String ConvertedLinesMessage = "ASP2ASPX has converted {0} lines ASP codes.";

    private static StreamWriter theDebugFileStream = null;
}
