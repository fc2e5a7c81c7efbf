using System;
using System.Collections;
using Microsoft.Win32;
using System.Windows.Forms;

public class ConversionSettings
{
	#region static fields

	private const string VbToVbTag = "ASP2ASPX_VB2VB";
	private const string VbToCsTag = "ASP2ASPX_VB2CS";

	public static string KeyPrefix;
	public static string KeySuffix;
	public static string ModeTag;
	private static ArrayList revokedKeys;
	#endregion

	#region interface methods
	public static void BuildKeys()
	{
		if (!LicenseState.IsLicenseChecked)
			return;

		string copyright = LicenseState.Copyright;

		KeyPrefix = "";
		KeySuffix = "";
		int j = 0;

		for(int i = 0; i < 4; i++)
		{
			KeyPrefix += copyright[j++];
			j++;
			KeySuffix += copyright[j++];
		}

		// Professional is tested first, so it wins if both edition flags are set.
		if (LicenseState.IsProfessionalEdition)
		{
			ModeTag = ConversionSettings.VbToCsTag;
		}
		else if (LicenseState.IsEnterpriseEdition)
		{
			ModeTag = ConversionSettings.DefaultTag;
		}
		else
		{
			ModeTag = ConversionSettings.VbToVbTag;
		}

		// Must run after the keys and ModeTag are set, because the hashed text is built from them.
		Md5Hasher.ValidateProduct();
	}

	public static bool IsValidKey
	{
		get
		{
			// revokedKeys starts empty in the static constructor and is not filled in this class.
			return (revokedKeys != null && revokedKeys.Contains(KeySuffix));
		}
	}
	#endregion

	#region Fields
	public CompareResult State = CompareResult.Before;
	private const string DefaultTag = "ASP2ASPX";
	#endregion

	#region constructor
	static ConversionSettings()
	{
		KeyPrefix = "";
		KeySuffix = "";
		ModeTag = ConversionSettings.DefaultTag;
		revokedKeys = new ArrayList();
	}

	public ConversionSettings() {}
	#endregion
}
