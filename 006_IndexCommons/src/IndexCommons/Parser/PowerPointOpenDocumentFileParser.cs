/*
 * Parses OpenDocument presentations through the shared base class, reporting its type as
 * Powerpoint and passing the three office parsers on to it.
 */
using IndexCommons.Models;

namespace IndexCommons.Parser;

public class PowerPointOpenDocumentFileParser : BaseOpenDocumentFileParser
{
    public PowerPointOpenDocumentFileParser(IFileParser wordParser, IFileParser excelParser, IFileParser powerPointParser) : base(wordParser, excelParser, powerPointParser) { }

    public override FileType FileParserType => FileType.Powerpoint;
}
