/*
 * Records one declared name for type inference: the type inferred so far in ResultType, array rank
 * data and links to other nodes. SymbolTable arranges nodes in binary search trees on LookupKey
 * through LesserNode and GreaterNode, with FirstChild holding a nested scope's tree and Parent
 * pointing outward. Update merges each new type into ResultType through
 * ConversionHelpers.PromoteType and pushes the result on to every Dependents node, while
 * isUpdating keeps a cycle from looping. The member searches run only when CanResolve holds, and
 * they look in ResultType.Members, then in custom DirectTypes, then in the types of Providers.
 */
using System;
using System.Reflection;

public class SymbolNode
{
    public string Name;
    public TypeReference ResultType;
    public int Kind;
    public int ScopeLevel;
    public int Level;
    public int Ordinal = 0;

    /// <summary>
    /// Set only through Accepted; IsComplete requires it when Phase is 0.
    /// </summary>
    private bool accepted = true;

    /// <summary>
    /// The name exactly as declared: if IsKeywordName flags a name n, Name is "__n" while LookupKey
    /// stays n, and SymbolTable compares on LookupKey.
    /// </summary>
    public string LookupKey = null;

    public bool IsTyped = false;
    public PropertyAccessors Context = null;

    /// <summary>
    /// For subs
    /// </summary>
    public IPositionedNode sub = null;

    /// <summary>
    /// True while Update or Propagate runs on this node, so a dependent that leads back here is
    /// skipped instead of recursing forever.
    /// </summary>
    private bool isUpdating;
    public bool ArrayRankKnown;
    public bool RankLocked;
    /// <summary>
    /// Rank of the first array type that reached UpdateStrict; UpdateLoose only tests it against
    /// zero.
    /// </summary>
    public int ArrayRank;
    public bool Propagates;
    public SymbolNode FirstChild;
    public bool IsResolved;
    public bool IsHidden;
    public string Namespace;
    public int Phase;
    public SymbolNode Successor;
    public SymbolNode GreaterNode;
    public SymbolNode LesserNode;

    public Boolean IsPending = false;
    public SymbolNode Parent;
    /// <summary>
    /// Not created by the constructor, so it must be assigned before SymbolTable.AddToCurrent adds
    /// to this node.
    /// </summary>
    public System.Collections.ArrayList Entries;
    public bool IsMarked;
    public bool IsDefined;

    /// <summary>
    /// Types gathered by AddType; they are searched for members when their kind is Custom.
    /// </summary>
    public System.Collections.ArrayList DirectTypes;
    /// <summary>
    /// Nodes that receive this node's ResultType on Update and are reached by Propagate.
    /// </summary>
    public System.Collections.ArrayList Dependents;
    /// <summary>
    /// Nodes gathered by AddSourceScope; their ResultType is searched for members last.
    /// </summary>
    public System.Collections.ArrayList Providers;


    /// <summary>
    /// Once true, SetSealed cannot clear it; a sealed node records every non-null type passed to
    /// Update in DirectTypes and can always resolve members.
    /// </summary>
    private bool isSealed;

    public IBindingTarget Converter = null;
    private SymbolNode owningScope = null;

    public bool IsExported = false;

    /// <summary>
    /// Starts with Level 0, the default mapped type and empty Dependents, Providers and DirectTypes
    /// lists; Entries, Kind and Phase keep their field defaults.
    /// </summary>
    public SymbolNode(string name)
    {
        if (ConversionHelpers.IsKeywordName(name)) { Name = "__" + name; } else { Name = name; }

        IsDefined = false;

        Phase = 0;

        Level = 0;
        LookupKey = name;
        IsResolved = false;
        isUpdating = false;
        ResultType = TypeMappings.DefaultMapping;
        Dependents = new System.Collections.ArrayList();
        Providers = new System.Collections.ArrayList();
        DirectTypes = new System.Collections.ArrayList();
        accepted = true;


    }

    /// <summary>
    /// Recursively resets FirstChild, Successor and both tree branches, so resetting a root clears
    /// every node reachable downward; Parent is cleared but not followed, and Kind, Phase and flags
    /// are untouched.
    /// </summary>
    public void Reset()
    {
        Name = null;
        ResultType = null;
        if (FirstChild != null) FirstChild.Reset();
        FirstChild = null;
        Namespace = null;
        if (Successor != null) Successor.Reset();
        Successor = null;
        if (GreaterNode != null) GreaterNode.Reset();
        GreaterNode = null;
        if (LesserNode != null) LesserNode.Reset();
        LesserNode = null;
        Parent = null;
        if (Entries != null) Entries.Clear(); Entries = null;
        LookupKey = null;
        if (DirectTypes != null) DirectTypes.Clear(); DirectTypes = null;
        if (Dependents != null) Dependents.Clear(); Dependents = null;
        if (Providers != null) Providers.Clear(); Providers = null;
        sub = null;
        Context = null;
        Converter = null;
    }


