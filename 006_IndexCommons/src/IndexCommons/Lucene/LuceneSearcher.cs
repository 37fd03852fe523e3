/*
 * Answers queries against per-type Lucene indexes obtained from the base class's GetSearcher, and
 * turns hits into result objects whose document data and highlighted excerpts are filled later by
 * PrepareData and PreparePresentation callbacks. Highlighting runs the Lucene Highlighter with two
 * marker strings as pre and post tags; TextBlock.SplitText later splits the marked text back into
 * normal and result blocks, and CreateTextBlocks cuts them down to short context windows. A set of
 * static helpers resolves paths that point inside archives: they split the path into components,
 * open the outermost existing file, and descend through nested archive parsers. Maintenance
 * helpers list indexed paths and dates and decide which indexed paths no longer resolve to a file.
 * For page display, match offsets in the stored full content are mapped onto the concatenated page
 * texts through a cached or freshly computed text comparison.
 */
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Queries.Mlt;
using Lucene.Net.Search;
using Lucene.Net.Search.Highlight;
using Lucene.Net.Util;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Serilog;
using System.Diagnostics;
using System.Collections.Concurrent;
using Torvonex.TextComparer;
using IndexCommons.Resources;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Archives.SevenZip;

namespace IndexCommons.Lucene
{
    /// <summary>
    /// Keeps one query parser, used both for matching queries and for the queries that drive
    /// highlighting; each method gets its index access from GetSearcher.
    /// </summary>
    public class LuceneSearcher : LuceneBase, IFileSearcher
    {
        /// <summary>
        /// Upper bound on hits requested by the match-all and origin queries; an index holding more
        /// documents than this yields only the first this many paths.
        /// </summary>
        private const int MAX_DOCUMENTS = 32000000;

        /// <summary>
        /// Passed to SimpleHTMLFormatter as pre and post tags, so highlighted terms come back
        /// wrapped in these strings. TextBlock.SplitText splits on them, and CreateTextBlocks
        /// filters on their inner text, so all of these places must change together.
        /// </summary>
        private const string PreId = "<A0ABABE099D14A93816AF2E3E00D653A>";
        private const string PostId = "<EEEEDC632C19483080A40154E6BFC64D>";

        private ICustomQueryParser CustomParser { get; set; }

        public LuceneSearcher(ICustomQueryParser parser, string indexBasePath) : base(indexBasePath)
        {
            CustomParser = parser;
            // BooleanQuery.MaxClauseCount is static in Lucene.Net, so this raised limit applies to
            // every query in the process, not just this searcher; it lets parsed queries that
            // expand into many terms run without a too-many-clauses error.
            BooleanQuery.MaxClauseCount = 1000000;  // should be sufficient
        }

