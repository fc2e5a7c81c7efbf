using System;

/// <summary>
/// Each field pairs a name with the MemberFlags value passed to it, and MappingFor returns the
/// field built from the same flag. The field name is not a guide to the flag.
/// </summary>
public class TypeMappings
{
    public static TypeReference DefaultMapping = new TypeReference(MemberFlags.Variant);

    public static TypeReference ClassMapping = new TypeReference(MemberFlags.Byte);

    public static TypeReference StructMapping = new TypeReference(MemberFlags.Boolean);

    public static TypeReference DelegateMapping = new TypeReference(MemberFlags.Char);

    public static TypeReference EnumMapping = new TypeReference(MemberFlags.Int16);

    public static TypeReference InterfaceMapping = new TypeReference(MemberFlags.Int32);

    public static TypeReference ArrayMapping = new TypeReference(MemberFlags.Int64);

    public static TypeReference PointerMapping = new TypeReference(MemberFlags.Double);

    public static TypeReference StringMapping = new TypeReference(MemberFlags.String);

    public static TypeReference ObjectMapping = new TypeReference(MemberFlags.Single);

    public static TypeReference BooleanMapping = new TypeReference(MemberFlags.DateTime2);

    public static TypeReference CharMapping = new TypeReference(MemberFlags.Custom);

    public static TypeReference DecimalMapping = new TypeReference(MemberFlags.Null);

    public static TypeReference ByteMapping = new TypeReference(MemberFlags.Reference);

    public static TypeReference FloatMapping = new TypeReference(MemberFlags.Option15);

    /// <summary>
    /// IntegerMapping shares MemberFlags.Custom with CharMapping, but MappingFor returns
    /// CharMapping for Custom. Only direct references reach this instance.
    /// </summary>
    public static TypeReference IntegerMapping = new TypeReference(MemberFlags.Custom);

    public static TypeReference DoubleMapping = new TypeReference(MemberFlags.Array);

    public static TypeReference LongMapping = new TypeReference(MemberFlags.Decimal);


    /// <summary>
    /// Returns the shared static instance, so callers that change the result must Clone it first,
    /// as TypeLibLoader does. Flags with no case here, such as Option15, return null.
    /// </summary>
    public static TypeReference MappingFor(MemberFlags kind)
    {
        switch (kind)
        {
            case MemberFlags.Variant:
                return TypeMappings.DefaultMapping;

            case MemberFlags.Byte:
                return TypeMappings.ClassMapping;

            case MemberFlags.Boolean:
                return TypeMappings.StructMapping;

            case MemberFlags.Char:
                return TypeMappings.DelegateMapping;

            case MemberFlags.Decimal:
                return TypeMappings.LongMapping;

            case MemberFlags.DateTime2:
                return TypeMappings.BooleanMapping;

            case MemberFlags.Double:
                return TypeMappings.PointerMapping;

            case MemberFlags.Single:
                return TypeMappings.ObjectMapping;

            case MemberFlags.Int32:
                return TypeMappings.InterfaceMapping;

            case MemberFlags.Int64:
                return TypeMappings.ArrayMapping;

            case MemberFlags.Null:
                return TypeMappings.DecimalMapping;

            case MemberFlags.Custom:
                return TypeMappings.CharMapping;

            case MemberFlags.Int16:
                return TypeMappings.EnumMapping;

            case MemberFlags.String:
                return TypeMappings.StringMapping;

            case MemberFlags.Reference:
                return TypeMappings.ByteMapping;

            case MemberFlags.Array:
                return TypeMappings.DoubleMapping;

            default:
                return null;
        }
    }
}
