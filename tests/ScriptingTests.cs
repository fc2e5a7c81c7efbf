/*
 * Tests pellatia.scripting's FileSystemObject, TextStream, Drive and Dictionary against the real
 * disk and a simulated request. Mapped opens a request for a page through WebHost and resolves a
 * path with Server.MapPath, so test files land under the site root beside that page. The
 * file-system test builds a small tree, copies and moves parts of it, checks names, counts and
 * sizes, then deletes it all. Each step relies on the state the step before it left.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using pellatia.scripting;
using Xunit;

public class ScriptingTests
{
	static string Mapped(string page, string path)
	{
		WebHost.Open(page);
		return HttpContext.Current.Server.MapPath(path);
	}

	[Fact]
	public void FileSystemObjectManagesFilesAndFolders()
	{
		var fso = new FileSystemObject();
		// "data" is relative, so it maps into the folder of /fs/default.aspx.
		string data = Mapped("/fs/default.aspx", "data");
		Folder folder = fso.CreateFolder(data);
		Assert.True(fso.FolderExists(data));
		Assert.Equal(Path.GetDirectoryName(data), folder.ParentFolder.Path);
		string file = fso.BuildPath(data, "notes.txt");
		Assert.Equal("notes", fso.GetBaseName(file));
		Assert.Equal("txt", fso.GetExtensionName(file));
		TextStream created = fso.CreateTextFile(file, false);
		created.WriteLine("first");
		created.Close();
		TextStream again = folder.CreateTextFile("notes.txt", false);
		again.Write("second");
		again.Close();
		Assert.Equal("first" + Environment.NewLine + "second", File.ReadAllText(file));
		fso.CopyFile(file, fso.BuildPath(data, "copy.txt"));
		// The second copy passes overwrite true, because copy.txt already exists from the first.
		fso.CopyFile(file, fso.BuildPath(data, "copy.txt"), true);
		Files files = fso.GetFolder(data).Files;
		Assert.Equal(2, files.Count);
		// The Files indexer ignores case when it finds copy.txt, and gives null for a name it does
		// not hold.
		Assert.Equal("copy.txt", files["COPY.TXT"].Name);
		Assert.Null(files["moved.txt"]);
		string archive = fso.CreateFolder(fso.BuildPath(data, "archive")).Path;
		fso.MoveFile(fso.BuildPath(data, "copy.txt"), archive);
		Assert.True(fso.FileExists(fso.BuildPath(archive, "copy.txt")));
		fso.MoveFile(fso.BuildPath(archive, "copy.txt"), fso.BuildPath(archive, "moved.txt"));
		fso.MoveFolder(archive, fso.BuildPath(data, "kept"));
		Assert.True(fso.FileExists(fso.BuildPath(data, "kept/moved.txt")));
		// Size counts subfolders too: notes.txt plus kept/moved.txt, a copy of it, gives twice the
		// file's length.
		Assert.Equal(2 * new FileInfo(file).Length, fso.GetFolder(data).Size);
		fso.CopyFolder(data, data + "2");
		// The parent of data then holds data and data2, so its SubFolders count is 2.
		Assert.Equal(1, fso.GetFolder(Path.GetDirectoryName(data)).SubFolders.Count - 1);
		fso.GetFolder(data + "2").Delete();
		Assert.False(fso.FolderExists(data + "2"));
		fso.DeleteFolder(fso.BuildPath(data, "kept"), true);
		// data2 is already gone, so the wildcard here matches data alone.
		fso.DeleteFolder(data + "*", true);
		Assert.False(fso.FolderExists(data));
	}

	[Fact]
	public void TextStreamReadsLinesAcrossTheBuffer()
	{
		string path = Mapped("/default.aspx", "lines.txt");
		// 400 lines make a file long enough that ReadLine has to read across the stream's buffer.
		string[] lines = Enumerable.Range(1, 400).Select(i => "line number " + i).ToArray();
		File.WriteAllText(path, string.Join(Environment.NewLine, lines));
		TextStream stream = new FileSystemObject().OpenTextFile(path);
		var read = new System.Collections.Generic.List<string>();
		while (!stream.AtEndOfStream)
			read.Add(stream.ReadLine());
		stream.Close();
		Assert.Equal(lines, read);
		stream = new FileSystemObject().OpenTextFile(path);
		Assert.Equal("line", stream.Read(4));
		// Column counts from 1, so after reading 4 characters it is 5.
		Assert.Equal(5, stream.Column);
		// Reads of each kind after another go on where it stopped.
		Assert.Equal(" number 1", stream.ReadLine());
		Assert.Equal("line", stream.Read(4));
		Assert.Equal(string.Join(Environment.NewLine, lines.Skip(1)).Substring(4), stream.ReadAll());
		stream.Close();
	}

	[Fact]
	public void TextStreamReadsCrLfAndByteOrderMarkFiles()
	{
		// One text ends with CRLF and a trailing newline, the other starts with a byte-order mark
		// and uses LF with no trailing newline; both must read as the same three lines.
		foreach (string text in new[] { "first\r\nsecond\r\nthird\r\n", "\uFEFFfirst\nsecond\nthird" })
		{
			TextStream stream = new FileSystemObject().OpenTextFile(WebHost.File("ends.txt", text));
			var read = new System.Collections.Generic.List<string>();
			while (!stream.AtEndOfStream)
				read.Add(stream.ReadLine());
			stream.Close();
			Assert.Equal(new[] { "first", "second", "third" }, read);
		}
		// Read takes characters in the file's encoding, and no more than the file holds.
		string path = WebHost.File("wide.txt", "");
		File.WriteAllText(path, "h\u00e9llo\r\nw\u00f6rld", System.Text.Encoding.Unicode);
		// The arguments follow the usual OpenTextFile order: mode 1 reads, false does not create,
		// and format -1 reads the file as Unicode, matching how it was written.
		TextStream wide = new FileSystemObject().OpenTextFile(path, 1, false, -1);
		Assert.Equal("h\u00e9llo", wide.Read(5));
		// Read(5) stops right before the line break, so ReadLine returns only the empty rest of
		// that line.
		Assert.Equal("", wide.ReadLine());
		// Nine characters are asked for but only five remain, so Read returns just those.
		Assert.Equal("w\u00f6rld", wide.Read(9));
		wide.Close();
	}

	[Fact]
	public void DrivesDescribeTheMachine()
	{
		var fso = new FileSystemObject();
		Assert.True(fso.Drives.Count > 0);
		foreach (Drive drive in fso.Drives)
			Assert.True(fso.DriveExists(drive.Path));
		// The root of the site's own path is a folder every machine running the test has.
		Folder root = fso.GetFolder(Path.GetPathRoot(WebHost.Root));
		Assert.True(root.IsRootFolder);
		Assert.False(fso.GetFolder(WebHost.Root).IsRootFolder);
		Drive disk = fso.GetDrive(root.Drive);
		Assert.Equal(new DriveInfo(disk.Path).TotalSize, disk.TotalSize);
		Assert.True(disk.FreeSpace > 0 && disk.AvailableSpace > 0);
		Assert.True(root.SubFolders.Count > 0);
	}

	[Fact]
	public void DictionaryKeepsKeysInOrderByCompareMode()
	{
		var dict = new Dictionary();
		dict.Add("One", 1);
		dict["two"] = 2;
		Assert.True(dict.Exists("ONE"));
		// The default compare mode ignores case, so adding "one" next to "One" throws.
		Assert.Throws<Exception>(() => dict.Add("one", 3));
		// Mode 0 compares keys exactly, so "ONE" no longer matches "One".
		dict.CompareMode = 0;
		Assert.False(dict.Exists("ONE"));
		Assert.Equal(2, dict["two"]);
		// setKey renames the key in place, keeping its order in Keys.
		dict.setKey("two", "Two");
		Assert.Equal(new object[] { "One", "Two" }, dict.Keys());
		dict.Remove("One");
		Assert.Equal(1, dict.Count);
		// A missing value as a key, such as an absent form field, leaves later lookups working.
		dict.Add(null, "none");
		Assert.False(dict.Exists("three"));
		dict.RemoveAll();
		Assert.Equal(0, dict.Count);
	}
}
