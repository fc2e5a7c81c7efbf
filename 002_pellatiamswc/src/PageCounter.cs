using System;
using System.Web;
using System.IO;
using System.Collections;

namespace pellatia.mswc
{
/// <summary>
/// This class represents an Object which can track accesses to pages on the web site.
/// </summary>
public class PageCounter
    {
	/// <summary>
	/// Mapped once from the first request; the dictionary is shared by all instances.
	/// </summary>
	private static String filename=System.Web.HttpContext.Current.Server.MapPath("/pagecounter.txt");
	private static FileInfo file = new FileInfo(filename);
	private static bool initok=false;
	private static Hashtable pages = new Hashtable();
	private String pathInfo = null;

    /// <summary>
    /// Constructor.
    /// </summary>
    public PageCounter()
	    {
		    // Keys are lower-cased physical paths, so lookups ignore case.
		    pathInfo=System.Web.HttpContext.Current.Request.PhysicalPath.ToLower();
		    // initok is set only after a successful load, so a failed load is retried by the next
		    // instance.
		    if (initok) return;
		    init();
	    }

      /// <summary>
      /// This method retrieves the number of hits registered for a page.
      /// </summary>
      /// <returns>Integer representing the number of times a page has been accessed.</returns>
      public int Hits()
      {
	    if (pages.ContainsKey(pathInfo))
		    {
                String hit=pages[pathInfo].ToString();
			    return Convert.ToInt32(hit.Trim());
		    }
	    else return 0;
      }


      /// <summary>
      /// Gets the number of hit a page has received.
      /// </summary>
      /// <param name="pathInfo">URI of the page.</param>
      /// <returns>Integer representing the number of times a page has been accessed.</returns>
      public int Hits(String pathInfo)
      {
          // The URI is mapped to a physical path to match the stored keys.
          String fullpath=HttpContext.Current.Server.MapPath(pathInfo).ToLower();
	      if (pages.ContainsKey(fullpath))
		  	{
				String hit=pages[fullpath].ToString();
				return Convert.ToInt32(hit.Trim());
			}
	     else return 0;
	}
		
		
      /// <summary>
      /// This method increments the number of hits registered for a page.
      /// </summary>
      public void PageHit()
      {	
	   // The table and the file are shared by all requests, so each change holds the table's lock.
	   lock (pages)
	   {
	     if (pages.ContainsKey(pathInfo))
		 {
				String hit=pages[pathInfo].ToString();
				int val = Convert.ToInt32(hit.Trim()) + 1;
				pages[pathInfo]=val;
		}
		else
				pages.Add(pathInfo,1);
		changed();
	   }
	  }
	    
      /// <summary>
      /// This method resets a page's hit counter back to zero.
      /// </summary>
      public void Reset()
	  {
		    // A page with no entry is left alone and the file is not rewritten.
		    lock (pages)
		    if (pages.ContainsKey(pathInfo))
		    {
				pages[pathInfo]=0;
				changed();
			}
	   }

       /// <summary>
       /// This method resets the counter back to zero, for a page.
       /// </summary>
       /// <param name="url">URI of the page.</param>
	    public void Reset(String url)
	    {
            url = HttpContext.Current.Server.MapPath(url).ToLower();
		    lock (pages)
		    if (pages.ContainsKey(url))
		    {
				pages[url]=0;
				changed();
			}
		}
	   
	    private void changed()
	    {
		    try
		    {
			    StreamWriter sw = new StreamWriter(File.Create(filename));
			    foreach(String s in pages.Keys)
			    {
				    // Stored as "path hits", the hits after the line's last space.
				    sw.WriteLine(s+" "+pages[s]);
			    }
			    sw.Flush();
			    sw.Close();
		    }
		    catch {  }
	    }

	    private static void init()
	    {
		    try
		    {
			    if (File.Exists(filename))
			    {
				    String line = null;
				    using (StreamReader sr = file.OpenText())
				    {
					    while ((line = sr.ReadLine()) != null)
					    {
						    if (line.Trim().Length > 0)
						    {
							    // The hits follow the line's last space, so a path may hold spaces; a
							    // line without one throws and stops the load, which the next instance
							    // retries over the paths already read.
							    int sp = line.LastIndexOf(' ');
							    pages[line.Substring(0,sp)]=line.Substring(sp+1);	
						    }
					    }
					    sr.Close();
				    }
			    }
			    else
			    {
				    FileStream fos = file.OpenWrite();
				    fos.Close();
			    }
                
				initok=true;
		    }
		    catch {  }
	    }
    }
}
