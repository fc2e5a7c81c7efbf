/// <summary>
/// Constants declaratrion.
/// </summary>
public enum ValidationMode
{
    /// <summary>
    /// Values are 0 to 2. Stored integers depend on these numbers, so they must not be renumbered.
    /// </summary>
    Option0 = 0,

    Option1 = 1,

    Option2 = 2
}
