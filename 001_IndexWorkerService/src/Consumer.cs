/*
 * Consumer instances share one static queue filled through AddToQueue; each runs BeginConsume on
 * its own loop and only dequeues while the worker's throttle values allow it. Run sends removals
 * straight to the index, drops files recorded as bad, and hands the rest to RunIndexFile. When
 * IndexFile is ended or dies, RunIndexFile reports the file it was parsing, AddBadFile records it,
 * and Run starts a new IndexFile for the files after it. BadFileLock keeps the consumers' loads
 * and saves of the bad-file list from interleaving.
 */
using System.Diagnostics;
using System.Text;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Utils;

namespace IndexWorkerService
{
    /// <summary>
    /// Takes the queued actions one at a time while the worker's throttle values allow it. Removals
    /// go straight to the index; files to index are parsed by the child program IndexFile (beside the
    /// worker), which sends its results to the worker's LuceneIndexer over the pipe. IndexFile is ended
    /// when it exceeds Settings.MaxMainMemoryOnIndexingInMB or MaxDurationOnIndexingInMinutes; the file
    /// it was parsing then goes into BadFileList and is skipped until it is changed.
    /// </summary>
    public class Consumer
    {
        /// <summary>
        /// One queue for all consumers, created with Worker.MaxMessagesToBuffer as its capacity.
        /// </summary>
        private static readonly MultiElementQueue<IndexerAction> Queue = new(Worker.MaxMessagesToBuffer);
        /// <summary>
        /// Held around every BadFileList load and around the whole load-modify-save in AddBadFile,
        /// so one consumer's save cannot drop another's entry.
        /// </summary>
        private static readonly object BadFileLock = new();
        private int Position { get; }
        private Worker Worker { get; }

        public Consumer(int position, Worker worker)
        {
            Position = position;
            Worker = worker;
        }

        public static void AddToQueue(IndexerAction action, CancellationToken token) => Queue.Enqueue(action, token);

        public void BeginConsume(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                IndexerAction? action = null;
                // All three gates must hold at once; otherwise nothing is taken, action stays
                // null, and the loop sleeps 500 ms and checks again, so waiting actions stay
                // queued.
                if (Worker.IndexingIsPermitted && Worker.CurrentCPULoad <= Worker.MaxCPULoad && Worker.NumberOfIndexerCurrentlyRunning < Worker.MemoryAvailableForIndexers)
                    action = Queue.Dequeue();
                if (action == null)
                {
                    Thread.Sleep(500);
                    continue;
                }
                try
                {
                    // An exception is logged with this consumer's position and the loop goes on;
                    // the failed action is not queued again.
                    Run(action, token);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Consumer {Position}", Position);
                }
                // This pause follows every action taken, whether it succeeded or failed.
                Thread.Sleep(TimeSpan.FromSeconds(Worker.WaitTimeForNextMessage));
            }
        }

        private void Run(IndexerAction action, CancellationToken token)
        {
            switch (action.Mode)
            {
                // The delete modes skip the bad-file filter and never start IndexFile.
                case IndexMode.DeleteFromDocument: Worker.LuceneIndex.RemoveFilesFromIndex(IndexType.Document, action.Files); return;
                case IndexMode.DeleteFromMedia: Worker.LuceneIndex.RemoveFilesFromIndex(IndexType.Media, action.Files); return;
                case IndexMode.DeleteFromCompressed: Worker.LuceneIndex.RemoveFilesFromIndex(IndexType.Compressed, action.Files); return;
            }
            List<BadFile> badFiles;
            lock (BadFileLock) badFiles = BadFileList.Load().BadFiles;
            // A file is skipped only while its recorded time equals its current last write time,
            // so saving the file again makes it eligible.
            var files = action.Files.Where(f => !badFiles.Any(b => b.FullFilename == f && b.ModificationDateTime == File.GetLastWriteTime(f))).ToList();
            while (files.Any() && !token.IsCancellationRequested)
            {
                // Example: files [a, b, c, d] and IndexFile is ended while parsing b; b is
                // recorded and the next IndexFile gets [c, d], since a was already handled. A null
                // result, including an unknown file, ends the batch.
                string? badFile = RunIndexFile(files, action.Mode, token);
                if (badFile == null) return;
                AddBadFile(badFile);
                // the rest of the batch goes on in a new IndexFile
                files = files.SkipWhile(f => f != badFile).Skip(1).ToList();
            }
        }

        /// <returns>null when IndexFile finished (or was ended for shutdown), else the file it was
        /// parsing when it was ended or died</returns>
        private static string? RunIndexFile(List<string> files, IndexMode mode, CancellationToken token)
        {
            // Settings are read again for each run, so new limits apply from the next IndexFile.
            var settings = Settings.Load();
            string listFile = Path.GetTempFileName();
            // The batch goes to IndexFile through a temporary file, which the finally block
            // deletes even when the start fails.
            File.WriteAllLines(listFile, files);
            string? current = null;
            try
            {
                var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "IndexFile.exe" : "IndexFile"), new[] { listFile, mode.ToString() })
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using var process = Process.Start(startInfo)!;
                // current keeps the last line IndexFile wrote, which is the path it is about to
                // parse, because it prints each path first.
                process.OutputDataReceived += (_, e) => { if (e.Data != null) current = e.Data; };
                process.ErrorDataReceived += (_, e) => { if (e.Data != null) Serilog.Log.Warning("IndexFile: {Message}", e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The deadline is set once, so it limits the whole batch, not each file.
                var stopAt = DateTime.Now.AddMinutes(settings.MaxDurationOnIndexingInMinutes);
                while (!process.WaitForExit(500))
                {
                    process.Refresh();
                    // Refresh updates WorkingSet64 on each poll; the limit is converted from MB to
                    // bytes, e.g. 2048 becomes 2,147,483,648.
                    if (token.IsCancellationRequested || DateTime.Now > stopAt || process.WorkingSet64 > settings.MaxMainMemoryOnIndexingInMB * 1024L * 1024L)
                    {
                        Serilog.Log.Warning("Ending IndexFile while parsing {File}", current);
                        // Kill(true) also ends any processes IndexFile started.
                        process.Kill(true);
                        process.WaitForExit();
                        // On shutdown null is returned, so the file being parsed is not recorded
                        // as bad.
                        return token.IsCancellationRequested ? null : current;
                    }
                }
                // WaitForExit without a timeout also waits for the redirected output to be read,
                // so current holds the final line.
                process.WaitForExit();
                if (process.ExitCode != 0) Serilog.Log.Warning("IndexFile failed ({Code}) while parsing {File}", process.ExitCode, current);
                // If IndexFile fails before printing any path, current is null and Run ends the
                // batch.
                return process.ExitCode == 0 ? null : current;
            }
            finally
            {
                File.Delete(listFile);
            }
        }

        /// <summary>
        /// An existing entry gets the file's new last write time and its Count raised by one; an
        /// unknown file gets a new entry first.
        /// </summary>
        private static void AddBadFile(string file)
        {
            lock (BadFileLock)
            {
                var list = BadFileList.Load();
                var badFile = list.BadFiles.FirstOrDefault(b => b.FullFilename == file);
                if (badFile == null) list.BadFiles.Add(badFile = new BadFile { FullFilename = file });
                badFile.ModificationDateTime = File.GetLastWriteTime(file);
                badFile.Count++;
                list.Save();
            }
        }
    }
}
