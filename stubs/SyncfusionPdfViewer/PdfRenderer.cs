// Stands in for the PDF viewer package's PdfRenderer (load a PDF, count its pages, export a page as
// an SKBitmap) and for Syncfusion.Drawing.SizeF: pages are rendered by the native pdfium through
// stubs/PDFiumCore into SkiaSharp bitmaps.
using System;
using System.Runtime.InteropServices;
using PDFiumCore;
using SkiaSharp;

namespace Syncfusion.Drawing
{
    public struct SizeF
    {
        public SizeF(float width, float height) { Width = width; Height = height; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}

namespace Syncfusion.EJ2.PdfViewer
{
    public class PdfRenderer : IDisposable
    {
        /// <summary>Folder the renderer may use for its own files; pdfium needs none.</summary>
        public static string ReferencePath { get; set; } = "";

        private static readonly object Lock = new();
        private IntPtr data;
        private FpdfDocumentT? document;

        static PdfRenderer() { fpdfview.FPDF_InitLibrary(); }

        public int PageCount { get { lock (Lock) return document == null ? 0 : fpdfview.FPDF_GetPageCount(document); } }

        /// <summary>Opens the PDF; pdfium reads from the bytes while it is open, so they are copied to unmanaged memory.</summary>
        public void Load(byte[] pdf)
        {
            lock (Lock)
            {
                Unload();
                data = Marshal.AllocHGlobal(pdf.Length);
                Marshal.Copy(pdf, 0, data, pdf.Length);
                document = fpdfview.FPDF_LoadMemDocument(data, pdf.Length, null);
                if (document == null)
                {
                    Unload();
                    throw new ArgumentException("The PDF document could not be loaded.");
                }
            }
        }

        /// <summary>The page at 96 dpi.</summary>
        public SKBitmap ExportAsImage(int pageIndex)
        {
            var (w, h) = PageSize(pageIndex);
            return Render(pageIndex, (int)Math.Round(w * 96 / 72), (int)Math.Round(h * 96 / 72));
        }

        /// <summary>The page at the given pixel size; with keepAspectRatio it is fitted inside that size.</summary>
        public SKBitmap ExportAsImage(int pageIndex, Syncfusion.Drawing.SizeF size, bool keepAspectRatio)
        {
            double w = size.Width, h = size.Height;
            if (keepAspectRatio)
            {
                var (pw, ph) = PageSize(pageIndex);
                var scale = Math.Min(w / pw, h / ph);
                w = pw * scale;
                h = ph * scale;
            }
            return Render(pageIndex, Math.Max(1, (int)Math.Round(w)), Math.Max(1, (int)Math.Round(h)));
        }

        public void Dispose() { lock (Lock) Unload(); }

        private (double, double) PageSize(int pageIndex)
        {
            lock (Lock)
            {
                double w = 0, h = 0;
                if (document == null || fpdfview.FPDF_GetPageSizeByIndex(document, pageIndex, ref w, ref h) == 0)
                    throw new ArgumentOutOfRangeException(nameof(pageIndex));
                return (w, h);
            }
        }

        /// <summary>Renders on white (with annotations) into a BGRA pdfium bitmap and copies it into an SKBitmap.</summary>
        private SKBitmap Render(int pageIndex, int width, int height)
        {
            lock (Lock)
            {
                var page = fpdfview.FPDF_LoadPage(document, pageIndex) ?? throw new ArgumentOutOfRangeException(nameof(pageIndex));
                var bitmap = fpdfview.FPDFBitmapCreate(width, height, 1) ?? throw new OutOfMemoryException("pdfium bitmap");
                try
                {
                    fpdfview.FPDFBitmapFillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
                    fpdfview.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, 0, 0x01 /* FPDF_ANNOT */);
                    var result = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
                    var stride = fpdfview.FPDFBitmapGetStride(bitmap);
                    var src = fpdfview.FPDFBitmapGetBuffer(bitmap);
                    var dst = result.GetPixels();
                    var row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(src + y * stride, row, 0, row.Length);
                        Marshal.Copy(row, 0, dst + y * result.RowBytes, row.Length);
                    }
                    return result;
                }
                finally
                {
                    fpdfview.FPDFBitmapDestroy(bitmap);
                    fpdfview.FPDF_ClosePage(page);
                }
            }
        }

        private void Unload()
        {
            if (document != null) fpdfview.FPDF_CloseDocument(document);
            document = null;
            if (data != IntPtr.Zero) Marshal.FreeHGlobal(data);
            data = IntPtr.Zero;
        }
    }
}
