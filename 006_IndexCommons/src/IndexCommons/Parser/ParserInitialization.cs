/*
 * Builds the extension-to-parser tables, the query parser and the searcher that indexing starts
 * from. CreateIntegratedFormats makes one instance of each built-in parser and maps every built-in
 * extension to it; CreateFormatsWithParsers adds each configured extension that has no built-in
 * parser as a text file and works out the set of active extensions. The public methods then filter
 * or return that table, and Init joins the filtered table with a searcher into a FileAnalyzer.
 * Settings are reloaded with Settings.Load on each call that needs them, while the two query
 * parsers are static and shared.
 */
using IndexCommons.Lucene;
using IndexCommons.Models;

using Serilog;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IndexCommons.Parser;

public class ParserInitialization
    {
        /// <summary>
        /// Both query parsers are created once, so every searcher built in this process shares the
        /// same two instances.
        /// </summary>
        static SimpleCustomQueryParser SimpleParser = new SimpleCustomQueryParser();
        static CustomQueryParser AdvancedParser = new CustomQueryParser();

        public static ICustomQueryParser GetQueryParser(Settings settings) => settings.UseAdvancedSearch ? AdvancedParser : SimpleParser;

        /// <summary>
        /// Each call builds a new searcher over settings.IndexBasePath, using the query parser the
        /// settings choose.
        /// </summary>
        public static LuceneSearcher GetLuceneSearcher(Settings settings)
        {
            return new LuceneSearcher(GetQueryParser(settings), settings.IndexBasePath);
        }

        /// <summary>
        /// Loads the stored settings afresh on every call, so the searcher follows what is stored
        /// now, not a Settings instance a caller may hold.
        /// </summary>
        public static LuceneSearcher GetLuceneSearcher()
        {
            Settings settings = Settings.Load();
            return GetLuceneSearcher(settings);
        }

        /// <summary>
        /// The analyzer receives only active formats; parsers for inactive built-in extensions are
        /// left out of it.
        /// </summary>
        public static FileAnalyzer Init()
        {
            var formats = CreateFormatsWithParserConfiguration();

            Settings settings = Settings.Load();

            var searcher = GetLuceneSearcher(settings);

            var analyzer = new FileAnalyzer(formats, searcher);

            return analyzer;
        }

        /// <summary>
        /// Keeps only extensions in the active set, so a built-in extension is parsed only when an
        /// active format entry names it or an indexed folder lists it as an extra extension. Keys
        /// are lowercased and the result ignores case, so a lookup of "PDF" finds the pdf parser.
        /// </summary>
        public static Dictionary<string, IFileParser> CreateFormatsWithParserConfiguration()
        {
            var integrated = CreateFormatsWithParsers(out var activeFormats);

            var formats = integrated.Where(x => activeFormats.Contains(x.Key)).ToDictionary(x => x.Key.ToLower(), x => x.Value, StringComparer.InvariantCultureIgnoreCase);

            return formats;
        }

        /// <summary>
        /// Returns every parser, active or not, together with an active set computed from the
        /// format configuration alone, without the folders' extra extensions.
        /// </summary>
        public static (Dictionary<string, IFileParser>, HashSet<string>) CreateAllFormatsWithParserConfiguration()
        {
            var result = CreateFormatsWithParsers(out var activeFormats, ignorePlusExtensions: true);

            return (result, activeFormats);
        }


        public static (FormatConfig[] formats, FormatConfig[] extraFormats) GetNormalAndExtraFormats()
        {
            // Only the keys of the built-in table are used here, so the text parser it hands out
            // is discarded.
            var integrated = CreateIntegratedFormats(out _);
            var settings = Settings.Load();

            var existingFormats = integrated.Keys.ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            // A configured extension counts as extra when no built-in parser owns it; the
            // comparison is case-insensitive and ignores a leading dot, so ".pdf" is built-in.
            var formats = settings.FormatConfig.Where(x => !existingFormats.Contains(x.Extension.Trim('.')));
            var extraFormats = settings.FormatConfig.Where(x => existingFormats.Contains(x.Extension.Trim('.')));

            // The first item holds the configured formats that have a built-in parser, the second
            // the extra ones.
            return (extraFormats.ToArray(), formats.ToArray());
        }

        /// <summary>
        /// Builds the full table of built-in and configured extensions and reports through
        /// activeFormats which ones are switched on. Leading dots are trimmed from configured
        /// extensions, so ".log" and "log" both become the key log.
        /// </summary>
        static Dictionary<string, IFileParser> CreateFormatsWithParsers(out HashSet<string> activeFormats, bool ignorePlusExtensions = false)
        {
            var integrated = CreateIntegratedFormats(out var textParser);

            var settings = Settings.Load();

            var existingFormats = integrated.Keys.ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            // A configured extension that is already built-in is left out here so the built-in
            // parser keeps it; the remaining ones go to the text parser below.
            var formats = settings.FormatConfig.Where(x => !existingFormats.Contains(x.Extension.Trim('.')));
            var activeExtensionsFromFormats = settings.FormatConfig.Where(x => x.Active).Select(x => x.Extension.Trim('.'));
            // Extra extensions of all indexed folders are pooled; they count as active even when
            // no active format entry names them.
            var plusExtensions = settings.FoldersToIndex.SelectMany(x => x.PlusExtensions).ToArray();

            if (ignorePlusExtensions)
            {
                activeFormats = activeExtensionsFromFormats.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            }
            else
            {
                activeFormats = activeExtensionsFromFormats.Concat(plusExtensions).ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            }

            // Every configured extension without a built-in parser is read as plain text.
            // ToDictionary throws on a duplicate key, which arises when two configured extensions
            // are equal after trimming dots and ignoring case, such as "log" and ".LOG".
            integrated = integrated.Concat(formats.Select(x => new KeyValuePair<string, IFileParser>(x.Extension.Trim('.'), textParser)))
                .ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);

            return integrated;
        }

        /// <summary>
        /// Creates one instance per parser and maps many extensions to each. The PDF parser is
        /// handed to the Word, Excel and PowerPoint parsers, and those three to each OpenDocument
        /// parser, so the wrapped parsers are the very objects in the table. The table ignores
        /// case, and Add throws if an extension is entered twice.
        /// </summary>
        private static Dictionary<string, IFileParser> CreateIntegratedFormats(out TextFileParser textParser)
        {
            Dictionary<string, IFileParser> integrated = new Dictionary<string, IFileParser>(StringComparer.InvariantCultureIgnoreCase);

            var pdfParser = new PDFFileParser();
            textParser = new TextFileParser();
            var wordParser = new WordFileParser(pdfParser);
            var excelParser = new ExcelFileParser(pdfParser);
            var powerPointParser = new PowerPointFileParser(pdfParser);
            var openDocumentExcelParser = new ExcelOpenDocumentFileParser(wordParser, excelParser, powerPointParser);
            var openDocumentWordParser = new WordOpenDocumentFileParser(wordParser, excelParser, powerPointParser);
            var openDocumentPowerPointParser = new PowerPointOpenDocumentFileParser(wordParser, excelParser, powerPointParser);

            // The three media parsers share one class; only the FileParserType set here tells
            // video, audio and image apart.
            var videoParser = new MediaFileParser() { FileParserType = FileType.Video };
            var audioParser = new MediaFileParser() { FileParserType = FileType.Audio };
            var imageParser = new MediaFileParser() { FileParserType = FileType.Image };
            var rawImageParser = new RawPhotoFileParser() { FileParserType = FileType.Image };
            var ebookParser = new EbookFileParser();
            var htmlParser = new HtmlFileParser();
            var sevenZipParser = new SevenZipFileParser();
            var compressedParser = new CompressedFileParser();

            integrated.Add("pdf", pdfParser);
            integrated.Add("txt", textParser); integrated.Add("readme", textParser);
            integrated.Add("doc", wordParser); integrated.Add("docx", wordParser); integrated.Add("rtf", wordParser);
            integrated.Add("dot", wordParser); integrated.Add("dotx", wordParser); integrated.Add("dotm", wordParser); integrated.Add("docm", wordParser);
            integrated.Add("xlsx", excelParser); integrated.Add("xls", excelParser); integrated.Add("xlsm", excelParser); integrated.Add("xlsb", excelParser); integrated.Add("xltx", excelParser);
            integrated.Add("xltm", excelParser); integrated.Add("xlt", excelParser); integrated.Add("csv", excelParser);
            integrated.Add("pptm", powerPointParser); integrated.Add("pptx", powerPointParser); integrated.Add("potx", powerPointParser); integrated.Add("potm", powerPointParser);
            integrated.Add("mkv", videoParser); integrated.Add("ogv", videoParser); integrated.Add("avi", videoParser); integrated.Add("wmv", videoParser); integrated.Add("asf", videoParser);
            integrated.Add("mp4", videoParser); integrated.Add("m4p", videoParser); integrated.Add("m4v", videoParser); integrated.Add("mpeg", videoParser); integrated.Add("mpg", videoParser);
            integrated.Add("mpe", videoParser); integrated.Add("mpv", videoParser); integrated.Add("m2v", videoParser);
            integrated.Add("aa", audioParser); integrated.Add("aax", audioParser); integrated.Add("aac", audioParser); integrated.Add("aiff", audioParser); integrated.Add("ape", audioParser);
            integrated.Add("dsf", audioParser); integrated.Add("flac", audioParser); integrated.Add("m4a", audioParser); integrated.Add("m4b", audioParser); integrated.Add("mp3", audioParser);
            integrated.Add("mpc", audioParser); integrated.Add("mpp", audioParser); integrated.Add("ogg", audioParser); integrated.Add("oga", audioParser); integrated.Add("wav", audioParser);
            integrated.Add("wma", audioParser); integrated.Add("wv", audioParser);
            integrated.Add("webm", videoParser); integrated.Add("bmp", imageParser);
            integrated.Add("gif", imageParser); integrated.Add("jpg", imageParser); integrated.Add("pbm", imageParser); integrated.Add("pgm", imageParser); integrated.Add("ppm", imageParser);
            integrated.Add("pnm", imageParser); integrated.Add("pcx", imageParser); integrated.Add("png", imageParser); integrated.Add("tiff", imageParser); integrated.Add("dng", imageParser);
            integrated.Add("eps", rawImageParser); integrated.Add("heic", rawImageParser); integrated.Add("psd", rawImageParser); integrated.Add("webp", rawImageParser); integrated.Add("arw", rawImageParser);
            integrated.Add("cr2", rawImageParser); integrated.Add("nef", rawImageParser); integrated.Add("rw2", rawImageParser); integrated.Add("rwl", rawImageParser); integrated.Add("srw", rawImageParser);
            integrated.Add("zip", compressedParser); integrated.Add("zipx", compressedParser); integrated.Add("rar", compressedParser); integrated.Add("tar", compressedParser); integrated.Add("gz", compressedParser);
            integrated.Add("7z", sevenZipParser);
            integrated.Add("prc", ebookParser); integrated.Add("mobi", ebookParser); integrated.Add("azw", ebookParser); integrated.Add("azw3", ebookParser); integrated.Add("epub", ebookParser);
            integrated.Add("htm", htmlParser); integrated.Add("html", htmlParser); integrated.Add("xhtml", htmlParser);

            // OpenDocument templates (ott, ots, otp) use the same parser instances as the matching
            // documents.
            integrated.Add("odt", openDocumentWordParser); integrated.Add("ods", openDocumentExcelParser); integrated.Add("odp", openDocumentPowerPointParser);
            integrated.Add("ott", openDocumentWordParser); integrated.Add("ots", openDocumentExcelParser); integrated.Add("otp", openDocumentPowerPointParser);

            return integrated;
        }

        /// <summary>
        /// Groups each file type into a broader category; a FileType that is not listed has no
        /// entry, so the indexer throws for it and TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<FileType, FileCategory> TypeToCategoryMapper = new Dictionary<FileType, FileCategory>
        {
            { FileType.Word, FileCategory.Document },
            { FileType.Excel, FileCategory.Document },
            { FileType.Powerpoint, FileCategory.Document },
            { FileType.PDF, FileCategory.Document },
            { FileType.Text, FileCategory.Document },
            { FileType.Html, FileCategory.Document },
            { FileType.eBook, FileCategory.Document },
            { FileType.Audio, FileCategory.Media },
            { FileType.Video, FileCategory.Media },
            { FileType.Image, FileCategory.Media },
            { FileType.Compressed, FileCategory.Compressed },
        };

        /// <summary>
        /// Unlike the parser tables, this dictionary uses the default case-sensitive comparer, so
        /// keys must be looked up lowercase and without a dot: "pdf" is found, "PDF" and ".pdf" are
        /// not.
        /// </summary>
        public static readonly Dictionary<string, FileType> ExtensionToFileType = new Dictionary<string, FileType>
        {
            { "pdf", FileType.PDF },
            { "txt", FileType.Text }, { "readme", FileType.Text },
            { "odt", FileType.Word }, { "ott", FileType.Word },
            { "ods", FileType.Excel }, { "ots", FileType.Excel },
            { "odp", FileType.Powerpoint }, { "otp", FileType.Powerpoint },

            { "doc", FileType.Word },  { "docx", FileType.Word },  { "rtf", FileType.Word },
            { "dot", FileType.Word }, { "dotx", FileType.Word }, { "dotm", FileType.Word }, { "docm", FileType.Word },
            { "xlsx", FileType.Excel }, { "xls", FileType.Excel }, { "xlsm", FileType.Excel }, { "xlsb", FileType.Excel }, { "xltx", FileType.Excel }, { "xltm", FileType.Excel }, { "xlt", FileType.Excel }, { "csv", FileType.Excel },
            { "pptm", FileType.Powerpoint }, { "pptx", FileType.Powerpoint }, { "potx", FileType.Powerpoint }, { "potm", FileType.Powerpoint },
            { "mkv", FileType.Video }, { "ogv", FileType.Video }, { "avi", FileType.Video }, { "wmv", FileType.Video }, { "asf", FileType.Video },
            { "mp4", FileType.Video }, { "m4p", FileType.Video }, { "m4v", FileType.Video }, { "mpeg", FileType.Video }, { "mpg", FileType.Video }, { "mpe", FileType.Video }, { "mpv", FileType.Video },
            { "m2v", FileType.Video },
            { "aa", FileType.Audio }, { "aax", FileType.Audio }, { "aac", FileType.Audio }, { "aiff", FileType.Audio }, { "ape", FileType.Audio }, { "dsf", FileType.Audio }, { "flac", FileType.Audio }, { "m4a", FileType.Audio },
            { "m4b", FileType.Audio }, { "mp3", FileType.Audio }, { "mpc", FileType.Audio }, { "mpp", FileType.Audio }, { "ogg", FileType.Audio }, { "oga", FileType.Audio }, { "wav", FileType.Audio }, { "wma", FileType.Audio }, { "wv", FileType.Audio },

            { "webm", FileType.Video },
            { "bmp", FileType.Image }, { "gif", FileType.Image }, { "jpg", FileType.Image }, { "pbm", FileType.Image }, { "pgm", FileType.Image }, { "ppm", FileType.Image }, { "pnm", FileType.Image },
            { "pcx", FileType.Image }, { "png", FileType.Image }, { "tiff", FileType.Image }, { "dng", FileType.Image }, { "eps", FileType.Image }, { "heic", FileType.Image }, { "psd", FileType.Image }, { "webp", FileType.Image },
            { "arw", FileType.Image }, { "cr2", FileType.Image }, { "nef", FileType.Image }, { "rw2", FileType.Image }, { "rwl", FileType.Image }, { "srw", FileType.Image },
            { "prc", FileType.eBook }, { "mobi", FileType.eBook }, { "azw", FileType.eBook }, { "azw3", FileType.eBook }, { "epub", FileType.eBook },
            { "html", FileType.Html }, { "htm", FileType.Html }, { "xhtml", FileType.Html },
            //Compressed no values in this list
        };
    }
