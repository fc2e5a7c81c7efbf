using System;
using System.Collections;
using System.Text;

public class DocumentRegistry 
{
	/// <summary>
	/// Keyed by the lowercased name; Find and Contains lowercase the name before lookup.
	/// </summary>
	private static Hashtable documents = new Hashtable();

	/// <summary>
	/// After this the table is null: Register silently does nothing, Contains returns false and
	/// GetEntries returns null until Initialize is called.
	/// </summary>
	public static void ReleaseAll()
	{
		if (documents != null) 
		{
			foreach (SourceFile file in documents.Values) 
			{
				if (file != null) 
				{
					file.Reset();
				}
			}
			documents.Clear();
		}
		documents = null;
	}

	public static void Initialize() 
	{
		documents = new Hashtable();
	}

	/**
	 * Return the collection of registered SourceFile entries.
	 * 
	 * @return the registered entries, or null if there are none.
	*/ 
	public static ICollection GetEntries()
	{
		if (documents == null) 
		{
			return null;
		}
		else if (documents.Count > 0)
		{
			return documents.Values;
		}
		return null;
	}

	/*
	 * Return true if a file name exists in the hash table.
	 * 
	 * @param fileName is the file name to look up.
	 * @return true if fileName exists and false otherwise.
	 */
	public static bool Contains(string fileName) 
	{
		if (documents == null)
			return false;

		if (documents.Contains(fileName.ToLower()))
			return true;

		return false;
	}

	/*
	 * Method: Add a file name/SourceFile pair to the hash table.
	 * 
	 * @param file is a SourceFile structure.
	 */ 
	public static void Register(SourceFile file) 
	{
		if (file == null)
			return;

		if (documents == null)
			return;
		
		// Hashtable.Add throws ArgumentException if the same name is registered twice.
		documents.Add(file.Name.ToLower(), file);
	}

	/*
	 * Method: Use the file name to retrieve its SourceFile structure.
	 * 
	 * @param fileName is the file name.
	 * @return null if it couldn't find the file name in the hash table.
	*/ 
	public static SourceFile Find(string fileName) 
	{
		return Contains(fileName) ? (SourceFile) documents[fileName.ToLower()] : null;
	}

	/*
	 * Method: Iterate through each element of the hash table to match their
	 * incoming global structure with another file's outgoing global structure.
	 */
	public static void SyncSharedState()
	{
		if (documents == null || documents.Count == 0)
			return;
		else if (documents != null && documents.Values.Count == 0)
			return;

		ArrayList cache = null;
		ArrayList references = null;
		SymbolNode resolved = null;
		SymbolNode symbol = null;
		PageProcessor page = null;

		foreach(SourceFile file in documents.Values)
		{
			if (file.Target != null)
			{
				// EnsureTarget is only reached once Target is non-null.
				cache = file.EnsureTarget().Cache;
				if (cache != null)
				{
					references = file.References;
					for (int j = 0; j < cache.Count; j++)
					{
						symbol = (SymbolNode)cache[j];

						for(int k = 0; k < references.Count; k++)
						{
							page = (PageProcessor)references[k];

							resolved = page.ResolveObjectDefinition(symbol);
							if (resolved != symbol)
							{
								if (resolved != null)
								{
									if (resolved.ResultType != symbol.ResultType)
									{
										resolved.ResultType = symbol.ResultType;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Files that already have a Target are processed first. Files without one are collected and
	/// handled afterwards through EnsureTarget. Requires Initialize to have run, as the table is
	/// read without a null check.
	/// </summary>
	public static void ProcessAll()
	{
		PageProcessor page = null;
		ArrayList skipped = new ArrayList();

		foreach(SourceFile file in documents.Values)
		{
			if (file.Target == null) 
			{
				skipped.Add(file);
				continue;
			}
			
			page = file.EnsureTarget();

			// Locked files only get the embedded-file error reported and are never staged or
			// finished.
			if (file.IsLocked)  
			{                            
				page.GetEngine().ReportWarning(ResourceLookup.GetString("ErrEmbedinFile"));
			}
			else if (!page.IsUpgraded && !page.IsAborted)
			{
				try 
				{
					// Order selects the first stage to run: -1 runs all four stages, 0 starts at
					// the secondary stage, 1 at the engine stage, and 3 runs only the final stage.
					// Any other value, such as 2, runs no stage but is still marked 3 and
					// finished.
					switch(file.Order)
					{
						case -1:
							page.RunPendingNodes();
							page.RunSecondaryNodes();
							page.RunEngineNodes();
							page.RunFinalNodes();
							break;
						case 0:
							page.RunSecondaryNodes();
							page.RunEngineNodes();
							page.RunFinalNodes();
							break;
						case 1:
							page.RunEngineNodes();
							page.RunFinalNodes();
							break;
						case 3:
							page.RunFinalNodes();
							break;
					}
					// Setting Order to 3 means a later call repeats only the final stage.
					file.Order = 3;
					page.FinishUpgrade();
				}
				catch (ExpiredException cse) 
				{
					// ExpiredException escapes and stops the whole run. Any other exception only
					// adds a message, and the loop moves on to the next file.
					throw cse;
				}
				catch (System.Exception e)
				{
					BuildContext.AddMessage(e.Message);
				}
			}
		}
		// Same staging as above, without the locked-file check.
		foreach (SourceFile file in skipped)
		{
			page = file.EnsureTarget();

			if (!page.IsUpgraded && !page.IsAborted)
			{
				try 
				{
					switch(file.Order)
					{
						case -1:
							page.RunPendingNodes();
							page.RunSecondaryNodes();
							page.RunEngineNodes();
							page.RunFinalNodes();
							break;
						case 0:
							page.RunSecondaryNodes();
							page.RunEngineNodes();
							page.RunFinalNodes();
							break;
						case 1:
							page.RunEngineNodes();
							page.RunFinalNodes();
							break;
						case 3:
							page.RunFinalNodes();
							break;
					}
					file.Order = 3;
					page.FinishUpgrade();
				}
				catch (ExpiredException cse) 
				{
					throw cse;
				}
				catch (System.Exception e)
				{
					BuildContext.AddMessage(e.Message);
				}
			}
		}
	}
}
