namespace IndexCommons.Models
{
    /// <summary>
    /// File size class used by the search filter.
    /// </summary>
    public enum FileSize
    {
        Any,
        All = Any,
        Tiny,
        Small,
        Medium,
        Large,
        Huge
    }
}
