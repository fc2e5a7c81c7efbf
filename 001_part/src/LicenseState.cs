/*
 * Holds the product's license details as static state, loaded once from a key file by the static
 * constructor on first use of the class. The key's Name=Value lines fill the product name and
 * display strings. A CompareResult status drives IsLicensed, LicenseText and LicenseErrorMessage;
 * it is set from outside through LicenseStatus, or to After when reading fails. The edition flags
 * compare the loaded product name with the three full edition names.
 */
using System.IO;

public partial class LicenseState
{
	public const string StandardEditionName = "ASP2ASPX Standard Edition";

	public const string ProfessionalEditionName = "ASP2ASPX Professional Edition";

	public const string EnterpriseEditionName = "ASP2ASPX Enterprise Edition";

	private static string productName = "ASP2ASPX";

	private static string title = "";

	private static string subtitle = "";

	private static string description = "";

	private static string copyright = "";

	private static string vendor = "";

	private static string support = "";

	/// <summary>
	/// Starts at Before, which LicenseErrorMessage reports as a missing key; only Same counts as
	/// licensed.
	/// </summary>
	private static CompareResult licenseStatus = CompareResult.Before;

	public static bool licenseChecked = false;

	public static string ProductName
	{
		get
		{
			return LicenseState.productName;
		}
	}

	public static string Title
	{
		get
		{
			return LicenseState.title;
		}
	}

	public static string Support
	{
		get
		{
			return LicenseState.support;
		}
	}

	public static string Vendor
	{
		get
		{
			return LicenseState.vendor;
		}
	}

	public static string Description
	{
		get
		{
			return LicenseState.description;
		}
	}

	public static string Subtitle
	{
		get
		{
			return LicenseState.subtitle;
		}
	}

	public static string Copyright
	{
		get
		{
			return LicenseState.copyright;
		}
	}

	public static bool IsLicensed
	{
		get
		{
			return LicenseState.licenseStatus == CompareResult.Same;
		}
	}

	public static CompareResult LicenseStatus
	{
		set
		{
			LicenseState.licenseStatus = value;
		}
	}

	public static void ReloadLicense()
	{
	}

	public static bool IsLicenseChecked
	{
		get
		{
			return LicenseState.licenseChecked;
		}
	}

	/// <summary>
	/// The default product name carries no edition suffix, so all three edition tests are false
	/// until a key file supplies one of the full names, matched exactly and case-sensitively.
	/// </summary>
	public static bool IsStandardEdition
	{
		get
		{
			return LicenseState.productName == "ASP2ASPX Standard Edition";
		}
	}

	public static bool IsProfessionalEdition
	{
		get
		{
			return LicenseState.productName == "ASP2ASPX Professional Edition";
		}
	}

	public static bool IsEnterpriseEdition
	{
		get
		{
			return LicenseState.productName == "ASP2ASPX Enterprise Edition";
		}
	}

	public static string LicenseText
	{
		get
		{
			string result;
			if (LicenseState.IsLicensed)
			{
				result = "Licensed";
			}
			else
			{
				result = "Unlicensed";
			}
			return result;
		}
	}

	public static string LicenseErrorMessage
	{
		get
		{
			string result;
			// Before is also the starting status, so an absent key file yields the not-found text;
			// Same and any other status fall through to the generic message.
			if (LicenseState.licenseStatus == CompareResult.After)
			{
				result = "Invalid license key";
			}
			else
			{
				if (LicenseState.licenseStatus == CompareResult.Before)
				{
					result = "Not found the license key";
				}
				else
				{
					result = "License Error";
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Reads the key file "license.key" in ConversionHelpers.KeyPath, one "Name=Value" line for each
	/// of Product, Title, Subtitle, Description, Copyright, Vendor and Support, then has the key
	/// checked. Without the file the status stays Before; an unreadable key gives After.
	/// </summary>
	private static void LoadLicense()
	{
		string keyFile = ConversionHelpers.KeyPath + "license.key";
		if (!File.Exists(keyFile))
		{
			return;
		}
		try
		{
			StreamReader reader = new StreamReader(keyFile);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				// Lines with no '=' or with '=' first are skipped, names not listed below are
				// ignored, and a repeated name keeps its last value; "Title = My Tool " sets title
				// to "My Tool".
				int pos = line.IndexOf('=');
				if (pos <= 0)
				{
					continue;
				}
				string value = line.Substring(pos + 1).Trim();
				switch (line.Substring(0, pos).Trim())
				{
					case "Product":
						LicenseState.productName = value;
						break;
					case "Title":
						LicenseState.title = value;
						break;
					case "Subtitle":
						LicenseState.subtitle = value;
						break;
					case "Description":
						LicenseState.description = value;
						break;
					case "Copyright":
						LicenseState.copyright = value;
						break;
					case "Vendor":
						LicenseState.vendor = value;
						break;
					case "Support":
						LicenseState.support = value;
						break;
				}
			}
			reader.Close();
			// Reached only after every line has been read; a throw while reading or in BuildKeys
			// sets After, but fields assigned before the throw keep their values.
			LicenseState.licenseChecked = true;
			ConversionSettings.BuildKeys();
		}
		catch
		{
			LicenseState.licenseStatus = CompareResult.After;
		}
	}

	static LicenseState()
	{
		LoadLicense();
	}

	public LicenseState()
	{
	}
}
