/*
 * Collects one procedure or property accessor of a SymbolNode and renders it as VB.NET source
 * text. Header and body text arrive in pieces, and the owner's locals are attached as they are
 * found. BuildMethodCode or BuildAccessor then joins the header, a generated signature, one Dim
 * line per local, the body and an End line. Each builder replaces the marker word in the header
 * with its own indentation.
 */
using System;
using System.Windows.Forms;
using System.Collections;

public class MemberWriter : IPositionedNode
{
	private SymbolNode owner;

	public void Reset()
	{
		header = null;
		owner = null;
		if (locals != null)
		{
			locals.Clear();
		}
		locals = null;
		body = null;
	}

	public SymbolNode Owner
	{
		get
		{
			return owner;
		}
		set
		{
			owner = value;
		}
	}

	/// <summary>
	/// These IPositionedNode members are fixed: ReferenceCount is 0, Alias is null and IsReadOnly
	/// is false, and both setters discard the value.
	/// </summary>
	public int ReferenceCount
	{
		get
		{
			return 0;
		}
		set
		{
		}
	}

	public string Alias
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	public void AppendText(string text)
	{
		if (header == null)
		{
			header = text;
		}
		else
		{
			header += text;
		}
	}

	private string header = null;

	private ArrayList locals = null;

	private string body = null;

	/// <summary>
	/// The link runs both ways, because the symbol's sub field points back here. The header stays
	/// null until AppendText runs, so until then the builders write no header.
	/// </summary>
	public MemberWriter(SymbolNode symbol)
	{
		Owner = symbol;
		symbol.sub = this;
		body = "";
	}

	public void AppendBody(string text)
	{
		body += text;
	}

	/// <summary>
	/// Only symbols whose Parent is the owner are kept. The owner itself and any symbol already
	/// listed are skipped, and each accepted symbol is marked IsMarked. The list is created on the
	/// first call, even when that symbol is then rejected.
	/// </summary>
	public void Attach(SymbolNode symbol)
	{
		if (symbol == Owner)
		{
			return;
		}
		if (locals == null)
		{
			locals = new ArrayList();
		}
		if (symbol.Parent != Owner)
		{
			return;
		}
		if (!locals.Contains(symbol))
		{
			symbol.IsMarked = true;
			locals.Add(symbol);
		}
	}

	/// <summary>
	/// An Ordinal equal to TokenGet gives Get, and any other nonzero Ordinal gives Set. An Ordinal
	/// of 0 gives neither keyword, and its closing line is indentation only. Parentheses appear
	/// only when there are parameters, so entries a and b print as (a T, b T), with each T taken
	/// from GetVbType.
	/// </summary>
	public string BuildAccessor()
	{
		string indent = "        ";
		string code = "";
		string closing = indent + "  ";
		if (header != null)
		{
			code += header.Replace("P_ANXIN_ZO_U", "    " + indent);
		}
		code = code + indent + "  ";
		SymbolNode parameter = null;
		if (Owner.Ordinal == Parser.TokenGet)
		{
			code += "Get";
			closing += "End Get";
		}
		else if (Owner.Ordinal != 0)
		{
			code += "Set";
			closing += "End Set";
			// For Set, the last entry takes the ResultType of the context's first accessor before
			// the parameter list is printed, so it is written with that type.
			parameter = (SymbolNode)Owner.Entries[Owner.Entries.Count - 1];
			parameter.ResultType = Owner.Context.FirstAccessor.ResultType;
		}
		int count = Owner.Entries.Count;
		if (count > 0)
		{
			code += "(";
		}
		for (int i = 0; i < count; i++)
		{
			parameter = (SymbolNode)Owner.Entries[i];
			if (parameter.IsComplete())
			{
				code += "ByRef ";
			}
			code += parameter.Name;
			code = code + " " + PageCompiler.GetVbType(parameter.ResultType);
			if (i != count - 1)
			{
				code += ", ";
			}
		}
		if (count > 0)
		{
			code += ")";
		}
		code += "\r\n";
		code += this.BuildLocalDeclarations();
		code += body;
		code = code + closing + "\r\n";
		return code;
	}

