/*
 * Shows an indexed document in a WPF control as a rendered page image, with search hits
 * highlighted, a find-in-document search, text selection by mouse and drag-to-pan. SetResult loads
 * the document, its bytes and the per-page hit tables on a background task, then on the dispatcher
 * picks the first hit page and marks the control Initialized. UpdatePage draws the current page
 * only when its pixel size or page index has changed, and caches the character positions that the
 * mouse handlers use to turn pointer positions into character indexes. Navigation events change
 * CurrentPage, Zoom or the find hits and then call UpdatePage again. The selection is kept as two
 * character indexes and drawn as rectangles on PDFOverlay.
 */
using IndexCommons.Lucene;
using IndexCommons.Logging;
using IndexCommons.Models;
using IndexCommons.Renderer;
using IndexCommons.Utils;
using IndexCommons.Parser;
using Fenvalio.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IndexCommons;
using Point = System.Windows.Point;

namespace Fenvalio
{
    /// <summary>
    /// Interaktionslogik für PDFResultViewer.xaml
    /// </summary>
    public partial class PDFResultViewer : UserControl
	{
		/// <summary>
		/// Raw document bytes set by SetResult, read from PDFCache or from the compressed file
		/// stream, and handed to PDFAnalyzer.PreparePDF.
		/// </summary>
		private byte[] PDFData { get; set; }

		/// <summary>
		/// Produced by PDFAnalyzer.PreparePDF in SetResult; UpdatePage draws nothing while this is
		/// null.
		/// </summary>
		private PDFHandle PDFHandle { get; set; }

		private int InternalCurrentPage;
		/// <summary>
		/// Zero-based page index; the setter sends the one-based number to Navigation, so index 0
		/// is shown as page 1.
		/// </summary>
		private int CurrentPage
		{
			get { return InternalCurrentPage; }
			set
			{
				InternalCurrentPage = value;
				Navigation.CurrentPageNumber = InternalCurrentPage + 1;
			}
		}

		private bool selectionMode;
		/// <summary>
		/// The setter copies the mode to Navigation so the toolbar always shows the current mode.
		/// </summary>
		private bool SelectionMode
		{
			get { return selectionMode; }
			set
			{
				selectionMode = value;
				Navigation.SelectionMode = selectionMode;
			}
		}

		/// <summary>
		/// The getter wraps the current Zoom dictionary and mode. Zoom is only assigned in the
		/// setter, so the setter must run before UpdatePage or the zoom handlers read it. The
		/// setter re-renders, but UpdatePage does nothing until Initialized is true.
		/// </summary>
		public PDFNavigationalSettings NavigationalSettings
		{
			get
			{
				return new PDFNavigationalSettings()
				{
					ZoomPerFileType = this.Zoom,
					SelectionMode = this.SelectionMode
				};
			}
			set
			{
				this.Zoom = value.ZoomPerFileType;
				this.SelectionMode = value.SelectionMode;
				this.UpdatePage();
			}
		}

		#region Constructor

