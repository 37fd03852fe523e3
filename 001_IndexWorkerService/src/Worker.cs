/*
 * Runs the indexing service as a hosted background worker that turns file-system state into
 * IndexerAction messages for Consumer's queue. ExecuteAsync opens a named-pipe host exposing the
 * Lucene indexer, logging and reindex control, then starts consumer threads plus producer threads:
 * a watcher that batches live changes, a crawler that sends new or changed files in batches, a
 * deleter that sends indexed files the searcher reports for removal, a thread watcher, and the
 * LuceneIndexer's own per-type loops. It then refreshes throttling values (CPU load, memory,
 * battery permission) once a second as public properties. Producers share restart flags set by
 * settings changes and ReindexFiles, and persist progress in IndexState so a restarted service
 * resumes a crawl or a waiting period.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IndexCommons;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using ServiceWire;
using ServiceWire.NamedPipes;

namespace IndexWorkerService
{
    /// <summary>
    /// Acts as the host, the IReindex service published over the pipe, and the ILog sink whose
    /// methods forward to Serilog.
    /// </summary>
    public class Worker : BackgroundService, IReindex, ILog
    {
        /// <summary>
        /// Builds a named pipe server stream guarded by an explicit access list instead of the
        /// default pipe security.
        /// </summary>
        public class FenvalioNamedPipeServerStreamFactory // ServiceWire 5.5.4 NpHost takes no pipe stream factory
        {
            /// <summary>
            /// Creates the pipe with fixed settings (in/out, the maximum number of server
            /// instances, byte mode, asynchronous I/O), whatever values arrive in the parameters.
            /// </summary>
            public System.IO.Pipes.NamedPipeServerStream Create(string pipeName, System.IO.Pipes.PipeDirection direction, int maxNumberOfServerInstances, System.IO.Pipes.PipeTransmissionMode transmissionMode, System.IO.Pipes.PipeOptions options, int inBufferSize, int outBufferSize)
            {
                System.IO.Pipes.PipeSecurity pSec = new System.IO.Pipes.PipeSecurity();
                // The creator-owner SID and, on the next line, the service SID each get full
                // control of the pipe.
                pSec.AddAccessRule(new System.IO.Pipes.PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.CreatorOwnerSid, null), System.IO.Pipes.PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                pSec.AddAccessRule(new System.IO.Pipes.PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.ServiceSid, null), System.IO.Pipes.PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                // allow read and write access to all authenticated users
                pSec.AddAccessRule(new System.IO.Pipes.PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null), System.IO.Pipes.PipeAccessRights.ReadData | System.IO.Pipes.PipeAccessRights.WriteData | System.IO.Pipes.PipeAccessRights.ReadExtendedAttributes | System.IO.Pipes.PipeAccessRights.WriteExtendedAttributes | System.IO.Pipes.PipeAccessRights.ReadAttributes | System.IO.Pipes.PipeAccessRights.WriteAttributes | System.IO.Pipes.PipeAccessRights.ReadPermissions, System.Security.AccessControl.AccessControlType.Allow));
                // The access list is applied at creation time through NamedPipeServerStreamAcl,
                // and the handle is not inheritable by child processes.
                return System.IO.Pipes.NamedPipeServerStreamAcl.Create(pipeName, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.NamedPipeServerStream.MaxAllowedServerInstances, System.IO.Pipes.PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous, 0, 0, pSec, System.IO.HandleInheritability.None, 0);
            }
        }
        private readonly ILogger<Worker> _logger;


        internal const int MaxMessagesToBuffer = 50;
        const string IndexPipeName = "LuceneIndexPipeline";

        NpHost Server;

        /// <summary>
        /// Baseline that SettingsFileChanged compares each newly loaded settings file against; it
        /// is replaced after every comparison.
        /// </summary>
        private Settings lastSettings = Settings.Load();
        /// <summary>
        /// Restart flags, set by SettingsFileChanged and ReindexFiles; each producer clears its own
        /// flag at the top of its cycle and polls it to stop early.
        /// </summary>
        private bool restartFileSystemWatcher = false;
        private bool restartDeleter = false;
        private bool restartCrawler = false;

        /// <summary>
        /// Assigned in ExecuteAsync before the producer threads start, and handed to both the file
        /// watcher and the crawler so they skip these paths.
        /// </summary>
        private string[] IgnoreDirectories { get; set; }

        private List<Thread> ConsumerTasks { get; set; }
        private List<Thread> ProducerTasks { get; set; }

        CancellationTokenSource CancellationTokenSource;


        Task BackgroundTask;


        /// <summary>
        /// Serializes IndexState load-modify-save sequences between ReindexFiles, which runs on a
        /// pipe call, and the crawler thread.
        /// </summary>
        private object LockObject = new object();

        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// True while the crawler is in a crawl pass; published through IsReindexing.
        /// </summary>
        private bool CurrentlyIndexing = false;
        /// <summary>
        /// Null when the processor counter cannot be created, in which case ExecuteAsync reports a
        /// fixed load instead.
        /// </summary>
        private PerformanceCounter? perfCounter { get; set; }
        /// <summary>
        /// These values are rewritten about once a second by ExecuteAsync and read from other
        /// threads; the crawler checks IndexingIsPermitted between batches.
        /// </summary>
        public bool IndexingIsPermitted { get; private set; }
        public float CurrentCPULoad { get; private set; }
        public float MaxCPULoad { get; private set; }
        public int NumberOfIndexerCurrentlyRunning { get; private set; }
        public long MemoryAvailableForIndexers { get; private set; }
        public double WaitTimeForNextMessage { get; private set; }
        internal LuceneIndexer LuceneIndex { get; private set; }

        private void HandleMessage(string message)
        {
            Console.WriteLine("Received message: Id=" + message);
        }

        /// <summary>
        /// Writes a status line every five seconds until the token is cancelled; the cancellation
        /// raised inside Task.Delay ends the loop.
        /// </summary>
        private async Task BackgroundWork(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    Console.WriteLine($"Service running at: {DateTime.Now}");
                    await Task.Delay(5000, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // catch and stop
                    break;
                }
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // BackgroundService runs ExecuteAsync synchronously up to its first await, so yielding
            // here lets host startup continue while the setup below runs.
            await Task.Yield();
            // Starts at full load so nothing sees the machine as idle before the first real
            // measurement.
            CurrentCPULoad = 100;
            Process proc = Process.GetCurrentProcess();
            // Idle priority gives every other process on the machine precedence over indexing
            // work.
            proc.PriorityClass = ProcessPriorityClass.Idle;
            try
            {
                // The first NextValue of a rate counter returns 0, so the counter is primed here
                // and read again later.
                perfCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                perfCounter.NextValue();
            }
            catch {
                perfCounter = null;
            }
            Settings settings = Settings.Load();
            // The index base folder must exist before the LuceneIndexer opens and initializes its
            // folders under it.
            Directory.CreateDirectory(settings.IndexBasePath);
            var luceneSearcher = ParserInitialization.GetLuceneSearcher(settings);
            LuceneIndexer luceneIndex = LuceneIndex = new LuceneIndexer(settings.IndexBasePath, luceneSearcher, stoppingToken);
            luceneIndex.InitializeFolders();
            Stats stats = new Stats();
            new SettingsStorage<IndexState>().SetFileAccessToEverybody();
            new SettingsStorage<Settings>().SetFileAccessToEverybody();

           
                // Publishes the indexer, logging and this worker's IReindex implementation on the
                // pipe named by IndexPipeName; Open is called before any consumer or producer
                // starts.
                NpHost host = new NpHost(IndexPipeName, this, stats);
                host.AddService<IFileIndexer>(luceneIndex);
                host.AddService<ILogging>(new Logging());
                host.AddService<IReindex>(this);
                host.Open();
            
            // Worked example: 8,000,000,000 bytes free gives 8e9 / 1.2e9 = 6 by memory, and 8
            // cores give (8*3+2)/4 = 6 by CPU, so 6 consumers; each side is at least 1.
            long availableMemory = MemoryInfo.GetAvailableMemory();
            // use one consumer for each 1.2 gb of available memory
            long consumersCountPerMemory = Math.Max((availableMemory) / (1200 * 1000 * 1000), 1);
            // relax the number of consumers, because they are mainly searching for files
            int consumersCountPerCPUs = Math.Max((int)((ProcessorCores.GetNumberOfCores() * 3 + 2) / 4), 1);
            int consumersCount = (int)Math.Min(consumersCountPerCPUs, consumersCountPerMemory);
            // Index folders, the Windows folder, the temp folder and the service's own folder are
            // excluded so the service does not index its own output or system churn.
            IgnoreDirectories = new string[] { luceneSearcher.DocumentIndexPath,
                luceneSearcher.MediaIndexPath,
                System.Environment.GetFolderPath(Environment.SpecialFolder.Windows),
            Path.GetTempPath(), Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()!.Location!)
            };

            // StartSingleConsumer starts each thread immediately, so consumers are already waiting
            // on the queue before any producer runs.
            ConsumerTasks = new List<Thread>(StartConsumers(consumersCount, this, stoppingToken));

            ProducerTasks = new List<Thread>();
            // Producers are only created here and all started together in the loop below, after
            // ProducerTasks is fully filled.
            ProducerTasks.Add(new Thread(() => ProduceFileSystemWatcherAsync(stoppingToken)));
            ProducerTasks.Add(new Thread(() => ProduceFileSystemCrawlerAsync(stoppingToken)));
            ProducerTasks.Add(new Thread(() => ProduceIndexDeleterAsync(stoppingToken)));
            // The thread watcher receives consumersCount so it can restore the consumer pool to
            // that size.
            ProducerTasks.Add(new Thread(() => ProduceThreadWatcherAsync(stoppingToken,consumersCount)));
            ProducerTasks.Add(new Thread(() => luceneIndex.IndexDocumentFile(stoppingToken)));
            ProducerTasks.Add(new Thread(() => luceneIndex.IndexMediaFile(stoppingToken)));
            ProducerTasks.Add(new Thread(() => luceneIndex.IndexCompressedFile(stoppingToken)));

            

            foreach (var task in ProducerTasks)
            {
                task.Start();
            }


            // Two readings one second apart give the counter a proper interval, so the first value
            // used in the loop is a real load.
            if (perfCounter != null)
            {
                perfCounter.NextValue();
            }
            Thread.Sleep(1000);
            if (perfCounter != null)
            {
                perfCounter.NextValue();
            }
            long cnt = 0;
            // Each pass refreshes the throttling properties and then waits one second, until the
            // host stops.
            while (!stoppingToken.IsCancellationRequested)
            {

                // Settings are reloaded only every fifth pass, roughly every five seconds.
                if (cnt % 5 == 0)
                    settings = Settings.Load();
                // With PreventIndexingOnBattery set, indexing is permitted only while Battery
                // reports AC power.
                if (settings.PreventIndexingOnBattery)
                    IndexingIsPermitted = Battery.ComputerIsOnAC();
                else
                    IndexingIsPermitted = true;
                if (settings.OnlyUseComputerWhenIdle)
                {
                    // Counts running processes named IndexFile, as reported by
                    // NumberOfIndexerRunning.
                    NumberOfIndexerCurrentlyRunning = NumberOfIndexerRunning();
                    // Leaves about three processors free, clamped to 40–80 percent: 8 processors
                    // give 100/8*5 = 62.5; 4 give 25, raised to 40; 16 give 81.25, lowered to 80.
                    MaxCPULoad = 100f / Environment.ProcessorCount * (Environment.ProcessorCount - 3);
                    if (MaxCPULoad < 40) MaxCPULoad = 40;
                    if (MaxCPULoad > 80) MaxCPULoad = 80;

                    WaitTimeForNextMessage = 3;
                    // Available memory in 250 MB units: 2,000,000,000 bytes gives 8.
                    MemoryAvailableForIndexers = MemoryInfo.GetAvailableMemory() / (250 * 1000 * 1000);
                    // With no memory units left and no IndexFile process running, one unit is
                    // granted anyway so work can still go on.
                    if (MemoryAvailableForIndexers <= 0 && NumberOfIndexerCurrentlyRunning <= 0)
                        MemoryAvailableForIndexers = 1;
                }
                else
                {
                    // Without the idle-only setting the limits are effectively lifted: a load
                    // ceiling above 100 percent, a short wait, and 256 memory units.
                    NumberOfIndexerCurrentlyRunning = 0;
                    MaxCPULoad = 110;
                    WaitTimeForNextMessage = 0.2;
                    MemoryAvailableForIndexers = 256;
                }
                if (perfCounter != null)
                {
                    CurrentCPULoad = perfCounter.NextValue();
                }
                else
                {
                    // Without a counter the load is reported as a fixed 80.
                    CurrentCPULoad = 80;
                }
                cnt++;
                // No token is passed, so after a stop request the loop exits only once this delay
                // completes.
                await Task.Delay(1000);
            }
        }

        private static int NumberOfIndexerRunning()
        {
            // Counts processes by name; this service's own process counts only if it carries that
            // name.
            Process[] pname = Process.GetProcessesByName("IndexFile");
            return pname.Length;
        }

        private static Thread[] StartConsumers(int consumersCount, Worker worker, CancellationToken cancellationToken)
        {
            // Consumer positions run from 1 to consumersCount; replacements started later by the
            // thread watcher number from 9 upward.
            return Enumerable.Range(1, consumersCount).Select(i => StartSingleConsumer(i, worker, cancellationToken)).ToArray();
        }

        private static Thread StartSingleConsumer(int position, Worker worker, CancellationToken cancellationToken)
        {
            var thread = new Thread(() => new Consumer(position, worker).BeginConsume(cancellationToken));
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Every four seconds drops consumer threads that have ended and starts at most one
        /// replacement per check, so a pool of 6 missing 2 threads is refilled over two checks.
        /// </summary>
        private void ProduceThreadWatcherAsync(CancellationToken token, int consumersCount)
        {
            Serilog.Log.Debug($"Checking threads");
            int currentMaxPos = 9;
            while (!token.IsCancellationRequested)
            {
                // Sleeps in one-second steps so a cancellation is noticed within about a second
                // instead of after the full four.
                for (int i = 0; i < 4; i++)
                {
                    Thread.Sleep(1000);
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                }
                if (token.IsCancellationRequested)
                    return;
                try
                {
                    // Rebuilding the list keeps only live threads, so its Count is the number of
                    // consumers actually running.
                    ConsumerTasks = ConsumerTasks.Where(x => x.IsAlive).ToList();
                    if (ConsumerTasks.Count < consumersCount)
                    {
                        ConsumerTasks.Add(StartSingleConsumer(currentMaxPos++, this, token));
                        // The logged number is the next position to hand out, since currentMaxPos
                        // has already been incremented.
                        Serilog.Log.Debug($"Starting new Thread {currentMaxPos}");
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Plain text prefix test, ignoring case: C:\Data matches C:\Data\Docs, and because no
        /// separator is checked it also matches C:\Data2.
        /// </summary>
        bool ContainsPathOrSuperordinate(List<string> items, string path)
        {
            foreach (var item in items)
            {
                if (path.StartsWith(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        void SettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            // Created, deleted and renamed events are ignored; only in-place changes of the
            // settings file lead to a reload.
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }
          
            var newSettings = Settings.Load();
            // Only index-relevant differences, as judged by IndexSettingsEquals, restart the three
            // producers; other edits just update the baseline.
            if (!lastSettings.IndexSettingsEquals(newSettings))
            {
                restartCrawler = true;
                restartDeleter = true;
                restartFileSystemWatcher = true;
            }
            lastSettings = newSettings;
        }
        /// <summary>
        /// Watches the settings file for the life of the thread and, on each cycle, builds a
        /// FileWatcher from fresh settings, keeping it until cancellation or a restart request.
        /// </summary>
        private void ProduceFileSystemWatcherAsync(CancellationToken token)
        {
            string settingsFilename = new SettingsStorage<Settings>().SettingsFile;
            // updateLock guards lastUpdate, which maps a changed path to the time of its latest
            // change event and is shared by all pending debounce continuations.
            object updateLock = new object();
            Dictionary<string, DateTime> lastUpdate = new Dictionary<string, DateTime>();
          
            var settingsWatcher = new FileSystemWatcher(Path.GetDirectoryName(settingsFilename)!, Path.GetFileName(settingsFilename));
            settingsWatcher.NotifyFilter =  NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            settingsWatcher.Changed += SettingsFileChanged;
            settingsWatcher.EnableRaisingEvents = true;
            while (!token.IsCancellationRequested)
            {
                
                // Cleared before settings are read, so a change arriving during the rebuild sets
                // it again and triggers one more rebuild.
                restartFileSystemWatcher = false;
               
                Settings settings = Settings.Load();
                var luceneSearcher = ParserInitialization.GetLuceneSearcher(settings);
                FileAnalyzer fileAnalyzer = ParserInitialization.Init();
                string winDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                string tempPath = Path.GetTempPath();
                var foldersToWatch = GetFoldersToWatch(settings.FoldersToIndex);

                var useFileFunction = CreateUseFileFunction(settings);

                Serilog.Log.Debug($"Settings: {JsonConvert.SerializeObject(settings)}");
                // With PreventIndexingFilesOnTheFly set, no watcher is created, but the wait loop
                // below still runs so a later settings change can turn watching on.
                FileWatcher indexFileWatcher = settings.PreventIndexingFilesOnTheFly ? null : new FileWatcher(foldersToWatch.ToArray(), IgnoreDirectories, useFileFunction, token, (ctoken, filename) =>
                {
                    lock (updateLock)
                    {
                        // Repeated events for the same file only move its timestamp forward, so
                        // the file is sent once after it has been quiet for five seconds.
                        lastUpdate[filename] = DateTime.Now;
                    }
                    // A timer may fire a moment before the clock shows 5 s have passed, which would
                    // leave the last change unsent, so the check waits a little longer.
                    Task.Delay(5100).ContinueWith(async x =>
                    {
                        var files = new HashSet<string>();
                        lock (updateLock)
                        {
                            // A batch is sent when the newest change is over five seconds old, or
                            // when at least 40 entries are already over five seconds old while
                            // other files still change.
                            if (lastUpdate.Any())
                            {
                                var maxDate = lastUpdate.Max(e => e.Value).AddSeconds(5);
                                var changesOlderThan5Seconds = lastUpdate.Where(i => i.Value.AddSeconds(5) < DateTime.Now);
                                if (maxDate < DateTime.Now || changesOlderThan5Seconds.Count() >= 40)
                                {
                                    // At most 40 quiet files go per message and are removed from
                                    // the map; a burst of 100 changed files drains as 40, 40 and
                                    // 20 across later continuations, since one continuation runs
                                    // per change event.
                                    files = changesOlderThan5Seconds.Take(40).Select(s => s.Key).ToHashSet();
                                    lastUpdate = lastUpdate.Where(d => !files.Contains(d.Key)).ToDictionary(i => i.Key, x => x.Value);
                                }

                            }
                        }
                        if (files.Any())
                        {
                            Serilog.Log.Debug($"Thread running: {DateTime.Now}   Files: {files.Count()}");
                            var message = new IndexerAction( files.ToArray(), IndexMode.AddOrUpdate);
                            Consumer.AddToQueue(message, ctoken);
                        }
                    });

                }, async (ctoken, filename) =>
               {
                   var compressedDocs = luceneSearcher.GetCompressedDocuments(IndexType.Document);
                   var docsInZip = compressedDocs.Where(x => x.StartsWith(filename, StringComparison.InvariantCultureIgnoreCase)).Concat(new string[1] { filename }).ToArray();
                   var compressedMedia = luceneSearcher.GetCompressedDocuments(IndexType.Media);
                   var mediaInZip = compressedMedia.Where(x => x.StartsWith(filename, StringComparison.InvariantCultureIgnoreCase)).Concat(new string[1] { filename }).ToArray();
                   var message = new IndexerAction( docsInZip, IndexMode.DeleteFromDocument);
                   Consumer.AddToQueue(message, ctoken);
                   message = new IndexerAction( mediaInZip, IndexMode.DeleteFromMedia);
                   Consumer.AddToQueue(message, ctoken);
               });

                try
                {
                    // Polls once a second for cancellation or a restart request; the finally block
                    // disposes the watcher before the next cycle builds a new one.
                    while (!token.IsCancellationRequested && !restartFileSystemWatcher)
                    {
                        Thread.Sleep(1000);
                    }
                }
                finally
                {
                    indexFileWatcher?.Dispose();
                }
            }
            Serilog.Log.Debug($"done publishing, closing Watcher writer");
        }

        /// <summary>
        /// Sorting by length puts parents first, so a nested folder already covered by a shorter
        /// kept prefix is dropped: C:\Data and C:\Data\Docs yield only C:\Data.
        /// </summary>
        private List<string> GetFoldersToWatch(List<FolderWithSettings> folders)
        {
            string[] folderNames = folders.Select(x => x.Folder).OrderBy(x => x.Length).ToArray();
            var combinedWatcherFolders = new List<string>();

            foreach (string folderName in folderNames)
            {
                if (!ContainsPathOrSuperordinate(combinedWatcherFolders, folderName))
                {
                    combinedWatcherFolders.Add(folderName);
                }
            }

            return combinedWatcherFolders;
        }

        /// <summary>
        /// Builds the per-file filter: the active extensions from FormatConfig, adjusted by every
        /// configured folder whose path prefixes the file.
        /// </summary>
        private Func<string, bool> CreateUseFileFunction(Settings settings)
        {
            string[] baseExtensions = settings.FormatConfig.Where(x => x.Active).Select(x => x.Extension).ToArray();

            var folderExtensionsByFolderNameLength = settings.FoldersToIndex.OrderBy(x => x.Folder.Length).ToArray();

            return (file) =>
            {
                // The extension is compared without its dot and ignoring case; a file without an
                // extension yields an empty string.
                var extension = Path.GetExtension(file).TrimStart('.').ToLower();

                var extensions = baseExtensions;

                // Folders are applied shortest first, so a deeper folder's changes win: base {pdf,
                // docx}, C:\Data removing pdf and C:\Data\Pdfs adding pdf makes C:\Data\Pdfs\a.pdf
                // accepted again.
                foreach (FolderWithSettings folderInfo in folderExtensionsByFolderNameLength)
                {
                    if (file.StartsWith(folderInfo.Folder, StringComparison.InvariantCultureIgnoreCase))
                    {
                        extensions = extensions
                                    .Except(folderInfo.MinusExtensions, StringComparer.InvariantCultureIgnoreCase)
                                    .Union(folderInfo.PlusExtensions, StringComparer.InvariantCultureIgnoreCase)
                                    .Distinct(StringComparer.InvariantCultureIgnoreCase)
                                    .ToArray();
                    }
                }

                return extensions.ToHashSet().Contains(extension, StringComparer.InvariantCultureIgnoreCase);
            };
        }

        public bool IsReindexing => CurrentlyIndexing;

        /// <summary>
        /// Resets the persisted crawl state and raises all restart flags; with unconditional set,
        /// the next pass indexes every file in Create mode instead of only changed ones.
        /// </summary>
        public void ReindexFiles(bool unconditional)
        {
            lock (LockObject)
            {
                IndexState IndexState = IndexState.Load();
                IndexState.FullIndexComplete = false;
                IndexState.DoingFullIndex = unconditional;
                IndexState.LastIndexedFiles = new string[0];
                // Clearing the waited seconds makes the crawler start a new pass instead of
                // continuing its waiting period.
                IndexState.SecondsAlreadyWaitedForReindex = 0;
                IndexState.NextIndexUpdateStart = DateTime.Now;
                IndexState.Save();
                restartCrawler = true;
                restartDeleter = true;
                restartFileSystemWatcher = true;
                Serilog.Log.Debug("Restarting full index");
            }
        }

        /// <summary>
        /// Crawl loop: each pass finds new or changed files, sends them in batches, then waits
        /// HoursToFullReindex hours, saving progress so a restart resumes where it left off.
        /// </summary>
        private void ProduceFileSystemCrawlerAsync(CancellationToken token)
        {
           
            // Gives the watcher, deleter and consumers a head start before the first crawl.
            Thread.Sleep(5000);
            
            while (!token.IsCancellationRequested)
            {
                    lock (LockObject)
                    {
                        // A restart request marks the full index as incomplete before the new pass
                        // begins.
                        if (restartCrawler)
                        {
                            IndexState IndexState = IndexState.Load();
                            IndexState.FullIndexComplete = false;
                            IndexState.Save();
                        }
                        restartCrawler = false;
                    }
                    // While indexing is not permitted, the loop only sleeps a second and checks
                    // again.
                    if (IndexingIsPermitted)
                    {
                        Serilog.Log.Debug("Starting Crawler");

                        FileSystemCrawler fileIndexer = new FileSystemCrawler();


                        Settings settings = Settings.Load();
                        var luceneSearcher = ParserInitialization.GetLuceneSearcher(settings);
                        FileAnalyzer fileAnalyzer = ParserInitialization.Init();

                        var useFileFunction = CreateUseFileFunction(settings);

                        int filesCountPerCycle = settings.IndexBatchSize;
                        try
                        {
                            int cnt = 0;
                            IndexState state = IndexState.Load();

                            // A positive waited-seconds count means the last pass finished and its
                            // wait was interrupted, so the crawl is skipped and only the remaining
                            // wait runs.
                            if (!(state.SecondsAlreadyWaitedForReindex > 0))
                            {
                                Serilog.Log.Debug("Starting reindex");
                                CurrentlyIndexing = true;
                                var foldersToWatch = GetFoldersToWatch(settings.FoldersToIndex);

                                // An empty LastIndexedFiles marks a fresh pass, so its start time
                                // is recorded now; a resumed pass keeps the start time of the run
                                // it continues.
                                if (!state.LastIndexedFiles.Any())
                                {
                                    state.NextIndexUpdateStart = DateTime.Now;
                                    state.Save();
                                    state = IndexState.Load();
                                }
                                var lastIndexStartDate = state.LastIndexUpdateStart;
                                var lastIndexStopDate = state.LastIndexUpdateStop;
                                var starttime = DateTime.Now;
                                var filesToAnalyze = fileIndexer.CrawlDirectoriesAsList(foldersToWatch.ToArray(), IgnoreDirectories, useFileFunction, token);

                                var filesInIndex = luceneSearcher.GetAllIndexedFilesAndModifiedDate(token);
                                // Indexed dates get one second of tolerance: a file indexed at
                                // 10:00:00 and modified at 10:00:00.8 does not count as changed.
                                var existingFilesDictionary = filesInIndex.ToDictionary(x => x.Item1, x => x.Item2.AddSeconds(1), StringComparer.InvariantCultureIgnoreCase);
                                // A file is kept unless, outside a full index, it is older than
                                // the last pass start and already indexed; in that case only a
                                // date after the indexed one keeps it. Files not in the index make
                                // the left side true, so the dictionary lookup runs only for known
                                // files.
                                filesToAnalyze = filesToAnalyze.Where(x => (state.DoingFullIndex != true && x.Item2 < lastIndexStartDate && existingFilesDictionary.ContainsKey(x.Item1)) == false || x.Item2 > (existingFilesDictionary[x.Item1])).ToList();
                                var loadingtime = DateTime.Now;
                                // The interleave gives each index type a steady share of every
                                // batch instead of sending one type after another.
                                filesToAnalyze = InterleaveFilesByIndexType(fileAnalyzer, filesToAnalyze);
                                int skipFirstNFiles = 0;
                                var alreadyIndexedFilesList = state.LastIndexedFiles.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                                // Resume: counts files up to the first one named in
                                // LastIndexedFiles, then backs off 300 so the files around the
                                // stop point are sent again; a match at position 1200 skips 900.
                                if (alreadyIndexedFilesList.Count > 0)
                                {
                                    foreach (var fileInfo in filesToAnalyze)
                                    {
                                        if (alreadyIndexedFilesList.Contains(fileInfo.Item1))
                                        {
                                            break;
                                        }
                                        // If no remembered file is found, the count reaches the
                                        // whole list, so all but the last 300 files are skipped.
                                        skipFirstNFiles++;
                                    }
                                    skipFirstNFiles -= 300;
                                    if (skipFirstNFiles < 0)
                                        skipFirstNFiles = 0;
                                }
                                // Skipped files modified at or after the last pass stopped are
                                // appended at the end so changes made meanwhile are not lost.
                                var lateFilesAlreadyIndexed = lastIndexStopDate != null ? filesToAnalyze.Take(skipFirstNFiles).Where(x => x.Item2 >= lastIndexStopDate).ToArray() : Array.Empty<(string, DateTime)>();
                                var filesToIndex = filesToAnalyze.Skip(skipFirstNFiles).Concat(lateFilesAlreadyIndexed).Select(x => x.Item1).ToList();
                                var ordertime = DateTime.Now;
                                Serilog.Log.Debug($"Fetching all files duration: {(loadingtime - starttime).TotalMilliseconds}    {(ordertime - loadingtime).TotalMilliseconds}");

                                bool indexingIsPermitted = IndexingIsPermitted;
                                while (!token.IsCancellationRequested && filesToIndex.Any())
                                {
                                    var startOfIterationTime = DateTime.Now;
                                    // IndexBatchSize files per message; with 50, a list of 120
                                    // files goes out as 50, 50 and 20.
                                    var filesToIndexPacket = filesToIndex.Take(filesCountPerCycle).ToArray();
                                    lock (LockObject)
                                    {
                                        if (!restartCrawler)
                                        {
                                            {
                                                state = IndexState.Load();
                                                // Remembers the first 8 names of each batch, keeping
                                                // the newest 100, which is what the resume search
                                                // above looks for.
                                                state.LastIndexedFiles = state.LastIndexedFiles.Concat(filesToIndexPacket.Take(8)).TakeLast(100).ToArray();
                                                state.Save();
                                            }
                                        }
                                    }
                                    if (filesToIndexPacket.Length == 0)
                                    {
                                        break;
                                    }

                                    // A full index uses Create mode; otherwise files are added or
                                    // updated.
                                    var iMessage = new IndexerAction(filesToIndexPacket.ToArray(), state.DoingFullIndex == true ? IndexMode.Create : IndexMode.AddOrUpdate);
                                    var startOfFillMessageTime = DateTime.Now;
                                    Serilog.Log.Debug($"Crawl duration ({(filesCountPerCycle)}): {(startOfFillMessageTime - startOfIterationTime).TotalMilliseconds}");
                                    Consumer.AddToQueue(iMessage, token);
                                    filesToIndex = filesToIndex.Skip(filesCountPerCycle).ToList();
                                    cnt++;

                                    if ((cnt % 10) == 0)
                                    {
                                        Serilog.Log.Debug($"INDEXED DOCUMENTS  {(0)}  :{filesToIndexPacket.FirstOrDefault()}");

                                        Serilog.Log.Debug($"THREADS  {(ConsumerTasks?.Where(x => x.IsAlive).Count())}   {(ProducerTasks != null ? string.Join(", ", ProducerTasks.Select(x => x.ThreadState + "/Alive: " + x.IsAlive)) : "")}");
                                    }
                                    // The snapshot decides below whether the pass may be recorded
                                    // as finished; a battery stop leaves LastIndexedFiles intact
                                    // so the next pass resumes.
                                    indexingIsPermitted = IndexingIsPermitted;
                                    if (restartCrawler || !indexingIsPermitted)
                                    {
                                        break;
                                    }
                                }
                                if (!token.IsCancellationRequested && indexingIsPermitted)
                                {
                                    lock (LockObject)
                                    {
                                        {
                                            state = IndexState.Load();
                                            // A pass interrupted by a restart request still
                                            // advances the update start time and clears the resume
                                            // list, but is not marked complete.
                                            if (!restartCrawler)
                                            {
                                                state.FullIndexComplete = true;
                                                state.LastFullIndexDone = DateTime.Now;
                                                state.DoingFullIndex = false;
                                            }
                                            // The next pass's date filter uses the time this pass
                                            // started, so files changed during the crawl are
                                            // caught.
                                            state.LastIndexUpdateStart = state.NextIndexUpdateStart;
                                            state.LastIndexedFiles = new string[0];
                                            state.Save();
                                        }

                                    }
                                }
                                state = IndexState.Load();
                                {
                                    // The stop time is written even after cancellation; the next
                                    // pass uses it to pick late changes among skipped files.
                                    state.LastIndexUpdateStop = DateTime.Now;
                                    state.Save();
                                }
                                state = IndexState.Load();
                            }
                            CurrentlyIndexing = false;

                            if (!token.IsCancellationRequested)
                            {
                                Serilog.Log.Debug("Waiting ");
                                settings = Settings.Load();
                                var stp = state.SecondsAlreadyWaitedForReindex;
                                // With HoursToFullReindex 24 the wait is 86,400 one-second steps,
                                // starting from the saved count, so a saved 3601 continues from
                                // there.
                                for (long second = stp ?? 0; second < 60L * 60L * settings.HoursToFullReindex; second++)
                                {
                                    Thread.Sleep(1000);
                                    if (restartCrawler)
                                    {
                                        lock (LockObject)
                                        {
                                            state = IndexState.Load();
                                            state.SecondsAlreadyWaitedForReindex = 0;
                                            state.Save();
                                        }
                                        break;
                                    }
                                    else if (token.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                    else if ((second % 60) == 0)
                                    {
                                        lock (LockObject)
                                        {
                                            state = IndexState.Load();
                                            // Saved as second + 1 every minute, including at 0, so
                                            // the stored count is positive from the first second
                                            // and a restarted service skips straight to waiting.
                                            state.SecondsAlreadyWaitedForReindex = (int)(second + 1);
                                            state.Save();
                                        }
                                    }
                                }
                            }
                            // After a full wait the counter returns to 0 so the next cycle crawls;
                            // after cancellation it is left for the restarted service to resume.
                            if (!token.IsCancellationRequested)
                            {
                                state = IndexState.Load();
                                state.SecondsAlreadyWaitedForReindex = 0;
                                state.Save();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the message is logged; the loop continues with the next cycle
                            // after its one-second sleep.
                            Serilog.Log.Error(ex.Message);
                        }
                    }
                    Thread.Sleep(1000);
            }
            Serilog.Log.Debug($"done publishing, closing crawler writer");
        }

        /// <summary>
        /// Merges files by index type in proportion to group size: 100 documents and 50 media give
        /// factors 1.0 and 0.5, so output settles at two documents for each media file.
        /// </summary>
        private List<(string, DateTime)> InterleaveFilesByIndexType(FileAnalyzer fileAnalyzer, List<(string, DateTime)> filesToAnalyze)
        {
            var result = new List<(string, DateTime)>(filesToAnalyze.Count);
            if (filesToAnalyze.Any())
            {
                var typeGroup = filesToAnalyze.GroupBy(file => fileAnalyzer.GetIndexTypeFromFilename(file.Item1));
                var maxCount = typeGroup.Max(x => x.Count());
                var workInformation = new List<IndexGroupInfo>();
                foreach (var eTypeGroup in typeGroup)
                {
                    // Factors lie in (0, 1]; the largest group has 1 and every group has at least
                    // one file, so each group's value eventually passes 1 and the loop ends.
                    var factor = (double)eTypeGroup.Count() / maxCount;
                    var iterator = new IndexGroupInfo() { Factor = factor, IndexType = eTypeGroup.Key, Filenames = eTypeGroup.ToArray() };
                    workInformation.Add(iterator);
                }

                while (true)
                {
                    
                    for (int i = 0; i < workInformation.Count; i++)
                    {
                        workInformation[i].CurrentValue += workInformation[i].Factor;
                        // The strict comparison means a factor of 1.0 first emits on the second
                        // round, when its value reaches 2.0.
                        if (workInformation[i].CurrentValue > 1)
                        {
                            workInformation[i].CurrentValue -= 1;
                            result.Add(workInformation[i].Filenames[workInformation[i].Position]);
                            workInformation[i].Position++;
                        }
                    }
                    // Finished groups are dropped so the loop ends once every file has been
                    // emitted.
                    workInformation = workInformation.Where(x => !x.EOQ()).ToList();
                    if (workInformation.Count <= 0)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Per-type cursor for the interleave: Factor is added each round, and a file is taken
        /// whenever CurrentValue exceeds 1.
        /// </summary>
        private class IndexGroupInfo
        {
            public double Factor;
            public double CurrentValue;
            public IndexType IndexType;
            public (string, DateTime)[] Filenames;
            public int Position;
            public bool EOQ() => Position >= Filenames.Length;

            public IndexGroupInfo()
            {
                Position = 0;
                CurrentValue = 0.0;
            }
        }
        /// <summary>
        /// Deletion loop: for each index type, finds indexed entries the searcher reports as
        /// removable, queues them in batches, then waits HoursToDeleteCheck hours with the same
        /// saved-progress scheme as the crawler.
        /// </summary>
        private void ProduceIndexDeleterAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                restartDeleter = false;

                var fileParser = ParserInitialization.CreateFormatsWithParserConfiguration();
                Settings settings = Settings.Load();
                var luceneSearcher = ParserInitialization.GetLuceneSearcher(settings);
                var filesToIndex = new (IndexType, IndexMode)[] { (IndexType.Document, IndexMode.DeleteFromDocument), (IndexType.Media, IndexMode.DeleteFromMedia), (IndexType.Compressed, IndexMode.DeleteFromCompressed) };

                var useFileFunction = CreateUseFileFunction(settings);
                int filesCountPerCycle = settings.IndexBatchSize;

                var state = IndexState.Load();
                // A positive saved wait means the last check finished, so only the remaining wait
                // runs.
                if (!(state.SecondsAlreadyWaitedForDeletion > 0))
                {

                    try
                    {
                        foreach (var filesToIndexTuple in filesToIndex)
                        {

                            var foundFiles = luceneSearcher.GetAllIndexedDocuments(filesToIndexTuple.Item1, token);
                            var zipFileContent = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                            var allAvailableFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                            foreach (var file in foundFiles)
                            {
                                // Collects the names of entries inside indexed archives so they
                                // are not checked as ordinary files below.
                                var zipFiles = LuceneSearcher.GetFilesInZip(file, fileParser, useFileFunction, zipFileContent, token);
                                foreach (var zipFile in zipFiles)
                                {
                                    allAvailableFiles.Add(zipFile);
                                }
                            }
                            // Names are compared after turning '/' into the platform separator,
                            // matching how the archive entries were collected.
                            foundFiles = foundFiles.Where(x => !allAvailableFiles.Contains(x.Replace('/', Path.DirectorySeparatorChar))).ToArray();
                            while (foundFiles.Any())
                            {
                                var foundFilesPacket = foundFiles.Take(filesCountPerCycle).ToArray();
                                // The searcher decides which names in the batch leave the index;
                                // an empty result sends no message.
                                var deleteFilesPacket = luceneSearcher.GetDocumentsToBeDeletedFromIndex(foundFilesPacket, useFileFunction, token);
                                if (deleteFilesPacket.Any())
                                {
                                    var iMessage = new IndexerAction( deleteFilesPacket.ToArray(), filesToIndexTuple.Item2);
                                    Consumer.AddToQueue(iMessage, token);
                                }
                                // A restart request ends both the batch loop and the type loop,
                                // and the wait below then resets its counter and returns to the
                                // top.
                                if (restartDeleter)
                                {
                                    break;
                                }
                                foundFiles = foundFiles.Skip(foundFilesPacket.Length).ToArray();
                            }
                            if (restartDeleter)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex.Message);
                    }
                }
                state = IndexState.Load();
                if (!token.IsCancellationRequested)
                {
                    settings = Settings.Load();
                    var stp = state.SecondsAlreadyWaitedForDeletion;
                    for (long second = stp ?? 0; second < settings.HoursToDeleteCheck * 60L * 60L; second++)
                    {
                        Thread.Sleep(1000);
                        if (restartDeleter)
                        {
                            state = IndexState.Load();
                            state.SecondsAlreadyWaitedForDeletion = 0;
                            state.Save();
                            break;
                        }
                        else if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        else if ((second % 60) == 0)
                        {
                            // The waited count is saved every minute without taking LockObject,
                            // since ReindexFiles does not touch it.
                            state = IndexState.Load();
                            state.SecondsAlreadyWaitedForDeletion = (int)(second + 1);
                            state.Save();
                        }
                    }
                }
                if (!token.IsCancellationRequested)
                {
                    state = IndexState.Load();
                    state.SecondsAlreadyWaitedForDeletion = 0;
                    state.Save();
                }
            }
            Serilog.Log.Debug($"done publishing, closing Deletion writer");
        }

        /// <summary>
        /// Shuffles by pairing each string with a random key and sorting on that key.
        /// </summary>
        private string[] RandomizeStringArray(string[] data)
        {
            Random random = new Random();
            return data.Select(x => (x, random.Next())).OrderBy(x => x.Item2).Select(x => x.Item1).ToArray();
        }



        /// <summary>
        /// ILog methods pass the message template and arguments to Serilog's static logger at the
        /// matching level.
        /// </summary>
        public void Debug(string formattedMessage, params object[] args)
        {
            Serilog.Log.Debug(formattedMessage, args);
        }

        public void Info(string formattedMessage, params object[] args)
        {
            Serilog.Log.Information(formattedMessage, args);
        }

        public void Warn(string formattedMessage, params object[] args)
        {
            Serilog.Log.Warning(formattedMessage, args);
        }

        public void Error(string formattedMessage, params object[] args)
        {
            Serilog.Log.Error(formattedMessage, args);
        }

        public void Fatal(string formattedMessage, params object[] args)
        {
            Serilog.Log.Fatal(formattedMessage, args);
        }
    }
}
