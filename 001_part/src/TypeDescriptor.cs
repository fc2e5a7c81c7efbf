/*
 * Plain record tying an id, size, version and label to a value node.
 */
using System;

public class TypeDescriptor
{
	public int Id;

	public int Size;

	public ValueNode Record;

	public int Version;

	public string Label;

	public MemberDescriptor Member;

	public TypeDescriptor()
	{
	}
}
