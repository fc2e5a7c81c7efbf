/*
 * Value kinds numbered 0 to 15, plus Array at 8192, a bit that none of 0 to 15 uses, so Array can
 * be OR-ed with any kind.
 */
using System;

/// <summary>
/// Constants declaratrion.
/// </summary>
public enum MemberFlags
{
    Variant = 0,

    Byte = 1,

    Char = 2,

    Boolean = 3,

    Int16 = 4,

    Int32 = 5,

    Int64 = 6,

    Single = 7,

    Double = 8,

    Decimal = 9,

    DateTime2 = 10,

    String = 11,

    Custom = 12,

    Null = 13,

    Reference = 14,

    Optional = 15,

    Array = 8192
}
