/// <summary>
/// Generic interface for parse tree.
/// </summary>
public interface IBindingTarget
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Value
    {
        // This holds the same text that Assign sets.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="IBindingTarget"/> is valid.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if valid; otherwise, <c>false</c>.
    /// </value>
    bool IsReady
    {
        // This flag can be set directly or cleared through Reset.
        get;
        set;
    }

    /// <summary>
    /// Bounds the name.
    /// </summary>
    /// <param name="value">The name.</param>
    void Assign(string value);

    /// <summary>
    /// Validates this instance.
    /// </summary>
    void Reset();

    /// <summary>
    /// Renames the specified new ID.
    /// </summary>
    /// <param name="symbol">The symbol.</param>
    bool Accept(SymbolNode symbol);
}
