using System.Text;
using System.Collections;


/// <summary>
/// Genric Interface for Code Buffer.
/// </summary>
public interface IScriptWriter
{
    /// <summary>
    /// Gets the symbol table.
    /// </summary>
    /// <returns></returns>
    SymbolTable GetSymbols();

    /// <summary>
    /// Scans the page.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void ScanPage(ArrayList sb);

    /// <summary>
    /// Writes the stmt.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void InsertItems(ArrayList sb);

    /// <summary>
    /// Prepends the stmt.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void RemoveItems(ArrayList sb);

    /// <summary>
    /// Appends the stmt.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void EmitMarkup(ArrayList sb);

    /// <summary>
    /// Writes the prr directive.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void ClearItems(ArrayList sb);

    /// <summary>
    /// Starts this instance.
    /// </summary>
    void Begin();

    /// <summary>
    /// Ends this instance.
    /// </summary>
    void End();

    /// <summary>
    /// Reports an error at the current source location.
    /// </summary>
    /// <param name="message">The message.</param>
    void ReportError(string message);

    /// <summary>
    /// Reports a warning at the current source location.
    /// </summary>
    /// <param name="message">The message.</param>
    void ReportWarning(string message);

    /// <summary>
    /// Prepends the stmt.
    /// </summary>
    void Flush();

    /// <summary>
    /// Appends the stmt.
    /// </summary>
    void Close2();

    /// <summary>
    /// Tells whether a syntax error has been recorded.
    /// </summary>
    bool HasFailed();

    /// <summary>
    /// Gets the decls C.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void WriteBuffer(StringBuilder sb);

    /// <summary>
    /// Gets the main C.
    /// </summary>
    /// <param name="sb">The sb.</param>
    void ReadBuffer(StringBuilder sb);

    /// <summary>
    /// Gets the generated class name.
    /// </summary>
    /// <returns></returns>
    string GetClassName();

    /// <summary>
    /// Resets this instance.
    /// </summary>
    void Release();
}
