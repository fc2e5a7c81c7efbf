/*
 * Loads COM type libraries as interop assemblies and exposes their enumerations as symbols. The
 * static LoadTypeLibrary overloads find a library file through the registry, import it into the
 * typelib output folder and cache the first resulting assembly by lower-cased path. The
 * constructor walks such an assembly, declares every enum under one namespace symbol in its own
 * SymbolTable, and records each enum value by lower-cased name in the caller's enumValues table.
 */
using System;
using System.Collections;
using System.Reflection;

using Microsoft.Win32;

public class TypeLibLoader
{
	public string enumNamespace;

	public SymbolTable registry;

	private SymbolNode namespaceSymbol;

	private ArrayList entries;

	public static void Reserved()
	{
	}

	/// <summary>
	/// Shared by all calls and keyed by lower-cased library path, so a library already imported is
	/// returned without importing it again.
	/// </summary>
	public static Hashtable loadedAssemblies = new Hashtable();

	public TypeLibLoader(Assembly assembly, Hashtable enumValues)
	{
		this.namespaceSymbol = null;
		this.entries = new ArrayList();
		BuildContext.AddReference(assembly.Location);
		this.registry = new SymbolTable(null);
		Module[] modules = assembly.GetModules();
		SymbolNode symbol = null;
		for (int i = 0; i < modules.Length; i++)
		{
			Module module = modules[i];
			Type[] types = null;
			try
			{
				types = module.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types;
			}
			if (types != null)
			{
				Type[] array = types;
				for (int j = 0; j < array.Length; j++)
				{
					Type type = array[j];
					if (type != null && type.IsEnum)
					{
						// Only the first enum found sets the namespace, so enums from other
						// namespaces in the same assembly are declared under it too.
						if (this.enumNamespace == null)
						{
							this.enumNamespace = type.Namespace;
							this.namespaceSymbol = new SymbolNode(this.enumNamespace);
							this.namespaceSymbol.Kind = SymbolTable.KindClosed;
							this.namespaceSymbol.ResultType = new TypeReference(this.namespaceSymbol);
							this.namespaceSymbol.Level = 0;
							this.namespaceSymbol.IsMarked = true;
							this.entries.Add(this.namespaceSymbol);
							this.registry.PushScope(this.namespaceSymbol);
						}
						symbol = this.registry.Declare(type.Name);
						// Cloned so that setting TypeName and Members changes only this symbol and
						// not the shared CustomMapping.
						symbol.ResultType = TypeMappings.CustomMapping.Clone();
						symbol.ResultType.TypeName = type.FullName;
						symbol.ResultType.Members = TypeLibraryLoader.LookupType(type.FullName);
						symbol.Kind = SymbolTable.KindNone;
						symbol.IsMarked = true;
						symbol.IsPending = true;
						this.entries.Add(symbol);
						FieldInfo[] fields = type.GetFields();
						FieldInfo[] fieldArray = fields;
						for (int k = 0; k < fieldArray.Length; k++)
						{
							FieldInfo fieldInfo = fieldArray[k];
							// Only public fields of the enum's own type, its named values, are
							// recorded, and the first enum to claim a lower-cased name keeps it;
							// value Red of Lib.Color gives "red" mapped to "Lib.Color.Red".
							if (fieldInfo.IsPublic && type.FullName.Equals(fieldInfo.FieldType.FullName) && !enumValues.Contains(fieldInfo.Name.ToLower()))
							{
								enumValues.Add(fieldInfo.Name.ToLower(), type.FullName + "." + fieldInfo.Name);
							}
						}
					}
				}
			}
		}
	}

	public ArrayList GetEntries()
	{
		return this.entries;
	}

	private static string FindTypeLibVersion(string guid)
	{
		string name = "TypeLib\\{" + guid + "}\\";
		try
		{
			RegistryKey rk = Registry.ClassesRoot.OpenSubKey(name, false);
			if (rk != null)
			{
				string[] subKeyNames = rk.GetSubKeyNames();
				string version = null;
				// Takes the first version subkey listed, or null when there is none, the key is
				// missing or it cannot be read.
				if (subKeyNames.Length > 0)
				{
					version = subKeyNames[0];
				}
				rk.Close();
				return version;
			}
		}
		catch
		{
		}
		return null;
	}

	public static Assembly LoadTypeLibrary(string guid, string version)
	{
		string text = "TypeLib\\{" + guid + "}";
		if (version == null)
		{
			version = TypeLibLoader.FindTypeLibVersion(guid);
		}
		if (version == null)
		{
			return null;
		}
		// For version "2.0" the key read is TypeLib\{guid}\2.0\0\win32\, whose default value is
		// the library file; any registry failure leaves the result null.
		text = text + "\\" + version + "\\0\\win32\\";
		string libraryPath = null;
		try
		{
			RegistryKey rk = Registry.ClassesRoot.OpenSubKey(text, false);
			if (rk != null)
			{
				try
				{
					libraryPath = rk.GetValue(string.Empty).ToString();
				}
				catch
				{
				}
				rk.Close();
			}
		}
		catch
		{
		}
		if (libraryPath != null)
		{
			return TypeLibLoader.LoadTypeLibrary(libraryPath);
		}
		return null;
	}

	public static Assembly LoadTypeLibrary(string library)
	{
		Assembly result;
		try
		{
			if (TypeLibLoader.loadedAssemblies.ContainsKey(library.ToLower()))
			{
				result = (Assembly)TypeLibLoader.loadedAssemblies[library.ToLower()];
			}
			else
			{
				TypeLibImportSettings settings = new TypeLibImportSettings();
				settings.LibraryFile = library;
				settings.OutputFolder = ConversionHelpers.ComPath + "typelib\\";
				// Changes the current directory of the whole process, not just of this import.
				Environment.CurrentDirectory = settings.OutputFolder;
				int num = TypeLibConverter.Import(settings);
				// A nonzero import result is only logged and the outputs are still used; only the
				// first is loaded, cached and returned. With no outputs the result is null and
				// nothing is cached, so a later call imports again.
				if (num != 0)
				{
					BuildContext.WriteLog("Fail to load type library " + library);
				}
				string[] outputs = settings.Outputs;
				for (int i = 0; i < outputs.Length; i++)
				{
					Assembly assembly = null;
					string text = outputs[i];
					BuildContext.AddReference(text);
					assembly = Assembly.LoadFrom(text);
					TypeLibLoader.loadedAssemblies.Add(library.ToLower(), assembly);
					TypeLibraryLoader.AddAssemblyModules(assembly);
					result = assembly;
					return result;
				}
				result = null;
			}
		}
		catch (Exception ex)
		{
			throw ex;
		}
		return result;
	}
}
