/*
 * Wraps one existing file, found through a FileInfo built by the filename constructor, and exposes
 * its attributes, timestamps and size straight from that FileInfo. Drive and ParentFolder are
 * worked out on first use and cached in fields. Copy and Move pass the stored full path to
 * FSystem, and OpenAsTextStream opens the file as a TextStream. The parameterless constructor
 * leaves fileinfo, name and path null, so most members need the filename constructor.
 */
using System;
using System.IO;

namespace pellatia.scripting
{
	public class vbsFile  
	{
		private int attributes;
		private string drive;
		private string name;
		private Folder parentfolder;
		private string path;
		private string type = "File";
		private System.IO.FileInfo fileinfo;

		public int Attributes
		{
			get
			{
				return (int)fileinfo.Attributes;
			}
			set
			{
				fileinfo.Attributes = (System.IO.FileAttributes)value;
			}
		}
		public DateTime DateCreated
		{
			get
			{
				return fileinfo.CreationTime;
			}
			set
			{
				fileinfo.CreationTime = value;
			}
		}
		public DateTime DateLastAccessed
		{
			get
			{
				return fileinfo.LastAccessTime;
			}
			set
			{
				fileinfo.LastAccessTime = value;
			}
		}
		public DateTime DateLastModified
		{
			get
			{
				return fileinfo.LastWriteTime;
			}
			set
			{
				fileinfo.LastWriteTime = value;
			}
		}
		public string Drive
		{
			get
			{
				// The drive is looked up once and cached by matching the path's start against each
				// logical drive, ignoring case; "C:\data\a.txt" matches "C:\". If no drive
				// matches, null is returned and the search runs again on the next call.
				if(drive == null) 
				{
					string[] drives = System.IO.Directory.GetLogicalDrives();
					string p = path.ToLower();
					for(int i=0; i<drives.Length; i++) 
					{
						if(p.StartsWith(drives[i].ToLower())) 
						{
							drive = drives[i];
							return drive;
						}
					}
				}
				return drive;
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
				// The parent Folder is built from the file's directory on first use and reused
				// afterwards.
				if(parentfolder == null) 
				{
					parentfolder = new Folder(fileinfo.DirectoryName);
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
		public long Size
		{
			get
			{
				return fileinfo.Length;
			}
		}
		public string Type
		{
			get
			{
				// Only the txt, aspx and asp extensions change the type. A name with no extension
				// or any other extension keeps the initial "File".
				string ext = System.IO.Path.GetExtension(Name);
				if(ext != null && ext.Length >0 ) 
				{
					ext = ext.ToLower();
					if(ext.EndsWith("txt"))
					{
						type = "Text Document";
					}
					else if(ext.EndsWith("aspx"))
					{
						type = "ASP.NET Document";
					}
					else if(ext.EndsWith("asp"))
					{
						type = "ASP Document";
					}
				}
				return type;
			}
		}

		public vbsFile()
		{
		}
		public vbsFile(string filename)
		{
			// The constructor throws if the file doesn't exist. The name and full path are stored
			// once here, so later renames or moves are not reflected.
			fileinfo = new System.IO.FileInfo(filename);
			if(! fileinfo.Exists)
			{
				throw new Exception("File not found");
			}
			name = fileinfo.Name;
			path = fileinfo.FullName;
			attributes = (int)fileinfo.Attributes;
		}
		public void Copy( string destination )
		{
			FSystem.CopyFile(path, destination);
		}
		public void Copy( string destination, bool overwrite )
		{
			FSystem.CopyFile(path, destination, overwrite);
		}
		public void Delete()
		{
			Delete(false);
		}
		public void Delete( bool force )
		{
			if(force) 
			{
				// Forced delete clears the read-only attribute before calling FileInfo.Delete.
				fileinfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;
				fileinfo.Delete();
				return;
			}
			// A non-forced delete refuses read-only files.
			if((System.IO.FileAttributes.ReadOnly & fileinfo.Attributes) == System.IO.FileAttributes.ReadOnly) 
			{
				throw new Exception("Permission denied");
			}
			fileinfo.Delete();
		}
		public void Move(string destination)
		{
			FSystem.MoveFile(path, destination);
		}
		public TextStream OpenAsTextStream( int mode, int format)
		{
			// The mode and format are passed through unchanged to TextStream, which reads them as
			// its I/O mode and encoding codes.
			return new TextStream(fileinfo.FullName, mode, format);
		}
		public TextStream OpenAsTextStream( int mode)
		{
			return new TextStream(fileinfo.FullName, mode);
		}
		public TextStream OpenAsTextStream()
		{
			return new TextStream(fileinfo.FullName);
		}
	}
}
