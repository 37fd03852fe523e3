/*
 * Decides from a file's extension how the file is indexed, builds index metadata for it and sends
 * the result to a separate indexing service over a named pipe. AnalyseDocument is the entry point.
 * GetIndexTypeFromFilename picks the branch. A Get...UpdateInfo method then applies the
 * per-extension size limit, reads the dates and size (or their overrides) and looks up any stored
 * entry through the IFileSearcher. Finally a Send...AnalyzeResult method runs the matching parser
 * and calls the IFileIndexer proxy. Size limits come from one Settings object that every instance
 * shares.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using ServiceWire.NamedPipes;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace IndexCommons.Lucene
{
    public class FileAnalyzer : IFileAnalyzer
    {
        /// <summary>
        /// Parsers keyed by extension. Every lookup in this class uses the extension lowercased and
        /// without its dot ("Report.PDF" gives "pdf"), so keys must be in that form unless the
        /// dictionary's comparer ignores case. Each parser's ParserIndexType decides which branch
        /// of AnalyseDocument handles the file.
        /// </summary>
        public Dictionary<string, IFileParser> FileParsers { get; private set; }

        public FileAnalyzer(Dictionary<string, IFileParser> parserByExtension, IFileSearcher searcher)
        {
            FileParsers = parserByExtension;
            FileSearcher = searcher;
        }

        public string[] SupportedAnalyzerExtensions
        {
            // Builds a new array from the parser keys on every read, so callers get a snapshot.
            get { return FileParsers.Keys.ToArray(); }
        }

        /// <summary>
        /// Finds the stored entry for a path, so unchanged documents can be skipped and their
        /// previous index information passed along.
        /// </summary>
        private IFileSearcher FileSearcher;
        /// <summary>
        /// The indexing service must listen on this pipe name. Each send opens its own ServiceWire
        /// client to it and disposes that client after the single call.
        /// </summary>
        private const string IndexPipeName = "LuceneIndexPipeline";

        /// <summary>
        /// Analyses a single document and sends the result to the indexing service
        /// </summary>
        /// <param name="filename">Path of the file to analyse</param>
        /// <param name="forceIndex">Will force the document to be indexed whether or not is already indexed</param>
        /// <param name="stream">Stream containing the document to index, if the stream is not set, the file pointed to in the filename parameter will be analzed</param>
        /// <param name="origin">Where does the document come from originally</param>
        /// <returns>If the document was handled</returns>
        public bool AnalyseDocument(string filename, bool forceIndex, Stream stream = null, Origin origin = Origin.File, DateTime? creationDateOverride = null, DateTime? lastWriteDateOverride = null, long? fileSizeOverride = null)
        {
            // Extensions with no parser also come back as Document. GetDocumentUpdateInfo then
            // returns nulls and the method ends with false.
            IndexType fileParserIndexType = GetIndexTypeFromFilename(filename);
            if (fileParserIndexType == IndexType.Document)
            {
                // Passing a stream turns off the binary hash comparison, because bytes are only
                // read from disk when no stream is given.
                var updateInfoResult = GetDocumentUpdateInfo(filename, forceIndex, stream is null, origin, creationDateOverride, lastWriteDateOverride, fileSizeOverride);
                var result = updateInfoResult.Item1;
                var docInfo = updateInfoResult.Item2;

                // A null result means one of four things: the file has no parser, is over its size
                // limit, could not be read, or has a binary hash equal to the stored one without
                // forceIndex. Each of these ends in false.
                if (result != null)
                {
                    return SendDocumentAnalyzeResult(result, docInfo, stream, forceIndex);
                }
            }
            else if (fileParserIndexType == IndexType.Media)
            {
                // Media skips binary hashing. Whether it is skipped rests only on the parsed
                // content hash and write time checked in SendMediaAnalyzeResult.
                var updateInfoResult = GetMediaUpdateInfo(filename, forceIndex, creationDateOverride, lastWriteDateOverride, fileSizeOverride);
                var result = updateInfoResult.Item1;
                var docInfo = updateInfoResult.Item2;
                if (result != null)
                {
                    return SendMediaAnalyzeResult(result, docInfo, stream, forceIndex);
                }
            }
            else if (fileParserIndexType == IndexType.Compressed)
            {
                string fileExtension = Path.GetExtension(filename).TrimStart('.').ToLower();
                if (FileParsers.ContainsKey(fileExtension))
                {
                    long fileSize = fileSizeOverride is null ? (new FileInfo(filename)?.Length ?? 0) : fileSizeOverride.Value;
                    // The limit is MaxFileSizeInKb * 1024 bytes, taken from the first FormatConfig
                    // entry whose extension matches case-insensitively; for example, 500 KB gives
                    // 512000 bytes. With no matching entry the limit is 1000000000 bytes. An
                    // oversized archive returns true and is not sent, whereas an oversized
                    // document ends in false.
                    long maxFileSize = Settings.FormatConfig.FirstOrDefault(x => x.Extension.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))?.MaxFileSizeInKb * 1024L ?? 1000000000;
                    if (fileSize > maxFileSize) return true;

                    // The archive is parsed before its record is built. The parser's result is not
                    // used here, and the record sent carries only the archive's own file metadata.
                    CompressedFileParser fileParser = FileParsers[fileExtension] as CompressedFileParser;
                    if (stream != null)
                    {
                        fileParser.ParseFile(stream, filename);
                    }
                    else
                    {
                        fileParser.ParseFile(filename);
                    }
                    // The extension and size checks inside GetCompressedUpdateInfo have already
                    // passed here, so it returns a record stamped with Origin.CompressedFile.
                    var result = GetCompressedUpdateInfo(filename, forceIndex, creationDateOverride, lastWriteDateOverride, fileSizeOverride);
                    return SendCompressedAnalyzeResult(result);
                }
            }
            else if (fileParserIndexType == IndexType.SevenZip)
            {
                string fileExtension = Path.GetExtension(filename).TrimStart('.').ToLower();
                long fileSize = fileSizeOverride is null ? (new FileInfo(filename)?.Length ?? 0) : fileSizeOverride.Value;
                long maxFileSize = Settings.FormatConfig.FirstOrDefault(x => x.Extension.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))?.MaxFileSizeInKb * 1024L ?? 1000000000;

                if (fileSize > maxFileSize) return true;

                // This branch takes the parser straight from FileParsers and always parses from
                // the file path; a supplied stream is not used.
                SevenZipFileParser fileParser = FileParsers[fileExtension] as SevenZipFileParser;
                fileParser.ParseFile(filename);                
                var result = GetCompressedUpdateInfo(filename, forceIndex, creationDateOverride, lastWriteDateOverride, fileSizeOverride);
                return SendCompressedAnalyzeResult(result);
            }
            return false;
        }

        /// <summary>
        /// Maps a filename to its parser's index type, defaulting to Document when the extension
        /// has no parser. For example, "archive.ZIP" is looked up as "zip".
        /// </summary>
        public IndexType GetIndexTypeFromFilename(string filename)
        {
            string fileExtension = Path.GetExtension(filename).TrimStart('.').ToLower();
            if (FileParsers.ContainsKey(fileExtension))
            {
                return FileParsers[fileExtension].ParserIndexType;
            }
            return IndexType.Document;
        }

        /// <summary>
        /// Builds the document record and fetches the stored entry for the same path. The record
        /// carries dates formatted by Lucene's DateTools at millisecond resolution, plus the size
        /// and file type. The stored entry is null when the path is not yet in the Document index.
        /// Returns (null, null) when the file should not be indexed.
        /// </summary>
        private (TextIndexInformation, IndexedTextInformation) GetDocumentUpdateInfo(string filename, bool forceIndex, bool compareBinary = true, Origin origin = Origin.File, DateTime? creationDateOverride = null, DateTime? lastWriteDateOverride = null, long? fileSizeOverride = null)
        {
            string fileExtension = Path.GetExtension(filename).TrimStart('.').ToLower();

            if (FileParsers.ContainsKey(fileExtension))
            {
                // Without an override the size is read from the file on disk, so the path must
                // exist unless fileSizeOverride is given.
                long fileSize = fileSizeOverride is null ? (new FileInfo(filename)?.Length ?? 0) : fileSizeOverride.Value;
                long maxFileSize = Settings.FormatConfig.FirstOrDefault(x => x.Extension.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))?.MaxFileSizeInKb * 1024L ?? 1000000000;
                if (fileSize > maxFileSize) return (null, null);

                DateTime creationDateTime = creationDateOverride.HasValue ? creationDateOverride.Value : File.GetCreationTime(filename);
                DateTime lastWriteTime = lastWriteDateOverride.HasValue ? lastWriteDateOverride.Value : File.GetLastWriteTime(filename);

                string creationDateTimeStr = global::Lucene.Net.Documents.DateTools.DateToString(lastWriteTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND);

                // Extensions missing from ParserInitialization.ExtensionToFileType get
                // FileType.DocumentFile.
                TextIndexInformation result = new TextIndexInformation()
                {
                    FullPath = filename,
                    CreationDateTime = global::Lucene.Net.Documents.DateTools.DateToString(creationDateTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND),
                    LastWriteDateTime = global::Lucene.Net.Documents.DateTools.DateToString(lastWriteTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND),
                    FileSize = fileSize,
                    FileType = ParserInitialization.ExtensionToFileType.ContainsKey(fileExtension) ? ParserInitialization.ExtensionToFileType[fileExtension] : FileType.DocumentFile,
                };
                // The key is a hash of the full path, so a moved or renamed file is looked up as a
                // new document.
                var luceneDocument = FileSearcher.TryFindByFullFilenameHash(IndexType.Document, result.GetFullPathHashCode());
                result.Origin = origin.ToString();
                var documentInfo = luceneDocument != null ? FileSearcher.RetrieveDocumentInfo(luceneDocument) : null;
                if (compareBinary)
                {
                    // If FileReader returns null, the code falls through to the final (null,
                    // null).
                    var fileLoadResult = FileReader.ReadAllBytes(filename);
                    if (fileLoadResult != null)
                    {
                        string hash = Hasher.Hash(fileLoadResult);
                        // An identical binary hash skips the document unless forceIndex is set.
                        if (documentInfo?.FullBinaryHash == hash && !forceIndex) return (null, null);
                        result.BinaryHash = hash;
                        return (result, documentInfo);
                    }
                }
                else
                {
                    // With a stream, the bytes on disk are not hashed. BinaryHash is left empty
                    // and change detection falls to the content hash check in
                    // SendDocumentAnalyzeResult.
                    result.BinaryHash = "";
                    return (result, documentInfo);
                }

                
            }
            return (null, null);
        }

        /// <summary>
        /// Parses the document with the extension's BaseDocumentParser and sends it unless nothing
        /// changed. Returns false only when the parser yields no content; in that case nothing is
        /// sent.
        /// </summary>
        private bool SendDocumentAnalyzeResult(TextIndexInformation result, IndexedTextInformation documentInfo, Stream stream, bool forceIndex)
        {
            string fileExtension = result.GetExtension();

            BaseDocumentParser fileParser = FileParsers[fileExtension] as BaseDocumentParser;
            if (stream != null)
            {
                result.DocumentContent = fileParser.ParseFile(stream, result.FullPath);
            }
            else
            {
                result.DocumentContent = fileParser.ParseFile(result.FullPath);
            }

            if (result.DocumentContent != null) 
            {
                // Skips sending but still returns true when the content hash and the formatted
                // last write time both equal the stored entry and forceIndex is off. With no
                // stored entry, the write time is compared against null and the check fails, so
                // the document is sent.
                if (documentInfo?.FullContentHash == result.GetFullContentHash() && documentInfo?.LastWriteDateTime == result.LastWriteDateTime && !forceIndex)
                    return true;

                string pipeName = IndexPipeName;
                using (var c = new NpClient<IFileIndexer>(new NpEndPoint(pipeName)))
                {
                    c.Proxy.AddOrUpdateDocumentFileToIndex(result);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same steps as GetDocumentUpdateInfo but against the Media index. It does no
        /// binary hashing, sets no origin and ignores forceIndex. Nulls mean the file has no parser
        /// or is over its size limit.
        /// </summary>
        private (MediaIndexInformation, IndexedMediaInformation) GetMediaUpdateInfo(string filename, bool forceIndex, DateTime? creationDateOverride = null, DateTime? lastWriteDateOverride = null, long? fileSizeOverride = null)
        {
            string fileExtension = Path.GetExtension(filename).TrimStart('.').ToLower();

            if (FileParsers.ContainsKey(fileExtension))
            {
                long fileSize = fileSizeOverride is null ? (new FileInfo(filename)?.Length ?? 0) : fileSizeOverride.Value;
                long maxFileSize = Settings.FormatConfig.FirstOrDefault(x => x.Extension.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))?.MaxFileSizeInKb * 1024L ?? 1000000000;
                if (fileSize > maxFileSize) return (null, null);

                DateTime creationDateTime = creationDateOverride.HasValue ? creationDateOverride.Value : File.GetCreationTime(filename);
                DateTime lastWriteTime = lastWriteDateOverride.HasValue ? lastWriteDateOverride.Value : File.GetLastWriteTime(filename);

                string creationDateTimeStr = global::Lucene.Net.Documents.DateTools.DateToString(lastWriteTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND);

                MediaIndexInformation result = new MediaIndexInformation()
                {
                    FullPath = filename,
                    CreationDateTime = global::Lucene.Net.Documents.DateTools.DateToString(creationDateTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND),
                    LastWriteDateTime = global::Lucene.Net.Documents.DateTools.DateToString(lastWriteTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND),
                    FileSize = fileSize,
                    FileType = ParserInitialization.ExtensionToFileType.ContainsKey(fileExtension) ? ParserInitialization.ExtensionToFileType[fileExtension] : FileType.DocumentFile,
                };
                var luceneDocument = FileSearcher.TryFindByFullFilenameHash(IndexType.Media, result.GetFullPathHashCode());
                var mediaInfo = luceneDocument != null ? FileSearcher.RetrieveMediaInfo(luceneDocument) : null;

                return (result, mediaInfo);
            }
            return (null, null);

        }

        /// <summary>
        /// Unlike documents, a media file whose parser returns null is still sent, with an empty
        /// metadata dictionary, so its dates, size and type still reach the indexer. The method
        /// therefore always returns true.
        /// </summary>
        private bool SendMediaAnalyzeResult(MediaIndexInformation result, IndexedMediaInformation mediaInfo, Stream stream, bool forceIndex)
        {
            string fileExtension = result.GetExtension();
            BaseMediaParser fileParser = FileParsers[fileExtension] as BaseMediaParser;
            if (stream != null)
            {
                result.MediaContent = fileParser.ParseFile(stream, result.FullPath);
            }
            else
            {
                result.MediaContent = fileParser.ParseFile(result.FullPath);
            }
            

            if (result.MediaContent != null)
            {
                // The unchanged check runs only when content was parsed. With no stored entry it
                // fails on the write time and the record is sent.
                if (mediaInfo?.FullContentHash == result.GetFullContentHash() && mediaInfo?.LastWriteDateTime == result.LastWriteDateTime && !forceIndex)
                    return true;
            }
            else
            {
                result.MediaContent = new MediaParseResult() { Metadata = new Dictionary<string, string>() };
            }

            string pipeName = IndexPipeName;
            using (var c = new NpClient<IFileIndexer>(new NpEndPoint(pipeName)))
            {
                c.Proxy.AddOrUpdateMediaFileToIndex(result);
            }
            return true;
        }

        /// <summary>
        /// Builds the archive record without looking up any stored entry, so archives are sent on
        /// every analysis whatever forceIndex is. Origin is fixed to CompressedFile regardless of
        /// the origin AnalyseDocument received.
        /// </summary>
        private CompressedIndexInformation GetCompressedUpdateInfo(string filename, bool forceIndex, DateTime? creationDateOverride = null, DateTime? lastWriteDateOverride = null, long? fileSizeOverride = null)
        {
            string fileExtension = Path.GetExtension(filename).TrimStart('.').ToLower();
            if (FileParsers.ContainsKey(fileExtension))
            {
                long fileSize = fileSizeOverride is null ? (new FileInfo(filename)?.Length ?? 0) : fileSizeOverride.Value;
                long maxFileSize = Settings.FormatConfig.FirstOrDefault(x => x.Extension.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))?.MaxFileSizeInKb * 1024L ?? 1000000000;
                if (fileSize > maxFileSize) return null;

                DateTime creationDateTime = creationDateOverride.HasValue ? creationDateOverride.Value : File.GetCreationTime(filename);
                DateTime lastWriteTime = lastWriteDateOverride.HasValue ? lastWriteDateOverride.Value : File.GetLastWriteTime(filename);

                string creationDateTimeStr = global::Lucene.Net.Documents.DateTools.DateToString(lastWriteTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND);

                CompressedIndexInformation result = new CompressedIndexInformation()
                {
                    FullPath = filename,
                    CreationDateTime = global::Lucene.Net.Documents.DateTools.DateToString(creationDateTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND),
                    LastWriteDateTime = global::Lucene.Net.Documents.DateTools.DateToString(lastWriteTime, global::Lucene.Net.Documents.DateResolution.MILLISECOND),
                    FileSize = fileSize,
                    FileType = ParserInitialization.ExtensionToFileType.ContainsKey(fileExtension) ? ParserInitialization.ExtensionToFileType[fileExtension] : FileType.DocumentFile,
                    Origin = Origin.CompressedFile.ToString()
                };

                return result;
            }
            return null;
        }        

        private bool SendCompressedAnalyzeResult(CompressedIndexInformation result)
        {
            string pipeName = IndexPipeName;
            using (var c = new NpClient<IFileIndexer>(new NpEndPoint(pipeName)))
            {
                c.Proxy.AddOrUpdateCompressedFileToIndex(result);
            }
            return true;
        }

        /// <summary>
        /// Settings.Load runs once, when the class is first used, and every instance shares the
        /// result.
        /// </summary>
        private static Settings Settings { get; set; } = Settings.Load();
    }
}
