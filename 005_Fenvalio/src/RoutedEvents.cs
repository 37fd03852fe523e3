/*
 * Routed event argument types, each carrying a read-only payload set in its constructor: changed
 * text, a page number, a document number, or summary text with images.
 */
using System.Windows;

namespace Fenvalio
{
    public class TextModifiedEventArgs : RoutedEventArgs
    {
        public string Text { get; private set; }

        public TextModifiedEventArgs(string changedText) : base()
        {
            Text = changedText;
        }
    }

    public class PageNumberEventArgs : RoutedEventArgs
    {
        public int PageNumber { get; private set; }

        public PageNumberEventArgs(int page) : base()
        {
            PageNumber = page;
        }

    }

    public class SimilarityEventArgs : RoutedEventArgs
    {
        public int DocNum { get; private set; }

        public SimilarityEventArgs(int docNum) : base()
        {
            DocNum = docNum;
        }

    }

    public class SummaryChatEventArgs : RoutedEventArgs
    {
        public string Text { get; private set; }

        /// <summary>
        /// One byte array per image; the constructor keeps the reference it is given, so the arrays
        /// are not copied.
        /// </summary>
        public byte[][] Images { get; private set; }

        public SummaryChatEventArgs(string text, byte[][] images) : base()
        {
            Text = text;
            Images = images;
        }

    }

}
