/// <summary>
/// Holds the host and the helper objects that Parser2's rule actions call. Initialize builds each
/// helper with this instance, and ResetFields sets all these fields back to null.
/// </summary>
public class ParserBase
{
    public PageConverter2 Host;
    public ExprState RootValue;
    public ExprState CurrentValue;
    public StatementWriter Declarations;
    public VbFunctionConverter Expressions;
    public EmitterBuilder Emitter;
    public StatementEmitter Designators;
    public ScriptTranslator Statements;
    public VbConstantResolver ConstantResolver;
    /// <summary>
    /// Calls ParserTablesData.Fill once, before the first instance is created.
    /// </summary>
    static ParserBase()
    {
        ParserTablesData.Fill();
    }
    public void ResetFields()
    {
        Host = null;
        RootValue = null;
        CurrentValue = null;
        Declarations = null;
        Expressions = null;
        Emitter = null;
        Designators = null;
        Statements = null;
        ConstantResolver = null;
    }
    public void Initialize(PageConverter2 host)
    {
        Host = host;
        Declarations = new StatementWriter(this);
        Expressions = new VbFunctionConverter(this);
        Designators = new StatementEmitter(this);
        Emitter = new EmitterBuilder(this);
        Statements = new ScriptTranslator(this);
        ConstantResolver = new VbConstantResolver(this);
    }
}
