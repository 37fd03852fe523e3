/*
 * Holds the application's user and indexing settings and normalizes them on every load. Load reads
 * the stored object through SettingsStorage and falls back to a fresh instance when the folder or
 * file is missing. It then runs CreateSettingsIfMissing, which fills nulls from registry values
 * and defaults, clamps numbers into ranges, picks a UI language and adds a FormatConfig entry for
 * each listed extension not yet present. Save writes the instance back unchanged.
 * IndexSettingsEquals compares only the indexing-related part of two instances, relying on
 * FolderWithSettings for case-insensitive, order-independent folder comparison.
 */
using IndexCommons.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IndexCommons.Models
{
    public class Settings
    {
        /// <summary>
        /// The initializer values on this class apply to any instance built with new Settings(),
        /// such as the fallback in Load.
        /// </summary>
        public bool PreventIndexingOnBattery { get; set; } = true;
        /// <summary>
        /// Filled from the registry on load when null; compared case-insensitively in
        /// IndexSettingsEquals.
        /// </summary>
        public string IndexBasePath { get; set; }
        public List<FolderWithSettings> FoldersToIndex { get; set; }
        public List<FormatConfig> FormatConfig { get; set; }
        public double FontSize { get; set; }
        /// <summary>
        /// Kept within 1 to 50 on load: 0, negative values or values above 50 become 50.
        /// </summary>
        public int IndexBatchSize { get; set; }
        public string UILanguage { get; set; }
        /// <summary>
        /// Replaced with the fixed language list on every Load, so a stored value is not kept.
        /// </summary>
        public string[] AvailableUILanguages { get; set; }
        public bool UseAdvancedSearch { get; set; }
        public bool? UseAutomaticUpdate { get; set; }

        /// <summary>
        /// Values of zero or below become 24 on load; this and HoursToDeleteCheck both take part in
        /// IndexSettingsEquals.
        /// </summary>
        public int HoursToFullReindex { get; set; }
        public int HoursToDeleteCheck { get; set; }
        public bool PreventIndexingFilesOnTheFly { get; set; }

        public bool ShowLastSearchTermsWindow { get; set; } = true;

        public AISettings AISettings { get; set; } = new();

        public bool OnlyUseComputerWhenIdle { get; set; } = true;

        public int MaxMainMemoryOnIndexingInMB { get; set; } = 4000;

        public int MaxDurationOnIndexingInMinutes { get; set; } = 10;

        public int LastTabIndex { get; set; } = -1;

        public WindowPosition DefaultWindowPosition { get; set; }
        public double SplitterPosition { get; set; }
        public TextNavigationalSettings TextNavigationalSettings { get; set; }
        public PDFNavigationalSettings PDFNavigationalSettings { get; set; }
        public ExcelNavigationalSettings ExcelNavigationalSettings { get; set; }
        public WebNavigationalSettings WebNavigationalSettings { get; set; }

        public SearchFilterSettings SearchFilterSettings { get; set; }
        public UpdateInfo UpdateInfo { get; set; }
        public LastError LastError { get; set; }
        public DateTime? LastAskOCRTime { get; set; }

        public bool AskUserForOCR { get; set; } = true;

        /// <summary>
        /// Clamped to 10 through 100,000 on load.
        /// </summary>
        public int NumberOfSearchResultsPerPage { get; set; } = 10;

        public int NumberOfExamplesPerResult { get; set; } = 3;

        public bool ShowSearchFieldSelector { get; set; } = false;
        public DefaultSearchField DefaultSearchField { get; set; } = DefaultSearchField.All;

        /// <summary>
        /// Only a missing folder or file is absorbed; other read or parse exceptions propagate.
        /// CreateSettingsIfMissing runs for both the loaded and the fallback instance, and it
        /// throws when no install data path can be found.
        /// </summary>
        public static Settings Load()
        {
            var oRes = new Settings();
            try
            {
                oRes = new SettingsStorage<Settings>().GetSettings();
            }
            catch (System.IO.DirectoryNotFoundException) { }
            catch (System.IO.FileNotFoundException) { }
            oRes.CreateSettingsIfMissing();
            return oRes;
        }

        public void Save()
        {
            new SettingsStorage<Settings>().SetSettings(this);
        }

        /// <summary>
        /// Normalizes the instance in place. Each block touches only a value that is null or out of
        /// range, so valid stored values survive. The machine-wide registry key is opened at the
        /// start, but it is read only when IndexBasePath or FoldersToIndex is null.
        /// </summary>
        private void CreateSettingsIfMissing()
        {
            var RegFenvalio = Registry.LocalMachine.OpenSubKey(@"Software\Fenvalio");
            // The !(x > 0) form treats zero and negatives alike: 0 becomes 24, -5 becomes 24, and
            // 48 stays 48.
            if (!(HoursToFullReindex > 0)) HoursToFullReindex = 24;
            if (!(HoursToDeleteCheck > 0)) HoursToDeleteCheck = 24;
            if (IndexBasePath == null)
            {
                // A missing value yields the empty default, so both missing and blank values raise
                // the exception and abort the load.
                var appData = (string)RegFenvalio.GetValue("AppData", "");
                if (string.IsNullOrWhiteSpace(appData)) throw new Exception("There is a problem with the installation, please try to reinstall the application.");
                IndexBasePath = Path.Combine(appData, "Fenvalio");
            }

            if (FoldersToIndex == null)
            {
                // Up to four configured search paths are read, and each missing value comes back
                // as the empty default.
                FoldersToIndex = new List<FolderWithSettings>()
                {
                    new FolderWithSettings((string)RegFenvalio.GetValue("SearchPath1", "")),
                    new FolderWithSettings((string)RegFenvalio.GetValue("SearchPath2", "")),
                    new FolderWithSettings((string)RegFenvalio.GetValue("SearchPath3", "")),
                    new FolderWithSettings((string)RegFenvalio.GetValue("SearchPath4", ""))
                };
                // Blank entries are dropped, so with only two registry values set the list ends
                // with two folders.
                FoldersToIndex = FoldersToIndex.Where(x => !string.IsNullOrWhiteSpace(x.Folder)).ToList();
            }
            if (FormatConfig == null)
            {
                FormatConfig = new List<FormatConfig>();
            }
            // Example: 6 or 40 becomes 12, while 8 and 32 are kept.
            if (FontSize < 8 || FontSize > 32)
            {
                FontSize = 12;
            }
            // Anything below 1, including the 0 of a fresh instance, becomes 50.
            if (SplitterPosition < 1)
            {
                SplitterPosition = 50;
            }
            // Example: 5 becomes 10, 250 stays, and 200,000 becomes 100,000.
            if (NumberOfSearchResultsPerPage < 10) NumberOfSearchResultsPerPage = 10;
            if (NumberOfSearchResultsPerPage > 100_000) NumberOfSearchResultsPerPage = 100_000;
            // Example: 0 becomes 50, 30 stays, and 51 becomes 50.
            if (IndexBatchSize <= 0 || IndexBatchSize > 50)
            {
                IndexBatchSize = 50;
            }
            // Each navigation settings object is created with starting values only when absent; an
            // existing object is left as is, even if its fields are unset.
            if (TextNavigationalSettings == null)
            {
                TextNavigationalSettings = new TextNavigationalSettings()
                {
                    Zoom = 1.0,
                    ProportionalFont = true
                };
            }
            if (PDFNavigationalSettings == null)
            {
                PDFNavigationalSettings = new PDFNavigationalSettings()
                {
                    SelectionMode = true,
                    ZoomPerFileType = new Dictionary<string, double>()
                };
            }
            if (ExcelNavigationalSettings == null)
            {
                ExcelNavigationalSettings = new ExcelNavigationalSettings()
                {
                    Zoom = 1.0
                };
            }
            if (WebNavigationalSettings == null)
            {
                WebNavigationalSettings = new WebNavigationalSettings()
                {
                    Zoom = 1.0
                };
            }

            // Assigned before the language choice because the lookup below tests membership in
            // this list.
            AvailableUILanguages = new[] { "en", "de", "fr", "he" };
            if (UILanguage == null)
            {
                // The UI culture's own language is tried first, then its parent's, then English.
                // For example, es-ES gives "es" for both, neither is listed, so "en" is chosen.
                var twl = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                var fullname = System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.TwoLetterISOLanguageName;
                if (AvailableUILanguages.Contains(twl))
                {
                    UILanguage = twl;
                }
                else if (AvailableUILanguages.Contains(fullname))
                {
                    UILanguage = fullname;
                }
                else
                {
                    UILanguage = "en";
                }
            }
            if (SearchFilterSettings == null)
            {
                // Both date selections start in mode All with the load time as the selected date,
                // together with any file size and best-result sorting.
                SearchFilterSettings = new SearchFilterSettings()
                {
                    FromInfo = new DateSelection()
                    {
                        DateSelectionMode = DateSelectionMode.All,
                        SelectedDate = DateTime.Now,
                    },
                    ToInfo = new DateSelection()
                    {
                        DateSelectionMode = DateSelectionMode.All,
                        SelectedDate = DateTime.Now,
                    },
                    FileSize = FileSize.Any,
                    SortCriteria = SortCriteria.BestResult
                };
            }
            // Runs after FormatConfig has been made non-null above, because FillUpMissingFormats
            // adds to that list.
            FillUpMissingFormats();

            // Fills the model choice from ChatCmd.Models when unset, then passes all four model
            // selections to ChatCmd.Models.UpdateModels on every load.
            if (AISettings?.OllamaModel == null)
            {
                AISettings.OllamaModel = ChatCmd.Models.OllamaModel;
            }
            var aiSettings = AISettings;
            ChatCmd.Models.UpdateModels(aiSettings.GeminiModels, aiSettings.OpenAIModels, aiSettings.AnthropicModels, aiSettings.OllamaModel);
        }

        /// <summary>
        /// Adds an entry only when no existing entry has the same extension, ignoring case, so a
        /// stored size limit and active flag are never overwritten. Repeating an extension adds
        /// nothing the second time.
        /// </summary>
        private void CreateFormatConfigIfMissing(string extension, long maxFileSize, bool active)
        {
            FormatConfig tmp = null;
            if (!FormatConfig.Any(x => x.Extension.Equals(extension, StringComparison.InvariantCultureIgnoreCase)))
            {
                tmp = new FormatConfig(extension, maxFileSize, active);
                FormatConfig.Add(tmp);
            }
        }

        /// <summary>
        /// Each call pairs an extension with a default maximum size and active flag. The
        /// open-document formats are active only when IsLibreOfficeAvailable is true at load time.
        /// Extensions already in the stored list keep their values.
        /// </summary>
        private void FillUpMissingFormats()
        {
            var loAvailable = LibreOfficeConverter.IsLibreOfficeAvailable;
            CreateFormatConfigIfMissing("pdf", 400000, true);
            CreateFormatConfigIfMissing("txt", 40000, true);
            CreateFormatConfigIfMissing("readme", 20000, true);

            CreateFormatConfigIfMissing("odt", 400000, loAvailable);
            CreateFormatConfigIfMissing("ott", 400000, loAvailable);
            CreateFormatConfigIfMissing("ods", 400000, loAvailable);
            CreateFormatConfigIfMissing("ots", 400000, loAvailable);
            CreateFormatConfigIfMissing("odp", 400000, loAvailable);
            CreateFormatConfigIfMissing("otp", 400000, loAvailable);

            CreateFormatConfigIfMissing("dotx", 400000, true);
            CreateFormatConfigIfMissing("doc", 400000, true);
            CreateFormatConfigIfMissing("docx", 400000, true);
            CreateFormatConfigIfMissing("rtf", 250000, true);
            CreateFormatConfigIfMissing("dot", 400000, true);
            CreateFormatConfigIfMissing("dotx", 400000, true);
            CreateFormatConfigIfMissing("dotm", 400000, true);
            CreateFormatConfigIfMissing("docm", 400000, true);

            CreateFormatConfigIfMissing("xlsx", 250000, true);
            CreateFormatConfigIfMissing("xls", 250000, true);
            CreateFormatConfigIfMissing("xlsm", 250000, true);
            CreateFormatConfigIfMissing("xlsb", 250000, true);
            CreateFormatConfigIfMissing("xltx", 250000, true);
            CreateFormatConfigIfMissing("xltm", 250000, true);
            CreateFormatConfigIfMissing("xlt", 250000, true);
            CreateFormatConfigIfMissing("csv", 250000, true);

            CreateFormatConfigIfMissing("pptm", 400000, true);
            CreateFormatConfigIfMissing("pptx", 400000, true);
            CreateFormatConfigIfMissing("potx", 400000, true);
            CreateFormatConfigIfMissing("potm", 400000, true);

            CreateFormatConfigIfMissing("mkv", 20000000, true);
            CreateFormatConfigIfMissing("ogv", 20000000, false);
            CreateFormatConfigIfMissing("avi", 20000000, false);
            CreateFormatConfigIfMissing("wmv", 20000000, false);
            CreateFormatConfigIfMissing("asf", 20000000, false);
            CreateFormatConfigIfMissing("mp4", 20000000, true);
            CreateFormatConfigIfMissing("m4p", 20000000, false);
            CreateFormatConfigIfMissing("m4v", 20000000, false);
            CreateFormatConfigIfMissing("mpeg", 20000000, false);
            CreateFormatConfigIfMissing("mpg", 20000000, true);
            CreateFormatConfigIfMissing("mpe", 20000000, false);
            CreateFormatConfigIfMissing("mpv", 20000000, false);
            CreateFormatConfigIfMissing("m2v", 20000000, false);

            CreateFormatConfigIfMissing("aa", 2000000, false);
            CreateFormatConfigIfMissing("aax", 2000000, false);
            CreateFormatConfigIfMissing("aac", 2000000, false);
            CreateFormatConfigIfMissing("aiff", 6000000, false);
            CreateFormatConfigIfMissing("ape", 4000000, false);
            CreateFormatConfigIfMissing("dsf", 2000000, false);
            CreateFormatConfigIfMissing("flac", 4000000, true);
            CreateFormatConfigIfMissing("m4a", 2000000, false);
            CreateFormatConfigIfMissing("m4b", 2000000, false);
            CreateFormatConfigIfMissing("mp3", 2000000, true);
            CreateFormatConfigIfMissing("mpc", 2000000, false);
            CreateFormatConfigIfMissing("mpp", 2000000, false);
            CreateFormatConfigIfMissing("ogg", 2000000, true);
            CreateFormatConfigIfMissing("oga", 2000000, false);
            CreateFormatConfigIfMissing("wav", 6000000, true);
            CreateFormatConfigIfMissing("wma", 2000000, false);
            CreateFormatConfigIfMissing("wv", 2000000, false);
            CreateFormatConfigIfMissing("webm", 20000000, false);

            CreateFormatConfigIfMissing("bmp", 1000000, false);
            CreateFormatConfigIfMissing("gif", 1000000, false);
            CreateFormatConfigIfMissing("jpg", 1000000, false);
            CreateFormatConfigIfMissing("pbm", 1000000, false);
            CreateFormatConfigIfMissing("pgm", 1000000, false);
            CreateFormatConfigIfMissing("ppm", 1000000, false);
            CreateFormatConfigIfMissing("pnm", 1000000, false);
            CreateFormatConfigIfMissing("pcx", 1000000, false);
            CreateFormatConfigIfMissing("png", 1000000, false);
            CreateFormatConfigIfMissing("tiff", 1000000, false);
            CreateFormatConfigIfMissing("dng", 1000000, false);
            CreateFormatConfigIfMissing("eps", 1000000, false);
            CreateFormatConfigIfMissing("heic", 1000000, false);
            CreateFormatConfigIfMissing("psd", 4000000, false);
            CreateFormatConfigIfMissing("webp", 1000000, false);

            CreateFormatConfigIfMissing("arw", 1000000, false);
            CreateFormatConfigIfMissing("cr2", 1000000, false);
            CreateFormatConfigIfMissing("nef", 1000000, false);
            CreateFormatConfigIfMissing("rw2", 1000000, false);
            CreateFormatConfigIfMissing("rwl", 1000000, false);
            CreateFormatConfigIfMissing("srw", 1000000, false);

            CreateFormatConfigIfMissing("zip", 20000000, true);
            CreateFormatConfigIfMissing("zipx", 20000000, true);
            CreateFormatConfigIfMissing("rar", 20000000, true);
            CreateFormatConfigIfMissing("tar", 20000000, true);
            CreateFormatConfigIfMissing("gz", 20000000, true);
            CreateFormatConfigIfMissing("7z", 20000000, true);

            CreateFormatConfigIfMissing("prc", 20000000, true);
            CreateFormatConfigIfMissing("mobi", 20000000, true);
            CreateFormatConfigIfMissing("azw", 20000000, true);
            CreateFormatConfigIfMissing("azw3", 20000000, true);
            CreateFormatConfigIfMissing("epub", 20000000, true);

            CreateFormatConfigIfMissing("htm", 2000000, true);
            CreateFormatConfigIfMissing("html", 2000000, true);
            CreateFormatConfigIfMissing("xhtml", 2000000, true);
        }

        /// <summary>
        /// Compares only settings that affect indexing and returns false at the first difference;
        /// UI, search-filter and AI settings are ignored. Both instances need non-null
        /// IndexBasePath and lists, as they have after Load.
        /// </summary>
        public bool IndexSettingsEquals(Settings other)
        {
            if (!IndexBasePath.Equals(other.IndexBasePath, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (!(HoursToFullReindex == other.HoursToFullReindex &&
                HoursToDeleteCheck == other.HoursToDeleteCheck &&
                PreventIndexingFilesOnTheFly == other.PreventIndexingFilesOnTheFly)) return false;
            if (!(PreventIndexingOnBattery == other.PreventIndexingOnBattery)) return false;
            // Folder and format lists are compared by equal count, then by finding each of other's
            // items in a hash set of this instance's items, so order does not matter: [A, B]
            // matches [B, A].
            if (!(FoldersToIndex.Count == other.FoldersToIndex.Count)) return false;
            // The new FolderWithSettings() here acts only as the comparer, supplying the
            // case-insensitive Equals and GetHashCode.
            var tHashFolder = new HashSet<FolderWithSettings>(FoldersToIndex, new FolderWithSettings());
            foreach (var item in other.FoldersToIndex)
            {
                if (!tHashFolder.Contains(item)) return false;
            }
            if (!(FormatConfig.Count == other.FormatConfig.Count)) return false;
            // FormatConfig likewise serves as its own comparer for this set.
            var tHashFormat = new HashSet<FormatConfig>(FormatConfig, new FormatConfig());
            foreach (var item in other.FormatConfig)
            {
                if (!tHashFormat.Contains(item)) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A folder path with extension lists to exclude and include. The class is both the value and,
    /// through an empty instance, the comparer used by IndexSettingsEquals. Equality ignores case
    /// in the folder and the extensions, and ignores the order of the extensions.
    /// </summary>
    public class FolderWithSettings : IEquatable<FolderWithSettings>, IEqualityComparer<FolderWithSettings>
    {
        public string Folder { get; set; }
        public string[] MinusExtensions { get; set; }
        public string[] PlusExtensions { get; set; }

        /// <summary>
        /// Empty arrays instead of null let the comparison and hashing code enumerate them without
        /// checks.
        /// </summary>
        public FolderWithSettings()
        {
            MinusExtensions = Array.Empty<string>();
            PlusExtensions = Array.Empty<string>();
        }

        public FolderWithSettings(string folder) : this()
        {
            Folder = folder;
        }

        /// <summary>
        /// Requires equal lengths, and then each of b's items, lowercased, must be found in a's
        /// lowercased set. For example, ["PDF", "txt"] equals ["txt", "pdf"].
        /// </summary>
        private bool StringSetEqual(string[] a, string[] b)
        {
            if (a.Length != b.Length) return false;
            var tHashSetA = new HashSet<string>(a.Select(x => x.ToLower()));
            foreach (var item in b)
            {
                if (!tHashSetA.Contains(item.ToLower())) return false;
            }
            return true;
        }

        public bool Equals(FolderWithSettings other)
        {
            if (!Folder.ToLower().Equals(other.Folder.ToLower())) return false;
            if (!StringSetEqual(MinusExtensions, other.MinusExtensions)) return false;
            if (!StringSetEqual(PlusExtensions, other.PlusExtensions)) return false;
            return true;
        }

        public bool Equals(FolderWithSettings x, FolderWithSettings y)
        {
            return x.Equals(y);
        }

        /// <summary>
        /// XOR of the lowercased hashes does not depend on order, which matches the set comparison.
        /// An empty array yields 0, and two identical items cancel each other out.
        /// </summary>
        private int HashSetOfStringArray(string[] obj)
        {
            var ret = 0;
            foreach (var item in obj)
            {
                ret = ret ^ item.ToLower().GetHashCode();
            }
            return ret;
        }

        /// <summary>
        /// Combines the lowercased folder hash with the order-independent hashes of both extension
        /// arrays.
        /// </summary>
        public int GetHashCode(FolderWithSettings obj)
        {
            return obj.Folder.ToLower().GetHashCode() ^ HashSetOfStringArray(obj.PlusExtensions) ^ HashSetOfStringArray(obj.MinusExtensions);
        }
    }

    public class PDFNavigationalSettings
    {
        public Dictionary<string, double> ZoomPerFileType { get; set; }
        public bool SelectionMode { get; set; }
    }

    public class TextNavigationalSettings
    {
        public double Zoom { get; set; }
        public bool ProportionalFont { get; set; }
    }

    public class ExcelNavigationalSettings
    {
        public double Zoom { get; set; }
    }

    public class WebNavigationalSettings
    {
        public double Zoom { get; set; }
    }

    public class SearchFilterSettings
    {
        public DateSelection FromInfo { get; set; }
        public DateSelection ToInfo { get; set; }
        public string SearchPath { get; set; }
        public string FileType { get; set; }
        public SortCriteria SortCriteria { get; set; }
        public FileSize FileSize { get; set; }
    }

    public class UpdateInfo
    {
        public string UpdateVersion { get; set; }
        public string UpdateIgnoreVersion { get; set; }
        public string UpdateURL { get; set; }
        public string UpdateWhatsNew { get; set; }
        public string UpdateSignature { get; set; }
    }

    public class LastError
    {
        public string ErrorCategory { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
