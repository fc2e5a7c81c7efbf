using System;
using System.IO;
using System.Web;


namespace pellatia.mswc 
{
/// <summary>
/// The AdRotator Object cycles through advertising banners on the Web
/// </summary>
public class AdRotator 
    {
    /// <summary>
    /// Per-ad weights, parallel to pros; rebuilt only when a different ad file is requested.
    /// </summary>
    private int[] whs;
    private HttpServerUtility aspserver = null;
    private string adfilename = "";
    private int border = 0;

    private int len;
    private int total;

    private bool clickable;
    private string targetframe;

    /// <summary>
    /// Each entry is a four-string array: image URL, link URL, alt text, weight, in file order.
    /// </summary>
    private System.Collections.ArrayList pros = new System.Collections.ArrayList();
    private String[] adinfo;
    private String[] adpro;

/// <summary>
/// Constructor for AdRotator.  
/// </summary>
     public AdRotator()
    {
        aspserver = System.Web.HttpContext.Current.Server;
    }


    /// <summary>
    /// Boolean value which indicates whether the advertisement in this Adrotator is clickable.
    /// </summary>
    public bool Clickable
    {
        get { return clickable; }
        set { clickable = value; }
    }

    /// <summary>
    /// The name of the frame of the browser window that will display the advertisement URL.
    /// </summary>
    public String TargetFrame
    {
        get { return targetframe; }
        set { targetframe = value; }
    }
    /// <summary>
    /// The width of the border for this AdRotator.
    /// </summary>
    public int Border
    {
        get { return border; }
        set { border = value; }
    }

