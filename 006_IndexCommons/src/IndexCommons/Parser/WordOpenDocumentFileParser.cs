/*
 * Specialises BaseOpenDocumentFileParser for word-processing documents. It passes the Word, Excel
 * and PowerPoint parsers to the base constructor and reports FileType.Word.
 */
using IndexCommons;
using IndexCommons.Models;
using IndexCommons.Utils;
using System.IO.Compression;
using System.Security.Policy;
using PDFiumCore;

namespace IndexCommons.Parser
{
    public class WordOpenDocumentFileParser : BaseOpenDocumentFileParser
    {
        public WordOpenDocumentFileParser(IFileParser wordParser, IFileParser excelParser, IFileParser powerPointParser) : base(wordParser, excelParser, powerPointParser)
        {
        }

        public override FileType FileParserType => FileType.Word;
    }
}
