using System;
using System.Web;
using System.IO;
using System.Collections;

namespace pellatia.mswc
{
/// <summary>
/// This class represents an Object which can track accesses to a page or location on the Web Site & can keep track of an arbitrary number of counters.
/// </summary>
public class Counters
    {

	/// <summary>
	/// Shared by all instances and requests; keys are lower-cased counter names, values are ints or
	/// strings read from the file.
	/// </summary>
	private static Hashtable counter = new Hashtable(10);
	private static String[] props = new String[0];
	private static Object obj = new object();
	private static bool init = false;
	
	/// <summary>
	/// Mapped once, from the request that first touches the class.
	/// </summary>
	private static String filename = System.Web.HttpContext.Current.Server.MapPath("/Counters.txt") ;
	
	/// <summary>
    /// Constructor.
    /// </summary>
    public Counters()
	    {
	    // init is set before loading so a failed read is never retried. The static methods
	    // construct one first, so the stored counters are loaded before any is read or written.
	    if (!init)
	    {
	        init = true;
			try
			{
				FileInfo file = new FileInfo(filename);
				if (File.Exists(filename))
				{
					String line = null;
					StreamReader sr = file.OpenText();
					while ((line = sr.ReadLine()) != null)
					{
						if (line.Trim().Length > 0)
						{
							// Each line is "name:value", the value after the last ":", so a name
							// may hold ":"; a line without ":" or a duplicate name throws and
							// stops the load.
							int sep = line.LastIndexOf(':');
							counter.Add(line.Substring(0,sep),line.Substring(sep+1));	
						}
					}

					sr.Close();
				}
				else
				{
					FileStream fos = file.OpenWrite();
					fos.Close();
				}
			}
			catch {  }
		}
	}

    /// <summary>
    /// This method assigns an arbitrary value & counter name for a counter.
    /// </summary>
    /// <param name="countername">The name you are setting a counter to monitor.</param>
    /// <param name="newvalue">The value to which you are setting the counter.</param>
    public static void Set(String countername, int newvalue)
    {
		if (!init) new Counters();
		lock (obj)
		{
			// Stores under the lower-cased name, so names are case-insensitive.
			counter[countername.ToLower()] = newvalue;
			changed();
		}
    }

	/// <summary>
    /// This method retrieves the value of a counter which has been assigned by name.
	/// </summary>
	/// <param name="countername">The name you are setting a counter to monitor.</param>
	/// <returns>
    /// Returns an integer value of the setting for the counter data.
    /// </returns>
    public static int Get(String countername)
    {
		if (!init) new Counters();
		countername=countername.ToLower();
		if (counter.ContainsKey(countername))
		{
			String temp = counter[countername].ToString();
			return Convert.ToInt32(temp.Trim());
		}
		else
			return 0;
    }

	/// <summary>
	/// This method deletes a counter which has been assigned by name.
	/// </summary>
	/// <param name="countername">The name you are setting a counter to monitor.</param>
    public static void Remove(String countername)
    {
		if (!init) new Counters();
		lock (obj)
		{
			counter.Remove(countername.ToLower());
			changed();
		}
    }

	/// <summary>
    /// This method advances the value of a counter by 1 each time it is called.
	/// </summary>
	/// <param name="countername">The name you are setting a counter to monitor.</param>
    public static String Increment(String countername)
    {
		if (!init) new Counters();
		lock (obj)
		{
			int val=0;
			countername=countername.ToLower();
			if (counter.ContainsKey(countername.ToLower()))
			{	
				String temp = counter[countername].ToString();
				val = Convert.ToInt32(temp.Trim()) + 1;
				counter[countername]=val;
			}
			else
				counter.Add(countername,1);

			changed();
			return counter[countername].ToString();
		}
    }

	/// <summary>
	/// Rewrites the whole file on each change, one "name:value" line per counter.
	/// </summary>
	private static void changed()
	{
		try
		{
			StreamWriter sw = new StreamWriter(File.Create(filename));
			foreach(String s in counter.Keys)
			{
				sw.WriteLine(s+":"+counter[s]);
			}
			sw.Flush();
			sw.Close();
		}
		catch{}
	}

 } // class Counters
} // namespace pellatia.mswc
