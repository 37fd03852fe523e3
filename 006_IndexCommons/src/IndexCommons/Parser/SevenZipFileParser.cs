using IndexCommons.Models;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IndexCommons.Parser
{
    /// <summary>
    /// Reads 7z archives, which need the archive file on disk, and sends each file entry on to the
    /// analyser as a document of its own.
    /// </summary>
    public class SevenZipFileParser : IFileParser
    {
        public IndexType ParserIndexType => IndexType.SevenZip;
        public FileType FileParserType => FileType.Compressed;
        public ApplicationType ApplicationType => ApplicationType.Default;

        /// <summary>
        /// Returns the entry named by the first segments of relativeName (as a stream held in
        /// memory), the matched segment and the remaining segments, for nested archives.
        /// </summary>
        public (Stream?, string, string[]) OpenFileStream(string archiveName, string[] relativeName)
        {
            using (var archive = SevenZipArchive.Open(archiveName))
            {
                for (int idx = 0; idx < relativeName.Length; idx++)
                {
                    string name = Path.Combine(relativeName.Take(idx + 1).ToArray()).Replace(Path.DirectorySeparatorChar, '/');
                    var entry = archive.Entries.FirstOrDefault(x => !x.IsDirectory && string.Equals(x.Key, name, StringComparison.InvariantCultureIgnoreCase));
                    if (entry != null)
                    {
                        var memstr = new MemoryStream();
                        using (var entryStream = entry.OpenEntryStream()) entryStream.CopyTo(memstr);
                        memstr.Position = 0;
                        return (memstr, relativeName[idx], relativeName.Skip(idx + 1).ToArray());
                    }
                }
            }
            return (null, "", new string[0]);
        }

        public void ParseFile(string filename)
        {
            using (var archive = SevenZipArchive.Open(filename))
            {
                CompressedFileParser.ParseEntries(() => archive.ExtractAllEntries(), filename);
            }
        }
    }
}
