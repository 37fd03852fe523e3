/*
 * Shows a markdown summary inside a scroll viewer with animated wheel scrolling. Each wheel event
 * starts a short keyframe animation on the VerticalScrollOffset dependency property, and that
 * property's change callback moves the scroll viewer, so every animation frame becomes a scroll
 * step. SetData builds a fresh MarkDownBox sized by DefaultBoxSize and makes it the viewer
 * content. SetFontSize stores the box size for later SetData calls and resizes any existing box.
 * When the box reports a finished copy, the copy marker flashes on the UI thread after a short
 * delay.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Diagnostics.Metrics;
using static System.Net.Mime.MediaTypeNames;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for SummaryViewer.xaml
    /// </summary>
    public partial class SummaryViewer : UserControl
    {
        public SummaryViewer()
        {
            Helper.Logger.Debug("SummaryViewer:SummaryViewer:Init");
            InitializeComponent();
            Helper.Logger.Debug("SummaryViewer:SummaryViewer:Initialized");
            MetadataTitle.Content = Properties.Resources.Resources_SummaryTitle;
            // The preview event fires before the scroll viewer's own wheel handling, so the
            // handler can take over scrolling.
            MetadataListBoxScrollViewer.PreviewMouseWheel += MetadataListBoxScrollViewer_PreviewMouseWheel;
            Helper.Logger.Debug("SummaryViewer:SummaryViewer:Done");
        }
        /// <summary>
        /// Read by SetData when it builds the box; SetFontSize overwrites it.
        /// </summary>
        private double DefaultBoxSize { get; set; } = 32;

        #region DependendyProperties 

        // Using a DependencyProperty as the backing store for VerticalOffset.  This enables animation, styling, binding, etc...
        internal static readonly DependencyProperty VerticalScrollOffsetProperty =
            DependencyProperty.Register("VerticalScrollOffset", typeof(double), typeof(SummaryViewer),
                new PropertyMetadata(0.0d, new PropertyChangedCallback(OnVerticalScrollOffsetChanged)));


        /// <summary>
        /// ScrollViewer.VerticalOffset has no setter, so this animatable property carries the value
        /// and the callback applies it through ScrollToVerticalOffset.
        /// </summary>
        private static void OnVerticalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SummaryViewer viewer = (SummaryViewer)d;
            viewer.MetadataListBoxScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        #endregion
        private void MetadataListBoxScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;

            // With a Delta of -120, one notch down, and an offset of 100, the target is 100 + 360
            // = 460, reached over 0.3 seconds.
            var verticalAnimation = new DoubleAnimationUsingKeyFrames();
            verticalAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            verticalAnimation.KeyFrames = new DoubleKeyFrameCollection()
                {
                    new LinearDoubleKeyFrame(scrollViewer.VerticalOffset, KeyTime.FromPercent(0.0)),
                    new LinearDoubleKeyFrame(scrollViewer.VerticalOffset - 3 * e.Delta, KeyTime.FromPercent(1.0))
                };
            DoubleAnimationUsingKeyFrames animation = verticalAnimation;
            // BeginAnimation replaces any running animation. Starting from the current
            // VerticalOffset lets rapid wheel turns continue from the present position.
            BeginAnimation(VerticalScrollOffsetProperty, animation);
            // Marking the event handled stops the default scroll, so only the animation moves the
            // content.
            e.Handled = true;

        }

        /// <summary>
        /// Does nothing before SetData has created a box.
        /// </summary>
        public void CopySelectedTextToClipboard()
        {
            if (MarkDown!=null)
            {
                MarkDown.CopySelectedTextToClipboard();
            }
        }

        private BasicControls.MarkDownBox MarkDown { get; set; } = null;

        public void SetData(string markdown)
        {
            // Each call builds a new box and replaces the viewer content, so the box created by
            // the previous call stops being shown.
            MarkDown = new BasicControls.MarkDownBox();
            MarkDown.SetData(markdown, MetadataListBoxScrollViewer, DefaultBoxSize);
            MarkDown.BackgroundColor = Brushes.Transparent;
            MarkDown.Margin = new Thickness(20);
            MarkDown.CopyToClipboardComplete += MarkDown_CopyToClipboardComplete;
            MetadataListBoxScrollViewer.Content = MarkDown;
        }

        private void MarkDown_CopyToClipboardComplete(object? sender, EventArgs e)
        {
            // The wait runs on a pool thread. The Dispatcher then brings the marker call back to
            // the UI thread at Render priority.
            Task.Run(() =>
            {
                Thread.Sleep(100);
                Dispatcher.Invoke(() =>
                {
                    Marker.FlashCopyDoneMarker(null);


                }, System.Windows.Threading.DispatcherPriority.Render);
            });
        }

        /// <summary>
        /// Storing boxSize first means a box created later by SetData also gets the new size.
        /// </summary>
        public void SetFontSize(double boxSize, double fontSize)
        {
            DefaultBoxSize = boxSize;
            if (MarkDown!=null)
            {
                MarkDown.SetFontSize(MetadataListBoxScrollViewer, boxSize);
            }
        }
    }
}
