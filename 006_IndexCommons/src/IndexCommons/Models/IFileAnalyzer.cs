namespace IndexCommons.Models
{
    /// <summary>
    /// Parses files and hands the results on to the indexing service.
    /// </summary>
    public interface IFileAnalyzer
    {
        Dictionary<string, IFileParser> FileParsers { get; }
        string[] SupportedAnalyzerExtensions { get; }
        bool AnalyseDocument(string filename, bool forceIndex, Stream stream = null, Origin origin = Origin.File, DateTime? creationDateOverride = null, DateTime? lastWriteDateOverride = null, long? fileSizeOverride = null);
        IndexType GetIndexTypeFromFilename(string filename);
    }
}
