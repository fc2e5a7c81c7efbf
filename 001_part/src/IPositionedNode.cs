using System;

/// <summary>
/// Interface for nodes which hold the values of the various control attributes.
/// </summary>
public interface IPositionedNode
{
    /// <summary>
    /// Gets or sets the sub.
    /// </summary>
    /// <value>The sub.</value>
    SymbolNode Owner
    {
        // This is the symbol the node belongs to. It can also be set through Attach.
        get;
        set;
    }

    /// <summary>
    /// Appends code to the member's body.
    /// </summary>
    /// <param name="code">The code.</param>
    void AppendBody(string code);

    /// <summary>
    /// Adds the parent blk.
    /// </summary>
    /// <param name="sName">Name of the blk.</param>
    void Attach(SymbolNode sName);

    /// <summary>
    /// Builds the property accessor's code.
    /// </summary>
    /// <returns></returns>
    string BuildAccessor();

    /// <summary>
    /// Gets or sets the scope.
    /// </summary>
    /// <value>The scope.</value>
    int ReferenceCount
    {
        // ReferenceCount is an integer count. Nothing in this interface limits its range.
        get;
        set;
    }

}
