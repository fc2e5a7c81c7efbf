/*
 * Provides file-system scripting calls through the instance class FileSystemObject, whose methods
 * pass through to the static FSystem or call System.IO directly. In FSystem the delete, move and
 * copy operations switch to pattern mode when the spec contains '*': the part before the last
 * separator is the folder, and the rest is the search pattern for Directory.GetFiles or
 * GetDirectories. Drives come from one static list taken when FSystem is first used. ForReading,
 * ForWriting and ForAppending are the numeric I/O modes handed to TextStream.
 */
using System;
using System.IO;

namespace pellatia.scripting
{
    /// <summary>
    /// Holds no state. GetFolder, GetSpecialFolder, CreateFolder, CreateTextFile, OpenTextFile and
    /// the path helpers repeat FSystem's code instead of calling it, so a change to one copy must
    /// be made to the other to keep them alike.
    /// </summary>
    public class FileSystemObject
    {
        public Drives Drives
        {
            get
            {
                // This is the shared list, so drives that appear after FSystem was first used are
                // not included.
                return FSystem.Drives;
            }
        }

        public FileSystemObject()
        {
           
        }

        public string BuildPath(string path, string name)
        {
            return (FSystem.BuildPath(path, name));
        }

        public string GetDriveName(string Path)
        {
            return FSystem.GetDriveName(Path);
        }

        public string GetParentFolderName(string path)
        {
            return FSystem.GetParentFolderName(path);
        }

        public string GetFileName(string path)
        {
            return FSystem.GetFileName(path);
        }

        public string GetBaseName(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public string GetExtensionName(string path)
        {
            // GetExtension gives ".txt" for "a.txt", which is trimmed to "txt"; a name with no
            // extension gives "".
            return System.IO.Path.GetExtension(path).TrimStart('.');
        }

        public string GetAbsolutePathName(string path)
        {
            return System.IO.Path.GetFullPath(path);
        }

        public string GetTempName()
        {
            // GetTempFileName also creates an empty file in the temp folder; only its name is
            // returned, and the file stays on disk.
            return System.IO.Path.GetFileName(System.IO.Path.GetTempFileName());
        }



        public bool DriveExists(string drivespec)
        {
            return FSystem.DriveExists(drivespec);
        }
        
        public bool FileExists (string filespec)
        {
            return System.IO.File.Exists(filespec);
        }

        public bool FolderExists (string folderspec)
        {
            return System.IO.Directory.Exists(folderspec);
        }

        public Drive GetDrive (string drivespec)
        {
           return (FSystem.GetDrive(drivespec));
        }

        public vbsFile GetFile(string filespec)
        {
            return new vbsFile (filespec);
        }

        public Folder GetFolder(string folderspec)
        {
            // The separator is appended before the Folder is built, and Folder throws if the
            // folder does not exist.
            if (!folderspec.EndsWith(FSystem.DirectorySeparator))
            {
                folderspec += FSystem.DirectorySeparator;
            }
            return new Folder (folderspec);
        }

        public Folder GetSpecialFolder(int specialfolder)
        {
            switch (specialfolder)
            {
                case 0:
                    // 0 gives the parent of the system directory, 1 the system directory and 2 the
                    // temp path; any other number returns null.
                    return new Folder(System.IO.Path.GetDirectoryName(System.Environment.SystemDirectory));

                case 1:
                    return new Folder(System.Environment.SystemDirectory);

                case 2:
                    return new Folder(System.IO.Path.GetTempPath());

                default:
                    return null;
               
            }
        }

        public void DeleteFile(string filespec)
        {
            FSystem.DeleteFile(filespec);
        }

        public void DeleteFile(string filespec, bool force)
        {
            FSystem.DeleteFile(filespec, force);
        }

        public void DeleteFolder(string folderspec)
        {
            DeleteFolder(folderspec, false);
        }

        public void DeleteFolder(string folderspec, bool force)
        {
            FSystem.DeleteFolder(folderspec, force);
        }

        public void MoveFile(string filespec, string destination)
        {
            FSystem.MoveFile (filespec, destination);
        }

        public void MoveFolder(string filespec, string destination)
        {
            FSystem.MoveFolder(filespec, destination);
        }

        public void CopyFile(string source, string destination)
        {
            // Without the flag, copying overwrites; CopyFolder below has the same default.
            CopyFile(source, destination, true);
        }

        public void CopyFile(string source, string destination, bool overwrite)
        {
            FSystem.CopyFile(source, destination, overwrite); 
        }

        public void CopyFolder(string source, string destination)
        {
            CopyFolder(source, destination, true);
        }

        public void CopyFolder(string source, string destination, bool overwrite)
        {
            FSystem.CopyFolder(source, destination, overwrite);
        }

       
        public Folder CreateFolder(string foldername)
        {
            // CreateDirectory also makes missing parent folders and does not fail on an existing
            // folder; the Folder is built from the resulting full name.
            return new Folder (Directory.CreateDirectory(foldername).FullName);
        }

        public TextStream CreateTextFile(string filename)
        {
            // Defaults are overwrite on and format 0.
            return CreateTextFile(filename, true);
        }

        public TextStream CreateTextFile(string filename, bool overwrite)
        {
            return CreateTextFile(filename, overwrite,false);
        }

        public TextStream CreateTextFile(string filename, bool overwrite, bool unicode)
        {
            // Mode 2 for overwrite, else mode 8 (append); format -1 selects Unicode, 0 ANSI.
            int iomode = overwrite ? FSystem.ForWriting : FSystem.ForAppending;
            int format = unicode ? -1 : 0;
            return new TextStream(filename, iomode, format);
        }

        public TextStream OpenTextFile(string filename)
        {
            return new TextStream(filename);
        }

        public TextStream OpenTextFile(string filename, int iomode)
        {
            return new TextStream(filename, iomode);
        }

        public TextStream OpenTextFile(string filename, int iomode, bool create)
        {
            // Format defaults to 0.
            return OpenTextFile(filename, iomode, create, 0);
        }

        public TextStream OpenTextFile(string filename, int iomode, bool create, int format)
        {
            // With create false, a missing file throws before any TextStream is made; otherwise
            // TextStream receives the mode and format as given.
            if (!create && !(new FileInfo(filename)).Exists)
            {
                throw new Exception("File already exists");
            }
            return new TextStream(filename, iomode, format);
        }

    }

    

