/*
 * Reads archives through SharpCompress readers, which move forward through the entries one at a
 * time. ParseFile opens a reader over a stream, a file or a byte array. ParseEntries then sends
 * each non-directory entry, buffered in memory, to the FileAnalyzer under a path built from the
 * archive name and the entry key. OpenFileStream resolves a nested path: it matches entry keys
 * against each prefix of the given path segments. It returns the entry stream with the matched
 * segment and the segments still left to resolve inside that entry.
 */
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Readers.Rar;
using SharpCompress.Readers.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace IndexCommons.Parser
{
    public class CompressedFileParser : IFileParser
    {
        public IndexType ParserIndexType => IndexType.Compressed;
        public FileType FileParserType => FileType.Compressed;
        public ApplicationType ApplicationType => ApplicationType.Default;
        public (Stream?, string, string[]) OpenFileStream(Stream compressedStream, string[] relativeName, CancellationToken token)
        {
            // Each prefix of the segments is stored both with the platform separator and with '/',
            // ignoring case, mapped to the index of its last segment. For example,
            // ["a.zip","b.txt"] gives "a.zip" -> 0 and "a.zip/b.txt" -> 1.
            Dictionary<string, int> extendedNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int xx = 0; xx < relativeName.Length; xx++)
            {
                var newname= Path.Combine(relativeName.Take(xx + 1).ToArray());
                string newname2  = newname.Replace(Path.DirectorySeparatorChar, '/');
                extendedNames[newname] = xx;
                extendedNames[newname2] = xx;
            }

            // LeaveStreamOpen keeps the caller's compressed stream open after the reader is
            // disposed.
            using (var reader = ReaderFactory.Open(compressedStream, new ReaderOptions { LeaveStreamOpen = true }))
            {
                // Cancellation is checked only between entries; the first file entry, in archive
                // order, whose key equals any prefix is the one used.
                while (reader.MoveToNextEntry() && !token.IsCancellationRequested)
                {
                    if (!reader.Entry.IsDirectory && extendedNames.ContainsKey(reader.Entry.Key))
                    {
                        var idx = extendedNames[reader.Entry.Key];
                        // With segments ["x","inner.zip","c.txt"] and entry key "x/inner.zip", idx
                        // is 1, so the result is the entry stream, "inner.zip" and ["c.txt"].
                        return (reader.OpenEntryStream(), relativeName[idx], relativeName.Skip(idx + 1).ToArray());
                    }
                }
                // No matching file entry, or cancellation, yields a null stream, an empty name and
                // an empty remaining-segment array.
                return (null, "", new string[0]);
            }
        }

        public bool RelativeFileExists(string archiveName, string[] relativeName, CancellationToken token)
        {
            Dictionary<string, int> extendedNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int xx = 0; xx < relativeName.Length; xx++)
            {
                var newname = Path.Combine(relativeName.Take(xx + 1).ToArray());
                string newname2 = newname.Replace(Path.DirectorySeparatorChar, '/');
                extendedNames[newname] = xx;
                extendedNames[newname2] = xx;
            }
            if (SharpCompress.Archives.Zip.ZipArchive.IsZipFile(archiveName))
            {
                FileStream istrFile = new FileStream(archiveName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                istrFile.Seek(0, SeekOrigin.Begin);

                using (ZipReader reader = ZipReader.Open(istrFile))
                {
                    Type t = typeof(ZipReader);
                    MethodInfo? method = t.GetMethod("GetEntries", BindingFlags.Instance | BindingFlags.NonPublic);
                    istrFile.Seek(0, SeekOrigin.Begin);
                    var entries = method.Invoke(reader, new object[] { istrFile });
                }

            }
            else if (SharpCompress.Archives.Rar.RarArchive.IsRarFile(archiveName))
            {
                FileStream istrFile = new FileStream(archiveName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using (RarReader reader = RarReader.Open(istrFile, new ReaderOptions { LeaveStreamOpen = true }))
                {
                    Type t = reader.GetType();
                    MethodInfo? method = t.GetMethod("GetEntries", BindingFlags.Instance | BindingFlags.NonPublic);
                    var entries = method.Invoke(reader, new object[] { istrFile });
                }
            }
            return false;
        }
        /// <summary>
        /// ReaderFactory detects the archive format from the stream contents, so one entry point
        /// serves every format the reader supports.
        /// </summary>
        public void ParseFile(Stream stream, string filename) => ParseEntries(() => SharpCompress.Readers.ReaderFactory.Open(stream), filename);

        /// <summary>
        /// Sends each file entry of the reader to the analyser; the 7z parser reads its entries
        /// the same way.
        /// </summary>
        internal static void ParseEntries(Func<IReader> openReader, string filename)
        {
            try
            {
                // A new analyser is initialised for each archive parsed.
                FileAnalyzer analyzer = ParserInitialization.Init();
                // The reader is opened inside the outer try, so a CryptographicException while
                // opening or reading ends this archive silently; other exceptions outside the
                // per-entry try reach the caller.
                var reader = openReader();
                while (reader.MoveToNextEntry())
                {
                    if (!reader.Entry.IsDirectory)
                    {
                        // Entry keys use '/', which is converted to the platform separator and
                        // appended to the archive path; archive "d/x.zip" with key "a/b.txt" gives
                        // the virtual path "d/x.zip/a/b.txt".
                        var fullname = Path.Combine(filename, reader.Entry.Key.Replace('/', Path.DirectorySeparatorChar));
                        using (var tmp = reader.OpenEntryStream())
                        {

                            // Any exception for one entry is swallowed, so the loop continues with
                            // the next entry.
                            try
                            {
                                // At most 100 reads of up to 1,000,000 bytes each are copied, so
                                // an entry is cut off after at most 100,000,000 bytes; the
                                // analyser receives the buffered length, not the entry's full
                                // size.
                                byte[] buffer = new byte[1000000];
                                using (MemoryStream memstr = new MemoryStream(1000000))
                                {
                                    for (int i = 0; i < 100; i++)
                                    {
                                        int bufsize = tmp.Read(buffer, 0, 1000000);
                                        if (bufsize <= 0)
                                            break;
                                        else
                                            memstr.Write(buffer, 0, bufsize);
                                    }
                                    memstr.Flush();
                                    // Writing left the position at the end, so the stream is
                                    // rewound before the analyser reads it.
                                    memstr.Position = 0;
                                    // When the entry has no created or modified time, the fixed
                                    // default date built here is used instead.
                                    analyzer.AnalyseDocument(fullname, true, memstr, Origin.CompressedFile, reader.Entry.CreatedTime ?? new DateTime(1900, 1, 1), reader.Entry.LastModifiedTime ?? new DateTime(1900, 1, 1), memstr.Length);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            catch (CryptographicException)
            { }
        }

        public void ParseFile(string filename)
        {
            // FileShare.ReadWrite allows the archive to be opened even while another process holds
            // it open for writing.
            using (FileStream memstr = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                ParseFile(memstr, filename);
            }
        }

        public void ParseFile(byte[] data, string filename)
        {
            using (MemoryStream memstr = new MemoryStream(data))
            {
                ParseFile(memstr, filename);
            }
        }
    }
}
