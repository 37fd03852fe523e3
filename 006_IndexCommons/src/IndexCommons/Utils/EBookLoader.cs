using HtmlAgilityPack;
using VersOne.Epub;

namespace IndexCommons.Utils;

public class EBookLoader
{
    /// <summary>
    /// Reads an EPUB. If that fails, it converts MOBI bytes to EPUB and tries again. Kindle-style
    /// single-file books are then split into pages.
    /// </summary>
    public static EAllBook LoadEBook(Stream stream)
    {
        // Load epub file with VersOne.Epub
        // https://github.com/vers-one/EpubReader/wiki/Reading-EPUB-e-books
        EpubBook? epubBook = null;
        
        // Lenient options let EPUBs with missing TOC, missing navigation content or bad manifest
        // items still load.
        VersOne.Epub.Options.EpubReaderOptions pdfOptions = new();
        pdfOptions.XmlReaderOptions.SkipXmlHeaders = true;
        pdfOptions.Epub2NcxReaderOptions.IgnoreMissingContentForNavigationPoints = true;
        pdfOptions.PackageReaderOptions.IgnoreMissingToc = true;
        pdfOptions.PackageReaderOptions.SkipInvalidManifestItems = true;
        
        try
        {
            epubBook = EpubReader.ReadBook(stream, pdfOptions);
        }
        catch
        {
            // If this one did not work, try to convert mobi to epub
            // First, copy whole stream to memory
            try
            {
                // The converter needs the whole file in memory. FileReader rewinds a non-memory
                // stream to its start first.
                var bytes = FileReader.ReadAllBytes(stream);
                var converted = MobiConverter.ConvertMobi(bytes);
                
                // A null conversion leaves epubBook null.
                if(converted != null)
                {
                    using (var ms = new MemoryStream(converted))
                    {
                        // This second read uses default options, not the lenient ones above.
                        epubBook = EpubReader.ReadBook(ms);
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidDataException("The stream is neither a readable EPUB nor a convertible MOBI.", e);
            }
        }
        
        if (epubBook == null)
            throw new InvalidDataException("The stream is neither a readable EPUB nor a convertible MOBI.");
        
        // This dictionary shall contain the mapping from an anchor to the filename in which the anchor is
        var anchorDictionary = new Dictionary<string, string>();

        // Some epub files (eg, converted from azw3, Amazon) just contain one html file
        var readingOrder = epubBook.ReadingOrder.Select(x => new EpubTextContentFile2(x)).ToList();
        
        // "mbp:" or "data-amznpagebreak" marks Kindle-converted content. The checks are
        // case-insensitive.
        if (epubBook.ReadingOrder.Any(x => x.Content.ToLower().Contains("mbp:")) ||
            epubBook.ReadingOrder.Any(x => x.Content.ToLower().Contains("data-amznpagebreak")))
        {
            // Only a book with a single content file is split. Books with several files keep their
            // files and only get tag cleanup.
            if (epubBook.ReadingOrder.Count == 1)
            {
                // Use HtmlPage to split the content into multiple pages
                // Split the page, using the mbp:pagebreak tag        
                var firstAndOnlyContentFile = epubBook.ReadingOrder.Single();
                var iPage = new HtmlPage(firstAndOnlyContentFile.Content);
                var pages = iPage.SplitPage();
                // Pages are named with four-digit numbers, e.g. page 7 becomes "0007.html", so
                // names sort in reading order up to 9999.
                readingOrder = pages.Select((x, i) => new EpubTextContentFile2()
                {
                    Content = x.Item1,
                    FileName = i.ToString("D4") + ".html",
                    FilePathInEpubArchive = "OEBPS/" + i.ToString("D4") + ".html",
                    ContentType = firstAndOnlyContentFile.ContentType,
                    ContentMimeType = "text/html",
                    AnchorsOnPage = x.Item2
                }).ToList();
                
                // Fill the anchorDictionary
                foreach(var page in readingOrder)
                {
                    foreach(var anchor in page.AnchorsOnPage)
                    {
                        // If an anchor occurs on several pages, the later page wins.
                        anchorDictionary[anchor] = page.FileName;
                    }
                }
            }
            
            // Remove mbp tags e.g. from https://www.mobileread.com/forums/showthread.php?t=237527
            foreach (var page in readingOrder)
            {
                // Runs on split and unsplit pages alike, so mbp tags are removed even from books
                // that were not split.
                if (page.Content.ToLower().Contains("mbp:"))
                {
                    var ihtml = new HtmlPage(page.Content);
                    ihtml.RemoveMBPTags();
                    var replaced = ihtml.ToString();
                    page.Content = replaced;
                }
            }
            
        }

        var result = new EAllBook()
        {
            EpubBook = epubBook,
            ReadingOrder = readingOrder,
            AnchorToFilename = anchorDictionary
        };
        
        // Content-MimeType will normally the the items of the ReadingOrder. This we will ignore.
        // Still, we don't know about Headings, Tables of Contents, etc.

        return result;
        
    }
}

public class EAllBook
{
    public List<EpubTextContentFile2> ReadingOrder { get; internal set; }
    public EpubBook EpubBook { get; internal set; }
    public Dictionary<string, string> AnchorToFilename { get; internal set; }
}

/// <summary>
/// Mutable copy of an EPUB content file, so Content can be replaced after splitting and tag
/// removal.
/// </summary>
public class EpubTextContentFile2
{
    public string Content { get; set; }
    public string FileName { get; internal set; }
    public string FilePathInEpubArchive { get; internal set; }
    public EpubContentType ContentType { get; internal set; }
    public string ContentMimeType { get; internal set; }
    public HashSet<string> AnchorsOnPage { get; internal set; }

    public EpubTextContentFile2()
    {
    }
    
    public EpubTextContentFile2(EpubLocalTextContentFile c)
    {
        this.Content = c.Content;
        this.FileName = c.Key;
        this.FilePathInEpubArchive = c.FilePath;
        this.ContentType = c.ContentType;
        this.ContentMimeType = c.ContentMimeType;
        // Anchors are filled only for split pages. Pages copied as they are get an empty set.
        this.AnchorsOnPage = new HashSet<string>();
    }
}
