/*
 * Queues PDF files for OCR, lists them as WorkItem entries and shows the selected file in the
 * embedded PDF viewer. Files arrive from the constructor argument, drag and drop, or an open-file
 * dialog, and all go through AddFilesToQueue into ResultListStackPanel. A thread-pool timer fires
 * every second and hops to the UI thread, where it counts active items and starts waiting ones up
 * to NumConcurrent. If files were passed at startup, WaitForStart blocks all starting until the
 * start button clears it. Mouse-wheel scrolling is smoothed by animating a dependency property
 * whose callback scrolls the list.
 */
using Microsoft.Win32;
using EvnoDex;
using EvnoDex.Properties;
using IndexCommons.Models;
using IndexCommons.Utils;
using Fenvalio.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Globalization;
using Syncfusion.Licensing;

namespace Fenvalio
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Calls CheckAndStartNewOCRTasks on a pool thread and is disposed in OnClosed, so ticks
        /// stop once the window is gone.
        /// </summary>
        private System.Threading.Timer TaskStarterTimer;
        public static MainWindow? StartupWindow { get; private set; }

        public delegate void FontSizeChangedEventHandler(object sender, FontSizeChangedEventArgs e);
        public event FontSizeChangedEventHandler FontSizeChanged;

        private string[] AutoAddFiles { get; set; }

        /// <summary>
        /// True while startup files wait for the user to press start; while true, the timer starts
        /// nothing.
        /// </summary>
        private bool WaitForStart { get; set; }

        /// <summary>
        /// Every item ever handed to RunOCRProcess, so an entry whose flags still look idle is not
        /// started a second time. Entries stay here after the item leaves the list.
        /// </summary>
        private List<WorkItem> AlreadyDone = new List<WorkItem>();

        static MainWindow()
        {
            // The change callback forwards each animated value to the scroll viewer, because
            // ScrollViewer's offset cannot be animated directly.
            VerticalScrollOffsetProperty = DependencyProperty.Register("VerticalScrollOffset", typeof(double), typeof(MainWindow), new PropertyMetadata(0.0, OnVerticalScrollOffsetChanged));
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }

        public MainWindow(string[] autoAddFiles)
        {
            Settings s = Settings.Load();
            // Set before InitializeComponent so localized resources in the XAML load in the saved
            // language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(s.UILanguage);
            InitializeComponent();
            PdfViewer.Visibility = Visibility.Hidden;
            this.Closed += OnClosed;
            TaskStarterTimer = new Timer(CheckAndStartNewOCRTasks);
            // First tick after five seconds, then one tick per second.
            TaskStarterTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1));
            StartupWindow = this;
            // Example: 8 cores gives (24 + 2) / 4 = 6 slots; 1 core gives 5 / 4 = 1; Math.Max
            // keeps at least one slot if the core count is 0.
            NumConcurrent = Math.Max((3 * IndexCommons.Utils.ProcessorCores.GetNumberOfCores() + 2) / 4, 1); // use 3/4 number of cores, rounded
            this.FontSize = s.FontSize;
            AutoAddFiles = autoAddFiles;
            WaitForStart = AutoAddFiles.Length > 0;
            if (AutoAddFiles.Length == 0)
            {
                StartQueuePanel.Visibility = Visibility.Hidden;
            }
            ListBoxScrollViewer.PreviewMouseWheel += ListBoxScrollViewer_PreviewMouseWheel;
            // Startup files are listed at once, even though they only start after StartQueue.
            AddFilesToQueue(AutoAddFiles);
            // Mirrors the layout for right-to-left UI languages such as Arabic.
            this.MainGrid.FlowDirection = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
		}

        private void OnClosed(object sender, EventArgs e)
        {
            TaskStarterTimer.Dispose();
        }


        internal static readonly DependencyProperty VerticalScrollOffsetProperty;
        private static void OnVerticalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (MainWindow)d;
            window.ListBoxScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        private void ListBoxScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;

            var animation = new DoubleAnimationUsingKeyFrames
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.3)),
                KeyFrames = new DoubleKeyFrameCollection
                {
                    new LinearDoubleKeyFrame { Value = scv.VerticalOffset, KeyTime = KeyTime.FromPercent(0) },
                    new LinearDoubleKeyFrame { Value = scv.VerticalOffset - 3*e.Delta, KeyTime = KeyTime.FromPercent(1) }
                }
            };

            // A new wheel event replaces the running animation, starting from the offset reached
            // so far.
            this.BeginAnimation(VerticalScrollOffsetProperty, animation);
            // Marked handled so the ScrollViewer's own wheel scrolling does not also run.
            e.Handled = true;
        }

        private int NumConcurrent { get; set; } = 4;

        private void CheckAndStartNewOCRTasks(object? arg)
        {
            // Invoke is needed because the list and the WorkItem controls belong to the UI thread;
            // the timer thread blocks until this finishes.
            this.Dispatcher.Invoke(() =>
            {


                if (!WaitForStart)
                {
                    List<WorkItem> WaitingItems = new List<WorkItem>();
                    int NumActive = 0;
                    lock (this)
                    {
                        foreach (var item in ResultListStackPanel.Items)
                        {
                            if (item is WorkItem work)
                            {
                                if (work.Active)
                                    NumActive++;
                                // Only items that are not active, not done and not waiting count
                                // as ready to start.
                                if (!work.Active && !work.Done && !work.Waiting)
                                    WaitingItems.Add(work);
                            }
                        }
                        WaitingItems = WaitingItems.Except(AlreadyDone).ToList();
                    }

                    // start the required number of tasks, but at most the number of waiting items
                    int numToStart = (WaitingItems.Count > NumConcurrent - NumActive) ? NumConcurrent - NumActive : WaitingItems.Count;
                    // Example: NumConcurrent 6, 4 active, 5 ready gives numToStart 2. If the
                    // active count exceeds NumConcurrent, numToStart is negative and Take returns
                    // nothing.
                    IEnumerable<WorkItem> taskStartEnum = WaitingItems.Take(numToStart);
                    foreach (var w in taskStartEnum)
                    {
                        if (!AlreadyDone.Contains(w)) // we really don't want to process a file more than once, you know...
                        {
                            AlreadyDone.Add(w);
                            w.RunOCRProcess();
                        }
                    }
                }
            });
        }

        private void DocumentResultSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is WorkItem result)
                {
                    try
                    {
                        // The whole file is loaded into memory; if reading fails, the catch leaves
                        // the viewer showing what it had before.
                        byte[] pdfFileBytes = File.ReadAllBytes(result.FullFilename);
                        this.PdfViewer.SetResult(pdfFileBytes);
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        private void MainWindow_OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filenames = ((string[])e.Data.GetData(DataFormats.FileDrop));
                AddFilesToQueue(filenames);
            }
        }

        private void AddFilesToQueue(string[] files)
        {
            foreach (string file in files)
            {
                // Paths are not checked for duplicates, so adding the same file twice gives two
                // separate entries.
                WorkItem newItem = new WorkItem(file);
                newItem.RemoveItemClicked += WorkItem_RemoveClicked;
                ResultListStackPanel.Items.Add(newItem);


            }
        }

        private void WorkItem_RemoveClicked(object sender, RoutedEventArgs e)
        {
            WorkItem work = sender as WorkItem;
            // Stopped before removal so a running OCR process is not left working for an item that
            // is no longer listed.
            work.StopOCRProcess();
            this.ResultListStackPanel.Items.Remove(work);
        }

        private void WorkItem_OnSelection(object sender, SelectionChangedEventArgs e)
        {

        }

        private void StartQueue(object sender, RoutedEventArgs e)
        {
            this.WaitForStart = false;
            this.StartQueuePanel.Visibility = Visibility.Hidden;
        }

        private void RemoveCompletedItems(object sender, RoutedEventArgs e)
        {
            List<WorkItem> toDeleteItems = new List<WorkItem>();
            foreach (var item in ResultListStackPanel.Items)
            {
                if (item is WorkItem work)
                {
                    // Failed items stay in the list so their errors remain visible.
                    if (work.Done && !work.Error)
                    {
                        toDeleteItems.Add(work);
                    }
                }
            }
            foreach (var item in toDeleteItems)
                ResultListStackPanel.Items.Remove(item);
        }

        private void AddFiles(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Dialog filter format is "label|pattern"; only .pdf files can be picked.
            dlg.Filter = OCR.OCRWindowAddFilesPDFFileType + " (*.pdf)|*.pdf";
            dlg.Multiselect = true;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Title = OCR.OCRWindowAddFilesTitle;
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, which is true only when the user confirms.
            if (result == true)
            {
                AddFilesToQueue(dlg.FileNames);
            }
        }


    }
}
