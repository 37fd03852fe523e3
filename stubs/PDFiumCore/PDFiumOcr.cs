// Stands in for more of the PDFiumCore package (the calls AddOCRToPDF's PDFHelper makes): removing,
// inserting and transforming page objects, importing a page as a form XObject and saving a document,
// handed on to the native pdfium (libpdfium.so) of the bblanchon.PDFium.Linux package.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PDFiumCore
{
    public sealed class FpdfXobjectT : PdfiumHandle
    {
        private FpdfXobjectT(IntPtr p) : base(p) { }
        internal static FpdfXobjectT? From(IntPtr p) => p == IntPtr.Zero ? null : new FpdfXobjectT(p);
    }

    public static partial class fpdf_edit
    {
        [DllImport(Lib, EntryPoint = "FPDFPage_RemoveObject")] private static extern int RemoveObject(IntPtr page, IntPtr obj);
        [DllImport(Lib, EntryPoint = "FPDFPage_InsertObject")] private static extern void InsertObject(IntPtr page, IntPtr obj);
        [DllImport(Lib, EntryPoint = "FPDFPageObj_Destroy")] private static extern void DestroyObject(IntPtr obj);
        [DllImport(Lib, EntryPoint = "FPDFPageObj_Transform")] private static extern void TransformObject(IntPtr obj, double a, double b, double c, double d, double e, double f);
        [DllImport(Lib, EntryPoint = "FPDFPage_GenerateContent")] private static extern int GenerateContent(IntPtr page);

        public static int FPDFPageRemoveObject(FpdfPageT? page, FpdfPageobjectT? pageObject) => RemoveObject(PdfiumHandle.Ptr(page), PdfiumHandle.Ptr(pageObject));
        public static void FPDFPageInsertObject(FpdfPageT? page, FpdfPageobjectT? pageObject) => InsertObject(PdfiumHandle.Ptr(page), PdfiumHandle.Ptr(pageObject));
        public static void FPDFPageObjDestroy(FpdfPageobjectT? pageObject) { if (pageObject != null) DestroyObject(pageObject.__Instance); }
        public static void FPDFPageObjTransform(FpdfPageobjectT? pageObject, double a, double b, double c, double d, double e, double f) => TransformObject(PdfiumHandle.Ptr(pageObject), a, b, c, d, e, f);
        public static int FPDFPageGenerateContent(FpdfPageT? page) => GenerateContent(PdfiumHandle.Ptr(page));
    }

    public static class fpdf_ppo
    {
        private const string Lib = "pdfium";

        [DllImport(Lib, EntryPoint = "FPDF_NewXObjectFromPage")] private static extern IntPtr NewXObjectFromPage(IntPtr destDoc, IntPtr srcDoc, int srcPageIndex);
        [DllImport(Lib, EntryPoint = "FPDF_CloseXObject")] private static extern void CloseXObject(IntPtr xobject);
        [DllImport(Lib, EntryPoint = "FPDF_NewFormObjectFromXObject")] private static extern IntPtr NewFormObjectFromXObject(IntPtr xobject);

        public static FpdfXobjectT? FPDF_NewXObjectFromPage(FpdfDocumentT? destDoc, FpdfDocumentT? srcDoc, int srcPageIndex) => FpdfXobjectT.From(NewXObjectFromPage(PdfiumHandle.Ptr(destDoc), PdfiumHandle.Ptr(srcDoc), srcPageIndex));
        public static void FPDF_CloseXObject(FpdfXobjectT? xobject) { if (xobject != null) CloseXObject(xobject.__Instance); }
        public static FpdfPageobjectT? FPDF_NewFormObjectFromXObject(FpdfXobjectT? xobject) => FpdfPageobjectT.From(NewFormObjectFromXObject(PdfiumHandle.Ptr(xobject)));
    }

    public static unsafe class fpdf_save
    {
        private const string Lib = "pdfium";

        /// <summary>pdfium's FPDF_FILEWRITE: a version (1) and the block writer it calls back.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FileWrite { public int Version; public IntPtr WriteBlock; }

        [DllImport(Lib, EntryPoint = "FPDF_SaveAsCopy")] private static extern int SaveAsCopy(IntPtr doc, FileWrite* fileWrite, uint flags);

        [ThreadStatic] private static Stream? Target;

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int WriteBlock(FileWrite* self, byte* data, nuint size)
        {
            Target!.Write(new ReadOnlySpan<byte>(data, checked((int)size)));
            return 1;
        }

        /// <summary>Writes the whole document to output; flags as pdfium's (0, FPDF_NO_INCREMENTAL = 2, ...). Returns 0 on failure.</summary>
        public static int FPDF_SaveAsCopy(FpdfDocumentT? document, Stream output, uint flags)
        {
            // PDFiumCore's FPDF_SaveAsCopy takes an FPDF_FILEWRITE_ whose WriteBlock callback the
            // caller supplies, but this stub takes a Stream instead. It builds the writer itself
            // and sends each block pdfium writes to output through the per-thread Target.
            var fileWrite = new FileWrite { Version = 1, WriteBlock = (IntPtr)(delegate* unmanaged[Cdecl]<FileWrite*, byte*, nuint, int>)&WriteBlock };
            Target = output;
            try { return SaveAsCopy(PdfiumHandle.Ptr(document), &fileWrite, flags); }
            finally { Target = null; }
        }
    }
}
