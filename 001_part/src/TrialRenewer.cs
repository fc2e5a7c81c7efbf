/*
 * Reads a trial record and rewrites its last integer as a state flag. RefreshTrial builds a rough
 * day number as year*365 + month*31 + day and subtracts the stored install value. LicenseState
 * becomes 100 only when the stored flag is already 100 and that difference lies from -100 to 0.
 * IsTrialValid reports the state.
 */
using System;
using System.IO;

public class TrialRenewer
{
	private static string trialFilePath = null;

	public static int LicenseState = 100;

	public TrialRenewer()
	{
	}

	public static void RefreshTrial()
	{
		try
		{
			LicenseState = 100;
			FileInfo fs = new FileInfo(trialFilePath);
			fs.Attributes = 0;
			if (File.Exists(trialFilePath))
			{
				long lenFile = fs.Length;
				if (lenFile == 0L)
				{
					LicenseState = 1000;
				}
				else
				{
					BinaryReader aw = new BinaryReader(fs.OpenRead());
					aw.ReadInt32();
					int numDaysInstallDate = aw.ReadInt32();
					int year = System.DateTime.Today.Year;
					int month = System.DateTime.Today.Month;
					int day = System.DateTime.Today.Day;
					// For example, year 10, month 2, day 3 gives 3650 + 62 + 3 = 3715.
					int num = year * 365 + month * 31 + day;
					int numDaysCurrentDate = num - numDaysInstallDate;
					aw.ReadInt32();
					aw.ReadInt32();
					aw.ReadInt32();
					aw.ReadInt32();
					aw.ReadInt32();
					aw.ReadInt32();
					int numFlag = aw.ReadInt32();
					if (numFlag == 100 && numDaysCurrentDate <= 0 && numDaysCurrentDate >= -100)
					{
						LicenseState = 100;
					}
					else
					{
						LicenseState = 1000;
					}
					aw.Close();
					// The new state replaces the last four bytes only when it differs from the
					// stored flag.
					if (numFlag != LicenseState)
					{
						fs = new FileInfo(trialFilePath);
						BinaryWriter bw = new BinaryWriter(fs.Open(FileMode.Open, FileAccess.Write, FileShare.Write));
						bw.Seek(-4, SeekOrigin.End);
						bw.Write(LicenseState);
						bw.Close();
					}
				}
			}
			else
			{
				LicenseState = 1000;
			}
		}
		catch
		{
			LicenseState = 1000;
		}
	}

	public static bool IsTrialValid()
	{
		return LicenseState == 100;
	}
}
