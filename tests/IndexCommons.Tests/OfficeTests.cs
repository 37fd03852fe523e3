/*
 * Builds a small file in each of seven formats that holds a word made from the extension plus
 * "zebra". It parses the file with the matching parser and checks the word, the title and some
 * format-specific output. It then adds the file to the shared test index and searches for the
 * word, expecting this file as the only hit. The Word, Excel and PowerPoint parsers are shared
 * statics, each built on the PDF parser, and the OpenDocument parser is built from those three.
 * The pptx sample is made by LibreOffice from a flat OpenDocument presentation.
 */
using System.IO.Compression;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace IndexCommons.Tests;

/// <summary>
/// Office files made here are parsed by the library's parsers (through LibreOffice and the PDF
/// parser where the library turns them into PDF), indexed by LuceneIndexer and found again by a word only that file holds.
/// </summary>
public class OfficeTests
{
    /// <summary>
    /// CreateDirectory returns the folder when it already exists, so reruns reuse it and overwrite
    /// the sample files.
    /// </summary>
    private static readonly string Folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "office")).FullName;
    private static readonly PDFFileParser Pdf = new();
    private static readonly WordFileParser Word = new(Pdf);
    private static readonly ExcelFileParser Excel = new(Pdf);
    private static readonly PowerPointFileParser PowerPoint = new(Pdf);

    [Theory]
    [InlineData("docx")]
    [InlineData("rtf")]
    [InlineData("xlsx")]
    [InlineData("xls")]
    [InlineData("csv")]
    [InlineData("pptx")]
    [InlineData("odt")]
    public void OfficeFileIsParsedIndexedAndFound(string ext)
    {
        // Checked first because the pptx sample is made by LibreOffice and, per the class summary,
        // parsing goes through LibreOffice.
        Assert.True(LibreOfficeConverter.IsLibreOfficeAvailable);
        var file = Path.Combine(Folder, "sample." + ext);
        // docx and rtf go to the Word parser, pptx to PowerPoint and odt to the OpenDocument
        // parser; xlsx, xls and csv fall through to the Excel parser.
        BaseDocumentParser parser = ext switch { "docx" or "rtf" => Word, "pptx" => PowerPoint, "odt" => new WordOpenDocumentFileParser(Word, Excel, PowerPoint), _ => Excel };
        // For example "xlsxzebra". Each format gets its own word, so the search at the end finds
        // only this file even though every format's file shares one index.
        string word = ext + "zebra";
        switch (ext)
        {
            case "docx":
                using (var doc = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    doc.PackageProperties.Title = "Title of docx";
                    var main = doc.AddMainDocumentPart();
                    // The comment is tied to the text by Id "1", which links CommentRangeStart,
                    // CommentRangeEnd and CommentReference.
                    main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(new Comment(new Paragraph(new Run(new Text("a remark")))) { Id = "1", Author = "T" });
                    main.Document = new Document(new Body(new Paragraph(new CommentRangeStart { Id = "1" }, new Run(new Text("The " + word + " report")),
                        new CommentRangeEnd { Id = "1" }, new Run(new CommentReference { Id = "1" }))));
                }
                break;
            case "rtf":
                // The \info group's \title gives the Title metadata checked later.
                File.WriteAllText(file, @"{\rtf1\ansi{\info{\title Title of rtf}}The " + word + @" note\par}");
                break;
            case "xlsx":
                var xlsx = new XSSFWorkbook();
                xlsx.CreateSheet("One").CreateRow(0).CreateCell(0).SetCellValue("first sheet");
                var second = xlsx.CreateSheet("Two");
                // The word sits in cell C4 of the second sheet, and a text box is anchored from B2
                // to E5. Finding the word, "boxed text" and "first sheet" shows that every sheet
                // and its drawings are read.
                second.CreateRow(3).CreateCell(2).SetCellValue(word);
                ((XSSFDrawing)second.CreateDrawingPatriarch()).CreateTextbox(new XSSFClientAnchor(0, 0, 0, 0, 1, 1, 4, 4)).SetText("boxed text");
                xlsx.GetProperties().CoreProperties.Title = "Title of xlsx";
                using (var f = File.Create(file)) xlsx.Write(f);
                break;
            case "xls":
                var xls = new HSSFWorkbook();
                xls.CreateSheet("S").CreateRow(0).CreateCell(0).SetCellValue(word);
                // NPOI leaves SummaryInformation null until this creates it, so the title could
                // not be set without it.
                xls.CreateInformationProperties();
                xls.SummaryInformation.Title = "Title of xls";
                using (var f = File.Create(file)) xls.Write(f);
                break;
            case "csv":
                // The file is UTF-8 without a byte order mark, uses semicolons and holds umlauts
                // and ß. The expected text checked below shows that cells and rows come out joined
                // by single spaces with the characters intact.
                File.WriteAllText(file, "Name;Stadt;Straße\nMüller;Zürich;Hauptstraße 5\nSchäfer;Köln;" + word + "\n", new UTF8Encoding(false));
                break;
            case "pptx":
                // The two draw:page elements become two slides, which the parser must report as
                // two pages with the word on the second.
                var fodp = Path.Combine(Folder, "slides.fodp");
                File.WriteAllText(fodp, Odf("document", Meta("Title of pptx") + "<office:body><office:presentation>" +
                    "<draw:page draw:name=\"a\"><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"20cm\" svg:height=\"3cm\"><draw:text-box><text:p>slide one</text:p></draw:text-box></draw:frame></draw:page>" +
                    "<draw:page draw:name=\"b\"><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"20cm\" svg:height=\"3cm\"><draw:text-box><text:p>" + word + "</text:p></draw:text-box></draw:frame></draw:page></office:presentation></office:body>", "presentation"));
                File.WriteAllBytes(file, LibreOfficeConverter.ConvertDocumentToPPTX(fodp));
                break;
            case "odt":
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
                {
                    // Disposing the writer closes the entry before the next one is created, as
                    // ZipArchive in Create mode allows only one open entry at a time.
                    void Add(string name, string text, CompressionLevel level = CompressionLevel.Optimal)
                    {
                        using var w = new StreamWriter(zip.CreateEntry(name, level).Open());
                        w.Write(text);
                    }
                    // Added first and stored uncompressed, as the OpenDocument format requires of
                    // the mimetype entry.
                    Add("mimetype", "application/vnd.oasis.opendocument.text", CompressionLevel.NoCompression);
                    Add("META-INF/manifest.xml", "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\">" +
                        "<manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"application/vnd.oasis.opendocument.text\"/>" +
                        "<manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/>" +
                        "<manifest:file-entry manifest:full-path=\"meta.xml\" manifest:media-type=\"text/xml\"/></manifest:manifest>");
                    Add("content.xml", Odf("document-content", "<office:body><office:text><text:p>The " + word + " letter</text:p></office:text></office:body>"));
                    Add("meta.xml", Odf("document-meta", Meta("Title of odt")));
                }
                break;
        }

        var result = parser.ParseFile(file);
        Assert.NotNull(result);
        Assert.Contains(word, result.ParseResultFullDocument);
        // The csv sample carries no title, so it is the only format whose Title is not checked.
        if (ext != "csv") Assert.Equal("Title of " + ext, result.Metadata["Title"]);
        switch (ext)
        {
            case "docx": Assert.Equal(260, result.ExtendWidth); break; // it has a comment
            case "xlsx": Assert.Contains("boxed text", result.ParseResultFullDocument); Assert.Contains("first sheet", result.ParseResultFullDocument); break;
            case "csv": Assert.Equal("Name Stadt Straße Müller Zürich Hauptstraße 5 Schäfer Köln " + word, result.ParseResultFullDocument); break;
            case "pptx":
                Assert.Equal(2, result.ParseResultsPerPage.Length);
                Assert.Contains("slide one", result.ParseResultsPerPage[0]);
                Assert.Contains(word, result.ParseResultsPerPage[1]);
                break;
        }
        // A 17-digit timestamp from year down to milliseconds, used for both creation and last
        // write time.
        var date = File.GetLastWriteTimeUtc(file).ToString("yyyyMMddHHmmssfff");
        TestIndex.Add(new TextIndexInformation
        {
            FullPath = file, FileType = parser.FileParserType, DocumentContent = result, Origin = Origin.File.ToString(),
            BinaryHash = Hasher.HashFile(file), CreationDateTime = date, LastWriteDateTime = date, FileSize = new FileInfo(file).Length,
        });
        // Asks for hits 0 to 10 of the document index. The word is unique to this file, so exactly
        // one path must come back.
        Assert.Equal(new[] { file }, TestIndex.Paths(TestIndex.Searcher.PerformSearchDocument(IndexType.Document, word, 0, 10, null, null).Item1));
    }

    /// <summary>
    /// One set of namespace declarations and office:version 1.2, shared by every part that Odf
    /// builds.
    /// </summary>
    private const string OdfNamespaces = " xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"" +
        " xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\"" +
        " xmlns:dc=\"http://purl.org/dc/elements/1.1/\" office:version=\"1.2\"";

    /// <summary>An OpenDocument XML part: root is document (flat file, with the mime type), document-content or document-meta.</summary>
    private static string Odf(string root, string inner, string? mimeKind = null) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:" + root + OdfNamespaces +
        (mimeKind == null ? "" : " office:mimetype=\"application/vnd.oasis.opendocument." + mimeKind + "\"") + ">" + inner + "</office:" + root + ">";

    private static string Meta(string title) => "<office:meta><dc:title>" + title + "</dc:title></office:meta>";
}
