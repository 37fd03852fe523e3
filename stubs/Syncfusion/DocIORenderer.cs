// Stands in for the suite's word-processing-to-PDF renderer: LibreOffice turns the document into
// PDF; comments shown "in annotations" go into the PDF as annotations and, where LibreOffice can
// (7.5 and later), are also printed in the page margin, as the renderer shows them.
using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.Office;
using Syncfusion.Pdf;

namespace Syncfusion.DocIORenderer
{
    public class DocIORenderer : IDisposable
    {
        public PdfDocument ConvertToPDF(WordDocument document)
        {
            var target = document.RevisionOptions.CommentDisplayMode == CommentDisplayMode.ShowInAnnotations && document.Comments.Count > 0
                ? "pdf:writer_pdf_Export:{\"ExportNotes\":{\"type\":\"boolean\",\"value\":\"true\"},\"ExportNotesInMargin\":{\"type\":\"boolean\",\"value\":\"true\"}}"
                : "pdf";
            return new PdfDocument(LibreOffice.Convert(document.Docx, ".docx", target));
        }

        public void Dispose() { }
    }
}
