/*
 * Shows one metadata field as a localized label beside a read-only rich-text value in which
 * search-term matches are highlighted. The constructor splits the value into text blocks through
 * the searcher and marks whether any block matched. LabelWidth and SetLabelWidth let a caller
 * measure the label and set the label column width. Selection checks and copying work on the
 * value's current selection.
 */
using IndexCommons.Lucene;
using IndexCommons.Models;
using Fenvalio.Helper;
using Fenvalio.Properties;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static Fenvalio.Helper.ClipboardHelper;

namespace Fenvalio
{
    public partial class MetadataEntry : UserControl
    {
        /// <summary>
        /// Built from the label's own font settings, so measured width matches rendered width.
        /// </summary>
        private Typeface LabelTypeface { get; set; }
        public bool HasSearchResult { get; private set; }

        /// <summary>
        /// Adds 40 px of padding to the measured label text width.
        /// </summary>
        public double LabelWidth => PathShortener.MeasureString(MetadataName, LabelTypeface, MetadataName.Content as string) + 40;

        public void SetLabelWidth(double width)
        {
            LeftColumn.Width = new System.Windows.GridLength(width);
        }

        public MetadataEntry(LuceneSearcher searcher, string name, string value, string searchTerm, int? docNum, double fontSize)
        {
            InitializeComponent();

            HasSearchResult = false;

            // Looks up a localized name and falls back to the raw name.
            MetadataName.Content = MetadataNames.ResourceManager.GetString("MetadataNames_" + name, MetadataNames.Culture) ?? name;

            LabelTypeface = new Typeface(MetadataName.FontFamily, MetadataName.FontStyle, MetadataName.FontWeight, MetadataName.FontStretch);

            var textBlocks = searcher.AllResult(value, searchTerm, docNum);

            var flowDocument = new FlowDocument();
            var par = new Paragraph();

            foreach (var textBlock in textBlocks)
            {
                var run = new Run(textBlock.Text);

                run.FontFamily = MetadataName.FontFamily;
                run.FontSize = fontSize;

                // Any search-term block turns yellow and flags the entry as having a match.
                if (textBlock.BlockType == TextBlockType.SearchTerm)
                {
                    run.Background = System.Windows.Media.Brushes.Yellow;
                    HasSearchResult = true;
                }

                par.Inlines.Add(run);
            }

            flowDocument.Blocks.Add(par);

            MetadataValue.Document = flowDocument;
        }

        public bool HasSelection()
        {
            // Also requires focus, unlike CopySelectedTextToClipboard, which copies whenever a
            // selection exists.
            return MetadataValue.Document != null && !MetadataValue.Selection.IsEmpty && MetadataValue.IsFocused;
        }

        public void CopySelectedTextToClipboard(CopyToClipboardCompleteEventHandler CopyToClipboardComplete)
        {
            // With no document or an empty selection, nothing is copied and the completion handler
            // is never passed on.
            if (MetadataValue.Document != null)
            {
                if (!MetadataValue.Selection.IsEmpty)
                {
                    var selectedText = new TextRange(MetadataValue.Selection.Start, MetadataValue.Selection.End);
                    ClipboardHelper.CopyRangeToClipboard(selectedText, CopyToClipboardComplete);
                }
            }
        }
    }
}
