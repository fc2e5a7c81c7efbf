/*
 * Represents one source page with its tree of included pages and drives that page through
 * conversion. Loading reads the file into lines, IncludeParser splits them into SourceBlock items,
 * and these are sorted by Kind into three lists. IScriptWriter converters process the lists in
 * phases: ScanPage, InsertItems, RemoveItems, EmitMarkup, then ClearItems and Flush. UpgradeFile
 * runs all phases at once, while pages from LoadFile or LoadIncludedFile go one phase per call
 * through the Run methods and FinishUpgrade. Lookups search this page, its includes, then
 * BuildContext.RootPage, and the mSearching and mVisiting flags break include cycles.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

public class PageProcessor
{
    /// <summary>
    /// Blocks of kinds 0, 1 and 3 are sorted into mFunctionStatements.
    /// </summary>
    public const int KindInclude = 0;
    public const int KindAspCode = 1;
    public const int KindText = 3;
    /// <summary>
    /// Language ids. A block whose Kind equals BaseKindOffset plus the page's language id (110 for
    /// VBScript) is sorted into EngineNodes.
    /// </summary>
    public const int VbScriptLanguageId = 10;
    public const int UnsupportedLanguageId = 11;
    public const int KindEnd = 15;
    public const int KindSimple = 1;
    public const int KindEmpty = 0;
    public const int BaseKindOffset = 100;
    public const int ScriptKindOffset = 100;
    public const int LegacyKindOffset = 101;
    public const int NextKindOffset = 102;
    public const string IndentUnit = "    ";

    /// <summary>
    /// Blocks whose Kind equals BaseKindOffset plus the language id; they are handled by Engine.
    /// </summary>
    protected System.Collections.ArrayList EngineNodes;
    /// <summary>
    /// Include, code and text blocks (kinds 0, 1 and 3). Engine handles them after EngineNodes in
    /// every phase.
    /// </summary>
    private System.Collections.ArrayList mFunctionStatements;
    /// <summary>
    /// Receives this page's errors, its warnings and the type references added by AddScriptObject;
    /// loading sets its Position to the number of lines read.
    /// </summary>
    public CompileUnit Source;
    /// <summary>
    /// Names gathered for this page, trimmed and deduplicated case-sensitively by AddIdentifier.
    /// </summary>
    public System.Collections.ArrayList Identifiers;

    protected string FilePath = null;
    private string mWorking = null;
    /// <summary>
    /// Set from outside this class; HasClientCode and HasServerCode combine them with the flags of
    /// every include.
    /// </summary>
    public bool ClientCodeFlag = false;
    public bool ServerCodeFlag = false;
    /// <summary>
    /// Blocks of every other kind. They are handled by mConverter1, which runs before Engine in
    /// each phase.
    /// </summary>
    private System.Collections.ArrayList mClassStatements = new System.Collections.ArrayList();
    protected IScriptWriter Engine = null;
    /// <summary>
    /// Second converter for mClassStatements, created only when those blocks need it.
    /// </summary>
    private IScriptWriter mConverter1 = null;
    public bool IsIncluded = false;
    public bool IsRoot = false;
    /// <summary>
    /// Re-entrancy guard for the lookup methods. While it is set, this page answers false or
    /// returns the name as given, so pages that include each other don't recurse without end.
    /// </summary>
    private bool mSearching = false;
    /// <summary>
    /// Set while this page's includes are being walked by HasServerCode or AllIdentifiers, so an
    /// include cycle does not walk back into this page.
    /// </summary>
    private bool mVisiting = false;
    /// <summary>
    /// The key "language" selects the script language; when the key is absent, "vbscript" is used.
    /// </summary>
    public Hashtable Options = null;
    /// <summary>
    /// Set through Parent. Included pages fall back to this page's symbols when their own search
    /// finds nothing.
    /// </summary>
    private PageProcessor mParentEngine = null;
    public bool IsUpgraded = false; // to check upgraded this file
    public int LineCount = 0;
    private ArrayList mIncludes = null;
    /// <summary>
    /// Name-to-value table shared with every TypeLibLoader that RegisterAssembly creates; it is
    /// looked up with lowercased names.
    /// </summary>
    private Hashtable mEnumValues = null;
    /// <summary>
    /// When true, lookups from this page do not fall through to BuildContext.RootPage.
    /// </summary>
    public bool StopsLookup = false;
    public string Caption = null;
    private bool mOptionExplicit = false;
    public ArrayList Cache = null;
    private ArrayList mTypeLibLoaders = null;
    /// <summary>
    /// Set when ResolveDefinition returns the built-in object whose key is ObjectContext.
    /// </summary>
    public bool UsesObjectContext = false;
    /// <summary>
    /// SymbolNode entries added by AddScriptObject; ResolveDefinition searches them first.
    /// </summary>
    public ArrayList ScriptObjects = null;
    private string mInnerCsName = null;
    /// <summary>
    /// mHasError records any reported error. mFailed records only syntax errors and is what stops
    /// loading and upgrading.
    /// </summary>
    private bool mHasError = false;
    private bool mFailed = false;
    private static bool s_debugMode = false;

    public PageProcessor()
    {
        Identifiers = new ArrayList();
        mSearching = false;
        ServerCodeFlag = false;
        ClientCodeFlag = false;
    }

    /// <summary>
    /// Tells whether name is known to this page's enum table, to one of its includes, or to the
    /// root page, checked in that order and compared in lower case. It answers false at once when
    /// this page is already being searched higher up the call chain, and any exception also yields
    /// false. For example, if A includes B and B includes A, A sets its flag, B skips A, and the
    /// walk ends.
    /// </summary>
    public bool ContainsIdentifier(string name)
    {
        try
        {
            if (mSearching == true)
            {
                return (false);
            }
            name = name.ToLower();
            mSearching = true;
            if ((mEnumValues != null) && (mEnumValues.Contains(name)))
            {
                mSearching = false;
                return (true);
            }
            if (mIncludes != null)
            {
                foreach (SourceFile inc in mIncludes)
                {
                    if ((inc.Target.mSearching == false) && (inc.Target.ContainsIdentifier(name) == true))
                    {
                        mSearching = false;
                        return (true);
                    }
                }
            }
            // The root page is asked last, never asked about itself, and not asked at all when
            // StopsLookup is set.
            if ((BuildContext.RootPage != null) && (this != BuildContext.RootPage) && (StopsLookup == false) &&
                (BuildContext.RootPage.mSearching == false) &&
                (BuildContext.RootPage.ContainsIdentifier(name) == true))
            {
                mSearching = false;
                return (true);
            }
        }
        catch
        {
        }
        // Reached on no match or after an exception. The flag must be cleared here, or every later
        // lookup on this page would answer false.
        mSearching = false;
        return (false);
    }

    /// <summary>
    /// Finds a direct include by exact, case-sensitive name; includes of includes are not searched.
    /// </summary>
    public PageProcessor FindChild(string name)
    {
        if (mIncludes != null)
        {
            foreach (SourceFile inc in mIncludes)
            {
                if (inc.Name.Equals(name) == true)
                {
                    return (inc.Target);
                }
            }
        }
        return (null);
    }

    /// <summary>
    /// Returns the enum value, as a string, from the first page that contains name: this page, then
    /// its includes, then the root page. Without a match it returns the name lowercased. A
    /// re-entrant call returns the name in its original case.
    /// </summary>
    public string ResolveIdentifier(string name)
    {
        // to get full content of variable is declared in other include file
        if (mSearching == true)
        {
            return (name);
        }
        mSearching = true;
        name = name.ToLower();
        if ((mEnumValues != null) && (mEnumValues.Contains(name)))
        {
            mSearching = false;
            return (mEnumValues[name].ToString());
        }

        if (mIncludes != null)
        {
            foreach (SourceFile inc in mIncludes)
            {
                if ((inc.Target.mSearching == false) && (inc.Target.ContainsIdentifier(name) == true))
                {
                    mSearching = false;
                    return (inc.Target.ResolveIdentifier(name));
                }
            }
        }
        if ((BuildContext.RootPage != null) && (this != BuildContext.RootPage) && (StopsLookup == false) &&
            (BuildContext.RootPage.mSearching == false) &&
            (BuildContext.RootPage.ContainsIdentifier(name) == true))
        {
            mSearching = false;
            return (BuildContext.RootPage.ResolveIdentifier(name));
        }
        mSearching = false;
        return (name);
    }

    /// <summary>
    /// Lets a TypeLibLoader fill mEnumValues from the assembly and keeps the loader, so
    /// FindLibraryType can search its entries.
    /// </summary>
    public void RegisterAssembly(System.Reflection.Assembly assembly)
    {
        if (mEnumValues == null)
        {
            mEnumValues = new Hashtable();
        }
        TypeLibLoader ser = new TypeLibLoader(assembly, mEnumValues);
        if (mTypeLibLoaders == null)
        {
            mTypeLibLoaders = new ArrayList();
        }
        mTypeLibLoaders.Add(ser);
    }

    public bool IsOptionExplicit
    {
        set { mOptionExplicit = value; }
        get { return (mOptionExplicit); }
    }

    public ArrayList ChildNodes
    {
        get { return (mIncludes); }
    }

    /// <summary>
    /// True after any ReportError or MarkSyntaxError call; warnings never set it.
    /// </summary>
    public bool HasErrors()
    {
        return (mHasError);
    }

    /// <summary>
    /// True only after MarkSyntaxError.
    /// </summary>
    public bool IsFailed
    {
        get { return (mFailed); }
    }

    public void AppendChildSource(System.Text.StringBuilder builder)
    {
        PageProcessor fle = null;
        if ((mIncludes != null) && (mIncludes.Count > 0))
        {
            foreach (SourceFile include in mIncludes)
            {
                fle = include.Target;
                fle.AppendChildSource(builder);
            }
        }
    }

    /// <summary>
    /// Adds every page reachable through includes, depth first in include order. Pages already in
    /// list are skipped, so shared or cyclic includes appear once and the recursion ends.
    /// </summary>
    public void CollectDescendants(System.Collections.ArrayList list)
    {
        if ((mIncludes != null) && (mIncludes.Count > 0))
        {
            PageProcessor fle = null;
            foreach (SourceFile include in mIncludes)
            {
                fle = include.Target;
                if (list.Contains(fle) == false)
                {
                    list.Add(fle);
                    fle.CollectDescendants(list);
                }
            }
        }
    }

    /// <summary>
    /// Class name of the main converter, or a fixed placeholder when none was created.
    /// </summary>
    public string GetEngineName()
    {
        if (Engine != null)
        {
            return (Engine.GetClassName());
        }
        return ("UNKNOW");
    }

    /// <summary>
    /// Lets each converter write into the builder, all descendants first and this page last, then
    /// runs ReadBuffer in the same order. Every WriteBuffer call finishes before the first
    /// ReadBuffer call.
    /// </summary>
    public void FinalizeEngines(System.Text.StringBuilder builder)
    {
        System.Collections.ArrayList _incs = new System.Collections.ArrayList();
        CollectDescendants(_incs);
        if (_incs != null)
        {
            foreach (PageProcessor incfle in _incs)
            {
                if (incfle.Engine != null)
                {
                    incfle.Engine.WriteBuffer(builder);
                }
            }
        }
        if (Engine != null)
        {
            Engine.WriteBuffer(builder);
        }

        if (_incs != null)
        {
            foreach (PageProcessor incfle in _incs)
            {
                if (incfle.Engine != null)
                {
                    incfle.Engine.ReadBuffer(builder);
                }
            }
        }
        if (Engine != null)
        {
            Engine.ReadBuffer(builder);
        }
    }

    /// <summary>
    /// True when this page or any include at any depth has server code. mVisiting stops a cycle
    /// from re-entering a page, and the finally block clears it even when true is returned early.
    /// </summary>
    public bool HasServerCode
    {
        get
        {
            if (ServerCodeFlag)
            {
                return (true);
            }
            if ((mIncludes != null) && (mIncludes.Count > 0) && (mVisiting == false))
            {
                mVisiting = true;
                try
                {
                    for (int i = 0; i < mIncludes.Count; i++)
                    {
                        if ((((SourceFile) mIncludes[i]).Target).HasServerCode == true)
                        {
                            return (true);
                        }
                    }
                }
                finally
                {
                    mVisiting = false;
                }
            }
            return (false);
        }
    }

    /// <summary>
    /// True when this page or any include at any depth has client code.
    /// </summary>
    public bool HasClientCode
    {
        get
        {
            if (ClientCodeFlag)
            {
                return (true);
            }
            if ((mIncludes != null) && (mIncludes.Count > 0))
            {
                for (int i = 0; i < mIncludes.Count; i++)
                {
                    if ((((SourceFile) mIncludes[i]).Target).HasClientCode == true)
                    {
                        return (true);
                    }
                }
            }
            return (false);
        }
    }

    /// <summary>
    /// Merges the identifiers of every include, at any depth, into this page's own Identifiers and
    /// returns that same list, so reading the property changes the page. AddIdentifier's duplicate
    /// check keeps repeated reads from growing the list.
    /// </summary>
    public System.Collections.ArrayList AllIdentifiers
    {
        get
        {
            if ((mIncludes != null) && (mIncludes.Count > 0) && (mVisiting == false))
            {
                mVisiting = true;
                try
                {
                    for (int i = 0; i < mIncludes.Count; i++)
                    {
                        System.Collections.ArrayList s = ((SourceFile) mIncludes[i]).Target.AllIdentifiers;
                        if (s != null)
                        {
                            for (int j = 0; j < s.Count; j++)
                            {
                                this.AddIdentifier(s[j].ToString());
                            }
                        }
                    }
                }
                finally
                {
                    mVisiting = false;
                }
            }

            return (Identifiers);
        }
    }

    /// <summary>
    /// Adds an include once; the same SourceFile object is never added twice.
    /// </summary>
    public void AppendChild(SourceFile child)
    {
        if (mIncludes == null)
        {
            mIncludes = new ArrayList();
        }
        if (mIncludes.Contains(child) == false)
        {
            mIncludes.Add(child);
        }
    }

    public IScriptWriter GetEngine()
    {
        return (Engine);
    }

    /// <summary>
    /// Converter for class statements; it is null until one is needed.
    /// </summary>
    public IScriptWriter GetSecondaryEngine()
    {
        return (mConverter1);
    }

    /// <summary>
    /// Null is ignored. Names are trimmed and compared case-sensitively, so "Foo" and "foo" are
    /// both kept.
    /// </summary>
    public void AddIdentifier(string name)
    {
        if (name == null)
        {
            return;
        }
        name = name.Trim();

        if (Identifiers.Contains(name) == false)
        {
            Identifiers.Add(name);
        }
    }

    /// <summary>
    /// Searches every registered loader's entries for a LookupKey equal to name. Only the key is
    /// lowercased, so name must already be lowercase to match.
    /// </summary>
    public SymbolNode FindLibraryType(string name)
    {
        if (mTypeLibLoaders != null)
        {
            foreach (TypeLibLoader loader in mTypeLibLoaders)
            {
                ArrayList list = loader.GetEntries();
                if (list != null)
                {
                    foreach (SymbolNode cls in list)
                    {
                        if (cls.LookupKey.ToLower().Equals(name))
                        {
                            return (cls);
                        }
                    }
                }
            }
        }
        return (null);
    }

    /// <summary>
    /// Finds the symbol for a name in this order: script objects, this page's type libraries,
    /// built-in objects, includes, and the parent's symbols for an included page whose parent is
    /// another page. The root page's type libraries come last, unless StopsLookup is set or this is
    /// the root. Names compare in lower case. Any exception returns null.
    /// </summary>
    public SymbolNode ResolveDefinition(string name)
    {
        try
        {
            // Raised so that includes searched below do not walk back into this page.
            mSearching = true;
            SymbolNode s = null;
            name = name.ToLower();
            if (ScriptObjects != null)
            {
                for (int j = 0; j < ScriptObjects.Count; j++)
                {
                    s = (SymbolNode) ScriptObjects[j];
                    if (s.LookupKey.ToLower().Equals(name))
                    {
                        mSearching = false;
                        return (s);
                    }
                }
            }

            s = this.FindLibraryType(name);
            if (s != null)
            {
                mSearching = false;
                return (s);
            }
            s = BuildContext.FindBuiltInObject(name);
            if (s != null)
            {
                // The key must match exactly, including case.
                if (s.LookupKey.Equals("ObjectContext"))
                {
                    UsesObjectContext = true;
                }
                mSearching = false;
                return (s);
            }
            s = this.FindInChildren(name);
            mSearching = false;
            if ((s == null) && (IsIncluded) && (mParentEngine != null) &&
                (mParentEngine != this))
            {
                s = mParentEngine.GetEngine().GetSymbols().FindOrFallback(name);
            }
            if ((s == null) && (BuildContext.RootPage != null) &&
                (this != BuildContext.RootPage) && (StopsLookup == false))
            {
                s = BuildContext.RootPage.FindLibraryType(name);
            }
            return (s);
        }
        catch
        {
            mSearching = false;
            return (null);
        }
    }

    /// <summary>
    /// Asks each include that is not already mid-search to resolve the name, and returns the first
    /// hit or null.
    /// </summary>
    public SymbolNode FindInChildren(string name)
    {
        SymbolNode findClass = null;
        SourceFile include = null;
        if (mIncludes != null)
        {
            for (int i = 0; i < mIncludes.Count; i++)
            {
                include = (SourceFile) mIncludes[i];
                if (include.Target.mSearching == false)
                {
                    findClass = include.ResolveObject(name);

                    if (findClass != null)
                        return findClass;
                }
            }
        }
        return findClass;
    }

    public void SetOptions(System.Collections.Hashtable options)
    {
        Options = options;
    }

    /// <summary>
    /// Upper-cases the first letter and lower-cases the rest, so "SERVER" becomes "Server". name
    /// needs at least one character, because Substring throws on an empty string.
    /// </summary>
    private static string Capitalize(string name)
    {
        string B = name.Substring(0, 1).ToUpper();
        B += name.ToLower().Substring(1);
        return (B);
    }

    /// <summary>
    /// Registers a named object as a resolved SymbolNode with the capitalised name and typeName as
    /// its type. The lowercased type name is also added to Source, but only when
    /// BuildContext.LicenseValid is true, and failures there are ignored.
    /// </summary>
    public void AddScriptObject(string name, string value, string typeName)
    {
        if (ScriptObjects == null)
        {
            ScriptObjects = new System.Collections.ArrayList();
        }

        name = Capitalize(name);
        SymbolNode dec = new SymbolNode(name);
        if (BuildContext.LicenseValid)
        {
            try
            {
                Source.AddReference(typeName.ToLower());
            }
            catch
            {
            }
        }
        dec.ResultType = new TypeReference(typeName);
        dec.IsResolved = true;
        ScriptObjects.Add(dec);
    }

    /// <summary>
    /// to load and parser document file with all content parameter is file source content
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="working"></param>
    public void UpgradeFile(string fileName, string working)
    {
        // Converts a root page in one call. The page becomes BuildContext.RootPage, so lookups
        // from other pages fall back to it.
        BuildContext.PushPage(this);
        BuildContext.RootPage = this;
        IsRoot = true;
        FilePath = fileName;
        Source = new CompileUnit(fileName);
        mWorking = working;
        FileInfo file = new FileInfo(fileName);
        bool bret = file.Exists;
        System.Collections.ArrayList codeLines = new System.Collections.ArrayList();
        // OpenRead throws when the file is missing, and this is outside any try, so the exception
        // reaches the caller. Text is decoded with the system's default code page.
        StreamReader s = new StreamReader(file.OpenRead(), System.Text.Encoding.Default);
        string line = null;
        while (true)
        {
            line = s.ReadLine();
            if (line == null)
            {
                break;
            }
            // ReadLine strips line endings, so each line gets "\n" back before parsing.
            codeLines.Add(line + "\n");
        }
        LineCount = codeLines.Count;
        try
        {
            s.Close();
        }
        catch
        {
        }
        Source.Position = codeLines.Count;
        IncludeParser includeParser = new IncludeParser(codeLines, fileName, this);
        // Parsing may call MarkSyntaxError, which sets IsFailed and ends the upgrade just below.
        includeParser.ParseAll();
        // The block list is taken before the parser is reset.
        System.Collections.ArrayList toks = includeParser.Blocks;
        includeParser.Reset();
        includeParser = null;
        if (this.IsFailed == true)
        {
            BuildContext.WriteTrace("Not upgraded " + FilePath);
            return;
        }
        try
        {
            int ntoks = toks.Count;
            SourceBlock token = null;
            // The option must equal "vbscript" exactly, including case. Any other value is
            // reported as an error and stops the upgrade.
            string language = "vbscript";
            if (Options != null)
            {
                if (Options.ContainsKey("language"))
                {
                    language = (string) Options["language"];
                }
            }
            int iLanguage = 1;
            if (language.Equals("vbscript"))
            {
                // UseCSharp selects PageConverter2; otherwise PageConverter is used.
                if (BuildContext.UseCSharp)
                {
                    Engine = new PageConverter2(this);
                }
                else
                {
                    Engine = new PageConverter(this);
                }
                iLanguage = VbScriptLanguageId;
            }
            else
            {
                iLanguage = UnsupportedLanguageId;
                string strUnsupport = "ErrUnsupport_Language";
                object[] param = {language};
                ReportError(ResourceLookup.GetFormattedString(strUnsupport, param));
                return;
            }

            // Sorts blocks into three lists: kinds 0, 1 and 3 to mFunctionStatements, kind 110 to
            // EngineNodes, and the rest to mClassStatements. Source order is kept within each
            // list.
            for (int i = 0; i < ntoks; i++)
            {
                token = (SourceBlock) toks[i];
                if ((token.Kind == KindInclude) || (token.Kind == KindAspCode) ||
                    (token.Kind == KindText)) // html block
                {
                    if (mFunctionStatements == null)
                    {
                        mFunctionStatements = new ArrayList();
                    }
                    mFunctionStatements.Add(token);
                }
                else if (token.Kind == BaseKindOffset + iLanguage)
                {
                    if (EngineNodes == null)
                    {
                        EngineNodes = new ArrayList();
                    }
                    EngineNodes.Add(token);
                }
                else
                {
                    mClassStatements.Add(token);
                }
            }
            token = null;
            if (mClassStatements != null)
            {
                if ((mConverter1 == null) && (iLanguage != VbScriptLanguageId))
                {
                    if (BuildContext.UseCSharp)
                    {
                        mConverter1 = new PageConverter2(this);
                    }
                    else
                    {
                        mConverter1 = new PageConverter(this);
                    }
                }

                // ScanPage phase: class statements when a second converter exists, then engine
                // nodes, then include, code and text blocks. Every later phase keeps this order
                // and returns on a converter failure.
                if ((mClassStatements.Count > 0) && (mConverter1 != null))
                {
                    mConverter1.ScanPage(mClassStatements);
                }
                if ((mConverter1 != null) && (mConverter1.HasFailed() == true))
                {
                    return;
                }
            }

            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.ScanPage(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.ScanPage(mFunctionStatements);
            }

            if (mClassStatements != null)
            {
                if ((mConverter1 == null) && (iLanguage != VbScriptLanguageId))
                {
                    if (BuildContext.UseCSharp)
                    {
                        mConverter1 = new PageConverter2(this);
                    }
                    else
                    {
                        mConverter1 = new PageConverter(this);
                    }
                }
                if ((mClassStatements.Count > 0) && (mConverter1 != null))
                {
                    // InsertItems phase.
                    mConverter1.InsertItems(mClassStatements);
                }
                if ((mConverter1 != null) && (mConverter1.HasFailed() == true))
                {
                    return;
                }
            }
            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.InsertItems(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.InsertItems(mFunctionStatements);
            }

            if (Engine != null && Engine.HasFailed() == true)
            {
                BuildContext.WriteTrace("Not upgraded  " + FilePath + " !!!");
                return;
            }

            if ((mClassStatements != null) && (mClassStatements.Count > 0) && (mConverter1 != null))
            {
                // RemoveItems phase.
                mConverter1.RemoveItems(mClassStatements);
                if (mConverter1.HasFailed() == true)
                {
                    BuildContext.WriteTrace("Not upgraded  " + FilePath + " !!!");
                    return;
                }
            }

            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.RemoveItems(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.RemoveItems(mFunctionStatements);
            }

            if (Engine != null && Engine.HasFailed() == true)
            {
                BuildContext.WriteTrace("Not upgraded  " + FilePath + " !!!");
                return;
            }
            if ((mClassStatements != null) && (mClassStatements.Count > 0) && (mConverter1 != null))
            {
                // EmitMarkup phase.
                mConverter1.EmitMarkup(mClassStatements);
            }
            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.EmitMarkup(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.EmitMarkup(mFunctionStatements);
            }

            if (Engine != null && Engine.HasFailed() == true)
            {
                BuildContext.WriteTrace("Not upgraded  " + FilePath + " !!!");
                return;
            }
            // Clears the lists, flushes Engine and marks the page as upgraded.
            this.FinishUpgrade();
        }
        catch (ExpiredException e)
        {
            // ExpiredException passes on to the caller; any other exception becomes an error on
            // this page.
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError(e.Message);
        }
        BuildContext.PopPage();
    }

    /// <summary>
    /// to get the documented file
    /// </summary>
    /// <returns></returns>
    public string GetFilePath()
    {
        return (FilePath);
    }

    public string Name
    {
        set { mInnerCsName = value; }
        get { return (mInnerCsName); }
    }

    /// <summary>
    /// to get document path
    /// </summary>
    /// <returns></returns>
    public string GetRootFolder()
    {
        return (mWorking);
    }

    /// <summary>
    /// Loads a page and sorts its blocks without converting them, registering the page through
    /// BuildContext.LoadPage. The Run methods and FinishUpgrade then convert it phase by phase.
    /// Unlike UpgradeFile, it does not make the page the root.
    /// </summary>
    public void LoadFile(string filename, string working)
    {
        Source = new CompileUnit(filename);
        FilePath = filename;
        BuildContext.LoadPage(this);
        mWorking = working;
        FileInfo file = new FileInfo(filename);
        bool bret = file.Exists;
        System.Collections.ArrayList codeLines = new System.Collections.ArrayList();
        StreamReader s = new StreamReader(file.OpenRead(), System.Text.Encoding.Default);

        string line = null;
        while (true)
        {
            line = s.ReadLine();
            if (line == null)
            {
                break;
            }
            codeLines.Add(line + "\n");
        }

        try
        {
            s.Close();
        }
        catch
        {
        }

        LineCount = codeLines.Count;
        Source.Position = codeLines.Count;
        IncludeParser includeParser = new IncludeParser(codeLines, filename, this);
        includeParser.ParseAll();
        // A syntax error found during parsing ends loading with the block lists empty.
        if (this.IsFailed == true)
        {
            BuildContext.WriteTrace("Not upgraded " + FilePath);
            return;
        }
        System.Collections.ArrayList toks = includeParser.Blocks;
        try
        {
            int ntoks = toks.Count;
            SourceBlock token = null;
            string language = "vbscript";
            if (Options != null)
            {
                if (Options.ContainsKey("language"))
                {
                    language = (string) Options["language"];
                }
            }
            int iLanguage = 1;
            if (language.Equals("vbscript"))
            {
                if (BuildContext.UseCSharp)
                {
                    Engine = new PageConverter2(this);
                }
                else
                {
                    Engine = new PageConverter(this);
                }
                iLanguage = VbScriptLanguageId;
            }
            else
            {
                iLanguage = UnsupportedLanguageId;
                string strUnsupport = "ErrUnsupport_Language";
                object[] param = {language};
                ReportError(ResourceLookup.GetFormattedString(strUnsupport, param));
                return;
            }

            for (int i = 0; i < ntoks; i++)
            {
                token = (SourceBlock) toks[i];
                if ((token.Kind == KindInclude) || (token.Kind == KindAspCode) ||
                    (token.Kind == KindText)) // html block
                {
                    if (mFunctionStatements == null)
                    {
                        mFunctionStatements = new ArrayList();
                    }
                    mFunctionStatements.Add(token);
                }
                else if (token.Kind == BaseKindOffset + iLanguage)
                {
                    if (EngineNodes == null)
                    {
                        EngineNodes = new ArrayList();
                    }
                    EngineNodes.Add(token);
                }
                else
                {
                    mClassStatements.Add(token);
                }
            }
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            BuildContext.WriteTrace(e.Message);
            this.ReportError(e.Message);
        }
    }

    /// <summary>
    /// Loads an included page and marks it IsIncluded, so ResolveDefinition and
    /// ResolveObjectDefinition can fall back to its parent. A missing file is reported as an error
    /// instead of throwing. Blocks are sorted as in UpgradeFile but not converted.
    /// </summary>
    public void LoadIncludedFile(string filename, string working)
    {
        Source = new CompileUnit(filename);
        IsIncluded = true;
        FilePath = filename;
        mWorking = working;
        FileInfo file = new FileInfo(filename);
        if (file.Exists == false)
        {
            string strNotFound = "ErrNotFound_IncludedFile";
            object[] param = {filename};
            ReportError(ResourceLookup.GetFormattedString(strNotFound, param));
            return;
        }
        System.Collections.ArrayList codeLines = new System.Collections.ArrayList();
        StreamReader s = new StreamReader(file.OpenRead(), System.Text.Encoding.Default);
        string line = null;
        while (true)
        {
            line = s.ReadLine();
            if (line == null)
            {
                break;
            }
            codeLines.Add(line + "\n");
        }
        try
        {
            s.Close();
        }
        catch
        {
        }

        LineCount = codeLines.Count;
        Source.Position = codeLines.Count;
        IncludeParser includeParser = new IncludeParser(codeLines, filename, this);
        includeParser.ParseAll();
        if (this.IsFailed == true)
        {
            BuildContext.WriteTrace("Not upgraded " + FilePath);
            return;
        }
        System.Collections.ArrayList toks = includeParser.Blocks;
        try
        {
            int ntoks = toks.Count;
            SourceBlock token = null;
            string language = "vbscript";
            if (Options != null)
            {
                if (Options.ContainsKey("language"))
                {
                    language = (string) Options["language"];
                }
            }
            int iLanguage = 1;
            if (language.Equals("vbscript"))
            {
                if (BuildContext.UseCSharp)
                {
                    Engine = new PageConverter2(this);
                }
                else
                {
                    Engine = new PageConverter(this);
                }
                iLanguage = VbScriptLanguageId;
            }
            else
            {
                iLanguage = UnsupportedLanguageId;
                string strUnsupp = "ErrUnsupport_Language";
                object[] param = {language};
                ReportError(ResourceLookup.GetFormattedString(strUnsupp, param));
                return;
            }

            for (int i = 0; i < ntoks; i++)
            {
                token = (SourceBlock) toks[i];
                if ((token.Kind == KindInclude) || (token.Kind == KindAspCode) ||
                    (token.Kind == KindText)) // html block
                {
                    if (mFunctionStatements == null)
                    {
                        mFunctionStatements = new ArrayList();
                    }
                    mFunctionStatements.Add(token);
                }
                else if (token.Kind == BaseKindOffset + iLanguage)
                {
                    if (EngineNodes == null)
                    {
                        EngineNodes = new ArrayList();
                    }
                    EngineNodes.Add(token);
                }
                else
                {
                    mClassStatements.Add(token);
                }
            }
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError(e.Message + " : " + e.StackTrace);
            BuildContext.WriteTrace(e.StackTrace);
        }
    }

    /// <summary>
    /// Runs the ScanPage phase, class statements first, creating mConverter1 when they exist. If
    /// that converter fails, or no Engine exists because the language was unsupported, the engine
    /// lists are skipped.
    /// </summary>
    public void RunPendingNodes()
    {
        BuildContext.PushPage(this);

        try
        {
            if ((mClassStatements != null) && (mClassStatements.Count > 0))
            {
                if (mConverter1 == null)
                {
                    if (BuildContext.UseCSharp)
                    {
                        mConverter1 = new PageConverter2(this);
                    }
                    else
                    {
                        mConverter1 = new PageConverter(this);
                    }
                }
                mConverter1.ScanPage(mClassStatements);
                if ((mConverter1 != null) && (mConverter1.HasFailed() == true))
                {
                    return;
                }
            }

            if (Engine == null)
            {
                return;
            }

            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.ScanPage(EngineNodes);
            }
            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.ScanPage(mFunctionStatements);
            }
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError("Engine.cs: 1039: " + e.Message + "  " + e.StackTrace);
        }

        BuildContext.PopPage();
    }

    /// <summary>
    /// Runs the InsertItems phase in the same order. Unlike RunPendingNodes, it does not check the
    /// converter for failure before the engine lists.
    /// </summary>
    public void RunSecondaryNodes()
    {
        BuildContext.PushPage(this);

        try
        {
            if ((mClassStatements != null) && (mClassStatements.Count > 0))
            {
                if (mConverter1 == null)
                {
                    if (BuildContext.UseCSharp)
                    {
                        mConverter1 = new PageConverter2(this);
                    }
                    else
                    {
                        mConverter1 = new PageConverter(this);
                    }
                }
                mConverter1.InsertItems(mClassStatements);
            }

            if (Engine == null)
            {
                return;
            }

            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.InsertItems(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.InsertItems(mFunctionStatements);
            }
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError(e.Message + "  " + e.StackTrace);
        }
        BuildContext.PopPage();
    }

    /// <summary>
    /// Runs the RemoveItems phase. Class statements are handled only when mConverter1 already
    /// exists, and that converter's failure skips the engine lists.
    /// </summary>
    public void RunEngineNodes()
    {
        BuildContext.PushPage(this);
        try
        {
            if ((mClassStatements != null) && (mClassStatements.Count > 0) && (mConverter1 != null))
            {
                mConverter1.RemoveItems(mClassStatements);
                if (mConverter1.HasFailed() == true)
                {
                    return;
                }
            }

            if ((Engine == null) && (mFailed == true))
            {
                return;
            }
            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.RemoveItems(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.RemoveItems(mFunctionStatements);
            }
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError("Engine.cs: 1134: " + e.Message + " : " + e.StackTrace);
        }

        BuildContext.PopPage();
    }

    /// <summary>
    /// Runs the EmitMarkup phase: class statements first, then engine nodes, then include, code and
    /// text blocks.
    /// </summary>
    public void RunFinalNodes()
    {
        BuildContext.PushPage(this);
        try
        {
            if ((mClassStatements != null) && (mClassStatements.Count > 0) && (mConverter1 != null))
            {
                mConverter1.EmitMarkup(mClassStatements);
            }

            if (Engine == null)
            {
                return;
            }

            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.EmitMarkup(EngineNodes);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.EmitMarkup(mFunctionStatements);
            }
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError(e.Message + "  " + e.StackTrace);
        }
        BuildContext.PopPage();
    }

    /// <summary>
    /// Last phase: ClearItems on each list, then Engine.Flush. IsUpgraded is set whether or not the
    /// engine reports failure; the outcome shows only in the trace message.
    /// </summary>
    public void FinishUpgrade()
    {
        BuildContext.PushPage(this);
        try
        {
            if ((mClassStatements != null) && (mClassStatements.Count > 0) && (mConverter1 != null))
            {
                mConverter1.ClearItems(mClassStatements);
            }

            if (mFunctionStatements != null && mFunctionStatements.Count > 0)
            {
                Engine.ClearItems(mFunctionStatements);
            }

            if (EngineNodes != null && EngineNodes.Count > 0)
            {
                Engine.ClearItems(EngineNodes);
            }

            if (Engine == null)
            {
                return;
            }

            if (Engine != null)
            {
                Engine.Flush();
            }
            if (Engine != null && Engine.HasFailed() == true)
            {
                BuildContext.WriteTrace("Not upgraded  " + FilePath + " !!!");
            }
            else
            {
                BuildContext.WriteTrace("Upgraded " + FilePath + " Done ");
            }
            this.IsUpgraded = true;
        }
        catch (ExpiredException e)
        {
            throw (e);
        }
        catch (Exception e)
        {
            this.ReportError(e.Message + "  " + e.StackTrace);
        }
        BuildContext.PopPage();
    }

    public ArrayList GetCommonNodes()
    {
        return (mFunctionStatements);
    }

    public bool IsAborted
    {
        get { return (mFailed); }
    }

    public void MarkSyntaxError()
    {
        mFailed = true;
        mHasError = true;
        BuildContext.WriteLog(FilePath + " : Syntax error ");
        Source.AddEntry(new ErrorInfo("Syntax error", FilePath, 0, true));
    }

    /// <summary>
    /// Same as the overload above, but the entry carries the given file and line.
    /// </summary>
    public void MarkSyntaxError(string fileName, int line)
    {
        mFailed = true;
        mHasError = true;
        BuildContext.WriteLog(FilePath + " : Syntax error : " + line);
        Source.AddEntry(new ErrorInfo("Syntax error", fileName, line, true));
    }

    public void ReportError(string error)
    {
        mHasError = true;
        BuildContext.WriteLog(FilePath + " : " + error);
        Source.AddEntry(new ErrorInfo(error, FilePath, 0, true));
    }

    /// <summary>
    /// Adds a non-fatal entry and leaves both error flags unchanged.
    /// </summary>
    public void ReportWarning(string message)
    {
        Source.AddEntry(new ErrorInfo(message, FilePath, 0, false));
        BuildContext.WriteLog(FilePath + " : " + message);
    }

    public void ReportWarning(string message, string fileName, int line)
    {
        Source.AddEntry(new ErrorInfo(message, fileName, line, false));
        BuildContext.WriteLog(fileName + " : " + message + " : " + line);
    }

    /// <summary>
    /// Sets HasErrors only and records a fatal entry at the given file and line.
    /// </summary>
    public void ReportError(string message, string fileName, int line)
    {
        mHasError = true;
        BuildContext.WriteLog(fileName + " : " + message + " : " + line);
        Source.AddEntry(new ErrorInfo(message, fileName, line, true));
    }

    public PageProcessor Parent
    {
        set { mParentEngine = value; }
    }

    /// <summary>
    /// Takes an include out of mIncludes and makes this page its Parent, so lookups that fail in
    /// that page fall back to this page's symbols. mIncludes must already exist.
    /// </summary>
    public void RemoveChild(SourceFile child)
    {
        mIncludes.Remove(child);
        PageProcessor looked = child.EnsureTarget();
        looked.Parent = this;
    }

    /// <summary>
    /// Puts an include back and clears its Parent. Unlike AppendChild, it does not check for
    /// duplicates.
    /// </summary>
    public void InsertChild(SourceFile child)
    {
        mIncludes.Add(child);
        PageProcessor looked = child.EnsureTarget();
        looked.Parent = null;
    }

    /// <summary>
    /// A node whose Namespace equals this page's path is returned as it is. Otherwise the search
    /// covers this page's engine symbols, then its includes, then the parent's symbols for an
    /// included page. Without an Engine the lookup throws, and null is returned.
    /// </summary>
    public SymbolNode ResolveObjectDefinition(SymbolNode node)
    {
        try
        {
            if ((node.Namespace != null) && (node.Namespace.Equals(FilePath)))
            {
                return (node);
            }
            mSearching = true;
            SymbolNode dec = null;

            string vn = node.Name.ToLower();

            dec = Engine.GetSymbols().Lookup(vn);
            if (dec == null)
            {
                dec = this.FindInChildren(vn);
            }
            mSearching = false;
            if ((dec == null) && (IsIncluded) && (mParentEngine != null) &&
                (mParentEngine != this))
            {
                dec = mParentEngine.GetEngine().GetSymbols().FindOrFallback(vn);
            }
            return (dec);
        }
        catch
        {
            mSearching = false;
            return (null);
        }
    }

    /// <summary>
    /// Releases the converters, block lists, Source, includes and cache. Options is cleared in
    /// place, so any other holder of the same Hashtable sees it emptied. Identifiers, ScriptObjects
    /// and the flags are left unchanged.
    /// </summary>
    public void Reset()
    {
        FilePath = null;
        mWorking = null;
        if (EngineNodes != null)
        {
            for (int i = 0; i < EngineNodes.Count; i++)
            {
                ((SourceBlock) EngineNodes[i]).Clear();
            }
            EngineNodes.Clear();
            EngineNodes = null;
        }

        if (mFunctionStatements != null)
        {
            for (int i = 0; i < mFunctionStatements.Count; i++)
            {
                ((SourceBlock) mFunctionStatements[i]).Clear();
            }
            mFunctionStatements.Clear();
            mFunctionStatements = null;
        }

        if (mClassStatements != null)
        {
            mClassStatements.Clear();
            mClassStatements = null;
        }
        if (Engine != null)
        {
            Engine.Release();
        }
        Engine = null;

        if (mConverter1 != null)
        {
            mConverter1.Release();
        }
        mConverter1 = null;

        if (Source != null)
        {
            Source.Reset();
        }
        Source = null;
        if (Options != null)
        {
            Options.Clear();
            Options = null;
        }
        mParentEngine = null;
        if (mIncludes != null)
        {
            mIncludes.Clear();
            mIncludes = null;
        }
        if (Cache != null)
        {
            Cache.Clear();
            Cache = null;
        }
    }

    /// <summary>
    /// to get Xml documentation of this source file
    /// </summary>
    /// <returns></returns>
    public virtual XmlNode GetXmlNode()
    {
        return (null);
    }

    /// <summary>
    /// The namespace followed by a dot, or an empty string when GetRelativeNamespace returns null.
    /// </summary>
    public string GetQualifiedPrefix()
    {
        string B = this.GetRelativeNamespace();
        if (B != null)
        {
            return (B + ".");
        }
        else
        {
            return ("");
        }
    }

    /// <summary>
    /// to get name space of this page
    /// </summary>
    /// <returns></returns>
    public string GetRelativeNamespace()
    {
        // Builds a dotted namespace from the page folder's path relative to
        // BuildContext.ProjectPath, prefixed by BuildContext.LicenseKey when one is set. A folder
        // one level below the root gives "\site", whose directory name "\" trims to empty, so the
        // result is the key alone or null. A folder outside the root keeps its full path, with
        // separators turned into dots.
        string strRootDir = System.IO.Path.GetFullPath(BuildContext.ProjectPath);
        string working = System.IO.Path.GetFullPath(this.GetRootFolder());
        if (working.StartsWith(strRootDir))
        {
            working = working.Substring(strRootDir.Length);
            // GetDirectoryName after removing the root prefix drops the last folder segment, e.g.
            // "\a\b" becomes "\a" and then "a".
            working = (working.Length > 0) ? System.IO.Path.GetDirectoryName(working) : working;
            working = (working == null) ? "" : working.TrimStart(System.IO.Path.DirectorySeparatorChar);
        }
        if (working.Length > 0)
        {
            working = working.Replace(System.IO.Path.DirectorySeparatorChar, '.');

            if (BuildContext.hasLicenseKey == true)
            {
                return (BuildContext.LicenseKey + "." + working);
            }
            else
            {
                return (working);
            }
        }
        else
        {
            if (BuildContext.hasLicenseKey == true)
            {
                return (BuildContext.LicenseKey);
            }
            else
            {
                return (null);
            }
        }
    }

    /// <summary>
    /// Adds this page's lines to those of its direct includes and their direct includes. Pages
    /// deeper than two levels are not counted, and an include reached twice is counted twice.
    /// </summary>
    public int CountLines()
    {
        int sum = LineCount;
        if (mIncludes != null)
        {
            foreach (SourceFile inc in mIncludes)
            {
                sum += inc.Target.LineCount;
                if (inc.Target.mIncludes != null)
                {
                    foreach (SourceFile ii in inc.Target.mIncludes)
                    {
                        sum += ii.Target.LineCount;
                    }
                }
            }
        }
        return (sum);
    }

    /// <summary>
    /// Static, so a single value is shared by every page.
    /// </summary>
    public static bool DebugMode
    {
        set { s_debugMode = value; }
        get { return (s_debugMode); }
    }
}
