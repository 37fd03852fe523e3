/*
 * Opens a possibly compressed file as a StreamCascade: it builds the parser format configuration
 * and hands it, with the file name and token, to LuceneSearcher.GetFileStream.
 */
using IndexCommons.Parser;

namespace IndexCommons.Utils;

using IndexCommons.Lucene;
using IndexCommons.Models;

public class CompressedFileReader
{
    public static StreamCascade OpenCompressedFileStream(string filename, CancellationToken token = default)
    {
        var formats = ParserInitialization.CreateFormatsWithParserConfiguration();
        return LuceneSearcher.GetFileStream(filename, formats, token);
    }
}
