// Stands in for the suite's presentation-to-PDF renderer: LibreOffice turns the slides into PDF,
// one page per slide.
using Syncfusion.Office;
using Syncfusion.Pdf;
using Syncfusion.Presentation;

namespace Syncfusion.PresentationRenderer
{
    public static class PresentationToPdfConverter
    {
        public static PdfDocument Convert(IPresentation presentation)
            => new PdfDocument(LibreOffice.Convert(((PresentationFile)presentation).Pptx, ".pptx", "pdf"));
    }
}