        /// <summary>
        /// Exact term lookup on the full-filename hash field. Two hits are requested but only the
        /// first is loaded. Any failure, including a missing index, yields null instead of an
        /// exception.
        /// </summary>
        public Document? TryFindByFullFilenameHash(IndexType type, string fullFilenameHashCode)
        {
            try
            {
                using (var access = GetSearcher(type))
                {
                    var query = new TermQuery(new Term("fullfilenamehash", fullFilenameHashCode));

                    var topDocs = access.Searcher.Search(query, 2);
                    ScoreDoc[] result = topDocs.ScoreDocs;
                    if (result.Length != 0)
                    {
                        var doc = access.Searcher.Doc(result.First().Doc);
                        return doc;
                    }
                }
            } catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// NumDocs counts live documents and excludes deleted ones. Errors from opening the index
        /// reach the caller.
        /// </summary>
        public long GetTotalCountOfDocuments(IndexType type)
        {
            using (var access = GetSearcher(type))
            {
                return access.Reader.NumDocs;
            }
        }

        /// <summary>
        /// Sums the Document and Media index counts. An index that cannot be opened adds zero, so
        /// the result is 0 when neither index can be opened.
        /// </summary>
        public long GetTotalCountOfDocuments()
        {
            long countDocuments = 0;
            long countMedia = 0;
            try
            {
                countDocuments = GetTotalCountOfDocuments(IndexType.Document);
            }
            catch
            {

            }
            
            try
            { 
                countMedia = GetTotalCountOfDocuments(IndexType.Media);
            } catch
            {

            }
            return countDocuments + countMedia;
        }

        /// <summary>
        /// Returns the stored fullpath of every document in the index, in hit order. Cancellation
        /// returns the paths collected so far. Any exception returns an empty array, so a failure
        /// looks the same as an empty index.
        /// </summary>
        public string[] GetAllIndexedDocuments(IndexType type, CancellationToken token)
        {
            try
            {
                using (var access = GetSearcher(type))
                {
                    var query = new MatchAllDocsQuery();
                    // A match-all query collects every document, up to MAX_DOCUMENTS, with equal
                    // scores.
                    var topDocs = access.Searcher.Search(query, MAX_DOCUMENTS);

                    ScoreDoc[] result = topDocs.ScoreDocs;

                    var docs = new List<string>();

                    foreach (var r in result)
                    {
                        if (token.IsCancellationRequested) return docs.ToArray();
                        var doc = access.Searcher.Doc(r.Doc);
                        docs.Add(doc.Get("fullpath"));
                    }
                    return docs.ToArray();
                }
            }
            catch
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Concatenates path and last-write pairs in the order Document, Media, Compressed.
        /// </summary>
        public (string, DateTime)[] GetAllIndexedFilesAndModifiedDate(CancellationToken token)
        {
            // Each index is read on its own, so one that cannot be read gives no entries and the
            // others still count.
            return TryGetIndexedFilesAndModifiedDate(IndexType.Document, token)
            .Concat(TryGetIndexedFilesAndModifiedDate(IndexType.Media, token))
            .Concat(TryGetIndexedFilesAndModifiedDate(IndexType.Compressed, token))
            .ToArray();
        }

        /// <summary>
        /// Turns any failure while reading one index into an empty array for that index.
        /// </summary>
        private (string, DateTime)[] TryGetIndexedFilesAndModifiedDate(IndexType type, CancellationToken token)
        {
            try
            {
                return GetIndexedFilesAndModifiedDate(type, token);
            }
            catch
            {
                return Array.Empty<(string, DateTime)>();
            }
        }

        /// <summary>
        /// Documents without a lastwritedate are skipped, so the result can be shorter than the
        /// index. The date is stored in DateTools string form and read back with StringToDate. A
        /// malformed value throws, and TryGetIndexedFilesAndModifiedDate then drops every entry of
        /// this index, including those already read.
        /// </summary>
        private (string, DateTime)[] GetIndexedFilesAndModifiedDate(IndexType type, CancellationToken token)
        {
            using (var access = GetSearcher(type))
            {
                var query = new MatchAllDocsQuery();
                var topDocs = access.Searcher.Search(query, MAX_DOCUMENTS);

                ScoreDoc[] result = topDocs.ScoreDocs;

                var docs = new List<(string, DateTime)>();

                foreach (var r in result)
                {
                    if (token.IsCancellationRequested) return docs.ToArray();
                    var doc = access.Searcher.Doc(r.Doc);
                    if (doc != null)
                    {
                        string date = doc.Get("lastwritedate");
                        if (! String.IsNullOrEmpty(date))
                        {
                            DateTime d = DateTools.StringToDate(date);
                            docs.Add((doc.Get("fullpath"), d));
                        }
                    }
                }
                return docs.ToArray();
            }
        }

        /// <summary>
        /// Returns the paths of documents whose origin term equals the name of
        /// Origin.CompressedFile. The enum name contains no wildcard characters, so the
        /// WildcardQuery matches that exact term. Any failure returns an empty array.
        /// </summary>
        public string[] GetCompressedDocuments(IndexType type)
        {
            try
            {
                using (var access = GetSearcher(type))
                {
                    var query = new WildcardQuery(new Term("origin", Origin.CompressedFile.ToString()));
                    var topDocs1 = access.Searcher.Search(query, MAX_DOCUMENTS);

                    ScoreDoc[] result = topDocs1.ScoreDocs;
                    // Select is lazy, but ToArray on the next line runs it before the using block
                    // disposes the searcher.
                    var docs = result.Select(x => access.Searcher.Doc(x.Doc));
                    return docs.Select(x => x.Get("fullpath")).ToArray();
                }
            }
            catch
            {
                return new string[] { };
            }
        }


        /// <summary>
        /// Descends one archive level per call. The parser is chosen by the archive's extension and
        /// asked to open an entry for the remaining components. It returns the stream, the entry
        /// name and the components still left, and the method recurses with them. Every stream it
        /// opens is registered with resultStreams, and the last one becomes the result stream.
        /// Returns null when the extension has no parser, the parser is neither Compressed nor
        /// SevenZip, or the parser returns no stream.
        /// </summary>
        public static StreamCascade? GetFileStreamFromArchive(Stream? archiveStream, string archiveName, string[] finalPartsOfFilename, Dictionary<string, IFileParser> parsers, StreamCascade resultStreams, CancellationToken token)
        {
            // Lookup key is the last extension only, in lower case: "Docs.ZIP" gives "zip",
            // "notes.tar.gz" gives "gz".
            string ext = Path.GetExtension(archiveName).Trim('.').ToLower();
            if (parsers.ContainsKey(ext))
            {
                var parser = parsers[ext];
                if (parser.ParserIndexType == IndexType.Compressed)
                {
                    var parserCompressed = parser as CompressedFileParser;
                    // At the top level no stream exists yet, so the archive is opened from disk.
                    // FileShare.ReadWrite lets it open even while another process has it open for
                    // writing.
                    if (archiveStream == null) archiveStream = new FileStream(archiveName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    resultStreams.AddStream(archiveStream);

                    // The returned file name becomes archiveName on the next level, so its
                    // extension picks the next parser; finalFilename holds the components still to
                    // open.
                    var (stream, file, finalFilename) = parserCompressed!.OpenFileStream(archiveStream, finalPartsOfFilename, token);
                    if (stream != null)
                    {
                        resultStreams.AddStream(stream);
                        // No components left means this entry is the target file itself.
                        if (finalFilename.Length == 0)
                        {
                            resultStreams.SetResultStream(stream);
                            return resultStreams;
                        }
                        return GetFileStreamFromArchive(stream, file, finalFilename, parsers, resultStreams, token);
                    }

                } else if (parser.ParserIndexType == IndexType.SevenZip) 
                { 
                
                    var parserSevenZip = parser as SevenZipFileParser;
                    // The 7z parser opens by file name only, so a 7z archive reached as a stream
                    // inside another archive throws NotSupportedException.
                    if (archiveStream != null) throw new NotSupportedException();
                    var (stream, file, finalFilename) = parserSevenZip!.OpenFileStream(archiveName, finalPartsOfFilename);
                    if (stream != null)
                    {
                        resultStreams.AddStream(stream);
                        if (finalFilename.Length == 0)
                        {
                            resultStreams.SetResultStream(stream);
                            return resultStreams;
                        }
                        return GetFileStreamFromArchive(stream, file, finalFilename, parsers, resultStreams, token);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a path that may run through archives. An existing plain file is opened
        /// directly. Otherwise the path is rebuilt from the root one component at a time, and the
        /// first prefix that exists as a file is taken as the outermost archive; the components
        /// after it become the path inside it. Example: for C:\a\b.zip\c\d.txt where only
        /// C:\a\b.zip exists, b.zip is opened with remaining components c and d.txt. Returns null
        /// when no prefix exists or the archive walk finds nothing.
        /// </summary>
        public static StreamCascade? GetFileStream(string filename, Dictionary<string, IFileParser> parsers, CancellationToken token)
        {
            if (File.Exists(filename))
            {
                return new StreamCascade(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
            else
            {
                var parts = SplitFilename(filename);
                string file = parts[0];
                for (int i = 1; i < parts.Length; i++)
                {
                    file = Path.Combine(file, parts[i]);
                    if (File.Exists(file))
                    {
                        // The full path failed File.Exists above, so an existing prefix always
                        // leaves at least one component to open inside it.
                        Debug.Assert(i < parts.Length - 1);
                        return GetFileStreamFromArchive(null, file, parts.Skip(i + 1).ToArray(), parsers, new StreamCascade(), token);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Walks up with GetDirectoryName, collecting each file name, then reverses to get
        /// root-first order. At the root GetFileName is empty, so the root string itself is kept as
        /// the first component. Example on Windows: C:\a\b.zip\c.txt gives [C:\, a, b.zip, c.txt].
        /// </summary>
        private static string[] SplitFilename(string filename)
        {
            var parts = new List<string>();
            for (string file = filename; !String.IsNullOrEmpty(file); file = Path.GetDirectoryName(file))
            {
                var tmp = Path.GetFileName(file);
                if (String.IsNullOrWhiteSpace(tmp)) parts.Add(file); else parts.Add(tmp);
            }
            parts.Reverse();
            return parts.ToArray();
        }


        /// <summary>
        /// Chooses indexed paths to remove: paths the filter rejects, and paths that no longer
        /// resolve to a stream while their drive root still exists. A path whose root is missing is
        /// kept, so documents on a drive that is not mounted stay in the index. An exception for
        /// one path is written to the console and the loop goes on. Cancellation returns what has
        /// been collected so far.
        /// </summary>
        public string[] GetDocumentsToBeDeletedFromIndex(string[] docs, Func<string, bool> useFilename, CancellationToken token)
        {
            List<string> delete = new List<string>();

            var settings = Settings.Load();

            List<string> notFound = new();

            // Parser table keyed by lowercase extension; GetFileStream uses it to walk into
            // archives.
            var parsers = ParserInitialization.CreateFormatsWithParserConfiguration();

            foreach (string doc in docs)
            {
                
                if (token.IsCancellationRequested) return delete.ToArray();
                try
                {
                    if (!useFilename(doc))
                    {
                        delete.Add(doc);
                    }
                    // The stream only proves that the path still resolves; the using block
                    // disposes it right away.
                    using (var stream = GetFileStream(doc, parsers, token))
                    {
                        if (stream != null)
                        {
                            continue;
                        }
                        else
                        {
                            // For D:\x\y.pdf the root is D:\. If that directory exists the drive
                            // is present, so the missing file is gone.
                            string drive = Path.GetPathRoot(doc);
                            if (Directory.Exists(drive)) //check if Disk is mounted
                            {
                                delete.Add(doc);
                            }
                        }
                    }
                }catch (Exception e)
                {
                    Console.WriteLine(doc + ": " + e.Message);
                }
            }
            return delete.ToArray();
        }

        /// <summary>
        /// Lists paths below basePath for every archive entry whose extension has a parser and that
        /// the filter accepts, and recurses into entries that are themselves Compressed or SevenZip
        /// archives. Entries with no parser are ignored. Forward slashes from entry keys become the
        /// platform separator. Any exception ends the listing silently and returns the paths
        /// collected up to that point.
        /// </summary>
        public static List<string> GetAllFilesFromArchive(Stream archiveStream, string archiveName, string basePath, Func<string, bool> useFilename, Dictionary<string, IFileParser> parsers, CancellationToken token)
        {
            var result = new List<string>();
            string ext = Path.GetExtension(archiveName).Trim('.').ToLower();
            if (parsers.ContainsKey(ext))
            {
                try
                {

                    var parser = parsers[ext];
                    if (parser.ParserIndexType == IndexType.Compressed)
                    {
                        var parserCompressed = parser as CompressedFileParser;
                        // LeaveStreamOpen keeps the caller's stream, a file or an outer entry
                        // stream, open when the reader is disposed; the caller disposes it.
                        using (var reader = ReaderFactory.Open(archiveStream, new ReaderOptions() { LeaveStreamOpen = true }))
                        {

                            // The reader is forward-only, so entries are visited in archive order.
                            // Cancellation ends the loop early with a partial list.
                            while (reader.MoveToNextEntry() && ! token.IsCancellationRequested)
                            {
                                if (!reader.Entry.IsDirectory)
                                {
                                    string filename = reader.Entry.Key;
                                    string fileExt = Path.GetExtension(filename).Trim('.').ToLower();
                                    if (parsers.ContainsKey(fileExt))
                                    {
                                        var type = parsers[fileExt].ParserIndexType;
                                        var subname = Path.Combine(basePath, filename);

                                        if (type == IndexType.Compressed || type == IndexType.SevenZip)
                                        {
                                            using (var stream2 = reader.OpenEntryStream())
                                            {
                                                // The nested call gets subname as its base path, so
                                                // the names it returns already include this
                                                // archive's entry path.
                                                var newFilenames = GetAllFilesFromArchive(stream2, filename, subname, useFilename, parsers, token);
                                                var tmp = newFilenames.Select(x => Path.Combine(basePath, x).Replace('/', Path.DirectorySeparatorChar));
                                                result.AddRange(tmp);
                                            }

                                        }
                                        else
                                        {
                                            if (useFilename(subname))
                                            {
                                                result.Add(subname.Replace('/', Path.DirectorySeparatorChar));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    } else if (parser.ParserIndexType == IndexType.SevenZip)
                    {
                        var parserSevenZip = parser as SevenZipFileParser;
                        // Unlike the forward-only reader above, the 7z case uses the archive API
                        // and enumerates its Entries collection.
                        var archive = SevenZipArchive.Open(archiveStream, new ReaderOptions() { LeaveStreamOpen = true });
                        foreach (var entry in archive.Entries)
                        {
                            if (token.IsCancellationRequested)
                            {
                                break;
                            }

                            string filename = entry.Key;
                            string fileExt = Path.GetExtension(filename).Trim('.').ToLower();
                            if (parsers.ContainsKey(fileExt))
                            {
                                var type = parsers[fileExt].ParserIndexType;
                                var subname = Path.Combine(basePath, filename);

                                if (type == IndexType.Compressed || type == IndexType.SevenZip)
                                {
                                    using (var stream2 = entry.OpenEntryStream())
                                    {
                                        var newFilenames = GetAllFilesFromArchive(stream2, filename, subname, useFilename, parsers, token);
                                        var tmp = newFilenames.Select(x => Path.Combine(basePath, x).Replace('/', Path.DirectorySeparatorChar));
                                        result.AddRange(tmp);
                                    }

                                }
                                else
                                {
                                    if (useFilename(subname))
                                    {
                                        result.Add(subname.Replace('/', Path.DirectorySeparatorChar));
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }

            }
            return result;
        }

        /// <summary>
        /// Expands one indexed path into file paths to scan. An existing plain file returns itself
        /// if the filter accepts it. Otherwise the outermost existing archive in the path is found
        /// as in GetFileStream, and every accepted file inside it is listed. alreadyScanned records
        /// each archive opened here, so a later path inside the same archive returns nothing and
        /// each archive is listed once per set.
        /// </summary>
        public static string[] GetFilesInZip(string filename, Dictionary<string, IFileParser> parsers, Func<string, bool> useFilename, HashSet<string> alreadyScanned, CancellationToken token)
        {
            if (File.Exists(filename))
            {
                if (useFilename(filename))
                {
                    return new string[] { filename };
                }
                return new string[] { };
            }
            else
            {
                var parts = SplitFilename(filename);
                string file = parts[0];
                for (int i = 1; i < parts.Length; i++)
                {
                    file = Path.Combine(file, parts[i]);
                    if (File.Exists(file))
                    {
                        if (alreadyScanned.Contains(file)) return new string[] { };
                        Debug.Assert(i < parts.Length - 1);
                        alreadyScanned.Add(file);
                        using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            return GetAllFilesFromArchive(stream, file, file, useFilename, parsers, token).ToArray();
                        }
                    }
                }
                return new string[] { };
            }
        }

        /// <summary>
        /// Copies stored fields into an IndexedTextInformation. numpages must parse as an integer;
        /// if it is missing or not a number, int.Parse throws and the method returns null.
        /// extendwidth is optional: TryParse leaves 0 when it is missing or not numeric.
        /// </summary>
        public IndexedTextInformation? RetrieveDocumentInfo(Document doc)
        {
            try
            {
                var result = new IndexedTextInformation
                {
                    InternalId = doc.Get("internalid"),
                    FileSize = doc.Get("filesize"),
                    FileType = doc.Get("filetype"),
                    FullContent = doc.Get("fullcontent"),
                    Metadata = doc.Get("metadata"),
                    CreationDateTime = doc.Get("creationDate"),
                    LastWriteDateTime = doc.Get("lastwritedate"),
                    Origin = doc.Get("origin"),
                    FullContentHash = doc.Get("fullcontenthash"),
                    FullBinaryHash = doc.Get("fullbinaryhash"),
                    Extension = doc.Get("extension"),
                    FilenameWithoutExtension = doc.Get("filename"),
                    FullPath = doc.Get("fullpath"),
                    FullPathHashCode = doc.Get("fullfilenamehash"),
                    PathWithoutFilename = doc.Get("path"),
                    NumPages = int.Parse(doc.Get("numpages")),
                    PageContents = doc.Get("pagecontents"),
                };
                int tmp;
                int.TryParse(doc.Get("extendwidth"), out tmp);
                result.ExtendWidth = tmp;
                return result;
            }
            catch (Exception)
            {

                return null;
            }




        }

        /// <summary>
        /// Parses the media file again from its full path, so the cover image comes from the file
        /// currently on disk and not from stored index fields.
        /// </summary>
        public byte[]? RetrieveCoverImageMediaInfo(IndexedMediaInformation doc)
        {
            var fullPath = doc.FullPath;
            var parser = new MediaFileParser();
            return parser.ParseFile(fullPath).CoverImage;
        }


        /// <summary>
        /// Numeric fields that are empty or whitespace become null; a value that is present but not
        /// numeric throws, and the method returns null. duration is stored in milliseconds, so
        /// "215000" becomes 3 minutes 35 seconds. width and height use TryParse and fall back to 0.
        /// </summary>
        public IndexedMediaInformation? RetrieveMediaInfo(Document doc)
        {
            try
            {
                var bitrateStr = doc.Get("bitrate");
                var sampleRateStr = doc.Get("samplerate");
                var trackStr = doc.Get("track");
                var trackCountStr = doc.Get("trackcount");
                var widthStr = doc.Get("width");
                var heightStr = doc.Get("height");
                var yearStr = doc.Get("year");
                var channelsStr = doc.Get("channels");
                var durationStr = doc.Get("duration");
                IndexedMediaInformation result = new IndexedMediaInformation
                {
                    InternalId = doc.Get("internalid"),
                    FileSize = doc.Get("filesize"),
                    FileType = doc.Get("filetype"),
                    FullContent = doc.Get("fullcontent"),
                    Metadata = doc.Get("metadata"),
                    CreationDateTime = doc.Get("creationDate"),
                    LastWriteDateTime = doc.Get("lastwritedate"),
                    FullContentHash = doc.Get("fullcontenthash"),
                    FullBinaryHash = doc.Get("fullbinaryhash"),
                    Extension = doc.Get("extension"),
                    FilenameWithoutExtension = doc.Get("filename"),
                    FullPath = doc.Get("fullpath"),
                    FullPathHashCode = doc.Get("fullfilenamehash"),
                    PathWithoutFilename = doc.Get("path"),
                    Album = doc.Get("album"),
                    AlbumArtists = doc.Get("albumartists"),
                    Artists = doc.Get("artists"),
                    Bitrate = String.IsNullOrWhiteSpace(bitrateStr) ? null : int.Parse(bitrateStr),
                    Channels = String.IsNullOrWhiteSpace(channelsStr) ? null : int.Parse(channelsStr),
                    Duration = String.IsNullOrWhiteSpace(durationStr) ? null : TimeSpan.FromMilliseconds(double.Parse(durationStr)),
                    Genres = doc.Get("genres"),
                    SampleRate = String.IsNullOrWhiteSpace(sampleRateStr) ? null : int.Parse(sampleRateStr),
                    Title = doc.Get("title"),
                    Track = String.IsNullOrWhiteSpace(trackStr) ? null : int.Parse(trackStr),
                    TrackCount = String.IsNullOrWhiteSpace(trackCountStr) ? null : Int32.Parse(trackCountStr),
                    Year = String.IsNullOrWhiteSpace(yearStr) ? null : Int32.Parse(yearStr),

                };

                int height = 0;
                int width = 0;
                int.TryParse(heightStr, out height);
                int.TryParse(widthStr, out width);

                result.Width = width;
                result.Height = height;

                return result;
            }
            catch (Exception)
            {

                return null;
            }




        }

        /// <summary>
        /// Grows the tail of text one word at a time and returns the longest tail whose
        /// whitespace-collapsed length is at most n. Returns an empty string when even the last
        /// word is longer than n, or when text is empty. Each step rescans from the end, so the
        /// cost grows with the number of words taken.
        /// </summary>
        private string GetLastWordsMaxNChars(string text, int n)
        {
            string before = "";
            int len = 0;
            for (int i = 1; true; i++)
            {
                var (subText, diff) = GetLastNWords(text, i);
                // Line breaks and tabs become spaces. Each pass of replacing a double space halves
                // a run of spaces, rounding up, so the ten passes reduce any run of up to 1024
                // spaces to one.
                subText = subText
                    .Replace("\n", " ")
                    .Replace("\r", " ")
                    .Replace("\t", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ")
                    .Replace("  ", " ");
                // Stops when the next tail is over the limit, or has the same length as the
                // previous one because no words are left to add.
                if (subText.Length > n || subText.Length == len) return before;
                before = subText;
                len = subText.Length;
            }

        }

        /// <summary>
        /// Scans backwards and counts a word boundary at each separator that follows collected
        /// non-separator text. At the n-th boundary it returns the collected text in forward order.
        /// Example: "a b c" with n 2 gives "b c"; "a b " with n 1 gives "b ". Separators are space,
        /// colon, comma and non-breaking space (160). Text with fewer than n words comes back
        /// whole.
        /// </summary>
        private (string, bool) GetLastNWords(string text, int n)
        {
            HashSet<char> seps = new HashSet<char>(new char[] { ' ', ':', ',', (char)160 });
            HashSet<char> breaks = new HashSet<char>(new char[] { '.', '?', '!', '¡', '¿' });

            int words = 0;
            List<char> result = new();
            bool lastWasSep = false;
            bool foundDoubleSep = false;
            for (int i = text.Length - 1; i >= 0; i--)
            {
                if (seps.Contains(text[i]))
                {
                    if (!lastWasSep)
                    {
                        if (result.Count > 0)
                        {
                            words++;
                            if (words >= n)
                            {
                                result.Reverse();
                                return (new string(result.ToArray()), false);
                            }
                        }
                    }
                    lastWasSep = true;
                    // Of a run of spaces, only the one nearest the end is kept; colons and commas
                    // are always kept.
                    if (!((text[i] == ' ' || text[i] == (char)160) && foundDoubleSep))
                    {
                        result.Add(text[i]);
                    }
                    if (text[i] == ' ' || text[i] == (char)160) foundDoubleSep = true;

                }
                else
                {
                    result.Add(text[i]);
                    lastWasSep = false;
                    foundDoubleSep = false;
                }
            }
            result.Reverse();
            return (new string(result.ToArray()), false);

        }

        /// <summary>
        /// Finds the document by internalid, opens its stored fullpath through
        /// CompressedFileReader, converts the content to text, and hands it to the text overload.
        /// </summary>
        public TextBlock[] AllResult(IndexType type, string internalid, string searchTerm, int? docNum, CancellationToken token = default)
        {
            using (var access = GetSearcher(type))
            {
                var query = new TermQuery(new Term("internalid", internalid));
                TopDocs topDocs = access.Searcher.Search(query, 1);
                var scoreDoc = topDocs.ScoreDocs.FirstOrDefault();
                var doc = access.Searcher.Doc(scoreDoc.Doc);

                string filename = doc.Get("fullpath");
                using (var stream = CompressedFileReader.OpenCompressedFileStream(filename, token))
                {
                    string text = TextFileParser.ConvertTextFile(stream.GetFileContent());

                    return AllResult(text, searchTerm, docNum);
                }
            }
        }

        /// <summary>
        /// Returns null when no document has the id. DocNum is the Lucene document number, which
        /// can change when segments are merged, so it is tied to the index as it is now.
        /// </summary>
        public IndexedTextInformation? GetDocumentByIndexAndId(IndexType type, string internalid)
        {
            
            using (var access = GetSearcher(type))
            {
                var query = new TermQuery(new Term("internalid", internalid));
                var topDocs = access.Searcher.Search(query, 1);
                var scoreDoc = topDocs.ScoreDocs.FirstOrDefault();
                if (scoreDoc == null) return null;
                
                var doc = access.Searcher.Doc(scoreDoc.Doc);
                var info = RetrieveDocumentInfo(doc);
                info.DocNum = scoreDoc.Doc;
                return info;

                
            }
        }

        /// <summary>
        /// A highlight span on one page: Start and End are character offsets from the start of page
        /// PageIndex, with End exclusive.
        /// </summary>
        public class PageAndOffsetInformation
        {
            public int Start { get; set; }
            public int End { get; set; }

            public int PageIndex { get; set; }

        }

        /// <summary>
        /// Maps highlight spans in the document's full content to offsets within its pages. The
        /// content is the last section of FullContent after splitting on the separator, and the
        /// pages come from PageContents. A TextComparer alignment between the content and the
        /// concatenated pages translates each span boundary into page-text coordinates; spans with
        /// a boundary that cannot be placed are dropped. On the first failure the cached alignment
        /// is deleted and the whole method runs once more with firstTry false; a second failure is
        /// rethrown.
        /// </summary>
        public Dictionary<int, PageAndOffsetInformation[]> GetSearchResultsForDocumentWithOffsets(IndexedTextInformation document, string searchterm, int? docNum = null, bool firstTry = true)
        {
            string contents = document.FullContent.Split(" A8877721567C46519B1A265AC07541AB ").LastOrDefault();
            var pages = document.PageContents.Split(" FF6CB882BEF74F61BC5D358CDE08455E ").ToArray();

            TextComparer textComparer = new TextComparer();
            ShortCompareResult[] rres;
            try
            {
                // A cache miss shows up as a missing file or directory; only those two cases fall
                // back to comparing the texts now. Other errors propagate.
                rres = CompareResultCache.GetCompareResultFromCache(document.FullPathHashCode);
            }catch (Exception e)
            {
                if (e is DirectoryNotFoundException || e is FileNotFoundException)
                {
                    var res = textComparer.CompareTexts(contents, string.Join("", pages));
                    // Only segment type and the lengths on both sides are kept, which is all the
                    // mapping below reads.
                    rres = res.Select(x => new ShortCompareResult() { Type = x.ComparisonType, Text1Length = x.Text1?.Length ?? 0, Text2Length = x.Text2?.Length ?? 0 }).ToArray();
                }
                else
                {
                    throw;
                }
            }

            // A non-null docNum makes AllResult return the whole text as one normal block, so no
            // spans are found.
            var m = AllResult(contents, searchterm, docNum);
            List<(int start, int end)> matches = new List<(int start, int end)>();
            var offset = 0;
            // Each Result block becomes a [start, end) range in content coordinates by summing
            // block lengths. This relies on the block texts joining back into the content with no
            // gaps.
            foreach (var match in m)
            {
                if (match.BlockType == TextBlockType.Result)
                {
                    matches.Add((offset, offset + match.Text.Length));
                }
                offset += match.Text.Length;
            }


            try
            {

                // All span starts and ends, deduplicated and sorted, are queued so one forward
                // pass over the segments can place them.
                var spotlights = new Queue<int>(matches.Select(x => x.Item1).Concat(matches.Select(x => x.Item2)).Distinct().OrderBy(x => x));
                int offset1 = 0;
                int offset2 = 0;
                Dictionary<int, int?> positionAssignment = new Dictionary<int, int?>();
                // offset1 tracks content coordinates and offset2 page-text coordinates. A boundary
                // in a Matched segment keeps its distance from the segment start: boundary 12 in a
                // segment starting at 10 in the content and 40 in the pages maps to 42. In a
                // Replaced segment it moves to the end of the replacement. In Deleted and other
                // segments it becomes null.
                foreach (var r in rres)
                {
                    while (spotlights.Count > 0)
                    {
                        var spotlight = spotlights.Peek();
                        if (offset1 <= spotlight && spotlight < offset1 + r.Text1Length)
                        {
                            if (r.Type == ComparisonResultType.Matched)
                            {
                                positionAssignment[spotlight] = spotlight - offset1 + offset2;
                            } else if (r.Type == ComparisonResultType.Replaced)
                            {
                                positionAssignment[spotlight] = offset2 + r.Text2Length;
                            } else if (r.Type == ComparisonResultType.Deleted)
                            {
                                positionAssignment[spotlight] = null;
                            } else
                            {
                                positionAssignment[spotlight] = null;
                            }
                            spotlights.Dequeue();

                        }
                        else break;
                    }
                    // The loop stops early once every boundary has been placed. A boundary at the
                    // very end of the text is placed after the loop; any beyond it stays unassigned.
                    if (spotlights.Count <= 0) break;
                    offset1 += r.Text1Length;
                    offset2 += r.Text2Length;
                }
                // A boundary exactly at the end of the content lies in no segment, so it maps to
                // the end of the page text.
                while (spotlights.Count > 0 && spotlights.Peek() == offset1)
                {
                    positionAssignment[spotlights.Dequeue()] = offset2;
                }
                // Indexing throws KeyNotFoundException for a boundary that was never placed; the
                // catch below turns that into the retry. Spans with a null end are dropped.
                var positions = matches.Select(x => (start: positionAssignment[x.start], end: positionAssignment[x.end])).Where(x => x.end!=null && x.start!=null).ToArray();
                
                // Pages are laid end to end. currStart and currEnd bound the current page in
                // page-text coordinates, and the page pointer only moves forward, so spans must
                // arrive in ascending order.
                var contentPageLengths = pages.Select(x => x.Length).ToArray();
                int currPage = 0;
                int currStart = 0;
                int currEnd = currStart + contentPageLengths[currPage];
                
                var offsets = new List<PageAndOffsetInformation>();

                foreach (var pos in positions)
                {
                    // Advances to the page that contains the span start; the last page takes any
                    // position past the end.
                    while (pos.start >= currEnd && currPage + 1 < contentPageLengths.Length)
                    {
                        currPage++;
                        currStart = currEnd;
                        currEnd = currStart + contentPageLengths[currPage];
                    }
                    // A span reaching the page end is split: from its start to the page end, then
                    // from 0 to the overflow on the next page. Example: page 0 of length 100 and
                    // span 95..110 give page 0: 95..100 and page 1: 0..10. On the last page the
                    // overflow part is not added, and empty spans are dropped.
                    if (pos.end >= currEnd)
                    {
                        if (pos.start != pos.end)
                        {
                            offsets.Add(new PageAndOffsetInformation() { Start = pos.start.Value - currStart, End = currEnd - currStart, PageIndex = currPage });
                        if (currPage + 1 < contentPageLengths.Length) {
                            offsets.Add(new PageAndOffsetInformation() {Start = 0, End = pos.end.Value - currEnd, PageIndex = currPage + 1 });
                            }
                        }
                    }
                    else
                    {
                        offsets.Add(new PageAndOffsetInformation() { Start = pos.start.Value - currStart, End = pos.end.Value - currStart, PageIndex = currPage });
                    }
                }
                // Groups spans by page, sorts each page's spans by Start, and then merges close
                // neighbours.
                var result =  offsets.GroupBy(x => x.PageIndex).ToDictionary(x => x.Key, x => x.OrderBy(y => y.Start).ToArray());
                return ConsolidateHighlights(result);
                

                
            } catch (Exception)
            {
                if (firstTry)
                {
                    CompareResultCache.DeleteResultFromCache(document.FullPathHashCode);
                    return GetSearchResultsForDocumentWithOffsets(document, searchterm, docNum, false);
                }
                throw;
            }

            
        }

        /// <summary>
        /// Merges consecutive spans on a page when the gap from one End to the next Start is under
        /// 3 characters. Example: 10..15 and 17..20 (gap 2) become 10..20, while 10..15 and 18..20
        /// (gap 3) stay apart. A merged span takes the first Start and the last End, so each page's
        /// input must be sorted by Start.
        /// </summary>
        static Dictionary<int, PageAndOffsetInformation[]> ConsolidateHighlights(Dictionary<int, PageAndOffsetInformation[]> highlightsPerPage)
        {
            Dictionary<int, PageAndOffsetInformation[]> tmp = new Dictionary<int, PageAndOffsetInformation[]>();
            foreach (int page in highlightsPerPage.Keys)
            {
                var arr = highlightsPerPage[page];

                int index = 0;
                List<PageAndOffsetInformation> newarr = new List<PageAndOffsetInformation>();
                while (index < arr.Length)
                {
                    int start = index;
                    while (index + 1 < arr.Length && arr[index + 1].Start - arr[index].End < 3)
                    {
                        index++;
                    }
                    newarr.Add(new() { Start = arr[start].Start, End = arr[index].End, PageIndex = page });
                    index++;
                }
                tmp[page] = newarr.ToArray();
            }
            return tmp;
        }

        /// <summary>
        /// Splits text into normal and result blocks that mark search hits. A blank search term or
        /// any docNum returns the whole text as one normal block, and so does a null highlighter
        /// result. Underscores become spaces before analysis, because the standard tokenizer keeps
        /// words joined by underscores as one token. The original underscores are put back into the
        /// blocks afterwards.
        /// </summary>
        public TextBlock[] AllResult(string text, string searchTerm, int? docNum = null)
        {
            if (String.IsNullOrWhiteSpace(searchTerm) || docNum != null)
            {
                return new[] { new TextBlock(text, TextBlockType.Normal) };
            }

            string fakeText = text.Replace("_", " ");
            string result = SearchInText(fakeText, searchTerm, docNum);
            if (result == null) return new[] { new TextBlock(text, TextBlockType.Normal) };
            var qqqq = TextBlock.SplitText(result, PreId, PostId);
            ReReplaceUnderscores(text, qqqq);
            return qqqq;
        }

        /// <summary>
        /// Walks the blocks and the original text together, using each block's length as the width
        /// of the matching slice. When a slice equals its block except for underscores in place of
        /// spaces, the block takes the original slice; other blocks stay as they are. Spaces and
        /// underscores have the same length, so the offsets stay aligned, but Substring throws if
        /// the blocks add up to more than text holds.
        /// </summary>
        private static void ReReplaceUnderscores(string text, TextBlock[] qqqq)
        {
            if (text.Contains("_"))
            {
                int offset = 0;
                foreach (var qqq in qqqq)
                {
                    string block = text.Substring(offset, qqq.Text.Length);
                    if (block.Contains("_"))
                    {
                        var toCompare = block.Replace("_", " ");
                        if (qqq.Text == toCompare) qqq.Text = block;
                    }
                    offset += qqq.Text.Length;
                }
            }
        }

        /// <summary>
        /// Highlights a text made of cells joined by separator. Each cell starts with its position
        /// label, followed by a space. Only cells containing the start marker (case ignored) are
        /// returned, each with its label and split blocks; cells without a space are dropped.
        /// Example: "B3 total sum" gives CellPos "B3" and blocks for "total sum". When cellDict has
        /// the label, that cell's original text restores underscores. A null highlighter result
        /// gives an empty array.
        /// </summary>
        public CellInfoTextBlocks[] AllCellsResult(string text, string searchTerm, int? docNum, string separator, Dictionary<string, string> cellDict)
        {
            text = text.Replace("_", " ");
            string result = SearchInText(text, searchTerm, docNum);

            if (result == null) return new CellInfoTextBlocks[] { };
            var qqqq = result.Split(separator)
                .Where(x => x.Contains(PreId, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Trim())
                .Select(x =>
                {
                    int space = x.IndexOf(" ");
                    if (space > 0)
                    {
                        var cellpos = x.Substring(0, space).Trim();
                        var tmp = TextBlock.SplitText(x.Substring(space).Trim(), PreId, PostId);
                        if (cellDict.ContainsKey(cellpos))
                        {
                            var cellText = cellDict[cellpos].Trim();
                            ReReplaceUnderscores(cellText, tmp);
                        }
                        return new CellInfoTextBlocks()
                        {
                            TextSplit = tmp,
                            CellPos = cellpos
                        };
                    }
                    else return null;
                })
                .Where(x => x != null).ToArray();
            return qqqq;
        }

        /// <summary>
        /// Maximum characters of context kept before and after a hit in an excerpt, counted after
        /// whitespace is collapsed.
        /// </summary>
        const int MAX_CONTEXT_LENGTH = 60;

        /// <summary>
        /// Runs the highlighter over the whole text as one fragment and returns it with hit terms
        /// wrapped in the PreId and PostId markers, or null when no fragment comes back.
        /// NullFragmenter keeps the text in one piece, and MaxDocCharsToAnalyze set to the text
        /// length stops analysis from cutting it short. A null query is reported as a
        /// QueryParseException with the only-stop-words code.
        /// </summary>
        private string SearchInText(string text, string searchTerm, int? docNum)
        {
            Query query = null;
            if (docNum != null)
            {
                // Dummy Query
                query = CustomParser.ParseQuery("A8EBAB6AF08D404CB76551DF1E7E375CFFEF6B6A5F574C04ADE381664C2F3731B", null, null);
            }
            else
            {
                query = CustomParser.ParseQuery(searchTerm, null, null);
            }
            if (query == null) throw new QueryParseException(IndexCommons.Resources.ParseQuery.ParseQuery_OnlyStopWords, 0, QueryParseErrorCode.OnlyStopWords);

            var scorer = new QueryScorer(query);

            var highlighter = new Highlighter(new SimpleHTMLFormatter(PreId, PostId), scorer);
            highlighter.MaxDocCharsToAnalyze = text.Length;
            highlighter.TextFragmenter = new NullFragmenter();
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            var stream = analyzer.GetTokenStream("fullcontent", text);
            // With contiguous fragments merged and at most one fragment, the result is the whole
            // text with markers inserted.
            var frag = highlighter.GetBestTextFragments(stream, text, true, 1);
            var result = frag.Select(x => x.ToString()).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Searches the given index and returns one page of hits with the total hit count. Each
        /// result starts empty. PrepareData loads stored fields and highlights the main tag fields
        /// and each metadata pair. PreparePresentation keeps at most five excerpts, spread across
        /// fields. Both callbacks use the searcher access captured here. A missing index gives an
        /// empty result; parse errors are rethrown; other errors go through CheckForInvalidIndex.
        /// </summary>
        public (MediaSearchResult[], int) PerformSearchMedia(IndexType type, string searchTerm, int from, int pageSize, SearchOptions? options, DefaultSearchField? field)
        {
            try
            {
                var access = GetSearcher(type);

                var query = CustomParser.ParseQuery(searchTerm, options, field);
                if (query == null) throw new QueryParseException(IndexCommons.Resources.ParseQuery.ParseQuery_OnlyStopWords, 0, QueryParseErrorCode.OnlyStopWords);
                var topDocs = GetTopDocs(from, pageSize, options, access, query);
                ScoreDoc[] result = topDocs.ScoreDocs;

                // Excerpts are highlighted with a query parsed without options or default field;
                // it is separate from the query that found the hits.
                query = CustomParser.ParseQuery(searchTerm, null, null);
                var docs = new List<MediaSearchResult>();

                var docIndexes = result.Select((x, i) => new { Hit = x, Position = i });

                foreach (var hit in docIndexes)
                {
                    docs.Add(new MediaSearchResult()
                    {
                        DocumentInfo = null,
                        Score = hit.Hit.Score,
                        DocNumber = hit.Hit.Doc,
                        Excerpts = null,
                        ResultPosition = hit.Position,
                        PrepareData = (result) =>
                        {
                            if (result.DocumentInfo == null)
                            {
                                var doc = access.Searcher.Doc(hit.Hit.Doc);
                                result.DocumentInfo = RetrieveMediaInfo(doc);
                            }
                            if (result.RawExcerpts == null)
                            {
                                var fieldsToScan = new Dictionary<string, string>();
                                // A null Year gives an empty string from ToString.
                                fieldsToScan.Add("Year", result.DocumentInfo.Year.ToString());
                                fieldsToScan.Add("Title", result.DocumentInfo.Title);
                                fieldsToScan.Add("Genres", result.DocumentInfo.Genres);
                                fieldsToScan.Add("Artists", result.DocumentInfo.Artists);
                                fieldsToScan.Add("AlbumArtist", result.DocumentInfo.AlbumArtists);
                                fieldsToScan.Add("Album", result.DocumentInfo.Album);
                                // Metadata holds key/value pairs: one separator string divides
                                // pairs and another divides key from value. Pieces without both
                                // parts are skipped, and metadata keys overwrite the fixed fields
                                // of the same name. A key that appears twice in Metadata makes
                                // ToDictionary throw.
                                var dictMeta = result.DocumentInfo!.Metadata.Split(" A8877721567C46519B1A265AC07541AB ")
                                    .Select(x => x.Split(" A55A41705AB04C37948CC83924F28DCC "))
                                    .Where(x => x.Length >= 2)
                                    .ToDictionary(x => x[0].Trim(), x => x[1].Trim());
                                foreach (var kv in dictMeta)
                                {
                                    fieldsToScan[kv.Key] = kv.Value;
                                }
                                
                                var scorer = new QueryScorer(query);
                                var highlighter = new Highlighter(new SimpleHTMLFormatter(PreId, PostId), scorer);
                                var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
                                result.RawExcerpts = new List<(string fieldName, List<string> excerpt)>();
                                foreach (var kv in fieldsToScan)
                                {
                                    // Each field value is analysed in full; up to 150 fragments
                                    // per field are requested, with contiguous ones merged.
                                    highlighter.MaxDocCharsToAnalyze = kv.Value.Length;
                                    var stream = analyzer.GetTokenStream("fullcontent", kv.Value);
                                    var frag = highlighter.GetBestTextFragments(stream, kv.Value, true, 150);
                                    var qqqq2 = frag.Select(x => x.ToString());
                                    result.RawExcerpts.Add((kv.Key, qqqq2.ToList()));
                                }
                            }
                        },
                        PreparePresentation = (result) =>
                        {
                            // Keeps only excerpts that contain at least one hit; fields left with
                            // none are dropped.
                            var dict = new Dictionary<string, SearchResultExcerpt[]>();
                            foreach (var kv in result.RawExcerpts)
                            {
                                var tmp = CreateTextBlocks(kv.excerpt)
                                        .Where(x => x.Excerpt.Any(y => y.BlockType == TextBlockType.Result));
                                if (tmp.Any()) dict.Add(kv.fieldName, tmp.ToArray());
                            }

                            // Hands out five excerpt slots round-robin: each pass gives one more
                            // to every field that still has excerpts. Example: fields with 1, 4
                            // and 4 excerpts get 1, 2 and 2. The loop ends early when no field can
                            // take more.
                            int[] numElementSelected = new int[dict.Count];
                            int[] maxNumElements = dict.Select(x => x.Value.Length).ToArray();
                            int elementsRemaining = 5;
                            while (elementsRemaining > 0)
                            {
                                bool anyIncease = false;
                                for (int i = 0; i < dict.Count; i++)
                                {
                                    if (numElementSelected[i] < maxNumElements[i] && elementsRemaining > 0)
                                    {
                                        numElementSelected[i]++;
                                        elementsRemaining--;
                                        anyIncease = true;
                                    }
                                }
                                if (!anyIncease)
                                {
                                    break;
                                }
                            }

                            // dict is not changed after numElementSelected is built, so
                            // enumerating it again gives the same field order.
                            var newList = new List<(string fieldname, SearchResultExcerpt[] result)>();
                            int j = 0;
                            foreach (var kv in dict)
                            {
                                if (numElementSelected[j] > 0)
                                {
                                    newList.Add((kv.Key, kv.Value.Take(numElementSelected[j]).ToArray()));
                                }
                                j++;
                            }

                            result.Excerpts = newList;
                        }
                    }) ;
                }
                Console.WriteLine();


                // TotalHits counts all matches, not just the returned page.
                return (docs.ToArray(), topDocs.TotalHits);

            }
            catch (FileNotFoundException)
            {
                return (new MediaSearchResult[] { }, 0);
            }
            catch (DirectoryNotFoundException)
            {
                return (new MediaSearchResult[] { }, 0);
            }
            catch (QueryParseException e)
            {
                // Parse errors reach the caller as they are and are not passed to
                // CheckForInvalidIndex.
                throw e;
            }
            catch (Exception e)
            {
                throw CheckForInvalidIndex(e);
            }
        }
        /// <summary>
        /// Maps a search failure to the exception the caller throws. If the message, or the inner
        /// exception's message, mentions non-parsable characters or an unsupported version, the
        /// result is an InvalidIndexException wrapping the original. An exception with HResult
        /// 0x80131500 becomes a QueryParseException with the BracketInWord code. Anything else is
        /// returned unchanged.
        /// </summary>
        private static Exception CheckForInvalidIndex(Exception ex)
        {
            if (!(ex.Message == null || (!ex.Message.Contains("non-parsable characters") && !ex.Message.Contains("version is not supported")))
                    || ex.InnerException != null && ex.InnerException.Message != null
                    && (ex.InnerException.Message.Contains("non-parsable characters") || ex.InnerException.Message.Contains("version is not supported")))
            {
                return new InvalidIndexException(ex);
            }
            else if (ex.HResult == 0x80131500)
            {
                return new QueryParseException("test", 0, QueryParseErrorCode.BracketInWord);
            }
            else
            {
                return ex;
            }


        }

        /// <summary>
        /// Translates the requested order into a Lucene Sort on a string field. BestResult and
        /// unlisted values give null, which GetTopDocs treats as relevance order. Every field is
        /// compared as a string, so the stored text format decides the order.
        /// </summary>
        private Sort? GetSortCriteria(SortCriteria criteria)
        {
            switch (criteria)
            {
                case SortCriteria.BestResult:
                    return null;
                case SortCriteria.DateLatestFirst:
                    // DateTools date strings sort chronologically as plain text, so string order
                    // is date order here.
                    return new Sort(new SortField("lastwritedate", SortFieldType.STRING, true));
                case SortCriteria.DateOldestFirst:
                    return new Sort(new SortField("lastwritedate", SortFieldType.STRING, false));
                case SortCriteria.FilenameAZ:
                    return new Sort(new SortField("filenamelower", SortFieldType.STRING, false));
                case SortCriteria.FilenameZA:
                    return new Sort(new SortField("filenamelower", SortFieldType.STRING, true));
                case SortCriteria.FolderAZ:
                    return new Sort(new SortField("fullpathlower", SortFieldType.STRING, false));
                case SortCriteria.FolderZA:
                    return new Sort(new SortField("fullpathlower", SortFieldType.STRING, true));
                case SortCriteria.SizeLargestFirst:
                    return new Sort(new SortField("filesize", SortFieldType.STRING, true));
                case SortCriteria.SizeSmallestFirst:
                    return new Sort(new SortField("filesize", SortFieldType.STRING, false));
            }
            return null;
        }

        /// <summary>
        /// Finds documents similar to the one with Lucene document number docNum, then pages and
        /// wraps the results as in a normal search. A missing index gives an empty result. A null
        /// docNum throws in GetMoreLikeThisQuery and, like other errors, goes through
        /// CheckForInvalidIndex.
        /// </summary>
        public (DocumentSearchResult[], int) PerformSearchDocumentSimilar(IndexType type, int? docNum, string searchTerm, int from, int pageSize, SearchOptions? options)
        {
            try
            {
                var access = GetSearcher(type);

                Query query = GetMoreLikeThisQuery(docNum, access);

                if (query == null) throw new QueryParseException(IndexCommons.Resources.ParseQuery.ParseQuery_OnlyStopWords, 0, QueryParseErrorCode.OnlyStopWords);

                return GetResultsSearchDocument(searchTerm, from, pageSize, options, access, query);

            }
            catch (FileNotFoundException)
            {
                return (new DocumentSearchResult[] { }, 0);
            }
            catch (DirectoryNotFoundException)
            {
                return (new DocumentSearchResult[] { }, 0);
            }
            catch (Exception e)
            {
                throw CheckForInvalidIndex(e);
            }

        }

        /// <summary>
        /// Builds a query from the most characteristic terms of one document's fullcontent field.
        /// It ignores stop words and words shorter than 3 or longer than 30 characters. The
        /// analyzer lets MoreLikeThis re-tokenize the stored text when the field has no term
        /// vectors. docNum must be non-null.
        /// </summary>
        private static Query GetMoreLikeThisQuery(int? docNum, LuceneAccess access)
        {
            var _MLT = new MoreLikeThis(access.Reader);
            _MLT.Analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            _MLT.FieldNames = new[] { "fullcontent" };
            _MLT.StopWords = StopWords.AllStopWords;
            _MLT.MinWordLen = 3;
            _MLT.MaxWordLen = 30;
            var moreLikeThis = _MLT.Like(docNum.Value);

            Query query = moreLikeThis;
            return query;
        }

        /// <summary>
        /// Parses the user query with the given options and default field, then pages and wraps
        /// results through GetResultsSearchDocument. A missing index gives an empty result, parse
        /// errors are rethrown, and other errors go through CheckForInvalidIndex.
        /// </summary>
        public (DocumentSearchResult[], int) PerformSearchDocument(IndexType type, string searchTerm, int from, int pageSize, SearchOptions? options, DefaultSearchField? field)
        {
            try
            {
                var access = GetSearcher(type);

                var query = CustomParser.ParseQuery(searchTerm, options, field);

                if (query == null) throw new QueryParseException(IndexCommons.Resources.ParseQuery.ParseQuery_OnlyStopWords, 0, QueryParseErrorCode.OnlyStopWords);
                return GetResultsSearchDocument(searchTerm, from, pageSize, options, access, query);

            }
            catch (FileNotFoundException)
            {
                return (new DocumentSearchResult[] { }, 0);
            }
            catch (DirectoryNotFoundException)
            {
                return (new DocumentSearchResult[] { }, 0);
            }
            catch (QueryParseException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw CheckForInvalidIndex(e);
            }
        }

        /// <summary>
        /// Wraps one page of hits into DocumentSearchResult objects with lazy callbacks.
        /// PrepareData loads the stored fields once, records the Lucene document number, and
        /// highlights the full content with the query that found the hit. PreparePresentation turns
        /// at most five raw excerpts into text blocks. Results come back in hit order with the
        /// total hit count.
        /// </summary>
        private (DocumentSearchResult[], int) GetResultsSearchDocument(string searchTerm, int from, int pageSize, SearchOptions? options, IndexCommons.Models.LuceneAccess access, Query query)
        {
            
            var topDocs = GetTopDocs(from, pageSize, options, access, query);

            
            ScoreDoc[] result = topDocs.ScoreDocs;
            

            var docs = new List<DocumentSearchResult>();

            var docIndexes = result.Select((x, i) => new { Hit = x, Position = i });

            foreach (var hit in docIndexes)
            {
                docs.Add(new DocumentSearchResult()
                {
                    DocumentInfo = null,
                    Score = hit.Hit.Score,
                    DocNumber = hit.Hit.Doc,
                    ResultPosition = hit.Position,
                    Excerpts = null,
                    PrepareData = (result) =>
                    {
                        if (result.DocumentInfo == null)
                        {
                            var doc = access.Searcher.Doc(hit.Hit.Doc);
                            result.DocumentInfo = RetrieveDocumentInfo(doc);
                            result.DocumentInfo.DocNum = hit.Hit.Doc;
                        }
                        if (result.RawExcerpts == null)
                        {

                            var scorer = new QueryScorer(query);
                            var highlighter = new Highlighter(new SimpleHTMLFormatter(PreId, PostId), scorer);
                            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
                            var fullText = result.DocumentInfo.FullContent;
                            highlighter.MaxDocCharsToAnalyze = fullText.Length;
                            var stream = analyzer.GetTokenStream("fullcontent", fullText);
                            // Up to 150 fragments may come back; PreparePresentation uses only the
                            // first five.
                            var frag = highlighter.GetBestTextFragments(stream, fullText, true, 150);
                            var qqqq = frag.Select(x => x.ToString());
                            result.RawExcerpts = qqqq.ToList();
                        }
                    },
                    PreparePresentation = (DocumentSearchResult result) =>
                    {
                        if (result.Excerpts == null)
                        {
                            result.Excerpts = CreateTextBlocks(result.RawExcerpts.Take(5));
                        }
                    }
                }) ;
            }
            // ResultPosition already follows hit order, so this ordering keeps the collector's
            // order.
            return (docs.OrderBy(x => x.ResultPosition).ToArray(), topDocs.TotalHits);
        }

        /// <summary>
        /// Collects up to 999999 hits, sorted by the requested field or by score, and returns the
        /// slice that starts at from with at most pageSize entries. Example: from 20 and pageSize
        /// 10 give hits 21 to 30. Hits past 999999 cannot be paged to, though TotalHits still
        /// counts them.
        /// </summary>
        private TopDocs GetTopDocs(int from, int pageSize, SearchOptions? options, IndexCommons.Models.LuceneAccess access, Query query)
        {

            TopDocs topDocs = null;


            if (options != null)
            {
                var sortCriteria = GetSortCriteria(options.SortCriteria);
                if (sortCriteria != null)
                {
                    // Arguments after the hit count are fillFields, trackDocScores, trackMaxScore
                    // and docsScoredInOrder. Scores are not tracked, so hit scores carry no
                    // relevance value when sorting by a field.
                    var collector = TopFieldCollector.Create(sortCriteria, 999999, false, false, false, true);
                    access.Searcher.Search(query, collector);
                    topDocs = collector.GetTopDocs(from, pageSize);
                }
            }

            if (topDocs == null)
            {
                var collector2 = TopScoreDocCollector.Create(999999, true);
                access.Searcher.Search(query, collector2);
                topDocs = collector2.GetTopDocs(from, pageSize);
            }

            return topDocs;
        }

        /// <summary>
        /// Turns raw highlighted fragments into short excerpts. Each fragment is split into
        /// sections by the separator, and only sections containing a marker are kept. Each hit gets
        /// up to MAX_CONTEXT_LENGTH characters of whole words before and after it as normal blocks.
        /// A following hit joins the same excerpt when only a normal block of fewer than 8
        /// non-blank characters lies between them.
        /// </summary>
        private List<SearchResultExcerpt> CreateTextBlocks(IEnumerable<string> oooo)
        {
            var outputAll = new List<SearchResultExcerpt>();
            foreach (var ooo in oooo)
            {
                var resultSets = ooo.Split(" A8877721567C46519B1A265AC07541AB ");
                var bbbresultSets = resultSets.Where(x => x.Contains("A0ABABE099D14A93816AF2E3E00D653A") || x.Contains("EEEEDC632C19483080A40154E6BFC64D"));
                foreach (var o in bbbresultSets)
                {

                    var text = o.Trim();
                    var output = TextBlock.SplitText(text, PreId, PostId);

                    for (int i = 0; i < output.Length; i++)
                    {
                        string lastWords = "";
                        string allWords = "";
                        if (output[i].BlockType == TextBlockType.Result)
                        {
                            var qqqq = new List<TextBlock>();
                            if (i > 0 && output[i - 1].BlockType == TextBlockType.Normal)
                            {
                                // Context before the hit is the tail of the preceding normal
                                // block.
                                qqqq.Add(new(GetLastWordsMaxNChars(output[i - 1].Text, MAX_CONTEXT_LENGTH).TrimStart(), TextBlockType.Normal));
                            }
                            qqqq.Add(output[i]);
                            // Example: hit, " of ", hit becomes one excerpt, because " of " trims
                            // to 2 characters.
                            while ((i + 2) < output.Length && output[i + 1].BlockType == TextBlockType.Normal && output[i + 2].BlockType == TextBlockType.Result && output[i + 1].Text.Trim().Length < 8)
                            {
                                qqqq.Add(output[i + 1]);
                                qqqq.Add(output[i + 2]);
                                i += 2;
                            }
                            if (i + 1 < output.Length && output[i + 1].BlockType == TextBlockType.Normal)
                            {
                                var tmp = output[i + 1].Text;
                                // Context after the hit reuses the tail function on the reversed
                                // text, so it takes the first words; reversing the result again
                                // restores the spelling. Example: "hello world" reversed is "dlrow
                                // olleh", whose last word "olleh" reverses back to "hello".
                                var reversedText = new string(tmp.Reverse().ToArray());
                                allWords = GetLastWordsMaxNChars(reversedText, MAX_CONTEXT_LENGTH);
                                lastWords = new string(allWords.Reverse().ToArray());
                                qqqq.Add(new(new string(lastWords), TextBlockType.Normal));
                            }
                            outputAll.Add(new() { Excerpt = qqqq.ToArray() });
                        }
                    }
                }
            }

            return outputAll;
        }
    }
}