	/// <summary>
	/// inClass holds when the parent has the closed class kind and the namespace does not start
	/// with wsc:, and it doubles the indent to eight spaces. Class_Initialize and Class_Terminate,
	/// in any letter case, become New and Finalize. MyBase.New() is written right after the
	/// signature and MyBase.Finalize() after the body. KindPending gives a Function with its return
	/// type after the parentheses, and KindVoid gives a Sub. Other kinds get no keyword and an
	/// empty closing line.
	/// </summary>
	public string BuildMethodCode()
	{
		bool inClass = false;
		if (Owner.Parent != null && Owner.Parent.Kind == SymbolTable.KindClosed && !Owner.Namespace.StartsWith("wsc:"))
		{
			inClass = true;
		}
		string indent = "    ";
		if (inClass)
		{
			indent += indent;
		}
		string code = "";
		string closing = "";
		if (header != null)
		{
			code += header.Replace("P_ANXIN_ZO_U", indent);
		}
		string name = Owner.Name;
		if (inClass && Owner.Name.ToLower().Equals("class_initialize"))
		{
			name = "New";
		}
		if (inClass && Owner.Name.ToLower().Equals("class_terminate"))
		{
			name = "Finalize";
		}
		if (Owner.Kind == SymbolTable.KindPending)
		{
			code = code + indent + GetAccessModifier(Owner.ScopeLevel);
			code = code + "Function " + name;
			closing = closing + indent + "End Function";
		}
		else if (Owner.Kind == SymbolTable.KindVoid)
		{
			// The constructor made from Class_Initialize is public, so the page can create the class.
			code = code + indent + (name.Equals("New") ? "Public " : GetAccessModifier(Owner.ScopeLevel));
			code = code + "Sub " + name;
			closing = closing + indent + "End Sub";
		}
		int count = Owner.Entries.Count;
		// The parentheses are always written, even when there are no parameters, unlike in
		// BuildAccessor.
		code += "(";
		SymbolNode parameter = null;
		bool typed = true;
		typed = true;
		for (int i = 0; i < count; i++)
		{
			parameter = (SymbolNode)Owner.Entries[i];
			if (parameter.IsComplete())
			{
				code += "ByRef ";
			}
			code += parameter.Name;
			if (typed)
			{
				code = code + " " + PageCompiler.GetVbType(parameter.ResultType);
			}
			if (i != count - 1)
			{
				code += ", ";
			}
		}
		code += ")";
		if (Owner.Kind == SymbolTable.KindPending)
		{
			code = code + " " + PageCompiler.GetVbType(Owner.ResultType);
		}
		code += "\r\n";
		if (inClass && Owner.Name.ToLower().Equals("class_initialize"))
		{
			code = code + indent + "    MyBase.New()\r\n";
		}
		code += this.BuildLocalDeclarations();
		code += body;
		if (inClass && Owner.Name.ToLower().Equals("class_terminate"))
		{
			code = code + indent + "    MyBase.Finalize()\r\n";
		}
		code = code + closing + "\r\n";
		return code;
	}

	/// <summary>
	/// With BuildContext.EmbedClasses set, scope 0 and TokenPrivate both give Public; without it, 0
	/// gives nothing and TokenPrivate gives Private. TokenPublic, alone or combined with
	/// TokenDefault, gives Public, and any other value gives nothing. The trailing space is part of
	/// the result.
	/// </summary>
	private static string GetAccessModifier(int scope)
	{
		if (scope == 0)
		{
			if (BuildContext.EmbedClasses)
			{
				return "Public ";
			}
			return "";
		}
		else
		{
			if (scope == Parser.TokenPublic)
			{
				return "Public ";
			}
			if (scope == (Parser.TokenPublic | Parser.TokenDefault))
			{
				return "Public ";
			}
			if (scope == Parser.TokenPrivate)
			{
				if (BuildContext.EmbedClasses)
				{
					return "Public ";
				}
				return "Private ";
			}
		}

		return "";
	}

	/// <summary>
	/// Indents four spaces, eight under a parent of the closed kind, and twelve when the owner is
	/// also an accessor with a nonzero Ordinal. This class check does not look at the wsc:
	/// namespace. Each local gives one line: Dim, its name, its type and its type suffix.
	/// </summary>
	private string BuildLocalDeclarations()
	{
		bool inClass = false;
		bool inProperty = false;
		if (Owner.Parent != null && Owner.Parent.Kind == SymbolTable.KindClosed)
		{
			inClass = true;
			if (Owner.Ordinal != 0)
			{
				inProperty = true;
			}
		}
		string indent = "    ";
		if (inClass)
		{
			indent += "    ";
			if (inProperty)
			{
				indent += "    ";
			}
		}
		string declarations = "";
		if (locals != null)
		{
			SymbolNode local = null;
			for (int i = 0; i < locals.Count; i++)
			{
				local = (SymbolNode)locals[i];
				string previous = declarations;
				declarations = previous + indent + "Dim " + local.Name + " " + PageCompiler.GetVbType(local.ResultType) + " " + PageCompiler.GetVbTypeSuffix(local.ResultType);
				declarations += "\r\n";
			}
			return declarations;
		}
		return "";
	}
}
