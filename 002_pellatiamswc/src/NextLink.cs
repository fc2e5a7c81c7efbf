using System;
using System.Web;
using System.IO;
using System.Collections;

namespace pellatia.mswc
{
  /// <summary>
  /// The NextLink Object enables you to maintain a sequential list of Web pages for your visitors to navigate.
  /// </summary>
   public class NextLink
   {
	 /// <summary>
	 /// Physical path each list entry would have, used to find the current page's position;
	 /// parallel to listofurl and listofdesc.
	 /// </summary>
	 private ArrayList namelist;
     private ArrayList listofurl;
     private ArrayList listofdesc;
	 private HttpServerUtility aspserver = null;
     private String filename;
     private int count;

       /// <summary>
       /// The Constructor for the NextLink class.
       /// </summary>
       public NextLink()
		{
			aspserver = System.Web.HttpContext.Current.Server;
			listofurl=null;
			listofdesc=null;
			namelist=null;
		}

		/// <summary>
		/// Returns null when mapping fails, which makes ReadFile throw.
		/// </summary>
		private String getPath(String path)
		{
			path=path.Trim();
			try
			{
				if (path.IndexOf(":")!=-1)
					return path;
				else
					return aspserver.MapPath(path);
			}
			catch{}
			return null;
		}

		private void ReadFile(String filename)
		{
			filename= getPath(filename);
			if (this.filename == null || !filename.ToLower().Equals(this.filename.ToLower()))
			{
			    this.filename = filename;
				GetDataFromFile(this.filename);
				// If GetDataFromFile fails partway, the lists hold only the lines read so far.
				count=listofurl.Count;
			}
		}

      /// <summary>
      /// This method returns the total number of links found in the text file function as a list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <returns>This function returns an integer value.</returns>
      public int GetListCount(String listURL)
        {
            ReadFile(listURL);
            return count;
        }

      /// <summary>
      /// This method returns the position of the current page that the user is viewing in a list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <returns>This function returns an integer value.</returns>
      public int getListIndex(String listURL)
       {  //returns the position of current page in the list
	       int index;
	       String cur = getFile();

           ReadFile(listURL);
	       index=namelist.IndexOf(cur);
           // Returns 0 when the current page is not in the list, since IndexOf gives -1.
           return index+1;
		} 

      /// <summary>
      /// This method returns the next URL's description on your list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <returns>This functions returns a String value which is the HTML encoded description of a URL entry.</returns>
      public String getNextDescription(String listURL)
		{
	       int index;
	       String cur = getFile();

           ReadFile(listURL);
	       index=namelist.IndexOf(cur);
		   // Past the last entry, or off the list, wraps to the first entry.
		   if (index == -1 || index==(listofurl.Count)-1) return (String)listofdesc[0];
		   else return (String)listofdesc[index+1];
		}

      /// <summary>
      /// This method returns the next URL on your list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <returns>This function returns a URL, as a String value.</returns> 
      public String getNextURL(String listURL)
       {  
	       String url;
	       int index;
	       String cur = getFile();
	       
           ReadFile(listURL);
	       index=namelist.IndexOf(cur);
	       if (index == -1 || index==listofurl.Count-1)
			    url=(String)listofurl[0];
	       else
	            url = (String)listofurl[index+1];
           return url;
	   }

      /// <summary>
      /// This method returns the Nth description on your list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <param name="i">A value from 1-x indicating the requested value.</param>
      /// <returns>This function returns a String value which is the HTML encoded description of a URL entry.</returns>
      ///  description is the text immediately after the URL

      public String getNthDescription(String listURL, int i)
		 {//input is the position from 1...n
	 	   ReadFile(listURL);
           // Any position outside 1 to Count falls back to 1.
           if (i<1 || i>listofurl.Count) i=1;
           try
          {
           if (i>=1 || i<=listofurl.Count)
	           return (String)listofdesc[i-1];
          }catch{}
           return null;
	   }

      /// <summary>
      /// This method returns the Nth URL on your list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <param name="i">A value from 1-x indicating the requested value.</param>
      /// <returns>This function returns a URL, as a String value.</returns>
      public String getNthURL(String listURL, int i)
      {
		ReadFile(listURL);
        if (i<1 || i>listofurl.Count) i=1;
         try
          {
            if (i>=1 || i<=listofurl.Count)
            {
                  return (String)listofurl[i-1];
            }
          }catch{}
              return null;
	   }

      /// <summary>
      /// This method retrieves the previous URL's description on your list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <returns>This functions returns a String value which is the HTML encoded description of a URL entry.</returns>
      public String getPreviousDescription(String listURL)
      {
		   String desc=null;
		   int index;
	       String cur = getFile();

           ReadFile(listURL);
	       index=namelist.IndexOf(cur);

	       // Off the list gives the first entry; from the first entry it wraps to the last.
	       if (index == -1)
	            desc =(String)listofdesc[0];
           else if (index == 0)
	            desc=(String)listofdesc[listofdesc.Count-1];
           else desc= (String)listofdesc[index-1];

		   return desc;

		}

      /// <summary>
      /// This method retrieves the previous URL on your list of URLs.
      /// </summary>
      /// <param name="listURL">The path and filename of a file containing your list of URLs.</param>
      /// <returns>This function returns a URL, as a String value.</returns>
      public String getPreviousURL(String listURL)
      {
		   String url=null;
		   int index;
	       String cur = getFile();

           ReadFile(listURL);
	       index=namelist.IndexOf(cur);

	       if (index == -1)
	            url=(String)listofurl[0];
           else if (index == 0)
	            url=(String)listofurl[listofurl.Count-1];
           else url=(String)listofurl[index-1];

           return url;
	  }

	  /// <summary>
	  /// Physical path of the page being requested, compared with namelist entries.
	  /// </summary>
	  private static String getFile()
	  {
		  String file=System.Web.HttpContext.Current.Request.PhysicalPath;
	      return file;
	   }

		private void GetDataFromFile(String listURL)
		{
			listofurl = new ArrayList();
			listofdesc = new ArrayList();
			namelist = new ArrayList();
			String url = null;
			String description = null;
			String cur = getFile();
			int index = 0;
			try
			{
				String currentline = null;
	    		FileInfo file = new FileInfo(listURL);
	    		StreamReader sr = file.OpenText();
	     		while ((currentline = sr.ReadLine()) != null)
				{
					currentline = currentline.Trim();
					if (currentline.Length > 0)
					{
						// The URL ends at the first tab, or at the first space if there is no tab;
						// the rest, up to the next tab (the comment field), is the description.
						index = currentline.IndexOf('\t');
						if (index == -1) index = currentline.IndexOf(' ');
						if (index != -1)
						{
							url = currentline.Substring(0, index);
							description = currentline.Substring(index).Trim().Split('\t')[0].Trim();
						}
						else
						{
							url = currentline;
							description = "";
						}
						listofurl.Add(url);
						listofdesc.Add(description);
						// Joins the URL to the current page's folder, using the separator that
						// the physical path uses.
						int sep = cur.LastIndexOfAny(new char[] { '/', '\\' });
						namelist.Add(cur.Substring(0, sep + 1) + (sep >= 0 && cur[sep] == '\\' ? url.Replace('/', '\\') : url));
					}
				}
				sr.Close();
			}
			catch  {   }
		}
     }
} // namespace pellatia.mswc
