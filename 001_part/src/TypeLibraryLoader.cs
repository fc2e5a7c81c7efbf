/*
 * Finds reflection metadata for the type names met during conversion, taking it first from .NET
 * assemblies and then from registered COM classes. The static constructor empties the typelib
 * output folder and fills a shared module list from selected framework DLLs and the DLLs in the
 * bin and COM folders. LookupType maps a name to a node in a name-keyed tree and fills it through
 * LoadTypeInfo. LoadTypeInfo scans the modules by full name, then tries the name as a ProgID, and
 * for a COM class imports its type library so a second scan can find the generated types.
 * ResolvePath separately maps virtual paths through PathMappings.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms.Design;

public class TypeLibraryLoader
{
	/// <summary>
	/// Every module that LoadTypeInfo searches, in search order; later imports append to it.
	/// </summary>
	private static ArrayList modules;

	private static Assembly coreAssembly;

	/// <summary>
	/// Index of the PathMappings entry that ResolvePath tries first; -1 means none.
	/// </summary>
	public static int ActiveIndex;

	/// <summary>
	/// Entries whose ListItems map a first directory such as "/img" to a folder; null makes
	/// ResolvePath join basePath and the virtual path.
	/// </summary>
	public static ArrayList PathMappings;

	/// <summary>
	/// Lower-case file names matched against lower-cased DLL names in the runtime folder.
	/// </summary>
	private static ArrayList frameworkAssemblies;

	public static int LoadCount;

	/// <summary>
	/// Root of the tree built by FindOrCreateNode; null until the first lookup.
	/// </summary>
	public static ReflectionLookup RootTypeNode;

	static TypeLibraryLoader()
	{
		LoadCount = 0;
		RootTypeNode = null;
		modules = new ArrayList();
		coreAssembly = null;
		ActiveIndex = -1;
		PathMappings = null;
		frameworkAssemblies = null;
		try
		{
			frameworkAssemblies = new ArrayList();
			frameworkAssemblies.Add("mscorlib.dll");
			frameworkAssemblies.Add("system.data.dll");
			frameworkAssemblies.Add("system.directoryservices.dll");
			frameworkAssemblies.Add("system.dll");
			frameworkAssemblies.Add("system.drawing.dll");
			frameworkAssemblies.Add("system.enterpriseservices.dll");
			frameworkAssemblies.Add("system.security.dll");
			frameworkAssemblies.Add("system.windows.forms.dll");
			frameworkAssemblies.Add("system.xml.dll");
			frameworkAssemblies.Add("microsoft.visualbasic.dll");
			frameworkAssemblies.Add("system.web.dll");
			// Outputs from earlier imports are deleted; delete failures are ignored so loading
			// continues.
			if (Directory.Exists(ConversionHelpers.ComPath + "typelib\\"))
			{
				try
				{
					string[] delFlies = Directory.GetFiles(ConversionHelpers.ComPath + "typelib\\", "*.*");
					for (int i = 0; i < delFlies.Length; i++)
					{
						File.Delete(delFlies[i]);
					}
				}
				catch
				{
				}
			}
			else
			{
				Directory.CreateDirectory(ConversionHelpers.ComPath + "typelib\\");
			}
			coreAssembly = Assembly.Load("mscorlib.dll");
			// The folder holding mscorlib is where the listed framework DLLs are looked for.
			string runtimeDir = Path.GetDirectoryName(coreAssembly.Location);
			ArrayList assemblyPaths = new ArrayList();
			string fileName = null;
			if (Directory.Exists(runtimeDir))
			{
				string[] files = Directory.GetFiles(runtimeDir, "*.dll");
				foreach (string path in files)
				{
					fileName = Path.GetFileName(path).ToLower();
					if (frameworkAssemblies.Contains(fileName))
					{
						assemblyPaths.Add(path);
					}
				}
			}
			string[] filesApp = Directory.GetFiles(ConversionHelpers.BinPath, "*.dll");
			if (filesApp != null)
			{
				foreach (string path in filesApp)
				{
					assemblyPaths.Add(path);
				}
			}
			filesApp = Directory.GetFiles(ConversionHelpers.ComPath, "*.dll");
			if (filesApp != null)
			{
				foreach (string path in filesApp)
				{
					assemblyPaths.Add(path);
				}
			}
			Assembly asTemp = null;
			Module[] mds = null;
			// Each path is loaded on its own, so a file that fails to load is skipped and the rest
			// still load.
			for (int i = 0; i < assemblyPaths.Count; i++)
			{
				try
				{
					asTemp = Assembly.LoadFrom((string)assemblyPaths[i]);
					mds = asTemp.GetModules();
					for (int j = 0; j < mds.Length; j++)
					{
						modules.Add(mds[j]);
					}
				}
				catch
				{
				}
			}
		}
		catch (Exception exception)
		{
			System.Windows.Forms.MessageBox.Show(exception.Message + " CollectType.cs: 127");
		}
	}

	/// <summary>
	/// Appends a loaded assembly's modules so that later LoadTypeInfo scans can find its types.
	/// </summary>
	public static void AddAssemblyModules(Assembly assembly)
	{
		Module[] mds = assembly.GetModules();
		if (mds != null)
		{
			foreach (Module md in mds)
			{
				modules.Add(md);
			}
		}
	}

	/// <summary>
	/// Splits the virtual path at its first segment and looks up "/segment" in the active entry,
	/// then in each entry in order. For example, "img/a/b.gif" gives dir "/img" and rest
	/// "/a/b.gif", and the result is the mapped folder, a separator, then the rest with slashes
	/// turned into separators. "x.asp" keeps dir "/" and rest "x.asp".
	/// </summary>
	public static string ResolvePath(string virtualPath, string basePath)
	{
		if (PathMappings == null)
		{
			return basePath + Path.DirectorySeparatorChar + virtualPath;
		}
		string tempName = virtualPath;
		string dir = null;
		if (!tempName.StartsWith("/"))
		{
			tempName = "/" + tempName;
		}
		dir = "/";
		tempName = tempName.Substring(1);
		int index = tempName.IndexOf("/");
		if (index != -1)
		{
			dir = "/" + tempName.Substring(0, index);
			tempName = tempName.Substring(index);
		}
		Hashtable ht = null;
		TypeLibEntry mp = null;
		int numStartDir = ActiveIndex;
		// The active entry is used only when ActiveIndex is a valid index, and only if its
		// ListItems exist.
		if (PathMappings.Count > numStartDir && numStartDir != -1)
		{
			mp = (TypeLibEntry)PathMappings[numStartDir];
			ht = mp.ListItems;
			if (ht != null && ht.ContainsKey(dir))
			{
				return ht[dir].ToString() + Path.DirectorySeparatorChar + tempName.Replace('/', Path.DirectorySeparatorChar);
			}
		}
		foreach (TypeLibEntry m in PathMappings)
		{
			ht = m.ListItems;
			if (ht.ContainsKey(dir))
			{
				return ht[dir].ToString() + Path.DirectorySeparatorChar + tempName.Replace('/', Path.DirectorySeparatorChar);
			}
		}
		// With no mapping for the directory, the virtual path is appended to basePath unchanged.
		return basePath + Path.DirectorySeparatorChar + virtualPath;
	}

	/// <summary>
	/// Finds or inserts a node in an unbalanced binary tree keyed by trimmed type name; larger
	/// names go to GreaterNode, smaller to LesserNode.
	/// </summary>
	private static ReflectionLookup FindOrCreateNode(string typeName)
	{
		typeName = typeName.Trim();
		int comparison = 0;
		ReflectionLookup node = RootTypeNode;
		if (node == null)
		{
			ReflectionLookup rootNode = new ReflectionLookup(typeName);
			RootTypeNode = rootNode;
			return rootNode;
		}
		ReflectionLookup parentNode = null;
		while (node != null)
		{
			// string.CompareTo compares using the current culture, so tree order follows that
			// culture.
			comparison = typeName.CompareTo(node.TypeName);
			parentNode = node;
			if (comparison > 0)
			{
				node = node.GreaterNode;
				continue;
			}
			if (comparison < 0)
			{
				node = node.LesserNode;
				continue;
			}
			return node;
		}
		// The last comparison result decides which child of parentNode receives the new node.
		if (comparison > 0)
		{
			parentNode.GreaterNode = new ReflectionLookup(typeName);
			return parentNode.GreaterNode;
		}
		parentNode.LesserNode = new ReflectionLookup(typeName);
		return parentNode.LesserNode;
	}

	/// <summary>
	/// Returns the node for a name, creating it if needed and loading members while IsSearchable is
	/// set, or returns null if anything throws. XML DOM names are first replaced with the names
	/// that ConversionHelpers provides, so those names resolve to the same node.
	/// </summary>
	public static ReflectionLookup LookupType(string typeName)
	{
		try
		{
			if (ConversionHelpers.IsXmlDomEnabledFor(typeName))
			{
				typeName = ConversionHelpers.XmlDocumentClassName();
			}
			if (ConversionHelpers.IsXmlNodeInterface(typeName))
			{
				typeName = ConversionHelpers.XmlElementInterfaceName();
			}
			ReflectionLookup node = FindOrCreateNode(typeName);
			if (node.IsSearchable)
			{
				if (ConversionHelpers.IsXmlDomEnabledFor(typeName))
				{
					node.TypeName = ConversionHelpers.XmlDocumentClassName();
				}
				LoadTypeInfo(node);
			}
			// IsSearchable is then reset from IsWrapped, so a node is searched again on a later
			// lookup only when IsWrapped is set, as LoadTypeInfo does for an unknown ProgID.
			if (!node.IsWrapped)
			{
				node.IsSearchable = false;
			}
			else
			{
				node.IsSearchable = true;
			}
			return node;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Compares node.TypeName case-insensitively with each type's full name across the modules in
	/// list order, and the first match fills the node through CacheMembers.
	/// </summary>
	public static void LoadTypeInfo(ReflectionLookup node)
	{
		try
		{
			string cusTypeName = node.TypeName.ToUpper();
			Module md = null;
			for (int j = 0; j < modules.Count; j++)
			{
				md = (Module)modules[j];
				if (md == null)
				{
					continue;
				}
				Type[] ty = null;
				try
				{
					ty = md.GetTypes();
				}
				catch (ReflectionTypeLoadException loadException)
				{
					// A partly loadable module still gives its loadable types, and the null
					// entries are skipped below.
					ty = loadException.Types;
				}
				if (ty != null)
				{
					for (int i = 0; i < ty.Length; i++)
					{
						Type t = ty[i];
						if (t == null)
						{
							continue;
						}
						string typeName = t.FullName.ToUpper();
						if (typeName.Equals(cusTypeName))
						{
							CacheMembers(t, node);
							return;
						}
					}
				}
			}
			Type t2 = null;
			// Mono has no COM registry: it throws here where Windows returns null for an unregistered ProgID.
			try
			{
				t2 = Type.GetTypeFromProgID(node.TypeName);
			}
			catch (NotImplementedException)
			{
			}
			// A .NET ProgID type has its module added to the list. A COM class triggers a type
			// library import instead.
			if (t2 != null)
			{
				if (node.IsSearchable)
				{
					if (ConversionHelpers.IsComObjectType(t2))
					{
						bool isScriptlet = false;
						ImportComLibrary(t2.GUID, node.TypeName, ref isScriptlet);
						if (!isScriptlet)
						{
							// IsSearchable is cleared before the recursive call so it cannot
							// import again. If the generated modules still hold no match, that
							// call caches the COM type itself.
							node.IsSearchable = false;
							LoadTypeInfo(node);
						}
						else
						{
							// A scriptlet gets no reflected members; it is left for compilation
							// through NeedsCompile.
							node.IsSearchable = false;
							node.IsWrapped = false;
							node.NeedsCompile = true;
						}
						return;
					}
					if (!modules.Contains(t2.Module))
					{
						modules.Add(t2.Module);
					}
				}
				CacheMembers(t2, node);
			}
			else
			{
				// An unknown ProgID is reported, and IsWrapped lets a later LookupType search for
				// it again.
				node.IsWrapped = true;
				string formatString = "ErrInvalid_ProgId";
				object[] args = new object[1];
				args[0] = node.TypeName;
				BuildContext.ReportError(ResourceLookup.GetFormattedString(formatString, args));
			}
		}
		catch (FileNotFoundException ex)
		{
			Console.WriteLine(ex.StackTrace);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Stores the interfaces and the public fields, properties and methods that the parameterless
	/// reflection getters return, along with the Type itself.
	/// </summary>
	public static void CacheMembers(Type type, ReflectionLookup node)
	{
		node.Types = type.GetInterfaces();
		node.Fields = type.GetFields();
		node.Properties = type.GetProperties();
		node.Methods = type.GetMethods();
		node.TargetType = type;
	}

	/// <summary>
	/// Acts on the class's registered server path. A scrobj.dll server marks a scriptlet, whose
	/// ScriptletURL goes to ScriptComponentLoader and sets isScriptlet. An .ocx goes through
	/// AxImporter, and any other file through TypeLibConverter. Generated assemblies become build
	/// references and their modules join the shared list, and any exception is reported as
	/// ErrFail_LoadTypeLib.
	/// </summary>
	private static void ImportComLibrary(Guid classId, string progId, ref bool isScriptlet)
	{
		string regKey = "CLSID\\{" + classId + "}\\InprocServer32\\";
		string regKeyLocalServer = "CLSID\\{" + classId + "}\\LocalServer32\\";
		try
		{
			Microsoft.Win32.RegistryKey subKeyTypeLib = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regKey, false);
			// In-process registration is tried first, then LocalServer32.
			if (subKeyTypeLib == null)
			{
				subKeyTypeLib = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regKeyLocalServer, false);
			}
			if (subKeyTypeLib != null)
			{
				// The key's default value is the path of the server file.
				object val = subKeyTypeLib.GetValue("");
				subKeyTypeLib.Close();
				string scrobj = null;
				if (val != null)
				{
					scrobj = val.ToString();
					if (scrobj.ToLower().EndsWith("scrobj.dll"))
					{
						regKey = "CLSID\\{" + classId + "}\\ScriptletURL\\";
						Microsoft.Win32.RegistryKey sk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regKey, false);
						if (sk != null)
						{
							val = sk.GetValue("");
							sk.Close();
							scrobj = val.ToString();
							isScriptlet = true;
							new ScriptComponentLoader(scrobj);
							return;
						}
					}
				}
				if (scrobj != null)
				{
					if (scrobj.ToLower().EndsWith(".ocx"))
					{
						AxImporter.Options axso = new AxImporter.Options();
						axso.outputDirectory = ConversionHelpers.ComPath + "typelib\\";
						axso.genSources = false;
						axso.silentMode = false;
						axso.overwriteRCW = false;
						AxImporter axi = new AxImporter(axso);
						BuildContext.SetStatus("Importing ocx : " + progId + ", please wait a minute ... ");
						axi.GenerateFromFile(new FileInfo(scrobj));
						string[] tempFile = axi.GeneratedAssemblies;
						foreach (string pFile in tempFile)
						{
							Assembly fileAs = null;
							BuildContext.AddReference(pFile);
							fileAs = Assembly.LoadFrom(pFile);
							Module[] md1 = fileAs.GetModules();
							for (int j = 0; j < md1.Length; j++)
							{
								modules.Add(md1[j]);
							}
						}
					}
					else
					{
						bool isMXXML = ConversionHelpers.IsXmlDomProgId(progId);
						TypeLibImportSettings settings = new TypeLibImportSettings();
						settings.LibraryFile = scrobj;
						settings.OutputFolder = ConversionHelpers.ComPath + "typelib\\";
						// Sets the process-wide current directory to the output folder before the
						// import.
						Environment.CurrentDirectory = settings.OutputFolder;
						int result = TypeLibConverter.Import(settings);
						// A nonzero result means the import failed, so no module is added.
						if (result != 0)
						{
							string formatString = "ErrFail_LoadTypeLib";
							object[] args = new object[1];
							args[0] = progId;
							BuildContext.ReportError(ResourceLookup.GetFormattedString(formatString, args));
							return;
						}
						string mxxmlname = null;
						foreach (string oFile in settings.Outputs)
						{
							Assembly fileAs = null;
							BuildContext.AddReference(oFile);
							fileAs = Assembly.LoadFrom(oFile);
							Module[] md2 = fileAs.GetModules();
							for (int j = 0; j < md2.Length; j++)
							{
								// For an XML DOM ProgID, the first generated module whose scope
								// name starts with "msxml" enables XML DOM under that name without
								// ".dll"; "MSXML2.dll" becomes "MSXML2", keeping its case.
								if (isMXXML)
								{
									mxxmlname = md2[j].ScopeName;
									if (mxxmlname.ToLower().StartsWith("msxml"))
									{
										if (mxxmlname.ToLower().EndsWith(".dll"))
										{
											mxxmlname = mxxmlname.Substring(0, mxxmlname.Length - 4);
										}
										ConversionHelpers.EnableXmlDom(mxxmlname);
										isMXXML = false;
									}
								}
								modules.Add(md2[j]);
							}
						}
					}
				}
			}
		}
		catch
		{
			string formatString2 = "ErrFail_LoadTypeLib";
			object[] args2 = new object[1];
			args2[0] = progId;
			BuildContext.ReportError(ResourceLookup.GetFormattedString(formatString2, args2));
		}
	}
}
