using System.Diagnostics;
using System.Runtime.CompilerServices;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexWorkerService;
using Microsoft.Extensions.Logging.Abstractions;
using ServiceWire.NamedPipes;
using Xunit;

namespace IndexWorkerService.Tests;

public class WorkerTests
{
    /// <summary>
    /// Plays the installer in a fresh folder: the registry stand-in reads AppData from
    /// $FENVALIO_REGISTRY, and TMPDIR gets a folder of its own, so the pipe (a socket under the
    /// temp folder here) is this run's alone; the indexed folder lies outside it, since the
    /// watcher ignores the temp folder.
    /// </summary>
    static readonly string Root = Path.Combine(Path.GetTempPath(), "fwt-" + Guid.NewGuid().ToString("N")[..8]);

    [ModuleInitializer]
    internal static void Init()
    {
        var key = Path.Combine(Root, "registry", "HKLM", "Software", "Fenvalio");
        Directory.CreateDirectory(key);
        Directory.CreateDirectory(Path.Combine(Root, "t"));
        File.WriteAllText(Path.Combine(key, "AppData"), Path.Combine(Root, "AppData"));
        Environment.SetEnvironmentVariable("FENVALIO_REGISTRY", Path.Combine(Root, "registry"));
        Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "t"));
    }

    static (string path, string id)[] Find(string word)
    {
        try
        {
            var (hits, _) = ParserInitialization.GetLuceneSearcher(Settings.Load()).PerformSearchDocument(IndexType.Document, word, 0, 10, null, null);
            foreach (var hit in hits) hit.PrepareData(hit);
            return hits.Select(h => (h.DocumentInfo.FullPath, h.DocumentInfo.InternalId)).ToArray();
        }
        catch (Exception) { return []; } // no index yet
    }

    static readonly Stopwatch Clock = Stopwatch.StartNew();

    static void WaitFor(string what, Func<bool> done)
    {
        while (!done())
        {
            Assert.True(Clock.Elapsed < TimeSpan.FromSeconds(110), "timed out waiting for " + what);
            Thread.Sleep(500);
        }
    }

    [Fact]
    public async Task WorkerIndexesFolderFollowsChangesRemovesDeletedFilesAndReindexesOnRequest()
    {
        string docs = Path.Combine(Root, "docs");
        string a = Path.Combine(docs, "a.txt"), b = Path.Combine(docs, "sub", "b.html"), c = Path.Combine(docs, "c.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(b)!);
        File.WriteAllText(a, "the zebrafish swims");
        File.WriteAllText(b, "<html><head><title>B</title></head><body>a page about platypus habitats</body></html>");
        var settings = Settings.Load();
        settings.FoldersToIndex = [new FolderWithSettings(docs)];
        settings.OnlyUseComputerWhenIdle = false;
        settings.PreventIndexingOnBattery = false;
        settings.Save();

        using var cts = new CancellationTokenSource();
        var worker = new Worker(NullLogger<Worker>.Instance);
        await worker.StartAsync(cts.Token);
        try
        {
            // crawler: IndexFile parses the batch and sends it over the pipe to the LuceneIndexer
            WaitFor("crawl", () => Find("zebrafish").Select(x => x.path).SequenceEqual([a]) && Find("platypus").Select(x => x.path).SequenceEqual([b]));

            // watcher: a new file and a changed one
            File.WriteAllText(c, "a capybara appears");
            File.WriteAllText(a, "the okapi swims");
            WaitFor("watcher add/change", () => Find("capybara").Length == 1 && Find("okapi").Length == 1 && Find("zebrafish").Length == 0);
            File.Delete(c);
            WaitFor("watcher delete", () => Find("capybara").Length == 0);

            // without the watcher, a deleted file goes at the delete check, which a reindex request
            // over the pipe starts along with the full reindex
            settings = Settings.Load();
            settings.PreventIndexingFilesOnTheFly = true;
            settings.Save();
            Thread.Sleep(3000);
            File.Delete(b);
            string oldId = Find("okapi").Single().id;
            using (var client = new NpClient<IReindex>(new NpEndPoint("LuceneIndexPipeline")))
                client.Proxy.ReindexFiles(true);
            WaitFor("delete check and reindex", () => Find("platypus").Length == 0 && Find("okapi").Single().id != oldId);
        }
        finally
        {
            cts.Cancel();
            await worker.StopAsync(CancellationToken.None);
        }
    }
}
