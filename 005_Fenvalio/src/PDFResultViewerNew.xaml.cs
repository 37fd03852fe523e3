/*
 * Shows an indexed document as a vertical stack of page images inside a scroll viewer. It
 * highlights two sets of hits: index 0 holds the search term from the result list and index 1
 * holds the in-document find term. SetResult loads the document on a background task, gets the PDF
 * bytes, prepares PDFHandle and looks up per-page hit offsets, then builds the page rows on the UI
 * thread and jumps to the first hit. Pages are rendered lazily:
 * MakeSureOnlyVisiblePagesAreRendered drops bitmaps outside the viewport and calls UpdatePage,
 * which computes highlight geometry through CreatePagePositions before drawing the bitmap. Mouse
 * input either drag-scrolls with coasting or selects text by nearest character, and the summary
 * and chat tabs read and write an AI cache keyed by document hash and path hash.
 */
namespace Fenvalio;

using HelpWindows;

using Helper;

using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Renderer;
using IndexCommons.Parser;
using IndexCommons.Utils;
using static IndexCommons.Utils.PDFAnalyzer;

using LanguageDetection;

using Lucene.Net.Search;

using Serilog;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;

using ChatCmd;
using System.Windows.Threading;

/// <summary>
/// Interaction logic for PDFResultViewerNew.xaml
/// </summary>
public partial class PDFResultViewerNew
{
    /// <summary>
    /// Backing field for CurrentPage, a zero-based page index.
    /// </summary>
    private int InternalCurrentPage;
    private byte[]? PDFData { get; set; }
    private PDFHandle PDFHandle { get; set; }
    private BoundaryGrouper<PositionEntry> BoundaryGrouper { get; set; }

    /// <summary>
    /// Zero-based for the code but one-based for the user: setting 0 makes the navigation bar show
    /// page 1.
    /// </summary>
    private int CurrentPage
    {
        get { return InternalCurrentPage; }
        set { InternalCurrentPage = value; Navigation.CurrentPageNumber = InternalCurrentPage + 1; }
    }

    /// <summary>
    /// Set once a summary is shown, either from the cache or from a finished request;
    /// Navigation_SummaryClicked uses it to offer the existing summary before starting a new one.
    /// </summary>
    public bool SummaryAvailable { get; set; } = false;


    /// <summary>
    /// The getter takes a snapshot of the per-file-type zoom and the selection mode. The setter
    /// applies both and then rebuilds the page rows through Reinitialize, which does nothing while
    /// no PDFHandle is loaded.
    /// </summary>
    public PDFNavigationalSettings NavigationalSettings
    {
        get
        {
            var retval = new PDFNavigationalSettings
            {
                ZoomPerFileType = Zoom ?? new Dictionary<string, double>(),
                SelectionMode = SelectionMode
            };
            return retval;
        }
        set
        {
            Zoom = value.ZoomPerFileType ?? new Dictionary<string, double>();
            SelectionMode = value.SelectionMode;
            Reinitialize();
        }
    }


    /// <summary>
    /// Navigation_MovementClicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void Navigation_MovementClicked(object sender, RoutedEventArgs e)
    {
        // Any selection is dropped before switching to drag mode so no highlight stays behind on a
        // page.
        ClearCurrentSelection();
        SelectionMode = false;
    }

    /// <summary>
    /// Navigation_SelectionClicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void Navigation_SelectionClicked(object sender, RoutedEventArgs e)
    {
        ClearCurrentSelection();
        SelectionMode = true;
    }

    /// <summary>
    /// Set on mouse down and cleared on mouse up; the coasting thread started in PDFImage_MouseUp
    /// stops as soon as it sees true, so a new press halts coasting at once.
    /// </summary>
    private bool NewClick { get; set; } = false;
    /// <summary>
    /// Recent drag movements with their times. Mouse move keeps at most the three newest from the
    /// last second, and mouse up starts coasting with the largest of them.
    /// </summary>
    private List<(Vector VectorDelta, DateTime Date)> LastDeltas { get; set; } = new();

    /// <summary>
    /// PDFResultViewerNew
    /// </summary>
    public PDFResultViewerNew()
    {
        Logger.Debug("PDFResultViewerNew:PDFResultViewerNew:Init");
        // Must run before the handlers below are attached, because Navigation, the tabs and the
        // scroll viewer are created here.
        InitializeComponent();
        Logger.Debug("PDFResultViewerNew:PDFResultViewerNew:Initialized");
        Zoom = new Dictionary<string, double>();
        BoundaryGrouper = new BoundaryGrouper<PositionEntry>();
        Navigation.NextResultClicked += Navigation_NextSearchResultClicked;
        Navigation.PreviousResultClicked += Navigation_PreviousSearchResultClicked;

        Navigation.ZoomLargerClicked += Navigation_ZoomLargerClicked;
        Navigation.ZoomSmallerClicked += Navigation_ZoomSmallerClicked;

        Navigation.NextPageClicked += Navigation_NextPageClicked;
        Navigation.PreviousPageClicked += Navigation_PreviousPageClicked;
        Navigation.FindTermChanged += Navigation_FindTermChanged;
        Navigation.PreviousFindClicked += Navigation_PreviousFindClicked;
        Navigation.NextFindClicked += Navigation_NextFindClicked;
        Navigation.CopySelectionClicked += Navigation_CopySelectionClicked;
        Navigation.SelectionClicked += Navigation_SelectionClicked;
        Navigation.MovementClicked += Navigation_MovementClicked;
        Navigation.PageNumberChanged += Navigation_PageNumberChanged;

        KeyUp += PDFImage_KeyUp;

        // Stays false until SetResult has loaded a document; UpdatePage and GetAllPDFPagesImages
        // do nothing while it is false.
        Initialized = false;
        TabMetadataText.Inlines.Add(new Run(Properties.Resources.Resources_Metadata));
        TabPreviewText.Inlines.Add(new Run(Properties.Resources.Resources_Preview));

        TabSummaryText.Inlines.Add(new Run(Properties.Resources.Resources_Summary));
        TabChatText.Inlines.Add(new Run(Properties.Resources.Resources_Chat));
        // Enables result navigation, page numbers, zoom, drag/select, find and copy on the
        // navigation bar; the AI group is added on the next line.
        Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ResultNavigation | ResultNavigation.NavigationGroup.PageNumbers | ResultNavigation.NavigationGroup.ZoomInOut | ResultNavigation.NavigationGroup.MovementSelection | ResultNavigation.NavigationGroup.FindInDocument | ResultNavigation.NavigationGroup.CopyText;
        Navigation.CurrentNavigationSet |= ResultNavigation.NavigationGroup.AI;
        Navigation.SimilaritySearchClicked += Navigation_SimilaritySearchClicked;
        Navigation.SummaryClicked += Navigation_SummaryClicked;
        Navigation.ChatClicked += Navigation_ChatClicked;
        TabControl.SelectionChanged += TabControl_SelectionChanged;
        Logger.Debug("PDFResultViewerNew:PDFResultViewerNew:Done");
    }

    public void Navigation_ChatClicked(object sender, RoutedEventArgs e)
    {
        // SetResult hides the chat tab unless a stored history exists, so clicking chat has to
        // make it visible first.
        TabChat.Visibility = Visibility.Visible;
        TabControl.SelectedItem = TabChat;
    }

