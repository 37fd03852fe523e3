/*
 * Shows one indexed document as highlighted, navigable text, with summary and chat tabs beside it.
 * The public SetResult loads the document and its hit blocks from the Lucene searcher, restores
 * any cached AI summary and chat, and hands the blocks to the private SetResult. That method
 * merges index-search hits with in-document find hits, builds a FlowDocument and records the
 * highlighted runs. GroupResultPositions turns those runs into vertical offsets, draws marker
 * lines beside the scrollbar and groups nearby hits into the scroll targets that Next/Previous
 * navigation steps through. Every two-slot array here uses slot 0 for search hits and slot 1 for
 * find hits.
 */
using ChatCmd;
using IndexCommons;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Fenvalio.Helper;
using System.Windows.Controls.Primitives;
using LanguageDetection;
using System.Windows.Documents;
using Path = System.IO.Path;
using TextBlock = IndexCommons.Models.TextBlock;

namespace Fenvalio {
    /// <summary>
    /// Interaction logic for TextResultViewer.xaml
    /// </summary>
    public partial class TextResultViewer : UserControl {
        /// <summary>
        /// Wires the navigation bar to the handlers below and creates the per-slot position arrays,
        /// which must exist before any SetResult or LayoutUpdated call reaches
        /// GroupResultPositions.
        /// </summary>
        public TextResultViewer() {
            Logger.Debug("TextResultViewer:TextResultViewer:Init");
            InitializeComponent();
            Logger.Debug("TextResultViewer:TextResultViewer:Initialized");
            Navigation.NextResultClicked += Navigation_NextSearchResultClicked;
            Navigation.PreviousResultClicked += Navigation_PreviousSearchResultClicked;
            Navigation.NextFindClicked += Navigation_NextFindClicked;
            Navigation.PreviousFindClicked += Navigation_PreviousFindClicked;
            Navigation.ZoomLargerClicked += Navigation_FontLargerClicked;
            Navigation.ZoomSmallerClicked += Navigation_FontSmallerClicked;
            Navigation.FontProportionalClicked += Navigation_FontProportionalClicked;
            Navigation.FontFixedClicked += Navigation_FontFixedClicked;
            Navigation.FindTermChanged += Navigation_FindTermChanged;
            Navigation.CopySelectionClicked += Navigation_CopySelectionClicked;

            // Layout changes such as resizing, wrapping or zoom move the hits, so the positions
            // are regrouped. GroupResultPositions itself skips the work when the geometry has not
            // changed.
            TextDocument.LayoutUpdated += TextDocument_LayoutUpdated;

            // Slot 0 holds runs highlighted as search hits and slot 1 holds runs highlighted as
            // find hits, both in document order.
            ResultPositions = new List<Inline>[2] {
                new List<Inline>(),
                new List<Inline>()
            };
            GroupedResultPositions = new List<double>[2]{ new List<double>(), new List<double>() };
            // Each slot is filled by GroupResultPositions before the grouping step reads it.
            RealPositions = new PositionEntry[2][];
            // Empty arrays let AreSameMarkers compare lengths on the first pass, so the first
            // non-empty set of markers always counts as changed.
            LastMarkerPositions = new double[2][]{ new double[0], new double[0] };

            TabPreviewText.Inlines.Add(new Run(Properties.Resources.Resources_Preview));
            TabSummaryText.Inlines.Add(new Run(Properties.Resources.Resources_Summary));
            TabChatText.Inlines.Add(new Run(Properties.Resources.Resources_Chat));

            // The flags are combined to choose which button groups the navigation bar shows. The
            // AI group is added below.
            Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ZoomInOut |
                                              ResultNavigation.NavigationGroup.ResultNavigation |
                                              ResultNavigation.NavigationGroup.FindInDocument |
                                              ResultNavigation.NavigationGroup.FontProp |
                                              ResultNavigation.NavigationGroup.CopyText;

            // Similarity Search
            Navigation.CurrentNavigationSet |= ResultNavigation.NavigationGroup.AI;
            Navigation.SimilaritySearchClicked += Navigation_SimilaritySearchClicked;

            Navigation.SummaryClicked += Navigation_SummaryClicked;
            Navigation.ChatClicked += Navigation_ChatClicked;

            TabControl.SelectionChanged += TabControl_SelectionChanged;
            Logger.Debug("TextResultViewer:TextResultViewer:Done");
        }

        public event SummaryChatEventHandler SummaryClicked;
        /// <summary>
        /// Set true whenever a summary is shown in the Summary tab and reset to false when a new
        /// document is loaded. It decides whether a summary click first offers the existing
        /// summary.
        /// </summary>
        public bool SummaryAvailable { get; set; } = false;

        /// <summary>
        /// Selecting the tab also raises TabControl_SelectionChanged, which activates the chat
        /// control.
        /// </summary>
        public void Navigation_ChatClicked(object sender, RoutedEventArgs e) {
            TabChat.Visibility = Visibility.Visible;
            TabControl.SelectedItem = TabChat;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (TabControl.SelectedItem==TabChat) {
                Chat.SetActiveTab(  );
            }
        }

