using System;

/// <summary>
/// A token in a doubly linked chain of expression tokens. It holds the token text, an optional
/// TypeReference, the symbol it resolves to and a cached numeric value. SetTypeInfo and SetKind
/// rewrite the text through ConversionHelpers' coercion before they store the new type.
/// </summary>
public class ValueNode
{

    //---------------------------------------------------------------
    //  private fields
    //---------------------------------------------------------------
    private TypeReference theTokenStructure;
    private String theToken;

    //---------------------------------------------------------------
    //  public fields
    //---------------------------------------------------------------
    public SymbolNode Definition;
    public bool IsFlagged = false;
    /// <summary>
    /// A value of 0 doubles as "not parsed yet", so GetNumericValue parses again on every call
    /// while the value is 0.
    /// </summary>
    public double numericValue = 0;

    //---------------------------------------------------------------
    //  linked nodes
    //---------------------------------------------------------------
    public ValueNode Next;
    public ValueNode Previous;

    //---------------------------------------------------------------
    //  constructs a node
    //---------------------------------------------------------------
    private ValueNode() { theToken = ""; }
    public ValueNode(String strToken) { theToken = strToken; }

    public ValueNode(String strToken, TypeReference theType)
    {
        theToken = strToken;
        theTokenStructure = theType;
    }

    public String GetText() { return theToken; }

    //---------------------------------------------------------------
    //  returns the Next node
    //---------------------------------------------------------------
    public ValueNode GetNext() { return Next; }

    //---------------------------------------------------------------
    //  returns the Previous node
    //---------------------------------------------------------------
    public ValueNode GetPrevious() { return Previous; }

    //---------------------------------------------------------------
    //  returns the string value; strips of " if any
    //---------------------------------------------------------------
    public String GetUnquotedText()
    {
        String strValue = theToken;
        if (strValue.StartsWith("\""))
        {
            // When the text starts with a double quote, the first and last characters are removed,
            // so "\"12\"" gives "12". The last character is not checked to be a quote.
            strValue = strValue.Substring(1, (strValue.Length - 1) - 1);
        }
        return strValue;
    }

    //---------------------------------------------------------------
    //  returns the double value
    //---------------------------------------------------------------
    public double GetNumericValue()
    {

        if (numericValue == 0)
        {
            // Boolean tokens are never parsed and stay 0. A node with no type info counts as
            // Variant.
            if (GetKind() != MemberFlags.Boolean)
            {
                try
                {
                    String strValue = GetUnquotedText();
                    // Parsing uses the invariant culture, so '.' is the decimal separator whatever
                    // the machine's locale. Text that does not parse, such as "abc", leaves 0.
                    numericValue = System.Double.Parse(strValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    numericValue = 0;
                }
            }
        }
        return numericValue;

    }

    //---------------------------------------------------------------
    //  returns the type 
    //---------------------------------------------------------------
    public MemberFlags GetKind()
    {
        if (theTokenStructure != null) return theTokenStructure.Kind;
        // A node without type information reports Variant.
        return MemberFlags.Variant;
    }

    //---------------------------------------------------------------
    //  returns the token structure
    //---------------------------------------------------------------
    public TypeReference GetTypeInfo()
    {
        // When no type is set, callers get the shared default mapping instead of null.
        if (theTokenStructure == null) return TypeMappings.DefaultMapping;
        return theTokenStructure;
    }

    //---------------------------------------------------------------
    //  clears the current node
    //---------------------------------------------------------------
    public void Clear()
    {
        // Only this node's links and text are cleared. Its neighbours still point to it, so the
        // caller has to relink them. Definition and the type are kept.
        Previous = null;
        Next = null;
        theToken = null;
    }

    //---------------------------------------------------------------
    //  set the next node
    //---------------------------------------------------------------
    public void SetNext(ValueNode theNext) { Next = theNext; }

    //---------------------------------------------------------------
    //  returns the definition
    //---------------------------------------------------------------
    public SymbolNode GetDefinition() { return Definition; }

    //---------------------------------------------------------------
    //  concatenates the token pair
    //---------------------------------------------------------------
    public void Append(String strToken, TypeReference theNewType)
    {
        // The text is concatenated, but the type is replaced with the new one rather than
        // combined.
        theToken += strToken;
        theTokenStructure = theNewType;
    }

    public void SetTypeInfo(TypeReference theNewType)
    {
        // The coercion runs before the new type is stored, so CoerceToTypeRef sees this node's
        // current text and old type.
        theToken = ConversionHelpers.CoerceToTypeRef(this, theNewType);
        theTokenStructure = theNewType;
    }

    public void SetKind(MemberFlags theTokenType)
    {
        // As in SetTypeInfo, the text is coerced while the old type is still in place. Definition
        // is then cleared, so the node is no longer tied to its symbol.
        theToken = ConversionHelpers.CoerceToVbType(this, theTokenType);
        theTokenStructure = new TypeReference(theTokenType);
        Definition = null;
    }
}
