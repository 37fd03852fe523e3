using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using ServiceWire.NamedPipes;

namespace IndexCommons.Tests;

/// <summary>
/// Plays the indexing service for the tests: one LuceneIndexer on the settings' index folder,
/// served on the pipe the FileAnalyzer sends to, with its three writer loops running.
/// </summary>
public static class TestIndex
{
    private static readonly object Sync = new();
    private static LuceneIndexer? indexer;
    private static NpHost? host;

    public static LuceneIndexer Indexer
    {
        get
        {
            lock (Sync)
            {
                if (indexer == null)
                {
                    var settings = Settings.Load();
                    indexer = new LuceneIndexer(settings.IndexBasePath, ParserInitialization.GetLuceneSearcher(settings), CancellationToken.None);
                    indexer.InitializeFolders();
                    host = new NpHost("LuceneIndexPipeline");
                    host.AddService<IFileIndexer>(indexer);
                    host.Open();
                    foreach (Action<CancellationToken> loop in new Action<CancellationToken>[] { indexer.IndexDocumentFile, indexer.IndexMediaFile, indexer.IndexCompressedFile })
                        new Thread(() => loop(CancellationToken.None)) { IsBackground = true }.Start();
                }
                return indexer;
            }
        }
    }

    public static LuceneSearcher Searcher => ParserInitialization.GetLuceneSearcher();

    /// <summary>Parses the file as the service's crawler would and waits until the index has it.</summary>
    public static bool Analyse(string file, IndexType type = IndexType.Document)
    {
        _ = Indexer;
        bool handled = ParserInitialization.Init().AnalyseDocument(file, true);
        if (handled) WaitUntilIndexed(type, file);
        return handled;
    }

    public static void Add(TextIndexInformation document)
    {
        Indexer.AddOrUpdateDocumentFileToIndex(document);
        WaitUntilIndexed(IndexType.Document, document.FullPath);
    }

    public static void WaitUntilIndexed(IndexType type, string path)
    {
        var deadline = DateTime.Now.AddSeconds(30);
        while (Searcher.TryFindByFullFilenameHash(type, Hasher.Hash(path.ToLower())) == null)
        {
            if (DateTime.Now > deadline) throw new TimeoutException("not indexed: " + path);
            Thread.Sleep(100);
        }
    }

    /// <summary>Full paths of the hits of a document search, prepared as the result list does.</summary>
    public static string[] Paths(IEnumerable<DocumentSearchResult> results) =>
        results.Select(x => { x.PrepareData(x); return x.DocumentInfo.FullPath; }).ToArray();
}
