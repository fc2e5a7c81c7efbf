/*
 * Rewrites MSXML member names and calls into System.Xml equivalents for generated code.
 * MapPropertyName turns a System.Xml type name into an integer code through a Hashtable that is
 * built on first use and kept in HashtableCache. It then searches that type's own name table and,
 * for most types, falls back to the generic node table. The static constructor fills all name
 * tables once, before any static member runs. EmitXmlCall assembles C# source text for Specified,
 * SplitText and every other member, and appends it to the converter's results. IsXmlSpecialMethod
 * recognizes four member names, ignoring case.
 */
using System.Collections;
using System.Reflection;

/// <summary>
/// Instances of this class convert MSXML object methods and attributes into ones
/// that can be supported in C#.
/// </summary>
public class XmlNameMapper
{
    /// <summary>
    /// Each table has two columns. Column 0 holds the MSXML member name, compared without regard to
    /// case. Column 1 holds the replacement name, or an empty string when there is no rename.
    /// </summary>
    private static string[,] nodeMembers;

    /// <summary>
    /// Searched before nodeMembers for XmlDocument.
    /// </summary>
    private static string[,] documentMembers;

    /// <summary>
    /// Searched before nodeMembers for XmlAttribute.
    /// </summary>
    private static string[,] attributeMembers;

    /// <summary>
    /// Shared by XmlText, XmlCharacterData and XmlCDataSection, with nodeMembers as the fallback.
    /// </summary>
    private static string[,] textMembers;

    private static string[,] elementMembers;

    /// <summary>
    /// XmlNamedNodeMap and XmlNodeList use only their own tables and never fall back to
    /// nodeMembers.
    /// </summary>
    private static string[,] namedNodeMapMembers;

    private static string[,] nodeListMembers;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlNameMapper"/> class.
    /// </summary>
    public XmlNameMapper()
    {
    }

    /// <summary>
    /// Determines whether the specified type name belongs to System.Xml.
    /// </summary>
    /// <param name="typeName">The type name.</param>
    /// <returns>
    /// 	<c>true</c> if the specified type is a System.Xml type; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsXmlSystemType(string typeName)
    {
        // The comparison is case-sensitive, and the trailing dot stops a name such as
        // System.XmlFoo from matching. A null typeName throws.
        return typeName.StartsWith("System.Xml.");
    }

