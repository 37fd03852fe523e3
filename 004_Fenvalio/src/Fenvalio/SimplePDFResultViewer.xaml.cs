/*
 * Shows a PDF as a vertical stack of page images in a scroll viewer and renders bitmaps only for
 * pages near the visible area. SetResult prepares the document on a worker thread, then on the UI
 * thread CreatePageViews builds one grid row per page, SetPageSizes sizes the rows and records
 * their vertical offsets, and InitiateDisplay renders the first pages. Scrolling and container
 * resizes call MakeSureOnlyVisiblePagesAreRendered, which drops the images of off-screen pages and
 * renders visible ones through UpdatePage. Bitmap sizes are computed in device pixels from the
 * display transform and divided back into layout units.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Renderer;
using IndexCommons.Utils;
using PDFiumCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Point = IndexCommons.Models.Point;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for SimplePDFResultViewer.xaml
    /// </summary>
    public partial class SimplePDFResultViewer
    {

        private int InternalCurrentPage;

        private byte[] PDFData { get; set; }
        private PDFHandle PDFHandle { get; set; }
        /// <summary>
        /// One entry per page, with the list index equal to the page number; rebuilt by
        /// CreatePageViews for each document.
        /// </summary>
        private List<PDFView> PDFPages = new();

        /// <summary>
        /// Index of the most visible page, set while scrolling; GetDisplayMatrix uses that page's
        /// image to find the display transform.
        /// </summary>
        private int CurrentPage { get; set; } = 0;

        public SimplePDFResultViewer()
        {
            InitializeComponent();

            Initialized = false;
            // Pages are rendered to 80% of the container's width and height.
            Zoom = 0.8;
            DummyBlock.SizeChanged += DummyBlock_SizeChanged;

            IndexCommons.Models.Settings settings = IndexCommons.Models.Settings.Load();
            Path.FontSize = settings.FontSize;

        }

        /// <summary>
        /// Adjusts the Close Button size, when the layout is adjusted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DummyBlock_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Keeps the close button square and matching the DummyBlock font size whenever the
            // layout changes.
            CloseButton.WidthHeight = DummyBlock.FontSize;
        }

        private bool NextRunSelectionUpdate { get; set; }

        /// <summary>
        /// Every page image raises this handler, so the cached container size makes sure only a
        /// real resize re-lays out the pages; height changes of 4 units or less are ignored.
        /// </summary>
        private void PDFImage_LayoutUpdated(object sender, EventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                if (PDFImageContainer.ActualWidth != ContainerLastWidth || Math.Abs(PDFImageContainer.ActualHeight - ContainerLastHeight) > 4)
                {
                    SetPageSizes();
                    MakeSureOnlyVisiblePagesAreRendered(PDFScrollViewer);
                    ContainerLastHeight = PDFImageContainer.ActualHeight;
                    // The size is recorded after re-laying out, so the layout passes caused by
                    // that work compare equal and stop the loop.
                    ContainerLastWidth = PDFImageContainer.ActualWidth;
                }
            }
        }


        /// <summary>
        /// Used to cancel scrolling events, while the viewer is initializing
        /// </summary>
        private bool Initialized { get; set; }
        private void CreatePageViews()
        {

            if (PDFHandle != null)
            {
                lock (this)
                {
                    //clear content
                    PDFGrid.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                    // Removing old rows and children first keeps pages of a previous document from
                    // staying in the grid.
                    PDFGrid.RowDefinitions.Clear();
                    PDFGrid.Children.Clear();
                    PDFPages = new List<PDFView>();
                    for (var i = 0; i < PDFHandle.PageSize.Length; i++)
                    {
                        // Auto height lets each row follow its image height, which SetPageSizes
                        // sets.
                        PDFGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        var outerGrid = new Grid { FocusVisualStyle = null };

                        outerGrid.Margin = new Thickness { Top = 5, Bottom = 5 };

                        var image = new Image { FocusVisualStyle = null };

                        var bindingWidth = new Binding("Width")
                        {
                            Source = image
                        };

                        var bindingHeight = new Binding("Height")
                        {
                            Source = image
                        };

                        // The overlay canvas is bound to the image size so it always covers
                        // exactly the page; it is half transparent and ignores hit tests, so it
                        // never blocks the image.
                        var canvas = new Canvas { FocusVisualStyle = null, Opacity = .5, IsHitTestVisible = false };
                        canvas.SetBinding(WidthProperty, bindingWidth);
                        canvas.SetBinding(HeightProperty, bindingHeight);

                        outerGrid.Children.Add(image);
                        outerGrid.Children.Add(canvas);

                        PDFGrid.Children.Add(outerGrid);
                        Grid.SetRow(outerGrid, i);
                        Grid.SetRowSpan(outerGrid, 1);

                        image.LayoutUpdated += PDFImage_LayoutUpdated;

                        PDFPages.Add(new PDFView(canvas, image, outerGrid));
                    }

                    // Must run after PDFPages is filled, because sizing reads the display matrix
                    // through PDFPages[CurrentPage].
                    SetPageSizes();
                    PDFScrollViewer.ScrollToTop();
                }
            }
        }


        private void SetPageSizes()
        {
            try
            {
                var matrix = GetDisplayMatrix();
                var (realWidth, realHeight) = CalcRealDisplayDimension(matrix);
                for (var i = 0; i < PDFPages.Count; i++)
                {
                    // The size is returned in device pixels and divided by the transform to get
                    // layout units, e.g. 1200 px at a scale of 1.5 gives 800 units.
                    var (newWidth, newHeight) = PDFRenderer.GetBitmapSize(PDFHandle, realWidth, realHeight, i);
                    var width = newWidth / matrix.M11;
                    var height = newHeight / matrix.M22;


                    PDFPages[i].Image.Width = width;
                    PDFPages[i].Image.Height = height;
                }

                //Update PDFVies offsets
                PDFGrid.UpdateLayout();



                // The forced layout pass just above makes the row offsets reflect the new image
                // heights; rows and PDFPages share the same index.
                for (var i = 0; i < PDFGrid.RowDefinitions.Count; i++)
                {
                    PDFPages[i].TopOffset = PDFGrid.RowDefinitions[i].Offset;
                    PDFPages[i].BottomOffset = PDFPages[i].TopOffset + PDFGrid.RowDefinitions[i].ActualHeight;
                    PDFPages[i].PageNumber = i;

                }

                // New sizes make earlier bitmaps the wrong resolution, so all are dropped and the
                // visible pages re-rendered.
                ClearAllPagesAndReinitialize(PDFScrollViewer);
            }
            catch (Exception)
            {
                //ignore
            }
        }

        private async Task InitiateDisplay()
        {
            // Renders up to the first three pages so the top of the document shows before any
            // scrolling.
            UpdatePage(0);

            if (2 <= PDFHandle.NumPages) UpdatePage(1);
            if (3 <= PDFHandle.NumPages) UpdatePage(2);

            PDFScrollViewer.ScrollToVerticalOffset(0);
            PDFScrollViewer.ScrollToHorizontalOffset(0);
        }

        public void SetResult(byte[] pdfData)
        {
            // Clearing Initialized keeps scroll and layout events from rendering while the new
            // document loads; zeroing the cached size makes the next layout pass count as a
            // resize.
            Initialized = false;
            ContainerLastWidth = 0;
            ContainerLastHeight = 0;
            Visibility = Visibility.Visible;

            // Preparing the document runs off the UI thread; any failure is swallowed, leaving the
            // viewer visible with no pages.
            Task.Run(() =>
           {
                try
               {
                    var Settings = IndexCommons.Models.Settings.Load();
                    var luceneSearcher = ParserInitialization.GetLuceneSearcher(Settings);
                    PDFData = pdfData;
                    PDFHandle = PDFAnalyzer.PreparePDF(PDFData);

                    // Controls may only be touched on the UI thread, so page creation is
                    // marshalled through the dispatcher at Render priority.
                    Dispatcher.Invoke(() =>
                   {
                        CurrentPage = 0;

                        CreatePageViews();

                        try
                       {
                            // UpdatePage does nothing until Initialized is true, so the rendering
                            // triggered inside CreatePageViews was skipped and InitiateDisplay
                            // performs the first real render.
                            Initialized = true;
                            InitiateDisplay();
                        }
                        catch
                       {
                            //ignore
                        }
                    }, DispatcherPriority.Render);
                }
               catch { }
           });
        }

        private double Zoom { get; set; }

        /// <summary>
        /// Last container size seen by the layout handler, used to detect resizes.
        /// </summary>
        public double ContainerLastWidth { get; private set; }
        public double ContainerLastHeight { get; private set; }

        /// <summary>
        /// Forces the display at page <b>pageNumber</b> to be rerendered
        /// </summary>
        /// <param name="pageNumber">Page to update</param>
        public void UpdatePage(int pageNumber)
        {
            try
            {
                if (PDFHandle != null && Initialized)
                {
                    // A page that already has an image is skipped; callers clear Source to force a
                    // new render.
                    if (PDFPages[pageNumber].Image.Source == null)
                    {

                        var matrix = GetDisplayMatrix();

                        var (realWidth, realHeight) = CalcRealDisplayDimension(matrix);

                        NextRunSelectionUpdate = true;

                        if (PDFHandle.Document == null) throw new Exception("PDF could not be opened correctly");

                        // Renders the page at the zoomed container size in device pixels, passing
                        // the page's two rectangle lists.
                        var (bytes, width, height) = PDFRenderer.RenderPageToBMP(PDFHandle, realWidth, realHeight, pageNumber, PDFPages[pageNumber].Rects[0], PDFPages[pageNumber].Rects[1]);

                        PDFPages[pageNumber].Image.Source = GetImage(bytes);
                        // Uses the size of the actual bitmap, converted to layout units, so the
                        // image shows at one bitmap pixel per device pixel.
                        PDFPages[pageNumber].Image.Width = width / matrix.M11;
                        PDFPages[pageNumber].Image.Height = height / matrix.M22;

                    }
                }
            }
            catch
            {
                // Any rendering error switches Initialized off, so later UpdatePage calls do
                // nothing until SetResult loads a document again.
                Initialized = false;
            }
        }

        /// <summary>
        /// Example: a 1000 x 700 container at zoom 0.8 and scale 1.25 gives 800 x 560 units, then
        /// 1000 x 700 device pixels; fractions are truncated.
        /// </summary>
        private (int, int) CalcRealDisplayDimension(Matrix matrix)
        {
            var itemWidth = PDFImageContainer.ActualWidth * Zoom;
            var itemHeight = PDFImageContainer.ActualHeight * Zoom;
            var realWidth = (int)(itemWidth * matrix.M11);
            var realHeight = (int)(itemHeight * matrix.M22);
            return (realWidth, realHeight);
        }

        private Matrix GetDisplayMatrix()
        {
            Matrix m;
            // While the page image is not yet attached to a window, a temporary HwndSource
            // supplies the display transform and is disposed afterwards. An empty page list throws
            // here, and the callers' catch blocks absorb it.
            var source = PresentationSource.FromVisual(PDFPages[CurrentPage].Image);
            if (source != null) {
                m = source.CompositionTarget.TransformToDevice;
            } else using(var source2 = new HwndSource(new HwndSourceParameters())) {
                m = source2.CompositionTarget.TransformToDevice;
            }
            return m;
        }



        /// <summary>
        /// Returns null for null or empty data. OnLoad caching decodes the whole stream during
        /// EndInit, so the stream can be disposed at once; freezing makes the bitmap read-only and
        /// usable from other threads.
        /// </summary>
        public static BitmapImage GetImage(byte[] bmpdata)
        {
            if (bmpdata == null || bmpdata.Length == 0)
                return null;
            var imageSource = new BitmapImage();
            using (MemoryStream mystream = new MemoryStream(bmpdata))
            {
                mystream.Position = 0;
                imageSource.BeginInit();
                imageSource.CreateOptions = BitmapCreateOptions.None;
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.UriSource = null;
                imageSource.StreamSource = mystream;
                imageSource.EndInit();
            }
            imageSource.Freeze();

            return imageSource;
        }




        private void PDFScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {

            // Only events whose original source is a scroll viewer trigger re-rendering.
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer != null)
            {
                MakeSureOnlyVisiblePagesAreRendered(scrollViewer);
            }

        }



        private void ClearAllPagesAndReinitialize(ScrollViewer sv)
        {

            foreach (var element in PDFPages)
            {
                element.Image.Source = null;
            }

            MakeSureOnlyVisiblePagesAreRendered(sv);


        }

        private void MakeSureOnlyVisiblePagesAreRendered(ScrollViewer sv)
        {
            //Calculate factor due to values being messed up
            var lastPage = PDFPages.LastOrDefault();
            double factor = 1.0;
            // When the scroll extent and the row offsets disagree by more than 1 unit, scroll
            // positions are scaled into row coordinates, e.g. last bottom 5000 against extent 4000
            // gives a factor of 1.25, so offset 800 maps to 1000.
            if (lastPage != null && Math.Abs(lastPage.BottomOffset - sv.ExtentHeight) > 1)
            {
                factor = lastPage.BottomOffset / sv.ExtentHeight;
            }

            var topOfVisibleContent = sv.VerticalOffset * factor;
            var bottomOfVisibleContent = (sv.VerticalOffset + sv.ActualHeight) * factor;

            var visiblePDFViews = new List<PDFView>();

            double MaxVisibility = 0;
            PDFView MostVisible = null;
            foreach (var pdfPage in PDFPages)
            {
                // Together the four tests cover every page that overlaps the visible band at all.
                if (
                (pdfPage.BottomOffset >= topOfVisibleContent && pdfPage.BottomOffset <= bottomOfVisibleContent) ||  //bottom of page in view
                (pdfPage.TopOffset >= topOfVisibleContent && pdfPage.TopOffset <= bottomOfVisibleContent) || //top of page in view
                (pdfPage.TopOffset <= topOfVisibleContent && pdfPage.BottomOffset >= bottomOfVisibleContent) || //middle of page in view
                (pdfPage.TopOffset >= topOfVisibleContent && pdfPage.BottomOffset <= bottomOfVisibleContent) )//all of page in view
                {
                    visiblePDFViews.Add(pdfPage);
                }

                // Clamping to the visible band leaves only the visible part of the page, e.g. band
                // 1000–1600 and page 900–1300 gives 300; the page with the largest part becomes
                // the current page.
                double top = pdfPage.TopOffset;
                double bottom = pdfPage.BottomOffset;
                //constrain them to visible Content
                if (top < topOfVisibleContent) top = topOfVisibleContent;
                if (bottom < topOfVisibleContent) bottom = topOfVisibleContent;

                if (top > bottomOfVisibleContent) top = bottomOfVisibleContent;
                if (bottom > bottomOfVisibleContent) bottom = bottomOfVisibleContent;

                if (bottom - top > MaxVisibility)
                {
                    MaxVisibility = bottom - top;
                    MostVisible = pdfPage;
                }

            }
            if (MostVisible != null)
            {
                CurrentPage = MostVisible.PageNumber;
            }


            // Also renders the page just after the last visible one, so it is ready before it
            // scrolls into view.
            if (visiblePDFViews.Any())
            {
                var index = PDFPages.IndexOf(visiblePDFViews.Last());
                if (index + 1 < PDFPages.Count)
                {
                    visiblePDFViews.Add(PDFPages[index + 1]);
                }
            }

            var NotVisibleContent = PDFPages.Except(visiblePDFViews).ToArray();

            //only while they are initialized
            if (visiblePDFViews.Count > 0 && visiblePDFViews.Count < 10 && visiblePDFViews[0].BottomOffset > visiblePDFViews[0].TopOffset)
            {

                // Reached only with 1 to 9 pages in view whose first page has a positive height,
                // so nothing is cleared or rendered before offsets have been computed.
                foreach (var element in NotVisibleContent)
                {
                    // Dropping the bitmaps of hidden pages keeps memory bounded, and they are
                    // re-rendered when they come back into view.
                    element.Image.Source = null;
                }

                foreach (var visiblePDFView in visiblePDFViews)
                {
                    UpdatePage(visiblePDFView.PageNumber);
                }
            }
        }


        /// <summary>
        /// Holds the controls and layout data of one page: its image, overlay canvas, outer grid,
        /// row offsets and page number.
        /// </summary>
        private class PDFView
        {
            public Canvas Canvas { get; private set; }
            public Image Image { get; private set; }

            public Grid OuterGrid { get; private set; }
            public double TopOffset { get; set; }
            public double BottomOffset { get; set; }
            public int PageNumber { get; set; }

            public Point[] CharBoundingBoxes { get; set; }

            public List<Rectangle>[] Rects { get; set; }

            public PDFView(Canvas canvas, Image image, Grid outerGrid)
            {
                Canvas = canvas;
                Image = image;
                OuterGrid = outerGrid;

                Rects = new List<Rectangle>[2]; //first current, second global
                Rects[0] = new List<Rectangle>();
                Rects[1] = new List<Rectangle>();
            }
        }

        #region Close Window
        private void Close_OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only hides the viewer; the loaded document and page views stay until the next
            // SetResult.
            Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
