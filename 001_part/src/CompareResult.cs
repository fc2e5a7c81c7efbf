/// <summary>
/// Constants declaratrion.
/// </summary>
public enum CompareResult
{
    /// <summary>
    /// The values -1, 0 and 1 follow the usual comparison convention. Beyond, at 2, lies outside
    /// that convention.
    /// </summary>
    Before = -1,

    Same = 0,

    After = 1,

    Beyond = 2
}