    /// <summary>
    /// Static worker behind FileSystemObject, Folder and the drive lookups; its members share only
    /// the drives list and the fields at the end.
    /// </summary>
    internal class FSystem
    {       
        public static Drives Drives
        {
            get
            {
                return drives;
            }
        }

        public static string BuildPath(string path, string name)
        {
            if (path == null || name == null)
            {
                throw new Exception("Wrong number of arguments or invalid property assignment");
            }

            // With \ as separator, ("C:\a", "b") and ("C:\a\", "b") both give "C:\a\b"; a null
            // argument throws.
            if (path.EndsWith(DirectorySeparator))
            {
                return  path + name;
            }
            return  path + Path.DirectorySeparatorChar + name;
        }

        public static string GetDriveName(string Path)
        {
            // Returns the text up to and including the first colon: "C:\x\y" gives "C:", and a
            // path with no colon gives "".
            int i = Path.IndexOf(":");
            if (i == -1)
            {
                return "";
            }
            return Path.Substring(0, i + 1);
        }

        public static string GetParentFolderName(string path)
        {
            // A root has no parent, so GetParent returns null there and reading FullName throws.
            return Directory.GetParent(path).FullName;
        }

        public static string GetFileName(string path)
        {
            // A trailing separator is dropped first, so "C:\a\b\" yields "b" and not "".
            if (path.EndsWith(DirectorySeparator))
            {
                path = path.Substring(0, path.Length - 1);
            }
            return System.IO.Path.GetFileName(path);
        }

