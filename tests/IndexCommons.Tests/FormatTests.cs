/*
 * Builds sample files in code, from encoded text, HTML, EPUB and MOBI to archives, MP3 and photos,
 * and writes them into one test folder. It runs TestIndex.Analyse on each and expects a search for
 * a word from the file to return exactly that file. Documents are searched in the Document index.
 * Archive entries are searched by a path that continues the archive path, after waiting for them
 * to be indexed. Audio and photos are searched in the Media index, and some entries and a gzip
 * stream are read back to check their bytes or tags.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Xunit;

namespace IndexCommons.Tests;

/// <summary>Files of each format, made here, go through the analyser into the index and are found by their own words.</summary>
public class FormatTests
{
    /// <summary>
    /// Searches pass this folder as SearchOptions.Path and tests compare whole result arrays, so
    /// any other matching file here would fail them.
    /// </summary>
    private static readonly string Folder = Path.Combine(TestEnvironment.Root, "formats");

    /// <summary>
    /// A static constructor runs before the class is first used, so the folder exists and the jpg
    /// and webp formats are active and saved before any test analyses a photo.
    /// </summary>
    static FormatTests()
    {
        Directory.CreateDirectory(Folder);
        var settings = Settings.Load();   // photos are off by default
        foreach (var format in settings.FormatConfig.Where(x => x.Extension is "jpg" or "webp")) format.Active = true;
        settings.Save();
    }

    private static string[] FindDocuments(string word) =>
        TestIndex.Paths(TestIndex.Searcher.PerformSearchDocument(IndexType.Document, word, 0, 10, new SearchOptions { Path = Folder, FileTypes = new string[0] }, null).Item1);

    /// <summary>
    /// PrepareData fills DocumentInfo before FullPath is read; the sort lets the photo check expect
    /// photo.jpg before photo.webp.
    /// </summary>
    private static string[] FindMedia(string word) =>
        TestIndex.Searcher.PerformSearchMedia(IndexType.Media, word, 0, 10, new SearchOptions { Path = Folder, FileTypes = new string[0] }, null).Item1
            .Select(x => { x.PrepareData(x); return x.DocumentInfo.FullPath; }).OrderBy(x => x).ToArray();

    private static byte[] Zip(params (string name, byte[] data)[] entries)
    {
        using var ms = new MemoryStream();
        // Entries are written in the given order, and a "mimetype" entry stays uncompressed, as
        // EPUB expects of its first entry; the archive is disposed before ToArray because
        // ZipArchive writes its central directory only on close.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
            foreach (var (name, data) in entries)
                using (var s = zip.CreateEntry(name, name == "mimetype" ? CompressionLevel.NoCompression : CompressionLevel.Optimal).Open()) s.Write(data);
        return ms.ToArray();
    }

    /// <summary>
    /// A minimal EPUB 3: container.xml points at book.opf, whose manifest lists a nav document and
    /// one chapter and whose spine reads only that chapter, which holds the body text.
    /// </summary>
    private static byte[] Epub(string body) => Zip(
        ("mimetype", "application/epub+zip"u8.ToArray()),
        ("META-INF/container.xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"book.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>")),
        ("book.opf", Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\" unique-identifier=\"id\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:identifier id=\"id\">b1</dc:identifier><dc:title>Fauna</dc:title><dc:creator>Ann Author</dc:creator><dc:language>en</dc:language></metadata>"
            + "<manifest><item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/><item id=\"c1\" href=\"c1.xhtml\" media-type=\"application/xhtml+xml\"/></manifest><spine><itemref idref=\"c1\"/></spine></package>")),
        ("nav.xhtml", Encoding.UTF8.GetBytes("<html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\"><head><title>nav</title></head><body><nav epub:type=\"toc\"><ol><li><a href=\"c1.xhtml\">One</a></li></ol></nav></body></html>")),
        ("c1.xhtml", Encoding.UTF8.GetBytes($"<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>One</title></head><body><p>{body}</p></body></html>")));

    /// <summary>An uncompressed PalmDOC/MOBI 6 book: record 0 (PalmDOC + MOBI header + title), one text record, an end record.</summary>
    private static byte[] Mobi(string body)
    {
        static void U32(byte[] b, int o, uint v) => BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(o), v);
        static void U16(byte[] b, int o, ushort v) => BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o), v);
        var html = Encoding.UTF8.GetBytes($"<html><head><guide></guide></head><body><p>{body}</p></body></html>");
        var title = "Fauna"u8.ToArray();
        // With the five-byte title this is 255 bytes: 248 header bytes, the title and two zero
        // bytes.
        var rec0 = new byte[248 + title.Length + 2];
        U16(rec0, 0, 1); U32(rec0, 4, (uint)html.Length); U16(rec0, 8, 1); U16(rec0, 10, 4096);
        "MOBI"u8.CopyTo(rec0.AsSpan(16));
        U32(rec0, 20, 232); U32(rec0, 24, 2); U32(rec0, 28, 65001); U32(rec0, 32, 12345); U32(rec0, 36, 6);
        foreach (int o in new[] { 40, 44, 48, 52, 56, 60, 64, 68, 72, 76, 108, 164, 168, 200, 208, 224, 232, 236, 244 }) U32(rec0, o, uint.MaxValue);
        // The value at 84 is where the title is copied below and the one at 88 is its length, so
        // changing the title or the header size must keep them in step.
        U32(rec0, 80, 2); U32(rec0, 84, 248); U32(rec0, 88, (uint)title.Length); U32(rec0, 92, 9); U32(rec0, 104, 6);
        U16(rec0, 192, 1); U16(rec0, 194, 1); U32(rec0, 196, 1);
        title.CopyTo(rec0, 248);
        var records = new[] { rec0, html, new byte[] { 0xe9, 0x8e, 0x0d, 0x0a } };
        // 78 header bytes, 8 per record entry and 2 trailing bytes give 78 + 24 + 2 = 104 bytes
        // for three records.
        var pdb = new byte[78 + 8 * records.Length + 2];
        "Fauna"u8.CopyTo(pdb);
        "BOOKMOBI"u8.CopyTo(pdb.AsSpan(60));
        U32(pdb, 68, (uint)records.Length); U16(pdb, 76, (ushort)records.Length);
        int offset = pdb.Length;
        // Each entry holds the record's absolute offset, then 2 * i; record 0 starts at 104, the
        // HTML at 104 + 255 = 359 and the end record at 359 plus the HTML length.
        for (int i = 0; i < records.Length; i++) { U32(pdb, 78 + 8 * i, (uint)offset); U32(pdb, 82 + 8 * i, (uint)(2 * i)); offset += records[i].Length; }
        return records.Aggregate(pdb, (a, r) => a.Concat(r).ToArray());
    }

    /// <summary>
    /// Each name picks its builder in Make, and each word occurs in that file's text; zürichsee is
    /// searched in lower case although the text capitalises it.
    /// </summary>
    public static TheoryData<string, string> Documents => new()
    {
        { "utf16.txt", "zürichsee" },
        { "cp1252.txt", "brûlée" },
        { "page.html", "tapir" },
        { "twometa.html", "capybara" },
        { "book.epub", "okapi" },
        { "book.mobi", "wombat" },
    };

    /// <summary>
    /// Any name not matched above becomes a MOBI book; the UTF-16 file starts with the
    /// little-endian byte order mark from GetPreamble.
    /// </summary>
    private static byte[] Make(string name) => name switch
    {
        "utf16.txt" => Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("Grüße vom Zürichsee, wo die Möwen über dem Wasser kreisen.")).ToArray(),
        "cp1252.txt" => Encoding.Latin1.GetBytes(   // the same bytes as Windows-1252 here
            "Le café crème et la crème brûlée sont très appréciés; les élèves préfèrent le gâteau à la fraise, déjà préparé."),
        "page.html" => Encoding.UTF8.GetBytes("<html><head><title>Zoo page</title><meta name=\"author\" content=\"Ann Author\"></head><body><p>The tapir sleeps.</p></body></html>"),
        "twometa.html" => Encoding.UTF8.GetBytes("<html><head><meta name=\"keywords\" content=\"rodent\"><meta name=\"keywords\" content=\"grass\"></head><body><p>The capybara swims.</p></body></html>"),
        "book.epub" => Epub("The okapi hides in the forest."),
        _ => Mobi("The wombat digs a burrow."),
    };

    /// <summary>
    /// twometa.html holds two meta tags of the same name, so its row also requires that they do not
    /// stop the body being indexed.
    /// </summary>
    [Theory]
    [MemberData(nameof(Documents))]
    public void DocumentIsParsedIndexedAndFound(string name, string word)
    {
        var file = Path.Combine(Folder, name);
        File.WriteAllBytes(file, Make(name));
        Assert.True(TestIndex.Analyse(file));
        Assert.Equal(new[] { file }, FindDocuments(word));
    }

    [Fact]
    public void ZipTarGzAndNestedZipEntriesAreIndexedListedAndOpenAsStreams()
    {
        var zip = Path.Combine(Folder, "box.zip");
        var deep = "The axolotl smiles."u8.ToArray();
        // deep.txt sits inside a zip inside the outer zip, two archive levels down.
        File.WriteAllBytes(zip, Zip(("notes/inside.txt", "The narwhal swims."u8.ToArray()), ("inner.zip", Zip(("deep.txt", deep)))));
        Assert.True(TestIndex.Analyse(zip, IndexType.Compressed));
        var inside = Path.Combine(zip, "notes", "inside.txt");
        var deepPath = Path.Combine(zip, "inner.zip", "deep.txt");
        // Both entries must reach the Document index before the searches below, which expect one
        // hit each.
        TestIndex.WaitUntilIndexed(IndexType.Document, inside);
        TestIndex.WaitUntilIndexed(IndexType.Document, deepPath);
        Assert.Equal(new[] { inside }, FindDocuments("narwhal"));
        Assert.Equal(new[] { deepPath }, FindDocuments("axolotl"));
        using var cascade = CompressedFileReader.OpenCompressedFileStream(deepPath);
        Assert.Equal(deep, cascade.GetFileContent());
        // The index cleaner's listing of what the archive still holds.
        var listed = LuceneSearcher.GetFilesInZip(inside, ParserInitialization.CreateFormatsWithParserConfiguration(), _ => true, new(), default);
        // The listing includes the nested entry; ordinal order puts ".../inner.zip/deep.txt"
        // before ".../notes/inside.txt" because 'i' precedes 'n'.
        Assert.Equal(new[] { deepPath, inside }, listed.OrderBy(x => x, StringComparer.Ordinal));

        var tgz = Path.Combine(Folder, "box.tar.gz");
        // The TarWriter is disposed before the GZipStream, so the tar end is written into the gzip
        // data before the file closes.
        using (var gz = new GZipStream(File.Create(tgz), CompressionLevel.Optimal))
        using (var tar = new System.Formats.Tar.TarWriter(gz))
            tar.WriteEntry(new System.Formats.Tar.PaxTarEntry(System.Formats.Tar.TarEntryType.RegularFile, "t.txt") { DataStream = new MemoryStream("The quokka grins."u8.ToArray()) });
        Assert.True(TestIndex.Analyse(tgz, IndexType.Compressed));
        TestIndex.WaitUntilIndexed(IndexType.Document, Path.Combine(tgz, "t.txt"));
        Assert.Equal(new[] { Path.Combine(tgz, "t.txt") }, FindDocuments("quokka"));
    }

    [Fact]
    public void SevenZipEntriesAreIndexedAndOpenAsStreams()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Folder, "seven-src")).FullName;
        var text = "The pangolin curls up."u8.ToArray();
        File.WriteAllBytes(Path.Combine(dir, "seven.txt"), text);
        var archive = Path.Combine(Folder, "box.7z");
        // Needs a 7z program on the PATH. Running it in the source folder stores the entry as
        // plain "seven.txt", which the entry path below relies on. The folder is deleted once the
        // archive exists, so the text is only inside it.
        using (var p = Process.Start(new ProcessStartInfo("7z", new[] { "a", "-bso0", archive, "seven.txt" }) { WorkingDirectory = dir })!) p.WaitForExit();
        Directory.Delete(dir, true);
        Assert.True(TestIndex.Analyse(archive, IndexType.Compressed));
        var entry = Path.Combine(archive, "seven.txt");
        TestIndex.WaitUntilIndexed(IndexType.Document, entry);
        Assert.Equal(new[] { entry }, FindDocuments("pangolin"));
        using var cascade = CompressedFileReader.OpenCompressedFileStream(entry);
        Assert.Equal(text, cascade.GetFileContent());
    }

    [Fact]
    public void AudioTitleAndPhotoExifAreIndexedAndFoundInTheMediaIndex()
    {
        // 20 MPEG-1 layer III frames, 128 kbit/s at 44.1 kHz (417 bytes each), then an ID3 title.
        var mp3 = Path.Combine(Folder, "song.mp3");
        // Each frame is a four-byte header and 413 zero bytes, the 417 bytes stated above, so
        // twenty frames make 8340 bytes.
        File.WriteAllBytes(mp3, Enumerable.Range(0, 20).SelectMany(_ => new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.Concat(new byte[413])).ToArray());
        using (var f = TagLib.File.Create(mp3)) { f.Tag.Title = "Ocelot Serenade"; f.Save(); }

        // A JPEG with an EXIF camera model, and a WebP (read by MetadataExtractor) carrying the same EXIF block.
        var jpg = Path.Combine(Folder, "photo.jpg");
        using (var bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(jpg, System.Drawing.Imaging.ImageFormat.Jpeg);
        using (var f = TagLib.File.Create(jpg)) { ((TagLib.Image.ImageTag)f.GetTag(TagLib.TagTypes.TiffIFD, true)).Model = "Quetzalcam"; f.Save(); }
        var bytes = File.ReadAllBytes(jpg);
        // The two bytes before "Exif\0\0" are the APP1 segment length, which counts itself. Minus
        // those 2 and the 6 identifier bytes it is the TIFF block's length, so a length of 100
        // takes 92 bytes from app1 + 6.
        int app1 = bytes.AsSpan().IndexOf("Exif\0\0"u8);
        var tiff = bytes.AsSpan(app1 + 6, BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(app1 - 2)) - 8).ToArray();
        var webp = Path.Combine(Folder, "photo.webp");
        // A RIFF chunk is its four-letter id, then the data length as an int32 in machine byte
        // order, which RIFF needs little-endian, then the data and a pad byte when the length is
        // odd.
        byte[] Chunk(string id, byte[] data) => Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(data.Length)).Concat(data).Concat(new byte[data.Length % 2]).ToArray();
        var body = "WEBP"u8.ToArray().Concat(Chunk("VP8X", new byte[] { 0x08, 0, 0, 0, 7, 0, 0, 7, 0, 0 })).Concat(Chunk("EXIF", tiff)).ToArray();
        File.WriteAllBytes(webp, Chunk("RIFF", body));

        foreach (var file in new[] { mp3, jpg, webp }) Assert.True(TestIndex.Analyse(file, IndexType.Media));
        // Archive entries come as streams that cannot seek.
        var gz = new MemoryStream();
        // leaveOpen keeps the MemoryStream after the compressor's dispose writes the last block;
        // rewinding lets the decompressing stream, which cannot seek, start at the first byte.
        using (var z = new GZipStream(gz, CompressionMode.Compress, true)) z.Write(File.ReadAllBytes(mp3));
        gz.Position = 0;
        Assert.Contains("Ocelot Serenade", new MediaFileParser().ParseFile(new GZipStream(gz, CompressionMode.Decompress), mp3).Metadata.Values);
        Assert.Equal(new[] { mp3 }, FindMedia("ocelot"));
        Assert.Equal(new[] { jpg, webp }, FindMedia("quetzalcam"));
    }
}
