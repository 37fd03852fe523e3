/*
 * Parser for OpenDocument spreadsheets that reports FileType.Excel and hands all work to its base
 * class.
 */
using IndexCommons.Models;

namespace IndexCommons.Parser
{
    public class ExcelOpenDocumentFileParser : BaseOpenDocumentFileParser
    {
        public ExcelOpenDocumentFileParser(IFileParser wordParser, IFileParser excelParser, IFileParser powerPointParser) : base(wordParser, excelParser, powerPointParser)
        {
        }

        public override FileType FileParserType => FileType.Excel;
    }
}
