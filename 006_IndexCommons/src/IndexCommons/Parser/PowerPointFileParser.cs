/*
 * Indexes PowerPoint files by converting them to PDF with the Syncfusion renderer and handing the
 * PDF bytes to the injected PDF parser. The path and byte overloads both end in the stream
 * overload, which caches the PDF under a hash of the lowercased filename, takes text and pages
 * from the PDF parser, and replaces the metadata with the presentation's own properties. Streams
 * that cannot seek are first copied to a temporary file. Any failure yields null, and the finally
 * block releases the presentation, the PDF and the temporary file in every case.
 */
using IndexCommons.Models;
using IndexCommons.Utils;

using Lucene.Net.Documents;

using System;
using System.Collections.Generic;
using System.IO;

using Syncfusion.Presentation;
using Syncfusion.Pdf;
using Syncfusion.PresentationRenderer;

using PDFiumCore;

namespace IndexCommons.Parser;

public class PowerPointFileParser : BaseDocumentParser, IFileParser
    {
        public override FileType FileParserType => FileType.Powerpoint;

        /// <summary>
        /// Parser that reads the converted PDF; the constructor sets it once.
        /// </summary>
        IFileParser PDFParser
        {
            get;
            set;
        }

        public PowerPointFileParser(IFileParser pdfParser)
        {
            PDFParser = pdfParser;
        }

        public override FileParseResult ParseFile(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ParseFile(stream, filename);
            }
        }

        public override FileParseResult ParseFile(Stream stream, string filename)
        {
            Syncfusion.Presentation.IPresentation presentation = null;
            var tempfilename = "";
            Stream tempStream = null;
            PdfDocument doc = null;
            try
            {
                var ext = Path.GetExtension(filename);
                // Presentation.Open is given a seekable stream; any other stream is cloned to a
                // temporary file, which the finally block deletes.
                if (stream.CanSeek)
                {
                    presentation = Presentation.Open(stream);
                }
                else
                {
                    tempfilename = StreamCascade.GetFilenameOfTemporaryClone(stream);
                    tempStream = File.OpenRead(tempfilename);
                    presentation = Presentation.Open(tempStream);
                }
                doc = PresentationToPdfConverter.Convert(presentation);
                byte[] data = null;
                // The PDF is saved to memory and closed at once; doc is then set to null so the
                // finally block does not close it again.
                using (MemoryStream outputStream = new MemoryStream(500000))
                {
                    doc.Save(outputStream);
                    doc.Close();
                    doc = null;
                    outputStream.Flush();
                    data = outputStream.ToArray();
                }

                // The hash of the lowercased name keys both the cache entry and the compare
                // result, so names differing only in case share one entry.
                var hash = Hasher.Hash(filename.ToLower());

                //Save pdf to cache
                PDFCache.SavePDFToCache(hash, data);

                
                // The injected parser must derive from BaseDocumentParser, or this call throws and
                // null is returned. The original filename keeps converted presentations out of the
                // OCR list, which takes only .pdf names.
                var result = (PDFParser as BaseDocumentParser).ParseFile(data, filename);
                
                WriteTextCompareResult(result, hash);

                // Metadata read from the converted PDF is discarded in favour of the
                // presentation's properties.
                result.Metadata = new Dictionary<string, string>();


                for (var i = 0; i < presentation.CustomDocumentProperties.Count; i++)
                {
                    var property = presentation.CustomDocumentProperties[i];
                    if (property != null)
                    {
                        if (!String.IsNullOrWhiteSpace(property.Text))
                        {
                            // Leading underscores are trimmed, so "_Owner" is stored as Owner; the
                            // built-in properties below are written later and replace a custom
                            // property of the same name.
                            result.Metadata[property.Name.TrimStart('_')] = property.Text;
                        }
                    }
                }

                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.Title)) result.Metadata["Title"] = presentation.BuiltInDocumentProperties.Title;
                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.ApplicationName)) result.Metadata["ApplicationName"] = presentation.BuiltInDocumentProperties.ApplicationName;
                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.Template)) result.Metadata["Template"] = presentation.BuiltInDocumentProperties.Template;
                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.Subject)) result.Metadata["Subject"] = presentation.BuiltInDocumentProperties.Subject;
                // CreationDate is always stored, even when unset, while the other properties are
                // skipped when blank.
                result.Metadata["CreationDate"] = presentation.BuiltInDocumentProperties.CreationDate.ToString("G");
                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.Company)) result.Metadata["Company"] = presentation.BuiltInDocumentProperties.Company;
                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.Author)) result.Metadata["Author"] = presentation.BuiltInDocumentProperties.Author;
                if (!String.IsNullOrWhiteSpace(presentation.BuiltInDocumentProperties.Keywords)) result.Metadata["Keywords"] = presentation.BuiltInDocumentProperties.Keywords;

                return result;
            }
            catch (Exception)
            {
            }
            finally
            {
                // The presentation, PDF and temporary file are released in every case; on an
                // exception null is returned.
                if (doc != null) doc.Close();
                if (presentation != null) presentation.Close();
                if (tempStream != null)
                {
                    tempStream.Close();
                    tempStream.Dispose();
                }
                if (tempfilename != "") StreamCascade.DeleteTemporaryClone(tempfilename);
            }
           return null;
        }

        public override FileParseResult ParseFile(byte[] data, string filename)
        {
            using (var ms = new MemoryStream(data))
            {
                return ParseFile(ms, filename);
            }
        }
    }
