namespace IndexCommons.Models
{
    /// <summary>
    /// The index a file goes to; Documents is the same value as Document.
    /// </summary>
    public enum IndexType
    {
        Unknown,
        Document,
        Documents = Document,
        Media,
        Compressed,
        SevenZip
    }
}
