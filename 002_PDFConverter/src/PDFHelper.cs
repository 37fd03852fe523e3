using PDFiumCore;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AddOCRToPDF
{
    /// <summary>
    /// The PDF work around the recognition, done through PDFium: finding and removing existing text
    /// and laying the recognised text layer over the original pages.
    /// </summary>
    public static class PDFHelper
    {
        // PDFium's page object types.
        private const int TextObject = 1;
        private const int ImageObject = 3;
        // FPDF_NO_INCREMENTAL: the saved copy is a complete file.
        private const uint NoIncremental = 2;

        static PDFHelper()
        {
            fpdfview.FPDF_InitLibrary();
        }

        /// <summary>True when any page has at least one character of text.</summary>
        public static bool CheckWhetherContainsText(byte[] pdf)
        {
            using var doc = new Document(pdf);
            for (int i = 0; i < fpdfview.FPDF_GetPageCount(doc.Handle); i++)
            {
                var page = fpdfview.FPDF_LoadPage(doc.Handle, i);
                var textPage = fpdf_text.FPDFTextLoadPage(page);
                var count = fpdf_text.FPDFTextCountChars(textPage);
                fpdf_text.FPDFTextClosePage(textPage);
                fpdfview.FPDF_ClosePage(page);
                if (count > 0) return true;
            }
            return false;
        }

        /// <summary>Returns a copy of the PDF whose pages hold no text objects; everything else stays.</summary>
        public static byte[] RemoveAllText(byte[] pdf)
        {
            using var doc = new Document(pdf);
            for (int i = 0; i < fpdfview.FPDF_GetPageCount(doc.Handle); i++)
            {
                var page = fpdfview.FPDF_LoadPage(doc.Handle, i);
                RemoveObjects(page, TextObject);
                fpdfview.FPDF_ClosePage(page);
            }
            return doc.Save();
        }

        /// <summary>
        /// Puts the text layer of the recognised PDF (its pages without their images) onto the pages
        /// of the original. Page n of the recognised PDF was made from page n of the original, as it
        /// is shown, turned clockwise by rotations[n] degrees (missing entries count as 0), so each
        /// text layer is turned back, scaled to the page and placed over it as a form object.
        /// </summary>
        public static byte[] ConvertCopyTextsOver(byte[] ocrPdf, byte[] originalPdf, int[] rotations)
        {
            using var ocr = new Document(ocrPdf);
            using var original = new Document(originalPdf);
            int pages = Math.Min(fpdfview.FPDF_GetPageCount(ocr.Handle), fpdfview.FPDF_GetPageCount(original.Handle));
            for (int i = 0; i < pages; i++)
            {
                var ocrPage = fpdfview.FPDF_LoadPage(ocr.Handle, i);
                RemoveObjects(ocrPage, ImageObject);
                fpdfview.FPDF_ClosePage(ocrPage);
                double ocrWidth = 0, ocrHeight = 0;
                fpdfview.FPDF_GetPageSizeByIndex(ocr.Handle, i, ref ocrWidth, ref ocrHeight);

                var page = fpdfview.FPDF_LoadPage(original.Handle, i);
                var box = new FS_RECTF_();
                fpdfview.FPDF_GetPageBoundingBox(page, box);
                double w = box.Right - box.Left, h = box.Top - box.Bottom;
                // The page's own /Rotate turns it before it is shown, the recognition image was
                // turned after that: together one clockwise turn of the unrotated page.
                int rotation = rotations != null && i < rotations.Length ? rotations[i] : 0;
                int turn = (((fpdf_edit.FPDFPageGetRotation(page) * 90 + rotation) % 360) + 360) % 360 / 90 * 90;
                bool sideways = turn == 90 || turn == 270;
                // Maps the recognised page (x', y') back: x = a x' + c y' + e, y = b x' + d y' + f.
                var (a, b, c, d, e, f) = turn switch
                {
                    90 => (0d, 1d, -1d, 0d, w, 0d),
                    180 => (-1d, 0d, 0d, -1d, w, h),
                    270 => (0d, -1d, 1d, 0d, 0d, h),
                    _ => (1d, 0d, 0d, 1d, 0d, 0d),
                };
                double scaleX = (sideways ? h : w) / ocrWidth, scaleY = (sideways ? w : h) / ocrHeight;

                var xobject = fpdf_ppo.FPDF_NewXObjectFromPage(original.Handle, ocr.Handle, i);
                var form = fpdf_ppo.FPDF_NewFormObjectFromXObject(xobject);
                fpdf_edit.FPDFPageObjTransform(form, a * scaleX, b * scaleX, c * scaleY, d * scaleY, e + box.Left, f + box.Bottom);
                fpdf_edit.FPDFPageInsertObject(page, form);
                fpdf_edit.FPDFPageGenerateContent(page);
                fpdf_ppo.FPDF_CloseXObject(xobject);
                fpdfview.FPDF_ClosePage(page);
            }
            return original.Save();
        }

        private static void RemoveObjects(FpdfPageT page, int type)
        {
            bool removed = false;
            for (int n = fpdf_edit.FPDFPageCountObjects(page) - 1; n >= 0; n--)
            {
                var obj = fpdf_edit.FPDFPageGetObject(page, n);
                if (fpdf_edit.FPDFPageObjGetType(obj) != type) continue;
                if (fpdf_edit.FPDFPageRemoveObject(page, obj) == 0) continue;
                fpdf_edit.FPDFPageObjDestroy(obj);
                removed = true;
            }
            if (removed) fpdf_edit.FPDFPageGenerateContent(page);
        }

        /// <summary>A loaded PDFium document; PDFium reads from the bytes while it is open, so they are kept in unmanaged memory.</summary>
        private sealed class Document : IDisposable
        {
            private readonly IntPtr data;
            public FpdfDocumentT Handle { get; }

            public Document(byte[] pdf)
            {
                data = Marshal.AllocHGlobal(pdf.Length);
                Marshal.Copy(pdf, 0, data, pdf.Length);
                Handle = fpdfview.FPDF_LoadMemDocument(data, pdf.Length, null);
                if (Handle == null)
                {
                    Marshal.FreeHGlobal(data);
                    throw new InvalidDataException("The PDF document can not be opened.");
                }
            }

            public byte[] Save()
            {
                using var stream = new MemoryStream();
                if (fpdf_save.FPDF_SaveAsCopy(Handle, stream, NoIncremental) == 0) throw new IOException("The PDF document can not be saved.");
                return stream.ToArray();
            }

            public void Dispose()
            {
                fpdfview.FPDF_CloseDocument(Handle);
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
