/*
 * Extracts per-page text and document metadata from PDF bytes through the PDFium native library.
 * ParseFile opens the document with PDFAnalyzer.PreparePDF, reads every page's characters while
 * holding PDFHandle.PDFLock, and checks blank pages for images with ContainsImages. It then fills
 * the metadata with RetrieveMetadata, which takes the same lock once per key. The static
 * constructor initialises PDFium before the class is first used, and a text-free .pdf holding
 * enough image area is recorded in ImagePDFList.
 */
using IndexCommons.Models;
using IndexCommons.Utils;

using Lucene.Net.Documents;

using PDFiumCore;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IndexCommons.Parser;

public class PDFFileParser : BaseDocumentParser, IFileParser
    {
        /// <summary>
        /// Value of FPDFPageObjGetType that ContainsImages treats as an image object; no other
        /// object type is counted.
        /// </summary>
        private const int ImagePageObjectType = 3;

        static PDFFileParser()
        {
            fpdfview.FPDF_InitLibrary();     
        }
        public override FileType FileParserType => FileType.PDF;

        /// <summary>
        /// Each page's text is PDFium's text of that page, so character offsets in it are PDFium
        /// character indexes (the viewer's highlighting relies on it); the full text is the pages
        /// joined by line breaks. A .pdf file with no text but with images is put on the
        /// ImagePDFList so it can be offered for OCR. Returns null when the data is no PDF.
        /// </summary>
        public override FileParseResult ParseFile(byte[] data, string filename)
        {
            using (var handle = PDFAnalyzer.PreparePDF(data))
            {
                // PreparePDF can give no handle or no document for data that is not a PDF; null
                // then tells the caller nothing was parsed.
                if (handle == null || handle.Document == null) return null;
                var pages = new string[handle.NumPages];
                bool hasImages = false;
                // All PDFium calls share one lock, and all pages of a document are read during a
                // single hold of it.
                lock (PDFHandle.PDFLock)
                {
                    for (int i = 0; i < handle.NumPages; i++)
                    {
                        var page = fpdfview.FPDF_LoadPage(handle.Document, i);
                        var textPage = fpdf_text.FPDFTextLoadPage(page);
                        // A negative count from PDFium is clamped to zero, which gives an empty
                        // page string.
                        int count = Math.Max(0, fpdf_text.FPDFTextCountChars(textPage));
                        // One extra slot holds the terminating zero that FPDFTextGetText writes,
                        // and the slice below drops it, so a page of 120 characters yields a
                        // 120-character string.
                        var buffer = new ushort[count + 1];
                        if (count > 0) fpdf_text.FPDFTextGetText(textPage, 0, count, ref buffer[0]);
                        pages[i] = new string(Array.ConvertAll(buffer[..count], x => (char)x));
                        // Only blank pages are scanned, and scanning stops once one page has shown
                        // images, so a document with text on every page is never scanned.
                        if (string.IsNullOrWhiteSpace(pages[i]) && !hasImages) hasImages = ContainsImages(page);
                        fpdf_text.FPDFTextClosePage(textPage);
                        fpdfview.FPDF_ClosePage(page);
                    }
                }
                var result = new FileParseResult()
                {
                    ParseResultsPerPage = pages,
                    ParseResultFullDocument = string.Join("\n", pages),
                    Metadata = RetrieveMetadata(handle.Document)
                };
                // Word and PowerPoint files come here as converted PDFs under their own names; only real PDFs go to OCR.
                if (hasImages && string.IsNullOrWhiteSpace(result.ParseResultFullDocument)
                    && filename.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                {
                    ImagePDFList.AddNew(filename);
                }
                return result;
            }
        }

        /// <summary>
        /// Sums width times height in pixels over the page's image objects and reports true above
        /// 100,000: one 400 by 300 image gives 120,000 and passes, one 300 by 300 image gives
        /// 90,000 and does not. Any exception ends the scan and keeps the area summed so far.
        /// </summary>
        private static bool ContainsImages(FpdfPageT page)
        {
            uint areaWithImages = 0;
            try
            {
                int pagecount = fpdf_edit.FPDFPageCountObjects(page);
                for (int i = 0; i < pagecount; i++)
                {
                    var obj = fpdf_edit.FPDFPageGetObject(page, i);
                    var type = fpdf_edit.FPDFPageObjGetType(obj);
                    if (type == ImagePageObjectType)
                    {
                        var metadata = new FPDF_IMAGEOBJ_METADATA();
                        fpdf_edit.FPDFImageObjGetImageMetadata(obj, page, metadata);

                        areaWithImages += metadata.Height * metadata.Width;
                    }
                }
            }
            catch
            {
            }
            return areaWithImages > 100 * 1000;
        }

        /// <summary>
        /// Reads the eight standard info keys through one reused buffer of 32,768 UTF-16 units,
        /// whose size in bytes is passed to PDFium. CreationDate and ModDate values starting with
        /// D: are tried against three formats in turn and rewritten in the current culture's
        /// general date format; if none fits, the raw text is kept. Empty values are left out.
        /// </summary>
        private static unsafe Dictionary<string, string> RetrieveMetadata(FpdfDocumentT document)
        {
            ushort[] data = new ushort[1024 * 32];


            Dictionary<string, string> metadata = new Dictionary<string, string>();
            var keys = new[] { "Title", "Author", "Subject", "Keywords", "Creator", "Producer", "CreationDate", "ModDate" };
            foreach (var key in keys)
            {
                //FPDF_GetMetaText not threadsafe
                lock (PDFHandle.PDFLock)
                {
                    fixed (ushort* ptr = data)
                    {
                        fpdf_doc.FPDF_GetMetaText(document, key, (IntPtr)ptr, (uint)data.Length * 2);
                        var result = PDFAnalyzer.ConvertUintArrayToString(data);
                        if (result.StartsWith("D:") && (key == "ModDate" || key == "CreationDate"))
                        {
                            try
                            {
                                result = DateTime.ParseExact(result, @"\D\:yyyyMMddHHmmsszz\'00\'", System.Globalization.CultureInfo.CurrentCulture).ToString("G");
                            }
                            catch
                            {
                                try
                                {
                                    result = DateTime.ParseExact(result, @"\D\:yyyyMMddHHmmssK00\'00\'", System.Globalization.CultureInfo.CurrentCulture).ToString("G");
                                }
                                catch
                                {
                                    try
                                    {
                                        result = DateTime.ParseExact(result, @"\D\:yyyyMMddHHmmssK", System.Globalization.CultureInfo.CurrentCulture).ToString("G");
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        if (result.Length > 0)
                        {
                            metadata[key] = result;
                        }
                    }
                }
            }
            return metadata;
        }
    }
