/// <summary>
/// Holds one reported message together with its file, its line, and whether it is fatal.
/// </summary>
public class ErrorInfo
{
	public string error = null;
	public int Line = 0;
	public string FileName = null;
	public bool IsFatal = false;

	public ErrorInfo(string message, string fileName, int line, bool isFatal)
	{
		error = message;
		this.FileName = fileName;
		this.Line = line;
		this.IsFatal = isFatal;
	}
}
