/*
 * Main search window. It reads persisted settings, builds the two search boxes and their
 * last-search popups, and runs document and media queries on background tasks against the Lucene
 * index. Results appear in virtualized lists, and the selected hit goes to a viewer chosen by its
 * file type. A search starts two fills that each set a ManualResetEvent; a background waiter waits
 * for both, up to a timeout, then unlocks the UI on the dispatcher and runs the presentation
 * delegates the fills stored. Two thread-pool timers refresh the title with index and batch counts
 * and collect finished AI batch results, while window, splitter and viewer placement is saved to
 * Settings and restored at start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IndexCommons;
using IndexCommons.AbstractClassesInterfaces;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Stemmers;
using IndexCommons.Utils;
using IndexWorkerService;
using Newtonsoft.Json;
using Serilog;
using ServiceWire.NamedPipes;
using Syncfusion.UI.Xaml.TextInputLayout;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Tools.Controls;
using Fenvalio.BasicControls;
using Fenvalio.Helper;
using Fenvalio.Icons;
using Settings = IndexCommons.Models.Settings;
using Fenvalio.SettingWindows;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public delegate void FontSizeChangedEventHandler(object sender, FontSizeChangedEventArgs e);
        /// <summary>
        /// Raised at the end of ReCreateSearchTermBoxes with the window's current FontSize. That
        /// happens on Loaded and after the settings dialog, so listeners can rescale together with
        /// the rebuilt search boxes.
        /// </summary>
        public event FontSizeChangedEventHandler FontSizeChanged;

        /// <summary>
        /// Fires TimerCallback every 5 s on a thread-pool thread. MainWindow_StateChanged disposes
        /// it on every state change and recreates it only when the window is not minimized, so the
        /// title refresh pauses while minimized.
        /// </summary>
        private Timer NumberDocumentsTimer;
        /// <summary>
        /// Fires BatchTimerCallback every 20 s. Unlike NumberDocumentsTimer it is never disposed on
        /// state changes, so finished AI batches are still collected and announced while the window
        /// is minimized.
        /// </summary>
        private Timer BatchTimer;

        /// <summary>
        /// Loaded once in the constructor to seed both popups. Later additions and deletions are
        /// written to LastSearchStorage and pushed straight to the popups, not into this list.
        /// </summary>
        public List<LastSearch> LastSearchTerms;
        /// <summary>
        /// Both help windows are created with the main window and reused. Help_Click shows one and
        /// hides the other, and MainWindow_Closed closes both.
        /// </summary>
        readonly AdvancedHelpWindow AdvancedHelpWindow = new AdvancedHelpWindow();
        readonly SimpleHelpWindow SimpleHelpWindow = new SimpleHelpWindow();
        /// <summary>
        /// Searcher built from the settings present at construction. In this window it serves only
        /// TimerCallback's document count and is not rebuilt when the settings dialog changes the
        /// settings.
        /// </summary>
        LuceneSearcher TimerInfo = ParserInitialization.GetLuceneSearcher(Settings.Load());
        static public NpClient<IReindex> ReindexService;
        /// <summary>
        /// Makes the very first BatchTimerCallback fetch finished results even when no batch is
        /// recorded as running.
        /// </summary>
        bool firstBatchTimer = true;
        /// <summary>
        /// Starts a day in the past so the elapsed-time test in BatchTimerCallback passes on the
        /// first check after a batch starts.
        /// </summary>
        DateTime lastBatchCheck = DateTime.Now.AddDays(-1);
        DispatcherObject m_sync = null;
        string ApplicationTitle = "Fenvalio";

        /// <summary>
        /// Results per page. DoSearch overwrites it from NumberOfSearchResultsPerPage; the fills
        /// use it both as the skip offset unit and to initialize the pagination controls.
        /// </summary>
        int PageSize = 10;
        /// <summary>
        /// Page last requested for each list; -1 means none, so the next fill for page 1 always
        /// queries. A fill asking for the page already shown skips the query and only signals its
        /// finished event.
        /// </summary>
        int LastPageNumDocuments = -1;
        int LastPageNumMedia = -1;

        /// <summary>
        /// Set by a fill on the UI thread when a first-page result arrives and run later by the
        /// waiter in DoSearch. Each one shows either the result tab with its count or the not-found
        /// panel, and returns true when hits exist. Every fill resets it to null first so a result
        /// from an earlier search is not presented.
        /// </summary>
        Func<bool> MediaSearchResultPresentation = null;
        Func<bool> DocumentSearchResultPresentation = null;
        /// <summary>
        /// Document number of the active similarity search, or null for a plain term search. It is
        /// recorded only on a first-page fill, so later page changes and the viewers keep using the
        /// same similarity source.
        /// </summary>
        int? LastDocNum = null;

        /// <summary>
        /// Signalled by the document fill task, also when a page is skipped, and reset before each
        /// search or page change so a signal from the previous run is not mistaken for the new one.
        /// </summary>
        ManualResetEvent DocumentSearchFinishedEvent = new ManualResetEvent(false);
        ManualResetEvent MediaSearchFinishedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Created only when the constructor receives useWebView, so every use below first checks
        /// it for null.
        /// </summary>
        private WebResultViewer WebResultViewer { get; set; }

        /// <summary>
        /// Last SearchTermLayout height handled by SearchTermSizeChanged. The -1 start value
        /// guarantees that the first size event recomputes all icon sizes.
        /// </summary>
        double LastViewBoxHeight { get; set; } = -1;
        SearchFilterBar currentFilterBar = null;
        /// <summary>
        /// Snapshot of the filter settings at the last check. ShouldReloadResultBySearchFilter
        /// compares new settings against it; null means no check has happened yet.
        /// </summary>
        SearchFilterSettings lastSettings = null;
        bool lastFilterBarVisibility = true;
        bool lastSearchFieldVisibility = true;
        /// <summary>
        /// Field selection and selector visibility at the last check, compared by
        /// ShouldReloadResultByDefaultField to decide whether the current result must be reloaded.
        /// </summary>
        DefaultSearchField? lastSearchField = null;

        private string VersionNumber
        {
            get
            {
                Logger.Debug("MainWindow:VersionNumber");
                var v = Assembly.GetEntryAssembly().GetName().Version;
                if (v != null)
                {
                    Logger.Debug("MainWindow:VersionNumber : " + v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString());
                    return v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        static MainWindow()
        {
            Logger.Debug("MainWindow:Static MainWindow");
        }

        // As we set datacontext=this some bindings will not find their target => when reworking this we should use this as datacontext only for the command bindings
        public MainWindow(bool useWebView)
        {
            // StartupWindow is set first so static access works during initialization. The UI
            // culture is set before InitializeComponent so localized resources looked up while the
            // XAML loads use the configured language.
            Logger.Debug("MainWindow:MainWindow:Start");
            StartupWindow = this;
            var settings = Settings.Load();
            Logger.Debug("MainWindow:MainWindow:Settings Loaded");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(settings.UILanguage);
            Logger.Debug("MainWindow:MainWindow:Culture " + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            InitializeComponent();
            Logger.Debug("MainWindow:MainWindow:Initialized Component");
            // The web viewer is added hidden to ResultPane. DocumentResultSelectionChanged routes
            // EPUB and HTML hits to it only when it exists.
            if (useWebView)
            {
                WebResultViewer = new WebResultViewer();
                WebResultViewer.Visibility = Visibility.Hidden;
                ResultPane.Children.Add(WebResultViewer);
            }
            Logger.Debug("MainWindow:MainWindow:WebView Initialized " + useWebView.ToString());
            var ls = LastSearchStorage.Load();
            Logger.Debug("MainWindow:MainWindow:LastSearchStorage Loaded " + ls.LastSearches.Count.ToString());
            LastSearchTerms = ls.LastSearches;
            // The initial popup starts open under the start-screen box, and the second popup stays
            // closed until the result layout is in use. Both share the delete handler but use
            // different selection handlers, and only the initial one goes through
            // StartInitialSearch.
            InitialPopup.Target = InitialSearchTermLayout;
            InitialPopup.ContainingWindow = this;
            InitialPopup.EditControl = InitialSearchTerm;
            InitialPopup.LastSearches = LastSearchTerms.ToArray();
            InitialPopup.LastSearchSelected += LastSearchTermSetInitially;
            InitialPopup.LastSearchDeleted += SearchPopup_LastSearchDeleted;
            InitialPopup.IsOpen = true;
            Logger.Debug("MainWindow:MainWindow:InitialPopup initialized");
            SearchPopup.Target = SearchTermLayout;
            SearchPopup.ContainingWindow = this;
            SearchPopup.EditControl = SearchTerm;
            SearchPopup.LastSearches = LastSearchTerms.ToArray();
            SearchPopup.LastSearchSelected += LastSearchTermSet;
            SearchPopup.LastSearchDeleted += SearchPopup_LastSearchDeleted;
            SearchPopup.IsOpen = false;
            Logger.Debug("MainWindow:MainWindow:SearchPopup initialized");
            // The whole grid follows only the configured UI culture. The two search boxes below
            // also switch to right-to-left when the installed OS UI culture is right-to-left.
            MainGrid.FlowDirection = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Logger.Debug("MainWindow:MainWindow:Setting File Access");
            new SettingsStorage<Settings>().SetFileAccessToEverybody();
            Logger.Debug("MainWindow:MainWindow:File Access set");

            this.Loaded += MainWindow_Loaded;
            SearchTerm.Text = "";
            Title = ApplicationTitle + "  " + VersionNumber;
            InitialSearchTerm.Text = "";
            InitialSearchTerm.FlowDirection = System.Globalization.CultureInfo.InstalledUICulture.TextInfo.IsRightToLeft || Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            SearchTerm.FlowDirection = System.Globalization.CultureInfo.InstalledUICulture.TextInfo.IsRightToLeft || Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The window starts in the start-screen layout. DoSearch switches to SplitterGrid on
            // the first search, and MainWindow_Loaded sets this state again.
            InitialGrid.Visibility = Visibility.Visible;
            SplitterGrid.Visibility = Visibility.Hidden;
            ResultSplitter.DragCompleted += ResultSplitter_DragCompleted;
            NotFoundDocuments.SetTexts(false, true);
            NotFoundMedia.SetTexts(false, true);
            NotFoundAnything.SetTexts(true, true);
            Logger.Debug("MainWindow:MainWindow:Futher initialization");
            // Both timers have a zero due time, so their first callbacks can run on pool threads
            // before the window has loaded. Their UI updates therefore go through
            // Dispatcher.Invoke.
            NumberDocumentsTimer = new Timer(TimerCallback, this, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            BatchTimer = new Timer(BatchTimerCallback, this, TimeSpan.Zero, TimeSpan.FromSeconds(20));
            Logger.Debug("MainWindow:MainWindow:Timer created");
            // Both result lists share one wheel handler that replaces the default scroll step.
            ListBoxScrollViewer.PreviewMouseWheel += ListBoxScrollViewer_PreviewMouseWheel;
            MediaListBoxScrollViewer.PreviewMouseWheel += ListBoxScrollViewer_PreviewMouseWheel;
            // Location and size changes save the window placement to Settings immediately each
            // time they fire.
            LocationChanged += MainWindow_LocationChanged;
            SizeChanged += MainWindow_SizeChanged;
            StateChanged += MainWindow_StateChanged;
            this.DataContext = this;
            Logger.Debug("MainWindow:MainWindow:ScrollViewer initialized");

            // KeyBindings
            SetKeyBindings(this);
            // The same key handler is attached to several elements. PreviewKeyDown tunnels from
            // the window downward, and once CheckKey marks a key handled, later handlers without
            // handledEventsToo are skipped. The search box gets its bindings again in
            // ReCreateSearchTermBoxes because that method replaces it.
            SetKeyBindings(SearchTerm);
            SetKeyBindings(ResultListStackPanel);
            SetKeyBindings(VirtualScrollList);
            SetKeyBindings(PDFResultViewer.GetDisplayElement());
            SetKeyBindings(TextResultViewer.GetDisplayElement());
            SetKeyBindings(ExcelResultViewer.GetDisplayElement());

            if (WebResultViewer != null)
                SetKeyBindings(WebResultViewer.GetDisplayElement());

            // Each viewer's navigation gets SetKeyBindings as a callback, so elements it creates
            // later can receive the same shortcuts.
            PDFResultViewer.Navigation.SetBindingAction(SetKeyBindings);
            TextResultViewer.Navigation.SetBindingAction(SetKeyBindings);
            ExcelResultViewer.Navigation.SetBindingAction(SetKeyBindings);

            if (WebResultViewer != null)
                WebResultViewer.Navigation.SetBindingAction(SetKeyBindings);

            // The similarity events of all viewers go to one handler, which starts
            // PerformSimilaritySearch with the document number carried by the event.
            TextResultViewer.SimilaritySearchClicked += PDFResultViewer_SimilaritySearchClicked;
            PDFResultViewer.SimilaritySearchClicked += PDFResultViewer_SimilaritySearchClicked;
            ExcelResultViewer.SimilaritySearchClicked += PDFResultViewer_SimilaritySearchClicked;
            if (WebResultViewer != null)
                WebResultViewer.SimilaritySearchClicked += PDFResultViewer_SimilaritySearchClicked;

            FontSize = settings.FontSize;

            Logger.Debug("MainWindow:MainWindow:KeyBindings & FontSize initialized");

            Closed += MainWindow_Closed;

            Logger.Debug("MainWindow:MainWindow:LoadWindowPlacement");
            // Placement is restored before ToggleFilter. At this point currentFilterBar is still
            // null (it is created in MainWindow_Loaded), so the toggle only flips the bar's
            // visibility and animates the icon, with no reload check.
            LoadWindowPlacement();
            Logger.Debug("MainWindow:MainWindow:ToggleFilter");
            ToggleFilter();
            Logger.Debug("MainWindow:MainWindow:CheckUpdates");
            // Runs only when automatic updates are explicitly enabled. A null value means the user
            // was never asked, which MainWindow_Loaded handles with a dialog. The check runs on a
            // pool task so network delays do not block construction.
            if (settings.UseAutomaticUpdate.HasValue && settings.UseAutomaticUpdate.Value)
            {
                Logger.Debug("MainWindow:MainWindow:CheckUpdates necessary");
                Task.Run(() => CheckUpdates());
            }

            this.SearchFields.Visibility = settings.ShowSearchFieldSelector ? Visibility.Visible : Visibility.Collapsed;
            CurrentDefaultFieldSelection = settings.DefaultSearchField;

            VirtualScrollList.InitializeInternal(this);
            MediaVirtualScrollList.InitializeInternal(this);

            // Creates one hidden DocumentResult for each excerpt count from 0 to 5 and adds it to
            // MainGrid so layout measures it. The fills use the ActualHeight of the two-excerpt
            // template as the row height of every result item.
            ResultTemplateByNumberOfExcerpts = new Dictionary<int, DocumentResult>();
            for (int x = 0; x <= 5; x++)
            {
                var dr = new DocumentResult(this);
                dr.SetData(GetTemplateSearchResult(x), "abc", 1, 5);
                dr.VerticalAlignment = VerticalAlignment.Top;
                dr.Visibility = Visibility.Hidden;
                MainGrid.Children.Add(dr);
                ResultTemplateByNumberOfExcerpts[x] = dr;
            }

            // Both virtual lists share the same template dictionary, so document and media rows
            // are sized from the same measured controls.
            VirtualScrollList.ResultTemplateByNumberOfExcerpts = ResultTemplateByNumberOfExcerpts;
            MediaVirtualScrollList.ResultTemplateByNumberOfExcerpts = ResultTemplateByNumberOfExcerpts;
        }

        Dictionary<int, DocumentResult> ResultTemplateByNumberOfExcerpts { get; set; }

        private void SearchPopup_LastSearchDeleted(object sender, SearchTermEventArgs e)
        {
            // Reads the stored list from disk instead of LastSearchTerms. It removes every entry
            // whose term matches case-insensitively, so deleting "Report" also removes "report".
            // It then applies the popup cleanup, saves, and pushes the result to both popups.
            var lastSearches = LastSearchStorage.Load();
            lastSearches.LastSearches = lastSearches.LastSearches.Where(x => !x.Term.Equals(e.SearchTerm, StringComparison.InvariantCultureIgnoreCase)).ToList();
            lastSearches.LastSearches = DropDownPopUp.CleanUpLastSearches(lastSearches.LastSearches).ToList();
            lastSearches.Save();
            InitialPopup.LastSearches = lastSearches.LastSearches.ToArray();
            SearchPopup.LastSearches = lastSearches.LastSearches.ToArray();
        }

        private void PDFResultViewer_SimilaritySearchClicked(object sender, SimilarityEventArgs e)
        {
            // Reruns the document list as a similarity search based on the document the viewer
            // reported.
            PerformSimilaritySearch(e.DocNum);
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            Logger.Debug("MainWindow:StateChanged:Init");
            // Runs on every state change, including Normal to Maximized. The recreated timer has a
            // zero due time, so leaving the minimized state refreshes the title at once.
            NumberDocumentsTimer?.Dispose();
            Logger.Debug("MainWindow:StateChanged:Disposed timer");
            if (WindowState != WindowState.Minimized)
            {
                Logger.Debug("MainWindow:StateChanged:Create new timer");
                NumberDocumentsTimer = new Timer(TimerCallback, this, TimeSpan.Zero, TimeSpan.FromSeconds(5));
                Logger.Debug("MainWindow:StateChanged:Create new timer done");
            }
        }

        private void SetKeyBindings(UIElement[] elements)
        {
            // Convenience overload that attaches the shortcut handler to each element in turn.
            foreach (UIElement element in elements)
                SetKeyBindings(element);
        }

        private void SetKeyBindings(UIElement element)
        {
            var isRightToLeft = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
            // Every key press runs all CheckKey calls in order. CheckKey requires an exact
            // modifier match, so Ctrl+Right and Ctrl+Shift+Right, or F3 and Shift+F3, never both
            // fire for one press.
            element.PreviewKeyDown += (object sender, System.Windows.Input.KeyEventArgs e) =>
            {
                // special is set for combinations a text input needs itself, such as Ctrl+arrows,
                // Ctrl+C, Ctrl+F and Ctrl+plus/minus. When a text box has focus, these go to the
                // box instead of the viewer.
                CheckKey(e, Key.Right, ModifierKeys.Control, () => { NextResult(); }, special: true);
                CheckKey(e, Key.Left, ModifierKeys.Control, () => { PreviousResult(); }, special: true);
                // Help and Settings are reused through their click handlers with a null sender and
                // a fresh RoutedEventArgs.
                CheckKey(e, Key.F1, () => { Help_Click(null, new RoutedEventArgs()); });
                CheckKey(e, Key.F3, () => { NextFind(); });
                CheckKey(e, Key.F3, ModifierKeys.Shift, () => { PreviousFind(); });
                CheckKey(e, Key.Left, ModifierKeys.Control | ModifierKeys.Shift, () => { PreviousPage(); }, special: true);
                CheckKey(e, Key.Right, ModifierKeys.Control | ModifierKeys.Shift, () => { NextPage(); }, special: true);
                CheckKey(e, Key.F12, () => { Settings_Click(null, new RoutedEventArgs()); });
                CheckKey(e, Key.OemPlus, ModifierKeys.Control, () => { ZoomIn(); }, special: true);
                CheckKey(e, Key.OemMinus, ModifierKeys.Control, () => { ZoomOut(); }, special: true);
                CheckKey(e, Key.Add, ModifierKeys.Control, () => { ZoomIn(); }, special: true);
                CheckKey(e, Key.Subtract, ModifierKeys.Control, () => { ZoomOut(); }, special: true);
                CheckKey(e, Key.F6, () => { ProportionalFont(); });
                CheckKey(e, Key.F7, () => { FixedFont(); });
                CheckKey(e, Key.C, ModifierKeys.Control, () => { CopyToClipboard(); }, special: true);
                CheckKey(e, Key.F, ModifierKeys.Control, () => { Search(); }, special: true);

                // F5 shows or hides the filter bar. ToggleFilter may then reload the current
                // result because filter bar visibility is part of the reload check.
                CheckKey(e, Key.F5, () => { ToggleFilter(); });

                CheckKey(e, Key.S, ModifierKeys.Control | ModifierKeys.Shift, () => { FindSimilar(); }, special: true);
                CheckKey(e, Key.U, ModifierKeys.Control | ModifierKeys.Shift, () => { CreateSummary(); }, special: true);
                CheckKey(e, Key.C, ModifierKeys.Control | ModifierKeys.Shift, () => { OpenChatPage(); }, special: true);
            };
        }

        private void CheckKey(System.Windows.Input.KeyEventArgs e, Key k, ModifierKeys mk, Action todo, bool special = false)
        {
            // Keyboard.Modifiers must equal mk exactly. For example, with Ctrl+Shift held,
            // Modifiers is Control|Shift, so a Ctrl+C binding does not match.
            if (e.Key == k && Keyboard.Modifiers == mk)
            {
                // For special shortcuts, when focus is in a Syncfusion text box, a WPF text box or
                // a PasswordBox, the key is left unhandled and the action is skipped, so the
                // control keeps its own behaviour such as copying its selected text.
                if (special && (Keyboard.FocusedElement is SfTextBoxExt || Keyboard.FocusedElement is TextBoxBase || Keyboard.FocusedElement is PasswordBox))
                    e.Handled = false;
                else
                {
                    e.Handled = true;
                    todo();
                }
            }
        }

        private void CheckKey(System.Windows.Input.KeyEventArgs e, Key k, Action todo, bool special = false)
        {
            // No-modifier form: F1 fires only when no modifier key is held, so Shift+F3 reaches
            // the PreviousFind binding and not NextFind.
            CheckKey(e, k, ModifierKeys.None, todo, special);
        }

        void ReplaceFilterBar()
        {
            // Replaces the whole filter control, which also discards the user's current filter
            // choices. It runs on Loaded and whenever the search boxes are rebuilt after the
            // settings dialog. lastSettings keeps the old snapshot, so the next selection change
            // compares the new bar against it.
            FilterBar.Children.Clear();
            currentFilterBar = new SearchFilterBar();
            currentFilterBar.FontSize = FontSize;
            FilterBar.Children.Add(currentFilterBar);
            currentFilterBar.SelectionChanged += FilterBar_SelectionChanged;
        }

        void ReloadResult()
        {
            // Reloads only after a document search that completed without a parse error. The term
            // is read again from the result-screen box, and the filter options and field setting
            // are read fresh.
            if (lastSearchWasValid)
            {
                ProgressCircle.ClearProgressStates();
                DoSearchWithOptions(false);
            }
        }

        void DoSearchWithOptions(bool initial)
        {
            // The options are read at call time, so a reload reflects the filter bar's current
            // state.
            var searchOptions = GetCurrentOptions();
            DoSearch(initial, searchOptions);
        }

        SearchOptions GetCurrentOptions()
        {
            SearchOptions options = null;
            // No options (null) are passed when the bar is hidden or not yet created, so hiding
            // the bar searches without filters.
            if (currentFilterBar != null && this.FilterBar.Visibility == Visibility.Visible)
            {
                options = currentFilterBar.GetCurrentSearchOptions();
            }
            return options;
        }

        bool ShouldReloadResultBySearchFilter(SearchFilterSettings newSettings)
        {
            // The first check always reports a change. A change of the bar's visibility also
            // counts, because it switches GetCurrentOptions between null and the bar's options.
            if (lastSettings == null)
                return true;
            if (lastFilterBarVisibility != (FilterBar.Visibility == Visibility.Visible))
                return true;
            if (newSettings.FileType != lastSettings.FileType)
                return true;
            if (newSettings.FileSize != lastSettings.FileSize)
                return true;
            if (newSettings.SortCriteria != lastSettings.SortCriteria)
                return true;
            if (newSettings.SearchPath != lastSettings.SearchPath)
                return true;
            if (newSettings.ToInfo.DateSelectionMode != lastSettings.ToInfo.DateSelectionMode)
                return true;
            // Dates are compared only when both sides are in Selected mode. A mode change alone
            // was already caught by the check above, and other modes carry no date to compare.
            if (newSettings.ToInfo.DateSelectionMode == DateSelectionMode.Selected && lastSettings.ToInfo.DateSelectionMode == DateSelectionMode.Selected && newSettings.ToInfo.SelectedDate != lastSettings.ToInfo.SelectedDate)
                return true;
            if (newSettings.FromInfo.DateSelectionMode != lastSettings.FromInfo.DateSelectionMode)
                return true;
            if (newSettings.FromInfo.DateSelectionMode == DateSelectionMode.Selected && lastSettings.FromInfo.DateSelectionMode == DateSelectionMode.Selected && newSettings.FromInfo.SelectedDate != lastSettings.FromInfo.SelectedDate)
                return true;

            return false;
        }

        bool ShouldReloadResultByDefaultField(DefaultSearchField? newSearchField)
        {
            // Showing or hiding the selector matters because DoSearch passes no field when the
            // selector is hidden.
            if (lastSearchFieldVisibility != (SearchFields.Visibility == Visibility.Visible))
                return true;
            if (newSearchField != lastSearchField)
                return true;

            return false;
        }

        private void FilterBar_SelectionChanged(object sender, EventArgs e)
        {
            Logger.Debug("MainWindow:FilterBar_SelectionChanged:Init");
            // The sender is taken as the SearchFilterBar that raised the event. Its SearchSettings
            // hold the new choices to compare.
            var filterBar = sender as SearchFilterBar;
            var newSettings = filterBar.SearchSettings;
            Logger.Debug("MainWindow:FilterBar_SelectionChanged:Check for Reload");
            var reloadResult = CheckForReloadResultFilterSettings(newSettings);
            if (reloadResult)
                ReloadResult();
            Logger.Debug("MainWindow:FilterBar_SelectionChanged:Done");
        }

        bool CheckForReloadResultFilterSettings(SearchFilterSettings searchSettings)
        {
            // The snapshot is updated even when no reload follows, so each later change is
            // compared with the latest state rather than the first.
            var reloadResult = ShouldReloadResultBySearchFilter(searchSettings);
            lastSettings = searchSettings;
            lastFilterBarVisibility = FilterBar.Visibility == Visibility.Visible;
            return reloadResult;
        }

        bool CheckForReloadResultSearchField(DefaultSearchField? defaultSearchField)
        {
            // Like the filter check, this always stores the new selection and selector visibility
            // after comparing.
            var reloadResult = ShouldReloadResultByDefaultField(defaultSearchField);
            lastSearchFieldVisibility = SearchFields.Visibility == Visibility.Visible;
            lastSearchField = defaultSearchField;
            return reloadResult;
        }

        private void RadioButtonExt_Checked(object sender, RoutedEventArgs e)
        {
            // Save new setting
            var settings = Settings.Load();
            settings.DefaultSearchField = CurrentDefaultFieldSelection ?? DefaultSearchField.All;
            settings.Save();
            var reloadResult = CheckForReloadResultSearchField(CurrentDefaultFieldSelection);
            if (reloadResult)
            {
                ReloadResult();
            }
        }

        DefaultSearchField? CurrentDefaultFieldSelection
        {
            get
            {
                // Radios are tested in a fixed order, and All is returned when none of the first
                // three is checked, so the getter never yields null.
                if (FieldFilename.IsChecked.GetValueOrDefault())
                    return DefaultSearchField.FileName;
                if (FieldPath.IsChecked.GetValueOrDefault())
                    return DefaultSearchField.Path;
                if (FieldMetadata.IsChecked.GetValueOrDefault())
                    return DefaultSearchField.Metadata;
                return DefaultSearchField.All;
            }
            set
            {
                // Null and any value not listed fall through to FieldAll, so restoring an unknown
                // saved value selects All.
                switch (value)
                {
                    case DefaultSearchField.FileName:
                        FieldFilename.IsChecked = true;
                        break;
                    case DefaultSearchField.Path:
                        FieldPath.IsChecked = true;
                        break;
                    case DefaultSearchField.Metadata:
                        FieldMetadata.IsChecked = true;
                        break;
                    case DefaultSearchField.All:
                    default:
                        FieldAll.IsChecked = true;
                        break;
                }
            }
        }

        private void ToggleFilter()
        {
            // Showing the bar rotates the filter icon from 0 to 180 degrees over 200 ms around its
            // centre, and hiding rotates it back. The transform is replaced each time so the start
            // angle matches the new state.
            if (this.FilterBar.Visibility != Visibility.Visible)
            {
                this.FilterBar.Visibility = Visibility.Visible;
                var daFrom = new DoubleAnimation(0, 180, new Duration(TimeSpan.FromMilliseconds(200)));
                RotateTransform rotateTransform = new RotateTransform(0, FilterIcon.ActualWidth / 2, FilterIcon.ActualHeight / 2);
                this.FilterIcon.RenderTransform = rotateTransform;
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, daFrom);
            }
            else
            {
                this.FilterBar.Visibility = Visibility.Collapsed;
                var daTo = new DoubleAnimation(180, 0, new Duration(TimeSpan.FromMilliseconds(200)));
                RotateTransform rotateTransform = new RotateTransform(180, FilterIcon.ActualWidth / 2, FilterIcon.ActualHeight / 2);
                this.FilterIcon.RenderTransform = rotateTransform;
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, daTo);
            }
            // Checks for a reload only once a filter bar exists. Because visibility is part of the
            // snapshot, toggling the bar after a search normally reruns it with or without
            // filters.
            if (currentFilterBar?.SearchSettings != null)
            {
                var reloadResult = CheckForReloadResultFilterSettings(currentFilterBar.SearchSettings);
                if (reloadResult)
                    ReloadResult();
            }
        }

        /// <summary>
        /// Passes both hashes of a finished AI batch to the text, PDF and web viewers that are
        /// currently visible; the Excel viewer is not included.
        /// </summary>
        private void BatchDone(string hash1, string hash2)
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.BatchDone(hash1, hash2);
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.BatchDone(hash1, hash2);
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.BatchDone(hash1, hash2);
        }

        /// <summary>
        /// Each shortcut action below forwards to every visible viewer. Selecting a result hides
        /// the other viewers, so usually only one receives the call.
        /// </summary>
        private void CopyToClipboard()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_CopySelectionClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_CopySelectionClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_CopySelectionClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_CopySelectionClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Moves keyboard focus into the find box of the visible viewer.
        /// </summary>
        private void Search()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation.FindSearchTerm.Focus();
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation.FindSearchTerm.Focus();
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation.FindSearchTerm.Focus();
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation.FindSearchTerm.Focus();
        }

        /// <summary>
        /// Only the text viewer offers fixed and proportional font switching, so F6 and F7 do
        /// nothing for other viewers.
        /// </summary>
        private void FixedFont()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_FontFixedClicked(null, new RoutedEventArgs());
        }

        private void ProportionalFont()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_FontProportionalClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Text and web viewers change font size, while PDF and Excel viewers change zoom. The same
        /// keys therefore rescale content differently per viewer.
        /// </summary>
        private void ZoomOut()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_FontSmallerClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_ZoomSmallerClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_ZoomSmallerClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_FontSmallerClicked(null, new RoutedEventArgs());
        }

        private void ZoomIn()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_FontLargerClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_ZoomLargerClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_ZoomLargerClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_FontLargerClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Page navigation exists only for the PDF and web viewers.
        /// </summary>
        private void NextPage()
        {
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_NextPageClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_NextPageClicked(null, new RoutedEventArgs());
        }

        private void PreviousPage()
        {
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_PreviousPageClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_PreviousPageClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Moves between occurrences of the find text inside the visible document.
        /// </summary>
        private void PreviousFind()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_PreviousFindClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_PreviousFindClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_PreviousFindClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_PreviousFindClicked(null, new RoutedEventArgs());
        }

        private void NextFind()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_NextFindClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_NextFindClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_NextFindClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_NextFindClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Moves between search-term hits in the document. Ctrl+Left and Ctrl+Right are bound to
        /// this.
        /// </summary>
        private void PreviousResult()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_PreviousSearchResultClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_PreviousSearchResultClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_PreviousSearchResultClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_PreviousSearchResultClicked(null, new RoutedEventArgs());
        }

        private void NextResult()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_NextSearchResultClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_NextSearchResultClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_NextSearchResultClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_NextSearchResultClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Asks the visible viewer to start a similarity search. The viewer's event then comes back
        /// to PerformSimilaritySearch.
        /// </summary>
        private void FindSimilar()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_SimilaritySearchClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_SimilaritySearchClicked(null, new RoutedEventArgs());
            if (this.ExcelResultViewer.IsVisible)
                this.ExcelResultViewer.Navigation_SimilaritySearchClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_SimilaritySearchClicked(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Summary and chat exist for text, PDF and web viewers only; Excel is not included.
        /// </summary>
        private void CreateSummary()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_SummaryClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_SummaryClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_SummaryClicked(null, new RoutedEventArgs());
        }

        private void OpenChatPage()
        {
            if (this.TextResultViewer.IsVisible)
                this.TextResultViewer.Navigation_ChatClicked(null, new RoutedEventArgs());
            if (this.PDFResultViewer.IsVisible)
                this.PDFResultViewer.Navigation_ChatClicked(null, new RoutedEventArgs());
            if (this.WebResultViewer != null && this.WebResultViewer.IsVisible)
                this.WebResultViewer.Navigation_ChatClicked(null, new RoutedEventArgs());
        }

        private void ResultSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The splitter position is saved as a percentage of window width right after each
            // drag.
            SaveControlPlacements();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Logger.Debug("MainWindow:MainWindowClosed:Init");
            // The help windows are closed explicitly and placements saved before
            // Application.Current.Shutdown ends the application.
            AdvancedHelpWindow.Close();
            SimpleHelpWindow.Close();
            Logger.Debug("MainWindow:MainWindowClosed:Helper windows closed");
            SaveControlPlacements();
            Logger.Debug("MainWindow:MainWindowClosed:Save last window placement");
            Application.Current.Shutdown();
            Logger.Debug("MainWindow:MainWindowClosed:Shutdown");
        }

        public void Help_Click(object sender, RoutedEventArgs e)
        {
            // Chooses the help window from the UseAdvancedSearch setting on every call. It hides
            // the other one, applies the current FontSize, and activates the chosen window to
            // bring it forward.
            var settings = Settings.Load();
            Window helpWindow = null;
            if (settings.UseAdvancedSearch)
            {
                helpWindow = AdvancedHelpWindow;
                SimpleHelpWindow.Hide();
            }
            else
            {
                helpWindow = SimpleHelpWindow;
                AdvancedHelpWindow.Hide();
            }
            helpWindow.FontSize = FontSize;
            helpWindow.Show();
            helpWindow.Activate();
        }

        private void SaveWindowPlacement()
        {
            // Reloads the settings file and writes it back with only DefaultWindowPosition
            // replaced. Maximized records the state, so LoadWindowPlacement can restore it after
            // applying the bounds.
            var settings = Settings.Load();
            settings.DefaultWindowPosition = new WindowPosition
            {
                Width = this.Width,
                Height = this.Height,
                Left = this.Left,
                Top = this.Top,
                Maximized = this.WindowState == WindowState.Maximized
            };
            settings.Save();
        }

        private double GetSplitterPos()
        {
            // Reads the non-public Visual.VisualOffset property via reflection. Its X value is the
            // splitter's horizontal offset inside its parent, in device-independent units.
            var propertyInfo = typeof(Visual).GetProperty("VisualOffset",
                                System.Reflection.BindingFlags.NonPublic |
                                System.Reflection.BindingFlags.Instance);
            var visual = propertyInfo.GetValue(ResultSplitter);
            return ((Vector)visual).X;
        }

        private double SplitterPos
        {
            get
            {
                // Converts the offset to a percentage of window width. For example, an offset of
                // 300 in a 1200-wide window gives 25.
                return (100.0 * GetSplitterPos()) / this.ActualWidth;
            }
            set
            {
                // Moves the splitter by the difference to the target. For example, a target of 25
                // in a 1000-wide window is 250, and with the current offset at 300 the splitter
                // moves by -50.
                var pos = GetSplitterPos();
                var diff = ((value / 100) * this.ActualWidth) - pos;
                ResultSplitter.MoveSplitter(diff);
            }
        }

        private void LoadControlPlacements()
        {
            // Restores the splitter position and each viewer's navigation settings. It runs on
            // Loaded, when ActualWidth is known, and again after the settings dialog.
            var settings = Settings.Load();
            this.SplitterPos = settings.SplitterPosition;
            this.TextResultViewer.NavigationalSettings = settings.TextNavigationalSettings;
            this.PDFResultViewer.NavigationalSettings = settings.PDFNavigationalSettings;
            this.ExcelResultViewer.NavigationalSettings = settings.ExcelNavigationalSettings;
            if (this.WebResultViewer != null)
                this.WebResultViewer.NavigationalSettings = settings.WebNavigationalSettings;
        }

        private void SaveControlPlacements()
        {
            // Loads, changes and saves the settings file, so other saved values stay as they are.
            // The web settings are written only when the web viewer exists.
            var settings = Settings.Load();
            settings.SplitterPosition = this.SplitterPos;
            settings.TextNavigationalSettings = this.TextResultViewer.NavigationalSettings;
            settings.PDFNavigationalSettings = this.PDFResultViewer.NavigationalSettings;
            settings.ExcelNavigationalSettings = this.ExcelResultViewer.NavigationalSettings;
            if (this.WebResultViewer != null)
                settings.WebNavigationalSettings = this.WebResultViewer.NavigationalSettings;
            settings.Save();
        }

        private void LoadWindowPlacement()
        {
            Logger.Debug("MainWindow:LoadWindowPlacement:Init");
            // Call from the main thread, but maybe no effect/needed as  WindowStartupLocation = WindowStartupLocation.Manual; will only affect the first instance of the program

            var settings = Settings.Load();
            Logger.Debug("MainWindow:LoadWindowPlacement:Settings Loaded");
            if (settings.DefaultWindowPosition != null)
            {
                // Probes a point 20 units inside the saved top-left corner rather than the corner
                // itself.
                POINT pos = new POINT((int)(settings.DefaultWindowPosition.Left + 20), (int)(settings.DefaultWindowPosition.Top + 20));

                // Check if the position we would like to show the window in is on an active monitor.
                // Otherwise we might lose the application window as it starts up in the middle of 
                // nowhere

                uint monitor = MonitorFromPoint(pos, (uint)MonitorFlags.MONITOR_DEFAULTTONULL);

                // MonitorFromPoint with MONITOR_DEFAULTTONULL returns 0 when no monitor contains
                // the point. Sizes under 100 x 80 are also rejected, and in both cases the default
                // startup placement is kept.
                bool screenFound = monitor != 0 && settings.DefaultWindowPosition.Width >= 100 && settings.DefaultWindowPosition.Height >= 80;

                if (screenFound)
                {
                    Logger.Debug("MainWindow:LoadWindowPlacement:Setting Startup" + JsonConvert.SerializeObject(settings.DefaultWindowPosition));
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = settings.DefaultWindowPosition.Left;
                    Top = settings.DefaultWindowPosition.Top;
                    Height = settings.DefaultWindowPosition.Height;
                    Width = settings.DefaultWindowPosition.Width;
                    // The bounds are applied at once. Maximized or Normal is set about 200 ms
                    // later through the dispatcher at Render priority, after those bounds are in
                    // place.
                    Task.Run(() =>
                    {
                        Thread.Sleep(200);
                        Logger.Debug("MainWindow:LoadWindowPlacement:Invoking Normal/Maximized");
                        Dispatcher.Invoke(() =>
                        {
                            WindowState = settings.DefaultWindowPosition.Maximized ? WindowState.Maximized : WindowState.Normal;
                            Logger.Debug("MainWindow:LoadWindowPlacement:Done Normal/Maximized");
                        }
                        , DispatcherPriority.Render);
                    });
                }
            }
        }

        /// <summary>
        /// Matches the layout of the Win32 POINT structure and is passed by value to
        /// MonitorFromPoint.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int xx, int yy)
            {
                x = xx;
                y = yy;
            }
        }

        /// <summary>
        /// Values match the Win32 MONITOR_DEFAULTTO* flags; only MONITOR_DEFAULTTONULL is used.
        /// </summary>
        private enum MonitorFlags
        {
            MONITOR_DEFAULTTONULL = 0,
            MONITOR_DEFAULTTOPRIMARY = 1,
            MONITOR_DEFAULTTONEAREST = 2,
        }

        /// <summary>
        /// The returned monitor handle is read as uint; 0 means the point is on no monitor.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern uint MonitorFromPoint(POINT pt, uint dwFlags);

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Logger.Debug("MainWindow:SizeChanged:Init");
            // Saving is skipped while the actual size is zero, for example before the first layout
            // pass.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                Logger.Debug("MainWindow:SizeChanged:SaveWindowPlacement");
                SaveWindowPlacement();
                Logger.Debug("MainWindow:SizeChanged:SaveWindowPlacement Done");
            }
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            Logger.Debug("MainWindow:LocationChanged:Init");
            // Same guard as for size changes; every move event rewrites the settings file.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                Logger.Debug("MainWindow:LocationChanged:SaveWindowPlacement");
                SaveWindowPlacement();
                Logger.Debug("MainWindow:LocationChanged:SaveWindowPlacement Done");
            }
        }

        private void ListBoxScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollviewer = (ScrollViewer)sender;
            // Scrolls by three times the wheel delta in the opposite direction. One standard notch
            // up has Delta 120, which lowers the offset by 360. Handled is set so the viewer's
            // default scroll does not also run.
            scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - (3 * e.Delta));
            e.Handled = true;
        }

        #region NotifyIcon

        private void ShowNotification(int count, string name)
        {
            notifyIcon.ShowInTaskBar = true;
            // More than one item uses the plural text with the count. One item uses the singular
            // text with the (possibly shortened) file name.
            if (count > 1)
            {
                notifyIcon.BalloonTipText = "  " + string.Format(Properties.Resources.Resources_BalloonInfoItem, count) + "  ";
            }
            else
            {
                notifyIcon.BalloonTipText = "  " + string.Format(Properties.Resources.Resources_BalloonInfoSingleItem, name);
            }
            // The balloon is asked to stay for 10000 ms, and the tray icon stays shown until
            // HideNotification.
            notifyIcon.ShowBalloonTip(10000);
        }

        private void HideNotification()
        {
            // Hides the tray icon. BatchTimerCallback calls this on each tick that brings no new
            // results.
            notifyIcon.ShowInTaskBar = false;
        }

        /// <summary>
        /// Runs every 5 s on a thread-pool thread while the window is not minimized. It updates the
        /// title with the index size, the indexing state and the number of running batches. It also
        /// shows the warning icon whenever FenvalioIndexerService is not running.
        /// </summary>
        private void TimerCallback(object state)
        {
            Logger.Debug("MainWindow:TimerCallback:Init");
            try
            {
                // Index state is read from storage on every tick. A missing FullIndexComplete
                // counts as false and adds the indexing-in-progress text.
                var indexState = IndexState.Load();
                Logger.Debug("MainWindow:TimerCallback:IndexState", indexState);
                var fullIndexComplete = indexState.FullIndexComplete.GetValueOrDefault();
                var totalCount = TimerInfo.GetTotalCountOfDocuments();
                var batchesRunning = CurrentBatches.GetNumberOfBatchesRunning();
                Logger.Debug("MainWindow:TimerCallback:TotalCount " + totalCount.ToString() + "  " + fullIndexComplete.ToString());
                Dispatcher.Invoke(() =>
                {
                    Logger.Debug("MainWindow:TimerCallback:Dispatcher");
                    // The title is version, item count, optional indexing note and, when batches
                    // run, a batch note. One batch uses the singular text and more use the plural
                    // text with the count.
                    Title = ApplicationTitle + "  " + VersionNumber + "    (" + totalCount.ToString() + " " + Properties.Resources.Resources_ItemsInIndex + (fullIndexComplete ? "" : " - " + Properties.Resources.Resources_IndexingInProgress) + ")" + ((batchesRunning > 0) ? "           " + (batchesRunning <= 1 ? Properties.Resources.Resources_SummaryActiveBatch : string.Format(Properties.Resources.Resources_SummaryActiveBatches, batchesRunning)) : "");
                    Logger.Debug("MainWindow:TimerCallback:Dispatcher Done");
                });
            }
            catch (Exception exc)
            {
                Logger.Error("MainWindow:TimerCallback:Process Error " + exc.Message);
            }

            // The service check has its own try block, so a failure while counting documents does
            // not stop the warning icon update.
            try
            {
                Logger.Debug("MainWindow:TimerCallback:Check Service");
                // Refresh re-reads the service state. For a service that is not installed, Status
                // throws, the exception is only logged, and the icon keeps its previous
                // visibility.
                ServiceController sc = new ServiceController();
                sc.ServiceName = "FenvalioIndexerService";
                Logger.Debug("MainWindow:TimerCallback:Refresh Service controller");
                sc.Refresh();
                Dispatcher.Invoke(() =>
                {
                    Logger.Debug("MainWindow:TimerCallback:Dispatcher");
                    this.WarningIcon.Visibility = sc.Status == ServiceControllerStatus.Running ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    Logger.Debug("MainWindow:TimerCallback:Dispatcher Status set");
                });
            }
            catch (Exception exc)
            {
                Logger.Debug(exc,"TimerCallback:Check Service Error");
            }
        }

        private void BatchTimerCallback(object state)
        {
            try
            {
                // Does nothing unless AI settings exist and UseAI is enabled. Settings are
                // reloaded on each tick so changes made in the settings dialog take effect.
                var settings = Settings.Load();
                if (settings.AISettings != null)
                {
                    if (settings.AISettings.UseAI)
                    {
                        var now = DateTime.Now;
                        var checkTimeSpan = CurrentBatches.GetCheckTimeSpan();
                        // After the first run, results are fetched only while some batch is
                        // running and more than CheckTimeSpan has passed since the last fetch. For
                        // example, with a 2-minute span and ticks every 20 s, a fetch happens
                        // about every seventh tick.
                        if ((CurrentBatches.IsAnyBatchRunning() && ((now - lastBatchCheck) > checkTimeSpan)) || firstBatchTimer)
                        {
                            firstBatchTimer = false;
                            lastBatchCheck = now;
                            // The model from the AI settings builds a prompt object, and that
                            // object returns every finished batch result keyed by batch key.
                            var (modelInformation, llmUrl) = settings.AISettings.GetModelInformation();

                            var prompt = modelInformation.CreateModel(settings.AISettings);
                            var items = prompt.GetAllFinishedBatchResults();
                            var aic = new AICache(settings);
                            if (items.Count > 0)
                            {
                                foreach (var item in items)
                                {
                                    // Each result is cached and then removed from the running
                                    // list. A failure on one item leaves it in the list and the
                                    // loop moves on to the next.
                                    try
                                    {
                                        aic.SaveDataToCache(item.Key, item.Value);
                                        CurrentBatches.RemoveBatch(item.Key);
                                    }
                                    catch { }
                                }
                                // Runs the title refresh at once on this pool thread so the batch
                                // count in the title drops without waiting for the 5 s timer.
                                TimerCallback(null);
                                Dispatcher.Invoke(() =>
                                {
                                    string firstFilename = "";
                                    try
                                    {
                                        var first = items.First().Key;
                                        var (type, filename, hash1, hash2) = aic.GetFilenameParts(first);
                                        firstFilename = filename;
                                        // File names of 20 characters or more are cut to their
                                        // first 20 characters plus an ellipsis. For example, a
                                        // 26-character name becomes 20 characters and "...".
                                        if (firstFilename.Length >= 20)
                                            firstFilename = firstFilename.Substring(0, 20) + "...";
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    ShowNotification(items.Count, firstFilename);
                                    // Every finished item is split into its cache key parts, and
                                    // its two hashes are passed to the visible viewers.
                                    foreach (var item in items)
                                    {
                                        var (type, filename, hash1, hash2) = aic.GetFilenameParts(item.Key);
                                        BatchDone(hash1, hash2);
                                    }
                                });
                            }
                            else
                            {
                                // To change the state if the user checked for any new results
                                Dispatcher.Invoke(() =>
                                {
                                    HideNotification();
                                });
                            }
                        }
                        else
                        {
                            // To change the state if batches are there and the user checked for any new results
                            Dispatcher.Invoke(() =>
                            {
                                HideNotification();
                            });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "MainWindow:BatchTimerCallback:Process Error ");
            }
        }
        #endregion

        /// <summary>
        /// Set by the constructor so other code can reach the first main window without a
        /// reference.
        /// </summary>
        public static MainWindow StartupWindow { get; private set; }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("MainWindow:MainWindowLoaded:Init");
            this.InitialGrid.Visibility = Visibility.Visible;
            this.SplitterGrid.Visibility = Visibility.Hidden;
            Logger.Debug("MainWindow:MainWindowLoaded:Replace Filter Bar");
            // The filter bar is created here rather than in the constructor. The search boxes
            // declared in XAML are then replaced by rebuilt ones in ReCreateSearchTermBoxes.
            ReplaceFilterBar();
            Logger.Debug("MainWindow:MainWindowLoaded:Load settings");
            var settings = Settings.Load();
            Logger.Debug("MainWindow:MainWindowLoaded:");
            ReCreateSearchTermBoxes(settings);
            Logger.Debug("MainWindow:MainWindowLoaded:Search term boxes created");
            // Placements are restored on Loaded because the splitter percentage needs the window's
            // ActualWidth.
            LoadControlPlacements();
            Logger.Debug("MainWindow:MainWindowLoaded:Control placements loaded");
            InitialSearchTerm.Focus();
            Logger.Debug("MainWindow:MainWindowLoaded:Search term focused");
            // Update and OCR prompts run on a background task after 2 s and return to the
            // dispatcher for each dialog. The settings object used here was loaded before the
            // delay.
            Task.Run(() =>
            {
                Thread.Sleep(2000);
                Logger.Debug("MainWindow:MainWindowLoaded:Loaded settings");
                // A null UseAutomaticUpdate means the user never chose, so the consent dialog is
                // shown modally. This does not trigger a check in this session.
                if (!settings.UseAutomaticUpdate.HasValue)
                {
                    Logger.Debug("MainWindow:MainWindowLoaded:No Automatic Update");
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Allow Updates");
                        var w = new AllowAutomaticUpdates();
                        w.Owner = this;
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Allow Updates Show Dialog");
                        w.ShowDialog();
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Allow Updates Show Dialog Done");
                    }));
                }
                // A stored update version that is non-empty and differs from the ignored version
                // opens the update dialog. CheckUpdates stores that version in an earlier run or
                // session.
                if (settings?.UpdateInfo?.UpdateVersion != null && settings.UpdateInfo.UpdateVersion.Length > 0 && settings.UpdateInfo.UpdateVersion != settings.UpdateInfo.UpdateIgnoreVersion)
                {
                    Logger.Debug("MainWindow:MainWindowLoaded:Update Info");
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        bool doupdate = false;
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Update Info");
                        var w = new UpdateInfoWindow(settings.UpdateInfo.UpdateVersion, settings.UpdateInfo.UpdateWhatsNew);
                        w.Owner = this;
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Update Info Show Dialog");
                        w.ShowDialog();
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Update Info Show Dialog Done " + w.Behaviour.ToString());
                        if (w.Behaviour == UpdateBehaviour.NotThisVersion)
                        {
                            Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Not this version");
                            // Settings are loaded fresh before marking the version as ignored, so
                            // changes made while the dialog was open are kept.
                            settings = Settings.Load();
                            settings.UpdateInfo.UpdateIgnoreVersion = settings.UpdateInfo.UpdateVersion;
                            settings.Save();
                        }
                        else if (w.Behaviour == UpdateBehaviour.UpdateNow)
                        {
                            Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Install Update");
                            InstallUpdate();
                            doupdate = true;
                        }
                        Logger.Debug("MainWindow:MainWindowLoaded:Dispatcher Done");
                        // The OCR question is skipped after UpdateNow, since a successful
                        // InstallUpdate ends the process. If the install fails, no OCR check
                        // follows in this session.
                        if (!doupdate)
                        {
                            PrepareOCRCheck();
                        }
                    }));
                }
                else
                {
                    PrepareOCRCheck();
                }
            });
        }

        private void PrepareOCRCheck()
        {
            // Waits 4 s on a pool thread, then asks about OCR on the UI thread so the dialog can
            // be shown.
            Task.Run(() =>
            {
                Thread.Sleep(4000);
                Dispatcher.Invoke(() =>
                {
                    AskUserWhetherToPerformOCR();
                });
            });
        }

        bool CopyFile(string src, string dest)
        {
            bool success = false;
            // Creates the target directory, including subfolders such as culture folders, before
            // writing. The source is opened with ReadWrite sharing so files the running program
            // has open can still be read.
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            using (var sourceStream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var destStream = new FileStream(dest, FileMode.Create))
                {
                    byte[] buffer = new byte[sourceStream.Length];
                    int bytes = sourceStream.Read(buffer, 0, (int)sourceStream.Length);
                    // The file is read with one Read call into a buffer of its full length. The
                    // copy counts as successful only when that call returned every byte.
                    if (bytes == (int)sourceStream.Length)
                    {
                        destStream.Write(buffer, 0, bytes);
                        success = true;
                    }
                }
            }
            return success;
        }

        private void CheckUpdates()
        {
            Logger.Debug("MainWindow:CheckUpdates:Init");
            try
            {
                var version = "";
                var url = "";
                var signature = "";
                // Runs on a pool task. When a newer version exists, the version, download address,
                // signature and release history are stored in Settings for the dialog in
                // MainWindow_Loaded, and only when the history is non-empty.
                var updatecheck = CheckVersion(out version, out url, out signature);
                Logger.Debug("MainWindow:CheckUpdates:Update available " + updatecheck.ToString());
                if (updatecheck)
                {
                    // We want to display what's new
                    try
                    {
                        Logger.Debug("MainWindow:CheckUpdates:Downloading History");
                        System.Net.WebClient w = new System.Net.WebClient();
                        var History = w.DownloadString("https://www.updates.example/History");
                        Logger.Debug("MainWindow:CheckUpdates:Done Downloading");
                        if (History.Length > 0)
                        {
                            Logger.Debug("MainWindow:CheckUpdates:Found something");
                            var settings = Settings.Load();
                            // UpdateInfo is created when missing so the four fields can be set on
                            // a first update.
                            if (settings.UpdateInfo == null)
                                settings.UpdateInfo = new UpdateInfo();
                            settings.UpdateInfo.UpdateVersion = version;
                            settings.UpdateInfo.UpdateURL = url;
                            settings.UpdateInfo.UpdateSignature = signature;
                            settings.UpdateInfo.UpdateWhatsNew = History;
                            settings.Save();
                            Logger.Debug("MainWindow:CheckUpdates:Saved update information");
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("MainWindow:CheckUpdates:Problem on fetching Update information " + exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error("MainWindow:CheckUpdates:Other problem " + exc.Message);
            }
        }

        public static bool CheckVersion(out string fv, out string url, out string signature)
        {
            Logger.Debug("MainWindow:CheckVersion:Init");
            fv = "";
            url = "";
            signature = "";
            try
            {
                Logger.Debug("MainWindow:CheckVersion:Downloading UpdateInfo");
                System.Net.WebClient w = new System.Net.WebClient();
                // Carriage returns are removed and blank lines dropped. The reply must have at
                // least three lines: version, download address and signature, in that order.
                var UpdateInfoS = w.DownloadString("https://www.updates.example/UpdateInfo").Replace("\r", "");
                Logger.Debug("MainWindow:CheckVersion:Downloaded UpdateInfo " + UpdateInfoS);
                var UpdateInfo = UpdateInfoS.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (UpdateInfo.Length >= 3)
                {
                    Logger.Debug("MainWindow:CheckVersion:Some version");
                    Assembly asm = Assembly.GetExecutingAssembly();
                    // The running file version is taken from the executing assembly's file, which
                    // can differ from the assembly version shown in the title.
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);
                    Logger.Debug("MainWindow:CheckVersion:Versions " + fvi.FileVersion + "  " + UpdateInfo[0]);
                    if (NewerVersion(fvi.FileVersion, UpdateInfo[0]))
                    {
                        Logger.Debug("MainWindow:CheckVersion:Newer Version");
                        fv = UpdateInfo[0];
                        url = UpdateInfo[1];
                        signature = UpdateInfo[2];
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error("MainWindow:CheckVersion:Download Problem " + exc.Message);
            }
            return false;
        }

        static int[] GetVersionNumbers(string version)
        {
            // Splits on dots or commas, and parts that are not numbers become 0. For example,
            // "2.10,rc" gives [2, 10, 0].
            string[] cmps = version.Trim().Split(".,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int[] numbers = new int[cmps.Length];
            int z = 0;
            foreach (var cmp in cmps)
            {
                var val = 0;
                int.TryParse(cmp, out val);
                numbers[z++] = val;
            }
            return numbers;
        }

        static bool NewerVersion(string thisversion, string downloadversion)
        {
            var tv = GetVersionNumbers(thisversion);
            var dv = GetVersionNumbers(downloadversion);
            var lenm = Math.Min(tv.Length, dv.Length);
            for (int i = 0; i < lenm; i++)
            {
                if (dv[i] > tv[i])
                {
                    return true;
                }
                else if (dv[i] < tv[i])
                {
                    return false;
                }
            }
            return false;
        }

        private void InstallUpdate()
        {
            try
            {
                // The updater and the runtime files it needs are copied into a FenvalioUpdater
                // folder under the temp path. The copy is started from there with the stored
                // address and signature, and this process then ends.
                var settings = Settings.Load();
                // We are executing the updater which will reside in a temp folder
                var sourceDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                // This is not possible like this as we are modifying the dir and file we are executing
                // => putting it to the TEMP folder
                var destDir = Path.Combine(Path.GetTempPath(), "FenvalioUpdater");
                System.IO.Directory.CreateDirectory(destDir);
                var tempFilename = Path.Combine(destDir, "FenvalioUpdater.exe");
                string[] copyFilePatterns = { 
                    // First: Update Program(s)
                    "FenvalioUpdater.*",
                    // Program DLLs
                    "Presentation*.dll", "mscor*.dll", "msquic.dll", "netstandard.dll", "Microsoft.*.dll", "System.*.dll", "PenImc_cor3.dll", "ReachFramework.dll", "hostpolicy.dll", "hostfxr.dll", "DirectWriteForwarder.dll", "dbgshim.dll", "D3DCompiler_47_cor3.dll", "coreclr.dll", "clrjit.dll", "clretwrc.dll", "api-ms-win-*.dll", "Accessibility.dll", "ucrtbase.dll", "UIAutomation*.dll", "vcruntime140_cor3.dll", "WindowsBase.dll", "WindowsFormsIntegration.dll", "wpfgfx_cor3.dll"
               };
                // Length + 1 => "cut" the sourceDir + Separator
                var copyDirLen = Path.Combine(sourceDir, "a").Length - 1;
                // Copy all files
                var copyok = true;
                // copyDirLen is sourceDir's length plus one separator, so Substring leaves the
                // relative name. For example, "C:\App" gives 7, and "C:\App\x.dll" becomes
                // "x.dll". Only results of these pattern copies decide whether the updater starts.
                foreach (var cfp in copyFilePatterns)
                {
                    var files = Directory.GetFiles(sourceDir, cfp, SearchOption.TopDirectoryOnly);
                    foreach (var z in files)
                    {
                        copyok &= CopyFile(z, Path.Combine(destDir, z.Substring(copyDirLen)));
                    }
                }
                // Hope all other files will not be changed during the update
                var allresource = Directory.GetFiles(sourceDir, "FenvalioUpdater.resources.dll", SearchOption.AllDirectories);
                // Resource files are searched in all subfolders, so relative names keep their
                // culture folder. Their copy results are not added to copyok.
                foreach (var resDirFile in allresource)
                {
                    CopyFile(resDirFile, Path.Combine(destDir, resDirFile.Substring(copyDirLen)));
                }
                if (copyok)
                {
                    // Call the update with given parameters (cert hash) etc...
                    System.Diagnostics.ProcessStartInfo newProcInfo = new System.Diagnostics.ProcessStartInfo();
                    newProcInfo.FileName = tempFilename;
                    // The address and signature are passed as two separate arguments; ArgumentList
                    // quotes each one as needed.
                    newProcInfo.ArgumentList.Add(settings.UpdateInfo.UpdateURL ?? "");
                    newProcInfo.ArgumentList.Add(settings.UpdateInfo.UpdateSignature ?? "");
                     try
                     {
                        System.Diagnostics.Process proc = System.Diagnostics.Process.Start(newProcInfo);
                        // clear the UI setting
                        settings = Settings.Load();
                        if (settings.UpdateInfo == null)
                            settings.UpdateInfo = new UpdateInfo();
                        settings.UpdateInfo.UpdateVersion = "";
                        settings.UpdateInfo.UpdateURL = "";
                        settings.UpdateInfo.UpdateSignature = "";
                        settings.Save();
                        // We can not start the exe as it is currently blocked from copying => start another huge exe only copying files
                        // and wait for its closing getting restart afterwards => put more force to the User that the update works
                        CloseProgram();
                        return;
                    }
                    catch (Exception exc)
                    {
                        // This should not happen as we can not load the update program => no update then
                    }
                }
            }
            catch (Exception exc)
            {
            }
        }


#region Synchronize Access
        // This needs to be called as we can not call blocking methods from another thread
        public void CloseProgram()
        {
            Logger.Debug("MainWindow:CloseProgram:Init");
            // If m_sync is set and belongs to another thread, the call is re-invoked on its
            // dispatcher. Otherwise the process is killed at once, so Closed handlers and
            // placement saving do not run.
            if (m_sync != null && !m_sync.CheckAccess())
            {
                Logger.Debug("MainWindow:CloseProgram:Invoke CloseProgram");
                m_sync.Dispatcher.Invoke((Action)(() =>
                {
                    CloseProgram();
                }), null);
            }
            else
            {
                Logger.Debug("MainWindow:CloseProgram:Kill Process");
                Process.GetCurrentProcess().Kill();
                Logger.Debug("MainWindow:CloseProgram:Kill Done");
            }
        }
#endregion

        void LockSearch(bool searchEnabled, bool firstInit, Guid id)
        {
            // Tabs inactive => enough to lock the search and all will be locked as tabs are locked
            this.TabDocuments.IsEnabled = searchEnabled;
            this.TabMedia.IsEnabled = searchEnabled;
            this.SearchTerm.IsEnabled = searchEnabled;
            this.InitialSearchTerm.IsEnabled = searchEnabled;
            if (searchEnabled)
                ProgressCircle.SetProgressStatusFinished(id);
            else
                ProgressCircle.SetProgressStatusStarted(id);
        }
        private async void DoSearch(bool initial, SearchOptions options)
        {
            // Stays false until the document fill for this search completes. ReloadResult only
            // acts after such a success.
            lastSearchWasValid = false;
            var settingsAAA = Settings.Load();
            // Page size is read fresh from settings, so a change from the settings dialog applies
            // to the next search.
            PageSize = settingsAAA.NumberOfSearchResultsPerPage;
            if (initial)
            {
                // The term comes from whichever box started the search and is kept in
                // CurrentSearchTerm for reloads, paging and viewers.
                this.CurrentSearchTerm = this.InitialSearchTerm.Text;
            }
            else
            {
                this.CurrentSearchTerm = this.SearchTerm.Text;
            }
            ResultListStackPanel.Items.Clear();
            VirtualScrollList.ClearItems();
            MediaVirtualScrollList.ClearItems();
            ResultList.Visibility = Visibility.Hidden;
            this.ResultNotFoundAnything.Visibility = Visibility.Hidden;
            this.TabMediaHeader.Content = Properties.Resources.Resources_TabMediaSearching;
            this.ResultNotFoundMedia.Visibility = Visibility.Hidden;
            this.ResultTabMedia.Visibility = Visibility.Hidden;
            this.TabMedia.Visibility = Visibility.Visible;
            this.TabDocumentsHeader.Content = Properties.Resources.Resources_TabDocumentsSearching;
            this.ResultNotFoundDocuments.Visibility = Visibility.Hidden;
            this.ResultTabDocuments.Visibility = Visibility.Hidden;
            // Both events are reset before the fills start, so a signal left from the previous
            // search cannot release the waiter early.
            DocumentSearchFinishedEvent.Reset();
            MediaSearchFinishedEvent.Reset();
            Guid id = Guid.NewGuid();
            ProgressCircle.Init(id, false);
            LockSearch(false, true, id);
            // Runs while the grids still show the previous layout, so the first search clears the
            // start-screen box's error.
            InitializeErrorDisplay();
            this.InitialSearchTerm.SuggestionBoxPlacement = SuggestionBoxPlacement.Bottom;
            this.InitialGrid.Visibility = Visibility.Hidden;
            this.SplitterGrid.Visibility = Visibility.Visible;
            // Setting both to -1 makes the page-1 fills below always query instead of being
            // skipped as unchanged.
            LastPageNumDocuments = -1;
            LastPageNumMedia = -1;
            // With the selector hidden, no field is passed, so the field saved earlier does not
            // restrict the search.
            var defaultField = settingsAAA.ShowSearchFieldSelector ? settingsAAA.DefaultSearchField : (DefaultSearchField?)null;
            // Passing docNum null ends any similarity mode, because a first-page fill stores it in
            // LastDocNum.
            FillSearchResultsDocuments(1, TabDocuments.IsSelected, true, options, defaultField, null);
            FillSearchResultsMedia(1, TabMedia.IsSelected, true, options, defaultField);
            // Waits 15 s, 30 s at 1000 or more results per page, and 60 s at 100000 or more.
            int maxtimeout = 15000;
            if (settingsAAA.NumberOfSearchResultsPerPage >= 1000)
                maxtimeout *= 2;
            if (settingsAAA.NumberOfSearchResultsPerPage >= 100000)
                maxtimeout *= 2;
            Task.Run(() =>
            {
                WaitHandle[] waitHandles = new ManualResetEvent[] { DocumentSearchFinishedEvent, MediaSearchFinishedEvent };
                // After a timeout the UI is unlocked anyway, and only presentation delegates
                // already stored by then are run.
                WaitHandle.WaitAll(waitHandles, maxtimeout);
                this.Dispatcher.Invoke(() =>
                {
                    LockSearch(true, true, id);
                    bool foundResult = false;
                    // Both delegates run, so both tabs update; the result list is shown if either
                    // found something.
                    if (DocumentSearchResultPresentation != null)
                        foundResult |= DocumentSearchResultPresentation();
                    if (MediaSearchResultPresentation != null)
                        foundResult |= MediaSearchResultPresentation();
                    if (foundResult)
                    {
                        ResultList.Visibility = Visibility.Visible;
                        // The popups will not close automatically as they are not owned by the main window
                        // It is not enough to close the popup but it also is still in focus => we need to take it out of focus manually as well
                        System.Windows.Input.Keyboard.ClearFocus();
                        InitialPopup.IsOpen = false;
                        SearchPopup.IsOpen = false;
                    }
                    else
                    {
                        // Nothing found in either list shows the combined not-found panel and
                        // returns focus to the search box for a new term.
                        this.ResultNotFoundAnything.Visibility = Visibility.Visible;
                        this.SearchTerm.Focus();
                    }
                });
            });
        }

        private void SplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            // We need at least 200 pixel for each part
            var leftCol = SplitterGrid.ColumnDefinitions[0];
            // If the left column is narrower than 200, both columns are set to 200 units before
            // dragging.
            if (leftCol.ActualWidth < 200)
            {
                SplitterGrid.ColumnDefinitions[0].Width = new GridLength(200);
                SplitterGrid.ColumnDefinitions[2].Width = new GridLength(200);
            }
            // Limits each side so the other keeps its MinWidth. For example, a 500-wide list, a
            // 700-wide pane and a pane MinWidth of 300 give the list a maximum of 900.
            var widest = (this.ResultList.ActualWidth + this.ResultPane.ActualWidth - this.ResultPane.MinWidth);
            var widest2 = (this.ResultList.ActualWidth + this.ResultPane.ActualWidth - this.ResultList.MinWidth);
            this.ResultList.MaxWidth = widest;
            this.ResultPane.MaxWidth = widest2;
        }

        private void PerformSimilaritySearch(int docNum)
        {
            // The media tab is hidden because a similarity search applies only to documents.
            // DoSearch shows the tab again on the next term search.
            this.TabMedia.Visibility = Visibility.Hidden;
            LastPageNumDocuments = -1;
            var options = GetCurrentOptions();
            var settings = Settings.Load();
            var defaultField = settings.ShowSearchFieldSelector ? settings.DefaultSearchField : (DefaultSearchField?)null;
            // Calls the fill directly, without DoSearch's locking and waiter. firstInit with
            // docNum stores the similarity source in LastDocNum for paging and the viewers.
            FillSearchResultsDocuments(1, TabDocuments.IsSelected, true, options, field: defaultField, docNum: docNum);
        }

        string CurrentSearchTerm { get; set; }
        void FillSearchResultsMedia(int pageNumMedia, bool currentTab, bool firstInit, SearchOptions options, DefaultSearchField? field)
        {
            MediaSearchResultPresentation = null;
            // A request for the page already loaded skips the query but still sets the event, so
            // waiters are released.
            if (pageNumMedia != LastPageNumMedia)
            {
                LastPageNumMedia = pageNumMedia;
                // The term is copied before the task starts, so later edits to CurrentSearchTerm
                // do not change this query.
                var searchTerm = this.CurrentSearchTerm;
                Task.Run(() =>
                {
                    try
                    {
                        var settings = Settings.Load();
                        var ls = ParserInitialization.GetLuceneSearcher(settings);
                        // The skip offset is (page - 1) * PageSize. For example, page 3 with 10
                        // per page skips 20 results.
                        var (results, totalResults) = ls.PerformSearchMedia(IndexType.Media, searchTerm, (pageNumMedia - 1) * PageSize, PageSize, options, field);
                        MediaVirtualScrollList.Dispatcher.Invoke(() =>
                        {
                            foreach (MediaSearchResult item in results)
                            {
                                // Every row takes the measured height of the two-excerpt template,
                                // so the virtual list can place items without measuring each one.
                                item.ItemHeight = ResultTemplateByNumberOfExcerpts[2].ActualHeight;
                            }
                            MediaVirtualScrollList.SetItems(results);
                            // Only a first-page fill initializes pagination and stores the
                            // presentation delegate that DoSearch's waiter runs.
                            if (firstInit)
                            {
                                PaginationMedia.Initialize(totalResults, PageSize);
                                MediaSearchResultPresentation = () =>
                                {
                                    var notFoundResult = totalResults <= 0;
                                    ResultNotFoundMedia.Visibility = notFoundResult ? Visibility.Visible : Visibility.Hidden;
                                    ResultTabMedia.Visibility = notFoundResult ? Visibility.Hidden : Visibility.Visible;
                                    this.TabMediaHeader.Content = string.Format(Properties.Resources.Resources_TabMedia, totalResults);
                                    return !notFoundResult;
                                };
                            }
                        });
                    }
                    catch (QueryParseException e)
                    {
                        // A parse error is shown only for the selected tab, so both fills do not
                        // report the same error.
                        if (currentTab)
                            HandleQueryParseError(e);
                    }
                    catch (InvalidIndexException)
                    {
                        HandleIndexCorrupt();
                    }
                    // Set after success as well as after the two handled exception types, so the
                    // waiting task can continue.
                    MediaSearchFinishedEvent.Set();
                });
            }
            else
                MediaSearchFinishedEvent.Set();
        }

        void InitializeErrorDisplay()
        {
            // Clear Error display
            if (this.SplitterGrid.Visibility == Visibility.Visible)
            {
                this.SearchTermLayout.ErrorText = "";
                this.SearchTermLayout.HasError = false;
            }
            else
            {
                this.InitialSearchTermLayout.ErrorText = "";
                this.InitialSearchTermLayout.HasError = false;
            }
        }
        void FillSearchResultsDocuments(int pageNumDocuments, bool currentTab, bool firstInit, SearchOptions options, DefaultSearchField? field, int? docNum)
        {
            DocumentSearchResultPresentation = null;
            // Same page-skip rule as the media fill: an unchanged page number only sets the event.
            if (pageNumDocuments != LastPageNumDocuments)
            {
                LastPageNumDocuments = pageNumDocuments;
                var searchTerm = this.CurrentSearchTerm;
                // Only a first-page fill changes LastDocNum. Page changes keep the earlier value
                // and stay in the same similarity mode.
                if (firstInit)
                    this.LastDocNum = docNum;
                Task.Run(() =>
                {
                    try
                    {
                        var settings = Settings.Load();
                        var ls = ParserInitialization.GetLuceneSearcher(settings);
                        DocumentSearchResult[] results;
                        int totalResults;
                        // With a document number the query returns documents similar to it,
                        // restricted by the term and options; otherwise it is a normal term search
                        // with the field restriction.
                        if (docNum != null)
                            (results, totalResults) = ls.PerformSearchDocumentSimilar(IndexType.Documents, docNum, searchTerm, (pageNumDocuments - 1) * PageSize, PageSize, options);
                        else
                            (results, totalResults) = ls.PerformSearchDocument(IndexType.Documents, searchTerm, (pageNumDocuments - 1) * PageSize, PageSize, options, field);
                        VirtualScrollList.Dispatcher.Invoke(() =>
                        {
                            foreach (var item in results)
                            {
                                item.ItemHeight = ResultTemplateByNumberOfExcerpts[2].ActualHeight;
                            }
                            VirtualScrollList.SetItems(results);
                            if (firstInit)
                            {
                                PaginationDocuments.Initialize(totalResults, PageSize);
                                DocumentSearchResultPresentation = () =>
                                {
                                    var notFoundResult = totalResults <= 0;
                                    ResultNotFoundDocuments.Visibility = notFoundResult ? Visibility.Visible : Visibility.Hidden;
                                    ResultTabDocuments.Visibility = notFoundResult ? Visibility.Hidden : Visibility.Visible;
                                    this.TabDocumentsHeader.Content = string.Format(Properties.Resources.Resources_TabDocuments, totalResults);
                                    return !notFoundResult;
                                };
                                // Will not be called from dispatcher or searchModelview... needs to be done separately
                                var lss = LastSearchStorage.Load();
                                lss.LastSearches.Add(new LastSearch() { Term = CurrentSearchTerm, LastSearchDate = DateTime.Now });
                                lss.LastSearches = DropDownPopUp.CleanUpLastSearches(lss.LastSearches).ToList();
                                lss.Save();
                                InitialPopup.LastSearches = lss.LastSearches.ToArray();
                                SearchPopup.LastSearches = lss.LastSearches.ToArray();
                            }
                            // Each new page of documents starts scrolled to the top.
                            ListBoxScrollViewer.ScrollToTop();
                            lastSearchWasValid = true;
                        });
                    }
                    catch (QueryParseException e)
                    {
                        if (currentTab)
                            HandleQueryParseError(e);
                        // A parse error marks the search invalid, so filter and field changes do
                        // not reload it.
                        lastSearchWasValid = false;
                    }
                    catch (InvalidIndexException)
                    {
                        HandleIndexCorrupt();
                    }
                    DocumentSearchFinishedEvent.Set();
                });
            }
            else
                DocumentSearchFinishedEvent.Set();
        }

        bool lastSearchWasValid = false;

        bool IndexCorruptMessageAlreadyShown = false;
        private void HandleIndexCorrupt()
        {
            Logger.Debug("MainWindow:HandleIndexCorrupt:Init");
            bool showMessage = false;
            // lock(this) lets only one of the concurrent fill tasks claim the message. It is shown
            // at most once while this window exists.
            lock (this)
            {
                if (!IndexCorruptMessageAlreadyShown)
                {
                    Logger.Debug("MainWindow:HandleIndexCorrupt:Show it");
                    showMessage = true;
                    IndexCorruptMessageAlreadyShown = true;
                }
            }
            if (showMessage)
            {
                // Invoke blocks the calling pool task until the modal message box is dismissed,
                // and the finished event is set afterwards.
                Dispatcher.Invoke(() =>
                {
                    Logger.Debug("MainWindow:HandleIndexCorrupt:Dispatcher");
                    MessageBox.Show(this, Properties.Resources.Resources_IndexCorrupt, Properties.Resources.Resources_IndexCorruptTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.Debug("MainWindow:HandleIndexCorrupt:MessageBox shown");
                });
            }
        }

        private void HandleQueryParseError(IndexCommons.Lucene.QueryParseException ex)
        {
            VirtualScrollList.Dispatcher.Invoke(() =>
            {
                // Show eror
                if (this.SplitterGrid.Visibility == Visibility.Visible)
                {
                    this.SearchTermLayout.ErrorText = ex.Message;
                    this.SearchTermLayout.HasError = true;
                    this.SearchTerm.SelectionStart = ex.Position;
                    this.SearchTerm.SelectionLength = 0;
                }
                else
                {
                    this.InitialSearchTermLayout.ErrorText = ex.Message;
                    this.InitialSearchTermLayout.HasError = true;
                    this.InitialSearchTerm.SelectionStart = ex.Position;
                    this.InitialSearchTerm.SelectionLength = 0;
                }
                if (this.SplitterGrid.Visibility == Visibility.Visible)
                {
                    this.SearchTerm.Focus();
                }
                else
                {
                    this.InitialSearchTerm.Focus();
                }
            });
        }

        private DocumentSearchResult GetTemplateSearchResult(int numExcerpts)
        {
            // Fixed sample data used only to build and measure the hidden template rows.
            // numExcerpts adds that many excerpts, each a single normal text block.
            DocumentSearchResult template = new DocumentSearchResult()
            {
                DocumentInfo = new IndexCommons.Models.IndexedTextInformation()
                {
                    DocNum = 48313,
                    Origin="File",
                    PathWithoutFilename = "abc",
                    NumPages = 0,
                    PageContents = "abc",
                    FileSize = "123",
                    LastWriteDateTime = "2000",
                    Extension = "ext",
                    ExtendWidth = 0,
                    InternalId = "29d09bb651ab4112a92ae8a9a9755875",
                    FullContent = "hello",
                    FullBinaryHash = "F9"
                },
                Score = 1.9807179F,
                DocNumber = 48313,
                Excerpts = new List<SearchResultExcerpt>(),
                ResultPosition = 0
            };
            if (numExcerpts > 0)
            {
                for (int i = 0; i < numExcerpts; i++)
                {
                    template.Excerpts.Add(new SearchResultExcerpt()
                    {
                        Excerpt = new IndexCommons.Models.TextBlock[] {
                        new IndexCommons.Models.TextBlock("abc", TextBlockType.Normal)},
                    });
                }
            }
            return template;
        }

        #region Pagination

        private void PageNumberChangedDocuments(object sender, PagingEventArgs e)
        {
            DocumentSearchResultPresentation = null;
            // A new id gives this page change its own progress state, separate from any search
            // still shown.
            Guid id = Guid.NewGuid();
            LockSearch(false, false, id);
            DocumentSearchFinishedEvent.Reset();
            var options = GetCurrentOptions();
            var settings = Settings.Load();
            var defaultField = settings.ShowSearchFieldSelector ? settings.DefaultSearchField : (DefaultSearchField?)null;
            // firstInit is false, so pagination and the last-search list stay unchanged.
            // LastDocNum is passed so paging continues an active similarity search.
            FillSearchResultsDocuments(e.CurrentPageNumber, TabDocuments.IsSelected, false, options, defaultField, LastDocNum);
            Task.Run(() =>
            {
                // Waits up to 20 s for the document fill, then unlocks the search on the UI thread
                // and runs the presentation delegate if one is set.
                DocumentSearchFinishedEvent.WaitOne(20000);
                this.Dispatcher.Invoke(() =>
                {
                    LockSearch(true, true, id);
                    if (DocumentSearchResultPresentation != null)
                        DocumentSearchResultPresentation();
                });
            });
        }

        private void PageNumberChangedMedia(object sender, PagingEventArgs e)
        {
            MediaSearchResultPresentation = null;
            Guid id = Guid.NewGuid();
            LockSearch(false, false, id);
            MediaSearchFinishedEvent.Reset();
            var options = GetCurrentOptions();
            var settings = Settings.Load();
            var defaultField = settings.ShowSearchFieldSelector ? settings.DefaultSearchField : (DefaultSearchField?)null;
            FillSearchResultsMedia(e.CurrentPageNumber, TabMedia.IsSelected, false, options, defaultField);
            Task.Run(() =>
            {
                // The media page wait is shorter, 15 s, and ends the same way with unlock and
                // optional presentation.
                MediaSearchFinishedEvent.WaitOne(15000);
                this.Dispatcher.Invoke(() =>
                {
                    LockSearch(true, true, id);
                    if (MediaSearchResultPresentation != null)
                        MediaSearchResultPresentation();
                });
            });
        }
        #endregion

        private void MediaResultSelectionChanged(object sender, MyMediaSelectionChangedEventArgs e)
        {
            // Both selection events lead to the same handler.
            MediaResultSelectionChanged();
        }

        private void MediaResultSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            MediaResultSelectionChanged();
        }

        private void MediaResultSelectionChanged()
        {
            // A null selection, such as after a list is cleared, leaves all viewers unchanged.
            var selectedResult = MediaVirtualScrollList.SelectedItem;
            if (selectedResult != null)
            {
               // The media viewer is reset and loaded, and all document viewers are hidden. The
               // web viewer is hidden only if it exists.
               this.MediaResultViewer.InitDocument();
                var docNum = selectedResult.MediaInfo.DocNumber;
                this.MediaResultViewer.SetResult(selectedResult.MediaInfo, CurrentSearchTerm);
                this.TextResultViewer.Visibility = Visibility.Hidden;
                this.PDFResultViewer.Visibility = Visibility.Hidden;
                this.ExcelResultViewer.Visibility = Visibility.Hidden;
                if (this.WebResultViewer != null)
                {
                    this.WebResultViewer.Visibility = Visibility.Hidden;
                }
            }
        }

        private void AskUserWhetherToPerformOCR()
        {
            try
            {
                var indexState = IndexState.Load();
                var settings = Settings.Load();
                // Asks only when OCR prompts are enabled, a full index has finished, and either no
                // earlier question exists or it came before the latest full index.
                if (settings.AskUserForOCR)
                {
                    if (indexState.LastFullIndexDone.HasValue)
                    {
                        if (!settings.LastAskOCRTime.HasValue || settings.LastAskOCRTime.Value < indexState.LastFullIndexDone.Value)
                        {
                            // Did not ask the user yet or a full index was done since the last question
                            var imagePDFs = ImagePDFList.Load();
                            // Only image PDFs not yet marked done are candidates.
                            var imagePDFnotdone = imagePDFs.ImagePDFFiles.Where(x => !x.Done);
                            // Even on a second time asking, we do not want to convert a ImagePDF where OCR was already done externally
                            var filenotdone = imagePDFnotdone.Where(x =>
                            {
                                // Builds the sibling name for an OCR copy. For example,
                                // "C:\d\scan.pdf" is skipped when "C:\d\scan-ocr.pdf" exists, as
                                // is any file that no longer exists.
                                var filename = Path.ChangeExtension(Path.GetFileNameWithoutExtension(x.FullFilename) + "-ocr","pdf");
                                var ocrext = Path.Combine(Path.GetDirectoryName(x.FullFilename), filename);
                                return File.Exists(x.FullFilename) && !File.Exists(ocrext); 
                            }).ToArray();
                            if (filenotdone.Any())
                            {
                                // Ask the user whether to use OCR now
                                var window = new HelpWindows.OCRInfoWindow(filenotdone.Length);
                                // The dialog is modal and has no owner set; its Decision is read
                                // after it closes.
                                window.ShowDialog();
                                var decision = window.Decision;
                                if (decision == HelpWindows.OCRUserDecision.Cancel)
                                {
                                    // Cancel turns off all later OCR questions.
                                    settings.AskUserForOCR = false;
                                    settings.Save();
                                }
                                else
                                {
                                    // Any other answer records the time, so the question returns
                                    // only after the next full index.
                                    settings.LastAskOCRTime = DateTime.Now;
                                    settings.Save();
                                    if (decision == HelpWindows.OCRUserDecision.Accept)
                                    {
                                        // Start batch OCR 
                                        ProcessStartInfo procInfo = new ProcessStartInfo();
                                        procInfo.FileName = "EvnoDex.exe";
                                        // The file list is written to a new temp file whose path
                                        // is the tool's only argument. The file is deleted about
                                        // 15 s after the start.
                                        var tmp = Path.GetTempFileName();
                                        File.WriteAllLines(tmp, filenotdone.Select(x => x.FullFilename));
                                        procInfo.ArgumentList.Add(tmp);
                                        try
                                        {
                                            System.Diagnostics.Process proc = System.Diagnostics.Process.Start(procInfo);
                                            Task.Run(() =>
                                            {
                                                Thread.Sleep(15000);
                                                try
                                                {
                                                    File.Delete(tmp);
                                                }
                                                catch { }
                                            });
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Trying to check for OCR files");
            }
        }

        private void DocumentResultSelectionChanged(object sender, MySelectionChangedEventArgs e)
        {
            DocumentResultSelectionChanged();
        }

        private void DocumentResultSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DocumentResultSelectionChanged();
        }

        private void DocumentResultSelectionChanged()
        {
            // Does nothing without a selection. The file type picks one viewer, which gets the
            // internal id, current term and LastDocNum; the others are hidden and media players
            // stop.
            var selectedResult = VirtualScrollList.SelectedItem;
            if (selectedResult != null)
            {
                var docNum = selectedResult.DocumentInfo.DocNumber;
                var selInternalId = selectedResult.DocumentInfo.DocumentInfo.InternalId;
                var asdlastDocNum = LastDocNum;

                // PDF, OCR'd PDF and Word files go to the PDF viewer.
                if (selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.PDF.ToString() || selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.PDFOCR.ToString() || selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.Word.ToString())
                    {
                        this.PDFResultViewer.InitDocument();
                        this.PDFResultViewer.SetResult(IndexType.Documents, selInternalId, CurrentSearchTerm, asdlastDocNum);
                        if (this.WebResultViewer != null)
                        {
                            this.WebResultViewer.Visibility = Visibility.Hidden;
                        }
                        this.ExcelResultViewer.Visibility = Visibility.Hidden;
                        this.TextResultViewer.Visibility = Visibility.Hidden;
                        this.MediaResultViewer.Visibility = Visibility.Hidden;
                        this.MediaResultViewer.StopAllPlayers();
                    }
                else if (selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.Text.ToString() || selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.PPT.ToString() || selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.DocumentFile.ToString())
                    {
                        this.TextResultViewer.InitDocument();
                        this.TextResultViewer.SetResult(IndexType.Documents, selInternalId, CurrentSearchTerm, asdlastDocNum);
                        if (this.WebResultViewer != null)
                        {
                            this.WebResultViewer.Visibility = Visibility.Hidden;
                        }
                        this.PDFResultViewer.Visibility = Visibility.Hidden;
                        this.ExcelResultViewer.Visibility = Visibility.Hidden;
                        this.MediaResultViewer.Visibility = Visibility.Hidden;
                        this.MediaResultViewer.StopAllPlayers();
                    }
                else if (selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.Excel.ToString())
                    {
                        this.ExcelResultViewer.InitDocument();
                        this.ExcelResultViewer.SetResult(IndexType.Documents, selInternalId, CurrentSearchTerm, asdlastDocNum);
                        this.TextResultViewer.Visibility = Visibility.Hidden;
                        if (this.WebResultViewer != null)
                        {
                            this.WebResultViewer.Visibility = Visibility.Hidden;
                        }
                        this.PDFResultViewer.Visibility = Visibility.Hidden;
                        this.MediaResultViewer.Visibility = Visibility.Hidden;
                        this.MediaResultViewer.StopAllPlayers();
                    }
                    else if (selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.EPUB.ToString() || selectedResult.DocumentInfo.DocumentInfo.FileType == IndexCommons.Models.FileType.HTML.ToString())
                    {
                        if (this.WebResultViewer != null)
                        {
                            this.WebResultViewer.InitDocument();
                            this.WebResultViewer.SetResult(IndexType.Documents, selInternalId, CurrentSearchTerm, asdlastDocNum, this);
                            this.ExcelResultViewer.Visibility = Visibility.Hidden;
                            this.TextResultViewer.Visibility = Visibility.Hidden;
                            this.PDFResultViewer.Visibility = Visibility.Hidden;
                            this.MediaResultViewer.Visibility = Visibility.Hidden;
                            this.MediaResultViewer.StopAllPlayers();
                        }
                }
            }
        }

        private void SearchTermChanged(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The search box's KeyUp handler: Enter clears old progress states and searches with
            // the current filter options.
            if (e.Key == Key.Enter)
            {
                ProgressCircle.ClearProgressStates();
                DoSearchWithOptions(false);
            }
        }

        private void LastSearchTermSet(object sender, SearchTermEventArgs e)
        {
            // A term picked from the popup replaces the box text, closes both popups and starts a
            // search. Focus is then cleared so the popup closes.
            this.SearchTerm.Text = e.SearchTerm;
            ProgressCircle.ClearProgressStates();
            InitialPopup.IsOpen = false;
            SearchPopup.IsOpen = false;
            DoSearchWithOptions(false);
            System.Windows.Input.Keyboard.ClearFocus();
        }

        

        private void InitialSearchTermChanged(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the start-screen box starts the first search from its text.
                StartInitialSearch(this.InitialSearchTerm.Text);
            }
        }

        private void StartInitialSearch(string text)
        {
            // The text and selection are copied to the result-screen box for the layout switch.
            // DoSearch(true) reads the term from InitialSearchTerm.Text, not from the text
            // argument.
            this.SearchTerm.Text = text;
            this.SearchTerm.SelectionStart = this.InitialSearchTerm.SelectionStart;
            this.SearchTerm.SelectionLength = this.InitialSearchTerm.SelectionLength;
            ProgressCircle.ClearProgressStates();
            InitialPopup.IsOpen = false;
            SearchPopup.IsOpen = false;
            DoSearchWithOptions(true);
            Keyboard.ClearFocus();
        }

        private void LastSearchTermSetInitially(object sender, SearchTermEventArgs e)
        {
            // A term picked from the start-screen popup goes through the same path as pressing
            // Enter there.
            StartInitialSearch(e.SearchTerm);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // Placements are saved before the modal dialog opens. After it closes, settings are
            // reloaded and font size, search boxes and placements are reapplied.
            SaveControlPlacements();
            var window = new SettingsWindow() { ButtonSize = HelpButtonViewBox.Height };
            window.ShowDialog();
            // Reload
            var settings = Settings.Load();
            // This needs to be set in addition to the (possible) updated Resources as for this the Mainwindow Resources Language has to be
            // set as well
            this.FontSize = settings.FontSize;
            ReCreateSearchTermBoxes(settings);
            LoadControlPlacements();
            // The selector and field check, focus and chat model updates run after about 400 ms on
            // the dispatcher. A changed field or selector visibility reloads the current result.
            Task.Run(() =>
            {
                Thread.Sleep(400);
                Dispatcher.Invoke(() =>
                {
                    this.SearchFields.Visibility = settings.ShowSearchFieldSelector ? Visibility.Visible : Visibility.Collapsed;
                    var reloadResult = CheckForReloadResultSearchField(settings.DefaultSearchField);
                    if (reloadResult)
                    {
                        ReloadResult();
                    }
                    if (this.InitialGrid.Visibility == Visibility.Visible)
                    {
                        this.InitialSearchTerm.Focus();
                    }
                    else
                    {
                        this.SearchTerm.Focus();
                    }
                    if (this.TextResultViewer.IsVisible) this.TextResultViewer.SetNewChatModel(settings);
                    if (this.PDFResultViewer.IsVisible) this.PDFResultViewer.SetNewChatModel(settings);
                    if (this.WebResultViewer != null && this.WebResultViewer.IsVisible) this.WebResultViewer.SetNewChatModel(settings);
                });
            });
        }

        private (Syncfusion.UI.Xaml.TextInputLayout.SfTextInputLayout, SfEE) CreateNewSearchTermTextBox(string text, System.Windows.Input.KeyEventHandler eventMethod, string name)
        {
            // Both boxes are built here with the same layout name. The input's KeyUp goes to the
            // given handler, and its font size follows PaginationDocuments' FontSize through
            // EnlargeFontSizeConverter.
            var searchTermBox = new Syncfusion.UI.Xaml.TextInputLayout.SfTextInputLayout();
            searchTermBox.FocusVisualStyle = null;
            searchTermBox.Hint = Properties.Resources.Resources_SearchTerm;
            searchTermBox.Margin = new Thickness(10, 20, 5, 10);
            searchTermBox.Name = "SearchTermLayout";
            var syncfusionView = new SfEE();
            syncfusionView.VerticalAlignment = VerticalAlignment.Center;
            syncfusionView.FocusVisualStyle = null;
            syncfusionView.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            syncfusionView.HorizontalAlignment = HorizontalAlignment.Stretch;
            syncfusionView.Name = name;
            syncfusionView.Text = text;
            syncfusionView.FlowDirection = System.Globalization.CultureInfo.InstalledUICulture.TextInfo.IsRightToLeft || Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            syncfusionView.KeyUp += eventMethod;
            var bc = new System.Windows.Data.Binding { Path = new PropertyPath("FontSize"), Source = this.PaginationDocuments, Converter = new Converter.EnlargeFontSizeConverter() };
            syncfusionView.SetBinding(FontSizeProperty, bc);
            searchTermBox.InputView = syncfusionView;
            return (searchTermBox, syncfusionView);
        }

        private void ReCreateSearchTermBoxes(Settings settings)
        {
            // Old text carries over to the new boxes. The fields now point to the new controls, so
            // the popups must be re-targeted below.
            var searchTerm = SearchTerm.Text;
            var (searchTermBox, syncfusionView) = CreateNewSearchTermTextBox(searchTerm, SearchTermChanged, "SearchTerm");
            SearchTermLayout = searchTermBox;
            SearchTerm = syncfusionView;
            // Only the result-screen box gets the shortcut handler again; the start-screen box is
            // rebuilt without it.
            SetKeyBindings(SearchTerm);
            SearchTermContainer.Children.Clear();
            SearchTermContainer.Children.Add(SearchTermLayout);

            var searchTermInit = InitialSearchTerm.Text;
            (searchTermBox, syncfusionView) = CreateNewSearchTermTextBox(searchTermInit, InitialSearchTermChanged, "InitialSearchTerm");
            InitialSearchTermLayout = searchTermBox;
            InitialSearchTerm = syncfusionView;
            SearchTermContainerInitial.Children.Clear();
            SearchTermContainerInitial.Children.Add(InitialSearchTermLayout);

            this.PaginationDocuments.UpdatePageNumbers();
            this.PaginationMedia.UpdatePageNumbers();
            this.InvalidateArrange();
            this.InvalidateMeasure();
            this.InvalidateVisual();
            VirtualScrollList.SetupResultGrid(this);
            // Both lists are reset to the configured number of excerpts per result, and media
            // items are laid out again for the new font size.
            VirtualScrollList.ResetItems(settings.NumberOfExamplesPerResult);
            foreach (SearchResult sr in MediaResultListStackPanel.Items)
            {
                sr.SetupResultGrid(this);
            }
            MediaVirtualScrollList.ResetItems(settings.NumberOfExamplesPerResult);

            this.AdvancedHelpWindow.FontSize = FontSize;
            this.SimpleHelpWindow.FontSize = FontSize;
            ReplaceFilterBar();
            // The popups are re-targeted at the new boxes; otherwise they would keep working with
            // the removed controls.
            InitialPopup.Target = InitialSearchTermLayout;
            InitialPopup.EditControl = InitialSearchTerm;
            InitialPopup.FontSize = FontSize;
            SearchPopup.Target = SearchTermLayout;
            SearchPopup.EditControl = SearchTerm;
            SearchPopup.FontSize = FontSize;
            SettingsTooltipInitial.TFontSize = FontSize;
            HelpTooltipInitial.TFontSize = FontSize;
            HelpTooltip.TFontSize = FontSize;
            FilterTooltip.TFontSize = FontSize;
            SettingsTooltip.TFontSize = FontSize;
            WarningTooltip.TFontSize = FontSize;
            // Raised only when a listener is attached, after every control has taken the new font
            // size.
            if (FontSizeChanged != null)
                FontSizeChanged(this, new FontSizeChangedEventArgs(FontSize));
        }

        private void SearchTermSizeChanged(object sender, EventArgs e)
        {
            Logger.Debug("MainWindow:SearchTermSizeChanged:Init");
            var currentsize = SearchTermLayout.ActualHeight;
            // Recomputes only when the box height actually changed. The icon size comes from
            // ReduceHeightConverter applied to that height.
            if (currentsize != LastViewBoxHeight)
            {
                Logger.Debug("MainWindow:SearchTermSizeChanged:Height changed " + currentsize.ToString() + "  " + LastViewBoxHeight.ToString());
                var conv = new Converter.ReduceHeightConverter();
                var newHeight = (double)conv.Convert(currentsize, typeof(double), null, Thread.CurrentThread.CurrentCulture);
                LastViewBoxHeight = currentsize;
                this.WarningIcon.Width = newHeight;
                this.WarningIcon.Height = newHeight;
                this.HelpButtonViewBox.Width = newHeight;
                this.HelpButtonViewBox.Height = newHeight;
                this.FilterButtonViewBox.Width = newHeight;
                this.FilterButtonViewBox.Height = newHeight;
                this.SettingButtonViewBox.Width = newHeight;
                this.SettingButtonViewBox.Height = newHeight;
                this.InitialHelpButtonViewBox.Width = newHeight;
                this.InitialHelpButtonViewBox.Height = newHeight;
                this.InitialSettingsButtonViewBox.Width = newHeight;
                this.InitialSettingsButtonViewBox.Height = newHeight;
                // The top margin is (newHeight - 40) * 0.95. For example, a height of 60 gives 19,
                // and heights below 40 give a negative margin.
                Thickness margin = new Thickness(0, (newHeight - 40) * (0.95), 0, 0);
                this.SearchTermContainer.Margin = margin;
                this.SearchTermContainerInitial.Margin = margin;
                InitialPopup.TrashCanDropDownWidthAndHeight = FontSize;
                SearchPopup.TrashCanDropDownWidthAndHeight = FontSize;
                // The viewers get both the icon size and the current font size so their navigation
                // bars match the search area.
                TextResultViewer.SetBoxAndFontSize(newHeight, FontSize);
                PDFResultViewer.SetBoxAndFontSize(newHeight, FontSize);
                ExcelResultViewer.SetBoxAndFontSize(newHeight, FontSize);
                if (WebResultViewer != null)
                    WebResultViewer.SetBoxAndFontSize(newHeight, FontSize);
                Logger.Debug("MainWindow:SearchTermSizeChanged:Sizes set");
            }
            Logger.Debug("MainWindow:SearchTermSizeChanged:Done");
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // The filter button reuses the F5 path, including the reload check.
            ToggleFilter();
        }

        #region HelpCommands

        /// <summary>
        /// ICommand wrapper around an Action. Execute ignores its parameter, and CanExecute always
        /// returns true.
        /// </summary>
        public class ActionCommand : ICommand
        {
            private readonly Action _action;

            public ActionCommand(Action action)
            {
                _action = action;
            }

            public void Execute(object parameter)
            {
                _action();
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;
        }
        #endregion
    }
}
