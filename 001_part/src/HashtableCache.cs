using System.Collections;

internal class HashtableCache
{
    /// <summary>
    /// These caches are null until first filled. TypeCodes is built lazily by MapPropertyName.
    /// </summary>
    internal static Hashtable CachedMethods;

    internal static Hashtable CachedTypes;

    internal static Hashtable TypeCodes;
}
