/*
 * Models the machine's drives: Drives builds one Drive per name in a string array and finds one by
 * name, and each Drive keeps its name, its full path and a root Folder made on first use. The size
 * properties create a new DriveInfo on every read, so each read queries the volume afresh.
 */
using System;
using System.Collections;
using System.IO;

namespace pellatia.scripting
{
    /// <summary>
    /// Most properties here return fixed values (0, true, empty or null); the letter, path and root
    /// folder come from the given name, and the three sizes from the volume (DriveInfo).
    /// </summary>
    public class Drive
    {
        
        /// <summary>
        /// The name as passed to the constructor; DriveLetter returns it unchanged.
        /// </summary>
        string drive;
        /// <summary>
        /// Full form of the name from Path.GetFullPath; every DriveInfo is built from it.
        /// </summary>
        string path;
     

        Folder root;

        public long AvailableSpace
        {
            get
            {
                return new DriveInfo(path).AvailableFreeSpace;
            }
        }

        public string DriveLetter
        {
            get
            {
                return drive;
            }
        }

        public int DriveType
        {
            get
            {
                return 0;
            }
        }

        public string FileSystem
        {
            get
            {
                return null;
            }
        }

        public long FreeSpace
        {
            get
            {
                return new DriveInfo(path).TotalFreeSpace;
            }
        }

        public bool IsReady
        {
            get
            {
                return true;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        public Folder RootFolder
        {
            get
            {
                // Built once and cached; the Folder constructor throws if the root does not exist.
                if (root == null)
                {
                    root = new Folder (System.IO.Path.GetPathRoot(drive));
                }
                return root;
            }
        }

        public string SerialNumber
        {
            get
            {
                return "";
            }
        }

        public string ShareName
        {
            get
            {
                return "";
            }
        }

        public long TotalSize
        {
            get
            {
                return new DriveInfo(path).TotalSize;
            }
        }

        string volname = "";
        public string VolumeName
        {
            get
            {
                return "";
            }
            set
            {
                volname = value;
            }
        }

        public Drive(string drivename)
        {
            drive = drivename;
            path = System.IO.Path.GetFullPath(drivename);
        }
    }

    
   


    public class Drives : IEnumerable
    {
        ArrayList drives;
        /// <summary>
        /// The original names, in the same order as drives, so an index matched here selects the
        /// corresponding Drive.
        /// </summary>
        string[] ds;

        public Drives(string[] dr)
        {
            drives = new ArrayList();
            ds = dr;
            for (int i = 0; i < dr.Length; i++)
            {
                drives.Add(new Drive(dr[i]));
            }
        }

        public int Count
        {
            get
            {
                return drives.Count;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return drives.GetEnumerator();
        }

        public Drive this[string drivename]
        {
            get
            {
                // Lookup ignores case and adds a missing trailing separator, so "c:" becomes "c:\"
                // and matches a stored "C:\". A null name throws on ToLower.
                drivename = drivename.ToLower();

                if (!drivename.EndsWith(new string(System.IO.Path.DirectorySeparatorChar, 1)))
                {
                    drivename += System.IO.Path.DirectorySeparatorChar.ToString();
                }
                             
                for (int i = 0; i < ds.Length; i++)
                {
                    if (drivename.Equals(ds[i].ToLower()))
                    {
                        return (Drive)drives[i];
                    }
                }
                
                // Null when no name matches.
                return null;
            }
        }
    }

}
