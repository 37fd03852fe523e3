/*
 * Wraps an open native PDF document together with its page count, per-page sizes and an unmanaged
 * buffer it owns. PDFLock is one process-wide object shared by all handles, so document closes
 * through Dispose are serialized.
 */
using System;

namespace IndexCommons.Models
{
    public class PDFHandle : IDisposable
    {
        public static object PDFLock { get; private set; }

        static PDFHandle()
        {
            PDFLock = new object();
        }

        /// <summary>
        /// InternalBuffer must come from Marshal.AllocHGlobal or be zero, because Dispose releases
        /// it with FreeHGlobal.
        /// </summary>
        public int NumPages { get; private set; }
        public (double Width, double Height)[] PageSize { get; private set; }
        public PDFiumCore.FpdfDocumentT Document { get; private set; }
        private IntPtr InternalBuffer { get; set; }

        public PDFHandle(int numPages, PDFiumCore.FpdfDocumentT document, (double Width, double Height)[] pageSize, IntPtr internalBuffer)
        {
            NumPages = numPages;
            Document = document;
            PageSize = pageSize;
            InternalBuffer = internalBuffer;
        }

        public void Dispose()
        {
            // The document is closed first, and the buffer is freed only afterwards, so the buffer
            // outlives the document handle.
            lock (PDFLock)
            {
                PDFiumCore.fpdfview.FPDF_CloseDocument(Document);
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(InternalBuffer);
        }
    }
}
