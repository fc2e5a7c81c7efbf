/*
 * Turns one scriptlet component definition, an XML element plus its file path, into a page run
 * through the conversion engine. The constructor registers the component with BuildContext.
 * ParseScriptlet then walks the element's children in document order, collecting the registration
 * name, the public member list, type-library references, script objects and VBScript code, and
 * runs three scanning passes. ApplyMembers finally publishes the script's root scope as a global
 * object and declares each public property and method there, typed from the script function that
 * implements it.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

public class ScriptletComponent : PageProcessor
{
	private XmlNode definitionNode;

	private XmlNode publicNode;

	public string Id;

	private string implementsType;

	private string scriptLanguage;

	/// <summary>
	/// Id stays null when the element has no id attribute; the component joins BuildContext's extra
	/// pages as soon as it is built, before any content is parsed.
	/// </summary>
	public ScriptletComponent(XmlNode node, string filePath)
	{
		this.definitionNode = node;
		if (node.Attributes["id"] != null)
		{
			this.Id = node.Attributes["id"].Value;
		}
		this.FilePath = filePath;
		this.Source = new CompileUnit(filePath);
		this.EngineNodes = new ArrayList();
		this.StopsLookup = true;
		BuildContext.AddExtraPage(this);
	}

	public override XmlNode GetXmlNode()
	{
		return this.publicNode;
	}

	/// <summary>
	/// Children are handled strictly in order, so an object element is added only if a registration
	/// element came before it. An unsupported implements type or script language reports an error
	/// and returns without scanning; a child missing a required attribute throws into the outer
	/// catch, which also skips the scans.
	/// </summary>
	public void ParseScriptlet()
	{
		try
		{
			BuildContext.SetStatus("Loading " + this.FilePath);
			string nodeName = null;
			foreach (XmlNode xmlNode in this.definitionNode.ChildNodes)
			{
				nodeName = xmlNode.Name.ToLower();
				if (nodeName.Equals("registration"))
				{
					this.Caption = xmlNode.Attributes["progid"].Value;
					this.FilePath = "wsc: " + this.FilePath + ": " + this.Caption;
				}
				else
				{
					if (nodeName.Equals("public"))
					{
						this.publicNode = xmlNode;
					}
					else
					{
						if (nodeName.Equals("implements"))
						{
							this.implementsType = xmlNode.Attributes["type"].Value;
							if (!this.implementsType.ToLower().Equals("asp"))
							{
								this.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_WSC", new object[]
								{
									this.implementsType,
									this.FilePath
								}));
								return;
							}
						}
						else
						{
							if (nodeName.Equals("script"))
							{
								this.scriptLanguage = xmlNode.Attributes["language"].Value;
								if (!this.scriptLanguage.ToLower().Equals("vbscript"))
								{
									this.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Language", new object[]
									{
										this.scriptLanguage
									}));
									return;
								}
								// Each script element selects a new engine, C# or VB output
								// according to BuildContext.UseCSharp, and queues its text as one
								// executable block on EngineNodes.
								Hashtable hashtable = new Hashtable();
								hashtable["language"] = "vbscript";
								this.SetOptions(hashtable);
								if (BuildContext.UseCSharp)
								{
									this.Engine = new PageConverter2(this);
								}
								else
								{
									this.Engine = new PageConverter(this);
								}
								SourceBlock block = new SourceBlock();
								block.Label = "vbscript";
								block.Content = xmlNode.InnerText;
								block.Kind = 100;
								block.Executable = true;
								this.EngineNodes.Add(block);
							}
							else
							{
								if (nodeName.Equals("reference"))
								{
									string objectName = null;
									string guid = null;
									string version = null;
									if (xmlNode.Attributes["object"] != null)
									{
										objectName = xmlNode.Attributes["object"].Value;
										objectName = objectName.Trim();
										// A trailing run of digits and dots is split off as a
										// version: for "Lib.Obj.2.6" the loop stops at 'j', giving
										// version "2.6" and name "Lib.Obj"; index + 2 skips the
										// dot before the number.
										if (char.IsNumber(objectName[objectName.Length - 1]))
										{
											char ch = '\0';
											int index;
											for (index = objectName.Length - 1; index >= 1; index--)
											{
												ch = objectName[index];
												if (!char.IsNumber(ch) && ch != '.')
												{
													break;
												}
											}
											version = objectName.Substring(index + 2);
											objectName = objectName.Substring(0, index + 1);
										}
									}
									if (xmlNode.Attributes["guid"] != null)
									{
										guid = xmlNode.Attributes["guid"].Value;
									}
									// An explicit version attribute overrides one taken from the
									// object name, and "1.0" is used when neither gives one.
									if (xmlNode.Attributes["version"] != null)
									{
										version = xmlNode.Attributes["version"].Value;
									}
									try
									{
										Assembly assembly = null;
										if (version == null)
										{
											version = "1.0";
										}
										// With a guid the type library is found by its registered
										// version; without one the object name is treated as a
										// progid, resolved to its class id, and the server file
										// registered for that class is imported.
										if (guid != null)
										{
											assembly = TypeLibLoader.LoadTypeLibrary(guid, version);
											if (assembly != null)
											{
												this.RegisterAssembly(assembly);
											}
											else
											{
												this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
												{
													guid
												}));
											}
										}
										else
										{
											try
											{
												Type typeFromProgID = Type.GetTypeFromProgID(objectName);
												guid = typeFromProgID.GUID.ToString();
												string name2 = "CLSID\\{" + guid + "}\\InprocServer32\\";
												string name3 = "CLSID\\{" + guid + "}\\LocalServer32\\";
												object obj = null;
												// The in-process server key is tried first and the
												// local server key only when it is missing; the
												// key's default value is the path handed to
												// LoadTypeLibrary.
												RegistryKey rk = Registry.ClassesRoot.OpenSubKey(name2, false);
												if (rk == null)
												{
													rk = Registry.ClassesRoot.OpenSubKey(name3, false);
												}
												if (rk != null)
												{
													obj = rk.GetValue(string.Empty);
												}
												if (obj != null)
												{
													assembly = TypeLibLoader.LoadTypeLibrary(obj.ToString());
												}
												if (assembly != null)
												{
													this.RegisterAssembly(assembly);
												}
												else
												{
													if (guid != null)
													{
														this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
														{
															guid
														}));
													}
													else
													{
														this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
														{
															objectName
														}));
													}
												}
											}
											catch (Exception)
											{
												// Any failure here, such as a progid with no
												// registered type or a throw from the import, is
												// reported under the class id once known, else under
												// the object name; parsing continues with the next
												// child.
												if (guid != null)
												{
													this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
													{
														guid
													}));
												}
												else
												{
													this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
													{
														objectName
													}));
												}
											}
										}
									}
									catch (Exception)
									{
										if (guid != null)
										{
											this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
											{
												guid
											}));
										}
										else
										{
											this.ReportError(ResourceLookup.GetFormattedString("ErrFail_ParseMetadata", new object[]
											{
												objectName
											}));
										}
									}
								}
								else
								{
									if (nodeName.Equals("object"))
									{
										string objectId = null;
										string progId = null;
										objectId = xmlNode.Attributes["id"].Value;
										if (xmlNode.Attributes["progid"] != null)
										{
											progId = xmlNode.Attributes["progid"].Value;
										}
										// A missing progid attribute passes null to
										// MapComClassName.
										if (this.Caption != null)
										{
											this.AddScriptObject(objectId, null, ConversionHelpers.MapComClassName(progId));
										}
									}
								}
							}
						}
					}
				}
			}
			this.RunScans();
		}
		catch (Exception ex3)
		{
			this.ReportError(ResourceLookup.GetFormattedString("ErrFail_Parsing", new object[]
			{
				this.GetFilePath(),
				ex3.Message
			}));
		}
	}

	/// <summary>
	/// The three passes run in a fixed order before ApplyMembers, which reads Engine's symbols; in
	/// this class Engine is set only when a script element was parsed.
	/// </summary>
	private void RunScans()
	{
		BuildContext.SetStatus("First scanning " + this.GetFilePath());
		this.RunPendingNodes();
		BuildContext.SetStatus("Second scanning " + this.GetFilePath());
		this.RunSecondaryNodes();
		BuildContext.SetStatus("Third scanning " + this.GetFilePath());
		this.RunEngineNodes();
		this.ApplyMembers();
	}

	/// <summary>
	/// Each public element is handled with the root scope pushed, and implementing functions are
	/// looked up from the root's first child downwards. A member whose implementation is not found
	/// is skipped, except for property accessors, which fall back to a clone of DefaultMapping.
	/// </summary>
	public void ApplyMembers()
	{
		SymbolTable symbols = this.Engine.GetSymbols();
		BuildContext.AddGlobalObject(symbols.RootScope);
		if (this.publicNode != null)
		{
			string nodeName = null;
			string memberName = null;
			string internalName = null;
			foreach (XmlNode xmlNode in this.publicNode.ChildNodes)
			{
				nodeName = xmlNode.Name.ToLower();
				SymbolNode member = null;
				SymbolNode target = null;
				internalName = null;
				symbols.PushScope(symbols.RootScope);
				if (nodeName.Equals("property"))
				{
					memberName = xmlNode.Attributes["name"].Value;
					// A property with no child elements is declared only when an internalName
					// attribute names an existing function, and takes that function's result type.
					if (!xmlNode.HasChildNodes)
					{
						if (xmlNode.Attributes["internalName"] != null)
						{
							internalName = xmlNode.Attributes["internalName"].Value;
						}
						if (internalName != null)
						{
							target = symbols.FindInTree(symbols.RootScope.FirstChild, internalName);
							if (target != null)
							{
								member = symbols.Declare(memberName);
								if (target != null)
								{
									member.ResultType = target.ResultType;
								}
								member.Kind = SymbolTable.KindNone;
							}
						}
					}
					else
					{
						string accessorName = null;
						string getName = null;
						string putName = null;
						// Accessor names default to get_<name> and put_<name>: for property
						// "Count" with an empty get element, the getter looked up is "get_Count".
						foreach (XmlNode accessorNode in xmlNode.ChildNodes)
						{
							accessorName = accessorNode.Name.ToLower();
							if (accessorName.Equals("get"))
							{
								if (accessorNode.Attributes["internalName"] != null)
								{
									getName = accessorNode.Attributes["internalName"].Value;
								}
								else
								{
									getName = "get_" + memberName;
								}
							}
							else
							{
								if (accessorName.Equals("put") && accessorNode.Attributes["internalName"] != null)
								{
									putName = accessorNode.Attributes["internalName"].Value;
								}
								else if (accessorName.Equals("put"))
								{
									putName = "put_" + memberName;
								}
							}
						}
						if (getName != null || putName != null)
						{
							SymbolNode accessor = null;
							if (getName != null)
							{
								accessor = symbols.FindInTree(symbols.RootScope.FirstChild, getName);
								member = symbols.Declare(memberName);
								if (accessor != null)
								{
									member.ResultType = accessor.ResultType;
									// .NET reserves get_<name> for the property's own getter, so the
									// script's function is written as __get_<name>, as a name that
									// clashes with a keyword is; LookupKey keeps the script's name.
									if (String.Compare(getName, "get_" + memberName, true) == 0)
									{
										accessor.Name = "__" + accessor.Name;
									}
								}
								else
								{
									member.ResultType = TypeMappings.DefaultMapping.Clone();
								}
								member.Kind = SymbolTable.KindNone;
							}
							// When a getter already declared the member, the setter's first
							// parameter is given the member's type so both agree; otherwise the
							// member takes that parameter's type, or the default when the setter
							// or parameter is absent.
							if (putName != null)
							{
								accessor = symbols.FindInTree(symbols.RootScope.FirstChild, putName);
								SymbolNode parameter = null;
								if (accessor != null && accessor.Entries.Count >= 1)
								{
									parameter = (SymbolNode)accessor.Entries[0];
								}
								if (member != null)
								{
									if (parameter != null)
									{
										parameter.ResultType = member.ResultType;
									}
								}
								else
								{
									member = symbols.Declare(memberName);
									if (parameter != null)
									{
										member.ResultType = parameter.ResultType;
									}
									else
									{
										member.ResultType = TypeMappings.DefaultMapping.Clone();
									}
									member.Kind = SymbolTable.KindNone;
								}
							}
						}
					}
				}
				else
				{
					if (nodeName.Equals("method"))
					{
						memberName = xmlNode.Attributes["name"].Value;
						if (xmlNode.Attributes["internalName"] != null)
						{
							internalName = xmlNode.Attributes["internalName"].Value;
						}
						// A method is declared only when an internalName attribute names an
						// existing function; the member then takes that function's name, kind,
						// entries and result type.
						if (internalName != null)
						{
							target = symbols.FindInTree(symbols.RootScope.FirstChild, internalName);
							if (target != null)
							{
								member = symbols.Declare(memberName);
								member.Name = target.Name;
								member.Kind = target.Kind;
								member.Entries = target.Entries;
								member.ResultType = target.ResultType;
							}
						}
					}
				}
			}
		}
	}
}
