/*
 * Gathers imports, includes, references and problem entries for one named unit. Each Add method
 * keeps at most one copy of a value, and the unit tracks counts of fatal and non-fatal problems.
 * Reset clears the lists and drops them, so every Add method throws afterwards.
 */
using System;
using System.Collections;

public class CompileUnit
{
    //---------------------------------------------------------------
    //  private field
    //---------------------------------------------------------------
    private int cntWarnning = 0;
    private int cntError = 0;

    //---------------------------------------------------------------
    //  public fields
    //---------------------------------------------------------------
    public CompileUnit Parent;
    public String Name;
    public int Position;
    public ArrayList Imports;
    public ArrayList Includes;
    public ArrayList References;

    private ArrayList probemessages;
    public void AddInclude(String strInclude)
    {
        if (!Includes.Contains(strInclude)) Includes.Add(strInclude);
    }

    public void AddEntry(ErrorInfo theProblemRecord)
    {
        foreach (ErrorInfo aoRceord in probemessages)
        {
            if (aoRceord.Line == theProblemRecord.Line) return;
        }
        if (theProblemRecord.IsFatal) cntError++;
        else cntWarnning++;

        probemessages.Add(theProblemRecord);
    }

    public int ErrorCount { get { return cntError; } }

    public int WarningCount { get { return cntWarnning; } }

    public ArrayList GetEntries()
    {
        return probemessages;
    }

    public void AddImport(String strImport)
    {
        if (!Imports.Contains(strImport)) Imports.Add(strImport);
    }

    public CompileUnit(string strName)
    {
        Name = strName;
        Imports = new ArrayList();
        Includes = new ArrayList();
        References = new ArrayList();
        probemessages = new ArrayList();
    }

    public void AddReference(String strReference)
    {
        if (!References.Contains(strReference)) References.Add(strReference);
    }

    /// <summary>
    /// The error and warning counts are not reset, so they keep their values after the lists are
    /// gone.
    /// </summary>
    public void Reset()
    {
        Parent = null;
        Name = null;
        if (Imports != null) Imports.Clear();
        Imports = null;
        if (Includes != null) Includes.Clear();
        Includes = null;
        if (References != null) References.Clear();
        References = null;
        if (probemessages != null) probemessages.Clear();
        probemessages = null;
    }
}
