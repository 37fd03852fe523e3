// Stands in for the PDFiumCore package: the handle types and the pdfium calls the project uses,
// handed on to the native pdfium (libpdfium.so) of the bblanchon.PDFium.Linux package.
using System;
using System.Runtime.InteropServices;

namespace PDFiumCore
{
    /// <summary>Base of the opaque pdfium handles; a zero pointer gives no handle (null).</summary>
    public abstract class PdfiumHandle
    {
        public IntPtr __Instance { get; }
        protected PdfiumHandle(IntPtr ptr) { __Instance = ptr; }
        internal static IntPtr Ptr(PdfiumHandle? h) => h?.__Instance ?? IntPtr.Zero;
    }

    public sealed class FpdfDocumentT : PdfiumHandle
    {
        private FpdfDocumentT(IntPtr p) : base(p) { }
        internal static FpdfDocumentT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfDocumentT(p);
    }

    public sealed class FpdfPageT : PdfiumHandle
    {
        private FpdfPageT(IntPtr p) : base(p) { }
        internal static FpdfPageT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfPageT(p);
    }

    public sealed class FpdfTextpageT : PdfiumHandle
    {
        private FpdfTextpageT(IntPtr p) : base(p) { }
        internal static FpdfTextpageT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfTextpageT(p);
    }

    public sealed class FpdfPageobjectT : PdfiumHandle
    {
        private FpdfPageobjectT(IntPtr p) : base(p) { }
        internal static FpdfPageobjectT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfPageobjectT(p);
    }

    public sealed class FpdfBitmapT : PdfiumHandle
    {
        private FpdfBitmapT(IntPtr p) : base(p) { }
        internal static FpdfBitmapT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfBitmapT(p);
    }

    public sealed class FpdfAnnotationT : PdfiumHandle
    {
        private FpdfAnnotationT(IntPtr p) : base(p) { }
        internal static FpdfAnnotationT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfAnnotationT(p);
    }

    /// <summary>pdfium's FS_RECTF (page units, y grows upwards).</summary>
    public class FS_RECTF_
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Native { public float Left, Top, Right, Bottom; }

