/*
 * Converts the shared grammar sample once per target language and checks that constructs.aspx
 * holds one expected line per construct. Convert copies the sample afresh on every call, so the
 * two tests never share output. On the VB side the expected lines show CDbl and CInt wrapped
 * around mixed operands. On the C# side they show Select Case as an if chain, Loop Until as a
 * negated do-while test, Erase as a null assignment and On Error as a comment.
 */
using System.IO;
using Xunit;

/// <summary>
/// The VBScript constructs that the parse tables (001_part/grammar) must carry through all five
/// passes of each converter.
/// </summary>
public class GrammarTests
{
	static string Convert(bool csharp)
	{
		string output = ConvertRun.Run(ConvertRun.Sample("grammar"), csharp: csharp);
		return File.ReadAllText(Path.Combine(output, "constructs.aspx"));
	}

	[Fact]
	public void ConstructsConvertToVisualBasic()
	{
		string page = Convert(false);
		foreach (string line in new[] { "Const LIMIT As Integer = 3", "Dim d As pellatia.scripting.Dictionary",
			"Case 1 ,2", "Case Else", "End Select", "Do While total < LIMIT", "Loop Until total = 0", "End While",
			"word = word & \"!\"", "For Each item In list", "Exit For", "For i = 10 To 0 Step - 2", "total = total + i Mod 3",
			"If i <= CDbl(total) Then", ".Add(\"k\", word)", "End With", "Erase list", "On Error Resume Next", "Randomize()",
			"CInt((CDbl(total) ^ 2)) \\ 2 + Len(word) - CInt(Not true) Or CInt(false And (i <> 1)) Xor CInt((i >= 2))",
			"Response.Write(\"<p>\" & (total - 5) * 2 & (Not d Is Nothing) & \"</p>\")", "CDbl(LIMIT) - (i - CDbl(total))" })
			Assert.Contains(line, page);
	}

	[Fact]
	public void ConstructsConvertToCSharp()
	{
		string page = Convert(true);
		// For Each gets a generated loop variable, __each1, and Step -2 turns the loop test into
		// >= with a += -2 step.
		foreach (string line in new[] { "const int LIMIT = 3;", "object[] list = null;",
			"if (LIMIT == 1 || LIMIT == 2)", "while(total < LIMIT)", "} while(!(total == 0));", "word = word + \"!\";",
			"foreach(object __each1 in list)", "break;", "for(i = 10; i >= 0; i += -2)", "if (i <= total)", "d.Add(\"k\", word);",
			"list = null ; // erase list", "// On Error Resume Next (UNSUPPORT)", "VBMath.Randomize();",
			"Response.Write(word + Convert.ToString(total));" })
			Assert.Contains(line, page);
	}
}
