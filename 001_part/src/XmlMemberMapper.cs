/*
 * Translates XML member names used in script onto System.Xml member names, and builds the call
 * text for members that need special handling. MapMemberName picks a name table by the full .NET
 * type name, and FindMember looks the name up case-insensitively. EmitMemberCall writes code for
 * "specified" and "splitText" directly. Every other member is routed to a static method on a
 * helper type, found by reflection, and the result goes into the converter's current frame with
 * its result type.
 */
using System;
public class XmlMemberMapper
{

    /// <summary>
    /// Each row holds a script name and a .NET name. An empty second column means the member is not
    /// renamed, because MapMemberName then falls back to the original name.
    /// </summary>
    private static string[,] NodeMembers = { //<sortable >
		{"baseName", "name"},
		{"dataType", ""},
		{"definition", ""},
		{"nodeName", "Name"},
		{"nodeTypedValue", ""},
		{"nodeTypeString", ""},
		{"nodeValue", "Value"},
		{"parsed", ""},
		{"specified", ""},
		{"text", "InnerText"},
		{"xml", "OuterXml"},
		{"transformNode", ""},
		{"transformNodeToObject", ""}
	};

private static string[,] DocumentMembers = {	
		{"async", ""},
		{"ondataavailable", ""},
		{"onreadystatechange", ""},
		{"ontransformnode", ""},
		{"parseError", ""},
		{"readyState", ""},
		{"resolveExternals", ""},
		{"url", ""},
		{"validateOnParse", ""},
		{"abort", ""} 
    };

private static string[,] AttributeMembers = {	
		{"baseName", "name"}
	};

private static string[,] TextMembers = {	
		{"splitText", ""}
	};

private static string[,] ElementMembers = {	
		{"tagName", "Name"}
	};

private static string[,] NamedNodeMapMembers = {	//<sortable >
		{"length", "Count"},
		{"getQualifiedItem", ""},
		{"removeQualifiedItem", ""},
		{"reset", ""}	
    };

    private static string[,] NodeListMembers = {
        {"length", "Count"},
        {"nextNode", ""},
        {"reset", ""}
    };

    /// <summary>
    /// Requires the trailing dot: "System.Xml.XmlNode" matches, and "System.Xml" alone does not.
    /// </summary>
    public static bool IsXmlNamespace(string typeName)
    {
        return typeName.StartsWith("System.Xml.");
    }

    public static bool IsSpecialXmlMember(string name)
    {
        name = name.ToLower();
        // Case-insensitive test against a fixed set of four member names.
        return name.Equals("splittext") || name.Equals("transformnode") || name.Equals("transformnodetoobject") || name.Equals("specified");
    }

    /// <summary>
    /// Builds the expression text for an XML member use and pushes it, with its result type,
    /// through CurrentFrame.AddText.
    /// </summary>
    public static void EmitMemberCall(PageConverter2 converter, string memberName, ValueNode target, ValueNode arguments, int argumentCount)
    {
        try
        {
            string code = "";
            TypeReference targetType = target.GetTypeInfo();
            // Uses the Specified property. The target is cast to XmlAttribute unless its type is
            // already that exact name. The result is typed Boolean.
            if (memberName.ToLower().Equals("specified"))
            {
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

                converter.CurrentFrame.AddText(code, TypeMappings.BooleanMapping);
                return;
            }
            if (memberName.ToLower().Equals("splittext"))
            {
                if (targetType.TypeName.Equals("System.Xml.XmlText"))
                {
                    code = target.GetText() + ".";
                    code = code + "SplitText(";
                    // The split offset is coerced to Int32, and the result is typed XmlText.
                    code = code + ConversionHelpers.CoerceToVbType(arguments, MemberFlags.Int32);
                    code = code + ")";
                }
                else
                {
                    code = "((XmlText)" + target.GetText() + ").";
                    code = code + "SplitText(";
                    code = code + ConversionHelpers.CoerceToVbType(arguments, MemberFlags.Int32);
                    code = code + ")";
                }

                converter.CurrentFrame.AddText(code, new TypeReference("System.Xml.XmlText"));
                return;
            }
            // For any other member, the helper method is chosen by name with argumentCount + 1
            // parameters, because the target is passed as the first argument. The first match is
            // used. The remaining arguments are appended as their text without coercion, and the
            // result type comes from the method's return type.
            code = ConversionHelpers.XmlUtilClassName();
            TypeReference utilType = new TypeReference("pellatia.xml.XmlUtil");
            ReflectionLookup members = utilType.Members;
            System.Collections.ArrayList methods = members.FindMethods(memberName, argumentCount + 1);
            System.Reflection.MethodInfo method = (System.Reflection.MethodInfo)methods[0];
            code = code + method.Name;
            code = code + "(";
            code = code + target.GetText();
            for (; arguments != null; arguments = arguments.GetNext())
            {
                code = code + ",";
                code = code + arguments.GetText();
            }

            code = code + ")";
            converter.CurrentFrame.AddText(code, new TypeReference(method.ReturnType.FullName));
        }
        catch (System.Exception exception)
        {
            // Any failure, including a missing helper method, is only written to the console, and
            // no text is added to the frame.
            System.Console.WriteLine(exception);
        }
    }


