namespace IndexCommons.Models
{
    /// <summary>
    /// The kind of a file; the index stores its ToString(), so alias names are one value.
    /// </summary>
    public enum FileType
    {
        DocumentFile,
        Word,
        Excel,
        Powerpoint,
        PPT = Powerpoint,
        PDF,
        PDFOCR,
        Text,
        Html,
        HTML = Html,
        Epub,
        EPUB = Epub,
        eBook = Epub,
        Audio,
        Video,
        Image,
        Compressed
    }
}
