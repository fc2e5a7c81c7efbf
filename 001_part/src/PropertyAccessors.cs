/// <summary>
/// Groups the accessor nodes of one property, and the constructor links the first accessor back to
/// the group through Context. EffectiveAccessor prefers WriteAccessor, then SecondAccessor, then
/// FirstAccessor. AccessPrefix gives "ReadOnly " when ReadAccessor is the only one set among read,
/// write and second, "WriteOnly " when write or second is set without read, and empty text
/// otherwise.
/// </summary>
public class PropertyAccessors
{
	public SymbolNode FirstAccessor = null;

	public SymbolNode SecondAccessor = null;

	public SymbolNode ReadAccessor = null;

	public SymbolNode WriteAccessor = null;

	public SymbolNode EffectiveAccessor
	{
		get
		{
			if (WriteAccessor != null)
			{
				return WriteAccessor;
			}
			if (SecondAccessor != null)
			{
				return SecondAccessor;
			}
			return FirstAccessor;
		}
	}

	public string AccessPrefix
	{
		get
		{
			if (ReadAccessor != null)
			{
				if (WriteAccessor == null && SecondAccessor == null)
				{
					return "ReadOnly ";
				}
				return "";
			}
			if (WriteAccessor != null || SecondAccessor != null)
			{
				if (ReadAccessor != null)
				{
					return "";
				}
				return "WriteOnly ";
			}
			return "";
		}
	}

	public PropertyAccessors(SymbolNode accessor)
	{
		FirstAccessor = accessor;
		FirstAccessor.Context = this;
	}
}
