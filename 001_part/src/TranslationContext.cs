/// <summary>
/// Holds the page converter and the helper objects for one translation; each helper is built with a
/// reference back to this context. Reset clears every field.
/// </summary>
public class TranslationContext {
	public PageConverter CodeContext = null;
	public ExprState RuntimeState = null;
	public ExprState ExecutionScope = null;
	public VbCodeEmitter Arithmetic = null;
	public VbFunctionTranslator VbFunctions = null;
	public VbExpressionBuilder Statements = null;
	public StatementConverter Operators = null;
	public ChunkWriter References = null;

	/// <summary>
	/// Runs once, before this class is first used, to fill the parser tables.
	/// </summary>
	static TranslationContext() {
		ParserTablesData.Fill();
	}

	public void Reset() {
		CodeContext = null;
		RuntimeState = null;
		this.ExecutionScope = null;
		this.Arithmetic = null;
		this.VbFunctions = null;
		this.Statements = null;
		this.Operators = null;
		this.References = null;
	}
	public void Initialize(PageConverter converter) {
		// Set before the helpers are built, because VbFunctionTranslator copies CodeContext in its
		// constructor; RuntimeState and ExecutionScope are not set here.
		CodeContext = converter;
		this.Arithmetic = new VbCodeEmitter(this);
		this.VbFunctions = new VbFunctionTranslator(this);
		this.Operators = new StatementConverter(this);
		this.Statements = new VbExpressionBuilder(this);
		this.References = new ChunkWriter(this);
	}
} //End Class TranslationContext
