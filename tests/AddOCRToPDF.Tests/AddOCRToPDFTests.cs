/*
 * Builds small PDFs in memory, writes them into a temporary folder and runs the AddOCRToPDF
 * executable found beside the test assembly on them as a child process, judging it by exit code,
 * standard output and the file it writes. The scanned case draws text into full-page JPEG pictures
 * and reads the result back page by page with PDFFileParser. The text-only case draws real text
 * through a DejaVu font resolver. xUnit makes a new instance for each test, so each test gets its
 * own folder, which Dispose deletes with everything in it.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using IndexCommons.Parser;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Xunit;

namespace AddOCRToPDF.Tests;

/// <summary>Runs AddOCRToPDF as its users do, as a process, on PDFs made here.</summary>
public class AddOCRToPDFTests : IDisposable
{
    /// <summary>
    /// Runs once per test instance. CreateTempSubdirectory makes a new uniquely named folder
    /// starting with "addocr-", so tests do not see each other's files.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("addocr-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void ScannedPdfGetsTheWordsOfItsPicturesOnTheRightPages()
    {
        var input = Path.Combine(dir, "scan.pdf");
        // The "out" subfolder does not exist yet, so this test also needs the tool to create it
        // before the output can be read.
        var output = Path.Combine(dir, "out", "scan-ocr.pdf");
        File.WriteAllBytes(input, ImagePdf(
            "Searchable documents help people\nfind their old letters quickly.",
            "Yesterday the gardener planted\nseven yellow tulips near the gate."));

        var (code, stdout) = Run(input, output);

        // Passing stdout as the message shows the tool's own output when the exit code is not 0.
        Assert.True(code == 0, stdout);
        Assert.Contains("% Performing character recognition", stdout);
        Assert.Contains("DONE: Document with text information was created", stdout);
        var pages = new PDFFileParser().ParseFile(File.ReadAllBytes(output), output).ParseResultsPerPage;
        Assert.Equal(2, pages.Length);
        // Each page must hold its own words and not the other page's, so recognized text has to
        // land on the page its picture came from.
        Assert.Contains("letters", pages[0]);
        Assert.Contains("documents", pages[0]);
        Assert.DoesNotContain("tulips", pages[0]);
        Assert.Contains("tulips", pages[1]);
        Assert.Contains("gardener", pages[1]);
        // The two page pictures stay, and the recognition's own copies of them are not added.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Count(System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(output)), "/DCTDecode"));
    }

    [Fact]
    public void MissingSourceGivesUsageAndExitCode1()
    {
        var (code, stdout) = Run(Path.Combine(dir, "none.pdf"), Path.Combine(dir, "out.pdf"));
        Assert.Equal(1, code);
        Assert.Contains("Usage: AddOCRToPDF.exe <source PDF file> <PDF file with OCR>", stdout);
        Assert.Contains("The source PDF file does not exist.", stdout);
    }

    [Fact]
    public void PdfWithTextOnlyIsWarnedAboutAndHasNoImageText()
    {
        var input = Path.Combine(dir, "text.pdf");
        File.WriteAllBytes(input, TextPdf("This page already holds real text."));

        var (code, stdout) = Run(input, Path.Combine(dir, "text-ocr.pdf"));

        Assert.Contains("WARNING: The source PDF file already contains text.", stdout);
        // Exit code 9 together with no output file means the run stops after the warning instead
        // of writing a copy.
        Assert.True(code == 9, stdout);
        Assert.False(File.Exists(Path.Combine(dir, "text-ocr.pdf")));
    }

    private static (int, string) Run(string input, string output)
    {
        // The executable is taken by its bare name from AppContext.BaseDirectory, with no
        // extension, so it must be copied next to the test assembly.
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "AddOCRToPDF")) { RedirectStandardOutput = true };
        start.ArgumentList.Add(input);
        start.ArgumentList.Add(output);
        using var process = Process.Start(start)!;
        // Stdout is read to the end before WaitForExit; waiting first could block once the pipe
        // buffer fills while the child is still writing.
        var stdout = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, stdout);
    }

    /// <summary>A PDF whose Letter pages each hold only a 200-dpi JPEG picture of the given text.</summary>
    private static byte[] ImagePdf(params string[] pageTexts)
    {
        using var doc = new PdfDocument();
        foreach (var text in pageTexts)
        {
            // 1700 x 2200 pixels at 200 dpi is 8.5 x 11 inches, which is 612 x 792 points, so the
            // picture fills the Letter page at exactly 200 dpi.
            using var bitmap = new Bitmap(1700, 2200);
            bitmap.SetResolution(200, 200);
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font("DejaVu Serif", 20))
            {
                g.Clear(Color.White);
                g.DrawString(text, font, Brushes.Black, 150, 200);
            }
            var jpeg = new MemoryStream();
            bitmap.Save(jpeg, ImageFormat.Jpeg);
            // Rewinds after Save so XImage.FromStream reads the JPEG from its first byte.
            jpeg.Position = 0;
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(612);
            page.Height = XUnit.FromPoint(792);
            using var gfx = XGraphics.FromPdfPage(page);
            gfx.DrawImage(XImage.FromStream(jpeg), 0, 0, 612, 792);
        }
        return Save(doc);
    }

    private static byte[] TextPdf(string text)
    {
        // Set only when no resolver is set yet, so later calls keep the first one.
        GlobalFontSettings.FontResolver ??= new DejaVuFont();
        using var doc = new PdfDocument();
        using (var gfx = XGraphics.FromPdfPage(doc.AddPage()))
            gfx.DrawString(text, new XFont("DejaVu Sans", 14), XBrushes.Black, 72, 100);
        return Save(doc);
    }

    /// <summary>
    /// ToArray copies the whole stream whatever its position, so no rewind is needed after Save.
    /// </summary>
    private static byte[] Save(PdfDocument doc)
    {
        var stream = new MemoryStream();
        doc.Save(stream);
        return stream.ToArray();
    }

    private class DejaVuFont : IFontResolver
    {
        /// <summary>
        /// Every family, bold or not and italic or not, resolves to one face, and GetFont returns
        /// the same DejaVu Sans file for any face name.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new("DejaVuSans");
        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
    }
}
