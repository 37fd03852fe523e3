namespace IndexWorkerService
{
    /// <summary>
    /// Served by the indexing service on the pipe "LuceneIndexPipeline"; the search app asks it for
    /// a reindex (true: full reindex of every file, false: only new and changed files).
    /// </summary>
    public interface IReindex
    {
        bool IsReindexing { get; }
        void ReindexFiles(bool unconditional);
    }
}
