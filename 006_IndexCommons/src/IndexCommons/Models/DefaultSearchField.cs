namespace IndexCommons.Models
{
    /// <summary>
    /// The field a search term without field prefix is looked up in.
    /// </summary>
    public enum DefaultSearchField
    {
        All,
        FileName,
        Filename = FileName,
        Path,
        Metadata
    }
}
