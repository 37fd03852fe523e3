/*
 * Provides the shared base for document parsers. A static constructor registers the Syncfusion
 * license once for the type. The file-name overload reads all bytes and passes them to the
 * byte-array overload that subclasses override. The stream overload reads the stream into an array
 * first. WriteTextCompareResult compares the full-document text with the per-page text and caches
 * the comparison only when it took more than 50 ms.
 */
using IndexCommons.Models;
using IndexCommons.Utils;
using Torvonex.TextComparer;
using Syncfusion.Licensing;
using System;
using System.IO;
using System.Collections.Generic;

namespace IndexCommons.Parser
{
    public class BaseDocumentParser : IFileParser
    {
        static BaseDocumentParser()
        {
            SyncfusionLicenseProvider.RegisterLicense(
                "YOUR-SYNCFUSION-LICENSE-KEY");
        }
        public virtual ApplicationType ApplicationType => ApplicationType.Default;
        public IndexType ParserIndexType => IndexType.Document;
        public virtual FileType FileParserType => throw new NotImplementedException();

        public BaseIndexInformation CreateInstance()
        {
            return new TextIndexInformation();
        }
        public virtual FileParseResult ParseFile(string filename)
        {
            byte[] buf = FileReader.ReadAllBytes(filename);
            return ParseFile(buf, filename);
        }

        public virtual FileParseResult ParseFile(byte[] data, string filename)
        {
            throw new NotImplementedException();
        }

        public virtual FileParseResult ParseFile(Stream stream, string filename)
        {
            using (var reader = new BinaryReader(stream))
            {
                // ReadBytes caps the read at 1,000,000,000 bytes and returns fewer if the stream
                // ends first; disposing the BinaryReader also disposes the caller's stream.
                return ParseFile(reader.ReadBytes(1000000000), filename);
            }
        }

        public void WriteTextCompareResult(FileParseResult result, string filenameHash)
        {
            var start = DateTime.Now;
            var fulltext = result.ParseResultFullDocument;
            var pagetext = result.ParseResultsPerPage;

            var comparer = new TextComparer();
            // Pages are joined with no separator, so pages "ab" and "cd" become "abcd" before they
            // are compared with the full text.
            List<ComparisonResult> compareresult = comparer.CompareTexts(fulltext, string.Join("", pagetext));
            var end = DateTime.Now;
            if ((end - start).TotalMilliseconds > 50)
                CompareResultCache.SaveCompareResultToCache(filenameHash, compareresult);
        }

    }
}