		/// <summary>
		/// Wires the toolbar and image events. Initialized starts false, so UpdatePage draws
		/// nothing until SetResult's dispatcher callback finishes. The control starts in selection
		/// mode.
		/// </summary>
		public PDFResultViewer()
        {
			this.InitializeComponent();

			this.Navigation.NextResultClicked += Navigation_NextSearchResultClicked;
			this.Navigation.PreviousResultClicked += Navigation_PreviousSearchResultClicked;
			this.Navigation.ZoomLargerClicked += Navigation_ZoomLargerClicked;
			this.Navigation.ZoomSmallerClicked += Navigation_ZoomSmallerClicked;
			this.Navigation.NextPageClicked += Navigation_NextPageClicked;
			this.Navigation.PreviousPageClicked += Navigation_PreviousPageClicked;
			this.Navigation.SelectionClicked += Navigation_SelectionClicked;
			this.Navigation.MovementClicked += Navigation_MovementClicked;
			this.Navigation.FindTermChanged += Navigation_FindTermChanged;
			this.Navigation.PreviousFindClicked += Navigation_PreviousFindClicked;
			this.Navigation.NextFindClicked += Navigation_NextFindClicked;
			this.Navigation.CopySelectionClicked += Navigation_CopySelectionClicked;

			this.PDFImage.LayoutUpdated += PDFImage_LayoutUpdated;
			this.PDFImage.MouseMove += PDFResultMainFrame_MouseMove;
			this.PDFImage.MouseUp += PDFImage_MouseUp;
			this.PDFImage.MouseDown += PDFImage_MouseDown;

			// Raised when the user types a page number in the toolbar.
			this.Navigation.PageNumberChanged += new PageNumberEventHandler(Navigation_PageNumberChanged);

			this.KeyUp += PDFImage_KeyUp;

			this.Initialized = false;
			this.SelectionMode = true;

			this.TabMetadataText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Metadata));
			this.TabPreviewText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Preview));
			// Turns on each toolbar group this viewer handles.
			this.Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ResultNavigation | ResultNavigation.NavigationGroup.ZoomInOut | ResultNavigation.NavigationGroup.PageNumbers | ResultNavigation.NavigationGroup.MovementSelection | ResultNavigation.NavigationGroup.FindInDocument;
		}

        #endregion

        #region Text selection

        private void CopyToClipboard(string text)
        {
            ClipboardHelper.CopyToClipboard(text);
        }

        /// <summary>
        /// Copies the selected text only when both ends are set. Min and Max let the user drag
        /// backwards: start 40 and end 12 copy characters 12 to 40. The clipboard call runs on a
        /// new STA thread because the WPF clipboard needs an STA thread. That thread is not joined,
        /// so the copy marker flashes at once.
        /// </summary>
        public void Navigation_CopySelectionClicked(object sender, RoutedEventArgs e)
        {
            if (SelectionStart.HasValue && SelectionEnd.HasValue)
            {
                string text = PDFAnalyzer.GetPageSubstring(this.PDFHandle, CurrentPage, Math.Min(SelectionStart.Value, SelectionEnd.Value), Math.Max(SelectionStart.Value, SelectionEnd.Value));
                System.Threading.Thread ooo = new System.Threading.Thread(
                    new System.Threading.ThreadStart(
                        () =>
                            {
                                CopyToClipboard(text);
                            }
                    )
                );
                ooo.SetApartmentState(System.Threading.ApartmentState.STA);
                ooo.Start();

                Marker.FlashCopyDoneMarker();
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Clamps the typed one-based number to 1..NumPages, then stores it zero-based. Zero or a
        /// negative number gives index 0. On a 10-page document, 12 becomes page 10, which is index
        /// 9.
        /// </summary>
        private void Navigation_PageNumberChanged(object sender, PageNumberEventArgs e)
		{
			int actualpage = 1;
			if (e.PageNumber > 1)
			{
				if (e.PageNumber > this.PDFHandle.NumPages)
					actualpage = this.PDFHandle.NumPages;
				else
					actualpage = e.PageNumber;
			}

			this.CurrentPage = actualpage - 1;
			this.UpdatePage();
		}

		/// <summary>
		/// searchTermIndex picks the hit table: 0 holds the hits for the original search term, 1
		/// holds the find-box hits. Goes to the lowest page with hits above the current page. If
		/// there is none, it wraps to the lowest hit page and flashes the end marker. With hits on
		/// pages {2,5,9} and current page 9, it goes to 2. An empty table changes nothing.
		/// </summary>
		void GoToNextSearchResult(int searchTermIndex)
        {
            int? oldPage = CurrentPage;

			var newPage = SearchResultsPerPage[searchTermIndex]?.Keys.Where(x => x > oldPage).OrderBy(x => x);
			if (newPage != null && newPage.Any())
			{
                this.ClearCurrentSelection();
				CurrentPage = newPage.FirstOrDefault();
				UpdatePage();
			}
			else
			{
				// check if there is anything to find
				int? firstPage = (!SearchResultsPerPage[searchTermIndex].Any()) ? (int?)null : SearchResultsPerPage[searchTermIndex]?.Keys.Min();
				if (firstPage != null)
				{
                    this.ClearCurrentSelection();
                    CurrentPage = firstPage.Value;
					UpdatePage();
                    Marker.FlashEndOfDocumentMarker();
                }
			}
		}

		/// <summary>
		/// Mirror of GoToNextSearchResult: goes to the highest hit page below the current page, or
		/// wraps to the highest hit page overall and flashes the end marker.
		/// </summary>
		void GoToPreviousSearchResult(int searchTermIndex)
        {
			int? oldPage = CurrentPage;

			var newPage = SearchResultsPerPage[searchTermIndex]?.Keys.Where(x => x < oldPage).OrderByDescending(x => x);

			if (newPage != null && newPage.Any())
			{
                this.ClearCurrentSelection();
                CurrentPage = newPage.FirstOrDefault();
				UpdatePage();
			}
			else
			{
				// check if there is anything to find
				int? lastPage = (!SearchResultsPerPage[searchTermIndex].Any()) ? (int?)null : SearchResultsPerPage[searchTermIndex]?.Keys.Max();
				if (lastPage != null)
				{
                    this.ClearCurrentSelection();
                    CurrentPage = lastPage.Value;
					UpdatePage();
                    Marker.FlashEndOfDocumentMarker();
                }
			}
		}

		/// <summary>
		/// Runs the find query on the same document and stores the hits in slot 1. It then moves to
		/// the first hit page at or after the current page, so hits on the current page keep the
		/// view where it is. A QueryParseException shows its message and position in the find box
		/// and resets the count to zero.
		/// </summary>
		private void Navigation_FindTermChanged(object sender, TextModifiedEventArgs e)
		{
			try
			{
				SearchResultsPerPage[1] = ParserInitialization.GetLuceneSearcher().GetSearchResultsForDocumentWithOffsets(Document, e.Text, null, true);
                // The highlights change even if the page does not, so this makes UpdatePage render
                // again.
                LastCurrentPage = -1;
                int? oldPage = CurrentPage;
				var newPage = SearchResultsPerPage[1]?.Keys.Where(x => x >= oldPage).OrderBy(x => x);
				if (newPage != null && newPage.Any())
				{
					this.ClearCurrentSelection();
					CurrentPage = newPage.FirstOrDefault();
				}
				else if (SearchResultsPerPage[1] != null && SearchResultsPerPage[1].Any())
				{
                    this.ClearCurrentSelection();
                    // Uses the first key in the dictionary's enumeration order, which is not
                    // guaranteed to be the lowest page.
                    CurrentPage = SearchResultsPerPage[1].Keys.FirstOrDefault();
				}
				else
				{
					if(!String.IsNullOrWhiteSpace(e.Text))
                    {
						Marker.FlashNoResultsFoundMarker();
					}
                }
				UpdatePage();
				Navigation.ClearFindTextBoxError();
				if (String.IsNullOrWhiteSpace(e.Text))
				{
					Navigation.SetNumSearchResults(0);
				}
				else
				{
					// The dictionary is keyed by page, so this count is the number of pages with
					// hits, not the number of hits.
					Navigation.SetNumSearchResults(SearchResultsPerPage[1].Count);
				}
			}
			catch(QueryParseException ex)
			{
				Navigation.SetFindTextBoxErrorMessage(ex.Message, ex.Position);
				Navigation.SetNumSearchResults(0);
			}
        }

        /// <summary>
        /// Switching mode drops the current selection so no highlight is left behind.
        /// </summary>
        public void Navigation_MovementClicked(object sender, RoutedEventArgs e)
        {
            this.ClearCurrentSelection();
            this.SelectionMode = false;
        }

        public void Navigation_SelectionClicked(object sender, RoutedEventArgs e)
        {
            this.ClearCurrentSelection();
            this.SelectionMode = true;
        }

        private void PDFImage_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Console.WriteLine("Copy");
            }
        }

        #endregion

        #region Move image / selection

        /// <summary>
        /// Releases the capture taken in MouseDown; while captured, a drag keeps sending moves even
        /// when the pointer leaves the image.
        /// </summary>
        private void PDFImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.PDFImage.ReleaseMouseCapture();
        }

        /// <summary>
        /// Character indexes from DetermineCharBoxHit. Either one may be the larger, so every
        /// reader orders them with Min and Max.
        /// </summary>
        private int? SelectionStart { get; set; }
        private int? SelectionEnd { get; set; }

        /// <summary>
        /// Scales the click from image pixels to page units, using page size divided by the image's
        /// actual size. For example, a click at x=100 on a 400-wide image of a 600-unit page gives
        /// 150. SelectionStart stays null when no character is within reach, so the following drag
        /// selects nothing.
        /// </summary>
        private void PDFImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.PDFImage.CaptureMouse();
            if (SelectionMode)
            {
                this.ClearCurrentSelection();
                Point point = e.GetPosition(this.PDFImage);
                int index = DetermineCharBoxHit(point.X / this.PDFImage.ActualWidth * PDFHandle.PageSize[CurrentPage].Item1, point.Y / this.PDFImage.ActualHeight * PDFHandle.PageSize[CurrentPage].Item2);
                if (index >= 0)
                {
                    this.SelectionStart = index;
                }
            }
        }

        /// <summary>
        /// Last pointer position relative to the main frame, used for pan deltas; it is null while
        /// the button is up.
        /// </summary>
        private Point? LastPosition { get; set; }

        /// <summary>
        /// With the left button down, selection mode moves SelectionEnd and redraws it, while
        /// movement mode scrolls by the opposite of the pointer delta so the page follows the
        /// pointer. A move of 10 to the right lowers the horizontal offset by 10. With the button
        /// up, LastPosition is cleared so the next drag does not jump, and an I-beam cursor shows
        /// over text.
        /// </summary>
        private void PDFResultMainFrame_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Measured against the frame, not the image, so the delta is not thrown off by the
                // image moving as the viewer scrolls.
                Point ePosition = e.GetPosition(this.PDFResultMainFrame);
                if (SelectionMode)
                {
                    if (this.SelectionStart != null)
                    {
                        Point point = e.GetPosition(this.PDFImage);
                        int index = DetermineCharBoxHit(point.X / this.PDFImage.ActualWidth * PDFHandle.PageSize[CurrentPage].Item1, point.Y / this.PDFImage.ActualHeight * PDFHandle.PageSize[CurrentPage].Item2);
                        if (index >= 0)
                        {
                            this.SelectionEnd = index;
                            this.ShowCurrentSelection();
                        }
                    }
                }
                else
                {
                    if (LastPosition != null)
                    {
                        Vector v = ePosition - LastPosition.Value;
                        if (v.X != 0)
                        {
                            this.PDFScrollViewer.ScrollToHorizontalOffset(this.PDFScrollViewer.HorizontalOffset - v.X);
                        }
                        if (v.Y != 0)
                        {
                            this.PDFScrollViewer.ScrollToVerticalOffset(this.PDFScrollViewer.VerticalOffset - v.Y);
                        }
                    }
                }
                LastPosition = ePosition;
            }
            else
            {
                LastPosition = null;
                if (SelectionMode)
                {
                    Point point = e.GetPosition(this.PDFImage);
                    int index = DetermineCharBoxHit(point.X / this.PDFImage.ActualWidth * PDFHandle.PageSize[CurrentPage].Item1, point.Y / this.PDFImage.ActualHeight * PDFHandle.PageSize[CurrentPage].Item2);
                    PDFScrollViewer.Cursor = index >= 0 ? Cursors.IBeam : null;
                }
            }
        }

        private IndexedTextInformation Document { get; set; }

        private IndexCommons.Models.Point[] CharBoundingBoxesForCurrentPage { get; set; }

        /// <summary>
        /// Returns the index of the character position nearest to (x, y) by squared distance. It
        /// returns -1 if the page has no positions or the nearest one is more than 8 units away. A
        /// point 6 units off in both x and y gives 72, which is over 64, so the result is -1.
        /// </summary>
        private int DetermineCharBoxHit(double x, double y)
        {
            var cands = CharBoundingBoxesForCurrentPage.Select((p, i) =>
            {
                double dx = p.X - x;
                double dy = p.Y - y;
                double dist = dx * dx + dy * dy;
                return new { dist, i };
            });
            var min = cands.OrderBy(p => p.dist).FirstOrDefault();
            if (min == null || min.dist > 8 * 8) return -1;
            return min.i;
        }

        #endregion

        #region Trigger content load

        /// <summary>
        /// Identifies the current load to ProgressCircle; each SetResult call creates a new one.
        /// </summary>
        private Guid CurrentGuid { get; set; }

        private bool Initialized { get; set; }

        /// <summary>
        /// Resets the selection, marks the control uninitialised and starts the progress circle. A
        /// background task then loads the document and its bytes, prepares the PDF handle and fills
        /// hit slot 0 for searchterm, leaving slot 1 empty. On the dispatcher it selects the lowest
        /// hit page, or page 0, and fills the metadata and tabs. Any exception on the task shows
        /// the full no-preview panel.
        /// </summary>
        public void SetResult(IndexType type, string documentid, string searchterm, int? docNum)
        {
            this.Initialized = false;
            this.SelectionStart = null;
            this.SelectionEnd = null;

            CurrentGuid = Guid.NewGuid();
            this.ProgressCircle.ClearProgressStates();
            this.ProgressCircle.Init(CurrentGuid, true);

            ProgressCircle.SetProgressStatusStarted(CurrentGuid);
            this.Visibility = Visibility.Visible;

            Task.Run(() =>
            {
                try
				{
                    Settings settings = Settings.Load();
                    LuceneSearcher lsn = ParserInitialization.GetLuceneSearcher(settings);
                    IndexedTextInformation document = lsn.GetDocumentByIndexAndId(type, documentid);

                    this.Document = document;

                    if(PDFCache.FileExists(document.FullPathHashCode))
                    {
                        this.PDFData = PDFCache.GetPDFFromCache(document.FullPathHashCode);
                    }
					else
					{
                        // Disposes the previous stream before replacing it; errors from Dispose
                        // are ignored.
                        if (this.CurrentStreamCascade != null) try { this.CurrentStreamCascade.Dispose(); } catch { }
                        this.CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(document.FullPath, System.Threading.CancellationToken.None);
                        this.PDFData = this.CurrentStreamCascade.GetFileContent();
                    }

                    Dictionary<string, IFileParser> filetypes = ParserInitialization.CreateFormatsWithParserConfiguration();
                    IFileParser parser = filetypes[document.Extension];

                    this.PDFHandle = PDFAnalyzer.PreparePDF(this.PDFData);
                    // Slot 0 holds the search-term hits and slot 1 the find-box hits; UpdatePage
                    // reads both.
                    this.SearchResultsPerPage = new Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>[2];
                    Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]> indexedresults = lsn.GetSearchResultsForDocumentWithOffsets(document, searchterm, docNum, true);
                    SearchResultsPerPage[0] = indexedresults;
                    SearchResultsPerPage[1] = new Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>();

                    this.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            // Opens on the lowest page that has a search hit, or on the first page
                            // when there are no hits.
                            this.CurrentPage = (!SearchResultsPerPage[0].Any()) ? 0 : SearchResultsPerPage[0].Keys.Min();
                            try
                            {
                                this.UpdatePage();
                            }
                            catch
                            {
                                this.ShowNoPreviewAvailable(NoPreviewType.Doc);
                            }
                            ProgressCircle.SetProgressStatusFinished(CurrentGuid);
                            // UpdatePage draws nothing until this is true, so rendering starts
                            // from layout passes that come after this point.
                            this.Initialized = true;
                            this.ResultTitle.SetFilename(document.FullPath);

                            try
                            {
                                this.Metadata.SetMetadata(lsn, document.Metadata, searchterm, docNum);
                            }
                            catch
                            {
                                this.ShowNoPreviewAvailable(NoPreviewType.Meta);
                            }
                            // The metadata tab is shown only when there is at least one metadata
                            // entry.
                            TabMetadata.Visibility = Metadata.MetadataSet != null && Metadata.MetadataSet.Any() ? Visibility.Visible : Visibility.Collapsed;

                            // A yellow tab background shows which tabs contain hits for the search
                            // term.
                            TabMetadataColor.Background = Metadata.HasSearchResults ? Brushes.Yellow : Brushes.Transparent;
                            TabPreviewColor.Background = (SearchResultsPerPage[0].Any()) ? Brushes.Yellow : Brushes.Transparent;

                            // Opens the metadata tab only when it has entries and the page text
                            // has no hits; otherwise it opens the document tab.
                            if (!(Metadata.MetadataSet != null && Metadata.MetadataSet.Any()) || SearchResultsPerPage[0].Any())
                            {
                                this.TabControl.SelectedItem = this.TabDocuments;
                            }
                            else
                            {
                                this.TabControl.SelectedItem = this.TabMetadata;
							}
						}
					), System.Windows.Threading.DispatcherPriority.Render);
                }
                catch
				{
                    this.ShowNoPreviewAvailable(NoPreviewType.All);
                }
            });
        }

        /// <summary>
        /// Chooses which no-preview panel ShowNoPreviewAvailable makes visible; All is the panel
        /// for the whole control.
        /// </summary>
        private enum NoPreviewType
		{
            Doc,
            Meta,
            All
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke because it is also called from SetResult's background
        /// task.
        /// </summary>
        private void ShowNoPreviewAvailable(NoPreviewType type)
		{
            this.Dispatcher.Invoke(new Action(
                () =>
                {
                    if(type == NoPreviewType.Doc)
                    {
                        this.NoPreviewAvailableDoc.Visibility = Visibility.Visible;
                    }
                    else if(type == NoPreviewType.Meta)
                    {
                        this.NoPreviewAvailableMeta.Visibility = Visibility.Visible;
                    }
                    else
					{
                        this.NoPreviewAvailable.Visibility = Visibility.Visible;
                    }
				}
            ));
        }

		// results for {0}=term, {1}=findterm
		// Int -> Page index, then a[0] = search term hits, a[1] = find term hits
		private Dictionary<int, LuceneSearcher.PageAndOffsetInformation[]>[] SearchResultsPerPage { get; set; }

		/// <summary>
		/// Prepares for a new document: LastCurrentPage -1 makes the next UpdatePage render, the
		/// no-preview panels are hidden and the find box is cleared.
		/// </summary>
		public void InitDocument()
		{
            this.LastCurrentPage = -1;
            this.NoPreviewAvailableDoc.Visibility = Visibility.Collapsed;
            this.NoPreviewAvailableMeta.Visibility = Visibility.Collapsed;
            this.NoPreviewAvailable.Visibility = Visibility.Collapsed;
            this.Navigation.ClearFindTextBox();
		}

		#endregion

		#region Rendering

		/// <summary>
		/// Zoom factor keyed by lower-cased file type, so all documents of one type share a zoom; a
		/// missing key means 1.0.
		/// </summary>
		private Dictionary<string, double> Zoom { get; set; }

        /// <summary>
        /// Kept so that the next SetResult can dispose the stream opened for the previous document.
        /// </summary>
        private StreamCascade CurrentStreamCascade { get; set; }

		/// <summary>
		/// Computes the target size in device pixels as container size × zoom × DPI scale. For
		/// example, 800×600 at zoom 1.5 and scale 1.25 gives 1500×1125. When that size or the page
		/// differs from the last render, it reloads the character positions, collects highlight
		/// boxes from both hit slots and renders a bitmap. Any exception clears Initialized and
		/// shows the document no-preview panel, so later calls draw nothing until SetResult runs
		/// again.
		/// </summary>
		public void UpdatePage()
		{
			try
			{
				if (this.PDFHandle != null && this.Initialized)
				{
					PresentationSource source = PresentationSource.FromVisual(this.PDFImage);
					Matrix m;
					if (source != null)
					{
						m = source.CompositionTarget.TransformToDevice;
					}
					else
					{
						// If the image is not yet in a visual tree it has no PresentationSource,
						// so a temporary HwndSource supplies the device transform.
						using (var src = new HwndSource(new HwndSourceParameters()))
						{
							m = src.CompositionTarget.TransformToDevice;
						}
					}

					double zoom = this.Zoom.ContainsKey((Document.FileType).ToLower()) ? this.Zoom[(Document.FileType).ToLower()] : 1.0;
					double fWidth = this.PDFImageContainer.ActualWidth * zoom;
					double fHeight = this.PDFImageContainer.ActualHeight * zoom;
					int width = (int)(fWidth * m.M11);
					int height = (int)(fHeight * m.M22);

					// PDFImage_LayoutUpdated calls this on every layout pass, and setting the
					// image size below starts another pass, so this check keeps the page from
					// being rendered again in a loop.
					if (width != LastWidth || height != LastHeight || LastCurrentPage != CurrentPage)
					{
                        this.CharBoundingBoxesForCurrentPage = PDFAnalyzer.GetAllCharPositions(this.PDFHandle, this.CurrentPage);

                        List<Rectangle>[] boxes = new List<Rectangle>[2];
						boxes[0] = new List<Rectangle>();
						boxes[1] = new List<Rectangle>();
						for (int i = 0; i < 2; i++)
						{
							if (SearchResultsPerPage[i].ContainsKey(this.CurrentPage))
							{
								foreach (var res in SearchResultsPerPage[i][this.CurrentPage])
								{
									boxes[i].AddRange(PDFAnalyzer.AnalyzePage(this.PDFHandle, this.CurrentPage, res.Start, res.End));
								}
							}
						}

                        // ShowCurrentSelection uses the image's ActualWidth, which changes only
                        // after the next layout pass, so the selection is redrawn from
                        // PDFImage_LayoutUpdated.
                        this.NextRunSelectionUpdate = true;

						if (this.PDFHandle.Document == null) throw new Exception("PDF could not be opened correctly");
						var data = PDFRenderer.RenderPageToBMP(this.PDFHandle, width, height, this.CurrentPage, boxes[0], boxes[1]);
						var bmpdata = data.Item1;
						int outWidth = data.Item2;
						int outHeight = data.Item3;

						this.PDFImage.Source = GetImage(bmpdata);
						// The rendered size may differ from the requested one; dividing by the DPI
						// scale converts it back to device-independent units so one bitmap pixel
						// maps to one screen pixel.
						this.PDFImage.Width = outWidth / m.M11;
						this.PDFImage.Height = outHeight / m.M22;

						LastWidth = width;
						LastHeight = height;
						LastCurrentPage = CurrentPage;
                        LastSelectionEnd = SelectionEnd;

                        this.ShowCurrentSelection();
					}
				}
			}
			catch
			{
				Initialized = false;
				this.ShowNoPreviewAvailable(NoPreviewType.Doc);
			}
		}

        /// <summary>
        /// Clears both ends, then redraws, which leaves the overlay empty.
        /// </summary>
        private void ClearCurrentSelection()
        {
            this.SelectionStart = null;
            this.SelectionEnd = null;
            this.ShowCurrentSelection();
        }

        /// <summary>
        /// Converts the selected range into page-unit boxes, pads each by 2 units on every side and
        /// scales it by image size over page size. Box Y counts from the page bottom, so the top is
        /// sizey - (Y + 2 + Height). With a page height of 800, Y 100 and height 10, the top is 688
        /// units before scaling. If an exception occurs, the overlay stays empty.
        /// </summary>
        private void ShowCurrentSelection()
        {
            PDFOverlay.Children.Clear();
            if (this.SelectionStart.HasValue && this.SelectionEnd.HasValue)
            {
                try
                {
                    List<Rectangle> boxes = new List<Rectangle>();
                    boxes.AddRange(PDFAnalyzer.AnalyzePage(this.PDFHandle, this.CurrentPage, Math.Min(this.SelectionStart.Value, this.SelectionEnd.Value), Math.Max(this.SelectionStart.Value, this.SelectionEnd.Value)));

                    double sizey = this.PDFHandle.PageSize[CurrentPage].Item2;
                    double sizex = this.PDFHandle.PageSize[CurrentPage].Item1;
                    double ratioX = this.PDFImage.ActualWidth / sizex;
                    double ratioY = this.PDFImage.ActualHeight / sizey;

                    foreach (var box in boxes)
                    {
                        var rect = new System.Windows.Shapes.Rectangle
                        {
                            Width = (box.Width + 4d) * ratioX,
                            Height = (box.Height + 4d) * ratioY,
                            Fill = System.Windows.Media.Brushes.RoyalBlue,
                        };
                        Canvas.SetLeft(rect, (box.X - 2d) * ratioX);
                        Canvas.SetTop(rect, (sizey - (box.Y + 2d + box.Height)) * ratioY);
                        PDFOverlay.Children.Add(rect);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void SetBoxAndFontSize(double boxSize, double fontSize)
		{
			Navigation.SetBoxAndFontSize(boxSize, fontSize, true);
		}

		/// <summary>
		/// Returns null for null or empty data. CacheOption.OnLoad decodes the whole stream during
		/// EndInit, so the MemoryStream can be disposed straight after. Freeze makes the bitmap
		/// read-only and usable from other threads.
		/// </summary>
		public static BitmapImage GetImage(byte[] bmpdata)
		{
			if (bmpdata == null || bmpdata.Length == 0) return null;
			var image = new BitmapImage();
			using (var mem = new MemoryStream(bmpdata))
			{
				mem.Position = 0;
				image.BeginInit();
				image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.UriSource = null;
				image.StreamSource = mem;
				image.EndInit();
			}
			image.Freeze();
			return image;
		}

		#endregion

		#region Image movement

		/// <summary>
		/// In movement mode, shows the ScrollAll cursor only when a scrollbar is visible, meaning
		/// there is something to pan.
		/// </summary>
		private void PDFScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (!SelectionMode)
			{
				if (e.OriginalSource is ScrollViewer scrollViewer)
				{
					bool lockXY = scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible || scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible;
					this.PDFScrollViewer.Cursor = lockXY ? Cursors.ScrollAll : null;
				}
			}
		}

		/// <summary>
		/// Size and page of the last render; -1 never matches a real value, so the first UpdatePage
		/// always draws.
		/// </summary>
		private int LastCurrentPage = -1;
		private int LastWidth = -1;
		private int LastHeight = -1;
		private int? LastSelectionEnd = null;
		private bool NextRunSelectionUpdate { get; set; }

		/// <summary>
		/// Runs on every layout pass while the control is visible: first the deferred selection
		/// redraw, then UpdatePage, which draws only when size or page has changed.
		/// </summary>
		private void PDFImage_LayoutUpdated(object sender, EventArgs e)
		{
			if (this.Visibility == Visibility.Visible)
			{
				if (NextRunSelectionUpdate)
				{
					ShowCurrentSelection();
					NextRunSelectionUpdate = false;
				}
				this.UpdatePage();
			}
		}

		#endregion

		#region Outbound methods

		/// <summary>
		/// Returns the scroll viewer, not the whole control.
		/// </summary>
		public UIElement GetDisplayElement()
		{
			return this.PDFScrollViewer;
		}

		#endregion

		#region Navigation events

		/// <summary>
		/// The result buttons use hit slot 0, the original search term.
		/// </summary>
		public void Navigation_PreviousSearchResultClicked(object sender, RoutedEventArgs e)
		{
			GoToPreviousSearchResult(0);
		}

		public void Navigation_NextSearchResultClicked(object sender, RoutedEventArgs e)
		{
			GoToNextSearchResult(0);
		}

		/// <summary>
		/// The find buttons use hit slot 1, filled by Navigation_FindTermChanged.
		/// </summary>
		public void Navigation_NextFindClicked(object sender, RoutedEventArgs e)
		{
			GoToNextSearchResult(1);
		}

		public void Navigation_PreviousFindClicked(object sender, RoutedEventArgs e)
		{
			GoToPreviousSearchResult(1);
		}

		/// <summary>
		/// Wraps around: on 5 pages, (0 - 1 + 5) % 5 = 4. Only that wrap lands on the last page, so
		/// the marker then flashes; with a single page it flashes every time.
		/// </summary>
		public void Navigation_PreviousPageClicked(object sender, RoutedEventArgs e)
        {
            this.ClearCurrentSelection();
            this.CurrentPage = (this.CurrentPage - 1 + this.PDFHandle.NumPages) % this.PDFHandle.NumPages;
            this.UpdatePage();
            if (CurrentPage == this.PDFHandle.NumPages - 1) Marker.FlashEndOfDocumentMarker();
        }

		/// <summary>
		/// Wraps to the first page: on 5 pages, (4 + 1) % 5 = 0, and landing on 0 flashes the end
		/// marker.
		/// </summary>
		public void Navigation_NextPageClicked(object sender, RoutedEventArgs e)
        {
            this.ClearCurrentSelection();
            this.CurrentPage = (this.CurrentPage + 1) % this.PDFHandle.NumPages;
            this.UpdatePage();
            if (CurrentPage == 0) Marker.FlashEndOfDocumentMarker();
        }

		/// <summary>
		/// Divides the zoom by Constants.ZoomFactor only while the result stays above 0.5;
		/// otherwise the zoom is unchanged. The value is stored for the document's lower-cased file
		/// type.
		/// </summary>
		public void Navigation_ZoomSmallerClicked(object sender, RoutedEventArgs e)
		{
			double zoom = this.Zoom.ContainsKey((Document.FileType).ToLower()) ? this.Zoom[(Document.FileType).ToLower()] : 1.0;
			if (zoom / Constants.ZoomFactor > 0.5)
			{
				zoom /= Constants.ZoomFactor;
				this.Zoom[(Document.FileType).ToLower()] = zoom;
				this.UpdatePage();
			}
		}

		/// <summary>
		/// Multiplies the zoom by Constants.ZoomFactor only while the result stays below 4.0, and
		/// stores it for the document's file type.
		/// </summary>
		public void Navigation_ZoomLargerClicked(object sender, RoutedEventArgs e)
		{
			double zoom = this.Zoom.ContainsKey((Document.FileType).ToLower()) ? this.Zoom[(Document.FileType).ToLower()] : 1.0;
			if (zoom * Constants.ZoomFactor < 4.0)
			{
				zoom *= Constants.ZoomFactor;
				this.Zoom[(Document.FileType).ToLower()] = zoom;
				this.UpdatePage();
			}
		}

		#endregion
	}
}
