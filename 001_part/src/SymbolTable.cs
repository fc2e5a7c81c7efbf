/*
 * Stores declared symbols in binary search trees of SymbolNode keyed on LookupKey, compared
 * case-insensitively unless SetCaseSensitive(true) is called. depth and CurrentScope track
 * nesting: PushScope enters a node, PopScope returns to its Parent, and Declare inserts into the
 * root tree at depth 0 or into CurrentScope's child tree otherwise. Lookup searches from
 * CurrentScope outward, then the partner engine's root tree, then the global tree and Host.
 * Register files procedures in a hashtable by Name.
 */
using System;
using System.Collections;

public class SymbolTable
{
    public static int KindRegistered = 1;
    /// <summary>
    /// KindDefault and KindNone are both 0, so they cannot be told apart.
    /// </summary>
    public static int KindDefault = 0;
    public static int KindNone = 0;
    public static int KindDeferred = 9;
    public static int KindVoid = 10;
    public static int KindPending = 11;
    public static int KindFrozen = 12;
    public static int KindClosed = 13;

    /// <summary>
    /// Must be set through SetHost before CreateRoot, FindGlobal or FindInPartner runs; CreateChild
    /// and InsertNode skip it when null.
    /// </summary>
    public PageProcessor Host;

    private bool caseSensitive;

    public SymbolNode RootScope; // the root of the tree
    Hashtable procedures; // subroutines and functions
    Hashtable globals; // global variables list
    public SymbolNode CurrentScope; // the current definition
    IScriptWriter writer;
    int depth = 0; // this current depth of definitions

    public bool IsInitialized;

    /// <summary>
    /// Resetting RootScope clears the whole tree below it through SymbolNode.Reset.
    /// </summary>
    public void Dispose()
    {
        writer = null;

        Host = null;
        if (RootScope != null) RootScope.Reset(); RootScope = null;
        CurrentScope = null;
        if (procedures != null) procedures.Clear(); procedures = null;
        if (globals != null) globals.Clear(); globals = null;
    }

    public SymbolTable(IScriptWriter gr)
    {
        depth = 0; writer = gr;

        caseSensitive = false;
        IsInitialized = false;


    }


    public void SetHost(PageProcessor c) { Host = c; }

    public void SetCaseSensitive(bool b) { caseSensitive = b; }

    public void ResetDepth() { depth = 0; CurrentScope = null; }
    /// <summary>
    /// ajouter une fonction à la variable courante
    /// </summary>
    /// <param name="f"></param>
    public void AddToCurrent(SymbolNode f) { CurrentScope.Entries.Add(f); }

    /// <summary>
    /// revenir à la variable surroutine 
    /// </summary>
    public void PopScope()
    {
        // depth drops even when CurrentScope is already null; below zero, Declare returns null.
        if (CurrentScope != null) CurrentScope = CurrentScope.Parent;
        depth -= 1;
    }

    public int GetDepth() { return depth; }

    /// <summary>
    /// remettre une variable globale
    /// </summary>
    /// <param name="d"></param>
    public void PushScope(SymbolNode d) { CurrentScope = d; depth += 1; }

    /// <summary>
    /// remettre un subroutine ou une function
    /// </summary>
    /// <param name="d"></param>
    public void Register(SymbolNode d, int p)
    {
        // Every node gets ScopeLevel p, but only KindRegistered nodes enter procedures, and
        // Hashtable.Add throws if that Name is already there.
        d.ScopeLevel = p;
        if (p == KindRegistered)
        {
            if (procedures == null) procedures = new Hashtable();
            procedures.Add(d.Name, d);
        }
    }

    /// <summary>
    /// searcher une référence
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public SymbolNode Declare(string s)
    {

        // At depth 0 the name goes into the global tree; at positive depth it goes under
        // CurrentScope, which must then be non-null.
        if (depth == 0)
        {
            // creation d'une definition globale
            return this.CreateRoot(s);
        }
        else if (depth > 0)
        {
            // creation d'une definition locale
            return this.CreateChild(CurrentScope, s);
        }

        return null;
    }
    /// <summary>
    /// The first call makes the root; later calls insert into its tree and return the existing node
    /// when the key is already present.
    /// </summary>
    public SymbolNode CreateRoot(string s)
    {
        if (RootScope != null)
        {
            return this.InsertNode(RootScope, s);
        }

        // creer la node 
        RootScope = new SymbolNode(s);
        RootScope.Namespace = Host.GetFilePath();
        RootScope.Level = depth;


        return RootScope;
    }