    /// <summary>
    /// Checks if the MEthod can be handled or not.
    /// </summary>
    /// <param name="methodName">The method</param>
    /// <returns>
    /// 	<c>true</c> if its supported; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsXmlSpecialMethod(string methodName)
    {
        // Lowercasing makes the test case-insensitive, so SplitText and splittext both return
        // true. A null name throws.
        methodName = methodName.ToLower();
        if (methodName.Equals("splittext") || methodName.Equals("transformnode") || methodName.Equals("transformnodetoobject") || methodName.Equals("specified"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handle Special MSXML functions.
    /// </summary>
    /// <param name="converter">The page converter receiving the result.</param>
    /// <param name="memberName">The MSXML member name.</param>
    /// <param name="target">The object the member is called on.</param>
    /// <param name="arguments">The first argument of the call.</param>
    /// <param name="argumentCount">The number of arguments.</param>
    public static void EmitXmlCall(PageConverter converter, string memberName, ValueNode target, ValueNode arguments, int argumentCount)
    {
        // Any exception is written to the build log and swallowed, for example when methods[0] is
        // read from an empty list because no helper overload matches. Because AddText is the last
        // step of each branch, nothing is added to converter.Results in that case.
        try
        {
            string code = "";
            // The static type of the target decides whether the emitted code needs a cast.
            TypeReference targetType = target.GetTypeInfo();
            if (memberName.ToLower().Equals("specified"))
            {
                // Example: an XmlAttribute target attr gives attr.Specified, while a target node
                // of any other type gives ((XmlAttribute)node).Specified. That cast throws at run
                // time if the object is not an attribute.
                if (targetType.TypeName.Equals("System.Xml.XmlAttribute"))
                {
                    code = target.GetText() + ".";
                    code = code + "Specified";
                }
                else
                {
                    code = "((XmlAttribute)" + target.GetText() + ").";
                    code = code + "Specified";
                }
                converter.Results.AddText(code, TypeMappings.BooleanMapping);
                return;
            }
            else if (memberName.ToLower().Equals("splittext"))
            {
                if (targetType.TypeName.Equals("System.Xml.XmlText"))
                {
                    code = target.GetText() + ".";
                    code = code + "SplitText(";
                    // Only the first argument node is used, coerced to the Int64 kind; any further
                    // arguments are ignored in this branch.
                    code = code + ConversionHelpers.CoerceToVbType(arguments, MemberFlags.Int64);
                    code = code + ")";
                }
                else
                {
                    code = "((XmlText)" + target.GetText() + ").";
                    code = code + "SplitText(";
                    code = code + ConversionHelpers.CoerceToVbType(arguments, MemberFlags.Int64);
                    code = code + ")";
                }
                // The result is typed as XmlText, the type that SplitText returns in System.Xml.
                converter.Results.AddText(code, new TypeReference("System.Xml.XmlText"));
                return;
            }
            else
            {
                // Every other member becomes a call on the helper class, with the target passed as
                // the first argument. That is why the lookup asks for argumentCount + 1
                // parameters.
                code = ConversionHelpers.XmlUtilClassName();
                TypeReference utilType = new TypeReference("pellatia.xml.XmlUtil");
                ReflectionLookup members = utilType.Members;
                // Example: node.transformNode(xsl), which has one argument, searches for a
                // two-parameter method. The name of the first method returned is the one emitted.
                ArrayList methods = members.FindMethods(memberName, argumentCount + 1);
                MethodInfo method = (MethodInfo)methods[0];
                code = code + method.Name;
                code = code + "(";
                code = code + target.GetText();
                // Walks the argument chain through GetNext and appends each argument's text after
                // a comma. The text is copied as it stands, without the coercion used for
                // SplitText.
                while (arguments != null)
                {
                    code = code + ",";
                    code = code + arguments.GetText();
                    arguments = arguments.GetNext();
                }
                code = code + ")";
                // The emitted expression is typed by the full name of the reflected method's
                // return type.
                converter.Results.AddText(code, new TypeReference(method.ReturnType.FullName));
            }
        }
        catch (System.Exception exception)
        {
            BuildContext.WriteLog(exception.ToString());
        }
    }

    /// <summary>
    /// Handle member translation.
    /// </summary>
    /// <param name="typeName">The System.Xml type name.</param>
    /// <param name="memberName">The MSXML member name.</param>
    /// <returns>The mapped member name, or the given one when there is no mapping.</returns>
    public static string MapPropertyName(string typeName, string memberName)
    {
        if (HashtableCache.TypeCodes == null)
        {
            // A capacity of 34 with load factor 0.5 leaves room for the 17 entries added below.
            Hashtable table = new Hashtable(34, 0.5f);
            table.Add("System.Xml.XmlImplementation", 0);
            table.Add("System.Xml.XmlNamedNodeMap", 1);
            table.Add("System.Xml.XmlNodeList", 2);
            table.Add("System.Xml.XmlProcessingInstruction", 3);
            table.Add("System.Xml.XmlNotation", 4);
            table.Add("System.Xml.XmlEntityReference", 5);
            table.Add("System.Xml.XmlEntity", 6);
            table.Add("System.Xml.XmlDocumentFragment", 7);
            table.Add("System.Xml.XmlComment", 8);
            table.Add("System.Xml.XmlDocumentType", 9);
            table.Add("System.Xml.XmlNode", 10);
            table.Add("System.Xml.XmlDocument", 11);
            table.Add("System.Xml.XmlAttribute", 12);
            table.Add("System.Xml.XmlText", 13);
            table.Add("System.Xml.XmlCharacterData", 14);
            table.Add("System.Xml.XmlCDataSection", 15);
            table.Add("System.Xml.XmlElement", 16);
            HashtableCache.TypeCodes = table;
        }
        string mapped = null;
        string key = typeName;
        object typeCode = null;
        // A null or unknown type name leaves typeCode null. The switch is then skipped and the
        // member name comes back unchanged.
        if (key != null)
        {
            typeCode = HashtableCache.TypeCodes[key];
        }
        if (typeCode != null)
        {
            switch ((int)typeCode)
            {
                // XmlImplementation members are never renamed.
                case 0:

                    {
                        return memberName;
                    }

                case 1:

                    {
                        mapped = FindMapping(namedNodeMapMembers, memberName);
                        break;
                    }

                case 2:

                    {
                        mapped = FindMapping(nodeListMembers, memberName);
                        break;
                    }

                // Codes 3 to 10 have no table of their own and use only the generic node table.
                case 3:

                case 4:

                case 5:

                case 6:

                case 7:

                case 8:

                case 9:

                case 10:

                    {
                        mapped = FindMapping(nodeMembers, memberName);
                        break;
                    }

                // Document names take priority, and nodeMembers is tried only when documentMembers
                // has no entry. Example: async finds an empty, non-null entry, so the loop breaks
                // and the final check returns async unchanged.
                case 11:

                    {
                        mapped = FindMapping(documentMembers, memberName);
                        if (mapped != null)
                        {
                            break;
                        }
                        mapped = FindMapping(nodeMembers, memberName);
                        break;
                    }

                case 12:

                    {
                        // Specified is returned as given for attributes. For any other type it
                        // finds an empty entry in nodeMembers, so it also comes back unchanged.
                        if (memberName.ToLower().Equals("specified"))
                        {
                            return memberName;
                        }
                        mapped = FindMapping(attributeMembers, memberName);
                        if (mapped != null)
                        {
                            break;
                        }
                        mapped = FindMapping(nodeMembers, memberName);
                        break;
                    }

                // Codes 13 to 15 share the text table, so splitText finds its empty entry and is
                // returned unchanged.
                case 13:

                case 14:

                case 15:

                    {
                        mapped = FindMapping(textMembers, memberName);
                        if (mapped != null)
                        {
                            break;
                        }
                        mapped = FindMapping(nodeMembers, memberName);
                        break;
                    }

                case 16:

                    {
                        // Example: tagName becomes Name. nodeName is not in the element table, so
                        // it falls through to nodeMembers and also becomes Name.
                        mapped = FindMapping(elementMembers, memberName);
                        if (mapped == null)
                        {
                            mapped = FindMapping(nodeMembers, memberName);
                        }
                        break;
                    }
            }
        }
        // An empty or whitespace-only mapping means no rename. Example: on XmlNode, nodeValue
        // returns Value, but dataType returns dataType.
        if (mapped != null && mapped.Trim().Length > 0)
        {
            return mapped;
        }
        return memberName;
    }

    /// <summary>
    /// Internal routine to help resolve data types and attributes.
    /// </summary>
    /// <param name="table">The mapping table.</param>
    /// <param name="name">The member name to look up.</param>
    /// <returns>The mapped name, or null when the table has no entry.</returns>
    private static string FindMapping(string[,] table, string name)
    {
        // Both sides are lowercased, so case is ignored, and the first matching row wins.
        name = name.ToLower();
        // Length counts every cell of a two-dimensional array, so halving it gives the number of
        // rows. Example: a 13 by 2 table has Length 26, which gives 13 rows.
        int count = table.Length / 2;
        for (int index = 0; index < count; ++index)
        {
            if (name.Equals(table[index, 0].ToLower()))
            {
                // The result may be an empty string, which MapPropertyName treats as no rename.
                return table[index, 1];
            }
        }
        return null;
    }

    /// <summary>
    /// Initializes the <see cref="XmlNameMapper"/> class.
    /// </summary>
    static XmlNameMapper()
    {
        // Runs once before the first static member is used, so every table is filled before
        // MapPropertyName reads it. Each array's size must match the rows filled, because an
        // unfilled row holds null and FindMapping would throw on its ToLower.
        string[,] nodeTable = new string[13, 2];
        nodeTable[0, 0] = "baseName";
        nodeTable[0, 1] = "name";
        nodeTable[1, 0] = "dataType";
        nodeTable[1, 1] = "";
        nodeTable[2, 0] = "definition";
        nodeTable[2, 1] = "";
        nodeTable[3, 0] = "nodeName";
        nodeTable[3, 1] = "Name";
        nodeTable[4, 0] = "nodeTypedValue";
        nodeTable[4, 1] = "";
        nodeTable[5, 0] = "nodeTypeString";
        nodeTable[5, 1] = "";
        nodeTable[6, 0] = "nodeValue";
        nodeTable[6, 1] = "Value";
        nodeTable[7, 0] = "parsed";
        nodeTable[7, 1] = "";
        nodeTable[8, 0] = "specified";
        nodeTable[8, 1] = "";
        nodeTable[9, 0] = "text";
        nodeTable[9, 1] = "InnerText";
        nodeTable[10, 0] = "xml";
        nodeTable[10, 1] = "OuterXml";
        nodeTable[11, 0] = "transformNode";
        nodeTable[11, 1] = "";
        nodeTable[12, 0] = "transformNodeToObject";
        nodeTable[12, 1] = "";
        nodeMembers = nodeTable;
        // Every document entry maps to an empty name, so MapPropertyName returns each listed
        // member unchanged.
        string[,] documentTable = new string[10, 2];
        documentTable[0, 0] = "async";
        documentTable[0, 1] = "";
        documentTable[1, 0] = "ondataavailable";
        documentTable[1, 1] = "";
        documentTable[2, 0] = "onreadystatechange";
        documentTable[2, 1] = "";
        documentTable[3, 0] = "ontransformnode";
        documentTable[3, 1] = "";
        documentTable[4, 0] = "parseError";
        documentTable[4, 1] = "";
        documentTable[5, 0] = "readyState";
        documentTable[5, 1] = "";
        documentTable[6, 0] = "resolveExternals";
        documentTable[6, 1] = "";
        documentTable[7, 0] = "url";
        documentTable[7, 1] = "";
        documentTable[8, 0] = "validateOnParse";
        documentTable[8, 1] = "";
        documentTable[9, 0] = "abort";
        documentTable[9, 1] = "";
        documentMembers = documentTable;
        string[,] attributeTable = new string[1, 2];
        attributeTable[0, 0] = "baseName";
        attributeTable[0, 1] = "name";
        attributeMembers = attributeTable;
        string[,] textTable = new string[1, 2];
        textTable[0, 0] = "splitText";
        textTable[0, 1] = "";
        textMembers = textTable;
        string[,] elementTable = new string[1, 2];
        elementTable[0, 0] = "tagName";
        elementTable[0, 1] = "Name";
        elementMembers = elementTable;
        // length becomes Count in both collection tables, and every other listed name stays as
        // written.
        string[,] namedNodeMapTable = new string[4, 2];
        namedNodeMapTable[0, 0] = "length";
        namedNodeMapTable[0, 1] = "Count";
        namedNodeMapTable[1, 0] = "getQualifiedItem";
        namedNodeMapTable[1, 1] = "";
        namedNodeMapTable[2, 0] = "removeQualifiedItem";
        namedNodeMapTable[2, 1] = "";
        namedNodeMapTable[3, 0] = "reset";
        namedNodeMapTable[3, 1] = "";
        namedNodeMapMembers = namedNodeMapTable;
        string[,] nodeListTable = new string[3, 2];
        nodeListTable[0, 0] = "length";
        nodeListTable[0, 1] = "Count";
        nodeListTable[1, 0] = "nextNode";
        nodeListTable[1, 1] = "";
        nodeListTable[2, 0] = "reset";
        nodeListTable[2, 1] = "";
        nodeListMembers = nodeListTable;
    }
}
