namespace IndexCommons.Models
{
    /// <summary>
    /// Kind of a text block: normal text or a search hit.
    /// </summary>
    public enum TextBlockType
    {
        Normal,
        None = Normal,
        Blank = Normal,
        Result,
        Search = Result,
        Match = Result,
        SearchTerm = Result,
        Black = Result
    }
}
