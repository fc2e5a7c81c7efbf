/// <summary>
/// Constants declaratrion.
/// </summary>
internal enum ExecutionState
{
    /// <summary>
    /// Twelve consecutive values, 0 through 11; a default-initialized ExecutionState holds Option0.
    /// </summary>
    Option0 = 0,

    Option1 = 1,

    Option2 = 2,

    Option3 = 3,

    Option4 = 4,

    Option5 = 5,

    Option6 = 6,

    Option7 = 7,

    Option8 = 8,

    Option9 = 9,

    Option10 = 10,

    Option11 = 11
}
