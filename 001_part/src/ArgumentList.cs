/// <summary>
/// Cursor over a list of call arguments, read forward with Next. Each item's Level is recorded as
/// the last level seen.
/// </summary>
public class ArgumentList
{
	public ArgumentList()
	{
		items=new System.Collections.ArrayList(); position=0; lastLevel=0;
	}

	~ArgumentList()
	{
		items.Clear(); items=null;
	}

	public void Add(ArgumentItem item) { items.Add(item) ; }
	
	public bool IsAtEnd { get { return position>=items.Count ;  } }
		
	/// <summary>
	/// Has no bounds check. Callers must test IsAtEnd first, or the ArrayList indexer throws past
	/// the last item.
	/// </summary>
	public ArgumentItem Next() 
	  { 
		ArgumentItem r= (ArgumentItem)items[position] ; position++; lastLevel=r.Level;

		return r ;
	  }
		
	public void Rewind() { position=0 ; lastLevel=0; }

	public ArgumentItem ItemAt(int side) { return (ArgumentItem)items[side] ; }

	public string Label;
	
	// the pile
	System.Collections.ArrayList items =null;

	// the actual counter
	int position = 0;

	// other variables
	int bookmark = 0;

	/// the last classof the node 
	int lastLevel =0;


	public int Bookmark { get { return bookmark ; } set { bookmark=value ; } }
	public int Position { get { return position ; } }

	// the class of the last observed node
	public int LastLevel { get { return lastLevel ; } }

	// how many nodes in the pile?
	public int Count { get { return items.Count ; } }
	
}
