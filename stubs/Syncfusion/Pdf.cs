// Stands in for the suite's PDF document type as the renderers hand it back: it holds the PDF bytes
// that LibreOffice made, and Save writes them out.
using System;
using System.IO;

namespace Syncfusion.Pdf
{
    public class PdfDocument : IDisposable
    {
        private byte[] data;

        internal PdfDocument(byte[] pdf) => data = pdf;

        public void Save(Stream stream)
        {
            if (data == null) throw new ObjectDisposedException(nameof(PdfDocument));
            stream.Write(data, 0, data.Length);
        }

        public void Close() => data = null;

        public void Dispose() => Close();
    }
}