    public static string MapMemberName(string typeName, string memberName)
    {
        // The type-name table is built once, on first use, and shared through HashtableCache. Keys
        // are exact full type names, and each code selects a group in the switch below.
        if (HashtableCache.MemberTypeCodes == null)
        {
            System.Collections.Hashtable table = new System.Collections.Hashtable(34, 0.5f);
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
            HashtableCache.MemberTypeCodes = table;
        }
        string text1 = null;
        if (typeName != null)
        {
            object index = HashtableCache.MemberTypeCodes[typeName];
            if (index != null)
            {
                switch ((int)index)
                {
                    case 0:
                        {
                            // Members of XmlImplementation always pass through unchanged.
                            return memberName;
                        }
                    case 1: /* "System.Xml.XmlNamedNodeMap" */
                        {
                            text1 = FindMember(NamedNodeMapMembers, memberName);
                            break;
                        }
                    case 2: /* "System.Xml.XmlNodeList" */
                        {
                            text1 = FindMember(NodeListMembers, memberName);
                            break;
                        }
                    case 3: /* "System.Xml.XmlProcessingInstruction" */
                    case 4: /* "System.Xml.XmlNotation" */
                    case 5: /* "System.Xml.XmlEntityReference" */
                    case 6: /* "System.Xml.XmlEntity" */
                    case 7: /* "System.Xml.XmlDocumentFragment" */
                    case 8: /* "System.Xml.XmlComment" */
                    case 9: /* "System.Xml.XmlDocumentType" */
                    case 10: /* "System.Xml.XmlNode" */
                        {
                            text1 = FindMember(NodeMembers, memberName);
                            break;
                        }
                    // Document, attribute, text and element types check their own table first and
                    // then fall back to the shared node table. For example,
                    // ("System.Xml.XmlElement", "text") gives "InnerText".
                    case 11: /* "System.Xml.XmlDocument" */
                        {
                            text1 = FindMember(DocumentMembers, memberName);
                            if (text1 == null)
                            {
                                text1 = FindMember(NodeMembers, memberName);
                            }
                            break;
                        }
                    case 12: /* "System.Xml.XmlAttribute" */
                        {
                            // "specified" is left unchanged here, because EmitMemberCall writes
                            // its code directly.
                            if (memberName.ToLower().Equals("specified"))
                            {
                                return memberName;
                            }
                            text1 = FindMember(AttributeMembers, memberName);
                            if (text1 == null)
                            {
                                text1 = FindMember(NodeMembers, memberName);
                            }
                            break;
                        }
                    case 13: /* "System.Xml.XmlText" */
                    case 14: /* "System.Xml.XmlCharacterData" */
                    case 15: /* "System.Xml.XmlCDataSection" */
                        {
                            text1 = FindMember(TextMembers, memberName);
                            if (text1 == null)
                            {
                                text1 = FindMember(NodeMembers, memberName);
                            }
                            break;
                        }
                    case 16: /* "System.Xml.XmlElement" */
                        {
                            text1 = FindMember(ElementMembers, memberName);
                            if (text1 == null)
                            {
                                text1 = FindMember(NodeMembers, memberName);
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
        // A null or blank mapping means the original name is kept. So ("System.Xml.XmlNodeList",
        // "length") gives "Count", while ("System.Xml.XmlDocument", "async") stays "async".
        if (text1 != null && text1.Trim().Length > 0)
        {
            return text1;
        }
        return memberName;

    }


    private static string FindMember(string[,] table, string name)
    {
        name = name.ToLower();
        // Each table has two columns, so Length / 2 is the number of rows. Returns the second
        // column of the first row whose name matches without regard to case (possibly ""), or null
        // if no row matches.
        for (int i1 = table.Length / 2, i2 = 0; i2 < i1; i2 = i2 + 1)
        {
            if (name.Equals(table[i2, 0].ToLower()))
            {
                return table[i2, 1];
            }
        }
        return null;
    }

}