    public bool IsDeferred
    {
        get { return Kind == SymbolTable.KindDeferred; }
    }


    /// <summary>
    /// Phase 2 counts as complete; Phase 0 counts only when the node is defined and was not marked
    /// unaccepted; any other phase never does.
    /// </summary>
    public bool IsComplete()
    {
        return Phase == 2 || (Phase == 0 && (IsDefined == true && (accepted == true)));
    }

    public bool IsClosed()
    {
        return Phase == 2;
    }

    public bool IsOpen()
    {
        return Phase == 1;
    }

    public SymbolNode OwningScope
    {
        get { return owningScope; }
        set
        {
            owningScope = value;
        }

    }



    public bool Accepted
    {
        set
        {
            this.accepted = value;
        }
    }

    /// <summary>
    /// Marks the node defined, then does the same for each dependent that has Propagates set and is
    /// not already propagating, so chains of such nodes are all marked and cycles stop.
    /// </summary>
    public void Propagate()
    {
        IsDefined = true; isUpdating = true;

        if (Dependents != null)
        {
            SymbolNode cc = null;

            for (int t = 0; t < Dependents.Count; t++)
            {
                cc = (SymbolNode)Dependents[t];
                if (cc.Propagates && !cc.isUpdating) cc.Propagate();
            }
        }
        isUpdating = false;
    }

    /// <summary>
    /// Ignored for null types, when CanResolve is false, and for a type already present; Contains
    /// compares TypeReference objects by reference, so two separate objects for the same name are
    /// both kept.
    /// </summary>
    public void AddType(TypeReference type)
    {
        if (type != null && CanResolve())
            if (!DirectTypes.Contains(type)) DirectTypes.Add(type);
    }

    public void SetSealed(bool boo) { if (isSealed) return; isSealed = boo; }

    public void AddSourceScope(SymbolNode d)
    {
        if (CanResolve())
            if (!Providers.Contains(d)) Providers.Add(d);
    }

    /// <summary>
    /// Records the value's definition as a provider when it has one; otherwise its type info goes
    /// to DirectTypes.
    /// </summary>
    public void AddSource(ValueNode rb)
    {
        if (rb == null) return;
        SymbolNode d = rb.GetDefinition();
        if (d != null) { AddSourceScope(d); return; }
        AddType(rb.GetTypeInfo());

    }


    public void AddDependent(SymbolNode d)
    {
        // Created lazily because Reset sets the list to null.
        if (Dependents == null) Dependents = new System.Collections.ArrayList();
        if (!Dependents.Contains(d)) Dependents.Add(d);
    }


    /// <summary>
    /// Void kind gives "void"; a null ResultType otherwise gives an empty string.
    /// </summary>
    public string GetTypeName()
    {
        if (Kind == SymbolTable.KindVoid) return "void";
        if (ResultType == null)
        {
            if (Kind == SymbolTable.KindVoid) return "void";
            return "";
        }
        return ResultType.TypeName;
    }

    public void Update(TypeReference type)
    {
        // BuildContext.UseCSharp picks the strict merge, which tracks array rank, over the loose
        // one.
        if (BuildContext.UseCSharp) { UpdateStrict(type); return; }
        UpdateLoose(type);
    }


    public void UpdateStrict(TypeReference type)
    {
        // Frozen and closed kinds keep their type; nothing is merged or pushed to dependents.
        if (Kind == SymbolTable.KindFrozen || Kind == SymbolTable.KindClosed) return;

        isUpdating = true;

        if (isSealed) AddType(type);
        // The first type received only initialises ResultType, with null mapped to the default
        // type, and is not passed on to dependents.
        if (ResultType == null)
        {
            if (type == null) ResultType = TypeMappings.DefaultMapping; else ResultType = type;

            isUpdating = false;
            return;
        }

        if (type != null)
        {
            // try merging typesnull
            ResultType = ConversionHelpers.PromoteType(ResultType, type);
            // test an array ---------------------------------------------
            if (ResultType.IsArray && !ArrayRankKnown)
            {
                ArrayRankKnown = true;
                // The rank comes from the incoming type, not from the merged one.
                ArrayRank = type.Rank;
            }
            // if not --> print the type as an object ---------------------
            else if (ArrayRankKnown && !ResultType.IsArray)
            {
                // A merge that lost the array shape is rebuilt as an array of the known rank: with
                // ArrayRank 2 and a merged Int32 kind, the result is a new Int32 TypeReference
                // with IsArray true and Rank 2; custom types are rebuilt from their TypeName.
                if (ResultType.Kind != MemberFlags.Custom) ResultType = new TypeReference(ResultType.Kind);
                else ResultType = new TypeReference(ResultType.TypeName);

                ResultType.IsArray = true;
                ResultType.Rank = ArrayRank;
            }
        }
        // apply to all my lists
        if (Dependents != null)
        {
            SymbolNode cc = null;
            for (int t = 0; t < Dependents.Count; t++)
            {
                cc = (SymbolNode)Dependents[t];
                // Each dependent not already updating gets the merged ResultType, which carries
                // the merge on through the dependency graph.
                if (ResultType != null && !cc.isUpdating) cc.Update(ResultType);
            }
        }
        isUpdating = false;
    }

