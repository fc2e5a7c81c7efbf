/// <summary>
/// Holds a member's position, kind and optional flag; position starts at -1 until assigned.
/// </summary>
public class MemberDescriptor
{
	public int Position;

	public MemberFlags Kind;

	public bool IsOptional;

	public MemberDescriptor()
	{
		IsOptional = false;
		Position = -1;
		Kind = MemberFlags.Variant;
	}
}
