/// <summary>
/// Constants declaratrion.
/// </summary>
public enum ParseMode
{
    /// <summary>
    /// Values are 0 to 2. Keep the numbers stable when adding members.
    /// </summary>
    Option0 = 0,

    Option1 = 1,

    Option2 = 2
}