    public void UpdateLoose(TypeReference type)
    {
        if (Kind == SymbolTable.KindFrozen || Kind == SymbolTable.KindClosed) return;

        isUpdating = true;

        if (isSealed) AddType(type);
        if (ResultType == null)
        {
            if (type == null) ResultType = TypeMappings.DefaultMapping; else ResultType = type;
            isUpdating = false;
            return;
        }

        // if it is an array
        if (RankLocked && ArrayRankKnown && ArrayRank != 0)
        {
            // With a locked non-zero rank the type is forced to the Array kind, and the incoming
            // type is neither merged nor passed to dependents.
            if (ResultType.Kind != MemberFlags.Array) { ResultType = new TypeReference(MemberFlags.Array); }
            isUpdating = false;
            return;
        }


        if (type != null)
        {
            // try merging typesnull
            ResultType = ConversionHelpers.PromoteType(ResultType, type);
        }
        // apply to all my lists
        if (Dependents != null)
        {
            SymbolNode cc = null;
            for (int t = 0; t < Dependents.Count; t++)
            {
                cc = (SymbolNode)Dependents[t];
                if (ResultType != null && !cc.isUpdating) cc.Update(ResultType);
            }
        }
        isUpdating = false;
    }

    /// <summary>
    /// True for sealed nodes and for nodes whose ResultType kind is Custom; an unsealed node typed
    /// Int32 returns false, so the Find methods return null and AddType and AddSourceScope ignore
    /// input.
    /// </summary>
    public bool CanResolve()
    {
        if (ResultType == null) return isSealed;
        return ResultType.Kind == MemberFlags.Custom || isSealed;
    }

    public bool IsArrayKnown() { if (ArrayRankKnown) return true; if (ResultType != null && ResultType.IsArray) return true; return false; }

