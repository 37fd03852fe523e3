namespace IndexCommons.Models
{
    /// <summary>
    /// The indexing service, served on the pipe "LuceneIndexPipeline"; parse results are queued
    /// for its writers.
    /// </summary>
    public interface IFileIndexer
    {
        void AddOrUpdateDocumentFileToIndex(TextIndexInformation textIndexInformation);
        void AddOrUpdateMediaFileToIndex(MediaIndexInformation mediaIndexInformation);
        void AddOrUpdateCompressedFileToIndex(CompressedIndexInformation compressedIndexInformation);
    }
}
