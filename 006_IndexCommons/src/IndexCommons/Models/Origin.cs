namespace IndexCommons.Models
{
    /// <summary>
    /// Where an indexed document comes from.
    /// </summary>
    public enum Origin
    {
        File,
        CompressedFile
    }
}
