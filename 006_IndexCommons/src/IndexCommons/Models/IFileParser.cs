namespace IndexCommons.Models
{
    /// <summary>
    /// A parser for one or more file formats. ParseFile is not part of it, since its result type
    /// differs between document, media and archive parsers; callers cast to the parser class.
    /// </summary>
    public interface IFileParser
    {
        Parser.ApplicationType ApplicationType { get; }
        IndexType ParserIndexType { get; }
        FileType FileParserType { get; }
    }
}
