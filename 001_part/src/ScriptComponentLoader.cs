using System;
using System.Collections;
using System.Xml;
using System.IO;

public class ScriptComponentLoader
{
	#region Public Interface
	/** 
	 * List of known .WSC files that have been used so far, to avoid re-parsing them from disk.
	*/ 

	public static Hashtable loadedFiles = null;

	/**
	 * Remove all references to loaded files and reset the registered lookups.
	*/ 
	public static void ResetLoadState()
	{
		// With the cache cleared, the next constructor parses its file from disk again.
		loadedFiles = null;
		if (registeredLookups != null)
		{
			foreach(ReflectionLookup tf in registeredLookups)
			{
				tf.NeedsCompile = false;
				tf.IsSearchable = true;
			}
		}
	}

	/**
	 * Add an instance of ReflectionLookup for global identifier lookup.
	 * 
	 * @param lookup is the instance to remember.
	*/ 
	public static void RegisterComponent(ReflectionLookup lookup)
	{
		if (registeredLookups == null) 
		{
			registeredLookups = new ArrayList();
		}
		if (!registeredLookups.Contains(lookup))
		{
			registeredLookups.Add(lookup);
		}
	}
	#endregion
	#region fields
	private static ArrayList registeredLookups = null;
	/**
	 * The absolute, resolved path of the .WSC file.
	*/ 
	public String FilePath;
    protected ArrayList components = null;
	#endregion

	#region Constructors and Destructors
	/**
	 * Constructor that uses the URI in uri.
	*/ 
	public ScriptComponentLoader(string uri) 
	{
		// Both prefixes are matched case-insensitively and are 7 characters long. Any other text
		// is used as a path as-is.
		if (uri.ToLower().StartsWith("file://"))
			FilePath = uri.Substring(7);
		else if(uri.ToLower().StartsWith("script:"))
			FilePath = uri.Substring(7);
		else FilePath = uri;

		
		if (loadedFiles == null)
		{
			loadedFiles = new Hashtable();
		}

		// Use the fully qualified path as the hash string.
		FilePath = Path.GetFullPath(FilePath);

		// The cache is keyed by the lowercased full path, so relative paths or paths differing
		// only in case share one parse.
		if (loadedFiles.Contains(FilePath.ToLower())) 
		{
			// Grab the instance of the class containing the symbol table
			components = ((ScriptComponentLoader)loadedFiles[FilePath.ToLower()]).components; 
			// we don't need to reparse.
			return; // done
		}
		else 
		{
			// This instance is cached before Load runs, so a file that fails to parse stays
			// cached, and later instances get its empty or partial list.
			loadedFiles.Add(FilePath.ToLower(), this); 
		}
		components = new ArrayList();
		Load();
	}

	/* 
	 * Resolves a component reference of the form path#id.
	 * The id part after # selects a component when the file holds several.
	 */
	public static string ResolveComponent(string uri)
	{
		// Only the last '#' splits off the id.
		int i = uri.LastIndexOf("#");
		string componentId = null;

		if (i != -1) 
		{
			componentId = uri.Substring(i + 1);
			uri = uri.Substring(0, i);
		}

		ScriptComponentLoader ts = new ScriptComponentLoader(uri);
		if (ts.components != null) 
		{
			// A file with one component returns its caption whatever id was asked for. With
			// several components and no id, the result is null.
			if (ts.components.Count == 1) 
			{
				return ((ScriptletComponent)ts.components[0]).Caption;
			}
			else if (componentId != null) 
			{
				foreach (ScriptletComponent ur in ts.components) 
				{
					if (ur.Id.Equals(componentId)) 
					{
						return ur.Caption;
					}
				}
			}
		}
		return null;
	}
	#endregion

	#region private and protected methods
	private void Load()
	{
		try
		{
			if (File.Exists(FilePath))
			{
				XmlDocument doc = new XmlDocument();
				// No resolver, so external DTDs and entities are not fetched while loading.
				doc.XmlResolver = null;

				doc.Load(FilePath);

				XmlNode aSPwsc = doc.DocumentElement;
                
				if (aSPwsc.HasChildNodes)
				{
					// "//component" matches component elements anywhere in the document, not only
					// direct children of the root.
					XmlNodeList ll = aSPwsc.SelectNodes("//component");

					if (ll != null && ll.Count > 0)
					{
						ScriptletComponent component = null;
						foreach (XmlNode node in ll)
						{
							component = new ScriptletComponent(node, FilePath);
							components.Add(component);
							component = null;
						} // for each collected component node
					} // if non-empty component list
				} // if root has children
			} // Have a valid .WSC file
			else
			{
				Object[] obj = new Object[1];
				obj[0] = FilePath;
	          	BuildContext.ReportError(ResourceLookup.GetFormattedString("ErrNotFound_WscFile", obj));
				return;
			}

			// Every component is constructed before any is parsed.
			if (components.Count > 0)
			{
				foreach (ScriptletComponent component in components)
				{
					component.ParseScriptlet();
				}
			}

		} // try
		catch (System.Exception e)
		{
			// Failures are reported rather than thrown, so the constructor always completes and
			// components may be partly filled.
			Object[] obj = new Object[2];
			obj[0] = FilePath;
			obj[1] = e.Message;

			BuildContext.ReportError(ResourceLookup.GetFormattedString("ErrFail_Parsing", obj));
		}
	}
    #endregion
}
