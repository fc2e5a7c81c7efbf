/*
 * Static flags for edition-dependent UI: two that are always true, and three edition tests passed
 * straight through to LicenseState.
 */
using System.Windows.Forms;

public class EditionChecks
{
	public static bool AlwaysEnabled
	{
		get
		{
			return true;
		}
	}

	public static bool AlwaysVisible
	{
		get
		{
			return true;
		}
	}

	public static bool IsStandardEdition
	{
		get
		{
			return LicenseState.IsStandardEdition;
		}
	}

	public static bool IsProfessionalEdition
	{
		get
		{
			return LicenseState.IsProfessionalEdition;
		}
	}

	public static bool IsEnterpriseEdition
	{
		get
		{
			return LicenseState.IsEnterpriseEdition;
		}
	}

	/// <summary>
	/// Marks the form as the evaluation edition in its title and right status panel, then runs the
	/// trial routines against it.
	/// </summary>
	public static void ApplyEditionTitle(MainForm form)
	{
		form.StatusPanelRight.Text = "Eval";
		form.Text = "ASP2ASPX Evaluation Edition";
		TrialLicense.A();
		TrialLicense.CheckTrial(form);
	}
}
