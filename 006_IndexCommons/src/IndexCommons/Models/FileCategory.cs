namespace IndexCommons.Models
{
    /// <summary>
    /// The group a file format belongs to.
    /// </summary>
    public enum FileCategory
    {
        Document,
        Media,
        Compressed
    }
}