        internal void Set(Native n) { Left = n.Left; Top = n.Top; Right = n.Right; Bottom = n.Bottom; }
    }

    /// <summary>pdfium's FPDF_IMAGEOBJ_METADATA.</summary>
    public class FPDF_IMAGEOBJ_METADATA
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
        public float HorizontalDpi { get; set; }
        public float VerticalDpi { get; set; }
        public uint BitsPerPixel { get; set; }
        public int Colorspace { get; set; }
        public int MarkedContentId { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Native
        {
            public uint Width, Height;
            public float HorizontalDpi, VerticalDpi;
            public uint BitsPerPixel;
            public int Colorspace, MarkedContentId;
        }
    }

    public static class fpdfview
    {
        private const string Lib = "pdfium";

        [DllImport(Lib, EntryPoint = "FPDF_InitLibrary")] private static extern void InitLibrary();
        [DllImport(Lib, EntryPoint = "FPDF_LoadMemDocument")] private static extern IntPtr LoadMemDocument(IntPtr data, int size, [MarshalAs(UnmanagedType.LPUTF8Str)] string? password);
        [DllImport(Lib, EntryPoint = "FPDF_CloseDocument")] private static extern void CloseDocument(IntPtr doc);
        [DllImport(Lib, EntryPoint = "FPDF_GetPageCount")] private static extern int GetPageCount(IntPtr doc);
        [DllImport(Lib, EntryPoint = "FPDF_GetPageSizeByIndex")] private static extern int GetPageSizeByIndex(IntPtr doc, int index, out double width, out double height);
        [DllImport(Lib, EntryPoint = "FPDF_LoadPage")] private static extern IntPtr LoadPage(IntPtr doc, int index);
        [DllImport(Lib, EntryPoint = "FPDF_ClosePage")] private static extern void ClosePage(IntPtr page);
        [DllImport(Lib, EntryPoint = "FPDF_GetPageBoundingBox")] private static extern int GetPageBoundingBox(IntPtr page, out FS_RECTF_.Native rect);
        [DllImport(Lib, EntryPoint = "FPDFBitmap_Create")] private static extern IntPtr BitmapCreate(int width, int height, int alpha);
        [DllImport(Lib, EntryPoint = "FPDFBitmap_FillRect")] private static extern int BitmapFillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Lib, EntryPoint = "FPDFBitmap_GetBuffer")] private static extern IntPtr BitmapGetBuffer(IntPtr bitmap);
        [DllImport(Lib, EntryPoint = "FPDFBitmap_GetStride")] private static extern int BitmapGetStride(IntPtr bitmap);
        [DllImport(Lib, EntryPoint = "FPDFBitmap_Destroy")] private static extern void BitmapDestroy(IntPtr bitmap);
        [DllImport(Lib, EntryPoint = "FPDF_RenderPageBitmap")] private static extern void RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

        /// <summary>pdfium keeps one library state per process, so a second call does nothing.</summary>
        public static void FPDF_InitLibrary()
        {
            lock (InitLock)
            {
                if (Initialized) return;
                InitLibrary();
                Initialized = true;
            }
        }
        private static readonly object InitLock = new();
        private static bool Initialized;

        public static FpdfDocumentT? FPDF_LoadMemDocument(IntPtr dataBuf, int size, string? password) => FpdfDocumentT.From(LoadMemDocument(dataBuf, size, password));
        public static void FPDF_CloseDocument(FpdfDocumentT? document) { if (document != null) CloseDocument(document.__Instance); }
        public static int FPDF_GetPageCount(FpdfDocumentT? document) => GetPageCount(PdfiumHandle.Ptr(document));

        public static int FPDF_GetPageSizeByIndex(FpdfDocumentT? document, int pageIndex, ref double width, ref double height)
        {
            int ok = GetPageSizeByIndex(PdfiumHandle.Ptr(document), pageIndex, out var w, out var h);
            if (ok != 0) { width = w; height = h; }
            return ok;
        }

        public static FpdfPageT? FPDF_LoadPage(FpdfDocumentT? document, int pageIndex) => FpdfPageT.From(LoadPage(PdfiumHandle.Ptr(document), pageIndex));
        public static void FPDF_ClosePage(FpdfPageT? page) { if (page != null) ClosePage(page.__Instance); }

        public static int FPDF_GetPageBoundingBox(FpdfPageT? page, FS_RECTF_ rect)
        {
            int ok = GetPageBoundingBox(PdfiumHandle.Ptr(page), out var n);
            if (ok != 0) rect.Set(n);
            return ok;
        }

        public static FpdfBitmapT? FPDFBitmapCreate(int width, int height, int alpha) => FpdfBitmapT.From(BitmapCreate(width, height, alpha));
        public static int FPDFBitmapFillRect(FpdfBitmapT? bitmap, int left, int top, int width, int height, uint color) => BitmapFillRect(PdfiumHandle.Ptr(bitmap), left, top, width, height, color);
        public static IntPtr FPDFBitmapGetBuffer(FpdfBitmapT? bitmap) => BitmapGetBuffer(PdfiumHandle.Ptr(bitmap));
        public static int FPDFBitmapGetStride(FpdfBitmapT? bitmap) => BitmapGetStride(PdfiumHandle.Ptr(bitmap));
        public static void FPDFBitmapDestroy(FpdfBitmapT? bitmap) { if (bitmap != null) BitmapDestroy(bitmap.__Instance); }

        public static void FPDF_RenderPageBitmap(FpdfBitmapT? bitmap, FpdfPageT? page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags)
            => RenderPageBitmap(PdfiumHandle.Ptr(bitmap), PdfiumHandle.Ptr(page), startX, startY, sizeX, sizeY, rotate, flags);
    }

    public static class fpdf_text
    {
        private const string Lib = "pdfium";

        [DllImport(Lib, EntryPoint = "FPDFText_LoadPage")] private static extern IntPtr LoadPage(IntPtr page);
        [DllImport(Lib, EntryPoint = "FPDFText_ClosePage")] private static extern void ClosePage(IntPtr textPage);
        [DllImport(Lib, EntryPoint = "FPDFText_CountChars")] private static extern int CountChars(IntPtr textPage);
        [DllImport(Lib, EntryPoint = "FPDFText_GetLooseCharBox")] private static extern int GetLooseCharBox(IntPtr textPage, int index, out FS_RECTF_.Native rect);
        [DllImport(Lib, EntryPoint = "FPDFText_GetText")] private static extern int GetText(IntPtr textPage, int start, int count, ref ushort result);

        public static FpdfTextpageT? FPDFTextLoadPage(FpdfPageT? page) => FpdfTextpageT.From(LoadPage(PdfiumHandle.Ptr(page)));
        public static void FPDFTextClosePage(FpdfTextpageT? textPage) { if (textPage != null) ClosePage(textPage.__Instance); }
        public static int FPDFTextCountChars(FpdfTextpageT? textPage) => CountChars(PdfiumHandle.Ptr(textPage));

        public static int FPDFTextGetLooseCharBox(FpdfTextpageT? textPage, int index, FS_RECTF_ rect)
        {
            int ok = GetLooseCharBox(PdfiumHandle.Ptr(textPage), index, out var n);
            if (ok != 0) rect.Set(n);
            return ok;
        }

        /// <summary>Writes count UTF-16 units plus a terminating zero from result onwards (the buffer needs count + 1).</summary>
        public static int FPDFTextGetText(FpdfTextpageT? textPage, int startIndex, int count, ref ushort result) => GetText(PdfiumHandle.Ptr(textPage), startIndex, count, ref result);
    }

    public static partial class fpdf_edit
    {
        private const string Lib = "pdfium";

        [DllImport(Lib, EntryPoint = "FPDFPage_CountObjects")] private static extern int CountObjects(IntPtr page);
        [DllImport(Lib, EntryPoint = "FPDFPage_GetObject")] private static extern IntPtr GetObject(IntPtr page, int index);
        [DllImport(Lib, EntryPoint = "FPDFPageObj_GetType")] private static extern int GetObjType(IntPtr obj);
        [DllImport(Lib, EntryPoint = "FPDFImageObj_GetImageMetadata")] private static extern int GetImageMetadata(IntPtr obj, IntPtr page, out FPDF_IMAGEOBJ_METADATA.Native metadata);
        [DllImport(Lib, EntryPoint = "FPDFPage_GetRotation")] private static extern int GetRotation(IntPtr page);

        public static int FPDFPageCountObjects(FpdfPageT? page) => CountObjects(PdfiumHandle.Ptr(page));
        public static FpdfPageobjectT? FPDFPageGetObject(FpdfPageT? page, int index) => FpdfPageobjectT.From(GetObject(PdfiumHandle.Ptr(page), index));
        public static int FPDFPageObjGetType(FpdfPageobjectT? pageObject) => GetObjType(PdfiumHandle.Ptr(pageObject));

        public static int FPDFImageObjGetImageMetadata(FpdfPageobjectT? imageObject, FpdfPageT? page, FPDF_IMAGEOBJ_METADATA metadata)
        {
            int ok = GetImageMetadata(PdfiumHandle.Ptr(imageObject), PdfiumHandle.Ptr(page), out var n);
            if (ok != 0)
            {
                metadata.Width = n.Width; metadata.Height = n.Height;
                metadata.HorizontalDpi = n.HorizontalDpi; metadata.VerticalDpi = n.VerticalDpi;
                metadata.BitsPerPixel = n.BitsPerPixel; metadata.Colorspace = n.Colorspace; metadata.MarkedContentId = n.MarkedContentId;
            }
            return ok;
        }

        /// <summary>0 to 3: the page's /Rotate in quarter turns clockwise.</summary>
        public static int FPDFPageGetRotation(FpdfPageT? page) => GetRotation(PdfiumHandle.Ptr(page));
    }

    public static class fpdf_doc
    {
        private const string Lib = "pdfium";

        [DllImport(Lib, EntryPoint = "FPDF_GetMetaText")] private static extern CULong GetMetaText(IntPtr document, [MarshalAs(UnmanagedType.LPUTF8Str)] string tag, IntPtr buffer, CULong length);

        /// <summary>Writes the value as UTF-16 with a terminating zero; returns the bytes needed.</summary>
        public static uint FPDF_GetMetaText(FpdfDocumentT? document, string tag, IntPtr buffer, uint buflen) => (uint)GetMetaText(PdfiumHandle.Ptr(document), tag, buffer, new CULong(buflen)).Value;
    }

    public static class fpdf_annot
    {
        private const string Lib = "pdfium";

        [DllImport(Lib, EntryPoint = "FPDFPage_GetAnnotCount")] private static extern int GetAnnotCount(IntPtr page);
        [DllImport(Lib, EntryPoint = "FPDFPage_GetAnnot")] private static extern IntPtr GetAnnot(IntPtr page, int index);
        [DllImport(Lib, EntryPoint = "FPDFPage_CloseAnnot")] private static extern void CloseAnnot(IntPtr annot);
        [DllImport(Lib, EntryPoint = "FPDFAnnot_GetSubtype")] private static extern int GetSubtype(IntPtr annot);
        [DllImport(Lib, EntryPoint = "FPDFAnnot_GetRect")] private static extern int GetRect(IntPtr annot, out FS_RECTF_.Native rect);
        [DllImport(Lib, EntryPoint = "FPDFAnnot_GetStringValue")] private static extern CULong GetStringValue(IntPtr annot, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, IntPtr buffer, CULong length);

        public static int FPDFPageGetAnnotCount(FpdfPageT? page) => GetAnnotCount(PdfiumHandle.Ptr(page));
        public static FpdfAnnotationT? FPDFPageGetAnnot(FpdfPageT? page, int index) => FpdfAnnotationT.From(GetAnnot(PdfiumHandle.Ptr(page), index));
        public static void FPDFPageCloseAnnot(FpdfAnnotationT? annot) { if (annot != null) CloseAnnot(annot.__Instance); }
        public static int FPDFAnnotGetSubtype(FpdfAnnotationT? annot) => GetSubtype(PdfiumHandle.Ptr(annot));

        public static int FPDFAnnotGetRect(FpdfAnnotationT? annot, FS_RECTF_ rect)
        {
            int ok = GetRect(PdfiumHandle.Ptr(annot), out var n);
            if (ok != 0) rect.Set(n);
            return ok;
        }

        /// <summary>Writes the value as UTF-16 with a terminating zero; returns the bytes needed.</summary>
        public static uint FPDFAnnotGetStringValue(FpdfAnnotationT? annot, string key, IntPtr buffer, uint buflen) => (uint)GetStringValue(PdfiumHandle.Ptr(annot), key, buffer, new CULong(buflen)).Value;
    }
}
