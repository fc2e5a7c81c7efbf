/*
 * Holds one argument entry: an index that callers may change, a fixed level, and the result of
 * calling Clone on the given ExprState.
 */
using System;

public class ArgumentItem
{
	public ArgumentItem(int side, ExprState n, int cat)
	{
		index=side; owner = (ExprState) n.Clone() ;level=cat;
	}

	~ArgumentItem()
	{
		owner=null;
	}

	public int Index { get { return index ; } set { index=value ; } }
	
	public ExprState Owner { get { return owner; } }
	
	public int Level { get { return level ; } }

	int index = 0 ;
	int level =0;
	ExprState owner;
}
