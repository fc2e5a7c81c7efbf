/*
 * Writes an HTML migration report for a directory of ASP pages to asp2aspx.htm under the log path.
 * WriteReport resets the shared static counters, opens the one static writer and writes the page
 * head and script. It then has BuildContext load all pages, and WriteFiles, WriteIssues and
 * displayTotalInfo fill the main table before CloseReport ends the document and posts a status
 * summary. Every helper writes through the shared writer and reads dirName, so helpers may only
 * run between WriteReport opening the file and CloseReport closing it. fileCount and notConverted
 * build up across the per-file rows and feed both the totals row and the status line.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;

public class ReportGenerator
{
  /// <summary>
  /// Full path of the scanned directory with no trailing backslash, set at the start of
  /// WriteReport; relativePath cuts it from the front of file names.
  /// </summary>
  static string dirName = null;
  /// <summary>
  /// Shared writer for the whole report; it is null outside a WriteReport call and after
  /// CloseReport.
  /// </summary>
  static StreamWriter sw = null;
  /// <summary>
  /// Row counter that numbers the rows and builds element ids such as file3 or issue3, which link
  /// an expander image to its collapsed detail row.
  /// </summary>
  static int fileCount = 0;
  /// <summary>
  /// Counts rows shown with the error image; totals report converted files as fileCount minus this.
  /// </summary>
  static int notConverted = 0;
  /// <summary>
  /// Running total of Imports counts added by displayAFileInfo and printed in the Summary row.
  /// </summary>
  public static int SubroutineCount = 0;
  /// <summary>
  /// Running total of each file's Position, added by displayAFileInfo and printed as the Lines
  /// total.
  /// </summary>
  public static int LineCount = 0;

  public ReportGenerator()
  {
  }

  public static  void  WriteReport( string filePath)
  {
    // These fields are static and outlive a call, so without this reset a second report would
    // continue the numbering and totals of the first.
    fileCount = 0;
    LineCount = 0;
    SubroutineCount = 0;
    sw = null;
    notConverted = 0;
    // The trailing backslash is trimmed so that relativePath() can cut this prefix and then drop
    // exactly one leading separator. For example, "C:\site\" becomes "C:\site".
    dirName = Path.GetFullPath(filePath);
    if (dirName.EndsWith("\\"))
    {
      dirName = dirName.Substring(0, dirName.Length - 1);
    }
    // The report always goes to this fixed name, so each run replaces the previous report.
    FileInfo file = new FileInfo(ConversionHelpers.LogPath + @"asp2aspx.htm");
    if (file.Exists)
    {
      file.Delete();
    }
    sw = file.CreateText();
    sw.WriteLine(@"<html><head><META HTTP-EQUIV=""Content-Type"" content=""text/html;"">");
    sw.WriteLine(@"<link rel=""stylesheet"" href=""style\service.css"">");
    sw.WriteLine(@"<title>ASP2ASPX Migration Report</title>");
    // on_off runs on every click in the body and toggles the class of the element whose id matches
    // the clicked element's child attribute between collapsed and expanded; turn swaps the plus
    // and minus images, so an expander and its detail row must share that id.
    sw.WriteLine(@"<script language=""javascript"">");
    sw.WriteLine(@"function on_off () {");
    sw.WriteLine(@"oMe = window.event.srcElement");
    sw.WriteLine(@"var child = document.all[event.srcElement.getAttribute(""child"",false)];");
    sw.WriteLine(@"if (null != child)");
    sw.WriteLine(@"child.className = child.className == ""collapsed"" ? ""expanded"" : ""collapsed"";");
    sw.WriteLine(@"}");



    sw.WriteLine(@"function turn() {");
    sw.WriteLine(@"uMe = window.event.srcElement;");
    sw.WriteLine(@"var check = uMe.src.toLowerCase();");
    sw.WriteLine(@"if (check.lastIndexOf(""plus.gif"") != -1)");
    sw.WriteLine(@"{");
    sw.WriteLine(@"uMe.src = ""style/minus.gif""");
    sw.WriteLine(@"}");
    sw.WriteLine(@"else");

    sw.WriteLine(@"{");
    sw.WriteLine(@"	uMe.src = ""style/plus.gif""");
    sw.WriteLine(@"}");
    sw.WriteLine(@"}");
    sw.WriteLine(@"</script>");
    sw.WriteLine(@"</head>");
    sw.WriteLine(@"<body topmargin=0 leftmargin=0 rightmargin=0 onclick=""on_off();"">");
    sw.WriteLine(@"<div class=""banner"">");
    sw.WriteLine(@"<br /><p class=""titlea"">&nbsp;Migration Report for " + dirName + @"&nbsp;</p><br />");
    sw.WriteLine(@"</div>");
    sw.WriteLine(@"<h2>This report shows you which ASP files can be converted successfully by ASP2ASPX. </h2><br>");
    sw.WriteLine(@"<h2><img src=""style/ok.gif"">: Converted.<br>");
    sw.WriteLine(@"<img src=""style/error.gif"">: Not Converted.</h2><br>");
    // Uses the local time with the default string format of the current culture.
    sw.WriteLine(@"<h2>Time:&nbsp;" + DateTime.Now + @"</h2>");
    sw.WriteLine(@"<h2>Details For Each ASP File:</h2>");
    // The main table has four columns; WriteFile, WriteIssues, WriteImportedAssemblies and
    // displayTotalInfo all add rows to it, so they must finish before the table is closed below.
    sw.WriteLine(@"<table class=""firsttable"" width=""90%"" border=1 >");
    sw.WriteLine(@"<tr class=""header"">");
    sw.WriteLine(@"<td nowrap width=""40%"">ASP FileName</td>");
    sw.WriteLine(@"<td nowrap width=""20%"">Errors</td>");
    sw.WriteLine(@"<td nowrap width=""20%"">Warnings</td>");
    sw.WriteLine(@"<td nowrap width=""20%"">Status</td>");
    sw.WriteLine(@"</tr>");
    // If loading or writing fails part way, the rows written so far are kept. The table, the tool
    // info and the closing tags are still written, the report is marked incomplete, and the status
    // line shows the error.
    Exception failure = null;
    try
    {
      // Loading runs before any rows are written, so WriteFiles reads BuildContext.Pages only
      // after it.
      BuildContext.LoadAllPages();
      WriteFiles();
      WriteIssues();
      displayTotalInfo();
    }
    catch (Exception ex)
    {
      failure = ex;
      sw.WriteLine("<tr><td colspan=4><b>Report incomplete: " + ex.Message + "</b></td></tr>");
    }
    sw.WriteLine(@"</table>");
    displayToolInfo();
    CloseReport();
    if (failure != null)
    {
      BuildContext.SetStatus("Report incomplete: " + failure.Message);
    }
  }

  /// <summary>
  /// Writes one italic paragraph with the OS and runtime versions followed by option tokens. A
  /// ProviderMode outside 0 to 3 adds no provider token, and each flag adds its own token. For
  /// example, C#, mode 1 and only EmbedClasses set give " to C#.NET ADOOLE  CODEBEHIND ".
  /// </summary>
  private static  void  displayToolInfo()
  {
    string value =@"<p><i>Os version: ";
    value += System.Environment.OSVersion.Version.ToString();
    value += "<br />.NET version: " + System.Environment.Version.ToString();
    value += "<br />Options: ";
    if (BuildContext.UseCSharp)

    {
      value += " to C#.NET ";
    }
    else
    {
      value += " to VB.NET ";
    }

    if (ConversionHelpers.ProviderMode == 0)
    {
      value += " ADODB ";
    }
    else if (ConversionHelpers.ProviderMode == 1)
    {
      value += "ADOOLE ";
    }
    else if (ConversionHelpers.ProviderMode == 2)
    {
      value += " ADOSQL ";
    }
    else if (ConversionHelpers.ProviderMode == 3)
    {
      value += " ADOOra ";
    }

    if (BuildContext.LicenseChecked)
    {
      value += " Embed ";
    }

    if (BuildContext.EmbedClasses)
    {
      value += " CODEBEHIND ";
    }

    if (BuildContext.UseMemoryStream)
    {
      value += " HTML2XHTML ";
    }

    value += "</p></i>";
    sw.WriteLine(value);
  }

  /// <summary>
  /// Adds an expandable Others Information row only when the global message list has entries. Its
  /// Errors cell holds the count of all messages, fatal or not, and each message is listed with its
  /// type, file, line and text. WriteImportedAssemblies is called in every case, even with no
  /// messages.
  /// </summary>
  public static  void  WriteIssues()
  {
    if (BuildContext.Messages != null && BuildContext.Messages.Count > 0)

    {
      sw.WriteLine("<tr>");
      sw.WriteLine("<td><IMG class=\"expandable\" height=11 onclick=turn() src=\"style/plus.gif\" width=9 child=\"global0\">&nbsp;<b>Others Information</b></td>");
      sw.WriteLine("<td>" + BuildContext.Messages.Count + "</td>");
      sw.WriteLine("</tr>");
      // The nested row uses the fixed id global0, which matches the child attribute of the
      // expander above.
      sw.WriteLine("<tr class=\"collapsed\" id=\"global0\"  bgcolor=\"#ffffff\"><td colspan=7>");
      sw.WriteLine("<table width=97% border=1 bordercolor=\"#dcdcdc\" class=\"issues\">");
      sw.WriteLine("<tr nowrap class=attrhdr>");
      sw.WriteLine("<td>#</td>");
      sw.WriteLine("<td>Type</td>");
      sw.WriteLine("<td>File</td>");
      sw.WriteLine("<td>Line No.</td>");
      sw.WriteLine("<td>Description</td>");
      sw.WriteLine("</tr>");
      ErrorInfo curMessage = null;
      for (int i = 0; i < BuildContext.Messages.Count; i++)
      {
        curMessage = (ErrorInfo)BuildContext.Messages[i];
        sw.WriteLine("<tr class=inc_con>");
        sw.WriteLine("<td  width=10>" + (i + 1) + "</td>");
        if (curMessage.IsFatal)
        {
          sw.WriteLine("<td>Error</td>");
        }
        else
        {
          sw.WriteLine("<td>Warning</td>");
        }
        sw.WriteLine("<td>" + curMessage.FileName + "</td>");
        // A line of 0 means no line is known, so the cell is left blank rather than showing 0.
        if (curMessage.Line == 0)
        {
          sw.WriteLine("<td></td>");
        }
        else
        {
          sw.WriteLine("<td>" + curMessage.Line + "</td>");
        }
        sw.WriteLine("<td>" + curMessage.error + "</td>");
        sw.WriteLine("</tr>");
      }
      sw.WriteLine("</table>");
      sw.WriteLine("</td>");
      sw.WriteLine("</tr>");
    }
    WriteImportedAssemblies();
  }

  /// <summary>
  /// Lists each reference by its ToString text, numbered from 1, under a header row holding the
  /// count; with no references nothing is written. BuildContext.References must not be null here,
  /// since Count is read directly.
  /// </summary>
  public static  void  WriteImportedAssemblies()
  {
    if (BuildContext.References.Count > 0)

    {
      sw.WriteLine("<tr class=\"header\">");
      sw.WriteLine("<td >Imported Assemblies</td>");
      sw.WriteLine("<td>" + BuildContext.References.Count + "</td>");
      sw.WriteLine("<td></td><td></td>");
      sw.WriteLine("</tr>");
      for (int j = 0; j < BuildContext.References.Count; j++)
      {
        sw.WriteLine(" <tr>");
        sw.WriteLine("<td colspan=4>" + (j + 1) + "&nbsp;&nbsp;");
        sw.WriteLine(BuildContext.References[j].ToString() + " </td>");
        sw.WriteLine("</tr>");
      }
    }
  }

  /// <summary>
  /// Writes a status row for every loaded page in list order, then displayECSStatistics appends
  /// rows for included files; fileCount keeps growing, so numbering runs on across both groups.
  /// </summary>
  public static  void  WriteFiles()
  {
    ArrayList records = BuildContext.Pages;
    for (int i = 0; i < records.Count; i++)

    {
      WriteFile((PageProcessor)records[i]);
    }
    displayECSStatistics();
  }

  /// <summary>
  /// Picks one of three row forms. If the source has entries, it writes an expandable row with
  /// error and warning counts, and the status is the error image and counted as not converted only
  /// when ErrorCount is above 0. With no entries, an upgraded page gets zeros and the ok image. Any
  /// other page is counted as not converted with blank counts. For example, a page with two
  /// warnings and no errors, then a page with no entries that was not upgraded, leave fileCount at
  /// 2 and notConverted at 1.
  /// </summary>
  public static  void  WriteFile(PageProcessor record)
  {
    ArrayList warningInfos = record.Source.GetEntries();
    string fileName = record.GetFilePath();
    record.HasErrors();
    // The counts come from the source's own counters and not from the entry list, so a row may
    // show entries while its status still depends only on ErrorCount.
    int errors = record.Source.ErrorCount;
    int warnings = record.Source.WarningCount;
    if (warningInfos.Count > 0)

    {
      fileCount++;
      sw.WriteLine(" <tr>");
      sw.WriteLine("<td> " + fileCount + "&nbsp;&nbsp;<IMG class=\"expandable\" height=11 onclick=turn() src=\"style/plus.gif\" width=9 child=\"file" + fileCount + "\">&nbsp;" + relativePath(fileName) + "</td>");
      sw.WriteLine(" <td >" + errors + "</td><td>" + warnings + "</td>");
      if (errors > 0)
      {
        sw.WriteLine(" <td><img src=\"style/error.gif\"></td>");
        notConverted++;
      }
      else
      {
        sw.WriteLine(" <td> <img src=\"style/ok.gif\"> </td>");
      }
      sw.WriteLine("</tr>");
      // The id file plus fileCount matches the child attribute of the expander written above,
      // which lets the script open this row.
      sw.WriteLine("<tr class=collapsed id=file" + fileCount + "  bgcolor=#ffffff><td colspan=4>");
      displayIssueHeader();
      ErrorInfo curInfo = null;
      for (int warningNo = 0; warningNo < warningInfos.Count; warningNo++)
      {
        curInfo = (ErrorInfo)warningInfos[warningNo];
        sw.WriteLine("<tr class=inc_con>");
        sw.WriteLine("<td>" + (warningNo + 1) + "</td>");
        if (curInfo.IsFatal)
        {
          sw.WriteLine("<td> Error</td>");
        }
        else
        {
          sw.WriteLine("<td> Warning</td>");
        }
        if (curInfo.Line == 0)
        {
          sw.WriteLine("<td></td>");
        }
        else
        {
          sw.WriteLine("<td>" + curInfo.Line + "</td>");
        }
        sw.WriteLine("<td>" + curInfo.error + "</td>");
        sw.WriteLine("</tr>");
      }
      // Closes the nested table that displayIssueHeader opened.
      sw.WriteLine("</table>");
      sw.WriteLine("</td>");
      sw.WriteLine("</tr>");
    }
    else if (record.IsUpgraded)
    {
      fileCount++;
      sw.WriteLine(" <tr>");
      sw.WriteLine("<td>" + fileCount + "&nbsp;&nbsp;<IMG src=\"style/minus.gif\" width=9>&nbsp;" + relativePath(fileName) + "</td>");
      sw.WriteLine(" <td >0</td><td>0</td>");
      sw.WriteLine(" <td><img src=\"style/ok.gif\"></td>");
      sw.WriteLine("</tr>");
    }
    else
    {
      fileCount++;
      notConverted++;
      sw.WriteLine(" <tr>");
      sw.WriteLine("<td>" + fileCount + "&nbsp;&nbsp;<IMG src=\"style/minus.gif\" width=9>&nbsp;" + relativePath(fileName) + "</td>");
      sw.WriteLine(" <td ></td><td></td>");
      sw.WriteLine(" <td><img src=\"style/error.gif\"></td>");
      sw.WriteLine("</tr>");
    }
    warningInfos.Clear();
    warningInfos = null;
  }

  /// <summary>
  /// Opens the nested four-column issue table and writes its header row; the caller writes the
  /// entry rows and closes the table.
  /// </summary>
  private static  void  displayIssueHeader()
  {
    sw.WriteLine("<table width=90% border=1 bordercolor=\"#dcdcdc\" class=issues>");
    sw.WriteLine("<tr nowrap class=\"attrhdr\">");
    sw.WriteLine("<td width=\"%10\" >#&nbsp;</td>");
    sw.WriteLine("<td width=\"%15\">Type</td>");
    sw.WriteLine("<td width=\"%10\" nowarp>Line No.</td>");
    sw.WriteLine("<td width=\"%60\">Description</td>");
    sw.WriteLine("</tr>");
  }

  /// <summary>
  /// Writes the seven-cell header for include rows inside the nested table that writeFileDetails
  /// left open.
  /// </summary>
  private static  void  displayIncludeHeader()
  {
    sw.WriteLine("<tr nowrap class=\"inc_hd\">");
    sw.WriteLine("<td></td>");
    sw.WriteLine("<td>Included File</td>");
    sw.WriteLine("<td>lines</td>");
    sw.WriteLine("<td>includes</td>");
    sw.WriteLine("<td>functions</td>");
    sw.WriteLine("<td>objects</td>");
    sw.WriteLine("<td>subroutines</td>");
    sw.WriteLine("</tr>");
  }

  /// <summary>
  /// Writes a second six-column table of file statistics. fileCount is reset to 0 here, so rows are
  /// renumbered from 1 and the Summary row counts only the pages and included files listed in this
  /// table.
  /// </summary>
  private static  void  displayFilesInfo()
  {
    sw.WriteLine("<br><h2>ASP files information:</h2><br>");
    sw.WriteLine("<table width=98% border=1 bordercolor=white class=firsttable>");
    sw.WriteLine("<tr  nowrap class=header>");
    sw.WriteLine("<td>ASP Files</td>");
    sw.WriteLine("<td>Lines</td>");
    sw.WriteLine("<td>Includes</td>");
    sw.WriteLine("<td>Functions</td>");
    sw.WriteLine("<td>Objects</td>");
    sw.WriteLine("<td>Subroutines</td>");
    sw.WriteLine("</tr>");
    fileCount = 0;
    ArrayList records = BuildContext.Pages;
    for (int i = 0; i < records.Count; i++)

    {
      displayAFileInfo((PageProcessor)records[i]);
    }
    displayIncludeRecords();
    displaySummary();
  }

  /// <summary>
  /// Writes the Summary row with the total lines, the number of registry entries, blank Functions
  /// and Objects cells and the subroutine total. When the registry has entries, a collapsed row
  /// lists each included file with its ReferenceCount. GetEntries is checked for null before each
  /// use.
  /// </summary>
  private static  void  displaySummary()
  {
    sw.WriteLine("<tr>");
    sw.WriteLine("<td><IMG class=\"expandable\" height=11 onclick=turn() src=\"style/plus.gif\" width=9 child=\"summary0\">&nbsp;<b>Summary(" + fileCount + "  files)</b></td>");
    sw.WriteLine("<td>" + LineCount + "</td>");
    if (DocumentRegistry.GetEntries() != null)
    {
      sw.WriteLine("<td>" + DocumentRegistry.GetEntries().Count + "</td>");
    }
    else
    {
      sw.WriteLine("<td>" + 0 + "</td>");
    }
    sw.WriteLine("<td></td>");
    sw.WriteLine("<td></td>");
    sw.WriteLine("<td>" + SubroutineCount + "</td>");
    sw.WriteLine("</tr>");
    if (DocumentRegistry.GetEntries() != null && DocumentRegistry.GetEntries().Count > 0)
    {
      sw.WriteLine("<tr class=collapsed id=\"summary0\"  bgcolor=\"#ffffff\"><td colspan=7>");
      sw.WriteLine("<table width=97% border=1 bordercolor=\"#dcdcdc\" class=issues>");
      sw.WriteLine("<tr class=attrhdr><td></td><td width=\"50%\">Included Files</td><td>Included Times</td></tr>");
      PageProcessor curRecord = null;
      foreach (SourceFile includeFile in DocumentRegistry.GetEntries())
      {
        curRecord = includeFile.EnsureTarget();
        sw.WriteLine("<tr class=inc_con nowrap><td></td>");
        sw.WriteLine("<td>" + relativePath(curRecord.GetFilePath()) + "</td>");
        sw.WriteLine("<td>" + includeFile.ReferenceCount + "</td></tr>");
      }
      sw.WriteLine("</table>");
      sw.WriteLine("</td></tr>");
    }
  }

  /// <summary>
  /// Adds one statistics row per registry entry under an Included Files header, so included files
  /// also add to fileCount, LineCount and SubroutineCount.
  /// </summary>
  private static  void  displayIncludeRecords()
  {
    if (DocumentRegistry.GetEntries() != null && DocumentRegistry.GetEntries().Count > 0)

    {
      sw.WriteLine("<tr class=header>");
      sw.WriteLine("<td><b>Included Files</b></td>");
      sw.WriteLine("<td></td><td></td><td></td>");
      sw.WriteLine("</tr>");
      foreach (SourceFile includeFile in DocumentRegistry.GetEntries())
      {
        displayAFileInfo(includeFile.EnsureTarget());
      }
    }
  }

  /// <summary>
  /// Writes one statistics row and adds the file's Imports count to SubroutineCount and its
  /// Position to LineCount. For example, Position 120 and 3 imports add 120 lines and 3
  /// subroutines. Cells follow the header order: lines, child node count, then the Includes,
  /// References and Imports counts. The detail row is written only when one of these counts is
  /// non-zero.
  /// </summary>
  private static  void  displayAFileInfo(PageProcessor aRecord)
  {
    CompileUnit fileInfo = aRecord.Source;
    ArrayList includedRds = aRecord.ChildNodes;
    int includedCount = 0;
    // This is incremented before the row is written, so the issue id in this row and in
    // writeFileDetails share the same number.
    fileCount++;
    if (includedRds != null)
    {
      includedCount = includedRds.Count;
    }
    SubroutineCount += fileInfo.Imports.Count;
    LineCount += fileInfo.Position;
    sw.WriteLine("<tr>");
    sw.WriteLine("<td><IMG class=\"expandable\" height=11 onclick=turn() src=\"style/plus.gif\" width=9 child=\"issue" + fileCount + "\">&nbsp;" + relativePath(fileInfo.Name) + "</td>");
    sw.WriteLine("<td>" + fileInfo.Position + "</td>");
    sw.WriteLine("<td>" + includedCount + "</td>");
    sw.WriteLine("<td>" + fileInfo.Includes.Count + "</td>");
    sw.WriteLine("<td>" + fileInfo.References.Count + "</td>");
    sw.WriteLine("<td>" + fileInfo.Imports.Count + "</td>");
    sw.WriteLine("</tr>");
    if (includedCount > 0 || fileInfo.Includes.Count > 0 || fileInfo.References.Count > 0 || fileInfo.Imports.Count > 0)
    {
      writeFileDetails(fileInfo);
      if (includedCount > 0)
      {
        displayIncludeHeader();
        for (int i = 0; i < includedCount; i++)
        {
          // Null entries in ChildNodes are skipped and get no row.
          if (includedRds[i] != null)
          {
            displayIncludeFileInfo(((SourceFile)includedRds[i]).EnsureTarget());
          }
        }
      }
      // Closes the nested table and row opened by writeFileDetails.
      sw.WriteLine("</table>");
      sw.WriteLine("</td></tr>");
    }
  }

  /// <summary>
  /// Writes one include row with the same count columns as displayAFileInfo but without changing
  /// any total; a null record writes nothing.
  /// </summary>
  private static  void  displayIncludeFileInfo(PageProcessor fileRec)
  {
    if (fileRec == null)
    {
      return;
    }
    CompileUnit fileInfo = fileRec.Source;
    sw.WriteLine("<tr class=inc_con>");
    sw.WriteLine("<td></td>");
    sw.WriteLine("<td>" + relativePath(fileInfo.Name) + "</td>");
    sw.WriteLine("<td>" + fileInfo.Position + "</td>");
    // A null ChildNodes list is shown as 0 includes.
    if (fileRec.ChildNodes != null)
    {
      sw.WriteLine("<td>" + fileRec.ChildNodes.Count + "</td>");
    }
    else
    {
      sw.WriteLine("<td>" + 0 + "</td>");
    }
    sw.WriteLine("<td>" + fileInfo.Includes.Count + "</td>");
    sw.WriteLine("<td>" + fileInfo.References.Count + "</td>");
    sw.WriteLine("<td>" + fileInfo.Imports.Count + "</td>");
    sw.WriteLine("</tr>");
  }

  private static  void  displayECSRecords()
  {
  }
  /// <summary>
  /// Opens the collapsed detail row whose id matches the expander of the row just written, then
  /// writes the Includes, References and Imports items as three bullet lists side by side. The
  /// nested table is left open for displayAFileInfo to add include rows and close.
  /// </summary>
  private static  void  writeFileDetails(CompileUnit fileInfo)
  {
    sw.WriteLine("<tr class=\"collapsed\" id=\"issue" + fileCount + "\"  bgcolor=\"#ffffff\"><td colspan=7>");
    sw.WriteLine("<table width=97% border=1 bordercolor=\"#dcdcdc\" class=issues>");
    // When only child nodes exist and all three lists are empty, the list row is skipped and the
    // table holds just the include rows.
    if (fileInfo.Includes.Count != 0 || fileInfo.References.Count != 0 || fileInfo.Imports.Count != 0)
    {
      sw.WriteLine("<tr class=attrhdr><td ></td><td colspan=2>functions</td><td colspan=2>objects</td><td colspan=2>subroutines</td></tr>");
      sw.WriteLine("<tr   class=inc_con nowrap><td></td><td colspan=2>");
      sw.WriteLine("<ul>");
      for (int i = 0; i < fileInfo.Includes.Count; i++)
      {
        sw.WriteLine("<li>" + fileInfo.Includes[i].ToString() + "</li>");
      }
      sw.WriteLine("</ul>");
      sw.WriteLine("</td><td colspan=2>");
      sw.WriteLine("<ul>");
      for (int i = 0; i < fileInfo.References.Count; i++)
      {
        sw.WriteLine("<li>" + fileInfo.References[i].ToString() + "</li>");
      }
      sw.WriteLine("</ul>");
      sw.WriteLine("</td><td colspan=2>");
      sw.WriteLine("<ul>");
      for (int i = 0; i < fileInfo.Imports.Count; i++)
      {
        sw.WriteLine("<li>" + fileInfo.Imports[i].ToString() + "</li>");
      }
      sw.WriteLine("</ul>");
      sw.WriteLine("</td></tr>");
    }
  }

  /// <summary>
  /// Writes the closing tags and closes the writer. If any of that throws, it tries to close again
  /// and drops the writer, ignoring further errors, so the status line is still posted. For
  /// example, 5 files with 2 not converted give "Upgraded: 3  Not Upgraded: 2".
  /// </summary>
  public static  void  CloseReport()
  {
    try
    {
      sw.WriteLine("</body>");
      sw.WriteLine("</html>");
      sw.Close();
      sw = null;
    }
    catch
    {
      try
      {
        if (sw != null)

        {
          sw.Close();
        }
        sw = null;
      }
      catch
      {
      }
    }

    BuildContext.SetStatus("File(s): " + fileCount + "   Upgraded: " + (fileCount - notConverted) + "  Not Upgraded: " + notConverted);
  }

  /// <summary>
  /// Uses WriteFile for each registry entry, so included files get conversion status rows and count
  /// toward the converted and not converted totals.
  /// </summary>
  private static  void  displayECSStatistics()
  {
    if (DocumentRegistry.GetEntries() != null && DocumentRegistry.GetEntries().Count > 0)

    {
      sw.WriteLine("<tr class=header>");
      sw.WriteLine("<td ><b>Included Files</b></td>");
      sw.WriteLine("<td></td><td></td><td></td>");
      sw.WriteLine("</tr>");
      foreach (SourceFile includeFile in DocumentRegistry.GetEntries())
      {
        WriteFile(includeFile.EnsureTarget());
      }
    }
  }

  /// <summary>
  /// Writes the totals row from the same counters CloseReport uses, then a right-aligned row
  /// pointing to help for ASP2ASPX issues.
  /// </summary>
  private static  void  displayTotalInfo()
  {
    sw.WriteLine("<tr class=header>");
    sw.WriteLine("<td colspan=4><b>Total File(s): " + fileCount + "&nbsp;&nbsp;&nbsp;&nbsp; ");
    sw.WriteLine("Converted: " + (fileCount - notConverted) + "&nbsp;&nbsp;&nbsp;&nbsp;");
    sw.WriteLine("Not converted: " + notConverted + "</b></td>");

    sw.WriteLine("</tr>");
    sw.WriteLine("<tr><td colspan=4 align=\"right\">");
    string errorLink = @"<br /><a href=""http://www.help.example/asp2aspx/vbhtml/asp2aspxerrors.htm"">Click here for help with ASP2ASPX issues</a>&nbsp;<br />&nbsp;";
    sw.WriteLine(errorLink);
    sw.WriteLine("</td></tr>");
  }

  /// <summary>
  /// Cuts dirName from the front of a path, ignoring case, then drops one leading slash or
  /// backslash. For example, dirName "C:\site" and "C:\Site\a\b.asp" give "a\b.asp". Null gives an
  /// empty string, and a path equal to dirName is returned whole.
  /// </summary>
  private static  string relativePath(string str)
  {
    if (str == null)
    {
      return "";
    }
    if (str.ToLower().Equals(dirName.ToLower()))
    {
      return str;
    }
    if (str.ToLower().StartsWith(dirName.ToLower()))

    {
      str = str.Substring(dirName.Length);
    }
    // This also runs for paths that do not start with dirName, so those lose only a leading
    // separator.
    if (str.StartsWith(@"\") || str.StartsWith("/"))
    {
      return str.Substring(1);
    }
    return str;
  }
}
