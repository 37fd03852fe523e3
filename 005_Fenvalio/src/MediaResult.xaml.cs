/*
 * Fills a search result row for one media file and keeps its folder path fitted to the available
 * width. SetData caches the search result, builds one highlighted row per excerpt, highlights the
 * search term in the file name, and fills in size, date and file-type icon. Path_LayoutUpdated
 * then re-shortens the path whenever the panel width changes. It reads MediaInfo, so SetData must
 * have run before the path is first laid out.
 */
using IndexCommons;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using Lucene.Net.Documents;
using Fenvalio.Helper;
using Fenvalio.Properties;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using static Fenvalio.Helper.ClipboardHelper;

namespace Fenvalio
{
    public class MediaResult : SearchResult
    {
        public MediaSearchResult MediaInfo { get; private set; }
        /// <summary>
        /// Panel width at the last shortening, so the frequent layout events redo the work only
        /// when the width actually changes.
        /// </summary>
        double LastPathWidth = 0;

        public MediaResult(System.Windows.Controls.Control referenceControl)
        {
            SetupResultGrid(referenceControl);
            Path.LayoutUpdated += Path_LayoutUpdated;
        }

        public void SetData(MediaSearchResult sr, string searchTerm, int? docNum, int maxExamples)
        {
            MaxExamples = maxExamples;

            MediaInfo = sr;

            Examples.RowDefinitions.Clear();
            Examples.Children.Clear();
            Filename.Inlines.Clear();

            // Caps the number of excerpt groups at maxExamples. A zero or negative cap shows no
            // groups and collapses the spacer.
            var exampleCount = MediaInfo.Excerpts.Count > maxExamples ? maxExamples : sr.Excerpts.Count;

            Spacer.Visibility = exampleCount <= 0 ? Visibility.Collapsed : Visibility.Visible;

            System.Windows.Controls.Grid.SetRowSpan(ImageGrid, exampleCount <= 0 ? 2 : 3);

            var row = 0;

            for (int i = 0; i < exampleCount; i++)
            {
                var (name, excerpts) = MediaInfo.Excerpts[i];

                foreach (var excerpt in excerpts)
                {
                    // Localizes the metadata name, falling back to the raw name.
                    if (name != null)
                    {
                        name = MetadataNames.ResourceManager.GetString("MetadataNames_" + name, MetadataNames.Culture) ?? name;
                    }

                    var example = CreateHighlightedInlineText(excerpt.Excerpt, string.IsNullOrWhiteSpace(name) ? "" : name + ": ");

                    Examples.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                    System.Windows.Controls.Grid.SetRow(example, row++);
                    Examples.Children.Add(example);

                    // Only the first excerpt of each group gets the name prefix; later excerpts of
                    // the same group are unlabeled.
                    name = null;
                }
            }

            FullFilename = MediaInfo.DocumentInfo.FullPath;

            var t = new System.Windows.Controls.TextBlock();

            var textBlocks = ParserInitialization.GetLuceneSearcher().AllResult(MediaInfo.DocumentInfo.FilenameWithoutExtension, searchTerm, docNum);

            var filenameRuns = CreateHighlightedInlineText(textBlocks, null);
            t.Inlines.Add(filenameRuns);

            Path.Content = PathShortener.ShortenPathString(Path, MediaInfo.DocumentInfo.PathWithoutFilename, PathNameStackpanel.ActualWidth);
            // NaN never equals any width, so the next layout pass always re-shortens the path and
            // sets its tooltip.
            LastPathWidth = double.NaN;

            // Rounds the byte count up to whole KB. For example, 1 byte gives 1 KB, 1024 gives 1
            // KB and 1025 gives 2 KB.
            Size.Content = string.Format("{0:n0} KB", (long.Parse(sr.DocumentInfo.FileSize) + 1023) / 1024);

            LastModified.Content = DateTools.StringToDate(MediaInfo.DocumentInfo.LastWriteDateTime).ToString("g");

            // Strips dots and whitespace, so ".pdf " becomes "pdf".
            Icon.SetExtension(sr.DocumentInfo.Extension.Trim('.').Trim());

            Filename.Inlines.Add(t);
            Filename.FontWeight = FontWeights.Bold;
        }

        private void Path_LayoutUpdated(object sender, EventArgs e)
        {
            if (PathNameStackpanel.ActualWidth != LastPathWidth)
            {
                LastPathWidth = PathNameStackpanel.ActualWidth;
                // Keeps at least 80% of the width and never gives away more than 40 px. For
                // example, 100 px gives max(80, 60) = 80, and 300 px gives max(240, 260) = 260.
                Path.Content = PathShortener.ShortenPathString(Path, MediaInfo.DocumentInfo.PathWithoutFilename, Math.Max(PathNameStackpanel.ActualWidth * 0.8, PathNameStackpanel.ActualWidth - 40));
                // Compares by reference, so the tooltip is dropped only when the shortener returns
                // the very same string instance.
                System.Windows.Controls.ToolTipService.SetToolTip(Path, (object)Path.Content == (object)MediaInfo.DocumentInfo.PathWithoutFilename ? null : MediaInfo.DocumentInfo.PathWithoutFilename);
            }
        }
    }
}
