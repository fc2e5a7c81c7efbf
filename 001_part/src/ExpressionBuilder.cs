/*
 * Builds expression text from a doubly linked list of ValueNode fragments whose tail is
 * mListExpression. Two stacks record how many nodes each open scope holds and how many scopes each
 * call holds. The Add methods append fragments, and PushScope and PushArgCount record counts as
 * groups open. WrapInParens, WrapInBrackets, BuildIndexList, BuildCallSuffix and DetachNodes later
 * pop those counts and the matching trailing nodes. Pops must mirror pushes in reverse order,
 * because each builder takes the nodes nearest the tail.
 */
using System;
using System.Collections;

public class ExpressionBuilder
{
	private ValueNode mCurrentExpression = null;
	/// <summary>
	/// Tail of the fragment list. The list is walked backwards through Previous, and a popped head
	/// is walked forwards through Next.
	/// </summary>
	private ValueNode mListExpression = null;
	/// <summary>
	/// One entry per open call giving how many argument scopes it owns, stored as count + 1.
	/// </summary>
	private Stack mNumberParamsOfFunction = new Stack();
	/// <summary>
	/// One entry per open scope giving how many trailing nodes belong to it, stored as count + 1,
	/// so PushScope(0) later pops as 1.
	/// </summary>
	private Stack mNumberSubExpressions = new Stack();

	public ExpressionBuilder()
	{
	}

	public void PushScope(int count)
	{
		mNumberSubExpressions.Push(count + 1);
	}

	public int PopScope()
	{
		// An empty stack yields 0 instead of throwing, and callers treat 0 as an empty group.
		if (mNumberSubExpressions.Count == 0)
		{
			return (0);
		}
		return ((int) mNumberSubExpressions.Pop());
	}

	public int PeekScope()
	{
		if (mNumberSubExpressions.Count == 0)
		{
			return (0);
		}
		return ((int) mNumberSubExpressions.Peek());
	}

	public void PushArgCount(int count)
	{
		mNumberParamsOfFunction.Push(count + 1);
	}

	public int PopArgCount()
	{
		if (mNumberParamsOfFunction.Count == 0)
		{
			return 0;
		}
		return ((int) mNumberParamsOfFunction.Pop());
	}

	/// <summary>
	/// Collapses the current scope's nodes into one comma-joined node, removes that node and
	/// returns its text in parentheses; nothing is put back on the list. With an empty scope stack,
	/// JoinNodes(0) adds an empty node and the result is "()".
	/// </summary>
	public string WrapInParens()
	{
		int count = this.PopScope();
		this.JoinNodes(count);
		ValueNode prev = null;

		string strText = "";
		prev = this.PopNodes(1);
		strText = strText + "(" + prev.GetText() + ")";
		return strText;
	}

	public string WrapInBrackets()
	{
		int count = this.PopScope();
		this.JoinNodes(count);
		ValueNode prev = null;

		string strText = "";
		prev = this.PopNodes(1);
		strText = strText + "[" + prev.GetText() + "]";
		return strText;
	}

	/// <summary>
	/// Turns the current scope's nodes into a bracketed index list, retyping each defined node as
	/// Int32 and adding 1 to each index. For example, two nodes give "[a + 1, b + 1]", where a and
	/// b are their coerced texts. The nodes are cleared and not re-added.
	/// </summary>
	public string BuildIndexList()
	{
		int count = this.PopScope();
		ValueNode prev = null;
		string strText = "";
		int i = 0;

		prev = this.PopNodes(count);
		ValueNode next = null;

		strText += "[";

		for (i = 0; i < count; i++)
		{
			if (prev.GetDefinition() != null)
			{
				prev.GetDefinition().Update(TypeMappings.Int32Mapping);
			}
			// Next is saved before the node is cleared so the walk can go on.
			next = prev.Next;
			strText = strText + ConversionHelpers.CoerceToVbType(prev, MemberFlags.Int32) + " + 1";

			if (i != (count - 1))
			{
				strText += ", ";
			}
			prev.Clear();
			prev = next;
		}

		strText += "]";
		return strText;
	}

	/// <summary>
	/// Returns the first node of all argument scopes of the innermost call without removing
	/// anything. It pops that call's scope counts, sums them, restores them, and walks back the sum
	/// less one from the tail. For example, scopes of 2 and 1 give vars 3 and PeekNode(2).
	/// Stack.Peek throws InvalidOperationException when no call count was pushed.
	/// </summary>
	public ValueNode PopExpression()
	{
		int V = (int) mNumberParamsOfFunction.Peek();

		int number = 0;
		int vars = 0;

		ValueNode prev = null;
		Stack stk = new Stack();
		while (V > 0)
		{
			V--;
			number = this.PopScope();
			vars += number;
			stk.Push(number);
		}

		while (stk.Count != 0)
		{
			// PushScope adds 1 again, so subtracting 1 restores each value exactly. stk reverses
			// the pops back into their original order.
			this.PushScope(((int) stk.Pop()) - 1);
		}

		if (vars >= 1)
		{
			prev = this.PeekNode(vars - 1);
		}

		return (prev);
	}

