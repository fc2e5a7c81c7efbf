using System.Collections;

internal class HashtableCache
{
    /// <summary>
    /// These caches are null until first filled. TypeCodes is built lazily by MapPropertyName,
    /// MemberTypeCodes by MapMemberName.
    /// </summary>
    internal static Hashtable MemberTypeCodes;

    internal static Hashtable CachedTypes;

    internal static Hashtable TypeCodes;
}
