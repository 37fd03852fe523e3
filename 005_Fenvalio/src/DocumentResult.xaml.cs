/*
 * Fills one search result entry for a matched document with highlighted excerpt rows, a bold
 * filename with the search term's matches highlighted, a shortened folder path, the size in KB,
 * the last write time and a file type icon. The layout handler only shortens the path once SetData
 * has supplied document data. Whenever the path panel's width changes, it shortens the path again
 * to fit and shows the full path as a tooltip.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using Lucene.Net.Documents;
using Fenvalio.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Fenvalio
{
    /// <summary>
    /// SearchResult for documents
    /// </summary>
    public class DocumentResult : SearchResult
    {

        #region Eigenschaften

        /// <summary>
        /// Gets the DocumentSearchResult
        /// </summary>
        public DocumentSearchResult DocumentInfo { get; private set; }

        public double AbsolutePosition { get; set; }
        #endregion

        #region Konstruktor

        /// <summary>
        /// Width the path was last shortened for; the layout handler compares against it to skip
        /// repeated work.
        /// </summary>
        double LastPathWidth = 0.0;
        public DocumentResult(Control referenceControl)
        {
            SetupResultGrid(referenceControl);

            Path.LayoutUpdated += Path_LayoutUpdated;
        }

        /// <summary>
        /// Sets the data for this search result control
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="searchTerm"></param>
        /// <param name="docNum"></param>
        /// <param name="maxExamples"></param>
        public void SetData(DocumentSearchResult sr, string searchTerm, int? docNum, int maxExamples)
        {
            MaxExamples = maxExamples;
            DocumentInfo = sr;
            // Caps the rows at maxExamples: with 5 excerpts and a cap of 3, three rows are built.
            int numExamples = DocumentInfo.Excerpts.Count > maxExamples ? maxExamples : sr.Excerpts.Count;
            Examples.RowDefinitions.Clear();
            Examples.Children.Clear();
            Filename.Inlines.Clear();
            Spacer.Visibility = (numExamples > 0) ? Visibility.Visible : Visibility.Collapsed;
            // Without excerpts the spacer row collapses and the image spans two rows instead of
            // three.
            Grid.SetRowSpan(ImageGrid, (numExamples > 0) ? 3 : 2);

            for (int i = 0; i < numExamples; i++)
            {
                var t = CreateHighlightedInlineText(DocumentInfo.Excerpts[i].Excerpt);
                Examples.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(t, i);
                Examples.Children.Add(t);
            }

            FullFilename = DocumentInfo.DocumentInfo.FullPath;

            TextBlock tb = new TextBlock();
            // Looks for matches of the search term inside "name.extension"; the result is shown as
            // the highlighted filename.
            var foundTextPositions = ParserInitialization.GetLuceneSearcher().AllResult(DocumentInfo.DocumentInfo.FilenameWithoutExtension + "." + DocumentInfo.DocumentInfo.Extension, searchTerm, docNum);
            TextBlock t1 = CreateHighlightedInlineText(foundTextPositions);
            tb.Inlines.Add(t1);

            Path.Content = Fenvalio.Helper.PathShortener.ShortenPathString(Path, DocumentInfo.DocumentInfo.PathWithoutFilename, PathNameStackpanel.ActualWidth);
            // NaN never equals any width, so the next layout pass always shortens the path again
            // using the panel's final width.
            LastPathWidth = double.NaN;
            // Rounds the byte count up to whole KB: 1 byte gives 1 KB, 1024 gives 1 KB, 1025 gives
            // 2 KB.
            Size.Content = string.Format("{0:n0} KB", ((long.Parse(sr.DocumentInfo.FileSize) + 1023) / 1024));

            LastModified.Content = DateTools.StringToDate(DocumentInfo.DocumentInfo.LastWriteDateTime).ToString("g");
            Icon.SetExtension(sr.DocumentInfo.Extension.Trim('.').Trim());

            Filename.Inlines.Add(tb);
            Filename.FontWeight = FontWeights.Bold;
        }

        private void Path_LayoutUpdated(object sender, EventArgs e)
        {
            if (PathNameStackpanel.ActualWidth != LastPathWidth)
            {
                LastPathWidth = PathNameStackpanel.ActualWidth;
                if (DocumentInfo?.DocumentInfo != null)
                {
                    // Leaves a margin of 20 percent or 40 units, whichever is smaller: width 100
                    // gives 80, and width 400 gives 360.
                    Path.Content = Fenvalio.Helper.PathShortener.ShortenPathString(Path, DocumentInfo.DocumentInfo.PathWithoutFilename, Math.Max(PathNameStackpanel.ActualWidth * 0.8, PathNameStackpanel.ActualWidth - 40));
                    ToolTipService.SetToolTip(Path, (Path.Content != DocumentInfo.DocumentInfo.PathWithoutFilename) ? DocumentInfo.DocumentInfo.PathWithoutFilename : null);
                }
            }
        }

        #endregion

        #region Public Methodes

        public void DoPreperations()
        {
        }
        #endregion
    }
}
