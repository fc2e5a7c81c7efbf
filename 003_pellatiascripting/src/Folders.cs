/*
 * Wraps an array of folder paths as an enumerable list of Folder objects with lookup by name; Add
 * appends more folders.
 */
using System.Collections;

namespace pellatia.scripting
{
    public class Folders : IEnumerable
    {
        ArrayList folders;

        public Folders(string[] dr)
        {
            folders = new ArrayList();
            for (int i = 0; i < dr.Length; i++)
            {
                // Each Folder constructor throws for a missing path, so one missing entry makes
                // the whole constructor fail.
                folders.Add(new Folder(dr[i]));
            }
        }

        public int Count
        {
            get
            {
                return folders.Count;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return folders.GetEnumerator();
        }

        public Folder this[string name]
        {
            get
            {
                foreach (Folder folder in folders)
                {
                    // Case-insensitive, the first match wins, and null is returned when there is
                    // no match.
                    if (string.Compare(folder.Name, name, true) == 0)
                    {
                        return folder;
                    }
                }

                return null;
            }
        }

        public void Add(Folder fo)
        {
            folders.Add(fo);
        }
    }
}
