using System;
using System.Web;
using System.IO;
using System.Collections;

namespace pellatia.mswc
{
	/// <summary>
	/// The ContentRotator Object displays HTML content sections randomly by weight from an external file.
	/// </summary>
	public class ContentRotator
	{
        /// <summary>
        /// Content blocks in file order, parallel to weights.
        /// </summary>
        private System.Collections.ArrayList contents;
        private int[] weights;
        private int len;
		private int total;
		private HttpServerUtility aspserver = null;
        private String filename = null;

	    /// <summary>
	    /// The constructor for ContentRotator.
	    /// </summary>
		public ContentRotator()
		{
			aspserver = System.Web.HttpContext.Current.Server;
		    contents = null;
		}

		private String getPath(String path)
		{
			path = path.Trim();
			if (path.IndexOf(":") != -1)
				return path;
			return aspserver.MapPath(path).Trim();
		}

		/// <summary>
		/// Reloads only when the mapped path differs from the last one, ignoring case.
		/// </summary>
		private void ReadFile(String filename)
		{
			if (this.filename == null || !getPath(filename).ToLower().Equals(this.filename.ToLower()))
			{
				this.filename = getPath(filename);

				GetDataFromFile(this.filename);
				len = weights.Length;

				total = 0;
				for (int x = 0; x < len; x++)
				    total += weights[x];
			}
		}

		private int getIndex()
		{
			int index;
			// r runs from 0 to total - 1; with weights 1 and 1, r of 0 gives index 0 and 1 gives
			// index 1, and a weight of 0 is never picked.
			int r = (int) ((new System.Random()).NextDouble() * total);
			index = 0;
			int s = 0;
			for (; index < len; index++)
			{
				if (r < (s + weights[index]))
					return index;
				else
					s = s + weights[index];
			}
			return 0;
		}

        /// <summary>
        /// This method chooses content from the specified external file by weight.
        /// </summary>
        /// <param name="filename">The name of the file with HTML content.</param>
        /// <returns>An empty string. This method uses Response.Write() to output the HTML Content section</returns>
        public String ChooseContent(String filename)
		{
			// If the file cannot be read, this call throws the reading error.
			ReadFile(filename);
			int index = getIndex();
            String content = (String)contents[index];
            HttpContext.Current.Response.Write(content);
			return "";
		}
        /// <summary>
        /// This methods displays all the content.
        /// </summary>
        /// <param name="filename">The name of the file with HTML content.</param>
        /// <returns>An empty string. This method uses Response.Write() to output the HTML Content sections</returns>
		public String GetAllContent(String filename)
		{
			ReadFile(filename);
            String content = "<HR>";
            int count = contents.Count;
		    String s = null;
			for (int i = 0; i < count; i++)
			{
			    s = (String) contents[i];
				// Empty blocks are skipped so no doubled rule is written.
				if (s.Length > 0)
					content = content + s + "<HR>"; 
			}

            HttpContext.Current.Response.Write(content);
            return "";
		}

        /// <summary>
        /// A line starting with "%%" starts a block; "%% #n" sets weight n and anything after "//"
        /// is cut, otherwise the weight is 1.
        /// </summary>
        private void GetDataFromFile(String filename)
        {
            try
            {
                int weight = -1;
                String s = null;
                FileInfo f = new FileInfo(filename);
                StreamReader sr = f.OpenText();
                String line = "";
                ArrayList weightslist = new ArrayList();
                contents = new ArrayList();
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length > 0)
                    {
                        if (line.StartsWith("%%"))
                        {
                            // weight is always reset to -1 after each header, so the previous
                            // block is added whenever one was started.
                            if (weight == -1 && s != null)
                                contents.Add(s);
                            line = line.Substring(2);
                            line = line.Trim();
                            s = "";
                            if (line.StartsWith("#"))
                            {
                                line = line.Substring(1);
                                int index = line.IndexOf("//");
                                if (index != -1)
                                    line = line.Substring(0, index).Trim();
                                weight = Convert.ToInt32(line.Trim());
                            }
                            else
                                weight = 1;

                            weightslist.Add(weight);
                            weight = -1;
                        }
                        else if (s != null)
                        {
                            line += "\n";
                            s += line;
                        }
                    }
                }

                sr.Close();
                // Adds the last block; if the file has no "%%" lines, s is null and weights stays
                // empty.
                contents.Add(s);
                weights = new int[weightslist.Count];

                for (int i = 0; i < (weightslist.Count); i++)
                    weights[i] = (int)weightslist[i];
            }
            catch
            {
                // The error reaches the page, and the next call reads the file again.
                this.filename = null;
                throw;
            }
        }
    } // class ContentRotator
} // namespace pellatia.mswc