	/// <summary>
	/// Pops the innermost call's count and builds one parenthesised group per scope; for example,
	/// scopes "a, b" then "x" give "(a, b)(x)". Scopes come off newest first, so stk restores
	/// source order before the groups are joined.
	/// </summary>
	public string BuildCallSuffix()
	{
		int V = this.PopArgCount();
		int number = 0;
		ValueNode prev = null;
		string strText = null;

		Stack stk = new Stack();

		while (V > 0)
		{
			strText = "";

			V--;
			number = this.PopScope();

			if (number > 0)
			{
				this.JoinNodes(number);
				prev = this.PopNodes(1);
				strText = strText + "(" + prev.GetText() + ")";
			}
			else
			{
				strText += "()";
			}

			stk.Push(strText);
		}

		strText = "";
		while (stk.Count > 0)
		{
			strText += stk.Pop();
		}
		return (strText);
	}

	/// <summary>
	/// Appends a plain fragment and makes it the new tail; the first call starts the list.
	/// </summary>
	public void AddText(string text)
	{
		if (mListExpression == null)
		{
			mListExpression = new ValueNode(text);
			return;
		}
		mListExpression.Next = new ValueNode(text);
		mListExpression.Next.Previous = mListExpression;
		mListExpression = mListExpression.Next;
	}

	public void AddNode(ValueNode node)
	{
		if (mListExpression == null)
		{
			mListExpression = node;
			return;
		}

		mListExpression.Next = node;
		node.Previous = mListExpression;
		mListExpression = mListExpression.Next;
	}

	/// <summary>
	/// Appends a typed fragment flagged as carrying a number, which is kept in numericValue.
	/// </summary>
	public void AddTypedValue(string text, double value, TypeReference type)
	{
		if (mListExpression == null)
		{
			mListExpression = new ValueNode(text, type);
		}
		else
		{
			mListExpression.Next = new ValueNode(text, type);
			mListExpression.Next.Previous = mListExpression;
			mListExpression = mListExpression.Next;
		}

		mListExpression.IsFlagged = true;
		mListExpression.numericValue = value;
	}

	/// <summary>
	/// Gives the symbol a default type when it has none, which changes the symbol itself. It then
	/// appends a fragment linked back to the symbol through Definition.
	/// </summary>
	public void AddObjectReference(SymbolNode symbol, string text)
	{
		if (symbol.ResultType == null)
		{
			symbol.ResultType = TypeMappings.DefaultMapping;
		}

		this.AddText(text, symbol.ResultType);
		mListExpression.Definition = symbol;
	}

	public void AddText(string text, TypeReference type)
	{
		if (mListExpression == null)
		{
			mListExpression = new ValueNode(text, type);
		}
		else
		{
			mListExpression.Next = new ValueNode(text, type);
			mListExpression.Next.Previous = mListExpression;
			mListExpression = mListExpression.Next;
		}
	}

	/// <summary>
	/// Returns the node depth steps back from the tail, so depth 0 gives the tail. When the list is
	/// shorter, walking past the head throws NullReferenceException, which is caught, and null is
	/// returned.
	/// </summary>
	public ValueNode PeekNode(int depth)
	{
		ValueNode prev = mListExpression;
		int i = 0;
		try
		{
			for (i = 0; i < depth; i++)
			{
				prev = prev.Previous;
			}
		}
		catch
		{
			return (null);
		}

		return (prev);
	}

	/// <summary>
	/// Detaches the last count nodes and returns the first of them, still linked forward through
	/// Next; the node before it becomes the tail. For example, list a, b, c with count 2 returns b
	/// (b.Next is c) and leaves a as the tail. Count 0, or a count longer than the list, returns
	/// null and leaves the list as it was.
	/// </summary>
	public ValueNode PopNodes(int count)
	{
		ValueNode prev = null;
		if (count == 0)
		{
			return (prev);
		}
		try
		{
			prev = mListExpression;

			for (int i = 0; i < count - 1; i++)
			{
				prev = prev.Previous;
			}

			if (prev != null)
			{
				mListExpression = prev.Previous;

				if (mListExpression != null)
				{
					mListExpression.Next = null;
				}
			}
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
		}

		if (mListExpression != null)
		{
			mListExpression.Next = null;
		}
		return (prev);
	}

	/// <summary>
	/// Removes every argument scope of the innermost call and returns their head nodes on a stack,
	/// with null for an empty scope. Scopes are popped newest first, so popping the result gives
	/// them in source order.
	/// </summary>
	public Stack DetachNodes()
	{
		Stack result = new Stack();
		int V = this.PopArgCount();
		int number = 0;
		ValueNode prev = null;
		while (V > 0)
		{
			V--;
			number = this.PopScope();
			if (number > 0)
			{
				prev = this.PopNodes(number);
				result.Push(prev);
			}
			else
			{
				result.Push(null);
			}
		}
		return (result);
	}

	/// <summary>
	/// Replaces the last count nodes with one text node that joins their texts with ", "; for
	/// example, a and b become "a, b". Count 0 appends an empty node.
	/// </summary>
	public void JoinNodes(int count)
	{
		ValueNode s = null;
		string R = "";
		int i = 0;
		s = this.PopNodes(count);
		ValueNode next = null;
		for (i = 0; i < count; i++)
		{
			next = s.Next;
			R = R + s.GetText();
			if (i != (count - 1))
			{
				R += ", ";
			}
			s.Clear();
			s = next;
		}
		this.AddText(R);
	}

	/// <summary>
	/// Clears both count stacks. The node list is released only when mCurrentExpression is set.
	/// </summary>
	public void Reset()
	{
		mNumberParamsOfFunction.Clear();
		mNumberSubExpressions.Clear();
		if (mCurrentExpression != null)
		{
			mCurrentExpression.Clear();
			mCurrentExpression = null;
			mListExpression = null;
		}
	}
}
