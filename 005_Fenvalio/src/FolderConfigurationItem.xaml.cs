/*
 * Shows one indexed folder as a row with a delete button and a button for editing include and
 * exclude extensions. The raw path is kept for saving. A display path, with any leading
 * special-folder path swapped for its display name, is shortened into the label on each layout
 * pass and sent as the DeleteItem sender. Format edits go through a modal dialog, and two icons
 * show whether each extension array is empty.
 */
using Fenvalio.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    public partial class FolderConfigurationItem : UserControl
    {
        /// <summary>
        /// The default of about 26.67 is only stored; the view boxes and circles are sized only
        /// when ButtonSize is set.
        /// </summary>
        private double buttonSize = 40 / 1.5;
        public double ButtonSize { 
            get 
            { 
                return buttonSize; 
            } 
            // The setter scales the incoming value down, so reading it back does not return what
            // was set: setting 40 stores about 33.33, sizes both view boxes to that, and gives
            // each circle a height of about 8.33.
            set 
            { 
                buttonSize = value / 1.2;
                DeleteEntryViewBox.Height = buttonSize;
                DeleteEntryViewBox.Width = buttonSize;
                ConfigureFormatsViewBox.Height = buttonSize;
                ConfigureFormatsViewBox.Width = buttonSize;
                CircleNegative.Height = buttonSize / 4;
                CirclePositive.Height = buttonSize / 4;
            } 
        }
        public string FolderName { get; private set; }
        public string FullPath { get; private set; }
        private void DeleteEntryButton(object sender, RoutedEventArgs e)
        {
            // The event carries the display path (FolderName), not FullPath, as its sender, and
            // listeners match rows on it.
            if (DeleteItem != null)
            {
                DeleteItem(FolderName, null);
            }
        }

        private void ConfigureFormatClick(object sender, RoutedEventArgs e)
        {
            // FolderSettingsWindow.SettingsWindow must already be set, because the shared extra
            // and active format lists come from it. The arrays are replaced only when the dialog
            // returns true, but the icons are refreshed either way.
            var r = new AdditionalFileTypeWindow(PositiveExtensions, NegativeExtensions, FolderSettingsWindow.SettingsWindow.ExtraFormats, FolderSettingsWindow.SettingsWindow.ActiveFormats);
            bool? result = r.ShowDialog();
            if(result.HasValue && result.Value)
            {
                PositiveExtensions = r.FileTypes.PositiveItems; NegativeExtensions = r.FileTypes.NegativeItems;
            }
            SetVisibilities(); 
        }


        public string[] PositiveExtensions { get; private set; }
        public string[] NegativeExtensions { get; private set; }
        private FolderSetting FolderSettingsWindow { get; set; }
        private void SetVisibilities()
        {
            // Both arrays must be non-null here; an icon is shown only when its array has at least
            // one entry.
            NegativeIcon.Visibility = NegativeExtensions.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            PositiveIcon.Visibility = PositiveExtensions.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public FolderConfigurationItem(string fullpath, string[] positiveExtensions, string[] negativeExtensions, FolderSetting folderSettingsWindow)
        {            
            InitializeComponent();
            FullPath = fullpath;
            fullpath = ResolveVirtualPaths(fullpath);
            FolderName = fullpath;
            PositiveExtensions = positiveExtensions; NegativeExtensions = negativeExtensions;
            LayoutUpdated += OnLayoutUpdated;
            FolderSettingsWindow = folderSettingsWindow;
            // ActualWidth is 0 before the first layout pass, so OnLayoutUpdated recomputes this
            // text once the real width is known.
            IndexPath.Content = PathShortener.ShortenPathString(IndexPath, FolderName, IndexPath.ActualWidth - 10);
            SetVisibilities();
        }
        public static string ResolveVirtualPaths(string fullpath)
        {
            // Longer keys are tried first so the most specific special folder wins: a path under
            // Documents matches the Documents entry rather than the user profile entry that also
            // prefixes it. Only the first match is replaced, ignoring case.
            var pathList = FolderSelector.SpecialFolders.OrderByDescending(x => x.Key.Length);
            foreach (var e in pathList)
            {
                if (fullpath.StartsWith(e.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    fullpath = e.Value + fullpath.Substring(e.Key.Length);
                    break;
                }
            }
            return fullpath;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            IndexPath.Content = PathShortener.ShortenPathString(IndexPath, FolderName, IndexPath.ActualWidth - 10);
        }

        public event EventHandler<RoutedEventArgs> DeleteItem;
    }
}
