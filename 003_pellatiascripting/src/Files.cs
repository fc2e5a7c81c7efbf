/*
 * Wraps an array of file paths as a list of vbsFile objects, one per path and in the same order,
 * which can be enumerated or looked up by name.
 */
using System;
using System.Collections;

namespace pellatia.scripting
{
    public class Files : IEnumerable
    {
        ArrayList files;

        public Files(string[] dr)
        {
            files = new ArrayList();
            for (int i = 0; i < dr.Length; i++)
            {
                files.Add(new vbsFile(dr[i]));
            }
        }

        public int Count
        {
            get
            {
                return files.Count;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return files.GetEnumerator();
        }

        public vbsFile this[string name]
        {
            get
            {
                foreach (vbsFile file in files)
                {
                    // The comparison ignores case and the first match wins; with no match the
                    // indexer returns null.
                    if (string.Compare(file.Name, name, true) == 0)
                    {
                        return file;
                    }
                }
                return null;
            }
        }
    }
}
