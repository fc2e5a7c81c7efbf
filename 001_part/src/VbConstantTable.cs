/*
 * Finds VB constant names in three sorted tables, ignoring case, and encodes a hit as one number
 * whose thousands part names the table. That part is 1000 for general constants, 2000 for colour
 * names and 3000 for string constants. GetConstantText and GetConstantType decode the number into
 * replacement text and a type. Text that refers to the Constants class also gets a
 * Microsoft.VisualBasic import.
 */
using System;
using System.Reflection;
using System.Resources;


//ASP2ASPX
public class VbConstantTable
{
	static ReflectionLookup visualBasicConstants;

	static String[] constantNames;
	static String[] colorNames;
	static String[] colorValues;
	static String[] stringNames;

	/// <summary>
	/// Binary search on lower-cased strings, so each array must be sorted in that order or names
	/// can be missed; it returns -1 when a name is absent. For vbCrLf in stringNames it probes
	/// vbNewLine at 4, then finds vbCrLf at 1.
	/// </summary>
	static int BinarySearch( String name, String[] collection )
	{
		int lowerBound = 0;
		int upperBound = 0;
		int index = 0;

		upperBound = collection . Length - 1;
		while ( upperBound >= lowerBound )
		{

			index = ( upperBound + lowerBound ) / 2;
			int iCompareResult = name.ToLower() . CompareTo ( collection[ index ].ToLower() );
			if ( iCompareResult == 0 )
			{
				return index;
			}
			else if ( iCompareResult > 0 )
			{
				lowerBound = index + 1;
			}
			else if ( iCompareResult < 0 )
			{
				upperBound = index - 1;
			}

		}

		return -1;
	}


	/// <summary>
	/// Tables are tried in order, so a name found in more than one comes from the first. Each table
	/// must hold fewer than 1000 names to keep the ranges apart. vbCrLf gives 3000 + 1 = 3001.
	/// </summary>
	public static int FindConstantIndex( String name )
	{
		int index = BinarySearch( name, constantNames );
		if ( index != -1 )
		{
			return 1000 + index ;
		}

		index = BinarySearch( name, colorNames );
		if ( index != -1 )
		{
			return 2000 + index ;
		}

		index = BinarySearch( name, stringNames );
		if ( index != -1 )
		{
			return 3000 + index ;
		}

		return -1;
	}

	public static String GetConstantText( int index )
	{
		String var = GetRawConstant( index );
		// Names starting with vb are written as members of the Constants class, using the
		// reflected field's spelling when FindField finds one. Other text, such as
		// System.Drawing.Color.Red, is returned as is.
		if ( var.StartsWith("vb") )
		{
			BuildContext.CurrentPage.AddIdentifier( "Microsoft.VisualBasic" );
			FieldInfo field = visualBasicConstants.FindField( var );
			if ( field == null )
			{
				return "Constants." + var;
			}
			else
			{
				return "Constants." + field.Name;
			}
		}
		else
		{
			return var;
		}
	}

	/// <summary>
	/// Subtracts the range base and reads the matching array. Strings return their name, colours
	/// their mapped value, and general constants their name unless one of the cases below applies;
	/// an index below 1000 gives null.
	/// </summary>
	private static String GetRawConstant( int index )
	{
		if ( index >= 3000 )
		{
			index -= 3000;
			return stringNames[ index ];
		}

		if ( index >= 2000 )
		{
			index -= 2000;
			return colorValues [ index ];
		}

		if ( index >= 1000 )
		{
			index -= 1000;
			// Case-sensitive Equals against the stored spelling; a match returns the fixed text in
			// place of the name.
			if ( constantNames[index].Equals( "vbDataobject" ) )
			{
				return "13";
			}
			else if ( constantNames[index].Equals( "vbError" ) )
			{
				return "10";
			}
			else if ( constantNames[index].Equals( "vbDefaultbutton4" ) )
			{
				return "768";
			}
			else if ( constantNames[index].Equals( "vbUsesystem" ) )
			{
				return "vbUsesystemdayofweek";
			}

			return constantNames[ index ];
		}

		return null;
	}

	/// <summary>
	/// Only the range matters: 3000 and up is string, 1000 to 2999 is Int32, and anything lower
	/// gets the default mapping.
	/// </summary>
	public static TypeReference GetConstantType( int index )
	{
		if ( index >= 3000 )
		{
			index -= 3000;
			return TypeMappings.StringMapping ;
		}

		if ( index >= 2000 )
		{
			index -= 2000;
			return TypeMappings.Int32Mapping ;
		}

		if ( index >= 1000 )
		{
			index -= 1000;
			return TypeMappings.Int32Mapping ;
		}

		return TypeMappings.DefaultMapping ;
	}



	static VbConstantTable()
	{
		visualBasicConstants = TypeLibraryLoader.LookupType("Microsoft.VisualBasic.Constants");

		constantNames = new String[] {
			"vbAbort",
			"vbAbortretryignore",
			"vbApplicationmodal",
			"vbArray",
			"vbBinarycompare",
			"vbCancel",
			"vbCurrency",
			"vbDataobject",
			"vbDate",
			"vbDecimal",
			"vbDefaultbutton1",
			"vbDefaultbutton2",
			"vbDefaultbutton3",
			"vbDefaultbutton4",
			"vbDouble",
			"vbEmpty",
			"vbError",
			"vbExclamation",
			"vbFirstfourdays",
			"vbFirstfullweek",
			"vbFirstjan1",
			"vbFriday",
			"vbGeneralDate",
			"vbIgnore",
			"vbInformation",
			"vbInteger",
			"vbLong",
			"vbLongDate",
			"vbLongTime",
			"vbMonday",
			"vbNull",
			"vbObject",
			"vbOK",
			"vbOKCancel",
			"vbOKOnly",
			"vbQuestion",
			"vbRetry",
			"vbRetryCancel",
			"vbSaturday",
			"vbShortDate",
			"vbShortTime",
			"vbSingle",
			"vbString",
			"vbSunday",
			"vbSystemModal",
			"vbTextCompare",
			"vbThursday",
			"vbTuesday",
			"vbUseSystem",
			"vbUseSystemDayOfWeek",
			"vbVariant",
			"vbWednesday",
			"vbYes",
			"vbYesno",
			"vbYesnocancel",
		};

		colorNames = new String[] {
			"vbBlack",
			"vbBlue",
			"vbBoolean",
			"vbByte",
			"vbCritical",
			"vbCyan",
			"vbGreen",
			"vbMagenta",
			"vbObjecterror",
			"vbRed",
			"vbWhite",
			"vbYellow",
		};

		// Parallel to colorNames by index. Entries that are not colours keep their vb name, so
		// GetConstantText sends them through the Constants path.
		colorValues = new String[] {
			"System.Drawing.Color.Black",
			"System.Drawing.Color.Blue",
			"vbBoolean",
			"vbByte",
			"vbCritical",
			"System.Drawing.Color.Cyan",
			"System.Drawing.Color.Lime",
			"System.Drawing.Color.Magenta",
			"vbObjecterror",
			"System.Drawing.Color.Red",
			"System.Drawing.Color.White",
			"System.Drawing.Color.Yellow",
		};

		stringNames = new String[] {
			"vbCr",
			"vbCrLf",
			"vbFormFeed",
			"vbLf",
			"vbNewLine",
			"vbNullChar",
			"vbNullString",
			"vbTab",
			"vbVerticalTab",
		};

	}


}