        /// <summary>
        /// When a summary already exists, Yes shows it and returns, while No falls through to
        /// create a new one. A confirmed StartSummary dialog then starts the AI call on a worker
        /// thread, and all results and errors are passed back to the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        public void Navigation_SummaryClicked(object sender, RoutedEventArgs e) {
            if (SummaryAvailable) {
                var result = Fenvalio.HelpWindows.SizeableMessageBox.Show(Properties.Resources.Resources_SummaryExists,
                                                       Properties.Resources.Resources_SummaryExistsText,
                                                       MessageBoxButton.YesNo,
                                                       Fenvalio.HelpWindows.DefaultMessageBoxButton.Yes,
                                                       MessageBoxImage.Question,
                                                       new Dictionary<Fenvalio.HelpWindows.DefaultMessageBoxButton, string> {
                                                           { Fenvalio.HelpWindows.DefaultMessageBoxButton.No, Properties.Resources.Resources_CreateNewSummary },
                                                           { Fenvalio.HelpWindows.DefaultMessageBoxButton.Yes, Properties.Resources.Resources_ShowExistingSummary }
                                                       });
                if (result == MessageBoxResult.Yes) {
                    TabControl.SelectedItem = TabSummary;
                    return;
                }
            }
            // The text only seeds the dialog. The AI call below reads the text or images from the
            // dialog after it closes.
            string text = Document.GetTextContent();
            Fenvalio.HelpWindows.StartSummary dialog = null;
            dialog = new Fenvalio.HelpWindows.StartSummary(text, null);
            if (dialog.ShowDialog() == true) {
                if (!dialog.DoBatch) {
                    TabSummary.Visibility = Visibility.Visible;
                    TabControl.SelectedItem = TabSummary;
                    // A fresh Guid identifies this run to SummaryProgressCircle. Its status is set
                    // to finished in every branch of the task, including the error branches.
                    CurrentGuid = Guid.NewGuid();
                    SummaryProgressCircle.ClearProgressStates();
                    SummaryProgressCircle.Init(CurrentGuid, true);
                    SummaryProgressCircle.SetProgressStatusStarted(CurrentGuid);
                }
                // The document and its hash are taken before the task starts, so the result is
                // stored under the keys of that document.
                var summaryDocument = Document;
                // The cache key is FullBinaryHash, or DocumentAlternateHash when that is blank.
                // BatchDone and the public SetResult use the same rule, so a summary stored here
                // is found there.
                var summaryHash = string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash;
                Task.Run(() => {
                    try {
                        double cost = 0;
                        string summary = "";
                        var currset = Settings.Load();
                        var cache = new AICache(currset);
                        var filenameWithExtension = Path.GetFileName(summaryDocument.FullPath);
                        string batchfilename = null;
                        // In batch mode the AI call gets a file name derived from the cache file
                        // for this document. The summary is not saved here; the batch is
                        // registered, and BatchDone later reads the result from the cache.
                        if (dialog.DoBatch) {
                            batchfilename = Path.GetFileName(cache.GetFilename(AIType.Summarize, filenameWithExtension,
                                                                     summaryHash,
                                                                     summaryDocument.FullPathHashCode));
                        }
                        // The image path is taken only when the dialog produced images and image
                        // mode was chosen. Otherwise the dialog text is summarized.
                        if (dialog.Images != null && dialog.DoImages) {
                            (cost, summary) = Summarize.ProcessImageDocumentAnalysis(dialog.Provider, dialog.Images, false, dialog.TargetLanguageName, batchfilename);
                        } else {
                            (cost, summary) = Summarize.ProcessDocumentAnalysis(dialog.Provider, dialog.Text, false, dialog.TargetLanguageName, batchfilename);
                        }
                        Dispatcher.Invoke(() => {
                            if (!dialog.DoBatch) {
                                cache.SaveDataToCache(AIType.Summarize, filenameWithExtension,
                                    summaryHash, summaryDocument.FullPathHashCode, summary);
                                // The user may have opened another document while the task ran.
                                // The cache entry is still written under the captured keys, but
                                // the Summary tab is filled only if the same document object is
                                // still shown.
                                if (Document == summaryDocument) {
                                    Summary.SetData(summary);
                                    SummaryAvailable = true;
                                }
                            } else {
                                CurrentBatches.AddBatch(batchfilename);
                            }
                            SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        });
                    } catch (AIException ex) {
                        Dispatcher.Invoke(() => {
                            Logger.Error(ex, "Error during AI summary generation");
                            Summary.SetData("Error: " + ex.Message);
                            SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        });
                    } catch (Exception ex) {
                        Dispatcher.Invoke(() => {
                            Logger.Error(ex, "Error during summary generation");
                            SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                        });
                    }
                });
            }
        }

        public event SimilarityEventHandler SimilaritySearchClicked;

        // Similarity Search
        public void Navigation_SimilaritySearchClicked(object sender, RoutedEventArgs e) {
            if (SimilaritySearchClicked != null)
                SimilaritySearchClicked(sender, new SimilarityEventArgs(DocNum));
        }

        public void CopyToClipboard(string text) {
            ClipboardHelper.CopyToClipboard(text);
        }

        /// <summary>
        /// The Summary and Chat tabs copy through their own controls. The document tab copies its
        /// selection through ClipboardHelper on a new thread set to the STA apartment, since the
        /// clipboard needs STA.
        /// </summary>
        public void Navigation_CopySelectionClicked(object sender, RoutedEventArgs e) {
            if (TabControl.SelectedItem == TabSummary)
                Summary.CopySelectedTextToClipboard();
            else if (TabControl.SelectedItem == TabChat)
                Chat.CopySelectedTextToClipboard();
            else {
                // The selection is read here on the UI thread, and only the resulting string is
                // handed to the worker thread.
                string text = TextDocument.Selection.Text;
                Thread thread = new Thread(() => CopyToClipboard(text));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Marker.FlashCopyDoneMarker(null);
            }
        }

