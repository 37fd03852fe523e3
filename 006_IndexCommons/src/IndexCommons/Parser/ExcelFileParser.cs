/*
 * Extracts searchable text and document properties from spreadsheet files. A file whose name ends
 * in ".csv" is decoded with a detected charset and split on a delimiter guessed from character
 * counts, and all its fields are joined into one string. Any other file is opened as a workbook:
 * each worksheet's cell display texts and text box texts are joined, then custom and built-in
 * document properties are copied into Metadata. The path and byte-array overloads wrap their input
 * in a stream and pass it to the stream overload. Any exception gives a null result, and the
 * workbook and any temporary clone are released in the finally block.
 */
using CsvHelper;
using CsvHelper.Configuration;
using IndexCommons.Models;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Syncfusion.XlsIO;
using CsvHelper;
using System.IO;
using System.Globalization;
using UtfUnknown;
using System.Reflection;

namespace IndexCommons.Parser
{
    public class ExcelFileParser : BaseDocumentParser, IFileParser
    {
        /// <summary>
        /// Registers the code-page encodings once per process, so that legacy charsets returned by
        /// the charset detection can be used to decode CSV bytes.
        /// </summary>
        static ExcelFileParser()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public override FileType FileParserType { get => FileType.Excel; }
        private IFileParser PDFParser { get; set; }
        public ExcelFileParser(IFileParser pdfParser)
        {
            this.PDFParser = pdfParser;
        }
        static int CountCharOccuranceInString(string text, char c)
        {
            return text.Count(x => x == c);
        }
        /// <summary>
        /// Picks the candidate with the highest occurrence count in the whole text. On a tie, the
        /// lowest third tuple value wins. For "a;b,c" both ',' and ';' count 1, and ',' (50) beats
        /// ';' (100). Text with none of the candidates ties all six at zero and returns '='.
        /// </summary>
        public static char DetectCSVSeparator(string csv)
        {
            List<(int, char, int)> counters = new List<(int, char, int)>()
            {
                (CountCharOccuranceInString(csv, ','), ',', 50),
                (CountCharOccuranceInString(csv, ';'), ';', 100),
                (CountCharOccuranceInString(csv, '|'), '|', 10),
                (CountCharOccuranceInString(csv, '\t'), '\t', 40),
                (CountCharOccuranceInString(csv, '='), '=', 1),
                (CountCharOccuranceInString(csv, ':'), ':', 5)
            };

            // The third tuple value only breaks ties. Ascending order ranks them '=' (1), ':' (5),
            // '|' (10), tab (40), ',' (50), ';' (100).
            return counters.OrderByDescending(x => x.Item1).ThenBy(x => x.Item3).First().Item2;

        }
        public override FileParseResult ParseFile(Stream stream, string filename)
        {
            IWorkbook workbook = null;
            string fn = "";
            Stream tempStream = null;
            try
            {

                var ext = Path.GetExtension(filename);
                // The comparison ignores case, so ".CSV" also takes the CSV path. A null filename
                // gives a null extension, and the Equals call then throws into the catch.
                bool isCsvFile = ext.Equals(".csv", StringComparison.InvariantCultureIgnoreCase);
                if (isCsvFile)
                {
                    // The CSV path sizes its single buffer from stream.Length, so it needs a
                    // stream that reports its length.
                    byte[] buffer = new byte[stream.Length];
                    int b = stream.Read(buffer, 0, buffer.Length);

                    var detectionResult = CharsetDetector.DetectFromBytes(buffer);
                    string textContent = detectionResult.Detected.Encoding.GetString(buffer);
                    char delimiter = DetectCSVSeparator(textContent);

                    // HasHeaderRecord is false, so the first row is treated as content like every
                    // other row.
                    var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = delimiter.ToString(),
                        Encoding = Encoding.UTF32,
                        HasHeaderRecord = false
                    };

                    using (var textReader = new StringReader(textContent))
                    {
                        using (var csvReader = new CsvReader(textReader, config))
                        {
                            string concatenated = "";
                            while (csvReader.Read())
                            {
                                // Each record's fields are joined with spaces and appended after a
                                // leading space. Rows "a;b" and "c;d" build " a b c d", which the
                                // Trim below turns into "a b c d".
                                concatenated += " " + string.Join(" ", csvReader.Parser.Record);
                            }

                            // CSV text is not split into pages, so the per-page array is empty and
                            // only the full-document text is filled.
                            return new FileParseResult()
                            {
                                ParseResultsPerPage = new string[0],
                                ParseResultFullDocument = concatenated.Trim(),
                                Metadata = new Dictionary<string, string>()
                            };
                        }
                    }
                }


                var package = new ExcelEngine();
                var application = package.Excel;
                application.DefaultVersion = ExcelVersion.Excel2016;
                application.UseFastRecordParsing = true;

                // A seekable stream is opened directly. Otherwise the content is cloned to a
                // temporary file, and its path is kept in fn so that the finally block can delete
                // it.
                if (stream.CanSeek)
                {
                    workbook = application.Workbooks.Open(stream);
                }
                else
                {
                    fn = StreamCascade.GetFilenameOfTemporaryClone(stream);
                    tempStream = File.OpenRead(fn);
                    workbook = application.Workbooks.Open(tempStream);
                }

                List<string> worksheetContents = new List<string>();
                foreach (var ws in workbook.Worksheets)
                {
                    ws.PageSetup.Orientation = ExcelPageOrientation.Landscape;
                    ws.PageSetup.TopMargin = 0.1;
                    ws.PageSetup.BottomMargin = 0.1;
                    ws.PageSetup.LeftMargin = 0.1;
                    ws.PageSetup.RightMargin = 0.1;
                    // Uses each cell's DisplayText, the formatted text as shown rather than the
                    // raw value, with cells separated by single spaces.
                    var cellValues = string.Join(" ", ws.Cells.Select(x => x.DisplayText));

                    var tb = ws.Shapes;
                    foreach (object s in tb)
                    {
                        var type = s.GetType();

                        // Text boxes are recognised by the runtime type name and read through
                        // reflection, because the loop walks the shapes as plain objects. A null
                        // Text appends only a space.
                        if (type.Name == "TextBoxShapeImpl")
                        {
                            PropertyInfo pi = type.GetProperty("Text");
                            var val = pi.GetValue(s);
                            cellValues += " " + val?.ToString();
                        }
                    }
                    worksheetContents.Add(cellValues);
                }

                // Sheets are joined with spaces into the full-document text, and the per-page
                // array stays empty.
                var fileParseResult = new FileParseResult()
                {
                    ParseResultsPerPage = new string[0],
                    ParseResultFullDocument = string.Join(" ", worksheetContents)
                };

                fileParseResult.Metadata = new Dictionary<string, string>();

                #region Meta Extraction
                // Leading underscores are trimmed from custom property names, so "_Owner" is
                // stored as "Owner". Properties with blank text are skipped. The built-in values
                // written afterwards overwrite a custom property of the same key, such as "Title".
                for (int i = 0; i < workbook.CustomDocumentProperties.Count; i++)
                {
                    Syncfusion.CompoundFile.XlsIO.IDocumentProperty v = workbook.CustomDocumentProperties[i];
                    if (v != null)
                    {
                        if (!string.IsNullOrWhiteSpace(v.Text))
                        {
                            fileParseResult.Metadata[(v.Name).TrimStart('_')] = v.Text;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.Title))
                    fileParseResult.Metadata["Title"] = workbook.BuiltInDocumentProperties.Title;

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.ApplicationName))
                    fileParseResult.Metadata["ApplicationName"] = workbook.BuiltInDocumentProperties.ApplicationName;

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.Template))
                    fileParseResult.Metadata["Template"] = workbook.BuiltInDocumentProperties.Template;

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.Subject))
                    fileParseResult.Metadata["Subject"] = workbook.BuiltInDocumentProperties.Subject;

                // CreationDate is written even when the other fields are blank, using the general
                // "G" format of the current culture.
                fileParseResult.Metadata["CreationDate"] = workbook.BuiltInDocumentProperties.CreationDate.ToString("G");

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.Company))
                    fileParseResult.Metadata["Company"] = workbook.BuiltInDocumentProperties.Company;

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.Author))
                    fileParseResult.Metadata["Author"] = workbook.BuiltInDocumentProperties.Author;

                if (!string.IsNullOrWhiteSpace(workbook.BuiltInDocumentProperties.Keywords))
                    fileParseResult.Metadata["Keywords"] = workbook.BuiltInDocumentProperties.Keywords;
                #endregion


                return fileParseResult;
            }
            catch (Exception ex)
            {
                // Every failure is reported only as a null result.
                return null;
            }
            finally
            {
                // The workbook and temporary file are released in every case.
                if (workbook != null) workbook.Close();
                // fn is only set on the same path that sets tempStream, so the clone is deleted
                // only when it was created.
                if (tempStream != null)
                {
                    tempStream.Close();
                    tempStream.Dispose();
                    StreamCascade.DeleteTemporaryClone(fn);
                }
            }
        }

        /// <summary>
        /// A MemoryStream is seekable, so byte input takes the direct workbook-open path, while a
        /// ".csv" name still takes the CSV path.
        /// </summary>
        public override FileParseResult ParseFile(byte[] data, string filename)
        {
            using (var ms = new MemoryStream(data))
            {
                return ParseFile(ms, filename);
            }
        }

        public override FileParseResult ParseFile(string filename)
        {
            // The FileStream is disposed once parsing returns. FileShare.ReadWrite allows files that another
            // process holds open to be read.
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ParseFile(fs, filename);
            }
        }
    }

}
