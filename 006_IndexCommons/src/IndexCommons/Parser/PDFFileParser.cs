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
        /// PDFium's page object type code for an image object.
        /// </summary>
        private const int ImagePageObjectType = 3;

        /// <summary>
        /// PDFium must be initialised once per process before any document call, and the static
        /// constructor runs exactly once.
        /// </summary>
        static PDFFileParser()
        {
            fpdfview.FPDF_InitLibrary();     
        }
        public override FileType FileParserType => FileType.PDF;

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

                        // Width times height is in pixels and is summed across all image objects
                        // on the page. A uint can wrap on very large pages.
                        areaWithImages += metadata.Height * metadata.Width;
                    }
                }
            }
            catch
            {
            }
            // True when the images together cover more than 100,000 pixels, about 316 by 316. Any
            // PDFium error counts as no images.
            return areaWithImages > 100 * 1000;
        }

        private static unsafe Dictionary<string, string> RetrieveMetadata(FpdfDocumentT document)
        {
            // 32,768 UTF-16 units serve as the buffer; its byte length, 65,536, is passed below.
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
                        // PDF dates look like "D:20200101120000+01'00'", so the formats are tried
                        // from most to least specific. When all of them fail, the raw string is
                        // kept.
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
                        // Keys that are missing come back empty and are left out of the result.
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
