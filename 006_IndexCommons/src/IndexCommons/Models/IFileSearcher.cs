using Lucene.Net.Documents;

namespace IndexCommons.Models
{
    /// <summary>
    /// Looks up what the index already holds about a file.
    /// </summary>
    public interface IFileSearcher
    {
        Document? TryFindByFullFilenameHash(IndexType type, string fullFilenameHashCode);
        IndexedTextInformation? RetrieveDocumentInfo(Document doc);
        IndexedMediaInformation? RetrieveMediaInfo(Document doc);
    }
}