        public static string GetBaseName(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public static string GetExtensionName(string path)
        {
            return System.IO.Path.GetExtension(path).TrimStart('.');
        }

        public static string GetAbsolutePathName(string path)
        {
            return System.IO.Path.GetFullPath(path);
        }

        public static string GetTempName()
        {
            return System.IO.Path.GetFileName(System.IO.Path.GetTempFileName());
        }



        public static bool DriveExists(string drivespec)
        {
            // Goes through the Drives indexer, so the match ignores case and a missing trailing
            // separator is added.
            if (drives[drivespec] == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        
        public static bool FileExists (string filespec)
        {
            return File.Exists(filespec);
        }

        public static bool FolderExists (string folderspec)
        {
            return System.IO.Directory.Exists(folderspec);
        }

        public static Drive GetDrive (string drivespec)
        {
           return (drives[drivespec]);
        }

        public static vbsFile GetFile(string filespec)
        {
            return new vbsFile (filespec);
        }

        public static Folder GetFolder(string folderspec)
        {
            if (!folderspec.EndsWith(DirectorySeparator))
            {
                folderspec += DirectorySeparator;
            }
            return new Folder (folderspec);
        }

        public static Folder GetSpecialFolder(int specialfolder)
        {
            switch (specialfolder)
            {
                case 0:
                    return new Folder(System.IO.Path.GetDirectoryName(System.Environment.SystemDirectory));

                case 1:
                    return new Folder(System.Environment.SystemDirectory);

                case 2:
                    return new Folder(System.IO.Path.GetTempPath());

                default:
                    return null;
               
            }
        }

        public static void DeleteFile(string filespec)
        {
            // Only '*' switches to pattern mode. "C:\t\*.log" deletes each match of "*.log"
            // directly in "C:\t", not in subfolders, and no match deletes nothing.
            if (filespec.IndexOf("*")!=-1)
            {
                string path = System.IO.Path.GetDirectoryName (filespec);
                string pattern = System.IO.Path.GetFileName (filespec);

                string[] list = Directory.GetFiles(path, pattern);
                foreach (string file in list)
                {
                    File.Delete(file);
                }
                return;
            }

            File.Delete(filespec);
        }

        public static void DeleteFile(string filespec, bool force)
        {
            // A forced delete first clears the read-only attribute of each file it matches.
            if (force)
            {
                // Without '*' the list holds only the spec itself; a missing file is skipped here
                // and left to the unforced delete.
                string[] list = new string[] { filespec };
                if (filespec.IndexOf("*") != -1)
                {
                    string path = System.IO.Path.GetDirectoryName(filespec);
                    string pattern = System.IO.Path.GetFileName(filespec);
                    list = Directory.GetFiles(path, pattern);
                }
                foreach (string file in list)
                {
                    if (File.Exists(file)) File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
                }
            }
            // The unforced overload lists the same files again and deletes them.
            DeleteFile(filespec);
        }

        public static void DeleteFolder(string folderspec)
        {
            DeleteFolder(folderspec, false);
        }

        /// <summary>
        /// force is not used; the folder is deleted with its contents.
        /// </summary>
        public static void DeleteFolder(string folderspec, bool force)
        {
            // Each folder matching the pattern is deleted with all its contents; matching files
            // are left alone.
            if (folderspec.IndexOf("*") != -1)
            {
                string path = System.IO.Path.GetDirectoryName(folderspec);
                string pattern = System.IO.Path.GetFileName(folderspec);

                string[] list = Directory.GetDirectories(path, pattern);
                foreach (string directory in list)
                {
                    Directory.Delete(directory, true);
                }
                return;
            }

            System.IO.Directory.Delete(folderspec, true);
        }

        public static void MoveFile(string filespec, string destination)
        {
            if (filespec.IndexOf("*") != -1)
            {
                string path = System.IO.Path.GetDirectoryName(filespec);
                string pattern = System.IO.Path.GetFileName(filespec);

                string[] list = Directory.GetFiles(path, pattern);
                // The destination folder is created if missing, then each match is moved into it
                // under its own name; File.Move throws if a file of that name is already there.
                if (!Directory.Exists(destination)){
                    Directory.CreateDirectory(destination);
                }

                for (int i = 0; i < list.Length;i++)
                {
                    File.Move(list[i], destination + System.IO.Path.DirectorySeparatorChar 
                        + System.IO.Path.GetFileName (list[i]));
                }
                return;
            }

            // An existing folder receives the file under its name, e.g. ("C:\a\x.txt", "D:\b") moves
            // to "D:\b\x.txt"; any other destination not ending in a separator is the new name.
            if (!Directory.Exists(destination) && !destination.EndsWith(DirectorySeparator))
            {
                File.Move(filespec, destination);
                return;
            }
            // Here destination is an existing folder or ends in a separator, and the file goes
            // inside it under its own name.
            File.Move(filespec, destination + System.IO.Path.DirectorySeparatorChar + 
                System.IO.Path.GetFileName (filespec));
        }

        public static void MoveFolder(string filespec, string destination)
        {
            if (filespec.IndexOf("*") != -1)
            {
                // Pattern mode creates the destination folder first, then moves each matching
                // folder into it under its last path segment.
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory (destination);
                }

                string path = System.IO.Path.GetDirectoryName(filespec);
                string pattern = System.IO.Path.GetFileName (filespec);

                string[] list = Directory.GetDirectories(path, pattern);
                string fname = null;
                    
                for (int i = 0; i < list.Length; i++)
                {
                    fname = null;
                    string op = list[i];
                    // The trailing separator is stripped so that the text after the last separator
                    // is the folder's own name.
                    if (op.EndsWith(DirectorySeparator))
                    {
                        op = op.Substring(0, op.Length - 1);
                    }
                    int j = op.LastIndexOf(System.IO.Path.DirectorySeparatorChar) ;
                    if (j != -1)
                    {
                         fname = op.Substring(j+1);
                    }
                    else
                    {
                         fname = op;
                    }
                    Directory.Move(list[i], destination + System.IO.Path.DirectorySeparatorChar + fname);
                }
                return;
            }

            // A destination that is not an existing folder and does not end in a separator is the
            // folder's new name.
            if (!Directory.Exists(destination) && !destination.EndsWith(DirectorySeparator))
            {
                Directory.Move(filespec, destination);
                return;
            }

            // Reached when destination exists or ends in a separator; it is created if needed and
            // the source is moved inside it. For example, ("C:\a\src\", "D:\dst") strips the
            // separator, takes "src" and moves the folder to "D:\dst\src".
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            string name = null;
            string filespec2 = filespec;
            if (filespec.EndsWith(DirectorySeparator))
            {
                filespec2 = filespec.Substring(0, filespec.Length-1);
            }
            int k = filespec2.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (k != -1)
            {
                name = filespec2.Substring(k + 1);
            }
            else
            {
                name = filespec2;
            }                 

             Directory.Move(filespec, destination + System.IO.Path.DirectorySeparatorChar + name);
        }

        public static void CopyFile(string source, string destination)
        {
            CopyFile(source, destination, true); 
        }

        public static void CopyFile(string source, string destination, bool overwrite)
        {
            if (source.IndexOf("*") != -1)
            {
                string path = System.IO.Path.GetDirectoryName(source);
                string pattern = System.IO.Path.GetFileName(source);

                string[] list = Directory.GetFiles(path, pattern);
                // Matches are listed first, then a destination that is not an existing folder
                // throws.
                if (!Directory.Exists(destination))
                {
                    throw new Exception ("Path not  found");
                }

                for (int i = 0; i < list.Length; i++)
                {
                    // With overwrite, an existing target is deleted before copying; File.Copy is
                    // called without its overwrite flag, so an existing target throws when
                    // overwrite is false.
                    if ((File.Exists (destination + System.IO.Path.DirectorySeparatorChar + 
                        System.IO.Path.GetFileName (list[i]))) & overwrite)
                    {
                        File.Delete (destination +
                            System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(list[i]));
                    }

                    File.Copy(list[i], destination + System.IO.Path.DirectorySeparatorChar + 
                        System.IO.Path.GetFileName (list[i]));
                }
                return;
            }

            // An existing destination folder receives the file under its own name, using the same
            // delete-first overwrite; any other destination is the full target file path.
            if (Directory.Exists (destination))
            {
                    if (overwrite && File.Exists (
                        destination + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(source)))
                    {
                        File.Delete(
                        destination + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(source));
                    }

                File.Copy(source, destination + System.IO.Path.DirectorySeparatorChar + 
                    System.IO.Path.GetFileName(source));
                return;
            }

            File.Copy(source, destination, overwrite);
        }   

        public static void CopyFolder(string source, string destination)
        {
            CopyFolder(source, destination, true);
        }

        public static void CopyFolder(string source, string destination, bool overwrite)
        {
            // Pattern mode copies each matching folder itself: "C:\a\s*" to "D:\b" puts
            // "C:\a\src\x.txt" at "D:\b\src\x.txt". Subfolders recurse through the plain form
            // below.
            if (source.IndexOf("*") != -1)
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }
                    
                string path = System.IO.Path.GetDirectoryName(source);
                string pattern = System.IO.Path.GetFileName(source);
                    
                string[] list = Directory.GetDirectories(path, pattern);
                string[] childeren = null;
                string curdir = null;

                for (int i = 0; i < list.Length; i++)
                {
                    curdir = System.IO.Path.GetFileName (list[i]);
                    Directory.CreateDirectory(destination + System.IO.Path.DirectorySeparatorChar + curdir);
                    childeren = Directory.GetFileSystemEntries(list[i]);
                    for (int j = 0; j < childeren.Length; j++)
                    {
                        if (Directory.Exists(childeren[j]))
                        {
                            CopyFolder(childeren[j], 
                                destination + 
                                System.IO.Path.DirectorySeparatorChar + 
                                curdir +
                                System.IO.Path.DirectorySeparatorChar + 
                                System.IO.Path.GetFileName(childeren[j]), overwrite);
                        }
                        else
                        {
                            File.Copy(childeren[j],
                                destination +
                                System.IO.Path.DirectorySeparatorChar +
                                curdir +
                                System.IO.Path.DirectorySeparatorChar +
                                System.IO.Path.GetFileName(childeren[j]), overwrite);
                        }
                    }
                }
                return;
            }

            // Plain mode copies the contents of source, not the folder itself: ("C:\a", "D:\b")
            // puts "C:\a\x.txt" at "D:\b\x.txt", creating "D:\b" if needed.
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            string[] files = Directory.GetFileSystemEntries(source);
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo fi = new FileInfo(files[i]);
                // The Directory attribute bit separates subfolders, which recurse, from files,
                // which File.Copy writes using the overwrite flag, so an existing target throws
                // only when the flag is false.
                if ((fi.Attributes & FileAttributes.Directory) != 0)
                {
                    CopyFolder(files[i], destination + System.IO.Path.DirectorySeparatorChar + fi.Name, overwrite);
                }
                else
                {
                    File.Copy(files[i], destination + System.IO.Path.DirectorySeparatorChar + fi.Name, overwrite);
                }
            }  
        }