    /// <summary>
    /// Searches ResultType.Members first, then each Custom DirectTypes entry that has members, then
    /// the ResultType of each provider that can resolve; the first hit wins.
    /// </summary>
    public FieldInfo FindField(string fieldName)
    {
        if (!CanResolve()) return null;
        TypeReference d = null;

        FieldInfo res = null;

        // look first for me
        if (ResultType != null && ResultType.Members != null)
        {
            res = ResultType.Members.FindField(fieldName);
            if (res != null) return res;
        }

        // then look inside o_classname objects --------------------
        int n = 0;
        for (; n < DirectTypes.Count; n++)
        {
            d = (TypeReference)DirectTypes[n];
            if (d.Kind == MemberFlags.Custom && d.Members != null)
            {
                res = d.Members.FindField(fieldName);
                if (res != null) return res;
            }
        }
        // finally look inside my functions
        SymbolNode f = null;
        for (int g = 0; g < Providers.Count; g++)
        {
            f = (SymbolNode)Providers[g];
            if (f.CanResolve() && f.ResultType != null)
            {
                d = f.ResultType;
                // A provider type already in DirectTypes had its turn in the loop above.
                if (DirectTypes.Contains(d)) continue;

                if (d.Members != null)
                {
                    res = d.Members.FindField(fieldName);
                    if (res != null) return res;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search order as FindField, for properties.
    /// </summary>
    public PropertyInfo FindProperty(string propertyName)
    {
        if (!CanResolve()) return null;
        TypeReference d = null;
        // look first for me   
        PropertyInfo res = null;

        if (ResultType != null && ResultType.Members != null)
        {
            res = ResultType.Members.FindProperty(propertyName);
            if (res != null) return res;
        }
        // then look inside o_classname objects --------------------
        int n = 0;
        for (; n < DirectTypes.Count; n++)
        {
            d = (TypeReference)DirectTypes[n];
            if (d.Kind == MemberFlags.Custom && d.Members != null)
            {
                res = d.Members.FindProperty(propertyName);
                if (res != null) return res;
            }
        }
        // finally look inside my functions
        SymbolNode f = null;
        for (int g = 0; g < Providers.Count; g++)
        {
            f = (SymbolNode)Providers[g];
            if (f.CanResolve() && f.ResultType != null)
            {
                d = f.ResultType;
                if (DirectTypes.Contains(d)) continue;

                if (d.Members != null)
                {
                    res = d.Members.FindProperty(propertyName);
                    if (res != null) return res;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search order as FindField; the first source that yields any matching method supplies
    /// the whole list, so overloads from later sources are not added.
    /// </summary>
    public System.Collections.ArrayList FindMethods(string fname, int p)
    {
        if (!CanResolve()) return null;

        TypeReference d = null;

        System.Collections.ArrayList res = null;

        if (ResultType != null && ResultType.Members != null)
        {
            res = ResultType.Members.FindMethods(fname, p);
            if (res != null) return res;
        }
        // then look inside o_classname objects --------------------
        int n = 0;
        for (; n < DirectTypes.Count; n++)
        {
            d = (TypeReference)DirectTypes[n];
            if (d.Kind == MemberFlags.Custom && d.Members != null)
            {
                res = d.Members.FindMethods(fname, p);
                if (res != null) return res;
            }
        }
        // finally look inside my functions
        SymbolNode f = null;
        for (int g = 0; g < Providers.Count; g++)
        {
            f = (SymbolNode)Providers[g];
            if (f.CanResolve() && f.ResultType != null)
            {
                d = f.ResultType;
                if (DirectTypes.Contains(d) || d.Members == null) continue;

                res = d.Members.FindMethods(fname, p);
                if (res != null) return res;
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the first default member of each source in the FindField order and returns it only
    /// when it is a property whose getter takes no parameters; an indexer such as Item[int] is
    /// passed over and the search moves to the next source.
    /// </summary>
    public PropertyInfo FindDefaultProperty()
    {
        if (!CanResolve()) return null;
        TypeReference d = null;

        MemberInfo[] attr = null;
        ParameterInfo[] pI = null;
        PropertyInfo pInfo = null;

        MethodInfo mInfo = null;


        MemberInfo binInfo = null;


        // look first for me
        if (ResultType != null && ResultType.Members != null)
        {
            attr = ResultType.Members.GetDefaultMembers2();
            if (attr != null && attr.Length > 0)
            {
                binInfo = attr[0];
                if (binInfo.MemberType == MemberTypes.Property)
                {
                    // An exception, such as the one raised when FindProperty returns null, is
                    // swallowed and the search continues.
                    try
                    {
                        pInfo = ResultType.Members.FindProperty(binInfo.Name);
                        mInfo = pInfo.GetGetMethod();
                        if (mInfo != null)
                        {
                            pI = mInfo.GetParameters();
                            if (pI == null || pI.Length == 0) return pInfo;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        // then look inside o_classname objects --------------------
        int n = 0;
        for (; n < DirectTypes.Count; n++)
        {
            d = (TypeReference)DirectTypes[n];
            if (d.Kind == MemberFlags.Custom && d.Members != null)
            {
                attr = d.Members.GetDefaultMembers2();
                if (attr != null && attr.Length > 0)
                {
                    binInfo = attr[0];
                    if (binInfo.MemberType == MemberTypes.Property)
                    {
                        try
                        {
                            pInfo = d.Members.FindProperty(binInfo.Name);
                            mInfo = pInfo.GetGetMethod();
                            if (mInfo != null)
                            {
                                pI = mInfo.GetParameters();
                                if (pI == null || pI.Length == 0) return pInfo;
                            }
                        }
                        catch
                        {

                        }

                    }
                }
            }
        }
        // finally look inside my functions
        SymbolNode f = null;
        for (int g = 0; g < Providers.Count; g++)
        {
            f = (SymbolNode)Providers[g];
            if (f.CanResolve() && f.ResultType != null)
            {
                d = f.ResultType;
                if (DirectTypes.Contains(d)) continue;

                if (d.Members != null)
                {
                    attr = d.Members.GetDefaultMembers2();
                    if (attr != null && attr.Length > 0)
                    {
                        binInfo = attr[0];
                        if (binInfo.MemberType == MemberTypes.Property)
                        {
                            try
                            {
                                pInfo = d.Members.FindProperty(binInfo.Name);
                                mInfo = pInfo.GetGetMethod();
                                if (mInfo != null)
                                {
                                    pI = mInfo.GetParameters();
                                    if (pI == null || pI.Length == 0) return pInfo;
                                }

                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
        }
        return null;
    }
}