        /// <summary>
        /// A blank term redraws the document without find hits. Otherwise the searcher's AllResult
        /// runs the term against OriginalText and returns blocks whose Search-typed entries mark
        /// the matches. A query that does not parse shows its message at the reported position.
        /// </summary>
        private void Navigation_FindTermChanged(object sender, TextModifiedEventArgs e) {
            ShowPleaseWaitInfo();
            if (String.IsNullOrWhiteSpace(e.Text)) {
                // indexShowFirst 1 selects the find slot. With no find blocks that slot stays
                // empty, so the view does not jump.
                SetResult(Filename, OriginalTextBlocks, null, 1);
                Navigation.SetNumSearchResults(0);
            } else {
                try {
                    TextBlock[] blocks = ParserInitialization.GetLuceneSearcher().AllResult(OriginalText, e.Text);
                    SetResult(Filename, OriginalTextBlocks, blocks, 1);
                    Navigation.ClearFindTextBoxError();
                    Navigation.SetNumSearchResults(blocks.Length);
                } catch (QueryParseException ex) {
                    // This branch never reaches the private SetResult, which would otherwise
                    // finish the progress circle started by ShowPleaseWaitInfo.
                    ProgressCircle.SetProgressStatusFinished(CurrentGuid);
                    Navigation.SetFindTextBoxErrorMessage(ex.Message, ex.Position);
                    Navigation.SetNumSearchResults(0);
                }
            }
        }

        /// <summary>
        /// Find buttons navigate slot 1; the search-result buttons below navigate slot 0.
        /// </summary>
        public void Navigation_PreviousFindClicked(object sender, RoutedEventArgs e) {
            GoToPreviousResult(1);
        }

        public void Navigation_NextFindClicked(object sender, RoutedEventArgs e) {
            GoToNextResult(1);
        }

        public void Navigation_NextSearchResultClicked(object sender, EventArgs e) {
            GoToNextResult(0);
        }

        public void Navigation_PreviousSearchResultClicked(object sender, EventArgs e) {
            GoToPreviousResult(0);
        }

        public UIElement GetDisplayElement() {
            return TextDocument;
        }

        /// <summary>
        /// Shared by ProgressCircle and SummaryProgressCircle. Each ShowPleaseWaitInfo call and
        /// each interactive summary run replaces it.
        /// </summary>
        private Guid CurrentGuid { get; set; }

