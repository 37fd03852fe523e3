/*
 * A search result row with buttons to open the file or its folder. Whenever the Filename element
 * changes size, the column widths, margins and icon height are recomputed from the font of the
 * Size element; SetupResultGrid runs the same computation on request. The static
 * CreateHighlightedInlineText turns indexed text blocks into a TextBlock with highlighted runs.
 */
using Fenvalio.BasicControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Fenvalio
{
    /// <summary>
    /// Interaktionslogik für SearchResult.xaml
    /// </summary>
    public partial class SearchResult : UserControl
    {

        public Brush BackgroundBrush { get; set; }

        protected string FullFilename { get; set; }

        public SearchResult()
        {
            InitializeComponent();
            OpenFileButton.ExternalLinkButtonClick += OpenFile;
            OpenFolderButton.ExternalLinkButtonClick += OpenFolder;
            Filename.SizeChanged += Filename_SizeChanged;
        }

        private void Filename_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Typeface typeface = new Typeface(Size.FontFamily,
                Size.FontStyle,
                Size.FontWeight,
                Size.FontStretch);



            // Sample texts for measuring: 500 × 1024 × 1024 formatted with group separators plus "
            // KB", and a fixed date in the culture's short date-and-time pattern.
            string size = string.Format("{0:n0} KB", 500L * 1024 * 1024);
            string date = new DateTime(1999, 9, 29).ToString("g");
            double measuredSize = Helper.PathShortener.MeasureString(Size, typeface, size);
            double measuredDate = Helper.PathShortener.MeasureString(Size, typeface, date);

            // Widths in proportion to the font size and the measured text, so the columns
            // scale with the font.
            ResultGrid.ColumnDefinitions[0].Width = new GridLength(Size.FontSize * 1.75, GridUnitType.Pixel);
            ResultGrid.ColumnDefinitions[1].Width = new GridLength(Size.FontSize * 1.75, GridUnitType.Pixel);
            ResultGrid.ColumnDefinitions[2].Width = new GridLength(Size.FontSize * 1.5, GridUnitType.Pixel);
            // Date column: measured width times 1.2 plus 30, e.g. 100 gives 150; the size column
            // below adds 15 to its measured width.
            ResultGrid.ColumnDefinitions[4].Width = new GridLength(measuredDate * 1.2 + 30, GridUnitType.Pixel);
            ResultGrid.ColumnDefinitions[5].Width = new GridLength(measuredSize + 15, GridUnitType.Pixel);
            ResultGrid.Margin = new Thickness(5,Size.FontSize/2,10, Size.FontSize/2);

            // The icon is taller when examples are shown: at font size 12 it is 36 without
            // examples and 42 with them.
            if(MaxExamples <= 0)
                DocumentIcon.Height = Size.FontSize * 3;
            else
                DocumentIcon.Height = Size.FontSize * 3.5;
        }

        protected int MaxExamples { get; set; } = 3;

        public void SetupResultGrid(Control referenceControl)
        {
          
            // Passes null for both arguments; the handler reads neither.
            Filename_SizeChanged(null, null);
        }

        /// <summary>
        /// Adds an optional bold prefix, then each block in order: Normal blocks as plain text, all
        /// other block types with a yellow background.
        /// </summary>
        public static TextBlock CreateHighlightedInlineText(IndexCommons.Models.TextBlock[] block, string prependBold = null)
        {
            TextBlock title = new TextBlock();
            if (prependBold != null)
            {
                title.Inlines.Add(new Run(prependBold) { FontWeight = FontWeights.Bold });
            }
            foreach (var part in block)
            {
                if (part.BlockType == IndexCommons.Models.TextBlockType.Normal)
                {
                    title.Inlines.Add(part.Text);
                }
                else
                {
                    title.Inlines.Add(new Run(part.Text) { Background = Brushes.Yellow });
                }
            }

            return title;
        }

        private void OpenFile(object sender, RoutedEventArgs e)
        {
            Helper.FileHelper.OpenFile(FullFilename);
        }
        private void OpenFolder(object sender, RoutedEventArgs e)
        {
            Helper.FileHelper.OpenFileFolder(FullFilename);
        }
    }
}