    public SymbolNode CreateChild(SymbolNode d, string s)
    {
        // s'il ne vexite pas creer la node 
        if (d.FirstChild == null)
        {
            d.FirstChild = new SymbolNode(s); d.FirstChild.Parent = d;

            if (Host != null)
                d.FirstChild.Namespace = Host.GetFilePath();

            d.FirstChild.Level = depth;
            return d.FirstChild;
        }
        return this.InsertNode(d.FirstChild, s);
    }
    /// <summary>
    /// Walks the tree from d, going to GreaterNode when the new key sorts after the current one and
    /// to LesserNode when it sorts before. Case-insensitively, inserting "Apple" under root
    /// "banana" compares "apple" with "banana", gets a negative result and hangs the node on
    /// LesserNode. An equal key returns the existing node, and the new one is discarded.
    /// </summary>
    private SymbolNode InsertNode(SymbolNode d, string s)
    {
        // s'il exitesd ou s'il ne vexite pas creer la node 
        if (d == null)
        {
            // With no tree, the new node is returned without being linked anywhere.
            d = new SymbolNode(s);
            if (Host != null)
                d.Namespace = Host.GetFilePath();
            d.Level = depth;
            return d;
        }

        SymbolNode d2 = new SymbolNode(s);
        if (Host != null)
            d2.Namespace = Host.GetFilePath();
        d2.Level = depth;

        SymbolNode d1 = d; SymbolNode d3 = d1; int n = 0;

        while (d1 != null)
        {
            d3 = d1;
            if (!caseSensitive) n = d2.LookupKey.ToLower().CompareTo(d1.LookupKey.ToLower()); else n = d2.LookupKey.CompareTo(d1.LookupKey);
            if (n > 0) d1 = d1.GreaterNode;
            else if (n < 0) d1 = d1.LesserNode;
            else return d1;
        }
        if (d1 == null)
        {
            // n still holds the last comparison, which picks the empty branch where the walk
            // stopped.
            if (n > 0) d3.GreaterNode = d2; else d3.LesserNode = d2;
        }

        // The new node's Parent is CurrentScope, which may be null at depth 0.
        d2.Parent = CurrentScope;
        return d2;
    }

    public SymbolNode FindInCurrent(string s)
    {
        if (CurrentScope == null) return null;
        if (CurrentScope != null) return this.FindInTree(CurrentScope.FirstChild, s);
        return null;
    }

    /// <summary>
    /// Uses the same comparison as InsertNode, so caseSensitive must not change between inserting
    /// and finding, or keys can be missed.
    /// </summary>
    public SymbolNode FindInTree(SymbolNode d, string s)
    {
        if (d == null) return null;
        SymbolNode d1 = d; int n = 0;

        while (d1 != null)
        {
            if (!caseSensitive) n = s.ToLower().CompareTo(d1.LookupKey.ToLower());
            else n = s.CompareTo(d1.LookupKey);
            if (n > 0) d1 = d1.GreaterNode;
            else if (n < 0) d1 = d1.LesserNode;
            else return d1;
        }
        return null;
    }

    public SymbolNode FindGlobal(string s)
    {
        SymbolNode d = this.FindInTree(RootScope, s);
        // Names absent from the root tree are resolved through Host.
        if (d == null) d = Host.ResolveDefinition(s);
        return d;
    }

    public SymbolNode FindOrFallback(string s)
    {
        return this.FindGlobal(s);
    }

    /// <summary>
    /// Order: each enclosing scope's child tree from CurrentScope outward, then the partner table's
    /// root tree, then FindGlobal; any exception gives null.
    /// </summary>
    public SymbolNode Lookup(string s)
    {
        try
        {
            SymbolNode d = null;
            // try local
            if (depth > 0)
            {
                for (SymbolNode dd = CurrentScope; dd != null; dd = dd.Parent)
                {
                    d = FindInTree(dd.FirstChild, s); if (d != null) break;
                }
            }
            if (d == null) d = FindInPartner(s);
            if (d == null) d = FindGlobal(s);
            return d;
        }
        catch
        {

        }
        return null;
    }

    public SymbolNode FindInPartner(string s)
    {
        SymbolTable e = null;
        IScriptWriter g = null;
        // If this table belongs to Host's primary engine, the secondary engine is searched, and if
        // it belongs to the secondary, the primary is; only the partner's root tree is checked.
        if (Host.GetEngine().GetSymbols() == this) g = Host.GetSecondaryEngine();
        if (Host.GetSecondaryEngine() != null && Host.GetSecondaryEngine().GetSymbols() == this) g = Host.GetEngine();
        if (g != null)
        {
            e = g.GetSymbols();
            return e.FindInTree(e.RootScope, s);
        }
        return null;
    }
}