        /// <summary>
        /// Records which of the two merged block arrays a piece's highlighting came from.
        /// </summary>
        enum SearchType { Search, Find, None };
        class TextBlockExt : TextBlock {
            public SearchType SearchType { get; set; }
            /// <summary>
            /// True when a find hit lies inside an index-search hit, so the run also becomes a slot
            /// 0 target.
            /// </summary>
            public bool SecondarySearchHit { get; set; }
            public TextBlockExt(string text, TextBlockType type, SearchType searchType, bool secondarySearchHit) : base(text, type) {
                SearchType = searchType;
                SecondarySearchHit = secondarySearchHit;
            }
        }
        /// <summary>
        /// Both arrays split the same text into consecutive blocks. x and y index the current
        /// search and find blocks, and a and b are offsets inside them. Each step emits the shorter
        /// remaining piece, so every output piece lies inside exactly one block of each array.
        /// Example: search "abc"(None), "de"(Search) and find "ab"(None), "cde"(Search) give "ab"
        /// as plain Search, "c" as a Find hit with secondary false, and "de" as a Find hit with
        /// secondary true.
        /// </summary>
        private TextBlockExt[] MergeBlocks(TextBlock[] search, TextBlock[] find) {
            if (find == null || !find.Any()) {
                // With no find blocks, each search block is kept with its own type and tagged as
                // Search.
                return search.Select(x => new TextBlockExt(x.Text, x.BlockType, SearchType.Search, false)).ToArray();
            } else {
                List<TextBlockExt> result = new List<TextBlockExt>();
                int x = 0, y = 0;
                int a = 0, b = 0;
                // The loop ends only when both arrays are used up. If the total lengths differ,
                // the remaining pieces of the longer side are copied as they are.
                while (x < search.Length || y < find.Length) {
                    if (x < search.Length && y < find.Length) {
                        TextBlockType tfind = find[y].BlockType;
                        TextBlockType tsearch = search[x].BlockType;
                        string text = "";
                        int c = 0;
                        // On equal remaining lengths the search block supplies the text.
                        if (search[x].Text.Length - a <= find[y].Text.Length - b) {
                            c = search[x].Text.Length - a;
                            text = search[x].Text.Substring(a);
                        } else {
                            c = find[y].Text.Length - b;
                            text =  find[y].Text.Substring(b);
                        }
                        // Find typing wins for the piece. The secondary flag records whether the
                        // search block underneath was a hit too.
                        if (tfind != TextBlockType.None) {
                            result.Add(new TextBlockExt(text, tfind, SearchType.Find, tsearch != TextBlockType.None));
                        }
                        else {
                            result.Add(new TextBlockExt(text, tsearch, SearchType.Search, false));
                        }
                        // Both cursors advance by the same character count, so the two arrays stay
                        // aligned on the text.
                        a += c;
                        b += c;
                        if (a >= search[x].Text.Length) {
                            a = 0;
                            x++;
                        }
                        if (b >= find[y].Text.Length) {
                            b = 0;
                            y++;
                        }
                    } else if (x < search.Length) {
                        result.Add(new TextBlockExt(search[x].Text.Substring(a), search[x].BlockType, SearchType.Search, false));
                        a = 0;
                        x++;
                    } else if (y < find.Length) {
                        result.Add(new TextBlockExt(find[y].Text.Substring(b), find[y].BlockType, SearchType.Find, false));
                        b = 0;
                        y++;
                    }
                }
                return result.ToArray();
            }
        }
        /// <summary>
        /// The concatenated texts of the displayed blocks. Find queries run against this string, so
        /// find offsets line up with the search blocks.
        /// </summary>
        string OriginalText { get; set; }
        TextBlock[] OriginalTextBlocks { get; set; }
        string Filename { get; set; }
        /// <summary>
        /// Hides the no-preview overlay and empties the find box before a new document is shown.
        /// </summary>
        public void InitDocument() {
            NoPreviewAvailable.Visibility = Visibility.Hidden;
            Navigation.ClearFindTextBox();
        }
        /// <summary>
        /// Passes the same box and font sizes to the navigation bar and to the summary and chat
        /// panes.
        /// </summary>
        public void SetBoxAndFontSize(double boxSize, double fontSize) {
            Navigation.SetBoxAndFontSize(boxSize, fontSize);
            Summary.SetFontSize(boxSize, fontSize);
            Chat.SetFontSize(boxSize, fontSize);
        }
        /// <summary>
        /// A finished batch belongs to this document if hash1 matches its binary or alternate hash,
        /// or hash2 matches its path hash, ignoring case. The summary is then read from the cache
        /// and the tab is shown only on a cache hit.
        /// </summary>
        public void BatchDone(string hash1, string hash2) {
            if (hash1.Equals(string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, StringComparison.InvariantCultureIgnoreCase)
                || hash2.Equals(Document.FullPathHashCode, StringComparison.InvariantCultureIgnoreCase)) {
                var currset = Settings.Load();
                var cache = new AICache(currset);
                var summary = cache.GetDataFromCache<string>(AIType.Summarize, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);
                var summarytext = summary.data;
                var summarycost = summary.textinCache;
                // A non-null textinCache is taken as a cache hit.
                if (summarycost != null) {
                    SetupSummaryTab(summarytext);
                }
            }
        }
        /// <summary>
        /// Goes through Dispatcher.Invoke, so it can be called from worker threads as well as from
        /// the UI thread.
        /// </summary>
        public void ShowNoPreviewAvailable() => Dispatcher.Invoke(() => {
            NoPreviewAvailable.Visibility = Visibility.Visible;
        });
        private void SetupSummaryTab(string summarytext) {
            TabSummary.Visibility = Visibility.Visible;
            Summary.SetData(summarytext);
            SummaryAvailable = true;
        }

