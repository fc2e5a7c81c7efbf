/*
 * Resolves VBScript constant names to replacement text and a type. Three name tables are searched
 * in turn, and a hit is encoded as 1000, 2000 or 3000 plus its index. GetConstantText and
 * GetConstantKind decode that code by range, so no table may reach 1000 entries without its codes
 * overlapping the next range.
 */
using System;
using System.Windows.Forms;

public class VbConstants
{
	private static string[] namedConstants;

	private static string[] colorNames;

	private static string[] colorValues;

	private static string[] stringConstants;

	/// <summary>
	/// Binary search that compares lowercased strings with CompareTo, so the table must stay sorted
	/// in that order or names are missed. For vbRed in colorNames, middle 5 (vbCyan) is smaller, so
	/// low becomes 6. Middle 8 (vbObjecterror) is smaller, so low becomes 9. Middle 10 (vbWhite) is
	/// larger, so high becomes 9, and middle 9 then matches.
	/// </summary>
	private static int IndexOf(string name, string[] table)
	{
		int low = 0;
		int high = 0;
		int middle = 0;
		high = table.Length - 1;
		while (high >= low)
		{
			middle = (high + low) / 2;
			int comparison = name.ToLower().CompareTo(table[middle].ToLower());
			if (comparison == 0)
			{
				return middle;
			}
			else if (comparison > 0)
			{
				low = middle + 1;
			}
			else if (comparison < 0)
			{
				high = middle - 1;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns -1 when no table holds the name; vbRed gives 2000 + 9 = 2009.
	/// </summary>
	public static int FindConstant(string name)
	{
		int index = VbConstants.IndexOf(name, namedConstants);
		if (index != -1)
		{
			return 1000 + index;
		}
		index = VbConstants.IndexOf(name, colorNames);
		if (index != -1)
		{
			return 2000 + index;
		}
		index = VbConstants.IndexOf(name, stringConstants);
		if (index != -1)
		{
			return 3000 + index;
		}
		return -1;
	}

	/// <summary>
	/// Codes below 1000, -1 included, give null. String constants come back as their own names, and
	/// so do named constants, except that three are replaced by fixed numbers and vbUsesystem by
	/// vbUsesystemdayofweek.
	/// </summary>
	public static string GetConstantText(int code)
	{
		if (code >= 3000)
		{
			code -= 3000;
			return stringConstants[code];
		}
		if (code >= 2000)
		{
			code -= 2000;
			return colorValues[code];
		}
		if (code >= 1000)
		{
			code -= 1000;
			if (namedConstants[code].Equals("vbDataobject"))
			{
				return "13";
			}
			if (namedConstants[code].Equals("vbError"))
			{
				return "10";
			}
			if (namedConstants[code].Equals("vbDefaultbutton4"))
			{
				return "768";
			}
			if (namedConstants[code].Equals("vbUsesystem"))
			{
				return "vbUsesystemdayofweek";
			}
			return namedConstants[code];
		}
		return null;
	}

	/// <summary>
	/// String constants are typed as strings, colors and named constants as Int32, and anything
	/// below 1000 gets DefaultMapping.
	/// </summary>
	public static TypeReference GetConstantKind(int code)
	{
		if (code >= 3000)
		{
			code -= 3000;
			return TypeMappings.StringMapping;
		}
		if (code >= 2000)
		{
			code -= 2000;
			return TypeMappings.Int32Mapping;
		}
		if (code >= 1000)
		{
			code -= 1000;
			return TypeMappings.Int32Mapping;
		}
		return TypeMappings.DefaultMapping;
	}

	/// <summary>
	/// Fills the tables once, before first use. Each name table must stay sorted by lowercase name
	/// for IndexOf.
	/// </summary>
	static VbConstants()
	{
		String[] strArr = new String[55];
		strArr[0] = "vbAbort";
		strArr[1] = "vbAbortretryignore";
		strArr[2] = "vbApplicationmodal";
		strArr[3] = "vbArray";
		strArr[4] = "vbBinarycompare";
		strArr[5] = "vbCancel";
		strArr[6] = "vbCurrency";
		strArr[7] = "vbDataobject";
		strArr[8] = "vbDate";
		strArr[9] = "vbDecimal";
		strArr[10] = "vbDefaultbutton1";
		strArr[11] = "vbDefaultbutton2";
		strArr[12] = "vbDefaultbutton3";
		strArr[13] = "vbDefaultbutton4";
		strArr[14] = "vbDouble";
		strArr[15] = "vbEmpty";
		strArr[16] = "vbError";
		strArr[17] = "vbExclamation";
		strArr[18] = "vbFirstfourdays";
		strArr[19] = "vbFirstfullweek";
		strArr[20] = "vbFirstjan1";
		strArr[21] = "vbFriday";
		strArr[22] = "vbGeneraldate";
		strArr[23] = "vbIgnore";
		strArr[24] = "vbInformation";
		strArr[25] = "vbInteger";
		strArr[26] = "vbLong";
		strArr[27] = "vbLongDate";
		strArr[28] = "vbLongTime";
		strArr[29] = "vbMonday";
		strArr[30] = "vbNull";
		strArr[31] = "vbObject";
		strArr[32] = "vbOk";
		strArr[33] = "vbOkcancel";
		strArr[34] = "vbOkonly";
		strArr[35] = "vbQuestion";
		strArr[36] = "vbRetry";
		strArr[37] = "vbRetrycancel";
		strArr[38] = "vbSaturday";
		strArr[39] = "vbShortDate";
		strArr[40] = "vbShortTime";
		strArr[41] = "vbSingle";
		strArr[42] = "vbString";
		strArr[43] = "vbSunday";
		strArr[44] = "vbSystemmodal";
		strArr[45] = "vbTextcompare";
		strArr[46] = "vbThursday";
		strArr[47] = "vbTuesday";
		strArr[48] = "vbUsesystem";
		strArr[49] = "vbUsesystemdayofweek";
		strArr[50] = "vbVariant";
		strArr[51] = "vbWednesday";
		strArr[52] = "vbYes";
		strArr[53] = "vbYesno";
		strArr[54] = "vbYesnocancel";
		namedConstants = strArr;
		String[] strArr0 = new String[12];
		strArr0[0] = "vbBlack";
		strArr0[1] = "vbBlue";
		strArr0[2] = "vbBoolean";
		strArr0[3] = "vbByte";
		strArr0[4] = "vbCritical";
		strArr0[5] = "vbCyan";
		strArr0[6] = "vbGreen";
		strArr0[7] = "vbMagenta";
		strArr0[8] = "vbObjecterror";
		strArr0[9] = "vbRed";
		strArr0[10] = "vbWhite";
		strArr0[11] = "vbYellow";
		colorNames = strArr0;
		// colorValues must stay parallel to colorNames, since code 2009 decodes to entry 9 of this
		// array. Four entries repeat their own name, and vbGreen maps to Color.Lime.
		String[] strArr1 = new String[12];
		strArr1[0] = "System.Drawing.Color.Black";
		strArr1[1] = "System.Drawing.Color.Blue";
		strArr1[2] = "vbBoolean";
		strArr1[3] = "vbByte";
		strArr1[4] = "vbCritical";
		strArr1[5] = "System.Drawing.Color.Cyan";
		strArr1[6] = "System.Drawing.Color.Lime";
		strArr1[7] = "System.Drawing.Color.Magenta";
		strArr1[8] = "vbObjecterror";
		strArr1[9] = "System.Drawing.Color.Red";
		strArr1[10] = "System.Drawing.Color.White";
		strArr1[11] = "System.Drawing.Color.Yellow";
		colorValues = strArr1;
		String[] strArr2 = new String[9];
		strArr2[0] = "vbCr";
		strArr2[1] = "vbCrLf";
		strArr2[2] = "vbFormFeed";
		strArr2[3] = "vbLf";
		strArr2[4] = "vbNewLine";
		strArr2[5] = "vbNullChar";
		strArr2[6] = "vbNullString";
		strArr2[7] = "vbTab";
		strArr2[8] = "vbVerticalTab";
		stringConstants = strArr2;
	}

	public VbConstants()
	{
	}
}
