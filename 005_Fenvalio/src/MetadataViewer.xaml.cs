/*
 * Lists metadata key/value pairs as MetadataEntry items, gives every label the width of the widest
 * one, and records whether any entry matched the search term. String input is split on two
 * delimiters into a dictionary before the dictionary overload builds the entries. Mouse-wheel
 * scrolling is replaced by a short animation of a registered dependency property, whose change
 * callback moves the scroll viewer, because the viewer's own offset is read-only. Copying takes
 * the selected text of the first entry that has a selection and then flashes a marker.
 */
using Fenvalio.Helper;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows.Input;
using IndexCommons.Lucene;

namespace Fenvalio
{
    public partial class MetadataViewer : UserControl
    {
        internal static readonly DependencyProperty VerticalScrollOffsetProperty = DependencyProperty.Register("VerticalScrollOffset", typeof(double), typeof(MetadataViewer), new PropertyMetadata(0.0, OnVerticalScrollOffsetChanged));

        public MetadataViewer()
        {
            Logger.Debug("MetadataViewer:MetadataViewer:Init");
            InitializeComponent();
            Logger.Debug("MetadataViewer:MetadataViewer:Initialized");
            HasSearchResults = false;
            MetadataTitle.Content = Properties.Resources.Resources_MetadataDetails;
            MetadataListBoxScrollViewer.PreviewMouseWheel += MetadataListBoxScrollViewer_PreviewMouseWheel;
            Logger.Debug("MetadataViewer:MetadataViewer:Done");
        }

        private static void OnVerticalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetadataViewer)d;
            control.MetadataListBoxScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        private void MetadataListBoxScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;

            // A linear animation over 0.3 s from the current offset to the offset minus 3 × Delta;
            // one wheel notch with Delta 120 scrolls up by 360.
            var scrollAnimation = new DoubleAnimationUsingKeyFrames();
            scrollAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            scrollAnimation.KeyFrames = new DoubleKeyFrameCollection()
            {
                new LinearDoubleKeyFrame
                {
                   Value = scrollViewer.VerticalOffset,
                   KeyTime = KeyTime.FromPercent(0)
                },

                new LinearDoubleKeyFrame
                {
                   Value = scrollViewer.VerticalOffset - 3* e.Delta,
                   KeyTime = KeyTime.FromPercent(1)
                }
            };

            BeginAnimation(VerticalScrollOffsetProperty, scrollAnimation);

            // Marks the event handled so the ScrollViewer's own wheel scrolling does not add to
            // the animation.
            e.Handled = true;
        }

        public Dictionary<string, string> MetadataSet { get; private set; }

        public bool HasSearchResults { get; private set; }

        private void MetadataEntry_CopyToClipboardComplete(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                // Waits 100 ms off the UI thread, then flashes the copy marker on the UI thread.
                System.Threading.Thread.Sleep(100);

                Dispatcher.Invoke(() =>
                {
                    Marker.FlashCopyDoneMarker(null);
                }, DispatcherPriority.Render);
            });
        }

        /// <summary>
        /// Set Metadata if provided as string with delimiter
        /// </summary>
        public void SetMetadata(LuceneSearcher searcher, string completeData, string searchTerm, int? docNum)
        {
            string[] stringSeparators = new string[] { " A8877721567C46519B1A265AC07541AB " };
            // Each segment is split into key and value; segments without the key/value delimiter
            // are dropped by the Length check, only the first two parts are kept, and a repeated
            // key makes ToDictionary throw.
            var values = completeData.Split(stringSeparators, StringSplitOptions.None);

            var dict = values.Select(x => x.Split(new string[] { " A55A41705AB04C37948CC83924F28DCC " }, StringSplitOptions.None)).Where(x => x.Length > 1).ToDictionary(x => x[0], x => x[1]);
            SetMetadata(searcher, dict, searchTerm, docNum);
        }

        public void CopySelectedTextToClipboard()
        {
            // Only the first entry that has a selection is copied; the rest are ignored.
            foreach (MetadataEntry me in MetadataListBox.Items)
            {
                if (me.HasSelection())
                {
                    me.CopySelectedTextToClipboard(MetadataEntry_CopyToClipboardComplete);
                    break;
                }
            }
        }

        /// <summary>
        /// Set Metadata if already completely parsed as Dictionary
        /// </summary>
        public void SetMetadata(LuceneSearcher searcher, Dictionary<string, string> data, string searchTerm, int? docNum)
        {
            // Keeps the dictionary that was passed in, not a copy.
            MetadataSet = data;

            MetadataListBox.Items.Clear();

            double maxWidth = 0;
            // Reset before the loop, so the flag reflects only the current entries.
            HasSearchResults = false;
            foreach (var key in data.Keys)
            {
                var me = new MetadataEntry(searcher, key, data[key], searchTerm, docNum, MetadataListBox.FontSize);
                MetadataListBox.Items.Add(me);

                var width = me.LabelWidth;
                if (width > maxWidth) { maxWidth = width; }
                HasSearchResults |= me.HasSearchResult;
            }

            /* Below is not really elegant, but needed to have all labels in one list the same width */
            foreach (MetadataEntry me in MetadataListBox.Items)
            {
                me.SetLabelWidth(maxWidth);
            }
        }
    }
}
