/*
 * Extracts text and metadata from word-processing files. The file is loaded with Syncfusion DocIO,
 * rendered to PDF, and the PDF bytes are handed to the PDF parser passed to the constructor. The
 * filename and byte-array overloads both go through the stream overload. The rendered PDF is also
 * stored in PDFCache under a hash of the lower-cased filename. The result's metadata is then
 * replaced by properties read from the Word document. An unknown extension or any failure gives
 * null.
 */
using IndexCommons;
using IndexCommons.Models;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Pdf;

namespace IndexCommons.Parser
{
    public class WordFileParser : BaseDocumentParser, IFileParser
    {
        /// <summary>
        /// ParseFile casts this to BaseDocumentParser. If it is not one, the cast gives null, the
        /// call throws inside the try, and ParseFile returns null.
        /// </summary>
        private IFileParser PDFParser { get; set; }

        /// <summary>
        /// The lookup ignores letter case, so ".DOCX" maps like ".docx". Keys include the dot
        /// because they are matched against Path.GetExtension.
        /// </summary>
        private readonly Dictionary<string, FormatType> FormatTypeByExtension = new Dictionary<string, FormatType>(StringComparer.InvariantCultureIgnoreCase)
        {
            {".doc", FormatType.Doc},
            {".dot", FormatType.Doc},

            {".odt", FormatType.Docx},
            {".ott", FormatType.Docx},

            {".docx", FormatType.Docx},

            {".dotx", FormatType.Dotx},
            {".docm", FormatType.Docm},
            {".dotm", FormatType.Dotm},

            {".txt", FormatType.Txt},

            {".htm", FormatType.Html},
            {".html", FormatType.Html},

            {".rtf", FormatType.Rtf},
            {".xml", FormatType.WordML},
        };

        public WordFileParser(IFileParser pdfParser)
        {
            PDFParser = pdfParser;
        }

        public override FileType FileParserType => FileType.Word;

        public override FileParseResult ParseFile(string filename)
        {
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ParseFile(fileStream, filename);
            }
        }

        public override FileParseResult ParseFile(Stream stream, string filename)
        {
            WordDocument wordDocument = null;
            string temporaryCloneFilename = "";
            Stream temporaryCloneStream = null;
            try
            {
                string ext = Path.GetExtension(filename);
                if (FormatTypeByExtension.ContainsKey(ext))
                {
                    // A seekable stream is loaded directly. Otherwise it is copied to a temporary
                    // file through StreamCascade and loaded from there, and the finally block
                    // closes and deletes that copy.
                    if (stream.CanSeek)
                    {
                        wordDocument = new WordDocument(stream, FormatTypeByExtension[ext]);
                    }
                    else
                    {
                        temporaryCloneFilename = StreamCascade.GetFilenameOfTemporaryClone(stream, "");
                        temporaryCloneStream = File.OpenRead(temporaryCloneFilename);
                        wordDocument = new WordDocument(temporaryCloneStream, FormatTypeByExtension[ext]);
                    }

                    using (DocIORenderer render = new DocIORenderer())
                    {
                        string test = wordDocument.GetText();
                        // In the rendered PDF, comments are drawn in black and shown as
                        // annotations.
                        wordDocument.RevisionOptions.CommentColor = RevisionColor.Black;
                        wordDocument.RevisionOptions.CommentDisplayMode = CommentDisplayMode.ShowInAnnotations;
                        using (PdfDocument pdfDocument = render.ConvertToPDF(wordDocument))
                        {
                            byte[] pdfData = null;
                            using (MemoryStream pdfStream = new MemoryStream(500000))
                            {
                                pdfDocument.Save(pdfStream);
                                pdfDocument.Close();
                                pdfStream.Flush();
                                pdfData = pdfStream.ToArray();
                            }

                            // The cache key uses the lower-cased filename, so names that differ
                            // only in letter case share one cached PDF.
                            string pdfHash = Hasher.Hash(filename.ToLower());
                            PDFCache.SavePDFToCache(pdfHash, pdfData);

                            // The text comes from parsing the rendered PDF, not from the Word
                            // document itself, so the page texts follow the PDF layout.
                            FileParseResult result = (PDFParser as BaseDocumentParser).ParseFile(pdfData, filename);

                            // ExtendWidth is 260 when the document has at least one comment, and 0
                            // otherwise.
                            result.ExtendWidth = wordDocument.Comments.Count > 0 ? 260 : 0;

                            result.Metadata = RetrieveMetadata(wordDocument);

                            return result;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The document and temporary clone are released in every case.
                if (wordDocument != null) wordDocument.Close();
                // The clone stream is set only on the unseekable path, so a temporary file is
                // deleted only when one was created.
                if (temporaryCloneStream != null)
                {
                    temporaryCloneStream.Close();
                    temporaryCloneStream.Dispose();
                    StreamCascade.DeleteTemporaryClone(temporaryCloneFilename);
                }
            }

            // Reached for an extension that is not in the map, or after a caught exception.
            return null;
        }

        /// <summary>
        /// Collects custom text properties first, with leading underscores trimmed from their
        /// names, then the non-blank built-in properties. Built-ins are written last, so a custom
        /// property named Title is replaced by a non-blank built-in Title.
        /// </summary>
        private Dictionary<string, string> RetrieveMetadata(WordDocument wordDocument)
        {
            var result = new Dictionary<string, string>();

            for (int i = 0; i < wordDocument.CustomDocumentProperties.Count; i++)
            {
                var property = wordDocument.CustomDocumentProperties[i];
                if (property != null && property.ValueType == PropertyValueType.Text)
                {
                    string text = property.Value as string;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // For example, "_Client" is stored as "Client". Names that differ only in
                        // leading underscores collapse to one key, and the later one wins.
                        result[property.Name.TrimStart('_')] = text;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Title)) result["Title"] = wordDocument.BuiltinDocumentProperties.Title;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.ApplicationName)) result["ApplicationName"] = wordDocument.BuiltinDocumentProperties.ApplicationName;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Template)) result["Template"] = wordDocument.BuiltinDocumentProperties.Template;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Subject)) result["Subject"] = wordDocument.BuiltinDocumentProperties.Subject;
            // CreationDate is always written, in the current culture's general "G" date and time
            // format.
            result["CreationDate"] = wordDocument.BuiltinDocumentProperties.CreateDate.ToString("G");
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Company)) result["Company"] = wordDocument.BuiltinDocumentProperties.Company;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Author)) result["Author"] = wordDocument.BuiltinDocumentProperties.Author;
            if (!string.IsNullOrWhiteSpace(wordDocument.BuiltinDocumentProperties.Keywords)) result["Keywords"] = wordDocument.BuiltinDocumentProperties.Keywords;

            return result;
        }

        public override FileParseResult ParseFile(byte[] data, string filename)
        {
            // The bytes become a seekable MemoryStream, so the temporary-clone path is never
            // taken.
            using (MemoryStream ms = new MemoryStream(data))
            {
                return ParseFile(ms, filename);
            }
        }
    }
}
