using System;

/// <summary>
/// Each field is named after the MemberFlags value passed to it, and MappingFor returns the
/// field built from the same flag.
/// </summary>
public class TypeMappings
{
    public static TypeReference DefaultMapping = new TypeReference(MemberFlags.Variant);

    public static TypeReference ByteMapping = new TypeReference(MemberFlags.Byte);

    public static TypeReference BooleanMapping = new TypeReference(MemberFlags.Boolean);

    public static TypeReference CharMapping = new TypeReference(MemberFlags.Char);

    public static TypeReference Int16Mapping = new TypeReference(MemberFlags.Int16);

    public static TypeReference Int32Mapping = new TypeReference(MemberFlags.Int32);

    public static TypeReference Int64Mapping = new TypeReference(MemberFlags.Int64);

    public static TypeReference DoubleMapping = new TypeReference(MemberFlags.Double);

    public static TypeReference StringMapping = new TypeReference(MemberFlags.String);

    public static TypeReference SingleMapping = new TypeReference(MemberFlags.Single);

    public static TypeReference DateTimeMapping = new TypeReference(MemberFlags.DateTime2);

    public static TypeReference CustomMapping = new TypeReference(MemberFlags.Custom);

    public static TypeReference NullMapping = new TypeReference(MemberFlags.Null);

    public static TypeReference ReferenceMapping = new TypeReference(MemberFlags.Reference);

    public static TypeReference OptionalMapping = new TypeReference(MemberFlags.Optional);

    /// <summary>
    /// The type of the Nothing literal. It shares MemberFlags.Custom with CustomMapping, but
    /// MappingFor returns CustomMapping for Custom. Only direct references reach this instance.
    /// </summary>
    public static TypeReference NothingMapping = new TypeReference(MemberFlags.Custom);

    public static TypeReference ArrayMapping = new TypeReference(MemberFlags.Array);

    public static TypeReference DecimalMapping = new TypeReference(MemberFlags.Decimal);


    /// <summary>
    /// Returns the shared static instance, so callers that change the result must Clone it first,
    /// as TypeLibLoader does. Flags with no case here, such as Optional, return null.
    /// </summary>
    public static TypeReference MappingFor(MemberFlags kind)
    {
        switch (kind)
        {
            case MemberFlags.Variant:
                return TypeMappings.DefaultMapping;

            case MemberFlags.Byte:
                return TypeMappings.ByteMapping;

            case MemberFlags.Boolean:
                return TypeMappings.BooleanMapping;

            case MemberFlags.Char:
                return TypeMappings.CharMapping;

            case MemberFlags.Decimal:
                return TypeMappings.DecimalMapping;

            case MemberFlags.DateTime2:
                return TypeMappings.DateTimeMapping;

            case MemberFlags.Double:
                return TypeMappings.DoubleMapping;

            case MemberFlags.Single:
                return TypeMappings.SingleMapping;

            case MemberFlags.Int32:
                return TypeMappings.Int32Mapping;

            case MemberFlags.Int64:
                return TypeMappings.Int64Mapping;

            case MemberFlags.Null:
                return TypeMappings.NullMapping;

            case MemberFlags.Custom:
                return TypeMappings.CustomMapping;

            case MemberFlags.Int16:
                return TypeMappings.Int16Mapping;

            case MemberFlags.String:
                return TypeMappings.StringMapping;

            case MemberFlags.Reference:
                return TypeMappings.ReferenceMapping;

            case MemberFlags.Array:
                return TypeMappings.ArrayMapping;

            default:
                return null;
        }
    }
}
