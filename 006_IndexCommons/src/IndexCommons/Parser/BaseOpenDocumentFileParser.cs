/*
 * Parses OpenDocument text, spreadsheet and presentation files by converting them through
 * LibreOfficeConverter to DOCX, XLSX or PPTX bytes. The converted bytes go to the Word, Excel or
 * PowerPoint parser given to the constructor. Byte and stream input are first written to a
 * temporary file, because conversion works on a path. The real file name is carried separately so
 * that results keep the caller's name. An unknown extension, an unavailable converter or any
 * exception yields null.
 */
using IndexCommons.Models;
using IndexCommons.Utils;
using Syncfusion.DocIO.DLS;
using System;
using System.Collections.Generic;
using System.IO;

namespace IndexCommons.Parser
{
    public class BaseOpenDocumentFileParser : BaseDocumentParser, IFileParser
    {
        private IFileParser WordParser { get; set; }
        private IFileParser ExcelParser { get; set; }
        private IFileParser PowerPointParser { get; set; }
        /// <summary>
        /// Lookup ignores case, so ".ODT" maps to Word just like ".odt"; each template extension
        /// maps to the same type as its document counterpart.
        /// </summary>
        private readonly Dictionary<string, FileType> FileTypeByExtension = new Dictionary<string, FileType>(StringComparer.InvariantCultureIgnoreCase)
            {
                { ".odt", FileType.Word },
                { ".ott", FileType.Word },
                { ".ods", FileType.Excel },
                { ".ots", FileType.Excel },
                { ".odp", FileType.Powerpoint },
                { ".otp", FileType.Powerpoint }
            };

        public BaseOpenDocumentFileParser(IFileParser wordParser, IFileParser excelParser, IFileParser powerPointParser)
        {
            WordParser = wordParser;
            ExcelParser = excelParser;
            PowerPointParser = powerPointParser;
        }
        public override ApplicationType ApplicationType => ApplicationType.LibreOffice;
        public override FileType FileParserType => FileType.Word;
        public override FileParseResult? ParseFile(string filename)
        {
            // A path on disk is converted in place, so it serves as both the conversion source and
            // the reported name.
            return ParseFile(filename, filename);
        }
        /// <summary>
        /// filename is the path actually converted, which may be a temporary copy; realfilename is
        /// what the target parser receives and what is hashed.
        /// </summary>
        private FileParseResult? ParseFile(string filename, string realfilename)
        {
            try
            {
                var ext = Path.GetExtension(filename);
                if (FileTypeByExtension.ContainsKey(ext) && LibreOfficeConverter.IsLibreOfficeAvailable)
                {
                    // The hash of the lower-cased real name is used only in the spreadsheet
                    // branch, as the cache key for the converted XLSX bytes.
                    string hash = (realfilename.ToLower()).Hash();
                    if (FileTypeByExtension[ext] == FileType.Word)
                    {
                        var buf = LibreOfficeConverter.ConvertDocumentToDOCX(filename);
                        // If the injected parser is not a BaseDocumentParser, the as-cast gives
                        // null and the call throws NullReferenceException, which the catch below
                        // turns into a null result.
                        return (WordParser as BaseDocumentParser)!.ParseFile(buf, realfilename);
                    }
                    else if (FileTypeByExtension[ext] == FileType.Excel)
                    {
                        var buf = LibreOfficeConverter.ConvertDocumentToXLSX(filename);
                        PDFCache.SavePDFToCache(hash, buf);
                        return (ExcelParser as BaseDocumentParser)!.ParseFile(buf, realfilename);
                    }
                    else if (FileTypeByExtension[ext] == FileType.Powerpoint)
                    {
                        var buf = LibreOfficeConverter.ConvertDocumentToPPTX(filename);
                        return (PowerPointParser as BaseDocumentParser)!.ParseFile(buf, realfilename);
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        public override FileParseResult? ParseFile(Stream stream, string filename)
        {
            // The temporary copy keeps the input's file name, so Path.GetExtension in the private
            // overload still sees the original extension.
            var tmpfile = Path.Combine(Path.GetTempPath(), Path.GetFileName(filename));
            using (FileStream outfile = new FileStream(tmpfile, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                stream.CopyTo(outfile);
                outfile.Flush();
            }
            var result = ParseFile(tmpfile, filename);
            // The private overload catches its own exceptions, so deletion runs after parsing
            // whether parsing succeeded or not.
            File.Delete(tmpfile);
            return result;
        }

        private Dictionary<string, string> RetrieveMetadata(WordDocument wordDocument)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < wordDocument.CustomDocumentProperties.Count; i++)
            {
                var docprop = wordDocument.CustomDocumentProperties[i];
                if (docprop != null && docprop.ValueType == Syncfusion.DocIO.PropertyValueType.Text)
                {
                    string? docvalue = docprop.Value as string;
                    if (string.IsNullOrWhiteSpace(docvalue))
                        continue;

                    result[docprop.Name.TrimStart('_')] = docvalue;
                }
            }

            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Title))
                result["Title"] = wordDocument.BuiltinDocumentProperties.Title;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.ApplicationName))
                result["ApplicationName"] = wordDocument.BuiltinDocumentProperties.ApplicationName;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Template))
                result["Template"] = wordDocument.BuiltinDocumentProperties.Template;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Subject))
                result["Subject"] = wordDocument.BuiltinDocumentProperties.Subject;
            result["CreationDate"] = wordDocument.BuiltinDocumentProperties.CreateDate.ToString("G");
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Company))
                result["Company"] = wordDocument.BuiltinDocumentProperties.Company;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Author))
                result["Author"] = wordDocument.BuiltinDocumentProperties.Author;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Keywords))
                result["Keywords"] = wordDocument.BuiltinDocumentProperties.Keywords;
            return result;
        }
        /// <summary>
        /// Byte input goes through the stream overload, so it too is written to a temporary file
        /// before conversion.
        /// </summary>
        public override FileParseResult? ParseFile(byte[] data, string filename)
        {
            using (var ms = new MemoryStream(data))
            {
                return ParseFile(ms, filename);
            }
        }
    }
}
