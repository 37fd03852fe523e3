/*
 * Makes PDFs in memory with PdfPig, either one Helvetica text line per page or a single embedded
 * PNG, and checks what the parser, analyser and renderer return for them. Text pages are parsed
 * per page, and hit boxes are located in page points and drawn into a BMP. An indexed PDF is
 * searched and its hit offsets are checked per page, and a PDF without text is expected on the
 * image-PDF list.
 */
using System.IO.Compression;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Renderer;
using IndexCommons.Utils;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace IndexCommons.Tests;

/// <summary>PDF parsing, hit boxes and rendering through pdfium, on PDFs made here with PdfPig.</summary>
public class PdfTests
{
    /// <summary>
    /// Each string becomes one A4 page whose text is set at 20 points from x = 72 on the baseline y
    /// = 700, measured from the bottom-left corner.
    /// </summary>
    private static byte[] TextPdf(params string[] pageTexts)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var text in pageTexts)
            builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 20, new PdfPoint(72, 700), font);
        return builder.Build();
    }

    [Fact]
    public void TextPdfIsParsedPerPageAndHitsAreBoxedAndRendered()
    {
        var data = TextPdf("Hello first page", "Second page words");
        var result = new PDFFileParser().ParseFile(data, "/nowhere/two.pdf");
        Assert.Equal(new[] { "Hello first page", "Second page words" }, result.ParseResultsPerPage);
        Assert.Contains("Second page words", result.ParseResultFullDocument);
        Assert.Equal("PdfPig", result.Metadata["Producer"]);

        using var handle = PDFAnalyzer.PreparePDF(data);
        // The selection covers "first", characters 6 to 11, which lies right of x = 72; the Y
        // ranges put Y below the 700 baseline and Y + Height above it, so boxes use page points
        // measured upward.
        int start = "Hello first page".IndexOf("first");
        var box = Assert.Single(PDFAnalyzer.AnalyzePage(handle, 0, start, start + 5));
        Assert.InRange(box.X, 100, 200);
        Assert.InRange(box.Y, 680, 705);
        Assert.InRange(box.Y + box.Height, 710, 730);
        // A selection of more than 32768 characters comes back whole.
        var longText = string.Join(" ", Enumerable.Repeat("abcdefghij", 4000));
        using var longHandle = PDFAnalyzer.PreparePDF(TextPdf(longText));
        Assert.Equal(longText, PDFAnalyzer.GetPageSubstring(longHandle, 0, 0, longText.Length));

        var (w, h) = PDFRenderer.GetBitmapSize(handle, 300, 300, 0);
        var (bmp, bw, bh) = PDFRenderer.RenderPageToBMP(handle, 300, 300, 0, new[] { box }, Array.Empty<Rectangle>());
        Assert.Equal(((int)w, (int)h), (bw, bh));
        Assert.Equal(300, bh);
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
        // A 54-byte BMP header (14-byte file header plus 40-byte info header) is followed by 4
        // bytes per pixel, so the length is exact.
        Assert.Equal(54 + bw * bh * 4, bmp.Length);
        // BMP pixels are stored blue, green, red and then a fourth byte, so yellow shows as low
        // blue with high green and red.
        var pixels = bmp.Skip(54).Chunk(4).ToArray();
        Assert.Contains(pixels, p => p[0] < 100 && p[1] < 100 && p[2] < 100);   // text ink
        Assert.Contains(pixels, p => p[0] < 200 && p[1] > 200 && p[2] > 200);   // yellow hit
    }

    [Fact]
    public void IndexedPdfIsFoundWithThePageAndOffsetsOfTheHit()
    {
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "pdf")).FullName, "two.pdf");
        File.WriteAllBytes(file, TextPdf("Hello first page", "Second page pelican words"));
        Assert.True(TestIndex.Analyse(file));

        var searcher = TestIndex.Searcher;
        var (hits, _) = searcher.PerformSearchDocument(IndexType.Document, "pelican", 0, 10, new SearchOptions { FileTypes = new string[0] }, null);
        Assert.Equal(file, Assert.Single(TestIndex.Paths(hits)));
        // Offsets are grouped by page index, zero-based since the second page has key 1; in
        // "Second page pelican words" pelican runs from 12 to 19.
        var offsets = searcher.GetSearchResultsForDocumentWithOffsets(hits[0].DocumentInfo, "pelican");
        var hit = Assert.Single(Assert.Single(offsets, x => x.Key == 1).Value);
        int start = "Second page pelican words".IndexOf("pelican");
        Assert.Equal((start, start + 7), (hit.Start, hit.End));
        // A hit on the last word ends at the very end of the text.
        var last = Assert.Single(Assert.Single(searcher.GetSearchResultsForDocumentWithOffsets(hits[0].DocumentInfo, "words"), x => x.Key == 1).Value);
        // "words" runs from 12 + 8 = 20 to 25, the text's full length.
        Assert.Equal((start + 8, start + 13), (last.Start, last.End));
    }

    [Fact]
    public void RotatedPageBoxesTurnClockwise()
    {
        // A 10 x 20 box at (100, 50) on a portrait page 600 x 800 shown turned by 90 degrees (800 x 600).
        var r = PDFRenderer.TransformRectangle(new Rectangle { X = 100, Y = 50, Width = 10, Height = 20 }, 1, 800, 600, 0, 0);
        // Turning clockwise makes the new X the old Y (50) and the new Y 600 minus the old right
        // edge (600 - 110 = 490), and it swaps width and height.
        Assert.Equal((50d, 490d, 20d, 10d), (r.X, r.Y, r.Width, r.Height));
    }

    [Fact]
    public void ImageOnlyPdfGoesToOcrList()
    {
        var builder = new PdfDocumentBuilder();
        builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddPng(Png(400, 400), new PdfRectangle(50, 300, 450, 700));
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "pdf")).FullName, "scan.pdf");
        File.WriteAllBytes(file, builder.Build());

        var result = new PDFFileParser().ParseFile(file);
        Assert.True(string.IsNullOrWhiteSpace(result.ParseResultFullDocument));
        Assert.Contains(ImagePDFList.Load().ImagePDFFiles, x => x.FullFilename == file && !x.Done);
    }

    /// <summary>An RGB PNG with a gradient.</summary>
    private static byte[] Png(int w, int h)
    {
        // Each scanline is filter byte 0 and then width * 3 channel bytes; i / 3 is the pixel's
        // column, so R, G and B are equal, and the byte cast wraps values past 255.
        var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            for (int y = 0; y < h; y++) { z.WriteByte(0); z.Write(Enumerable.Range(0, w * 3).Select(i => (byte)(i / 3 + y)).ToArray()); }
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        static byte[] BE(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        void Chunk(string type, byte[] data)
        {
            var td = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            // A bitwise CRC-32 with the reflected polynomial 0xEDB88320 over type and data,
            // started at all ones and inverted when written, as PNG requires; 0u - (crc & 1) is
            // all ones when the low bit is set and zero otherwise.
            foreach (var c in td) { crc ^= c; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1))); }
            png.Write(BE((uint)data.Length)); png.Write(td); png.Write(BE(~crc));
        }
        Chunk("IHDR", BE((uint)w).Concat(BE((uint)h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
        Chunk("IDAT", raw.ToArray());
        Chunk("IEND", Array.Empty<byte>());
        return png.ToArray();
    }
}
