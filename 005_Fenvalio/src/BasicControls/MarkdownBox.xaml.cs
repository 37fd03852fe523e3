/*
 * A read-only viewer that renders Markdown into a WPF FlowDocument, sizes its text to match a host
 * control, and copies either the selection or the whole document to the clipboard. SetData assigns
 * Viewer.Document first because SetFontSize and the line-height check both work on that document.
 * Font scaling touches only the inline runs of top-level Paragraph blocks. Clipboard copies go
 * through ClipboardHelper, which is handed the CopyToClipboardComplete handlers.
 */
using Fenvalio.Helper;
using Markdig;
using Markdig.Wpf;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Path = System.IO.Path;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaktionslogik für MarkDownBox.xaml
    /// </summary>
    public partial class MarkDownBox
    {

        /// <summary>
        /// Maps the bare clr-namespace:Markdig.Wpf XAML namespace to the same namespace qualified
        /// with the full name of the assembly that holds Markdig.Wpf.Styles. Any other namespace
        /// falls through to the default lookup.
        /// </summary>
        class MyXamlSchemaContext : System.Xaml.XamlSchemaContext
        {
            public override bool TryGetCompatibleXamlNamespace(string xamlNamespace, out string compatibleNamespace)
            {
                // return true if xamlNamespace is handled by this class
                if (xamlNamespace == "clr-namespace:Markdig.Wpf")
                {
                    compatibleNamespace = "clr-namespace:Markdig.Wpf;assembly=" + Assembly.GetAssembly(typeof(Markdig.Wpf.Styles)).FullName;
                    return true;
                }

                return base.TryGetCompatibleXamlNamespace(xamlNamespace, out compatibleNamespace);
            }
        }

        public Brush? BackgroundColor { get; set; } = System.Windows.Media.Brushes.Transparent;

        public MarkDownBox()
        {
            InitializeComponent();

            this.DataContext = this;

        }

        public void SetData(string markdown, Control control, double defaultBoxSize)
        {
            FlowDocument flowDoc = Markdig.Wpf.Markdown.ToFlowDocument(
                markdown);
            
            Viewer.Document = flowDoc;

            this.SetFontSize(control, defaultBoxSize);

            ValidateLineHeight(flowDoc);
        }

        /// <summary>
        /// The line height becomes 1.5 times the control's font size, so 12 gives 18. Each
        /// paragraph inline is then multiplied by the control's size divided by the smallest inline
        /// size. The smallest text thus ends at exactly the control's size, and larger headings
        /// keep their proportions: with 12 and a smallest size of 16 the factor is 0.75, and a 24
        /// heading becomes 18.
        /// </summary>
        public void SetFontSize(Control control, double boxSize) {
            
            var boxFontSize = control.FontSize;
            Viewer.Document.LineHeight = boxFontSize * 1.5;
            double smallestFontSize = GetSmallestFontSize(Viewer.Document);
            ScaleMarkdownText(Viewer.Document, boxFontSize / smallestFontSize, control.FontFamily);

            this.CopySelectionViewBox.Height = boxSize;
            this.CopySelectionViewBox.Width = boxSize;
        }
        private static void ScaleMarkdownText(FlowDocument document, double scaleFactor, FontFamily family)
        {

            foreach (var block in document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    foreach (var inline in paragraph.Inlines)
                    {
                        inline.FontSize *= scaleFactor;
                        inline.FontFamily = family;
                    }
                }
            }
        }

        private static double GetSmallestFontSize(FlowDocument document)
        {
            // Starts at 128. A document with no paragraph inlines, or whose inlines are all
            // larger, reports 128, and the scale factor is then based on that.
            double minFontSize = 128;

            foreach (Block block in document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    foreach (Inline inline in paragraph.Inlines)
                    {
                        if (inline.FontSize < minFontSize)
                            minFontSize = inline.FontSize;
                    }
                }
            }

            return minFontSize;
        }

        /// <summary>
        /// Blocks whose line height is zero, negative or NaN receive the document line height that
        /// SetFontSize set.
        /// </summary>
        private static void ValidateLineHeight(FlowDocument document)
        {
            foreach (Block block in document.Blocks)
            {
                if (block.LineHeight != double.NaN &&
                    (block.LineHeight <= 0 || double.IsNaN(block.LineHeight)))
                {
                    block.LineHeight = document.LineHeight;
                    Console.WriteLine($"Invalid LineHeight value: {block.LineHeight} in Paragraph");
                }
                if (block is Paragraph paragraph)
                {
                    var paragraph2 = block as Paragraph;
                    if (paragraph2.Inlines != null)
                    {
                        foreach (Inline inline in paragraph2.Inlines)
                        {
                        }
                    }
                }
            }
        }

        private static MarkdownPipeline BuildPipeline()
        {
            return new MarkdownPipelineBuilder().UseSupportedExtensions().Build();
        }

        public event ClipboardHelper.CopyToClipboardCompleteEventHandler CopyToClipboardComplete;

        /// <summary>
        /// True only when the viewer holds a document, its selection is not empty, and the viewer
        /// itself has focus.
        /// </summary>
        public bool HasSelection()
        {
            if (Viewer.Document != null)
            {
                TextSelection textSelection = Viewer.Selection;
                return !textSelection.IsEmpty && Viewer.IsFocused;
            }
            else return false;
        }

        /// <summary>
        /// Wrapper for different types of viewer/clipboard
        /// </summary>
        public void CopySelectedTextToClipboard()
        {
            if (Viewer.Document != null)
            {
                TextSelection textSelection = Viewer.Selection;
                if (!textSelection.IsEmpty)
                {
                    TextRange textRange = new TextRange(textSelection.Start, textSelection.End);
                    ClipboardHelper.CopyRangeToClipboard(textRange, this.CopyToClipboardComplete);
                }
            }
        }

        /// <summary>
        /// Copies the full document text from start to end, whatever is selected.
        /// </summary>
        private void CopyTextToClipboard(object sender, RoutedEventArgs e)
        {
            if (Viewer.Document != null)
            {
                TextRange range = new TextRange(Viewer.Document.ContentStart, Viewer.Document.ContentEnd);
                ClipboardHelper.CopyRangeToClipboard(range, this.CopyToClipboardComplete);
            }
        }

    }
}