    public event SummaryChatEventHandler SummaryClicked;
    public void Navigation_SummaryClicked(object sender, RoutedEventArgs e)
    {
        // When a summary already exists, the user can switch to it (Yes). Any other answer falls
        // through and starts a new summary.
        if (SummaryAvailable)
        {
            MessageBoxResult result = SizeableMessageBox.Show(Properties.Resources.Resources_SummaryExists,
            Properties.Resources.Resources_SummaryExistsText,
            MessageBoxButton.YesNoCancel, DefaultMessageBoxButton.Yes,
            MessageBoxImage.Information,
            new()
            {
                { DefaultMessageBoxButton.No, Properties.Resources.Resources_CreateNewSummary },
                { DefaultMessageBoxButton.Yes, Properties.Resources.Resources_ShowExistingSummary }
            });
            if(result == MessageBoxResult.Yes)
            {
                TabControl.SelectedItem = TabSummary;
                return;
            }
        }
        // The text is read on the UI thread before the dialog opens, because the background task
        // below must not touch Document through the control.
        var txt = Document.GetTextContent();

        StartSummary? dialog = null;
        // Page images are only offered for documents of at most 35 pages, since
        // GetAllPDFPagesImages renders every page at a 3072 pixel target. Longer documents, or no
        // loaded handle (null compares as false), get text only.
        if (PDFHandle?.NumPages <= 35)
        {
            dialog = new StartSummary(txt, GetAllPDFPagesImages());
        }
        else
        {
            dialog = new StartSummary(txt, null);
        }

        if (dialog.ShowDialog() == true)
        {
            // Batch mode skips the tab and the progress circle; its result arrives later through
            // BatchDone.
            if(!dialog.DoBatch)
            { 
                TabSummary.Visibility = Visibility.Visible;
                TabControl.SelectedItem = TabSummary;
                // A fresh Guid lets the progress circle track this request separately from earlier
                // ones.
                CurrentGuid = Guid.NewGuid();
                SummaryProgressCircle.ClearProgressStates();
                SummaryProgressCircle.Init(CurrentGuid, true);
                SummaryProgressCircle.SetProgressStatusStarted(CurrentGuid);
            }
            // The AI request runs off the UI thread; all control updates go back through
            // Dispatcher.Invoke. The document and its hash are taken before the task starts, so
            // the result is stored under the keys of that document.
            var summaryDocument = Document;
            // Uses the same key rule as SetResult and BatchDone: FullBinaryHash when it is not
            // blank, otherwise the hash of the page text. This lets all three find the same cache
            // entry.
            var summaryHash = string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? this.DocumentAlternateHash : Document.FullBinaryHash;
            Task.Run(() =>
            {
                try
                {
                    double costs = 0;
                    string result = "";
                    var aaset = Settings.Load();
                    var cache = new AICache(aaset);
                    var filenameWithExtension = Path.GetFileName(summaryDocument.FullPath);
                    string? batchfilename = null;
                    // The batch file name comes from the cache's own file name for this document,
                    // so a finished batch can later be matched to the cache entry.
                    if(dialog.DoBatch)
                    {
                        batchfilename = Path.GetFileName(cache.GetFilename(AIType.Summarize,filenameWithExtension,summaryHash,  summaryDocument.FullPathHashCode));
                    }
                    // Images are sent only when the dialog produced them and the user chose image
                    // analysis; otherwise the dialog text is summarized.
                    if (dialog.Images != null && dialog.DoImages)
                    {
                        (costs,result) = ChatCmd.Summarize.ProcessImageDocumentAnalysis(dialog.Provider, dialog.Images, false,dialog.TargetLanguageName, batchfilename);
                    }
                    else
                    {
                        (costs, result) = ChatCmd.Summarize.ProcessDocumentAnalysis(dialog.Provider,dialog.Text, false, dialog.TargetLanguageName,batchfilename);
                    }
                    Dispatcher.Invoke(() => 
                    { 
                        // Non-batch results are always cached under the captured keys. They are
                        // only displayed if the viewer still shows the same document, since
                        // SetResult may have loaded another one while the request ran.
                        if(!dialog.DoBatch)
                        {
                            cache.SaveDataToCache(AIType.Summarize, filenameWithExtension, summaryHash, summaryDocument.FullPathHashCode, result);
                            if (Document == summaryDocument)
                            {
                                this.Summary.SetData(result);
                                SummaryAvailable = true;
                            }
                        }
                        else
                        {
                            // In batch mode only the batch name is recorded; the summary itself is
                            // fetched from the cache once BatchDone reports it.
                            CurrentBatches.AddBatch(batchfilename);
                        }
                        SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid); 
                    });
                }
                catch (AIException ex)
                {
                    // AI errors show their message in the summary tab. Other errors below show a
                    // fixed text. Both paths finish the progress circle so it does not spin
                    // forever.
                    Dispatcher.Invoke(() => 
                    { 
                        Logger.Error(ex, "Error during AI summary generation");
                        this.Summary.SetData("Error: "+ex.Message);
                        SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid);
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => 
                    { 
                        Logger.Error(ex,"Error during summary generation");
                        this.Summary.SetData("Some error occured");
                        SummaryProgressCircle.SetProgressStatusFinished(CurrentGuid); 
                    });
                }
            });
        }

    }


    public event SimilarityEventHandler SimilaritySearchClicked;
    /// <summary>
    /// Forwards DocNum, which is -1 until SetResult has loaded a document, and only when someone
    /// subscribed.
    /// </summary>
    public void Navigation_SimilaritySearchClicked(object sender, RoutedEventArgs e)
    {
        if (SimilaritySearchClicked != null)
        {
            SimilaritySearchClicked(sender, new SimilarityEventArgs(DocNum));
        }
    }

    private bool selectionMode;
    /// <summary>
    /// The setter mirrors the mode into the navigation bar toggle so both stay in step.
    /// </summary>
    private bool SelectionMode
    {
        get { return selectionMode; }
        set { selectionMode = value; Navigation.SelectionMode = selectionMode; }
    }

    private void CopyToClipboard(string text)
    {
        ClipboardHelper.CopyToClipboard(text);
    }

    public void Navigation_CopySelectionClicked(object sender, RoutedEventArgs e)
    {
        // Copy acts on the active tab: summary, chat and metadata copy their own selection, and
        // the preview tab copies the PDF text selection.
        if(TabControl.SelectedItem == TabSummary)
        {
            Summary.CopySelectedTextToClipboard();
        }
        else if (TabControl.SelectedItem == TabChat)
        {
            Chat.CopySelectedTextToClipboard();
        }
        else if (TabControl.SelectedItem == TabMetadata)
        {
            Metadata.CopySelectedTextToClipboard();
        }
        else
        {
            // Both ends are needed. Min and Max handle a backward drag, so start 120 and end 80
            // copy characters 80 to 120 of SelectionPage.
            if (SelectionStart != null && SelectionEnd != null)
            {
                var text = PDFAnalyzer.GetPageSubstring(PDFHandle, SelectionPage, Math.Min(SelectionStart.Value, SelectionEnd.Value), Math.Max(SelectionStart.Value, SelectionEnd.Value));
                // The Windows clipboard requires a single-threaded apartment, so the copy runs on
                // a new thread set to STA.
                Thread t = new(() => { CopyToClipboard(text); });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                Marker.FlashCopyDoneMarker();
            }
        }
    }

    private void Navigation_PageNumberChanged(object sender, PageNumberEventArgs e)
    {
        // Clamps the typed number to 1..NumPages and then converts it to zero-based. Values 0 or 1
        // give index 0, and 50 on a 12-page document gives index 11.
        var tmp = 1;
        if (e.PageNumber > 1)
        {
            if (e.PageNumber > PDFHandle.NumPages) tmp = PDFHandle.NumPages; else tmp = e.PageNumber;
        }
        CurrentPage = tmp - 1;
        UpdatePage(CurrentPage);
        ScrollToPage(CurrentPage);
    }
    /// <summary>
    /// One view per page, in row order; Reinitialize replaces the whole list.
    /// </summary>
    private List<PDFView> PDFPages = new();
    /// <summary>
    /// Annotations per page index, filled by CreatePagePositions and drawn by ShowCurrentSelection
    /// as tooltip areas.
    /// </summary>
    private Dictionary<int, Annotation[]> AnnotationsPerPage = new Dictionary<int, Annotation[]>();


    private (double Top, double Left) FindNextOffset(int searchTermIndex, double topOffset, double leftOffset)
    {
        // Scans pages and their grouped hit positions in order and returns the first one strictly
        // after (topOffset, leftOffset). A hit qualifies if it is more than 1 unit lower, or on
        // the same line within 1 unit and more than 1 unit to the right. From (500, 0), a hit at
        // (500.5, 40) qualifies but (500.5, 0.5) does not. Only pages whose positions are already
        // computed are searched; (-1, -1) means none.
        foreach (var p in PDFPages)
        {
            foreach (var searchResult in p.GroupedResultPositions[searchTermIndex])
            {
                if (searchResult.Top > topOffset + 1 || (Math.Abs(searchResult.Top - topOffset) <= 1 && searchResult.Left > leftOffset + 1))
                {
                    return (searchResult.Top, searchResult.Left);
                }
            }
        }
        return (-1, -1);
    }

    private (double Top, double Left) FindPreviousOffset(int searchTermIndex, double topOffset, double leftOffset)
    {
        // Mirror of FindNextOffset: walks pages and hits backwards and returns the first one
        // strictly before (topOffset, leftOffset) under the same 1-unit tolerance, or (-1, -1).
        for (int i = PDFPages.Count - 1; i >= 0; i--)
        {
            var p = PDFPages[i];
            for (int j = p.GroupedResultPositions[searchTermIndex].Count - 1; j >= 0; j--)
            {
                var searchResult = p.GroupedResultPositions[searchTermIndex][j];
                if (searchResult.Top < topOffset - 1 || (Math.Abs(searchResult.Top - topOffset) <= 1 && searchResult.Left < leftOffset - 1))
                {
                    return (searchResult.Top, searchResult.Left);
                }
            }
        }
        return (-1, -1);
    }


    private async Task GoToNextSearchResult(int searchTermIndex, bool initial = false)
    {
        // On the initial jump the start is far above the document, so the very first hit
        // qualifies.
        double toffset = initial ? -1e+06 : PDFScrollViewer.VerticalOffset;
        double loffset = PDFScrollViewer.HorizontalOffset;
        double windowHeight = PDFScrollViewer.ActualHeight;

        var nextResultFound = FindNextOffset(searchTermIndex, toffset, loffset);

        // The last page with hits for this term whose top lies above the middle of the viewport.
        // Its hit positions may not be computed yet.
        var nextPageWithSearchResults = PDFPages.Where(x => x.TopOffset < toffset + windowHeight / 2 && SearchResultsPerPage[searchTermIndex].ContainsKey(x.PageNumber)).LastOrDefault();

        // The candidate is not trusted when none was found, when it lies below the bottom of that
        // page (so the page's own hits may still be missing), or when no such page exists.
        if (nextResultFound.Top < 0 || (nextPageWithSearchResults?.BottomOffset < nextResultFound.Top) == true || nextPageWithSearchResults == null)
        {

            if (nextPageWithSearchResults != null)
            {
                // Rendering the page computes its hit positions, so the search is repeated from
                // the same offsets.
                UpdatePage(nextPageWithSearchResults.PageNumber);
                nextResultFound = FindNextOffset(searchTermIndex, toffset, loffset);
            }
            else
            {
                // No page qualifies, so the search wraps to the first page with hits, renders it,
                // searches from the top and flashes the end-of-document marker.
                nextPageWithSearchResults = PDFPages.Where(x => SearchResultsPerPage[searchTermIndex].ContainsKey(x.PageNumber)).FirstOrDefault();

                if (nextPageWithSearchResults != null)
                {
                    UpdatePage(nextPageWithSearchResults.PageNumber);
                    nextResultFound = FindNextOffset(searchTermIndex, -2, 0);
                    Marker.FlashEndOfDocumentMarker();
                }
                else if (initial)
                {
                    // Initial load without any hits renders up to the first three pages so the
                    // preview is not empty.
                    UpdatePage(0);
                    if (PDFHandle.NumPages >= 2) UpdatePage(1);
                    if (PDFHandle.NumPages >= 3) UpdatePage(2);
                }
            }
        }

        if (nextResultFound.Top >= 0)
        {
            PDFScrollViewer.ScrollToVerticalOffset(nextResultFound.Top);
            PDFScrollViewer.ScrollToHorizontalOffset(nextResultFound.Left);
        }
        else
        {
            // Nothing ahead, so the search wraps to the first computed hit. The end-of-document
            // marker flashes in either case.
            nextResultFound = FindNextOffset(searchTermIndex, -2, -2);
            if (nextResultFound.Top >= 0)
            {
                PDFScrollViewer.ScrollToVerticalOffset(nextResultFound.Top);
                PDFScrollViewer.ScrollToHorizontalOffset(nextResultFound.Left);
            }
            else if (initial)
            {
                PDFScrollViewer.ScrollToVerticalOffset(0);
                PDFScrollViewer.ScrollToHorizontalOffset(0);
            }
            Marker.FlashEndOfDocumentMarker();
        }
        // Programmatic scrolls also need the visible pages rendered and the cursor updated.
        UpdatePagesAroundNewScrollPosition(PDFScrollViewer);

    }

    /// <summary>
    /// Same steps as GoToNextSearchResult, going upward. The page considered is the last one with
    /// hits whose bottom lies more than half a viewport above the current offset.
    /// </summary>
    private async Task GoToPreviousSearchResult(int searchTermIndex)
    {
        double toffset = PDFScrollViewer.VerticalOffset;
        double loffset = PDFScrollViewer.HorizontalOffset;
        double windowHeight = PDFScrollViewer.ActualHeight;

        var previousResultFound = FindPreviousOffset(searchTermIndex, toffset, loffset);

        var previousPageWithSearchResults = PDFPages.Where(x => x.BottomOffset < toffset - windowHeight / 2 && SearchResultsPerPage[searchTermIndex].ContainsKey(x.PageNumber)).LastOrDefault();
        if (previousResultFound.Top < 0 || previousPageWithSearchResults?.TopOffset > previousResultFound.Top)
        {
            if (previousPageWithSearchResults != null)
            {
                UpdatePage(previousPageWithSearchResults.PageNumber);
                previousResultFound = FindPreviousOffset(searchTermIndex, toffset, loffset);
            }
            else
            {
                var lastPage = PDFPages.Where(x => SearchResultsPerPage[searchTermIndex].ContainsKey(x.PageNumber)).LastOrDefault();
                if (lastPage != null)
                {
                    UpdatePage(lastPage.PageNumber);
                    // Searches from the bottom of the last page with hits to find the document's
                    // last hit.
                    previousResultFound = FindPreviousOffset(searchTermIndex, double.MaxValue, 0);
                    // When that last hit is where the view already is (within 1 unit), Top is set
                    // to -1 so the fallback branch below handles it.
                    if (Math.Abs(previousResultFound.Top - toffset) < 1) previousResultFound.Top = -1;
                    else Marker.FlashEndOfDocumentMarker();
                }
            }
        }
        if (previousResultFound.Top >= 0)
        {
            PDFScrollViewer.ScrollToVerticalOffset(previousResultFound.Top);
            PDFScrollViewer.ScrollToHorizontalOffset(previousResultFound.Left);
            UpdatePagesAroundNewScrollPosition(PDFScrollViewer);
        }
        else
        {
            previousResultFound = FindPreviousOffset(searchTermIndex, double.MaxValue, 0);
            if (previousResultFound.Top >= 0)
            {
                PDFScrollViewer.ScrollToVerticalOffset(previousResultFound.Top);
                PDFScrollViewer.ScrollToHorizontalOffset(previousResultFound.Left);
            }
            UpdatePagesAroundNewScrollPosition(PDFScrollViewer);
            Marker.FlashEndOfDocumentMarker();
        }
    }

    private void Navigation_FindTermChanged(object sender, TextModifiedEventArgs e)
    {

        try
        {
            // The lock is shared with SetResult, RefineAllPositions and CreatePagePositions, which
            // read SearchResultsPerPage from other threads.
            lock (this)
            {
                SearchResultsPerPage[1] = ParserInitialization.GetLuceneSearcher().GetSearchResultsForDocumentWithOffsets(Document, e.Text, null, true);
            }
            // A non-blank term with no hits only flashes the marker and returns, without
            // re-rendering or changing the count.
            if ((SearchResultsPerPage[1] == null || !SearchResultsPerPage[1].Any()) && !string.IsNullOrWhiteSpace(e.Text))
            {
                Marker.FlashNoResultsFoundMarker();
                return;
            }
            // Find highlights are drawn into the page bitmaps and grouped positions, so every page
            // is cleared and the visible ones are rendered again before jumping.
            ClearAllPagesAndReinitialize(PDFScrollViewer);
            // initial is true so the jump starts from the top of the document and lands on the
            // first find hit.
            GoToNextSearchResult(1, true);
            Navigation.ClearFindTextBoxError();
            if (string.IsNullOrWhiteSpace(e.Text))
            {
                Navigation.SetNumSearchResults(0);
            }
            else
            {
                Navigation.SetNumSearchResults(SearchResultsPerPage[1].Count);
            }
        }
        catch (QueryParseException ex)
        {
            // Parse errors are shown in the find box at the reported position, and the count is
            // reset.
            Navigation.SetFindTextBoxErrorMessage(ex.Message, ex.Position);
            Navigation.SetNumSearchResults(0);
        }
    }

    private void PDFImage_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
        {
            Console.WriteLine("Copy");
        }
    }

    private void PDFImage_MouseUp(object sender, MouseButtonEventArgs e)
    {
        (sender as Image)?.ReleaseMouseCapture();
        // Ends the press so a coasting thread started earlier stops.
        NewClick = false;
        // Coasting starts only if the last drag step moved more than 1 unit on both axes.
        if ( LastDelta != null && (Math.Abs(LastDelta.Value.X) > 1 && Math.Abs(LastDelta.Value.Y) > 1))
        {

            Thread t = new(() =>
            {
                try
                {
                    // Coasting starts from the largest of the kept recent deltas.
                    var delta = new Vector(0, 0);
                    foreach(var d in LastDeltas)
                    {
                        if(d.VectorDelta.Length > delta.Length) delta = d.VectorDelta;
                    }

                    // Each step scrolls by the delta on the UI thread, waits 40 ms and divides the
                    // delta by 1.1, for at most 540 steps. Starting at Y = 20, the steps with |Y|
                    // ≥ 0.8 are the first 34 (20 / 1.1^33 ≈ 0.86), so Y stops after about 1.4 s.
                    // The delta is subtracted because the content follows the pointer.
                    for (int i = 0; i < 540; i++)
                    {
                        bool stillScrolling = false;
                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                if (Math.Abs(delta.X) >= 0.8)
                                {
                                    PDFScrollViewer.ScrollToHorizontalOffset(PDFScrollViewer.HorizontalOffset - delta.X);
                                    stillScrolling = true;
                                }
                                if (Math.Abs(delta.Y) >= 0.8)
                                {
                                    PDFScrollViewer.ScrollToVerticalOffset(PDFScrollViewer.VerticalOffset - delta.Y);
                                    stillScrolling = true;
                                }
                            }
                            catch
                            {

                            }
                        });

                        // The loop stops once both components fall below 0.8, or when a new press
                        // sets NewClick.
                        if (!stillScrolling)
                        {
                            break;
                        }
                        if (NewClick)
                        {
                            break;
                        }
                        delta.X /= 1.1;
                        delta.Y /= 1.1;
                        Thread.Sleep(40);
                    }
                }
                catch
                {

                }
            });
            t.Start();
        }
    }


    private int? SelectionStart { get; set; } = null;
    private int? SelectionEnd { get; set; } = null;

    private void PDFImage_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Image image)
        {
            // Capturing the mouse keeps moves and the release coming to this image even when the
            // pointer leaves it.
            image.CaptureMouse();
            NewClick = true;
            // Drag tracking is reset so a new drag does not reuse deltas from the previous one.
            LastDelta = null;
            LastDeltas.Clear();
            if (SelectionMode)
            {
                ClearCurrentSelection();
                var view = FindPageByImage(image);
                if (view != null)
                {
                    SelectionPage = view.PageNumber;
                    var p = e.GetPosition(image);
                    // Scales the click position to page units: the fraction of the displayed image
                    // times the page size of CurrentPage. A click at x 300 on a 600-wide image of
                    // a 612-wide page gives 306.
                    var querypoint = DetermineCharBoxHit(view, (p.X / image.ActualWidth) * PDFHandle.PageSize[CurrentPage].Width, (p.Y / image.ActualHeight) * PDFHandle.PageSize[CurrentPage].Height);
                    if (querypoint >= 0)
                    {
                        SelectionStart = querypoint;
                    }

                }
            }
        }
    }



    /// <summary>
    /// Finds the view that owns the image by reference; returns null if none does.
    /// </summary>
    private PDFView? FindPageByImage(Image image)
    {
        foreach(var i in PDFPages)
        {
            if (i.Image == image)
            {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// Measured against PDFResultMainFrame instead of the image, so a delta reflects pointer
    /// movement and not the image moving under the pointer while it scrolls.
    /// </summary>
    private System.Windows.Point? LastPosition { get; set; } = null;
    private Vector? LastDelta { get; set; } = null;

    /// <summary>
    /// With the left button down, selection mode extends SelectionEnd to the nearest character and
    /// redraws the selection, while drag mode scrolls by the pointer delta. With the button up,
    /// LastPosition is cleared so the next drag starts fresh, and selection mode shows an I-beam
    /// over text.
    /// </summary>
    private void PDFResultMainFrame_MouseMove(object sender, MouseEventArgs e)
    {

        if (sender is Image image)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var current = e.GetPosition(PDFResultMainFrame);
                if (SelectionMode)
                {
                    if (SelectionStart != null)
                    {
                        var view = FindPageByImage(image);
                        if (view != null)
                        {
                            var p = e.GetPosition(image);
                            var querypoint = DetermineCharBoxHit(view, (p.X / image.ActualWidth) * PDFHandle.PageSize[CurrentPage].Width, (p.Y / image.ActualHeight) * PDFHandle.PageSize[CurrentPage].Height);
                            if (querypoint >= 0)
                            {
                                SelectionEnd = querypoint;
                                ShowCurrentSelection();
                            }
                        }
                    }
                }
                else
                {
                    if (LastPosition != null)
                    {
                        LastDelta = current - LastPosition.Value;
                        var now = DateTime.Now;
                        LastDeltas.Add((LastDelta.Value, now));
                        // Keeps only deltas from the last second, newest first, at most three.
                        LastDeltas = LastDeltas.Where(x=>x.Date >= now.AddSeconds(-1)).OrderByDescending(x=>x.Date).Take(3).ToList();
                        if (LastDelta.Value.X != 0)
                        {
                            PDFScrollViewer.ScrollToHorizontalOffset(PDFScrollViewer.HorizontalOffset - LastDelta.Value.X);
                        }
                        if (LastDelta.Value.Y != 0)
                        {
                            PDFScrollViewer.ScrollToVerticalOffset(PDFScrollViewer.VerticalOffset - LastDelta.Value.Y);
                        }
                    }
                }
                LastPosition = current;
            }
            else
            {
                LastPosition = null;
                if (SelectionMode)
                {
                    var view = FindPageByImage(image);
                    if (view != null)
                    {
                        var p = e.GetPosition(image);
                        var querypoint = DetermineCharBoxHit(view, (p.X / image.ActualWidth) * PDFHandle.PageSize[CurrentPage].Width, (p.Y / image.ActualHeight) * PDFHandle.PageSize[CurrentPage].Height);
                        PDFScrollViewer.Cursor = querypoint >= 0 ? Cursors.IBeam : null;
                    }
                }
            }
        }
    }


    private int DetermineCharBoxHit(PDFView view, double x, double y)
    {
        // Picks the character point closest to (x, y) by squared distance. A hit counts within 8
        // units (64 squared): dx 5, dy 6 gives 61, a hit; dx 6, dy 6 gives 72, a miss. An empty
        // box list yields null and so -1.
        var hit = view.CharBoundingBoxes.Select((p, i) =>
        {
            var dx = p.X - x;
            var dy = p.Y - y;
            double dist = dx * dx + dy * dy;
            return new { i, dist };
        }).OrderBy(p => p.dist).FirstOrDefault();
        if (hit == null || hit.dist > 64) return -1;
        return hit.i;
    }

    public void Navigation_ZoomSmallerClicked(object sender, RoutedEventArgs e)
    {
        // Zoom is stored per lower-cased file type and defaults to 1. Shrinking is refused once
        // the result would reach 0.5 or below.
        var zoom = Zoom.ContainsKey(Document.FileType.ToLower()) ? Zoom[Document.FileType.ToLower()] : 1;
        if (zoom / Constants.ZoomFactor > 0.5)
        {
            var w = PDFScrollViewer.ScrollableWidth;
            var oldh = PDFScrollViewer.HorizontalOffset;
            zoom /= Constants.ZoomFactor;
            Zoom[Document.FileType.ToLower()] = zoom;
            SetPageSizes();
            var oldp = PDFScrollViewer.VerticalOffset;
            // The vertical offset is scaled by the same factor so roughly the same spot stays in
            // view. The horizontal offset keeps its share of the scrollable width, but only when
            // there was horizontal scrolling before.
            PDFScrollViewer.ScrollToVerticalOffset(oldp / Constants.ZoomFactor);
            if (w > 0)
            {
                var newWidth = PDFScrollViewer.ScrollableWidth;
                PDFScrollViewer.ScrollToHorizontalOffset(oldh * newWidth / w);
            }
        }
    }

    public void Navigation_ZoomLargerClicked(object sender, RoutedEventArgs e)
    {
        var zoom = Zoom.ContainsKey(Document.FileType.ToLower()) ? Zoom[Document.FileType.ToLower()] : 1;
        // Growing is refused once the result would reach 4 or above.
        if (zoom * Constants.ZoomFactor < 4)
        {
            var w = PDFScrollViewer.ScrollableWidth;
            var oldw = PDFScrollViewer.HorizontalOffset;
            zoom *= Constants.ZoomFactor;
            Zoom[Document.FileType.ToLower()] = zoom;
            SetPageSizes();
            var oldp = PDFScrollViewer.VerticalOffset;
            PDFScrollViewer.ScrollToVerticalOffset(oldp * Constants.ZoomFactor);
            // With no horizontal scrolling before the zoom, the new view is centered horizontally.
            // Otherwise the old offset keeps its share of the scrollable width.
            if (w <= 0)
            {
                var newWidth = PDFScrollViewer.ScrollableWidth;

                if (newWidth > 0)
                {
                    PDFScrollViewer.ScrollToHorizontalOffset(newWidth / 2);
                }
            }
            else
            {
                var newWidth = PDFScrollViewer.ScrollableWidth;
                PDFScrollViewer.ScrollToHorizontalOffset(oldw * newWidth / w);
            }
        }
    }

    /// <summary>
    /// Set by UpdatePage so the next layout pass redraws the selection once image sizes are final.
    /// </summary>
    private bool NextRunSelectionUpdate { get; set; } = false;

    private void PDFImage_LayoutUpdated(object sender, EventArgs e)
    {
        // Fires for every page image, so work is done only while visible and only when the
        // container size has actually changed since the last pass.
        if (Visibility == Visibility.Visible)
        {
            if(NextRunSelectionUpdate)
            {
                ShowCurrentSelection();
                NextRunSelectionUpdate = false;
            }
            if (PDFImageContainer.ActualWidth != ContainerLastWidth || PDFImageContainer.ActualHeight != ContainerLastHeight)
            {
                SetPageSizes();
                MakeSureOnlyVisiblePagesAreRendered(PDFScrollViewer);
                ContainerLastHeight = PDFImageContainer.ActualHeight;
                ContainerLastWidth = PDFImageContainer.ActualWidth;
            }
        }
    }

    /// <summary>
    /// Returns the scroll viewer holding the page stack.
    /// </summary>
    public UIElement GetDisplayElement()
    {
        return PDFScrollViewer;
    }

    public void Navigation_PreviousSearchResultClicked(object sender, RoutedEventArgs e)
    {
        // Index 0 is the search term from the result list; index 1 is the in-document find term.
        GoToPreviousSearchResult(0);
    }

    public void Navigation_NextSearchResultClicked(object sender, RoutedEventArgs e)
    {
        GoToNextSearchResult(0);
    }

    public void Navigation_NextFindClicked(object sender, RoutedEventArgs e)
    {
        GoToNextSearchResult(1);
    }

    public void Navigation_PreviousFindClicked(object sender, RoutedEventArgs e)
    {
        GoToPreviousSearchResult(1);
    }

    public void Navigation_PreviousPageClicked(object sender, RoutedEventArgs e)
    {
        ClearCurrentSelection();
        // Wraps around: on a 10-page document, index 0 goes to (0 - 1 + 10) % 10 = 9. The end
        // marker flashes whenever the last page is reached.
        CurrentPage = (CurrentPage - 1 + PDFHandle.NumPages) % PDFHandle.NumPages;
        UpdatePage(CurrentPage);
        ScrollToPage(CurrentPage);
        if (CurrentPage == PDFHandle.NumPages - 1) Marker.FlashEndOfDocumentMarker();
    }

    public void Navigation_NextPageClicked(object sender, RoutedEventArgs e)
    {
        ClearCurrentSelection();
        // Wraps from the last index to 0 (9 + 1 = 10, % 10 = 0) and flashes the end marker on page
        // 0.
        CurrentPage = (CurrentPage + 1) % PDFHandle.NumPages;
        UpdatePage(CurrentPage);
        ScrollToPage(CurrentPage);
        if (CurrentPage == 0) Marker.FlashEndOfDocumentMarker();
    }

    /// <summary>
    /// -1 until SetResult has loaded a document.
    /// </summary>
    private int DocNum { get; set; }=-1;
    private IndexedTextInformation Document { get; set; }
    /// <summary>
    /// Hash of the page text, used as the cache key whenever FullBinaryHash is blank.
    /// </summary>
    private string DocumentAlternateHash { get; set; }
    /// <summary>
    /// Identifies the current run for the progress circles.
    /// </summary>
    private Guid CurrentGuid { get; set; }

    private bool Initialized { get; set; }
    private int LastWidth = -1;
    private int LastHeight = -1;
    private int? LastSelectionEnd =null;
    /// <summary>
    /// Page on which the selection started; all selection drawing and copying use this page.
    /// </summary>
    private int SelectionPage { get; set; } = 0;

    private void Reinitialize()
    {
        // Rebuilds the grid with one auto-height row per page. Each row holds an image without a
        // source and a half-transparent overlay canvas. The lock keeps background threads from
        // reading PDFPages while the list is replaced.
        if (PDFHandle != null)
        {
            lock (this)
            {
                PDFGrid.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

                PDFGrid.RowDefinitions.Clear();
                PDFGrid.Children.Clear();

                PDFPages = new List<PDFView>();

                for (int i = 0; i < PDFHandle.PageSize.Length; i++)
                {
                    var rd = new RowDefinition() { Height = GridLength.Auto };
                    PDFGrid.RowDefinitions.Add(rd);

                    var outerGrid = new Grid { FocusVisualStyle = null, Margin = new Thickness(0, 5, 0, 5) };

                    var img = new Image { FocusVisualStyle = null };

                    #region "Canvas stuff"

                    // Binding the canvas size to the image keeps overlay rectangles, scaled by
                    // image size, aligned with the page.
                    var bindingWidth = new Binding("Width") { Source = img };
                    var bindingHeight = new Binding("Height") { Source = img };


                    // The overlay starts without hit testing so mouse events reach the image;
                    // ShowCurrentSelection turns it on for pages with annotations so tooltips
                    // work.
                    var canvas = new Canvas() { FocusVisualStyle = null, Opacity = 0.5, IsHitTestVisible = false };
                    canvas.SetBinding(WidthProperty, bindingWidth);
                    canvas.SetBinding(HeightProperty, bindingHeight);

                    #endregion

                    _ = outerGrid.Children.Add(img);
                    _ = outerGrid.Children.Add(canvas);


                    _ = PDFGrid.Children.Add(outerGrid);
                    Grid.SetRow(outerGrid, i);
                    Grid.SetRowSpan(outerGrid, 1);
                    // Every page image gets the layout, drag and selection handlers.
                    img.LayoutUpdated += PDFImage_LayoutUpdated;
                    img.MouseMove += PDFResultMainFrame_MouseMove;
                    img.MouseUp += PDFImage_MouseUp;
                    img.MouseDown += PDFImage_MouseDown;
                    PDFPages.Add(new PDFView(canvas, img, outerGrid));
                }

                // Sizes and row offsets must exist before any scrolling or rendering can use
                // TopOffset.
                SetPageSizes();
                PDFScrollViewer.ScrollToTop();
            }
        }
    }

    /// <summary>
    /// Relies on TopOffset values set by SetPageSizes.
    /// </summary>
    private void ScrollToPage(int pagenumber)
    {
        PDFScrollViewer.ScrollToVerticalOffset(PDFPages[pagenumber].TopOffset);
    }

    private void SetPageSizes()
    {
        try
        {
            // Device pixel size comes from DPI and zoom. Dividing the bitmap size by the DPI scale
            // gives layout units: at 150% (M11 = 1.5), a 1500-pixel bitmap becomes 1000 units.
            var matrix = GetDisplayMatrix();
            var (newWidth, newHeight) = CalcRealDisplayDimension(matrix);

            for (int i = 0; i < PDFPages.Count; i++)
            {
                var (w, h) = PDFRenderer.GetBitmapSize(PDFHandle, newWidth, newHeight, CurrentPage);
                var realw = w / matrix.M11;
                var realh = h / matrix.M22;
                PDFPages[i].Image.Width = realw;
                PDFPages[i].Image.Height = realh;


            }

            // Forces layout so the row offsets read below reflect the new image sizes.
            PDFGrid.UpdateLayout();
            for (int i = 0; i < PDFGrid.RowDefinitions.Count; i++)
            {
                PDFPages[i].TopOffset = PDFGrid.RowDefinitions[i].Offset;
                PDFPages[i].BottomOffset = PDFPages[i].TopOffset + PDFGrid.RowDefinitions[i].ActualHeight;
                PDFPages[i].PageNumber = i;
            }
            // Old bitmaps and highlight positions no longer match the new sizes, so all pages are
            // cleared and the visible ones re-rendered.
            ClearAllPagesAndReinitialize(PDFScrollViewer);

        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Reacts only if either hash matches the current document, using the same key rule as
    /// SetResult, and then shows the summary from the cache if one is stored.
    /// </summary>
    public void BatchDone(string hash1, string hash2)
    {
        if(hash1.Equals(string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? this.DocumentAlternateHash : Document.FullBinaryHash, StringComparison.InvariantCultureIgnoreCase)
            || hash2.Equals(Document.FullPathHashCode, StringComparison.InvariantCultureIgnoreCase))
        {
            var aaset = Settings.Load();
            var cache = new AICache(aaset);
            var (summaryData, summaryfilename) = cache.GetDataFromCache<string>(AIType.Summarize, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? this.DocumentAlternateHash : Document.FullBinaryHash,  Document.FullPathHashCode);
            if (summaryfilename != null)
            {
                SetupSummaryTab(summaryData);
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="type"></param>
    /// <param name="documentid"></param>
    /// <param name="searchterm"></param>
    public void SetResult(IndexType type, string documentid, string searchterm, int? docNum)
    {
        // State from the previous document is reset on the UI thread before loading starts. Zero
        // container sizes force the next layout pass to resize the pages.
        SummaryAvailable = false;
        DocNum = -1;
        Initialized = false;

        SelectionStart = null;
        SelectionEnd = null;
        ContainerLastWidth = 0;
        ContainerLastHeight = 0;

        CurrentGuid = Guid.NewGuid();

        ProgressCircle.ClearProgressStates();
        ProgressCircle.Init(CurrentGuid, true);
        ProgressCircle.SetProgressStatusStarted(CurrentGuid);
        Visibility = Visibility.Visible;
        // Loading, hashing and searching run off the UI thread. Everything that touches controls
        // is sent back through Dispatcher.Invoke at Render priority.
        Task.Run(() =>
        {
            try
            {
                var aaset = Settings.Load();
                var lsn = ParserInitialization.GetLuceneSearcher(aaset);
                var document = lsn.GetDocumentByIndexAndId(type, documentid);
                Document = document;
                DocNum = document.DocNum;

                // Page contents are separated by a fixed marker. Rejoining them with single spaces
                // gives the text that is hashed for the alternate cache key.
                string res = string.Join(" ",Document.PageContents.Split(" FF6CB882BEF74F61BC5D358CDE08455E ", StringSplitOptions.None));
                DocumentAlternateHash = Hasher.Hash(res);

                // Bytes come from the PDF cache keyed by path hash when present; otherwise they
                // are read from the file through a compressed-file stream.
                if (PDFCache.FileExists(document.FullPathHashCode))
                {
                    PDFData = PDFCache.GetPDFFromCache(document.FullPathHashCode);
                }
                else
                {
                    try
                    {
                        // Any earlier stream cascade is disposed before being replaced, and
                        // failures to dispose are ignored.
                        CurrentStreamCascade?.Dispose();
                    }
                    catch
                    {

                    }
                    CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(document.FullPath, CancellationToken.None);
                    PDFData = CurrentStreamCascade.GetFileContent();
                }
                var dt = ParserInitialization.CreateFormatsWithParserConfiguration();
                var fp = dt[document.Extension];
                var cache = new AICache(aaset);
                string filenameWithExtension = Path.GetFileName(Document.FullPath);
                var (summaryData, summaryfilename) = cache.GetDataFromCache<string>(AIType.Summarize, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? this.DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);

                var (chatHistory, chatfilename) = cache.GetDataFromCache<ChatHistory>(AIType.Chat, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? this.DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);
                string chatfn = cache.GetFilename(AIType.Chat, filenameWithExtension, string.IsNullOrWhiteSpace(Document.FullBinaryHash) ? this.DocumentAlternateHash : Document.FullBinaryHash, Document.FullPathHashCode);

                // Passed to the chat control so each change to the history is saved under this
                // document's chat cache file.
                var saveChat = new Action<ChatHistory>(x => cache.SaveDataToCache(chatfn, x));

                PDFHandle = PDFAnalyzer.PreparePDF(PDFData);
                lock (this)
                {
                    // Two dictionaries keyed by page number: [0] holds hits for the result-list
                    // term (narrowed by docNum) and [1] holds find hits, which start empty.
                    SearchResultsPerPage = new Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>[2];
                    SearchResultsPerPage[0] = lsn.GetSearchResultsForDocumentWithOffsets(document, searchterm, docNum, true);
                    SearchResultsPerPage[1] = new Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>();
                }
                Dispatcher.Invoke(() =>
                {
                    // Reset first because Reinitialize reaches GetDisplayMatrix, which indexes
                    // PDFPages by CurrentPage.
                    CurrentPage = 0;

                    Navigation.SetUpAINavigation(aaset);

                    Reinitialize();
                    ProgressCircle.SetProgressStatusFinished(CurrentGuid);
                    try
                    {
                        // Must be true before the first jump, since UpdatePage does nothing
                        // otherwise.
                        Initialized = true;
                        GoToNextSearchResult(0, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "PDFResultViewerNew:SetResult1");
                        ShowNoPreviewAvailable(NoPreviewType.Doc);
                    }

                    ResultTitle.SetFilename(document.FullPath);

                    try
                    {
                        Metadata.SetMetadata(lsn, document.Metadata, searchterm, docNum);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "PDFResultViewerNew:SetResult2");
                        ShowNoPreviewAvailable(NoPreviewType.Meta);
                    }
                    // The metadata tab is shown only when metadata exists. Tabs whose content has
                    // hits get a yellow marker.
                    TabMetadata.Visibility = Metadata.MetadataSet != null && Metadata.MetadataSet.Any() ? Visibility.Visible : Visibility.Hidden;

                    TabMetadataColor.Background = Metadata.HasSearchResults ? Brushes.Yellow : Brushes.Transparent;

                    TabPreviewColor.Background = SearchResultsPerPage[0].Any() ? Brushes.Yellow : Brushes.Transparent;


                    // AI tabs start hidden and are shown only when cached data exists.
                    TabSummary.Visibility = Visibility.Hidden;
                    TabChat.Visibility = Visibility.Hidden;
                    
                    if (summaryfilename != null)
                    {
                        SetupSummaryTab(summaryData);
                    }
                    Chat.SetDocument(Document.GetTextContent());
                    if (aaset.AISettings.UseAI)
                    {
                        var (Model, _) = aaset.AISettings.GetModelInformation(PromptInfo.CountTokens(Document.GetTextContent()));
                        this.Chat.SetModel(Model.CreateModel(aaset.AISettings), saveChat, aaset.AISettings.UseAI);
                    }
                    else
                    {
                        this.Chat.ShowHideChatInputPanel(false);
                    }
                    if (chatfilename != null)
                    {
                        SetupChatTab(chatHistory);
                    }

                    // The documents tab is chosen unless metadata exists, the preview has no hits
                    // and no docNum was given. In that case, metadata hits select the metadata
                    // tab. Example: metadata present, 0 preview hits, docNum null, metadata hits →
                    // metadata tab.
                    if (!(Metadata.MetadataSet != null && Metadata.MetadataSet.Any() && !SearchResultsPerPage[0].Any()) || docNum != null)
                    {
                        TabControl.SelectedItem = TabDocuments;
                    }
                    else if (Metadata.HasSearchResults)
                    {
                        TabControl.SelectedItem = TabMetadata;
                    }
                    else
                    {
                        TabControl.SelectedItem = TabDocuments;
                    }
                }, priority: DispatcherPriority.Render);
            }
            catch (Exception ex)
            {
                // Any loading failure shows the general no-preview panel.
                Logger.Error(ex, "PDFResultViewerNew:SetResult3");
                ShowNoPreviewAvailable(NoPreviewType.All);
            }
        });
    }

    private void SetupSummaryTab(string? summarytext)
    {
        // Shows the summary tab with the given text and marks a summary as available.
        TabSummary.Visibility = Visibility.Visible;

        Summary.SetData(summarytext);
        SummaryAvailable = true;
    }

    private void SetupChatTab(ChatHistory? chat)
    {
        // Shows the chat tab and loads the stored history.
        TabChat.Visibility = Visibility.Visible;

        Chat.SetChatHistory(chat);
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Lets the chat control react when its tab becomes active.
        if (TabControl.SelectedItem == TabChat)
        {
            Chat.SetActiveTab();
        }
    }

    public void SetNewChatModel(Settings aaset)
    {
        // The model is chosen from the token count of the document text; with AI off, the chat
        // input is hidden.
        if (aaset.AISettings.UseAI)
        {
            var (Model, _) = aaset.AISettings.GetModelInformation(PromptInfo.CountTokens(Document.GetTextContent()));
            this.Chat.SetModel(Model.CreateModel(aaset.AISettings), aaset.AISettings.UseAI);
        }
        else
        {
            this.Chat.ShowHideChatInputPanel(aaset.AISettings.UseAI);
        }
    }

    private void ShowNoPreviewAvailable(NoPreviewType type)
    {
        // Runs through Dispatcher.Invoke so it can be called from the loading task as well as from
        // the UI thread.
        Dispatcher.Invoke(() =>
        {
            if(type == NoPreviewType.Doc)
            {
                this.NoPreviewAvailableDoc.Visibility = Visibility.Visible;
            }else if(type == NoPreviewType.Meta)
            {
                this.NoPreviewAvailableMeta.Visibility = Visibility.Visible;
            }
            else
            {
                this.NoPreviewAvailable.Visibility = Visibility.Visible;
            }

        });
    }

    /// <summary>
    /// Two dictionaries, [0] for result-list hits and [1] for find hits, each mapping a page number
    /// to its hit offset ranges.
    /// </summary>
    private Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>[] SearchResultsPerPage { get; set; }

    public void InitDocument()
    {
        // Hides all no-preview panels and clears the find box before a new document is shown.
        this.NoPreviewAvailableDoc.Visibility = Visibility.Hidden;
        this.NoPreviewAvailableMeta.Visibility = Visibility.Hidden;
        this.NoPreviewAvailable.Visibility = Visibility.Hidden;
        Navigation.ClearFindTextBox();
    }

    /// <summary>
    /// Zoom factor per lower-cased file type.
    /// </summary>
    private Dictionary<string, double>? Zoom { get; set; }
    private StreamCascade? CurrentStreamCascade { get; set; }


    /// <summary>
    /// Container size seen at the last resize; PDFImage_LayoutUpdated compares against it.
    /// </summary>
    public double ContainerLastWidth { get; private set; }
    public double ContainerLastHeight { get; private set; }

    public void RefineAllPositions()
    {
        try
        {
            // DPI and viewport sizes are read here on the UI thread, because the worker thread
            // below cannot access the visual tree.
            var matrix = GetDisplayMatrix();
            var (newWidth, newHeight) = CalcRealDisplayDimension(matrix);
            var windowWidth = PDFScrollViewer.ActualWidth;
            var windowHeight = PDFScrollViewer.ActualHeight;

            // Computes hit positions for every page that has hits, on a below-normal-priority
            // thread. After every third page the scrollbar markers are redrawn on the UI thread.
            // Errors are ignored.
            Thread t = new(() =>
            {
                try
                {
                    PDFView[] a;
                    lock (this)
                    {
                        a = PDFPages.Where(x => SearchResultsPerPage[0].ContainsKey(x.PageNumber) || SearchResultsPerPage[1].ContainsKey(x.PageNumber)).ToArray();
                    }
                    var i = 0;
                    foreach (var p in a)
                    {
                        CreatePagePositions(p.PageNumber, matrix, newWidth, newHeight, windowWidth, windowHeight);
                        i++;
                        if (i >= 3)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                ActualDrawPositionMarkers();
                            });
                            i = 0;
                        }
                    }
                }
                catch
                {
                }
            });
            t.Priority = ThreadPriority.BelowNormal;
            t.Start();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Renders every page at a 3072 pixel target without highlights. Returns an empty array before
    /// a document is loaded.
    /// </summary>
    public byte[][] GetAllPDFPagesImages()
    {
        var retval = new List<byte[]>();
        if (PDFHandle != null && Initialized)
        {
            for(int i=0;i<PDFHandle.NumPages;i++)
            {
                if (PDFHandle.Document == null) throw new Exception("PDF could not be opened correctly");
                var (renderedvalue, w, h) = PDFRenderer.RenderPageToBMP(PDFHandle, 3072, 3072, i, Enumerable.Empty<IndexCommons.Models.Rectangle>(), Enumerable.Empty<IndexCommons.Models.Rectangle>());
                retval.Add(renderedvalue);
            }
        }
        return retval.ToArray();
    }




    public void UpdatePage(int pageNumber)
    {
        try
        {
            if (PDFHandle != null && Initialized)
            {
                // A page is rendered only while it has no image source. Clearing the source, as
                // MakeSureOnlyVisiblePagesAreRendered and ClearAllPagesAndReinitialize do, is what
                // triggers a new render.
                if (PDFPages[pageNumber].Image.Source == null)
                {
                    var matrix = GetDisplayMatrix();
                    var (newWidth, newHeight) = CalcRealDisplayDimension(matrix);
                    var windowWidth = PDFScrollViewer.ActualWidth;
                    var windowHeight = PDFScrollViewer.ActualHeight;
                    
                    // Positions come first because the bitmap render below needs the page's
                    // highlight rectangles.
                    CreatePagePositions(pageNumber, matrix, newWidth, newHeight, windowWidth, windowHeight);

                    ActualDrawPositionMarkers();
                    this.NextRunSelectionUpdate = true;
                    if (PDFHandle.Document == null) throw new Exception("PDF could not be opened correctly");
                    var (renderedvalue, w, h) = PDFRenderer.RenderPageToBMP(PDFHandle, newWidth, newHeight, pageNumber, PDFPages[pageNumber].Rects[0], PDFPages[pageNumber].Rects[1]);
                    PDFPages[pageNumber].Image.Source = GetImage(renderedvalue);
                    // The bitmap size is divided by the DPI scale so the image shows at one device
                    // pixel per bitmap pixel.
                    PDFPages[pageNumber].Image.Width = w / matrix.M11;
                    PDFPages[pageNumber].Image.Height = h / matrix.M22;

                    LastWidth = newWidth;
                    LastHeight = newHeight;
                    LastSelectionEnd = SelectionEnd;
                    // Redraws the selection and this page's annotations on the freshly rendered
                    // page.
                    ShowCurrentSelection(pageNumber);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure stops further rendering and shows the document no-preview panel.
            Initialized = false;
            Logger.Error(ex, "PDFResultViewerNew:UpdatePage");
            ShowNoPreviewAvailable(NoPreviewType.Doc);
        }
    }

    private void ActualDrawPositionMarkers()
    {
        try
        {
            // Pages with computed highlights contribute their exact rectangles. Pages with hits
            // but no computed highlights contribute a whole-page band (left 0, right 100), so
            // every hit page is marked beside the scrollbar.
            PDFView[] currentPages = PDFPages.Where(x => x.SearchHighlights != null).ToArray();
            JSBoundingRect[] currentPage = SearchResultsPerPage[0].Where(x => PDFPages[x.Key].SearchHighlights == null).Select(x => new JSBoundingRect() { top = PDFPages[x.Key].TopOffset, bottom = PDFPages[x.Key].BottomOffset, left = 0, right = 100 }).ToArray();
            JSBoundingRect[] nextPage = SearchResultsPerPage[1].Where(x => PDFPages[x.Key].SearchHighlights == null).Select(x => new JSBoundingRect() { top = PDFPages[x.Key].TopOffset, bottom = PDFPages[x.Key].BottomOffset, left = 0, right = 100 }).ToArray();
            var toDraw = new JSBoundingRect[][]
            {
                currentPages.SelectMany(x => x.SearchHighlights[0]).Concat(currentPage).ToArray(),
                    currentPages.SelectMany(x => x.SearchHighlights[1]).Concat(nextPage).ToArray()
            };
            // Markers are scaled by the ratio of the full extent to the viewport height.
            BoundaryGrouper.DrawMarkerOnCanvas(toDraw, PositionsCanvas, PDFScrollViewer, PDFScrollViewer.ExtentHeight, PDFScrollViewer.ActualHeight);
        }
        catch
        {
        }
    }

    private void CreatePagePositions(int pageNumber, Matrix matrix, int newWidth, int newHeight, double windowWidth, double windowHeight)
    {

        // The lock keeps this consistent with the background pass in RefineAllPositions and with
        // list changes in Reinitialize.
        lock (this)
        {
            // Character positions are read once per page and reused for selection hit testing.
            if (PDFPages[pageNumber].CharBoundingBoxes == null)
            {
                PDFPages[pageNumber].CharBoundingBoxes = IndexCommons.Utils.PDFAnalyzer.GetAllCharPositions(PDFHandle, pageNumber);
            }
            // Highlight rectangles are rebuilt only after SearchHighlights has been cleared. Each
            // offset range is analysed in parallel, and the shared list is locked because List is
            // not thread-safe.
            if (PDFPages[pageNumber].SearchHighlights == null)
            {
                PDFPages[pageNumber].Rects = new List<Rectangle>[2];
                PDFPages[pageNumber].Rects[0] = new List<Rectangle>();
                PDFPages[pageNumber].Rects[1] = new List<Rectangle>();
                for (int searchResult = 0; searchResult < 2; searchResult++)
                {
                    if (SearchResultsPerPage[searchResult].ContainsKey(pageNumber))
                    {
                        var rects = PDFPages[pageNumber].Rects[searchResult];
                        Parallel.ForEach(SearchResultsPerPage[searchResult][pageNumber], range =>
                        {
                            var found = PDFAnalyzer.AnalyzePage(PDFHandle, pageNumber, range.Start, range.End);
                            lock (rects)
                            {
                                rects.AddRange(found);
                            }
                        });
                    }
                }
            }
            // Annotations and highlight rectangles are refreshed on every call. Highlights are
            // placed at the page's TopOffset so they sit in scroll-viewer coordinates.
            AnnotationsPerPage[pageNumber] = IndexCommons.Utils.PDFAnalyzer.GetAnnotations(this.PDFHandle, pageNumber);
            PDFPages[pageNumber].SearchHighlights = PDFRenderer.GetHighlightRectangles(PDFHandle, (int)(newWidth / matrix.M11), (int)(newHeight / matrix.M22), pageNumber, PDFPages[pageNumber].TopOffset, PDFPages[pageNumber].Rects[0], PDFPages[pageNumber].Rects[1]);
            var (width, _) = PDFRenderer.GetBitmapSize(PDFHandle, newWidth, newHeight, pageNumber);
            width /= matrix.M11;
            // Nearby highlights are grouped into scroll targets sized to the viewport.
            BoundaryGrouper.GroupSearchResults(PDFPages[pageNumber].SearchHighlights, PDFPages[pageNumber].GroupedResultPositions, windowWidth, windowHeight);

            for (int j = 0; j < 2; j++)
            {
                foreach (var gr in PDFPages[pageNumber].GroupedResultPositions[j])
                {
                    // Clamps targets to scrollable positions: top at least 0, and left at most
                    // width - windowWidth. Width 1200 with window 800 turns left 900 into 400;
                    // when the page fits (width 700, window 800), left becomes 0.
                    if (gr.Top < 0) gr.Top = 0;
                    if (gr.Left > width - windowWidth) gr.Left = width - windowWidth;
                    if (gr.Left < 0 || windowWidth >= width) gr.Left = 0;
                }
            }
        }

    }

    private (int newWidth, int newHeight) CalcRealDisplayDimension(Matrix matrix)
    {
        var zoom = Zoom.ContainsKey(Document.FileType.ToLower()) ? Zoom[Document.FileType.ToLower()] : 1;

        // factor = (containerWidth + ExtendWidth × 1.2) × zoom / containerWidth. With container
        // 800, ExtendWidth 0 and zoom 1.5, the factor is 1.5, so width 1200 units, which at a DPI
        // scale of 1.25 gives 1500 pixels.
        var factor = (PDFImageContainer.ActualWidth + Document.ExtendWidth * 1.2) * zoom / PDFImageContainer.ActualWidth;

        var d1 = PDFImageContainer.ActualWidth * factor;
        var d2 = PDFImageContainer.ActualHeight * factor;
        var newWidth = (int)(d1 * matrix.M11);
        var newHeight = (int)(d2 * matrix.M22);
        return (newWidth, newHeight);
    }

    private Matrix GetDisplayMatrix()
    {
        // Reads the device transform from the visual's presentation source. If the image is not
        // yet attached, a temporary HwndSource supplies the system DPI and is disposed right
        // after.
        PresentationSource? source = PresentationSource.FromVisual(PDFPages[CurrentPage].Image);
        Matrix transformToDevice;
        if (source != null)
        {
            transformToDevice = source.CompositionTarget.TransformToDevice;
        }
        else
        {
            using var newSource = new HwndSource(new HwndSourceParameters());
            transformToDevice = newSource.CompositionTarget.TransformToDevice;
        }
        return transformToDevice;
    }

    private void ClearCurrentSelection()
    {
        // Clears both ends and redraws, which empties the selection page's overlay.
        SelectionStart = null;
        SelectionEnd = null;
        ShowCurrentSelection();
    }

    private void ShowCurrentSelection(int pageNumber = -1)
    {
        try {
            // Clears the overlay of the given page (if its annotations are known) and of the
            // selection page. The default of -1 matches no page, so only the selection page is
            // cleared.
            if (AnnotationsPerPage.ContainsKey(pageNumber))
            {
                PDFPages[pageNumber].Canvas.Children.Clear();
            }
            // dw and dh convert page units to displayed image units.
            var gheight = PDFHandle.PageSize[SelectionPage].Height;
            var gwidth = PDFHandle.PageSize[SelectionPage].Width;
            var dw = PDFPages[SelectionPage].Image.Width / gwidth;
            var dh = PDFPages[SelectionPage].Image.Height / gheight;

            PDFPages[SelectionPage].Canvas.Children.Clear();

            if (SelectionStart!=null && SelectionEnd!=null)
            {
                List<Rectangle> selectionAllActualRectangles = new();
                selectionAllActualRectangles.AddRange(PDFAnalyzer.AnalyzePage(PDFHandle, SelectionPage, Math.Min(SelectionStart.Value, SelectionEnd.Value), Math.Max(SelectionStart.Value, SelectionEnd.Value)));

                foreach (var r in selectionAllActualRectangles)
                {
                    // Selection rectangles are padded by 2 units on each side. Y is flipped
                    // because PDF coordinates start at the bottom: on a 792-high page, y 700 with
                    // height 10 gives top (792 - 712) × dh = 80 × dh.
                    var rect = new System.Windows.Shapes.Rectangle { Width = (r.Width+4) * dw, Height = (r.Height+4) * dh, Fill = Brushes.RoyalBlue };
                    Canvas.SetLeft(rect, (r.X - 2) * dw);
                    Canvas.SetTop(rect, (gheight - (r.Y + 2 + r.Height)) * dh);
                    PDFPages[SelectionPage].Canvas.Children.Add(rect);
                }
            }

            // Distinct avoids drawing a page twice when it is also the selection page, and the
            // ContainsKey filter drops -1 and pages without annotations.
            var pagesToShow = new int[] { SelectionPage, pageNumber }.Distinct().Where(page => AnnotationsPerPage.ContainsKey(page)).ToArray();
            foreach (var showingpage in pagesToShow)
            {
                gheight = PDFHandle.PageSize[showingpage].Height;
                gwidth = PDFHandle.PageSize[showingpage].Width;
                dw = PDFPages[showingpage].Image.Width / gwidth;
                dh = PDFPages[showingpage].Image.Height / gheight;
                foreach (var annot in AnnotationsPerPage[showingpage])
                {
                    // Annotation areas are invisible but hit-testable, and the canvas is made
                    // hit-testable so their tooltips show at once (zero delay).
                    PDFPages[showingpage].Canvas.IsHitTestVisible = true;
                    var rect = new System.Windows.Shapes.Rectangle { Width = (annot.Rect.Width+4) * dw, Height = (annot.Rect.Height+4) * dh, Fill = Brushes.Transparent, Stroke=Brushes.Transparent, StrokeThickness=0, ToolTip = annot.Text, IsHitTestVisible=true};

                    Canvas.SetLeft(rect, (annot.Rect.X - 2) * dw);
                    Canvas.SetTop(rect, (gheight - (annot.Rect.Y + 2 + annot.Rect.Height)) * dh);
                    rect.SetValue(ToolTipService.InitialShowDelayProperty, 0);
                    PDFPages[showingpage].Canvas.Children.Add(rect);
                }
            }
        }
        catch(Exception)
        {

        }
    }


    public void SetBoxAndFontSize(double boxSize, double fontSize)
    {
        Navigation.SetBoxAndFontSize(boxSize, fontSize, true);
        Summary.SetFontSize(boxSize, fontSize);
        Chat.SetFontSize(boxSize, fontSize);
    }

    public static BitmapImage GetImage(byte[] bmpdata)
    {
        // Returns null for missing or empty data. OnLoad decodes during EndInit so the stream can
        // be disposed, and Freeze makes the bitmap usable from any thread.
        if (bmpdata == null || bmpdata.Length == 0) return null;
        var bi = new BitmapImage();
        using (var stream = new MemoryStream(bmpdata))
        {
            stream.Position = 0;
            bi.BeginInit();
            bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = null;
            bi.StreamSource = stream;
            bi.EndInit();
        }
        bi.Freeze();
        return bi;
    }

    private void PDFScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        Logger.Debug("PDFResultViewerNew:PDFScrollViewer_OnScrollChanged:Init");
        // Only scrolls that come from a ScrollViewer trigger page rendering.
        if (e.OriginalSource is ScrollViewer sv)
        {
            UpdatePagesAroundNewScrollPosition(sv);
        }
        Logger.Debug("PDFResultViewerNew:PDFScrollViewer_OnScrollChanged:Done");
    }

    private void UpdatePagesAroundNewScrollPosition(ScrollViewer sv)
    {
        Logger.Debug("PDFResultViewerNew:PDFScrollViewer_OnScrollChanged:Is scroll viewer");
        MakeSureOnlyVisiblePagesAreRendered(sv);
        Logger.Debug("PDFResultViewerNew:PDFScrollViewer_OnScrollChanged:Pages rendered");
        // In drag mode the pointer shows the scroll-all cursor whenever either scrollbar is
        // visible.
        if (!SelectionMode)
        {
            Logger.Debug("PDFResultViewerNew:PDFScrollViewer_OnScrollChanged:Not selection mode");
            var computedStatus = sv.ComputedHorizontalScrollBarVisibility == Visibility.Visible || sv.ComputedVerticalScrollBarVisibility == Visibility.Visible;
            PDFScrollViewer.Cursor = computedStatus ? Cursors.ScrollAll : null;
            Logger.Debug("PDFResultViewerNew:PDFScrollViewer_OnScrollChanged:Cursor & Visibility");
        }
    }



    private void ClearAllPagesAndReinitialize(ScrollViewer sv)
    {
        // Drops every bitmap, highlight and grouped position so they are rebuilt for new sizes or
        // new find hits. Visible pages are rendered at once and the rest are refined in the
        // background.
        foreach (var p in PDFPages)
        {
            p.Image.Source = null;
            p.SearchHighlights = null;
            p.GroupedResultPositions[0].Clear();
            p.GroupedResultPositions[1].Clear();
        }
        MakeSureOnlyVisiblePagesAreRendered(sv);
        RefineAllPositions();
    }

    private void MakeSureOnlyVisiblePagesAreRendered(ScrollViewer sv)
    {
        // When the last page's bottom and the viewer extent differ by more than 1 unit, the
        // viewport offsets are scaled into row-offset coordinates. For example, a bottom of 10000
        // with an extent of 10010 gives a factor of about 0.999.
        var lastOffset = PDFPages.LastOrDefault();
        double factor = 1;
        if (lastOffset != null && Math.Abs(lastOffset.BottomOffset - sv.ExtentHeight) > 1)
        {
            factor = lastOffset.BottomOffset / sv.ExtentHeight;
        }
        var topOffset = sv.VerticalOffset * factor;
        var bottomOffset = (sv.VerticalOffset + sv.ActualHeight) * factor;
        var lastVisibleIndex = new List<PDFView>();
        var largestArea = 0.0;
        PDFView? viewWithLargestArea = null;
        foreach (var p in PDFPages)
        {
            // A page counts as visible if its top or bottom lies inside the viewport, or if it
            // spans the whole viewport.
            if ((p.BottomOffset >= topOffset && p.BottomOffset <= bottomOffset) ||
                    (p.TopOffset >= topOffset && p.TopOffset <= bottomOffset) ||
                    (p.TopOffset <= topOffset && p.BottomOffset >= bottomOffset) ||
                    (p.TopOffset >= topOffset && p.BottomOffset <= bottomOffset))
            {
                lastVisibleIndex.Add(p);
            }


            // The page's height clipped to the viewport; the page with the largest visible share
            // becomes CurrentPage.
            var start = p.TopOffset;
            var end = p.BottomOffset;
            if (start < topOffset) start = topOffset;
            if (end < topOffset) end = topOffset;
            if (start > bottomOffset) start = bottomOffset;
            if (end > bottomOffset) end = bottomOffset;
            if ((end - start) > largestArea)
            {
                largestArea = (end - start);
                viewWithLargestArea = p;
            }

        }
        if (viewWithLargestArea != null)
        {
            CurrentPage = viewWithLargestArea.PageNumber;
        }
        if (lastVisibleIndex.Any())
        {
            // The page just below the last visible one is added so it is ready before it scrolls
            // in.
            var lastIndex = PDFPages.IndexOf(lastVisibleIndex.Last());
            if(lastIndex+1 < PDFPages.Count)
            {
                lastVisibleIndex.Add(PDFPages[lastIndex + 1]);
            }
        }
        var inv = PDFPages.Except(lastVisibleIndex).ToArray();

        // Bitmaps are unloaded and visible pages rendered only when fewer than 10 pages count as
        // visible and the first has a positive height. Before layout, zero-height rows can all
        // look visible.
        if (lastVisibleIndex.Count > 0 && lastVisibleIndex.Count < 10 && lastVisibleIndex[0].BottomOffset > lastVisibleIndex[0].TopOffset)
        {
            foreach (var page in inv)
            {
                page.Image.Source = null;
            }
            foreach(var page in lastVisibleIndex)
            {
                UpdatePage(page.PageNumber);
            }
        }
    }

    /// <summary>
    /// Per-page state: its controls, its span in scroll coordinates, character positions for
    /// selection, highlight rectangles in page units ([0] result term, [1] find term), highlight
    /// boxes (null until computed) and grouped scroll targets.
    /// </summary>
    private class PDFView
    {
        public Canvas Canvas { get; private set; }
        public Image Image { get; private set; }
        public Grid OuterGrid { get; private set; }
        public double TopOffset { get; set; }
        public double BottomOffset { get; set; }
        public int PageNumber { get; set; }
        public IndexCommons.Models.Point[]? CharBoundingBoxes { get; set; }
        public List<Rectangle>[]? Rects { get; set; }
        public JSBoundingRect[][]? SearchHighlights { get; set; }
        public List<GroupResultTopLeft>[] GroupedResultPositions { get; set; }

        public PDFView(Canvas canvas, Image image, Grid outerGrid)
        {
            Canvas = canvas;
            Image = image;
            OuterGrid = outerGrid;
            // Both target lists exist from the start, so lookups in GoTo and Find code never meet
            // null even before positions are computed.
            GroupedResultPositions = new List<GroupResultTopLeft>[2];
            GroupedResultPositions[0] = new List<GroupResultTopLeft>();
            GroupedResultPositions[1] = new List<GroupResultTopLeft>();
        }
    }

    /// <summary>
    /// Chooses which no-preview panel to show: document, metadata or all.
    /// </summary>
    private enum NoPreviewType { Doc, Meta, All }
}