        public static Folder CreateFolder(string foldername)
        {
            return new Folder(Directory.CreateDirectory(foldername).FullName);
        }

        public static TextStream CreateTextFile(string filename)
        {
            return CreateTextFile (filename, true);
        }

        public static TextStream CreateTextFile(string filename, bool overwrite)
        {
            return CreateTextFile(filename, overwrite,false);
        }

        public static TextStream CreateTextFile(string filename, bool overwrite, bool unicode)
        {
            // The mapping is the same as in FileSystemObject.CreateTextFile; the one-argument
            // overload ends up with ForWriting and format 0.
            int iomode = overwrite ? ForWriting : ForAppending;
            int format = unicode ? -1 : 0;
            return new TextStream(filename, iomode, format);
        }

        public static TextStream OpenTextFile(string filename)
        {
            return new TextStream(filename);
        }

        public static TextStream OpenTextFile(string filename, int iomode)
        {
            return new TextStream(filename, iomode);
        }

        public static TextStream OpenTextFile(string filename, int iomode, bool create)
        {
            return OpenTextFile(filename, iomode, create, 0);
        }

        public static TextStream OpenTextFile(string filename, int iomode, bool create, int format)
        {
            if (!create && !(new FileInfo(filename)).Exists)
            {
                throw new Exception("File already exists");
            }
            return new TextStream(filename, iomode, format);
        }

       /// <summary>
       /// Mode numbers passed to TextStream as iomode.
       /// </summary>
       public static int ForReading = 1;
       public static int ForWriting = 2;
       public static int ForAppending = 8;
       /// <summary>
       /// The separator as a one-character string, used for the EndsWith checks and for appending.
       /// </summary>
       public static string DirectorySeparator = new string (System.IO.Path.DirectorySeparatorChar, 1); 

       /// <summary>
       /// Built once during FSystem's type initialization from GetLogicalDrives, so drives that
       /// appear later are not listed.
       /// </summary>
       static Drives drives = new Drives (System.IO.Directory.GetLogicalDrives());
    }
}
