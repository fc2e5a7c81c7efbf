using System;

/// <summary>
/// Thrown when the application has expired
/// </summary>
public class ExpiredException : Exception
{
	public ExpiredException() : base("ASP2ASPX expired")
	{
	}

	/// <summary>
	/// Also records the expiry as an error on the given page before the exception is thrown.
	/// </summary>
	public ExpiredException(PageProcessor page) : this()
	{
		page.ReportError("ASP2ASPX expired");
	}
}
