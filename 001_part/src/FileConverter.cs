/*
 * Writes converted page files to a destination, rewriting each line so that ".asp" extensions
 * become ".aspx". The output can optionally be buffered and passed through XmlFormatter, and on
 * any write failure the source is copied over unchanged instead. CopyFile copies without
 * conversion. ParseVirtualPath splits a name=value setting into a Hashtable.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

//---------------------------------------------------------------
//  converts and copies page files
//---------------------------------------------------------------
public class FileConverter
{


    //---------------------------------------------------------------
    //  private fields
    //---------------------------------------------------------------
    private static String asp = ".asp";
    private static String aspx = ".aspx";

    //---------------------------------------------------------------
    //  creates a FileConverter
    //---------------------------------------------------------------
    public FileConverter()
    {

    }

    //---------------------------------------------------------------
    //  takes a string and returns the related info
    //---------------------------------------------------------------
    public static void ParseVirtualPath(String aValue, System.Collections.Hashtable hash)
    {
        // Splits at the first '=', so "/img=C:\a=b" gives key "/img" and value "C:\a=b".
        // Hashtable.Add throws on a key that is already present. Input without '=' only prints a
        // console note and adds nothing.
        int idx = aValue.IndexOf("=");
        if (idx != -1)
        {
            hash.Add(aValue.Substring(0, idx), aValue.Substring(idx + 1));
        }
        else
        {
            Console.WriteLine("Invalid virtualpath setting ...");
        }
    }
    //---------------------------------------------------------------
    //  copy files
    //---------------------------------------------------------------
    public static void ConvertFile(String src, String dst)
    {
        // An existing destination is deleted first, because OpenWrite would leave the tail of a
        // longer old file. Otherwise the destination's folder is created. Reading and writing both
        // use Encoding.Default. Failing to open the source is not caught and reaches the caller.
        FileInfo srcFileInfo = new FileInfo(src);
        FileInfo dirFileInfo = new FileInfo(dst);
        //if is exist, delete it

        if (dirFileInfo.Exists)
        {
            dirFileInfo.Delete();
        }
        else
        {
            dirFileInfo.Directory.Create();
        }

        Encoding gb = Encoding.Default;
        StreamReader sr = new StreamReader(srcFileInfo.OpenRead(), gb);
        Stream ms = null;

        // With UseMemoryStream, all converted lines collect in memory and the whole text is
        // formatted before the file is written; without it, each line goes straight to the file.
        if (BuildContext.UseMemoryStream)
        {
            ms = new MemoryStream();
        }
        else
        {
            ms = dirFileInfo.OpenWrite();
        }

        StreamWriter sw = new StreamWriter(ms, gb);
        String data = null;
        String convertedLine = null;
        bool blnHasException = false;
        sw.AutoFlush = true;
        while ((data = sr.ReadLine()) != null)
        {
            convertedLine = ReplaceAspExtensions(data);

            try
            {
                sw.WriteLine(convertedLine);
            }
            catch
            {
                blnHasException = true;
                // The first failed write ends the loop and leads to the plain copy below.
                break;
            }
        }
        sr.Close();
        try
        {
            if (BuildContext.UseMemoryStream)
            {
                ms.Seek(0, SeekOrigin.Begin);
                StreamReader sr1 = new StreamReader(ms, gb);
                String content = sr1.ReadToEnd();

                sr1 = null;
                ms.Close();
                String tc = XmlFormatter.Format(content);
                sw = new StreamWriter(dirFileInfo.OpenWrite(), gb);
                sw.Write(tc);
                sw.Close();
            }
            else
            {
                sw.Close();
            }
            sw = null;
        }
        catch { blnHasException = true; }
        // On any failure the original source overwrites the destination, replacing partial output.
        // A failure of that copy is ignored.
        if (blnHasException)
        {
            try
            {
                srcFileInfo.CopyTo(dst, true);
            }
            catch { }
        }
    }
    //---------------------------------------------------------------
    //  copies a file to another destination
    //---------------------------------------------------------------
    public static void CopyFile(String src, String dst)
    {
        // Every error is swallowed. If the delete fails, CopyTo with overwrite still tries to
        // replace the file.
        FileInfo srcFileInfo = new FileInfo(src);
        FileInfo dirFileInfo = new FileInfo(dst);
        //if is exist, delete it

        if (dirFileInfo.Exists)
        {
            try
            {
                dirFileInfo.Delete();
            }
            catch
            {
            }
        }
        else
        {
            dirFileInfo.Directory.Create();
        }

        try
        {
            srcFileInfo.CopyTo(dst, true);
        }
        catch { }
        dirFileInfo = null;
        srcFileInfo = null;
    }
    //---------------------------------------------------------------
    //  replaces .asp extensions with .aspx
    //---------------------------------------------------------------
    public static String ReplaceAspExtensions(String data)
    {
        // An occurrence followed by an ASCII letter or digit is left alone, so ".aspx" or
        // ".aspnet" is not rewritten. Trace for "a.asp b.aspx": the match at 1 is followed by a
        // space, so "a" plus ".aspx" is appended and startPosition becomes 5. The match at 7 is
        // followed by 'x' and is skipped, the next search finds nothing, and the tail " b.aspx" is
        // appended, giving "a.aspx b.aspx". A match at the very end of the line is always
        // replaced. Replaced text loses its original case, so ".ASP" becomes ".aspx".
        String lData = data.ToLower();
        int startPosition = 0;

        //maybe more than one .asp exist..., use while loop

        int aspFound = lData.IndexOf(asp);
        char[] chGotChars = data.ToCharArray();
        if (aspFound == -1)
            return data;

        String strRetrunStr = "";
        while (aspFound != -1)
        {
            if (aspFound + 4 < chGotChars.Length)
            {
                if (IsLetter(chGotChars[aspFound + 4]) ||
                IsDigit(chGotChars[aspFound + 4]))
                {
                    // The search here uses the lowercased copy, like the first search, so after
                    // a skip ".ASP" is also found.
                    aspFound = lData.IndexOf(asp, aspFound + 1);
                    continue;
                }
            }

            strRetrunStr += data.Substring(startPosition, aspFound - startPosition);
            strRetrunStr += aspx;

            startPosition = aspFound + 4;
            aspFound = lData.IndexOf(asp, startPosition);
        }

        // This always holds after the loop, so the unconverted tail after the last replacement is
        // always appended.
        if ((aspFound == -1))
        {
            if (startPosition < data.Length)
                strRetrunStr += data.Substring(startPosition, data.Length - startPosition);
        }

        return strRetrunStr;
    }

    public static bool IsLetter(char ch)
    {

        // Only ASCII A to Z and a to z count; accented letters return false.
        if ((ch >= 97) && (ch <= 122)) return true;
        if ((ch >= 65) && (ch <= 90)) return true;
        return false;
    }

    public static bool IsDigit(char ch)
    {
        // Only the ASCII digits 0 to 9 count.
        if ((ch < 48)) return false;
        if ((ch > 57)) return false;
        return true;
    }

}
