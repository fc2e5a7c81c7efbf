using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;

/// <summary>
/// What to import and where: the type library file and the output folder (ending with a
/// separator). After TypeLibConverter.Import, Outputs lists the assemblies written, the library's
/// own first and then those of the libraries it references; it is empty when the import failed.
/// </summary>
public class TypeLibImportSettings
{
	public string LibraryFile = null;

	public string OutputFolder = null;

	public string[] Outputs = new string[0];
}

/// <summary>
/// Imports a COM type library into an interop assembly with the framework's type library
/// converter. Without COM (no oleaut32, or the library can't be loaded) the import fails and
/// callers take their failure branch.
/// </summary>
public class TypeLibConverter
{
	private enum RegKind
	{
		Default = 0,
		Register = 1,
		None = 2
	}

	[DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
	private static extern void LoadTypeLibEx(string fileName, RegKind regKind, [MarshalAs(UnmanagedType.Interface)] out object typeLib);

	/// <summary>
	/// Returns 0 when the library and the libraries it references were written to OutputFolder,
	/// and 1 on any failure, which is logged.
	/// </summary>
	public static int Import(TypeLibImportSettings settings)
	{
		settings.Outputs = new string[0];
		try
		{
			object typeLib;
			LoadTypeLibEx(settings.LibraryFile, RegKind.None, out typeLib);
			ImportSink sink = new ImportSink(settings.OutputFolder);
			sink.Convert(typeLib);
			settings.Outputs = (string[])sink.Outputs.ToArray(typeof(string));
			return 0;
		}
		catch (Exception ex)
		{
			BuildContext.WriteLog("Type library import of " + settings.LibraryFile + " failed: " + ex.Message);
			return 1;
		}
	}

	/// <summary>
	/// Converts a library and, when asked through ResolveRef, each library it references, saving
	/// every assembly in the output folder.
	/// </summary>
	private class ImportSink : ITypeLibImporterNotifySink
	{
		private string folder;

		public ArrayList Outputs = new ArrayList();

		public ImportSink(string folder)
		{
			this.folder = folder;
		}

		public Assembly Convert(object typeLib)
		{
			string name = Marshal.GetTypeLibName((ComTypes.ITypeLib)typeLib);
			string fileName = name + ".dll";
			System.Runtime.InteropServices.TypeLibConverter converter = new System.Runtime.InteropServices.TypeLibConverter();
			AssemblyBuilder assembly = converter.ConvertTypeLibToAssembly(typeLib, folder + fileName, TypeLibImporterFlags.None, this, null, null, name, null);
			assembly.Save(fileName);
			Outputs.Add(folder + fileName);
			return assembly;
		}

		public void ReportEvent(ImporterEventKind eventKind, int eventCode, string eventMsg)
		{
			BuildContext.WriteLog(eventMsg);
		}

		public Assembly ResolveRef(object typeLib)
		{
			return Convert(typeLib);
		}
	}
}
