/// <summary>
/// Constants declaratrion.
/// </summary>
public enum TraversalMode
{
    /// <summary>
    /// Values are 0 to 3. Keep the numbers stable when adding members.
    /// </summary>
    Option0 = 0,

    Option1 = 1,

    Option2 = 2,

    Option3 = 3
}
