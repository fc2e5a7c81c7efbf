/*
 * Returns translated strings from the embedded resource set named after the executing assembly's
 * simple name followed by ".ASPInfo". The ResourceManager is created on first use and then reused.
 * A key with no entry comes back unchanged, so a missing translation shows the key text itself.
 */
using System;
using System.Resources;
using System.Reflection;


//---------------------------------------------------------------
//  Used to get the strings which are translated
//---------------------------------------------------------------
public class ResourceLookup
{
    private static void Init()
    {
        //get
        if (rm != null)
            return;

        Assembly myAssembly = Assembly.GetExecutingAssembly();

        String rawName = myAssembly.FullName;
        // FullName begins with the simple name before the first comma, so "Conv, Version=..."
        // gives the resource name "Conv.ASPInfo".
        String appName = rawName.Split(',')[0];
        String resname = appName + ".ASPInfo";
        rm = new ResourceManager(resname, myAssembly);
    }

    public static String GetString(String str)
    {
        if (rm == null)
            Init();


        String translated = rm.GetString(str);
        if (translated == null)
            return str;
        return translated;
    }

    public static String GetFormattedString(String str, params Object[] arg)
    {
        if (rm == null)
            Init();

        string strInfo = rm.GetString(str);
        // A missing entry returns the key without formatting it with arg.
        if (strInfo == null)
            return str;

        try
        {
            return String.Format(strInfo, arg);
        }
        catch
        {
            return strInfo;
        }
    }

    //---------------------------------------------------------------
    //  private field
    //---------------------------------------------------------------
    private static ResourceManager rm = null;
}
