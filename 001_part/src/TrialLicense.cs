/*
 * Checks a trial record on disk and sets up the main form to match. A() must run first to set the
 * record path, because a null path makes CheckTrial throw into its catch and report expiry.
 * CheckTrial reads the install day and last-run day, shows the days used and a stored date in the
 * status panels, and moves the stored last-run day forward. TrialState is 100 only while the trial
 * holds and 1000 otherwise. PageProcessor.DebugMode follows the same result.
 */
using System;
using System.IO;
using System.Windows.Forms;

public class TrialLicense
{
	private static string licenseFilePath = null;
	public static int TrialState = 100;

	public TrialLicense()
	{
	}

	/// <summary>
	/// Points CheckTrial at the trial record in the machine-wide application data folder. It creates
	/// no record: without one, CheckTrial reports the trial as expired.
	/// </summary>
	public static void A()
	{
		licenseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "asp2aspx.dat");
	}

	public static bool CheckTrial(MainForm form)
	{
		try
		{
			TrialState = 100;
			FileInfo fs = new FileInfo(licenseFilePath);
			// Clears attributes so a read-only flag cannot block the write-back further down.
			fs.Attributes = 0;
			if (File.Exists(licenseFilePath))
			{
				long lenFile = fs.Length;
				if (lenFile == 0L)
				{
					TrialState = 1000;
				}
				else
				{
					BinaryReader aw = new BinaryReader(fs.OpenRead());
					aw.ReadInt32();
					int numDaysInstallDate = aw.ReadInt32();
					// Both day counts are OLE Automation day numbers, so numDaysUse counts whole
					// days since install; install 45000 and today 45010 give 10.
					int numDaystoday = (int)System.DateTime.Today.ToOADate();
					int numDaysUse = numDaystoday - numDaysInstallDate;
					aw.ReadInt32();
					aw.ReadInt32();
					int year = aw.ReadInt32();
					int month = aw.ReadInt32();
					int day = aw.ReadInt32();
					int numLastDay = aw.ReadInt32();
					// A today earlier than the stored last-run day ends the trial, as does use
					// past 30 days or before the install day.
					if (numDaystoday < numLastDay)
					{
						TrialState = 1000;
					}
					else if (numDaysUse > 30 || numDaysUse < 0)
					{
						TrialState = 1000;
					}
					else
					{
						// The install day itself is shown as one day used.
						if (numDaysUse == 0)
						{
							numDaysUse = 1;
						}
						form.StatusPanelMiddle.Text = " Used: " + numDaysUse.ToString() + " days";
					}
					// The stored year, month and day are shown whether or not the trial has ended.
					form.StatusPanelLeft.Text = " " + year.ToString() + "-" + month.ToString() + "-" + day.ToString();
					aw.Close();
					fs = null;
					if (numDaystoday > numLastDay)
					{
						fs = new FileInfo(licenseFilePath);
						BinaryWriter bw = new BinaryWriter(fs.Open(FileMode.Open, FileAccess.Write, FileShare.Write));
						// The last-run day is the final four bytes of the record and is
						// overwritten in place.
						int po = (int)lenFile - 4;
						bw.Seek(po, SeekOrigin.Begin);
						bw.Write(numDaystoday);
						bw.Flush();
						bw.Close();
					}
				}
			}
			else
			{
				TrialState = 1000;
			}
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
			TrialState = 1000;
		}
		if (TrialState != 100)
		{
			form.StatusPanelRight.Text = " Expired";
			form.FileConvertItem.Visible = false;
			form.ConvertItem.Visible = false;
			form.IisConvertItem.Visible = false;
			PageProcessor.DebugMode = false;
		}
		else
		{
			PageProcessor.DebugMode = true;
		}
		return TrialState == 100;
	}
}
