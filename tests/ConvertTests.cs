using System;
using System.IO;
using Xunit;

public class ConvertTests
{
	[Fact]
	public void ConvertsASiteToVisualBasic()
	{
		string output = ConvertRun.Run(ConvertRun.Sample("site"));
		string page = File.ReadAllText(Path.Combine(output, "default.aspx"));
		Assert.Contains("<%@ Page language = \"VB\"", page);
		Assert.Contains("Function Twice(n As Integer) As Integer", page);
	}
}
