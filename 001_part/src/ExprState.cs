/*
 * Holds the state of one scanned token or expression: text, source, kind, label, two flags and a
 * rank. New instances start with Kind Variant and both flags false, and Clone copies every field
 * except IsLiteral and Label.
 */
using System;
public class ExprState
{
	public string Text;

	public string Source;

	public MemberFlags Kind;

	public string Label;

	public bool IsResolved;

	public bool IsLiteral;

	public int Rank = 0;

	public ExprState()
	{
		Text = null;
		this.Kind = MemberFlags.Variant;
		this.IsResolved = false;
		this.Source = null;
		this.IsLiteral = false;
	}

	/// <summary>
	/// IsLiteral is not copied, so the clone always starts with it false.
	/// </summary>
	public object Clone()
	{
		try
		{
			ExprState copy = new ExprState();
			copy.Text = Text;
			copy.IsResolved = this.IsResolved;
			copy.Source = this.Source;
			copy.Kind = this.Kind;
			copy.Rank = this.Rank;
			return copy;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
		return null;
	}
}
