/*
 * Represents one existing directory through a DirectoryInfo created in the constructor, which
 * throws when the folder is missing. Name, path and the root flag are read once at construction,
 * while the date and attribute properties read and write the DirectoryInfo directly. Files,
 * SubFolders, Drive and ParentFolder are built on first use and cached, so later changes on disk
 * do not show in them. Copy, Move and the text-file members pass this folder's full path on to
 * FSystem or TextStream.
 */
using System;
using System.IO;

namespace pellatia.scripting
{
    public class Folder
    {
        int attributes;

        string drive;

        Files files;

        bool isrootfolder;

        string name;

        Folder parentfolder;

        string path;

        int size;

        Folders subfolders;
      
        /// <summary>
        /// Stays null after the parameterless constructor, so members that read it need a Folder
        /// made with the string constructor.
        /// </summary>
        DirectoryInfo dirinfo;

        public int Attributes
        {
            get
            {
                // The int is the numeric FileAttributes value, and the setter casts an int back
                // the same way.
                return (int)dirinfo.Attributes;
            }
            set
            {
                dirinfo.Attributes = (FileAttributes)value;
            }
        }

        public DateTime DateCreated
        {
            get
            {
                return dirinfo.CreationTime;
            }
            set
            {
                dirinfo.CreationTime = value;
            }
        }

        public DateTime DateLastAccessed
        {
            get
            {
                return dirinfo.LastAccessTime;
            }
            set
            {
                dirinfo.LastAccessTime = value;
            }
        }

        public DateTime DateLastModified
        {
            get
            {
                return dirinfo.LastWriteTime;
            }
            set
            {
                dirinfo.LastWriteTime = value;
            }
        }

        public string Drive
        {
            get
            {
                if (drive == null)
                {
                    // The root's name, such as "C:\" for a folder on C:, cached after the first
                    // read.
                    drive = dirinfo.Root.Name;
                }
                return drive;
            }
        }

        public Files Files
        {
            get
            {
                if (files == null)
                {
                    // The file list is taken once from path; files added later do not appear until
                    // a new Folder is made.
                    files = new Files (Directory.GetFiles(path));
                }
                return files;
            }
        }

        public bool IsRootFolder
        {
            get
            {
                return isrootfolder;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public Folder ParentFolder
        {
            get
            {
                if (parentfolder == null)
                {
                    // At a root the parent is null and this throws.
                    parentfolder = new Folder(dirinfo.Parent.FullName);
                }
                return parentfolder;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        public string ShortName
        {
            get
            {
                return name;
            }
        }

        public string ShortPath
        {
            get
            {
                return path;
            }
        }

        public int Size
        {
            get
            {
                // The bytes of the files in this folder and all its subfolders.
                size = 0;
                // Recomputed on every read by walking the whole subtree, so each read touches
                // every file below the folder.
                foreach (FileInfo file in dirinfo.GetFiles("*", SearchOption.AllDirectories))
                {
                    size += (int)file.Length;
                }
                return size;
            }
        }

        public Folders SubFolders
        {
            get
            {
                if (subfolders == null)
                {
                    // Cached like Files, and each subfolder is itself a new Folder.
                    subfolders = new Folders(Directory.GetDirectories(path));
                }
                return subfolders;
            }
        }

        public string Type
        {
            get
            {
                return "File Folder";
            }
        }

        public Folder()
        {
        }

        public Folder(string foldername)
        {
           dirinfo = new DirectoryInfo (foldername);

             if (!dirinfo.Exists)
            {
                // A missing folder throws here, so every Folder built this way existed when it was
                // made.
                throw new Exception ("Folder not found");
            }
               
            name = dirinfo.Name;
            path = dirinfo.FullName;
            // Attribute snapshot taken at construction; the Attributes property reads the live
            // value instead.
            attributes = (int) dirinfo.Attributes;
            // Only a root, e.g. "C:\", has no parent.
            isrootfolder = dirinfo.Parent == null;
        }

        public void Copy(string destination)
        {
            // Uses the plain form of CopyFolder with overwrite on, so the folder's contents, not
            // the folder itself, land in destination.
            FSystem.CopyFolder(path, destination);
        }

        public void Copy(string destination, bool overwrite)
        {
            FSystem.CopyFolder(path, destination, overwrite);
        }

        public void Delete()
        {
            Delete(false);
        }

        public void Delete(bool force)
        {
            // Both branches delete recursively; without force a read-only folder is refused.
            if (force)
            {
                dirinfo.Delete(true);
            }
            else if ((dirinfo.Attributes & FileAttributes.ReadOnly) == 0)
            {
                dirinfo.Delete(true);
            }
            else
                throw new Exception("Permission denied");
        }

        public void Move(string destination)
        {
                // Follows MoveFolder's rules: an existing destination, or one ending in a
                // separator, receives the folder inside it, and any other destination is the new
                // path. path is not updated afterwards.
                FSystem.MoveFolder(path, destination);
        }

        public TextStream CreateTextFile(string filename)
        {
            // The name is joined to this folder's path; the one-argument form always uses
            // ForWriting.
            filename = path + System.IO.Path.DirectorySeparatorChar + filename; 
            return new TextStream (filename, FSystem.ForWriting);
        }

        public TextStream CreateTextFile(string filename, bool overwrite)
        {
            filename = path + System.IO.Path.DirectorySeparatorChar + filename; 
            // overwrite false selects ForAppending.
            if (overwrite)
            {
                return new TextStream(filename, FSystem.ForWriting);
            }
            else
            {
                return new TextStream (filename, FSystem.ForAppending);
            }
        }

        public TextStream CreateTextFile(string filename, bool overwrite, bool unicode)
        {
            int iomode = overwrite ? FSystem.ForWriting : FSystem.ForAppending;
            int format = unicode ? -1 : 0;
            return new TextStream(path + System.IO.Path.DirectorySeparatorChar + filename, iomode, format);
        }
    }
}
