/*
 * Shows a result's file name and, next to it, its folder path shortened to fit the available
 * width, with two link buttons that open the file or its folder. SetFilename stores the full name
 * and the directory and resets the stored width. The LayoutUpdated handler then re-shortens the
 * directory whenever the panel width differs from the width it last used.
 */
using Fenvalio.BasicControls;
using Fenvalio.Helper;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaktionslogik für ResultTitleFilename.xaml
    /// </summary>
    public partial class ResultTitleFilename : UserControl
    {
        /// <summary>
        /// Panel width used for the last shortening, so the path text is recomputed only when that
        /// width changes.
        /// </summary>
        private double LastPathWidth = 0;

        public ResultTitleFilename()
        {
            InitializeComponent();
            PathName.LayoutUpdated += PathName_LayoutUpdated;
            OpenFileButton.ExternalLinkButtonClick += OpenFile;
            OpenFolderButton.ExternalLinkButtonClick += OpenFolder;
        }

        private void PathName_LayoutUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(PathOfFilename))
            {
                if (PathNameStackpanel.ActualWidth != LastPathWidth)
                {
                    LastPathWidth = PathNameStackpanel.ActualWidth;
                    // The target width is the larger of 80% of the panel and the panel minus 40,
                    // e.g. 300 gives max(240, 260) = 260 and 150 gives max(120, 110) = 120.
                    PathName.Text = PathShortener.ShortenPathString(DefaultControl, PathOfFilename, Math.Max(PathNameStackpanel.ActualWidth * 0.8, PathNameStackpanel.ActualWidth - 40));
                }
            }
        }

        private string PathOfFilename { get; set; }

        private string FullFilename { get; set; }

        public void SetFilename(string filename)
        {
            Filename.Text = Path.GetFileName(filename);
            PathOfFilename = Path.GetDirectoryName(filename);
            PathName.Text = PathOfFilename;
            // NaN never equals a width, so the next layout pass always shortens the new path.
            LastPathWidth = double.NaN;
            FullFilename = filename;
        }



        private void OpenFile(object sender, RoutedEventArgs e)
        {
            FileHelper.OpenFile(FullFilename);
        }

        private void OpenFolder(object sender, RoutedEventArgs e)
        {
            FileHelper.OpenFileFolder(FullFilename);
        }
    }
}
