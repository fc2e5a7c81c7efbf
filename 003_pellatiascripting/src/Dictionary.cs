/*
 * Keeps an ordered string-keyed map in two parallel ArrayLists, where keys[i] names values[i].
 * Every add, remove and clear changes both lists at the same index. All lookups go through the
 * linear scan in getIndex, whose case handling depends on CompareMode. Enumeration yields the
 * keys, not the values.
 */
#region Using directives

using System;
using System.Collections;

#endregion

namespace pellatia.scripting
{
    public class Dictionary : IEnumerable
    {
        ArrayList values;
        ArrayList keys;
        /// <summary>
        /// Compare mode 0 matches keys exactly, and each other accepted value (1, -1, 2) also
        /// matches ignoring case; it starts at 1, so lookups ignore case unless set to 0.
        /// </summary>
        int mode = 1;
            

        public Dictionary()
        {
            values = new ArrayList();
            keys = new ArrayList();
        }

        public IEnumerator GetEnumerator ()
        {
            return keys.GetEnumerator();
        }     


        public int CompareMode
        {
            get
            {
                return mode;
            }
            set
            {
                if (value == 0 || value == 1 || value == -1 || value == 2)
                {
                    mode = value;
                }
                else
                {
                    throw new Exception("Invalid CompareMode value");
                }
            }
        }

        
        public void Add(string key, object item)
        {
            // The duplicate test uses the same case rule, so in the default mode adding "A" after
            // "a" throws.
            if (getIndex(key)== -1)
            {
                values.Add(item);
                keys.Add(key);
            }
            else
            {
                throw new Exception("This key is already associated with an element of this collection.");
            }
        }

        public bool Exists(string key)
        {
            if (getIndex(key) == -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public object[] Items()
        {
            // Items and Keys return new arrays in insertion order, index-aligned with each other.
            return (values.ToArray());
        }

        public object[] Keys()
        {
            return (keys.ToArray());
        }

        public void Remove(string key)
        {
            // Removing a missing or null key does nothing.
            int pos = getIndex(key);

            if (pos == -1)
            {
                return;
            }

            values.RemoveAt(pos);
            keys.RemoveAt(pos);
        }

        public void RemoveAll()
        {
            values.Clear();
            keys.Clear();
        }

        public int Count
        {
            get
            {
                return keys.Count;
            }
        }
               
        public object this[string key]
        {
            get
            {
                // Reading a missing key has a side effect: it appends the key with value "" and
                // returns "", so Count grows by one; a null key also takes this path and is
                // appended.
                int i = getIndex(key);

                if (i != -1)
                {
                    return values[i];
                }
                else
                {
                    keys.Add (key);
                    values.Add ("");
                    return "";
                }
               
            }
            set
            {
                int i = getIndex(key);

                if (i == -1)
                {
                    // Add is reached only when getIndex found nothing, so its duplicate check
                    // passes.
                    Add(key, value);
                }
                else
                {
                    values[i] = value;
                }
            }
        }

        public void setKey(string key, string newkey)
        {
            // Only the key at the found index is replaced, so its value stays paired with it; an
            // unknown key changes nothing.
            int i = getIndex(key);
            if (i != -1)
            {
                keys.RemoveAt(i);
                keys.Insert(i, newkey);
            }
        }

        /// <summary>
        /// Returns the index of the first stored key that matches, or -1. Each key is tried
        /// exactly, then lower-cased when mode is not 0, so with keys ["A", "a"] and mode 1 a
        /// lookup of "a" returns 0. Stored null keys are skipped, so entries added under null are
        /// never found.
        /// </summary>
        int  getIndex(string key)
        {
            if (key == null)
            {
                return -1;
            }

            string k = null;

            for (int i = 0; i < keys.Count;  i++)
            {             
                k = (string)keys[i];

                if (k == null)
                {
                    continue;
                }

                if (k.Equals(key))
                {
                    return i;
                }
                else if (mode != 0)
                {
                    if (k.ToLower().Equals(key.ToLower()))
                    {
                        return i;
                    }
                }
                
            }
            return -1;
        }
    }
}