    /// <summary>
    /// Before the "*" line, a line beginning (upper-cased) with REDIRECT, WIDTH, HEIGHT or BORDER
    /// is a header; after it every fourth line completes one ad; a trailing partial group is dropped.
    /// </summary>
    private void readAdFile(String filename)
    {
        try
        {
            adfilename = filename;
            pros.Clear();
            String currentline = null;
            String line = null;
            FileInfo file = new FileInfo(filename);
            int line_index = 0;
            int line_num = 0;
            bool record = false;

            StreamReader sr = file.OpenText();

            adinfo = new String[4];
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    line = line.Trim();
                    currentline = line.ToUpper();
                    if (!record && currentline.StartsWith("REDIRECT"))
                    {
                        // The value is everything after the first space; a header with no space
                        // throws and the rest of the file is not read.
                        adinfo[0] = line.Substring(line.IndexOf(" ")).Trim();
                    }
                    else if (!record && currentline.StartsWith("WIDTH"))
                    {
                        adinfo[1] = line.Substring(line.IndexOf(" ")).Trim();
                    }
                    else
                        if (!record && currentline.StartsWith("HEIGHT"))
                    {
                        adinfo[2] = line.Substring(line.IndexOf(" ")).Trim();
                    }
                    else
                        if (!record && currentline.StartsWith("BORDER"))
                    {
                        adinfo[3] = line.Substring(line.IndexOf(" ")).Trim();
                    }
                    else
                            if (record || currentline.Equals("*"))
                    {
                        if (!record)
                        {
                            record = true;
                            line_index = -1;
                            adpro = new string[4];
                        }

                        // line_index counts from the "*" line, whose slot -1 matches no case, so
                        // the slot is that of each non-blank line after it.
                        line_num = line_index % 4;
                        switch (line_num)
                        {
                            case 0:
                                adpro[0] = line;
                                break;
                            case 1:
                                adpro[1] = line;
                                break;
                            case 2:
                                adpro[2] = line;
                                break;

                            case 3:
                                adpro[3] = line;
                                pros.Add(adpro);
                                adpro = new string[4];
                                break;
                        }
                    }
                    line_index++;
                }
            }
            sr.Close();
        }
        catch { }
    }

    /// <summary>
    /// The array is sized by len, which must already equal pros.Count; a weight that is not an
    /// integer stays 0.
    /// </summary>
    private int[] getWeights()
    {
        int num = pros.Count;
        int[] whs = new int[len];
        string[] props = null;
        for (int i = 0; i < num; i++)
        {
            props = (String[])pros[i];
            try
            {
                whs[i] = Convert.ToInt32(props[3], 10);
            }
            catch { }
        }
        return whs;
    }

    /// <summary>
    /// Walks the cumulative weights; with weights 2 and 3 (total 5), r of 0 or 1 picks index 0 and
    /// 2 to 4 picks index 1, so a weight of 0 is never picked.
    /// </summary>
    private int getIndex()
    {
        int i = 0;
        int r = (int)((new System.Random()).NextDouble() * total);
        int s = 0;
        for (; i < len; i++)
        {
            if (r < (s + whs[i]))
                return i;
            else
                s = s + whs[i];
        }
        return 0;
    }
    /// <summary>
    /// This function displays the specified advertisement.
    /// </summary>
    /// <param name="str">the absolute or relative path to the file that contains the advertisements to be rendered.</param>
    /// <returns>The HTML string needed to display the advertisement.</returns>
    public String GetAdvertisement(String str)
    {
        bool isclickable = true;
        try
        {
            str = getPath(str);
            // read advertisements from the specified ad file
            if (!(str.ToLower().Equals(adfilename.ToLower())))
            {
                readAdFile(str);
                len = pros.Count;

                whs = getWeights();
                len = whs.Length;

                total = 0;
                for (int x = 0; x < len; x++)
                    total += whs[x];
            }

            // Throws when the file has no BORDER header, and the catch then returns an empty
            // string.
            int defaultborder = Convert.ToInt32(adinfo[3]);

            // A Border of 0 takes the file's default and then keeps it for later calls.
            if(border==0)
                border=defaultborder;

            int index = getIndex();
            if (len == 0) return "";
            String[] prop = (String[])pros[index];
            if(Convert.ToInt32(prop[3].Trim())==0)  // if the weight is ZERO, then don't display the ad
                return "";


            String head = "";  // for hyperlinks

            String img1 = null;
            String img2 = null;
            String img3 = null;

            // A link URL starting with "-" means the ad is shown without an anchor.
            if (clickable == isclickable && (!prop[1].StartsWith("-")))
            {
                head = "<A HREF=\"" + adinfo[0] + "?url=" + prop[1] + "&image=" + prop[0] +"\" " ;  // link URL

                if (targetframe != null)  // clickthrough window
                        head = head + "target=\"" + targetframe + "\"" ;
                head +=  ">";  // link URL and ClickThrough
            }

            img1 = "<IMG SRC=\"" + prop[0] + "\"";       // image URL

            img2 = " ALT=\"" + prop[2] + "\" " ;  // HTML string for images

            // A WIDTH or HEIGHT of "0" leaves that attribute out of the IMG tag.
            if (adinfo[1].Equals("0") && adinfo[2].Equals("0"))
                img3 = "BORDER=" + border + " >";
            else if (adinfo[1].Equals("0"))
                img3 = "HEIGHT=" + adinfo[2] + " BORDER=" + border + " >";
            else if (adinfo[2].Equals("0"))
                img3 = "WIDTH=" + adinfo[1] + " BORDER=" + border + " >" ;
            else
                img3 = "WIDTH=" + adinfo[1] + " HEIGHT=" + adinfo[2] + " BORDER= " + border + " >";

            if (clickable && (!prop[1].Trim().StartsWith("-")))
            {
                img3 = img3 + "</A>";  // An anchor is only created for an ad that is clickable
            }

            return head+img1+img2+img3;  // return the comiled HTML string


        }
        catch{}
        return "";
    }

    /// <summary>
    /// A path containing ":" is treated as already physical; otherwise it is mapped from the site
    /// root, falling back to the trimmed input if mapping fails.
    /// </summary>
    private String getPath(String path)
    {
        path = path.Trim();
        try
        {
            if (path.IndexOf(":") != -1)
                return path;
            return aspserver.MapPath(path) ;
        }
        catch { }
        return path;
    }
 } // class AdRotator

} // namespace pellatia.mswc