        /// <summary>
        /// Picks the chat model from the token count of the document text. Unlike the public
        /// SetResult, it passes no callback for saving the chat history.
        /// </summary>
        public void SetNewChatModel(Settings aaset) {
            if (aaset.AISettings.UseAI) {
                var modelinfo = aaset.AISettings.GetModelInformation(PromptInfo.CountTokens(Document.GetTextContent()));
                Chat.SetModel(modelinfo.Item1.CreateModel(aaset.AISettings), aaset.AISettings.UseAI);
            } else {
                Chat.ShowHideChatInputPanel(aaset.AISettings.UseAI);
            }
        }
        /// <summary>
        /// -1 means no document has loaded successfully.
        /// </summary>
        int DocNum { get; set; } = -1;
        IndexedTextInformation Document { get;set; }
        /// <summary>
        /// A hash of the normalized page contents, used as the cache key when the document has no
        /// binary hash.
        /// </summary>
        string DocumentAlternateHash { get; set; }
        /// <summary>
        /// Resets SummaryAvailable and DocNum first, so they stay reset if loading fails. Loading
        /// runs synchronously on the dispatcher at Render priority, and any exception is logged and
        /// shows the no-preview overlay.
        /// </summary>
        public void SetResult(IndexType type, string documentid, string currentSearchTerm, int? docNum) {
            SummaryAvailable = false;
            DocNum = -1;
            ShowPleaseWaitInfo();
            Dispatcher.Invoke(() => {
                try {
                    Settings aaset = Settings.Load();
                    var searcher = ParserInitialization.GetLuceneSearcher(aaset);
                    Document = searcher.GetDocumentByIndexAndId(type, documentid);
                    // The blocks mark the hits of currentSearchTerm, and these become slot 0.
                    TextBlock[] blocks = searcher.AllResult(type, documentid, currentSearchTerm, docNum);
                    DocNum = Document.DocNum;
                    // Switches back to the document tab when the summary or chat tab was selected
                    // for the previous document.
                    TabControl.SelectedItem = TabDocuments;
                    SetResult(Document.FullPath, blocks);
                    // PageContents is split on the fixed marker string and rejoined with single
                    // spaces before hashing, so the alternate hash comes from that normalized
                    // text.
                    string normalizedPdfContent = string.Join(" ", Document.PageContents.Split(" FF6CB882BEF74F61BC5D358CDE08455E ").ToArray());
                    DocumentAlternateHash = Hasher.Hash(normalizedPdfContent);
                    var cache = new AICache(aaset);
                    var filename = Path.GetFileName(Document.FullPath);
                    var toget = cache.GetDataFromCache<string>(AIType.Summarize, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);
                    var summarytext = toget.data;
                    var summarycost = toget.textinCache;

                    var get3 = cache.GetDataFromCache<ChatHistory>(AIType.Chat, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);
                    var chat = get3.data;
                    var chatcost = get3.textinCache;
                    // The chat file is named with the same keys as the lookup above. The act
                    // callback writes a ChatHistory to that file and is handed to the chat
                    // control.
                    var chatfn = cache.GetFilename(AIType.Chat, filename, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);
                    var act = new Action<ChatHistory>(x => cache.SaveDataToCache(chatfn, x));
                    // The summary tab stays hidden unless the cache has a summary for this
                    // document.
                    TabSummary.Visibility = Visibility.Hidden;
                    if (summarycost != null) {
                        SetupSummaryTab(summarytext);
                    }
                    // The chat gets the full document text, and the model is chosen from that
                    // text's token count.
                    Chat.SetDocument(Document.GetTextContent());
                    if (aaset.AISettings.UseAI) {
                        var modelinfo = aaset.AISettings.GetModelInformation(PromptInfo.CountTokens(Document.GetTextContent()));
                        Chat.SetModel(modelinfo.Item1.CreateModel(aaset.AISettings), act, aaset.AISettings.UseAI);
                    } else {
                        Chat.ShowHideChatInputPanel( aaset.AISettings.UseAI);
                    }

                    if (chatcost != null) {
                        SetupChatTab(chat);
                    }
                } catch (Exception ex) {
                    Logger.Error(ex, "TextResultViewer:SetResult2");
                    ShowNoPreviewAvailable();
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Stores the file name, the joined text and the blocks synchronously, so a following find
        /// can use them. The document itself is built later on the dispatcher. indexShowFirst
        /// chooses which slot's first group is scrolled to.
        /// </summary>
        private void SetResult(string filename, TextBlock[] textBlocks, TextBlock[] textBlocksFind = null, int indexShowFirst = 0) {
            Filename = filename;
            ResultTitle.SetFilename(filename);
            OriginalText  = String.Join("", textBlocks.Select(x => x.Text));
            OriginalTextBlocks = textBlocks;
            
            Task.Run(() => {
                // Without this, updating will result in a temporary 0 results and jump to top
                Dispatcher.Invoke(() => {
                }, System.Windows.Threading.DispatcherPriority.Render);
                // Runs at Render priority after the empty Invoke above. The old highlight lists
                // are cleared before the new runs are recorded.
                Dispatcher.Invoke(() => {
                    try {
                        ResultPositions[0].Clear();
                        ResultPositions[1].Clear();
                        // Only Search-typed blocks are highlighted. Find hits turn light green and
                        // go to slot 1, plus slot 0 if secondary. Plain search hits turn yellow
                        // and go to slot 0.
                        TextBlockExt[] blocks = MergeBlocks(textBlocks, textBlocksFind);
                        FlowDocument tmp = new FlowDocument();
                        Paragraph para = new Paragraph();
                        foreach (TextBlockExt block in blocks) {
                            Run run = new Run(block.Text);
                            if (block.BlockType == TextBlockType.Search) {
                                if (block.SearchType == SearchType.Find) {
                                    ResultPositions[1].Add(run);
                                    if (block.SecondarySearchHit) {
                                        ResultPositions[0].Add(run);
                                    }
                                    run.Background = Brushes.LightGreen;
                                } else{
                                    ResultPositions[0].Add(run);
                                    run.Background = Brushes.Yellow;
                                }
                            }
                            para.Inlines.Add(run);
                        }
                        tmp.Blocks.Add(para);
                        // The language detected from OriginalText sets the flow direction. Any
                        // failure to detect it or to build a CultureInfo is ignored, which leaves
                        // the default left-to-right.
                        try {
                            var d = new LanguageDetector();
                            d.AddAllLanguages();
                            var l = d.Detect(this.OriginalText);
                            CultureInfo ci = new CultureInfo(l);
                            tmp.FlowDirection = ci.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                        } catch
                        { }
                        TextDocument.Document = tmp;
                        // Clearing the markers and setting LastActualHeight to 0 make the next
                        // GroupResultPositions call redo its work for the new document.
                        PositionsCanvas.Children.Clear();
                        LastMarkerPositions[0]= new double[0];
                        LastMarkerPositions[1] = new double[0];
                        LastActualHeight = 0;
                        // Reapplies the stored zoom and font. The setter affects only a non-null
                        // document, so this must follow the assignment above.
                        if (navigationalSettings != null) NavigationalSettings = navigationalSettings;
                        // The 100 ms delay gives the new document time to lay out before runs are
                        // measured. The first group of the chosen slot is then scrolled to and
                        // CurrentPositionIndex is reset.
                        Task.Run(() => {
                            Thread.Sleep(100);
                            Dispatcher.Invoke(() => {
                                try {
                                    GroupResultPositions();
                                    if (GroupedResultPositions[indexShowFirst].Count > 0) {
                                        CurrentPositionIndex = 0;
                                        BringIntoView(GroupedResultPositions[indexShowFirst][CurrentPositionIndex]);
                                    }
                                } catch (Exception ex) {
                                    Logger.Error(ex, "TextResultViewer:SetResult:BringIntoView");
                                }

                            });
                        });

                        var currset = Settings.Load();
                        Navigation.SetUpAINavigation(currset);
                        
                    } catch (Exception ex) {
                        Logger.Error(ex, "TextResultViewer:SetResult1");
                        ShowNoPreviewAvailable();
                    }
                    // Runs whether the build succeeded or failed, so the wait indicator always
                    // ends.
                    ProgressCircle.SetProgressStatusFinished(CurrentGuid);
                    // A find that produced no Search-typed block flashes the no-results marker.
                    if (textBlocksFind != null) {
                        if (!textBlocksFind.Any(x => x.BlockType == TextBlockType.Search)) {
                            Dispatcher.Invoke(() => {
                                Marker.FlashNoResultsFoundMarker(null);
                            }, System.Windows.Threading.DispatcherPriority.Render);
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Render);
            });
        }
        private void SetupChatTab(ChatHistory chat) {
            TabChat.Visibility = Visibility.Visible;
            Chat.SetChatHistory(chat);
        }


        /// <summary>
        /// Starts a new progress run under a fresh CurrentGuid and makes the control visible. The
        /// empty Render-priority Invoke returns only after the dispatcher has processed the queued
        /// work at that priority, before the caller continues.
        /// </summary>
        private void ShowPleaseWaitInfo() {
            CurrentGuid = Guid.NewGuid();
            ProgressCircle.ClearProgressStates();
            ProgressCircle.Init(CurrentGuid, true);
            ProgressCircle.SetProgressStatusStarted(CurrentGuid);
            Visibility = Visibility.Visible;
            Dispatcher.Invoke(() => {
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Backing field for NavigationalSettings. The font and zoom handlers read it directly, so
        /// it must be set before they run.
        /// </summary>
        TextNavigationalSettings navigationalSettings = null; 
        private int CurrentPositionIndex = 0;
        /// <summary>
        /// With a document loaded, the getter computes the settings live: Zoom is the document font
        /// size divided by the navigation base font size. Without one, it returns the stored value.
        /// </summary>
        public TextNavigationalSettings NavigationalSettings {
            get {
                if (TextDocument.Document==null) return navigationalSettings;
                else return new TextNavigationalSettings() { ProportionalFont = Navigation.UsePropFont, Zoom = TextDocument.Document.FontSize / Navigation.FontSize };
            }
            // The setter stores the value, then applies zoom and font. The font handler it calls
            // compares against the field that was just set, finds the flag already matching and
            // does not call the setter again.
            set {
                navigationalSettings = value;
                if (TextDocument.Document!=null) {
                    TextDocument.Document.FontSize = value.Zoom*Navigation.FontSize;
                    if (value.ProportionalFont)
                        Navigation_FontProportionalClicked(null, null);
                    else
                        Navigation_FontFixedClicked(null, null);
                }
            }
        }
        /// <summary>
        /// Switches to the monospaced family list, syncs the stored flag, then regroups, because
        /// rewrapped lines move the hits.
        /// </summary>
        public void Navigation_FontFixedClicked(object sender, RoutedEventArgs e) {
            TextDocument.Document.FontFamily = new FontFamily("Consolas, Lucida Console, Courier New");
            Navigation.UsePropFont = false;
            if ( navigationalSettings.ProportionalFont) {
                navigationalSettings.ProportionalFont = false;
                NavigationalSettings = navigationalSettings;
            }
            GroupResultPositions();
        }

        public void Navigation_FontProportionalClicked(object sender, RoutedEventArgs e) {
            TextDocument.Document.FontFamily = new FontFamily("Segoe UI, Tahoma");
            Navigation.UsePropFont = true;
            if (!navigationalSettings.ProportionalFont) {
                navigationalSettings.ProportionalFont = true;
                NavigationalSettings = navigationalSettings;
            }
            GroupResultPositions();
        }

        /// <summary>
        /// Zoom is divided only while the result stays above 0.5 of the base font size. The larger
        /// button below stops below 4 times the base.
        /// </summary>
        public void Navigation_FontSmallerClicked(object sender, EventArgs e) {
            if (navigationalSettings.Zoom / Constants.ZoomFactor > 0.5) {
                navigationalSettings.Zoom /= Constants.ZoomFactor;
                NavigationalSettings = navigationalSettings;
            }
        }

        public void Navigation_FontLargerClicked(object sender, EventArgs e) {
            if (navigationalSettings.Zoom * Constants.ZoomFactor < 4) {
                navigationalSettings.Zoom *= Constants.ZoomFactor;
                NavigationalSettings = navigationalSettings;
            }
        }

        /// <summary>
        /// Moves to the first group below the current scroll offset. If that is the group already
        /// current, it steps one further with wraparound. Landing on index 0 flashes the
        /// end-of-document marker. Example with 3 groups and current 2: no group lies below,
        /// GetNext returns 0, and the marker flashes. CurrentPositionIndex is shared by both slots.
        /// </summary>
        private void GoToNextResult(int index) {
            if (GroupedResultPositions[index].Count > 0) {
                int nextPos = GetNextNavigationPosition(index);
                if (nextPos == CurrentPositionIndex) nextPos = (nextPos + 1) % GroupedResultPositions[index].Count;
                CurrentPositionIndex = nextPos;
                BringIntoView(GroupedResultPositions[index][CurrentPositionIndex]);
                if (CurrentPositionIndex == 0) {
                    Marker.FlashEndOfDocumentMarker(null);
                }
            }
        }
        /// <summary>
        /// Mirror of GoToNextResult: it wraps backwards and flashes the marker when it lands on the
        /// last group.
        /// </summary>
        private void GoToPreviousResult(int index) {
            if (GroupedResultPositions[index].Count > 0) {
                int nextPos = GetPreviousNavigationPosition(index);
                if (nextPos == CurrentPositionIndex) nextPos = (nextPos - 1 + GroupedResultPositions[index].Count) % GroupedResultPositions[index].Count;
                CurrentPositionIndex = nextPos;
                BringIntoView(GroupedResultPositions[index][CurrentPositionIndex]);
                if (CurrentPositionIndex == GroupedResultPositions[index].Count - 1) {
                    Marker.FlashEndOfDocumentMarker(null);
                }
            }
        }

        /// <summary>
        /// The geometry from the last full pass of GroupResultPositions, compared on each call to
        /// decide whether the work can be skipped.
        /// </summary>
        private double LastFontSize { get; set; }
        private double LastActualWidth { get; set; }
        private double LastActualHeight { get; set; }
        private double LastViewHeight { get; set; }
        private double LastScrollableHeight { get; set; }

        /// <summary>
        /// LayoutUpdated fires often, so the work is limited to a visible control, and
        /// GroupResultPositions further skips when the geometry is unchanged.
        /// </summary>
        private void TextDocument_LayoutUpdated(object sender, EventArgs e) {
            Logger.Debug("TextResultViewer:TextDocument_LayoutUpdated:Init");
            if (this.Visibility == Visibility.Visible) {
                Logger.Debug("TextResultViewer:TextDocument_LayoutUpdated:Visible");
                GroupResultPositions();
                Logger.Debug("TextResultViewer:TextDocument_LayoutUpdated:Grouped positions");
            }
            Logger.Debug("TextResultViewer:TextDocument_LayoutUpdated:Done");
        }

        private List<Inline>[] ResultPositions { get; set; }
        private List<double>[] GroupedResultPositions { get; set; }

        private double[][] LastMarkerPositions { get; set; }
        /// <summary>
        /// Counts markers as the same when the counts match and each position is within 0.5 pixels,
        /// which avoids redrawing the canvas for sub-pixel layout changes.
        /// </summary>
        private bool AreSameMarkers(int index, double[] newMarkers) {
            if (LastMarkerPositions[index].Length != newMarkers.Length) return false;
            for (int i = 0; i < newMarkers.Length; i++) {
                if (Math.Abs(newMarkers[i] - LastMarkerPositions[index][i]) > 0.5) return false;
            }
            return true;
        }

        /// <summary>
        /// Pairs a highlighted run with its vertical distance from the top of the document.
        /// </summary>
        class PositionEntry {
            public Inline Position { get; set; }
            public double VerticalPosition { get; set; }
        }
        private PositionEntry[][] RealPositions { get; set; }

        private double ViewHeight { get; set; }
        /// <summary>
        /// Measures each highlighted run, draws its marker line beside the scrollbar (dark red for
        /// slot 0, dark green for slot 1) and rebuilds GroupedResultPositions, the scroll targets
        /// that navigation uses.
        /// </summary>
        private void GroupResultPositions() {
            ScrollViewer scrollViewer = TextDocument.Template.FindName("PART_ContentHost", TextDocument) as ScrollViewer;
            ViewHeight = scrollViewer.ViewportHeight;
            if (TextDocument.Document != null) {
                var textStart = TextDocument.Document.ContentStart;
                // If this has already been done, don't do it again, it's time consuming
                if (LastFontSize != TextDocument.Document.FontSize || LastActualHeight != TextDocument.ActualHeight || LastActualWidth != TextDocument.ActualWidth
                    || LastViewHeight!=ViewHeight || Math.Abs(LastScrollableHeight - scrollViewer.ScrollableHeight) > 100) {
                    LastFontSize = TextDocument.Document.FontSize;
                    LastActualHeight = TextDocument.ActualHeight;
                    LastActualWidth = TextDocument.ActualWidth;
                    LastViewHeight = ViewHeight;
                    LastScrollableHeight = scrollViewer.ScrollableHeight;
                    // With no hits in either slot, old markers are removed and the method returns
                    // before measuring.
                    if (ResultPositions[0].Count <= 0 && ResultPositions[1].Count <= 0) {
                        if (PositionsCanvas.Children.Count > 0) {
                            PositionsCanvas.Children.Clear();
                            LastMarkerPositions[0] = new double[0];
                            LastMarkerPositions[1] = new double[0];
                        }
                        return;
                    }
                    var scrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                    // Half the height the viewer has beyond the track, taken as the space of one
                    // scrollbar arrow. Markers are placed between the two arrows.
                    var arrowHeight = (scrollViewer.ActualHeight - scrollBar.Track.ActualHeight) / 2;
                    var start = textStart.DocumentStart;
                    var startRect = start.GetCharacterRect(LogicalDirection.Forward);
                    // Subtracting the document start's y gives positions measured from the
                    // document top, whatever the current scroll.
                    double documentStart = startRect.Y;
                    double[][] positions = new double[2][];
                    for (int i = 0; i < 2; i++) {
                        List<PositionEntry> realpos = new List<PositionEntry>();
                        foreach (var inline in ResultPositions[i]) {
                            var pos = inline.ContentStart;
                            var posRect = pos.GetCharacterRect(LogicalDirection.Forward);
                            realpos.Add(new PositionEntry() { Position = inline, VerticalPosition = posRect.Y - documentStart });
                        }
                        RealPositions[i] = realpos.ToArray();
                        // Maps document position to canvas position. Example: position 500, extent
                        // 2000, canvas 400, arrowHeight 17 gives 0.25 × (400 − 34 − 3) + 17 + 1.5
                        // = 109.25.
                        positions[i] = RealPositions[i].Select(x => x.VerticalPosition / scrollViewer.ExtentHeight * (PositionsCanvas.ActualHeight - 2 * arrowHeight - 3) + arrowHeight + 1.5).ToArray();
                    }
                    scrollViewer.InvalidateScrollInfo();
                    // Markers are drawn only for a positive extent, and negative positions are
                    // skipped. LastMarkerPositions changes only when the canvas is redrawn.
                    if (scrollViewer.ExtentHeight > 0) {
                        if (!AreSameMarkers(0,positions[0])|| !AreSameMarkers(1, positions[1])) {
                            PositionsCanvas.Children.Clear();
                            for (int i = 0; i < 2; i++) {
                                foreach (var marker in positions[i]) {
                                    if (marker >= 0) {
                                        PositionsCanvas.Children.Add(new Line() { X1 = 0, Y1 = marker, X2 = PositionsCanvas.ActualWidth, Y2 = marker, StrokeThickness = 3, Stroke = i==0?Brushes.DarkRed:Brushes.DarkGreen });
                                    }
                                }
                                LastMarkerPositions[i] = positions[i];
                            }
                        }
                    }
                    // Compression: Group adjecent lines as one position 
                    for (int d = 0; d < 2; d++) {
                        // A hit starts a new group when it lies more than 0.75 viewport heights
                        // below the group's first hit. The target is the midpoint of the group's
                        // first and last hit minus half the viewport, which centres the group.
                        // Example: viewport 400 with hits at 100, 250 and 900 gives targets −25
                        // and 700.
                        int mingroup = -1;
                        double prev = 0;
                        GroupedResultPositions[d].Clear();
                        int i = 0;
                        for (; i < RealPositions[d].Length; i++) {
                            if (mingroup < 0) {
                                mingroup = i;
                                prev = RealPositions[d][i].VerticalPosition;
                            } else {
                                double diff = RealPositions[d][i].VerticalPosition - prev;
                                if (diff > ViewHeight * 0.75) {
                                    var posmax = (RealPositions[d][i - 1].VerticalPosition + prev) * 0.5 - scrollViewer.ViewportHeight * 0.5;
                                    GroupedResultPositions[d].Add(posmax);
                                    mingroup = i;
                                    prev = RealPositions[d][i].VerticalPosition;
                                }
                            }
                        }
                        // Closes the last open group. i equals the array length here, so i − 1 is
                        // the final hit.
                        if (mingroup >= 0) {
                            if (RealPositions[d].Length>0) {
                                var posmax = (RealPositions[d][i - 1].VerticalPosition + prev) * 0.5 - scrollViewer.ViewportHeight * 0.5;
                                GroupedResultPositions[d].Add(posmax);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scrolls the document's ScrollViewer, taken from the template part, to a group target
        /// offset.
        /// </summary>
        private void BringIntoView(double position) {
            ScrollViewer scrollViewer = TextDocument.Template.FindName("PART_ContentHost", TextDocument) as ScrollViewer;
            scrollViewer.ScrollToVerticalOffset(position);
        }
        /// <summary>
        /// Returns the first group whose target is more than 1 pixel below the current offset, or 0
        /// when none is, so navigation wraps to the top.
        /// </summary>
        private int GetNextNavigationPosition(int type) {
            ScrollViewer scrollViewer = TextDocument.Template.FindName("PART_ContentHost", TextDocument) as ScrollViewer;
            double offset = scrollViewer.ContentVerticalOffset;
            for (int i = 0; i < GroupedResultPositions[type].Count; i++) {
                double pos = GroupedResultPositions[type][i];
                if (pos - 1 > offset) return i;
            }
            return 0;
        }
        /// <summary>
        /// Returns the last group whose target is more than 1 pixel above the current offset, or
        /// the last index when none is, so navigation wraps to the bottom.
        /// </summary>
        private int GetPreviousNavigationPosition(int type) {
            ScrollViewer scrollViewer = TextDocument.Template.FindName("PART_ContentHost", TextDocument) as ScrollViewer;
            double offset = scrollViewer.ContentVerticalOffset;
            for (int i = GroupedResultPositions[type].Count-1; i >=0; i--) {
                double pos = GroupedResultPositions[type][i];
                if (pos + 1 < offset) return i;
            }
            return GroupedResultPositions[type].Count - 1;
        }
    }
}
