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
                // BinarySearch needs the list sorted by the comparer and compares the name string
                // against stored vbsFile objects; Directory.GetFiles order is not guaranteed
                // sorted.
                int loc = files.BinarySearch(name, System.Collections.CaseInsensitiveComparer.Default);
                if (loc < 0)
                {
                    return null;
                }

                return (vbsFile)files[loc];
            }
        }
    }
}
