/*
 * Feeds file information into Lucene indexes and deletes entries from them. Producers call the
 * AddOrUpdate methods, which only enqueue into three static queues (text, media, compressed).
 * Three long-running loops each drain one queue under a static lock, open an IndexWriter on that
 * index's directory, and upsert every item keyed on its fullfilenamehash term. Each loop also
 * drops the cached compare result for the file, then flushes and commits once per batch.
 * RemoveFilesFromIndex takes the same lock as the loop that writes the target index, deletes
 * entries by lower-cased full path in batches, and removes the per-path auxiliary cache files.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Directory = Lucene.Net.Store.Directory;
using FSDirectory = Lucene.Net.Store.FSDirectory;

namespace IndexCommons.Lucene
{
    public class LuceneIndexer : LuceneBase, IFileIndexer
    {
        /// <summary>
        /// Static, so the locks are shared by every LuceneIndexer in the process and serialize all
        /// writers of one index kind, whichever instance runs them; only one IndexWriter may hold a
        /// given directory open at a time.
        /// </summary>
        private static object MediaIndexLock = new object();
        private static object DocumentIndexLock = new object();
        private static object CompressedIndexLock = new object();
        /// <summary>
        /// Number of paths OR'd into one delete query; 25 paths are removed in three passes of 10,
        /// 10 and 5.
        /// </summary>
        private const int BatchSize = 10;

        /// <summary>
        /// Joined between per-page texts in the stored "pagecontents" value, so splitting that
        /// value on this exact string gives the pages back; the surrounding spaces keep it from
        /// fusing with the neighbouring page words.
        /// </summary>
        public const string PageSeparator = " FF6CB882BEF74F61BC5D358CDE08455E ";

        /// <summary>
        /// Static, so every instance enqueues into and drains the same three queues; each is built
        /// with 200 as its size argument.
        /// </summary>
        private static MultiElementQueue<TextIndexInformation> DocumentQueue { get; set; } = new MultiElementQueue<TextIndexInformation>(200);
        private static MultiElementQueue<MediaIndexInformation> MediaQueue { get; set; } = new MultiElementQueue<MediaIndexInformation>(200);
        private static MultiElementQueue<CompressedIndexInformation> CompressedQueue { get; set; } = new MultiElementQueue<CompressedIndexInformation>(200);
        private IFileSearcher FileSearcher { get; set; }
        /// <summary>
        /// Used only by the AddOrUpdate methods when enqueuing; the indexing loops are stopped by
        /// the token passed to them instead.
        /// </summary>
        private CancellationToken CancelToken { get; set; }

        /// <summary>
        /// basePath goes to the base class, which supplies the index paths and the
        /// IndexType-to-path map used below.
        /// </summary>
        public LuceneIndexer(string basePath, IFileSearcher searcher, CancellationToken token) : base(basePath)
        {
            FileSearcher = searcher;
            CancelToken = token;
        }

        /// <summary>
        /// Resolves the directory for an IndexType through the inherited PathByIndexType map, so
        /// several types may resolve to the same index path.
        /// </summary>
        private LuceneWriterAccess PrepareLuceneIndex(IndexType type)
        {
            return PrepareLuceneIndex(PathByIndexType[type]);
        }

        /// <summary>
        /// Builds a fresh directory, StandardAnalyzer and IndexWriter on every call; callers wrap
        /// the result in using so the writer is released before another one opens that path, and
        /// they hold the matching lock for that whole time.
        /// </summary>
        private LuceneWriterAccess PrepareLuceneIndex(string indexPath)
        {
            FSDirectory directory = FSDirectory.Open(indexPath);
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            IndexWriterConfig indexConfig = new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer);
            var writer = new IndexWriter(directory, indexConfig);
            return new LuceneWriterAccess(directory, analyzer, writer);
        }

        /// <summary>
        /// Deletes index entries whose stored fullpathlower equals a given path lower-cased, so the
        /// match ignores the case of the supplied path but is otherwise exact.
        /// </summary>
        public void RemoveFilesFromIndex(IndexType type, IEnumerable<string> fullpath)
        {
            // Cache files of the two extensions are keyed by the hash of the lower-cased path and
            // are removed together with the index entry.
            var auxCache = new AuxiliaryCache(".cch");
            var auxCacheRes = new AuxiliaryCache(".crc");

            // Each type takes the lock of the indexing loop that writes the index mapped to it,
            // so only one writer opens that index at a time.
            object toLock = type == IndexType.Documents ? DocumentIndexLock
                : PathByIndexType[type] == CompressedIndexPath ? CompressedIndexLock : MediaIndexLock;

            // The lock is held for the whole removal, cache deletions included, so no indexing
            // pass on the same index can interleave with it.
            lock (toLock)
            {
                try
                {
                    using (var writerAccess = PrepareLuceneIndex(type))
                    {
                        // The sequence is re-enumerated on each pass through Any, Take and the
                        // chained Skip; with 25 paths the passes see items 1 to 10, 11 to 20 and
                        // 21 to 25, and then Any on the tail is false.
                        while (fullpath.Any())
                        {
                            IEnumerable<string> fullpathBatch = fullpath.Take(BatchSize);
                            // Each path is a SHOULD clause, so the query matches a document whose
                            // fullpathlower equals any path of the batch; because fullpathlower is
                            // an untokenized StringField the term matches the whole path only.
                            var booleanQuery = new BooleanQuery();
                            foreach (var path in fullpathBatch)
                            {
                                booleanQuery.Add(new TermQuery(new Term("fullpathlower", path.ToLower())), Occur.SHOULD);

                                // Hashing the lower-cased path gives the same key for "C:\A.txt"
                                // and "c:\a.txt", matching how the cache entries are looked up
                                // here.
                                var hashValue = Utils.Hasher.Hash(path.ToLower());
                                if (auxCache.FileExists(hashValue))
                                {
                                    auxCache.DeleteCacheFile(hashValue);
                                }

                                if (auxCacheRes.FileExists(hashValue))
                                {
                                    auxCacheRes.DeleteCacheFile(hashValue);
                                }
                            }

                            // Deletes are buffered by the writer and become visible to new readers
                            // only after the commit below.
                            writerAccess.Writer.DeleteDocuments(booleanQuery);
                            fullpath = fullpath.Skip(BatchSize);
                        }

                        // One flush and commit after all batches, so the deletions land as a
                        // single commit.
                        writerAccess.Writer.Flush(triggerMerge: true, applyAllDeletes: true);
                        writerAccess.Writer.Commit();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Only enqueues; the item is written when IndexDocumentFile next drains the queue.
        /// </summary>
        public void AddOrUpdateDocumentFileToIndex(TextIndexInformation textIndexInformation)
        {
            DocumentQueue.Enqueue(textIndexInformation, CancelToken);
        }

        public void AddOrUpdateMediaFileToIndex(MediaIndexInformation mediaIndexInformation)
        {
            MediaQueue.Enqueue(mediaIndexInformation, CancelToken);
        }

        public void AddOrUpdateCompressedFileToIndex(CompressedIndexInformation compressedIndexInformation)
        {
            CompressedQueue.Enqueue(compressedIndexInformation, CancelToken);
        }

        /// <summary>
        /// Runs until the token is cancelled, meant for its own thread. Each pass takes the lock,
        /// drains the queue, and then either writes the batch or sleeps 500 ms. It then waits 200
        /// ms outside the lock, so an idle pass takes about 700 ms and RemoveFilesFromIndex can get
        /// the lock between passes.
        /// </summary>
        public void IndexDocumentFile(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    lock (DocumentIndexLock)
                    {
                        // Items leave the queue before they are written, so items lost to a failed
                        // pass are not retried here.
                        var toIndex = DocumentQueue.DequeueAll();
                        if (toIndex.Any())
                        {
                            // A new writer is opened for each non-empty batch and disposed right
                            // after its commit.
                            using (var writerAccess = PrepareLuceneIndex(DocumentIndexPath))
                            {
                                foreach (var document in toIndex)
                                {
                                    // Field setup: underscores in content become spaces so names
                                    // such as "my_report" split into separate tokens. Numbers use
                                    // "D12", so 4096 is stored as "000000004096" and string order
                                    // of these terms matches numeric order up to twelve digits;
                                    // numpages is not padded. "internalid" is a new 32-character
                                    // GUID on every write and is not stable across reindexing.
                                    try
                                    {
                                        // Every field is stored, so the searcher can read it back
                                        // from a hit; the "*lower" StringFields exist for exact, case-insensitive
                                        // matches that the tokenized TextFields cannot give.
                                        var fields = new List<IIndexableField> {
                                new StringField("internalid", Guid.NewGuid().ToString().Replace("-", ""), Field.Store.YES),
                                new TextField("fullcontent", document.GetFullTextContent().Replace("_", " "), Field.Store.YES),
                                new TextField("metadata", document.GetMetadata(), Field.Store.YES),
                                new StringField("origin", document.Origin, Field.Store.YES),
                                new StringField("fullcontenthash", document.GetFullContentHash(), Field.Store.YES),
                                new StringField("fullbinaryhash", document.BinaryHash, Field.Store.YES),
                                new TextField("extension", document.GetExtension(), Field.Store.YES),
                                new TextField("fullpath", document.FullPath, Field.Store.YES),
                                new StringField("fullpathlower", document.FullPath.ToLower(), Field.Store.YES),
                                new StringField("container", "", Field.Store.YES),
                                new StringField("fullfilenamehash", document.GetFullPathHashCode(), Field.Store.YES),
                                new TextField("filename", document.GetFilenameWithoutExtension(), Field.Store.YES),
                                new StringField("filenamelower", document.GetFilenameWithoutExtension().ToLower(), Field.Store.YES),
                                new TextField("path", document.GetPathWithoutFilename(), Field.Store.YES),
                                new StringField("pathlower", document.GetPathWithoutFilename().ToLower(), Field.Store.YES),
                                new StringField("creationDate", document.CreationDateTime, Field.Store.YES),
                                new StringField("lastwritedate", document.LastWriteDateTime, Field.Store.YES),
                                new StringField("extendwidth", document.DocumentContent.ExtendWidth.ToString("D12"), Field.Store.YES),
                                new StringField("filesize", document.FileSize.ToString("D12"), Field.Store.YES),
                                new StringField("filetype", document.FileType.ToString(), Field.Store.YES),
                                new StringField("numpages", document.DocumentContent.ParseResultsPerPage.Length.ToString(), Field.Store.YES),
                                new TextField("pagecontents", string.Join(PageSeparator, document.DocumentContent.ParseResultsPerPage), Field.Store.YES),
                            };

                                        // UpdateDocument removes every document holding this
                                        // fullfilenamehash term and adds the new one, so
                                        // reindexing a path replaces its entry instead of
                                        // duplicating it.
                                        var term = new Term("fullfilenamehash", document.GetFullPathHashCode());
                                        writerAccess.Writer.UpdateDocument(term, fields);

                                        try
                                        {
                                            // The same path hash keys CompareResultCache, so any
                                            // cached comparison for this file is discarded and has
                                            // to be computed again from the new content. The
                                            // document is already written, so a failure here does
                                            // not undo it.
                                            string oldHash = document.GetFullPathHashCode();
                                            CompareResultCache.DeleteResultFromCache(oldHash);
                                        }
                                        catch
                                        {}
                                    }
                                    catch (Exception ex)
                                    {
                                        // One document that cannot be written is skipped, so the rest of the
                                        // batch, already taken from the queue, is still written and committed.
                                        Serilog.Log.Error(ex, "Not indexed: {Path}", document.FullPath);
                                    }
                                }

                                // Flush and commit once per drained batch, after every document in
                                // it has been attempted.
                                writerAccess.Writer.Flush(triggerMerge: true, applyAllDeletes: true);
                                writerAccess.Writer.Commit();
                            }
                        }
                        else
                        {
                            // The sleep happens inside the lock, so an empty pass keeps the lock
                            // held for 500 ms.
                            Thread.Sleep(500);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed writer or commit loses this pass; the next crawl sends the files
                    // the index lacks again.
                    Serilog.Log.Error(ex, "Indexing pass failed");
                }
                // Pause outside the lock, taken after every pass whether it wrote a batch or not.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Same drain, upsert and commit cycle as IndexDocumentFile, writing compressed-file
        /// entries into the compressed index under its own lock.
        /// </summary>
        public void IndexCompressedFile(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    lock (CompressedIndexLock)
                    {
                        var toIndex = CompressedQueue.DequeueAll();
                        if (toIndex.Any())
                        {
                            using (var writerAccess = PrepareLuceneIndex(CompressedIndexPath))
                            {
                                foreach (var document in toIndex)
                                {
                                    try
                                    {
                                        // No content, hash or page fields for these entries;
                                        // "filetype" is a tokenized TextField here, while the
                                        // other two loops store it as an exact StringField.
                                        var fields = new List<IIndexableField>
                            {
                                new StringField("internalid", Guid.NewGuid().ToString().Replace("-", ""), Field.Store.YES),
                                new StringField("origin", document.Origin, Field.Store.YES),
                                new TextField("extension", document.GetExtension(), Field.Store.YES),
                                new TextField("fullpath", document.FullPath, Field.Store.YES),
                                new StringField("fullpathlower", document.FullPath.ToLower(), Field.Store.YES),
                                new StringField("container", "", Field.Store.YES),
                                new StringField("fullfilenamehash", document.GetFullPathHashCode(), Field.Store.YES),
                                new TextField("filename", document.GetFilenameWithoutExtension(), Field.Store.YES),
                                new StringField("filenamelower", document.GetFilenameWithoutExtension().ToLower(), Field.Store.YES),
                                new TextField("path", document.GetPathWithoutFilename(), Field.Store.YES),
                                new StringField("pathlower", document.GetPathWithoutFilename().ToLower(), Field.Store.YES),
                                new StringField("creationDate", document.CreationDateTime, Field.Store.YES),
                                new StringField("lastwritedate", document.LastWriteDateTime, Field.Store.YES),
                                new StringField("filesize", document.FileSize.ToString("D12"), Field.Store.YES),
                                new TextField("filetype", document.FileType.ToString(), Field.Store.YES)
                            };

                                        // Upsert on the path hash, as in the document loop; a
                                        // second entry for the same path replaces the first.
                                        var term = new Term("fullfilenamehash", document.GetFullPathHashCode());
                                        writerAccess.Writer.UpdateDocument(term, fields);

                                        try
                                        {
                                            string oldHash = document.GetFullPathHashCode();
                                            CompareResultCache.DeleteResultFromCache(oldHash);
                                        }
                                        catch { }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing entry is logged and skipped; the rest of the
                                        // batch is still committed.
                                        Serilog.Log.Error(ex, "Not indexed: {Path}", document.FullPath);
                                    }
                                }

                                writerAccess.Writer.Flush(triggerMerge: true, applyAllDeletes: true);
                                writerAccess.Writer.Commit();
                            }
                        }
                        else
                        {
                            Thread.Sleep(500);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Indexing pass failed");
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Same drain, upsert and commit cycle for media entries, written to the media index under
        /// MediaIndexLock.
        /// </summary>
        public void IndexMediaFile(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    lock (MediaIndexLock)
                    {
                        var toIndex = MediaQueue.DequeueAll();
                        if (toIndex.Any())
                        {
                            using (var writerAccess = PrepareLuceneIndex(MediaIndexPath))
                            {
                                foreach (var document in toIndex)
                                {
                                    try
                                    {
                                        // Tag values come from this dictionary; a missing key
                                        // gives "", and null media properties get "" through ??,
                                        // so every field gets a string. Track, year and the
                                        // technical properties are exact StringFields, while
                                        // title, artists, album and genres are tokenized for word
                                        // search.
                                        var metadata = document.MediaContent.Metadata;
                                        var fields = new List<IIndexableField>
                                        {
                                            new StringField("internalid", Guid.NewGuid().ToString().Replace("-", ""), Field.Store.YES),
                                            new TextField("fullcontent", document.GetFullTextContent().Replace("_", " "), Field.Store.YES),
                                            new StringField("fullcontenthash", document.GetFullContentHash(), Field.Store.YES),
                                            new TextField("metadata", document.GetMetadata(), Field.Store.YES),
                                            new TextField("extension", document.GetExtension(), Field.Store.YES),
                                            new TextField("fullpath", document.FullPath, Field.Store.YES),
                                            new StringField("fullpathlower", document.FullPath.ToLower(), Field.Store.YES),
                                            new StringField("fullfilenamehash", document.GetFullPathHashCode(), Field.Store.YES),
                                            new TextField("filename", document.GetFilenameWithoutExtension(), Field.Store.YES),
                                            new StringField("filenamelower", document.GetFilenameWithoutExtension().ToLower(), Field.Store.YES),
                                            new TextField("path", document.GetPathWithoutFilename(), Field.Store.YES),
                                            new StringField("pathlower", document.GetPathWithoutFilename().ToLower(), Field.Store.YES),
                                            new StringField("creationDate", document.CreationDateTime, Field.Store.YES),
                                            new StringField("lastwritedate", document.LastWriteDateTime, Field.Store.YES),
                                            new StringField("filesize", document.FileSize.ToString("D12"), Field.Store.YES),
                                            new StringField("filetype", document.FileType.ToString(), Field.Store.YES),
                                            new TextField("title", metadata.ContainsKey("Title") ? metadata["Title"] : "", Field.Store.YES),
                                            new TextField("artists", metadata.ContainsKey("Artists") ? metadata["Artists"] : "", Field.Store.YES),
                                            new TextField("albumartists", metadata.ContainsKey("AlbumArtists") ? metadata["AlbumArtists"] : "", Field.Store.YES),
                                            new TextField("album", metadata.ContainsKey("Album") ? metadata["Album"] : "", Field.Store.YES),
                                            new TextField("genres", metadata.ContainsKey("Genres") ? metadata["Genres"] : "", Field.Store.YES),
                                            new StringField("track", metadata.ContainsKey("Track") ? metadata["Track"] : "", Field.Store.YES),
                                            new StringField("trackcount", metadata.ContainsKey("TrackCount") ? metadata["TrackCount"] : "", Field.Store.YES),
                                            new StringField("year", metadata.ContainsKey("Year") ? metadata["Year"] : "", Field.Store.YES),
                                            new StringField("bitrate", document.MediaContent.AudioBitrate ?? "", Field.Store.YES),
                                            new StringField("channels", document.MediaContent.Channels ?? "", Field.Store.YES),
                                            new StringField("samplerate", document.MediaContent.AudioSampleRate ?? "", Field.Store.YES),
                                            new StringField("duration", document.MediaContent.Duration ?? "", Field.Store.YES),
                                            new StringField("width", document.MediaContent.Width ?? "", Field.Store.YES),
                                            new StringField("height", document.MediaContent.Height ?? "", Field.Store.YES),
                                        };

                                        // Keyed on the path hash like the other loops, so
                                        // re-adding a media file replaces its earlier entry.
                                        var term = new Term("fullfilenamehash", document.GetFullPathHashCode());
                                        writerAccess.Writer.UpdateDocument(term, fields);

                                        try
                                        {
                                            string oldHash = document.GetFullPathHashCode();
                                            // Drops the cached compare result for this path hash,
                                            // so a later comparison is computed again for the new
                                            // entry.
                                            CompareResultCache.DeleteResultFromCache(oldHash);
                                        }
                                        catch { }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only this entry is lost; the loop goes on and the batch
                                        // is committed.
                                        Serilog.Log.Error(ex, "Not indexed: {Path}", document.FullPath);
                                    }
                                }

                                writerAccess.Writer.Flush(triggerMerge: true, applyAllDeletes: true);
                                writerAccess.Writer.Commit();
                            }
                        }
                        else
                        {
                            Thread.Sleep(500);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Indexing pass failed");
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Selects which end of the text TakeWords counts words from.
        /// </summary>
        private enum TakePosition { Begin, End }

        /// <summary>
        /// Returns text cut right after its numWords-th word, a word being a run of letters or
        /// digits. End reverses, scans and reverses the cut back, giving a suffix. "Hello, big
        /// world" with Begin and 2 returns "Hello, big". With End and 1, the reversed text "dlrow
        /// gib ,olleH" is cut at index 5, and "dlrow" becomes "world".
        /// </summary>
        private string TakeWords(string text, TakePosition pos, int numWords)
        {
            int wordCount = 0;
            // Both reversals are char-by-char, so the second one restores the original order of
            // the kept part.
            string toCheck = pos == TakePosition.End ? string.Join("", text.ToArray().Reverse()) : text;

            bool startedWord = false;
            for (int i = 0; i < toCheck.Length; i++)
            {
                // Separators before the first word only pass through, so leading punctuation stays
                // in the result: " a b" with Begin and 1 gives " a".
                if (char.IsLetterOrDigit(toCheck[i]))
                {
                    if (!startedWord)
                    {
                        wordCount++;
                        startedWord = true;
                    }
                }
                else
                {
                    if (startedWord)
                    {
                        // The cut falls on the first separator after the counted word and leaves
                        // that separator out. With numWords 0 the first word is still kept,
                        // because the count is already 1 when the first separator is seen.
                        if (wordCount >= numWords)
                        {
                            string tmp = toCheck.Substring(0, i);
                            return pos == TakePosition.End ? string.Join("", tmp.ToArray().Reverse()) : tmp;
                        }
                        else
                        {
                            startedWord = false;
                        }
                    }
                }
            }

            // Reached when the text has too few words, or when the last counted word runs to the
            // end of the text with nothing after it; the whole text is returned unchanged.
            return text;
        }
    }
}
