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
    /// Adds the s C attrib.
    /// </summary>
    /// <param name="sAttribName">Name of the s attrib.</param>
    void SetPrefix(string sAttribName);

    /// <summary>
    /// Prepends to attrib.
    /// </summary>
    /// <param name="sText">The s text.</param>
    void SetNamespace(string sText);

    /// <summary>
    /// Prepends the stmt.
    /// </summary>
    void Flush();

    /// <summary>
    /// Appends the stmt.
    /// </summary>
    void Close2();

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    bool IsOpen();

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
    /// Gets the name of the temp var.
    /// </summary>
    /// <returns></returns>
    string GetText();

    /// <summary>
    /// Resets this instance.
    /// </summary>
    void Release();
}
