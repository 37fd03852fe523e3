/*
 * Shows one indexed document inside a WebView2 browser and highlights two sets of hits in it: the
 * main search term and a find-in-document term. SetResult loads the document from the Lucene index
 * and fills SearchResultsPerPage (index 0 for search hits, index 1 for find hits). It also
 * restores any cached AI summary and chat. UpdatePage then navigates the browser to BaseUrl plus a
 * relative page path, and CoreWebView2_WebResourceRequested answers that request from memory,
 * adding highlight markup and a script. The script posts page sizes and highlight rectangles back
 * to CoreWebView2_WebMessageReceived, which stores the scroll state that next/previous navigation
 * reads. SetTempPath must create the WebView2 environment once before any navigation, and
 * ErrorOnInit turns off every browser call when that creation fails.
 */
using ChatCmd;
using Fenvalio.HelpWindows;
using HtmlAgilityPack;
using IndexCommons;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using IndexCommons.Utils.Transcription;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Fenvalio.BasicControls;
using Fenvalio.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TextBlock = IndexCommons.Models.TextBlock;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for WebResultViewer.xaml
    /// </summary>
    public partial class WebResultViewer : UserControl
    {
        /// <summary>
        /// Zero-based index of the shown page in the ebook reading order. HTML documents always use
        /// 0.
        /// </summary>
        private int InternalCurrentPage = 0;
        /// <summary>
        /// Every assignment also pushes the one-based number to the navigation bar, so page index 2
        /// is displayed as 3.
        /// </summary>
        private int CurrentPage
        {
            get { return InternalCurrentPage; }
            set { InternalCurrentPage = value; this.Navigation.CurrentPageNumber = InternalCurrentPage + 1; }
        }
        /// <summary>
        /// Page index that UpdatePage last navigated to. Setting it to -1 forces the next
        /// UpdatePage to navigate again even when CurrentPage is unchanged, which is how new
        /// highlights get reloaded.
        /// </summary>
        private int LastCurrentPage = -1;
        /// <summary>
        /// Virtual origin for all document pages. Requests under it are served from memory in
        /// CoreWebView2_WebResourceRequested, and every other request is answered with 400.
        /// </summary>
        private string BaseUrl = "https://document.fenvalio";
        /// <summary>
        /// Wires the navigation bar buttons to this control and allocates the two-slot arrays (slot
        /// 0 search, slot 1 find). It sets tab captions and subscribes to the WebView lifecycle
        /// events. The navigation set chosen here is later replaced per document type by SetResult.
        /// </summary>
        public WebResultViewer()
        {
            Logger.Debug("WebResultViewer:WebResultViewer:Init");
            this.InitializeComponent();
            Logger.Debug("WebResultViewer:WebResultViewer:Initialized");
            this.BoundaryGrouper = new BoundaryGrouper<PositionEntry>();
            this.Navigation.NextResultClicked += Navigation_NextSearchResultClicked;
            this.Navigation.PreviousResultClicked += Navigation_PreviousSearchResultClicked;
            this.Navigation.NextFindClicked += Navigation_NextFindClicked;
            this.Navigation.PreviousFindClicked += Navigation_PreviousFindClicked;
            this.Navigation.PreviousPageClicked += Navigation_PreviousPageClicked;
            this.Navigation.NextPageClicked += Navigation_NextPageClicked;
            this.Navigation.ZoomLargerClicked += Navigation_FontLargerClicked;
            this.Navigation.ZoomSmallerClicked += Navigation_FontSmallerClicked;
            this.Navigation.FindTermChanged += Navigation_FindTermChanged;
            this.Navigation.CopySelectionClicked += Navigation_CopySelectionClicked;
            this.Navigation.PageNumberChanged += Navigation_PageNumberChanged;
            // Slot 0 always holds main search hits and slot 1 find-term hits. The same convention
            // holds for SearchResultsPerPage and for the searchTermIndex parameters below.
            this.ResultPositions = new List<Inline>[2] { new List<Inline>(), new List<Inline>() };
            this.GroupedResultPositions = new List<GroupResultTopLeft>[2] { new List<GroupResultTopLeft>(), new List<GroupResultTopLeft>() };
            this.RealPositions = new PositionEntry[2][];
            TabMetadataText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Metadata));
            TabPreviewText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Preview));
            TabSummaryText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Summary));
            TabChatText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Chat));
            Logger.Debug("WebResultViewer:WebResultViewer:WebView");
            // The browser stays hidden until a navigation completes, so a blank or stale page is
            // never shown while loading.
            this.WebView.Visibility = Visibility.Hidden;
            // Initialize the WebView
            this.WebView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            this.WebView.NavigationCompleted += WebView_NavigationCompleted;
            this.WebView.NavigationStarting += WebView_NavigationStarting;
            this.WebView.Loaded += WebView_Loaded;
            this.Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ResultNavigation | ResultNavigation.NavigationGroup.ZoomInOut | ResultNavigation.NavigationGroup.PageNumbers | ResultNavigation.NavigationGroup.FindInDocument | ResultNavigation.NavigationGroup.CopyText;
            this.Navigation.CurrentNavigationSet |= ResultNavigation.NavigationGroup.AI;
            this.Navigation.SimilaritySearchClicked += Navigation_SimilaritySearchClicked;
            this.Navigation.SummaryClicked += Navigation_SummaryClicked;
            this.Navigation.ChatClicked += Navigation_ChatClicked;
            this.TabControl.SelectionChanged += TabControl_SelectionChanged;
            Logger.Debug("WebResultViewer:WebResultViewer:Done");
        }

        /// <summary>
        /// True once a summary text has been put into the Summary tab. Navigation_SummaryClicked
        /// then offers to show it instead of generating a new one.
        /// </summary>
        public bool SummaryAvailable { get; set; } = false;

        /// <summary>
        /// Guarded by ensuredLock so that only the first of WebView_Loaded and
        /// WebView_CoreWebView2InitializationCompleted creates the WebView2 environment.
        /// </summary>
        bool alreadyEnsured = false;
        readonly object ensuredLock = new object();

        /// <summary>
        /// Set when environment creation threw. UpdatePage then shows the no-preview overlay, and
        /// zoom, scroll and copy calls are skipped.
        /// </summary>
        private bool ErrorOnInit { get; set; } = false;

        /// <summary>
        /// Pending scroll request consumed by the next web message carrying rectangles.
        /// ChooseSearchResultIndex picks slot 0 or 1, and ScrollToResult is 1 for the first hit
        /// group, -1 for the last, 0 for none.
        /// </summary>
        private int ChooseSearchResultIndex = 0;
        private int ScrollToResult = 0;
        private int CurrentPositionIndex = 0;
        /// <summary>
        /// Copies of the latest scroll offset, viewport height and page height reported by the page
        /// script. GoToNextResult and GoToPreviousResult compare hit groups against these values.
        /// </summary>
        private double CurrentYScrollOffset = 0;
        private double CurrentWindowHeight = 0;
        private double CurrentPageHeight = 0;

        /// <summary>
        /// Either this handler or the initialization-completed handler creates the environment,
        /// whichever reaches SetTempPath first. The other one only waits for the settings object.
        /// </summary>
        private async void WebView_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("WebResultViewer:WebView_Loaded:Init");
            await SetTempPath();
            Logger.Debug("WebResultViewer:WebView_Loaded:Done");
        }

        /// <summary>
        /// Selecting the chat tab raises TabControl_SelectionChanged, which activates the chat
        /// control.
        /// </summary>
        public void Navigation_ChatClicked(object sender, RoutedEventArgs? e)
        {
            TabChat.Visibility = Visibility.Visible;
            TabControl.SelectedItem = TabChat;
        }

        /// <summary>
        /// Any selection change in the tab control arrives here, but only selecting the chat tab
        /// triggers an action.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabControl.SelectedItem == TabChat)
            {
                this.Chat.SetActiveTab();
            }
        }

        public event SummaryChatEventHandler? SummaryClicked;

        /// <summary>
        /// CSS #RRGGBBAA colours handed to HtmlHighlighter. The first is for search hits and the
        /// second for find hits, and the trailing 80 makes both half transparent.
        /// </summary>
        string highlightColor = "#ffff0080"; // like yellow
        string highlightColor2 = "#26e60080"; // like green

        /// <summary>
        /// If a summary already exists, the user can choose to show it (Yes ends here) or create a
        /// new one. Otherwise, or for a new one, the StartSummary dialog is opened on the document
        /// text. On OK, the AI call runs in Task.Run, and results are marshalled back with
        /// Dispatcher.Invoke. In non-batch mode the summary tab shows a progress circle. In batch
        /// mode only a batch file name is registered.
        /// </summary>
        public void Navigation_SummaryClicked(object sender, RoutedEventArgs? e)
        {
            if (SummaryAvailable)
            {
                var result = SizeableMessageBox.Show(Properties.Resources.Resources_SummaryExists, Properties.Resources.Resources_SummaryExistsText,
                    MessageBoxButton.YesNo,
                    DefaultMessageBoxButton.Yes,
                    MessageBoxImage.Question,
                    new Dictionary<DefaultMessageBoxButton, string>()
                    {
                        { DefaultMessageBoxButton.No, Properties.Resources.Resources_CreateNewSummary },
                        { DefaultMessageBoxButton.Yes, Properties.Resources.Resources_ShowExistingSummary }
                    });
                if (result == MessageBoxResult.Yes)
                {
                    this.TabControl.SelectedItem = TabSummary;
                    return;
                }
            }
            var content = Document.GetTextContent();
            StartSummary dialog = null;
            dialog = new StartSummary(content, null);
            if (dialog.ShowDialog() == true)
            {
                if (!dialog.DoBatch)
                {
                    this.TabSummary.Visibility = Visibility.Visible;
                    this.TabControl.SelectedItem = this.TabSummary;
                    // A fresh Guid identifies this run in the summary progress circle. The start
                    // and the finish calls below both read CurrentGuid.
                    CurrentGuid = Guid.NewGuid();
                    this.SummaryProgressCircle.ClearProgressStates();
                    this.SummaryProgressCircle.Init(CurrentGuid, true);
                    this.SummaryProgressCircle.SetProgressStatusStarted(CurrentGuid);
                }
                // The dialog is read inside the task; the document and its hash are taken before
                // the task starts, so the result is stored under the keys of that document.
                var summaryDocument = Document;
                // Cache key rule: FullBinaryHash when it is not blank, otherwise the text hash
                // computed in SetResult. SetResult and BatchDone apply the same rule, so all three
                // find the same cache entry.
                var summaryHash = String.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash;
                Task.Run(() =>
                {
                    try
                    {
                        double duration = 0;
                        string result = "";

                        // get AI settings
                        var aaset = Settings.Load();
                        // Create the summary
                        var aicache = new AICache(aaset);
                        var filenameWithExtension = Path.GetFileName(summaryDocument.FullPath);

                        string? batchfilename = null;
                        // In batch mode the summarizer gets the cache file name for this document,
                        // which ties the batch result to the cache entry that BatchDone later
                        // reads.
                        if (dialog.DoBatch)
                        {
                            batchfilename = Path.GetFileName(aicache.GetFilename(AIType.Summary, filenameWithExtension,
                                summaryHash,
                                summaryDocument.FullPathHashCode));
                        }

                        // Image analysis runs only when the dialog produced images and the user
                        // chose to use them. In every other case the dialog's text is summarized.
                        if (dialog.Images != null && dialog.DoImages)
                        {
                            (duration, result) = ChatCmd.Summarize.ProcessImageDocumentAnalysis(dialog.Provider, dialog.Images, false, dialog.TargetLanguageName, batchfilename);
                        }
                        else
                        {
                            (duration, result) = ChatCmd.Summarize.ProcessDocumentAnalysis(dialog.Provider, dialog.Text, false, dialog.TargetLanguageName, batchfilename);
                        }
                                                
                        // Back on the UI thread: a direct result is always saved to the cache. It
                        // is shown only if the viewer still displays the same document object, so
                        // switching documents mid-run does not put a foreign summary into the tab.
                        Dispatcher.Invoke(() =>
                        {
                            if (!dialog.DoBatch)
                            {
                                aicache.SaveDataToCache(AIType.Summary, filenameWithExtension,
                                    summaryHash,
                                    summaryDocument.FullPathHashCode, result);
                                if (Document == summaryDocument)
                                {
                                    Summary.SetData(result);
                                    SummaryAvailable = true;
                                }
                            }
                            else
                            {
                                CurrentBatches.AddBatch(batchfilename);
                            }
                            this.SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        });
                    }
                    catch (AIException ex)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            Logger.Error(ex, "Error during AI summary generation");
                            this.Summary.SetData("Error: "+ex.Message);
                            this.SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        });
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            this.Summary.SetData("Some error occured");
                            Logger.Error(ex, "Error during summary generation");
                            this.SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        });
                    }
                });
            }
        }

        public event SimilarityEventHandler? SimilaritySearchClicked;

        /// <summary>
        /// Forwards the index document number of the shown document. Without subscribers nothing
        /// happens.
        /// </summary>
        public void Navigation_SimilaritySearchClicked(object sender, RoutedEventArgs? e)
        {
            if (SimilaritySearchClicked != null)
            {
                SimilaritySearchClicked(sender, new SimilarityEventArgs(this.DocNum));
            }
        }

        /// <summary>
        /// The first caller, decided under ensuredLock, creates the environment with a user-data
        /// folder in the temp directory, the current UI language and the extra browser argument,
        /// and then attaches it to the WebView. Every caller then polls up to 20 times, 200 ms
        /// apart (about 4 s at most), until CoreWebView2 and its Settings exist. The polling sleeps
        /// on the calling thread.
        /// </summary>
        private async Task SetTempPath()
        {
            bool doit = false;
            lock (ensuredLock)
            {
                doit = !alreadyEnsured;
                alreadyEnsured = true;
            }
            if (doit)
            {
                // The next option disables the 'phishing'-protection in WiewView2
                const string ENABLE_MSSMARTSCREENPROTECTION = "--disable-features=msSmartScreenProtection";
                // Browser cache and profile data go to a fixed folder under the user's temp path.
                // CreateDirectory does nothing when the folder already exists.
                string tempPath = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(), "FenvalioWebCache");
                System.IO.Directory.CreateDirectory(tempPath);
                try
                {
                    bool hasErrorOnInit = false;
                    ErrorOnInit = hasErrorOnInit;
                    var options = new CoreWebView2EnvironmentOptions(ENABLE_MSSMARTSCREENPROTECTION, CultureInfo.CurrentCulture.TwoLetterISOLanguageName, null, false, null);
                    // A null browser folder makes WebView2 use the installed runtime, and tempPath
                    // becomes the user-data folder.
                    var env = await CoreWebView2Environment.CreateAsync(null, tempPath, options);
                    await this.WebView.EnsureCoreWebView2Async(env);
                }
                catch (Exception ex)
                {
                    // After a failure the viewer stays uninitialized. UpdatePage then shows the
                    // label for a missing WebView runtime.
                    this.Initialized = false;
                    this.ErrorOnInit = true;
                }
            }
            if (!ErrorOnInit)
            {
                int waitCount = 0;
                while (waitCount < 20)
                {
                    if (WebView != null && WebView.CoreWebView2 != null && WebView.CoreWebView2.Settings != null)
                        break;
                    waitCount++;
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Set true by SetResult once a document is loaded. UpdatePage navigates only while it is
        /// true, and a failed navigation clears it.
        /// </summary>
        private bool Initialized { get; set; }

        /// <summary>
        /// Turns the rectangles posted by the page into GroupedResultPositions and draws the hit
        /// markers beside the scroll bar canvas.
        /// </summary>
        private BoundaryGrouper<PositionEntry> BoundaryGrouper { get; set; }

        /// <summary>
        /// A text block tagged with the search that produced it. SecondarySearchHit marks a find
        /// block whose text is also covered by a non-Blank search block.
        /// </summary>
        class TextBlockExt : TextBlock
        {
            public SearchType SearchType { get; set; }

            public bool SecondarySearchHit { get; set; }

            public TextBlockExt(string text, TextBlockType type, SearchType searchType, bool secondarySearchHit) : base(text, type)
            {
                this.SearchType = searchType;
                this.SecondarySearchHit = secondarySearchHit;
            }
        }

        public UIElement GetDisplayElement()
        {
            return this.WebView;
        }

        /// <summary>
        /// The copy action depends on the selected tab. Summary and chat copy their own selection,
        /// metadata does nothing, and the document tab runs the browser copy command and then
        /// flashes a confirmation.
        /// </summary>
        public async void Navigation_CopySelectionClicked(object sender, RoutedEventArgs? e)
        {
            if (this.TabControl.SelectedItem == this.TabSummary)
            {
                this.Summary.CopySelectedTextToClipboard();
            }
            else if (this.TabControl.SelectedItem == this.TabChat)
            {
                this.Chat.CopySelectedTextToClipboard();
            }
            else if (this.TabControl.SelectedItem == this.TabMetadata)
            {
            }
            else
            {
                await CopyToClipboard();
                ShowCopyDoneMarker();
            }
        }

        /// <summary>
        /// Applies only to ebooks. The one-based page number is clamped into 1..page count and
        /// turned into a zero-based index. With 7 pages, entering 10 gives index 6, and 0 or a
        /// negative number gives index 0.
        /// </summary>
        private void Navigation_PageNumberChanged(object sender, PageNumberEventArgs e)
        {
            if (this.EBookHandle != null)
            {
                int count = 1;
                if (e.PageNumber > 1)
                {
                    int cntPages = this.EBookHandle.ReadingOrder.Count();
                    if (e.PageNumber > cntPages)
                        count = cntPages;
                    else
                        count = e.PageNumber;
                }
                CurrentPage = count - 1;
                UpdatePage();
            }
        }

        /// <summary>
        /// Set when page navigation wraps around the book. WebView_NavigationCompleted flashes the
        /// end marker once and clears it.
        /// </summary>
        bool DoShowEndOfDocumentMarker = false;

        /// <summary>
        /// Each marker opens a short-lived EventWindow over the browser wrapper, owned by
        /// MainWindow. MainWindow is set by SetResult, so these need a loaded document.
        /// </summary>
        public void ShowEndOfDocumentMarker()
        {
            var eventWindow = new EventWindow(this.WebViewWrapper, MainWindow);
            eventWindow.Show();
            eventWindow.FlashEndOfDocumentMarker();
        }

        public void ShowCopyDoneMarker()
        {
            var eventWindow = new EventWindow(this.WebViewWrapper, MainWindow);
            eventWindow.Show();
            eventWindow.FlashCopyDoneMarker();
        }


        public void ShowNoResultsFoundMarker()
        {
            var eventWindow = new EventWindow(this.WebViewWrapper, MainWindow);
            eventWindow.Show();
            eventWindow.FlashNoResultsFoundMarker();
        }

        /// <summary>
        /// An empty term clears the find hits and reloads the page without them. Otherwise Lucene
        /// is queried for the term inside this document, the view moves to a page with find hits,
        /// and a scroll to the first find group is queued. A query that cannot be parsed shows its
        /// message and error position in the find box.
        /// </summary>
        private void Navigation_FindTermChanged(object sender, TextModifiedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Text))
            {
                SearchResultsPerPage[1].Clear();
                Navigation.SetNumSearchResults(0);
                LastCurrentPage = -1;
                UpdatePage();
            }
            else
            {
                try
                {
                    SearchResultsPerPage[1] = ParserInitialization.GetLuceneSearcher().GetSearchResultsForDocumentWithOffsets(Document, e.Text);
                    Navigation.ClearFindTextBoxError();
                    var cnt2 = SearchResultsPerPage[1].Count();
                    Navigation.SetNumSearchResults(cnt2);
                    if (cnt2 > 0)
                    {
                        // Takes the first dictionary entry, in enumeration order, whose page is at
                        // or after the current one. If none exists, it falls back to the first
                        // entry, which wraps the search to earlier pages.
                        var keymax = SearchResultsPerPage[1].Where(x => x.Key >= this.CurrentPage);
                        int newCurrentPage = 0;
                        if (keymax.Any())
                        {
                            newCurrentPage = keymax.First().Key;
                        }
                        else
                        {
                            newCurrentPage = SearchResultsPerPage[1].First().Key;
                        }
                        CurrentPage = newCurrentPage;
                        LastCurrentPage = -1;
                        // Consumed by the web message of the reloaded page, which scrolls to the
                        // first find-hit group.
                        ChooseSearchResultIndex = 1;
                        ScrollToResult = 1;
                    }
                    else
                    {
                        SearchResultsPerPage[1].Clear();
                        LastCurrentPage = -1;
                        // No page has a hit for the term, so only the no-results marker is
                        // flashed. UpdatePage below still reloads the page to drop old find
                        // highlights.
                        ShowNoResultsFoundMarker();
                    }
                }
                catch (QueryParseException ex)
                {
                    SearchResultsPerPage[1].Clear();
                    Navigation.SetFindTextBoxErrorMessage(ex.Message, ex.Position);
                    Navigation.SetNumSearchResults(0);
                    LastCurrentPage = -1;
                }
                UpdatePage();
            }
        }

        /// <summary>
        /// Find buttons always work on slot 1 and search-result buttons on slot 0.
        /// </summary>
        public void Navigation_PreviousFindClicked(object sender, RoutedEventArgs? e)
        {
            GoToPreviousResult(1);
        }

        public void Navigation_NextFindClicked(object sender, RoutedEventArgs? e)
        {
            GoToNextResult(1);
        }

        public void Navigation_NextSearchResultClicked(object sender, EventArgs e)
        {
            GoToNextResult(0);
        }

        public void Navigation_PreviousSearchResultClicked(object sender, EventArgs e)
        {
            GoToPreviousResult(0);
        }

        /// <summary>
        /// Search and Find have the same values as the slot indexes used by the two-slot arrays.
        /// </summary>
        enum SearchType
        {
            Search = 0,
            Find = 1,
            None = 2,
        }
        /// <summary>
        /// Selects which no-preview overlay ShowNoPreviewAvailable reveals: document area, metadata
        /// area, or the general one.
        /// </summary>
        enum NoPreviewType
        {
            Doc = 0,
            Meta = 1,
            All = 2
        }

        /// <summary>
        /// Identifies the current run in the progress circles. ShowPleaseWaitInfo and a started
        /// summary each replace it.
        /// </summary>
        private Guid CurrentGuid { get; set; }

        /// <summary>
        /// Both arrays describe the same text cut into blocks differently. Each step emits the
        /// shorter remaining piece, so the output boundaries are the union of both cuttings. Where
        /// the find block is not Blank it wins as Find. Example: search [abc Blank, de Black] and
        /// find [ab Blank, cde Black] give ab (Search, Blank), c (Find, not secondary) and de
        /// (Find, secondary).
        /// </summary>
        TextBlockExt[] MergeBlocks(TextBlock[] search, TextBlock[] find)
        {
            if (find == null || !find.Any())
            {
                return search.Select(x => new TextBlockExt(x.Text, x.BlockType, WebResultViewer.SearchType.Search, false)).ToArray();
            }
            else
            {
                List<TextBlockExt> result = new List<TextBlockExt>();
                int indexSearch = 0, indexFind = 0;
                int searchOffset = 0, findOffset = 0;
                while (indexSearch < search.Length || indexFind < find.Length)
                {
                    if (indexSearch < search.Length && indexFind < find.Length)
                    {
                        var findType = find[indexFind].BlockType;
                        var searchType = search[indexSearch].BlockType;
                        string txt = "";
                        int length = 0;
                        // When both remainders have equal length, the text is taken from the
                        // search side. Both sides are expected to hold the same characters.
                        if (search[indexSearch].Text.Length - searchOffset <= find[indexFind].Text.Length - findOffset)
                        {
                            length = search[indexSearch].Text.Length - searchOffset;
                            txt = search[indexSearch].Text.Substring(searchOffset);
                        }
                        else
                        {
                            length = find[indexFind].Text.Length - findOffset;
                            txt = find[indexFind].Text.Substring(findOffset);
                        }
                        // A non-Blank find piece is marked as a secondary hit whenever the search
                        // block at the same place is non-Blank too.
                        if (findType != TextBlockType.Blank)
                        {
                            result.Add(new TextBlockExt(txt, findType, WebResultViewer.SearchType.Find, searchType != TextBlockType.Blank));
                        }
                        else
                        {
                            result.Add(new TextBlockExt(txt, searchType, WebResultViewer.SearchType.Search, false));
                        }
                        searchOffset += length;
                        findOffset += length;
                        if (searchOffset >= search[indexSearch].Text.Length)
                        {
                            searchOffset = 0;
                            indexSearch++;
                        }
                        if (findOffset >= find[indexFind].Text.Length)
                        {
                            findOffset = 0;
                            indexFind++;
                        }
                    }
                    else if (indexSearch < search.Length)
                    {
                        result.Add(new TextBlockExt(search[indexSearch].Text.Substring(searchOffset), search[indexSearch].BlockType, WebResultViewer.SearchType.Search, false));
                        searchOffset = 0;
                        indexSearch++;
                    }
                    else
                    {
                        result.Add(new TextBlockExt(find[indexFind].Text.Substring(findOffset), find[indexFind].BlockType, WebResultViewer.SearchType.Find, false));
                        findOffset = 0;
                        indexFind++;
                    }
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Set by the private SetResult overload from the blocks it was given.
        /// </summary>
        private string? OriginalText { get; set; }
        private TextBlock[]? OriginalTextBlocks { get; set; }
        private string? Filename { get; set; }

        /// <summary>
        /// Hides the general no-preview overlay and clears the find box before another document is
        /// shown.
        /// </summary>
        public void InitDocument()
        {
            this.NoPreviewAvailable.Visibility = System.Windows.Visibility.Hidden;
            this.Navigation.ClearFindTextBox();
        }

        public void SetBoxAndFontSize(double boxSize, double fontSize)
        {
            this.Navigation.SetBoxAndFontSize(boxSize, fontSize, false);
            this.Chat.SetFontSize(boxSize, fontSize);
        }

        /// <summary>
        /// Runs through the dispatcher so it can be called from any thread.
        /// </summary>
        public void ShowNoPreviewAvailable()
        {
            Dispatcher.Invoke(() =>
            {
                this.NoPreviewAvailable.Visibility = System.Windows.Visibility.Visible;
            });
        }

        /// <summary>
        /// Two dictionaries, search hits in slot 0 and find hits in slot 1. Each is keyed by
        /// zero-based page index, with the hit offsets that HtmlHighlighter marks on that page as
        /// values.
        /// </summary>
        Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>[] SearchResultsPerPage { get; set; }


        /// <summary>
        /// SetResult sets either EBookHandle (non-HTML files) or BaseHTMLPath with RelativeHTMLName
        /// (HTML files), and clears the other pair first.
        /// </summary>
        IndexCommons.Utils.EAllBook? EBookHandle { get; set; }
        string BaseHTMLPath { get; set; }
        string RelativeHTMLName { get; set; }
        private Window MainWindow { get; set; }

        /// <summary>
        /// With AI enabled, the model is chosen from the token count of the document text and
        /// handed to the chat. This overload gives no save callback. With AI off, the chat input
        /// panel is hidden.
        /// </summary>
        public void SetNewChatModel(Settings aaset)
        {
            if (aaset.AISettings.UseAI)
            {
                (ModelInformation modelInformation, string modelShort) = aaset.AISettings.GetModelInformation(PromptInfo.CountTokens(this.Document.GetTextContent()));
                this.Chat.SetModel(modelInformation.CreateModel(aaset.AISettings),
                    aaset.AISettings.UseAI);
            }
            else
            {
                
                this.Chat.ShowHideChatInputPanel(aaset.AISettings.UseAI);
            }
        }

        /// <summary>
        /// Resets per-document state and shows the progress circle. A Render-priority dispatcher
        /// callback then loads the document, opens it as HTML or ebook, collects search hits and
        /// looks up cached AI results. A nested callback sets the start page, navigates, fills
        /// metadata and tabs, and chooses the tab to show. An error anywhere in loading shows the
        /// general no-preview overlay.
        /// </summary>
        public void SetResult(IndexType type, string documentid, string currentSearchTerm, int? docNum, Window mainWindow)
        {
            this.MainWindow = mainWindow;
            this.WebView.Visibility = System.Windows.Visibility.Hidden;
            this.SummaryAvailable = false;
            DoShowEndOfDocumentMarker = false;

            ShowPleaseWaitInfo();
            LastCurrentPage = -1;
            Initialized = false;
            Dispatcher.Invoke(() =>
            {
                try
                {
                    var aaset = Settings.Load();
                    var lsn = ParserInitialization.GetLuceneSearcher(aaset);
                    var document = lsn.GetDocumentByIndexAndId(type, documentid);
                    this.DocNum = document.DocNum;
                    this.Document = document;
                    // The stored page contents are split on a fixed marker and rejoined with
                    // single spaces before hashing. The hash is the cache key for documents
                    // without a FullBinaryHash.
                    var joined = string.Join(" ", this.Document.PageContents.Split(" FF6CB882BEF74F61BC5D358CDE08455E "));
                    this.DocumentAlternateHash = IndexCommons.Utils.Hasher.Hash(joined);
                    BaseHTMLPath = null;
                    EBookHandle = null;
                    RelativeHTMLName = null;
                    string extension = Path.GetExtension(document.FullPath);
                    // Any extension containing htm (such as .htm, .html, .xhtml) is served as a
                    // single file from its folder, without page numbers. Every other file is read
                    // through CompressedFileReader and parsed as an ebook.
                    if (extension.ToLower().Contains("htm"))
                    {
                        BaseHTMLPath = Path.GetDirectoryName(document.FullPath);
                        RelativeHTMLName = Path.GetFileName(document.FullPath);
                        Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ResultNavigation | ResultNavigation.NavigationGroup.ZoomInOut | ResultNavigation.NavigationGroup.FindInDocument | ResultNavigation.NavigationGroup.CopyText | ResultNavigation.NavigationGroup.AI;
                    }
                    else
                    {
                        try
                        {
                            // The previous document stream is released first. Errors while
                            // disposing it are ignored so they cannot block the new document.
                            if (CurrentStreamCascade != null)
                                CurrentStreamCascade.Dispose();
                        }
                        catch
                        {
                        }
                        CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(document.FullPath);
                        // The whole file is read into memory, and the ebook is parsed from a
                        // MemoryStream that is disposed right after loading.
                        byte[] docbuff = CurrentStreamCascade.GetFileContent();
                        using (var ins = new MemoryStream(docbuff))
                        {
                            EBookHandle = EBookLoader.LoadEBook(ins);
                        }
                        Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ResultNavigation | ResultNavigation.NavigationGroup.ZoomInOut | ResultNavigation.NavigationGroup.PageNumbers | ResultNavigation.NavigationGroup.FindInDocument | ResultNavigation.NavigationGroup.CopyText | ResultNavigation.NavigationGroup.AI;
                    }
                    SearchResultsPerPage = new Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>[2];
                    // Hits of the current search term in this document. docNum is passed on to the
                    // searcher.
                    this.SearchResultsPerPage[0] = lsn.GetSearchResultsForDocumentWithOffsets(document, currentSearchTerm, docNum);
                    // A new document starts without find hits.
                    this.SearchResultsPerPage[1] = new Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>();

                    var aicache = new AICache(aaset);
                    string filenameWithExtension = Path.GetFileName(this.Document.FullPath);

                    // A non-null file name means the cache holds an entry for this document. Only
                    // then are the summary and chat tabs set up below.
                    var (summarytext, summaryfilename) =
                       aicache.GetDataFromCache<string>(AIType.Summary, String.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);

                    var (chatHistory, chatfilename) =
                        aicache.GetDataFromCache<ChatHistory>(AIType.Chat, String.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);

                    string chatfn = aicache.GetFilename(AIType.Chat, filenameWithExtension,
                        String.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash,
                            Document.FullPathHashCode);
                    // The chat calls this after changes, and each call writes the whole history to
                    // the chat cache file of this document.
                    Action<ChatHistory> saveChat = (x) => aicache.SaveDataToCache(chatfn, x);

                    // Restores the stored zoom factor through the NavigationalSettings setter.
                    NavigationalSettings = aaset.WebNavigationalSettings;
                    Dispatcher.Invoke(() =>
                    {
                        // Starts at the lowest page with search hits, or page 0 when there are
                        // none. The first search-hit group is scrolled to when that page reports
                        // its rectangles.
                        CurrentPage = SearchResultsPerPage[0].Any() ? SearchResultsPerPage[0].Keys.Min() : 0;
                        ChooseSearchResultIndex = 0;
                        ScrollToResult = 1; // First findings
                        // Set before UpdatePage, because UpdatePage only navigates while
                        // Initialized is true.
                        this.Initialized = true;
                        try
                        {
                            UpdatePage();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "WebResultViewer:SetResult4");
                            ShowNoPreviewAvailable(NoPreviewType.Doc);
                        }
                        if (ErrorOnInit)
                        {
                            ShowNoPreviewAvailable(NoPreviewType.Doc, true);
                        }
                        this.ProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        this.ResultTitle.SetFilename(document.FullPath);
                        try
                        {
                            this.Metadata.SetMetadata(lsn, document.Metadata, currentSearchTerm, docNum);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "WebResultViewer:SetResult5");
                            ShowNoPreviewAvailable(NoPreviewType.Meta);
                        }
                        // The metadata tab appears only when there is metadata. Each tab header is
                        // coloured yellow when its content holds search hits.
                        TabMetadata.Visibility = (Metadata.MetadataSet != null && Metadata.MetadataSet.Any()) ? Visibility.Visible : Visibility.Hidden;
                        TabMetadataColor.Background = Metadata.HasSearchResults ? Brushes.Yellow : Brushes.Transparent;
                        TabPreviewColor.Background = (SearchResultsPerPage[0].Any()) ? Brushes.Yellow : Brushes.Transparent;
                        // The summary tab stays hidden unless a cached summary exists.
                        this.TabSummary.Visibility = Visibility.Hidden;
                        if (summaryfilename != null)
                        {
                            SetupSummaryTab(summarytext);
                        }

                        this.Chat.SetDocument(this.Document.GetTextContent());
                        if (aaset.AISettings.UseAI)
                        {
                            // Configure the chat model
                            (ModelInformation modelInformation, string modelShort) = aaset.AISettings.GetModelInformation(
                                PromptInfo.CountTokens(this.Document.GetTextContent()));
                            this.Chat.SetModel(modelInformation.CreateModel(aaset.AISettings), saveChat,
                                aaset.AISettings.UseAI);
                        }
                        else
                        {
                            this.Chat.ShowHideChatInputPanel(aaset.AISettings.UseAI);
                        }

                        if (chatfilename != null)
                        {
                            SetupChatTab(chatHistory);
                        }

                        // The document tab is chosen unless metadata exists, the preview has no
                        // hits, and no docNum was given. In that case the metadata tab is chosen
                        // only if the metadata itself has hits. Example: metadata present, no
                        // preview hits, docNum null and metadata hits gives the metadata tab.
                        if (!(this.Metadata.MetadataSet != null && this.Metadata.MetadataSet.Any() &&
                            !this.SearchResultsPerPage[0].Any()) || docNum.HasValue)
                            this.TabControl.SelectedItem = this.TabDocuments;
                        else if (this.Metadata.HasSearchResults)
                        {
                            this.TabControl.SelectedItem = this.TabMetadata;
                        }
                        else
                            this.TabControl.SelectedItem = this.TabDocuments;
                    }, System.Windows.Threading.DispatcherPriority.Render);
                    this.Navigation.SetUpAINavigation(aaset);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "WebResultViewer:SetResult1");
                    this.ShowNoPreviewAvailable();
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Index document number of the shown document, sent with similarity search requests.
        /// </summary>
        int DocNum { get; set; }

        private void SetupSummaryTab(string? summarytext)
        {
            this.TabSummary.Visibility = Visibility.Visible;
            this.Summary.SetData(summarytext);
            SummaryAvailable = true;
        }

        private void SetupChatTab(ChatHistory? chat)
        {
            this.TabChat.Visibility = Visibility.Visible;
            this.Chat.SetChatHistory(chat);
        }

        /// <summary>
        /// Hides the browser and shows the overlay for the given area. packageNotFound replaces the
        /// document label with the missing-WebView text.
        /// </summary>
        void ShowNoPreviewAvailable(NoPreviewType type, bool packageNotFound = false)
        {
            Dispatcher.Invoke(() =>
            {
                this.WebView.Visibility = System.Windows.Visibility.Hidden;

                if (type == NoPreviewType.Doc)
                {
                    this.NoPreviewAvailableDoc.Visibility = System.Windows.Visibility.Visible;
                    if (packageNotFound)
                    {
                        NoPreviewAvailableDoc.SetDifferentLabel(Fenvalio.Properties.Resources.Resources_NoWebViewInstalled);
                    }
                }
                else if (type == NoPreviewType.Meta)
                {
                    this.NoPreviewAvailableMeta.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.NoPreviewAvailable.Visibility = System.Windows.Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// For ebooks it navigates only when CurrentPage differs from LastCurrentPage. For HTML
        /// documents it navigates on every call, reloading the file so changed highlights appear. A
        /// failed environment always shows the missing-WebView overlay, and any exception disables
        /// the viewer and shows the document overlay.
        /// </summary>
        public void UpdatePage()
        {
            try
            {
                if (Initialized && !ErrorOnInit)
                {
                    if (this.EBookHandle != null)
                    {
                        if (LastCurrentPage != CurrentPage)
                        {
                            // Skip(...).First() throws when the index is past the end of the
                            // reading order, and the catch below handles that.
                            string relativeLocation = this.EBookHandle.ReadingOrder.Skip(CurrentPage).First().FilePathInEpubArchive;
                            WebView.CoreWebView2.Navigate(BaseUrl + "/" + relativeLocation);
                            LastCurrentPage = CurrentPage;
                        }
                    }
                    else if (BaseHTMLPath != null)
                    {
                        WebView.CoreWebView2.Navigate(BaseUrl + "/" + RelativeHTMLName);
                    }
                }
                if (ErrorOnInit)
                {
                    ShowNoPreviewAvailable(NoPreviewType.Doc, true);
                }
            }
            catch (Exception ex)
            {
                this.Initialized = false;
                Logger.Error(ex, "WebResultViewer:UpdatePage");
                ShowNoPreviewAvailable(NoPreviewType.Doc);
            }
        }

        /// <summary>
        /// Builds a FlowDocument paragraph from the merged blocks. Search Black runs are yellow and
        /// find Black runs light green, and a find run that overlaps a search hit is recorded in
        /// both ResultPositions lists. The work is queued from a worker task onto the dispatcher.
        /// Afterwards it flashes the no-results marker when the find blocks contain no Black block.
        /// </summary>
        private void SetResult(string filename, TextBlock[] textBlocks, TextBlock[]? textBlocksFind = null, int indexShowFirst = 0)
        {
            Filename = filename;
            this.ResultTitle.SetFilename(filename);
            OriginalText = string.Join("", textBlocks.Select(x => x.Text));
            OriginalTextBlocks = textBlocks;

            Task.Run(() =>
            {
                // The empty Render-priority invoke makes the worker wait until the dispatcher has
                // handled queued work at that priority, so the progress circle can draw before the
                // heavy part runs.
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        this.ResultPositions[0].Clear();
                        this.ResultPositions[1].Clear();
                        var temp = MergeBlocks(textBlocks, textBlocksFind);

                        FlowDocument doc = new FlowDocument();
                        Paragraph paragraph = new Paragraph();
                        foreach (var item in temp)
                        {
                            Run run = new Run(item.Text);
                            if (item.BlockType == TextBlockType.Black)
                            {
                                if (item.SearchType == WebResultViewer.SearchType.Find)
                                {
                                    ResultPositions[1].Add(run);
                                    if (item.SecondarySearchHit)
                                    {
                                        ResultPositions[0].Add(run);
                                    }
                                    run.Background = Brushes.LightGreen;
                                }
                                else
                                {
                                    ResultPositions[0].Add(run);
                                    run.Background = Brushes.Yellow;
                                }
                            }
                            paragraph.Inlines.Add(run);
                        }
                        doc.Blocks.Add(paragraph);
                        BoundaryGrouper.InitMarkerPositions();
                        if (GroupedResultPositions[indexShowFirst].Count > 0)
                        {
                            CurrentPositionIndex = 0;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error(ex, "WebResultViewer:SetResult3");
                        ShowNoPreviewAvailable();
                    }
                    this.ProgressCircle.SetProgressStatusFinished(CurrentGuid);

                    if (textBlocksFind != null)
                    {
                        if (!textBlocksFind.Any(x => x.BlockType == TextBlockType.Black))
                        {
                            Dispatcher.Invoke(() =>
                            {
                                ShowNoResultsFoundMarker();
                            }, System.Windows.Threading.DispatcherPriority.Render);
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Render);
            });
        }

        /// <summary>
        /// Starts a fresh progress run and makes the control visible. The empty Render-priority
        /// invoke lets that paint before SetResult does its loading work on the UI thread.
        /// </summary>
        private void ShowPleaseWaitInfo()
        {
            CurrentGuid = Guid.NewGuid();
            this.ProgressCircle.ClearProgressStates();
            this.ProgressCircle.Init(CurrentGuid, true);
            this.ProgressCircle.SetProgressStatusStarted(CurrentGuid);
            this.Visibility = Visibility.Visible;
            Dispatcher.Invoke(() =>
            {
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        IndexedTextInformation Document { get; set; }
        /// <summary>
        /// Hash of the joined page text computed in SetResult. It is the cache key whenever
        /// FullBinaryHash is blank.
        /// </summary>
        string DocumentAlternateHash { get; set; }

        /// <summary>
        /// Script appended to every served HTML page. sizes() reports viewport, page and scroll
        /// metrics, with the page width capped by the right edge of the body's children.
        /// GetAllBoundingRectangles returns page-relative rectangles (viewport rectangle plus
        /// scroll offset) for the class names that HtmlHighlighter is given. Load and resize post
        /// sizes plus both rectangle lists. Scroll events and a one-second timer post sizes only,
        /// so the host regroups hits rarely but tracks the scroll position continuously.
        /// </summary>
        const string JSCode = @"
                function sizes() {
                    const contentWidth = [...document.body.children].reduce( 
                    (a, el) => Math.max(a, el.getBoundingClientRect().right), 0) 
                    - document.body.getBoundingClientRect().x;

                    return {
                        windowWidth:  window.innerWidth,
                        windowHeight: window.innerHeight,
                        pageWidth:    Math.min(document.body.scrollWidth, contentWidth),
                        pageHeight:   document.body.scrollHeight,
                        pageXOffset:  window.pageXOffset,
                        pageYOffset:  window.pageYOffset
                    };
                }

            function GetAllBoundingRectangles(classname) { 
                var searchresults = document.getElementsByClassName(classname);
                var pyo = window.pageYOffset;
                var pxo = window.pageXOffset;
                var boundingrects = [];
                Array.from(searchresults).forEach((el) => {
                    var br = el.getBoundingClientRect();
                    var m = {left:br.left+pxo, top:br.top+pyo, right:br.right+pxo, bottom:br.bottom+pyo};
                    boundingrects.push(m);
                });
                return boundingrects;
            } 
            
            function SendSizeInformation()
            {
                let all = { sizes: sizes(), boundaries: [GetAllBoundingRectangles('searchresult'), GetAllBoundingRectangles('findresult')] };
                chrome.webview.postMessage(all);
            }

            function SendOnlySizeInformation()
            {
                let all = { sizes: sizes() };
                chrome.webview.postMessage(all);
            }

            window.addEventListener('load', function(even) { SendSizeInformation(); }, true);
            window.addEventListener('resize', function(even) { SendSizeInformation(); }, true);
            window.addEventListener('scroll', function(even) { SendOnlySizeInformation(); }, true);
            setInterval(SendOnlySizeInformation, 1000);
";

        /// <summary>
        /// The getter returns a new settings object carrying only the current zoom. The setter
        /// stores the zoom and applies it at once when the browser is usable.
        /// </summary>
        public WebNavigationalSettings NavigationalSettings
        {
            get
            {
                return new WebNavigationalSettings() { Zoom = ZoomFactor };
            }
            set
            {
                ZoomFactor = value.Zoom;
                if (WebView != null && !ErrorOnInit)
                {
                    WebView.ZoomFactor = ZoomFactor;
                }
            }
        }

        /// <summary>
        /// Zoom changes by the constant step only while the result stays inside the 0.5 to 4.0
        /// range. The check is on the new value, so a step that would leave the range is refused.
        /// </summary>
        public void Navigation_FontSmallerClicked(object sender, EventArgs e)
        {
            if (ZoomFactor / Helper.Constants.ZoomFactor > 0.5)
            {
                ZoomFactor /= Helper.Constants.ZoomFactor;
                if (WebView != null && !ErrorOnInit)
                {
                    WebView.ZoomFactor = ZoomFactor;
                }
            }
        }

        public void Navigation_FontLargerClicked(object sender, EventArgs e)
        {
            if (ZoomFactor * Helper.Constants.ZoomFactor < 4.0)
            {
                ZoomFactor *= Helper.Constants.ZoomFactor;
                if (WebView != null && !ErrorOnInit)
                {
                    WebView.ZoomFactor = ZoomFactor;
                }
            }
        }

        /// <summary>
        /// Page stepping wraps around the book. With 5 pages, previous from index 0 gives 4 and
        /// next from 4 gives 0, and both wraps flag the end-of-document marker for the coming
        /// navigation.
        /// </summary>
        public void Navigation_PreviousPageClicked(object sender, RoutedEventArgs? e)
        {
            if (this.EBookHandle != null)
            {
                int cntPages = this.EBookHandle.ReadingOrder.Count();
                CurrentPage = (CurrentPage - 1 + cntPages) % cntPages;
                if (CurrentPage == cntPages - 1)
                    DoShowEndOfDocumentMarker = true;
                UpdatePage();
            }
        }

        public void Navigation_NextPageClicked(object sender, RoutedEventArgs? e)
        {
            if (this.EBookHandle != null)
            {
                int cntPages = this.EBookHandle.ReadingOrder.Count();
                CurrentPage = (CurrentPage + 1) % cntPages;
                if (CurrentPage == 0)
                    DoShowEndOfDocumentMarker = true;
                UpdatePage();
            }
        }

        /// <summary>
        /// Candidates are hit groups lying below the current scroll offset. A group's top counts at
        /// most as the scroll limit (page height minus window height), minus 2 pixels. Example:
        /// page 3000 and window 1000 give limit 2000. At offset 500, a group at top 900 counts (898
        /// &gt; 500). At offset 2000 a group at top 2500 does not (1998 &lt; 2000), so the next
        /// page with hits is loaded, or the first page with the end marker shown.
        /// </summary>
        private async Task GoToNextResult(int searchTermIndex)
        {
            double max = CurrentPageHeight - CurrentWindowHeight;
            double toffset = CurrentYScrollOffset;
            var below = GroupedResultPositions[searchTermIndex].Where(x => Math.Min(max - 2, x.Top - 2) > toffset);
            if (below != null && below.Any())
            {
                var next = below.First();
                await ScrollTo(Math.Max(0, next.Left), Math.Max(0, next.Top));
            }
            else
            {
                // Later pages are tried in ascending order. ScrollToResult 1 makes the new page
                // scroll to its first group when it reports rectangles.
                var laterPages = SearchResultsPerPage[searchTermIndex]?.Keys.Where(x => x > CurrentPage).OrderBy(x => x);
                if (laterPages != null && laterPages.Any())
                {
                    CurrentPage = laterPages.FirstOrDefault();
                    ChooseSearchResultIndex = searchTermIndex;
                    ScrollToResult = 1;
                    LastCurrentPage = -1;
                    UpdatePage();
                }
                else
                {
                    // With no hits at all there is no target page, so the view stays where it is.
                    int? firstPage = !SearchResultsPerPage[searchTermIndex].Any() ? null : SearchResultsPerPage[searchTermIndex]?.Keys.Min();
                    if (firstPage.HasValue)
                    {
                        CurrentPage = firstPage.Value;
                        ChooseSearchResultIndex = searchTermIndex;
                        ScrollToResult = 1;
                        LastCurrentPage = -1;
                        ShowEndOfDocumentMarker();
                        UpdatePage();
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are groups whose top lies more than 2 pixels above the scroll offset, and the
        /// last one is chosen. Example: offset 800 with group tops 100, 500, 900 scrolls to 500. At
        /// offset 0, or with no such group, the nearest earlier page with hits is opened and
        /// scrolled to its last group, or the search wraps to the last page with the end marker.
        /// </summary>
        private async Task GoToPreviousResult(int searchTermIndex)
        {
            double toffset = CurrentYScrollOffset;
            var above = GroupedResultPositions[searchTermIndex].Where(x => x.Top + 2 < toffset);
            if (above != null && above.Any() && CurrentYScrollOffset > 0)
            {
                var previous = above.Last();
                await ScrollTo(Math.Max(0, previous.Left), Math.Max(0, previous.Top));
            }
            else
            {
                var earlierPages = SearchResultsPerPage[searchTermIndex]?.Keys.Where(x => x < CurrentPage).OrderByDescending(x => x);
                if (earlierPages != null && earlierPages.Any())
                {
                    CurrentPage = earlierPages.FirstOrDefault();
                    ChooseSearchResultIndex = searchTermIndex;
                    ScrollToResult = -1;
                    LastCurrentPage = -1;
                    UpdatePage();
                }
                else
                {
                    int? lastPage = !SearchResultsPerPage[searchTermIndex].Any() ? null : SearchResultsPerPage[searchTermIndex]?.Keys.Max();
                    if (lastPage.HasValue)
                    {
                        CurrentPage = lastPage.Value;
                        ChooseSearchResultIndex = searchTermIndex;
                        ScrollToResult = -1;
                        LastCurrentPage = -1;
                        ShowEndOfDocumentMarker();
                        UpdatePage();
                    }
                }
            }
        }

        /// <summary>
        /// ResultPositions holds runs from the private SetResult overload. GroupedResultPositions
        /// holds the hit groups that BoundaryGrouper builds from the page's rectangles, one list
        /// per slot, and the result navigation reads them.
        /// </summary>
        private List<Inline>[] ResultPositions { get; set; }
        private List<GroupResultTopLeft>[] GroupedResultPositions { get; set; }
        private PositionEntry[][] RealPositions { get; set; }

        /// <summary>
        /// Stream of the last opened file. It is disposed before another file is opened through
        /// CompressedFileReader.
        /// </summary>
        private StreamCascade? CurrentStreamCascade { get; set; }

        /// <summary>
        /// Pairs an inline with its vertical position so BoundaryGrouper can work on it through
        /// IVerticalPosition.
        /// </summary>
        class PositionEntry : IVerticalPosition
        {
            public Inline Position { get; set; }

            public double VerticalPosition { get; set; }

            public PositionEntry()
            {
            }
        }

        /// <summary>
        /// Zoom factor kept by this control and applied to the browser by the zoom handlers and
        /// NavigationalSettings.
        /// </summary>
        double ZoomFactor = 1.0;

        
        /// <summary>
        /// Wraps the buffer in a stream and answers the request with 200 OK and the given
        /// Content-Type header.
        /// </summary>
        private CoreWebView2WebResourceResponse CreateResponse(byte[] buffer, string contentType)
        {
            var stream = new ManagedStream(buffer);
            CoreWebView2WebResourceResponse response = WebView.CoreWebView2.Environment.CreateWebResourceResponse(stream,
                200, "OK", "Content-Type: " + contentType);
            return response; ;
        }

        

        /// <summary>
        /// Finds the reading-order entry whose path matches case-insensitively and returns its
        /// index. An unknown path, or a document that is not an ebook, gives page 0.
        /// </summary>
        private int DetectPageNumber(string filePath)
        {
            if (EBookHandle != null)
            {
                var index = EBookHandle.ReadingOrder.FirstOrDefault(x => x.FilePathInEpubArchive.Equals(filePath, StringComparison.InvariantCultureIgnoreCase));
                if (index == null)
                {
                    return 0;
                }
                else
                {
                    return EBookHandle.ReadingOrder.IndexOf(index);
                }
            }
            else
                return 0;
        }


        /// <summary>
        /// Either hash matching the shown document, case-insensitively, is enough. The summary is
        /// then read from the cache with the same key rule as elsewhere, and the summary tab is
        /// shown when an entry exists.
        /// </summary>
        public void BatchDone(string hash1, string hash2)
        {
            if (hash1.Equals(String.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, StringComparison.InvariantCultureIgnoreCase) ||
                hash2.Equals(Document.FullPathHashCode, StringComparison.InvariantCultureIgnoreCase))
            {
                var aaset = Settings.Load();
                var aicache = new AICache(aaset);
                var (summarytext, summaryfilename) =
                   aicache.GetDataFromCache<string>(AIType.Summary, String.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);

                if (summaryfilename != null)
                {
                    SetupSummaryTab(summarytext);
                }
            }
        }
        /// <summary>
        /// Every request passes here because of the catch-all filter. Requests under BaseUrl have
        /// the prefix and leading slashes removed and are URL-decoded. Ebook files come from the
        /// parsed book: HTML pages get highlights, the script and corrected anchors, and binary
        /// files are returned as stored. HTML documents are read from their folder, and only the
        /// main file gets highlights. Any request that is not answered gets 400.
        /// </summary>
        void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.Request.Uri.StartsWith(BaseUrl, StringComparison.InvariantCultureIgnoreCase))
            {
                string restUri = e.Request.Uri.Substring(BaseUrl.Length).TrimStart('/');
                restUri = WebUtility.UrlDecode(restUri);
                string extension = Path.GetExtension(restUri).ToLower();
                string contentType = "text/html";
                if (EBookHandle != null)
                {
                    // SingleOrDefault throws if two entries match the path case-insensitively.
                    // Either match, a content file or a reading-order entry, is enough to serve
                    // the request.
                    var item = EBookHandle.EpubBook?.Content?.AllFiles?.Local?.SingleOrDefault(x => x.FilePath.Equals(restUri, StringComparison.InvariantCultureIgnoreCase));
                    var item2 = EBookHandle.ReadingOrder.SingleOrDefault(x => x.FilePathInEpubArchive.Equals(restUri, StringComparison.InvariantCultureIgnoreCase));
                    if (item != null || item2 != null)
                    {
                        byte[]? buffer = null;
                        if (item is VersOne.Epub.EpubLocalTextContentFile || item2 != null)
                        {
                            string? content = item2?.Content;
                            if (content == null)
                                content = (item as VersOne.Epub.EpubLocalTextContentFile).Content;
                            if (extension.Contains("htm", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Following a link inside the book updates CurrentPage, and with
                                // it the page number shown. The highlights chosen below are the
                                // ones for that page.
                                this.CurrentPage = DetectPageNumber(item2?.FilePathInEpubArchive ?? item.FilePath);
                                if (SearchResultsPerPage[0].ContainsKey(CurrentPage))
                                {
                                    content = HtmlHighlighter.MarkSearchResults(content, SearchResultsPerPage[0][CurrentPage], highlightColor, "searchresult");
                                }
                                if (SearchResultsPerPage[1].ContainsKey(CurrentPage))
                                {
                                    content = HtmlHighlighter.MarkSearchResults(content, SearchResultsPerPage[1][CurrentPage], highlightColor2, "findresult");
                                }
                                content = AddJavascriptCodeAndCorrectAnchors(content, EBookHandle.AnchorToFilename);
                            }
                            // U+FEFF and U+FFFE characters are dropped before UTF-8 encoding, so
                            // no byte-order marks end up inside the body, whose added meta tag
                            // declares utf-8.
                            buffer = Encoding.UTF8.GetBytes(content.Where(x => x != 0xFFFE && x != 0xfeff).ToArray());
                        }
                        else if (item is VersOne.Epub.EpubLocalByteContentFile)
                        {
                            buffer = (item as VersOne.Epub.EpubLocalByteContentFile).Content;
                        }
                        if (buffer != null)
                        {
                            var responseX = CreateResponse(buffer, contentType);
                            e.Response = responseX;
                            return;
                        }
                    }
                }
                else if (BaseHTMLPath != null)
                {
                    byte[] documentInMemory = null;
                    if (extension.Contains("htm"))
                    {
                        // An HTML document has a single page, so its hits are stored under index
                        // 0.
                        this.CurrentPage = 0;
                        try
                        {
                            try
                            {
                                if (CurrentStreamCascade != null)
                                    CurrentStreamCascade.Dispose();
                            }
                            catch
                            {
                            }
                            // GetPathInBaseFolder throws for paths outside the document folder.
                            // For HTML requests that failure, like a read failure, yields a page
                            // holding a single space.
                            CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(GetPathInBaseFolder(restUri));
                            documentInMemory = CurrentStreamCascade.GetFileContent();
                        }
                        catch
                        {
                            documentInMemory = Encoding.UTF8.GetBytes(" ");
                        }
                        string? content = TextFileParser.ConvertTextFile(documentInMemory);

                        // Hit offsets refer only to the main document file, so linked HTML files
                        // are served without highlights.
                        if (restUri == RelativeHTMLName)
                        {
                            if (SearchResultsPerPage[0].ContainsKey(CurrentPage))
                            {
                                content = HtmlHighlighter.MarkSearchResults(content, SearchResultsPerPage[0][CurrentPage], highlightColor, "searchresult");
                            }
                            if (SearchResultsPerPage[1].ContainsKey(CurrentPage))
                            {
                                content = HtmlHighlighter.MarkSearchResults(content, SearchResultsPerPage[1][CurrentPage], highlightColor2, "findresult");
                            }
                        }
                        content = AddJavascriptCodeAndCorrectAnchors(content, new Dictionary<string, string>());
                        documentInMemory = Encoding.UTF8.GetBytes(content.Where(x => x != 0xFFFE && x != 0xfeff).ToArray());
                    }
                    else
                    {
                        try
                        {
                            try
                            {
                                if (CurrentStreamCascade != null)
                                    CurrentStreamCascade.Dispose();
                            }
                            catch
                            {
                            }
                            CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(GetPathInBaseFolder(restUri));
                            documentInMemory = CurrentStreamCascade.GetFileContent();
                        }
                        catch
                        {
                            // Non-HTML resources that cannot be read, or lie outside the folder,
                            // get 404.
                            e.Response = WebView.CoreWebView2.Environment.CreateWebResourceResponse(null, 404, "Resource Not Found", "Content-Type: text/html");

                            return;
                        }
                    }
                    if (documentInMemory != null)
                    {
                        var responseX = CreateResponse(documentInMemory, contentType);
                        e.Response = responseX;
                        return;
                    }
                }
            }
            e.Response = WebView.CoreWebView2.Environment.CreateWebResourceResponse(null, 400, "Bad Request", "Content-Type: text/html");
        }

        /// <summary>
        /// Resolves the path against the document folder (the current directory when none is set)
        /// and normalises it. It rejects results outside that folder. Example: folder C:\docs and
        /// ../x.htm give C:\x.htm, which lacks the prefix C:\docs\ and throws. The appended
        /// separator keeps C:\docs2 from passing as inside C:\docs.
        /// </summary>
        private string GetPathInBaseFolder(string relativePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(BaseHTMLPath) ? "." : BaseHTMLPath);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Path outside of document folder");
            return fullPath;
        }

        /// <summary>
        /// Parses the page, appends a script element with JSCode at the end of the body and a utf-8
        /// charset meta element to the head, and rewrites anchors through the given map. It returns
        /// the serialised HTML.
        /// </summary>
        private string AddJavascriptCodeAndCorrectAnchors(string? html, Dictionary<string, string> anchors)
        {
            HtmlPage page = new HtmlPage(html);
            HtmlNode body = page.HtmlDocument.DocumentNode.SelectSingleNode("//body");
            var node = new HtmlNode(HtmlNodeType.Element, page.HtmlDocument, 0);
            node.Name = "script";
            node.InnerHtml = JSCode;
            body.AppendChild(node);
            var head = page.HtmlDocument.DocumentNode.SelectSingleNode("//head");
            var node2 = new HtmlNode(HtmlNodeType.Element, page.HtmlDocument, -1);
            node2.Name = "meta";
            node2.Attributes.Add("charset", "utf-8");
            head.AppendChild(node2);
            page.CorrectAnchors(body, anchors);
            return page.ToString();
        }

        void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
        }

        /// <summary>
        /// Writes user-initiated navigation targets to the console. Navigation is never cancelled
        /// here.
        /// </summary>
        private void WebView_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (e.IsUserInitiated)
                Console.WriteLine(e.Uri);
        }

        /// <summary>
        /// A pending end-of-document flag flashes the marker instead of changing visibility.
        /// Otherwise the browser is made visible after its first completed page. The flag is
        /// cleared in both cases.
        /// </summary>
        private async void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (DoShowEndOfDocumentMarker)
            {
                ShowEndOfDocumentMarker();
            }
            else
            {
                this.WebView.Visibility = System.Windows.Visibility.Visible;
            }
            DoShowEndOfDocumentMarker = false;
        }

        /// <summary>
        /// After SetTempPath, the settings turn off context menus, accelerator keys, dev tools,
        /// zoom gestures, the status bar, swipe navigation and the built-in error page. Web
        /// messages are enabled because the injected script relies on them. The catch-all resource
        /// filter and the handlers must be registered before UpdatePage navigates, or BaseUrl
        /// requests would not be answered from memory.
        /// </summary>
        private async void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            Logger.Debug("WebResultViewer:WebView_CoreWebView2InitializationCompleted:Init");
            await SetTempPath();
            Logger.Debug("WebResultViewer:WebView_CoreWebView2InitializationCompleted:Set Temp Path");
            if (!ErrorOnInit)
            {
                Logger.Debug("WebResultViewer:WebView_CoreWebView2InitializationCompleted:No error on init");
                WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                WebView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                WebView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                WebView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                WebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                WebView.ZoomFactor = 2.0;
                WebView.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                WebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                WebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                WebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                Logger.Debug("WebResultViewer:WebView_CoreWebView2InitializationCompleted:WebView init done");
            }
        }

        /// <summary>
        /// Property names stay lower case to match the JSON keys posted by JSCode. boundaries is
        /// null in the size-only messages sent on scroll and by the timer.
        /// </summary>
        class JSAllInfo
        {
            public JSPageDimensions sizes { get; set; }
            public JSBoundingRect[][] boundaries { get; set; }
        }

        class JSPageDimensions
        {
            public double windowWidth { get; set; }
            public double windowHeight { get; set; }
            public double pageWidth { get; set; }
            public double pageXOffset { get; set; }
            public double pageYOffset { get; set; }
            public double pageHeight { get; set; }
        }

        /// <summary>
        /// Messages with rectangles regroup the hits and redraw the markers. A pending scroll
        /// request is then carried out once, to the first group for a positive value or the last
        /// group for a negative one, and reset. Size fields are stored last and reflect the page
        /// before that scroll, and the next scroll or timer message refreshes them.
        /// </summary>
        private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs? e)
        {
            var info = JsonConvert.DeserializeObject<JSAllInfo>(e.WebMessageAsJson);
            if (info.boundaries != null)
            {
                BoundaryGrouper.GroupSearchResults(info.boundaries, this.GroupedResultPositions, info.sizes.windowWidth, info.sizes.windowHeight);
                BoundaryGrouper.DrawMarkerOnCanvas(info.boundaries, this.PositionsCanvas, this.ScrollViewerTemplate, info.sizes.pageHeight, info.sizes.windowHeight);

                if (ScrollToResult != 0)
                {
                    if (ScrollToResult > 0)
                    {
                        if (GroupedResultPositions[ChooseSearchResultIndex].Any())
                        {

                            var before = GroupedResultPositions[ChooseSearchResultIndex].First();
                            await ScrollTo(Math.Max(0, before.Left), Math.Max(0, before.Top));
                        }
                    }
                    else
                    {
                        if (GroupedResultPositions[ChooseSearchResultIndex].Any())
                        {
                            var last = GroupedResultPositions[ChooseSearchResultIndex].Last();
                            await ScrollTo(Math.Max(0, last.Left), Math.Max(0, last.Top));
                        }
                    }
                    // The scroll request is used up, so later load or resize messages do not jump
                    // again.
                    ChooseSearchResultIndex = 0;
                    ScrollToResult = 0;
                }
            }
            this.CurrentYScrollOffset = info.sizes.pageYOffset;
            this.CurrentWindowHeight = info.sizes.windowHeight;
            this.CurrentPageHeight = info.sizes.pageHeight;
        }

        /// <summary>
        /// Runs the browser copy command, which copies whatever is currently selected in the page.
        /// </summary>
        private async Task CopyToClipboard()
        {
            if (this.WebView != null && !ErrorOnInit)
            {
                await this.WebView.CoreWebView2.ExecuteScriptAsync(@"function CopyToClipboard() { document.execCommand('copy'); return 0; } CopyToClipboard();");
            }
        }

        /// <summary>
        /// Invariant formatting keeps the decimal point a dot. In a culture using commas, 12.5
        /// would otherwise become 12,5 and split into two script arguments.
        /// </summary>
        private async Task ScrollTo(double x, double y)
        {
            if (this.WebView != null && !ErrorOnInit)
            {
                await this.WebView.CoreWebView2.ExecuteScriptAsync("window.scrollTo(" + x.ToString("G", CultureInfo.InvariantCulture) + "," + y.ToString("G", CultureInfo.InvariantCulture) + ");");
            }
        }

        /// <summary>
        /// Evaluates a size script in the page and deserialises its JSON result. This variant
        /// measures the viewport with documentElement client sizes and returns no scroll offsets,
        /// so those fields stay 0. It returns null when the browser is unusable.
        /// </summary>
        private async Task<JSPageDimensions?> GetPageAndWindowDimensions()
        {
            if (this.WebView != null && !ErrorOnInit)
            {
                var result = await this.WebView.ExecuteScriptAsync(@"
                function sizes() {
                    const contentWidth = [...document.body.children].reduce( 
                    (a, el) => Math.max(a, el.getBoundingClientRect().right), 0) 
                    - document.body.getBoundingClientRect().x;

                    return {
                        windowWidth:  document.documentElement.clientWidth,
                        windowHeight: document.documentElement.clientHeight,
                        pageWidth:    Math.min(document.body.scrollWidth, contentWidth),
                        pageHeight:   document.body.scrollHeight
                    };
                }

                sizes()
            ");
                var dim = JsonConvert.DeserializeObject<JSPageDimensions>(result);
                return dim;
            }
            return null;
        }

        /// <summary>
        /// Collects page-relative rectangles of all elements with the given class, in the same way
        /// as the injected script. The class name is spliced into the script text inside single
        /// quotes. It returns null when the browser is unusable.
        /// </summary>
        private async Task<JSBoundingRect[]?> GetBoundariesOfSearchResults(string className)
        {
            if (this.WebView != null && !ErrorOnInit)
            {
                var result = await this.WebView.ExecuteScriptAsync(
                    @"

            function GetAllBoundingRectangles() { 
                var searchresults = document.getElementsByClassName('" + className + @"');
                var pyo = window.pageYOffset;
                var pxo = window.pageXOffset;
                var boundingrects = [];
                Array.from(searchresults).forEach((el) => {
                    var br = el.getBoundingClientRect();
                    var m = {left:br.left+pxo, top:br.top+pyo, right:br.right+pxo, bottom:br.bottom+pyo};
                    boundingrects.push(m);
                });
                return boundingrects;
            } 

            GetAllBoundingRectangles()");
                JSBoundingRect[] data = JsonConvert.DeserializeObject<JSBoundingRect[]>(result);
                return data;
            }
            return null;
        }


    }
}
