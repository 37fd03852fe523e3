/*
 * Marks search hits inside HTML by passing each hit's character range to HtmlPage.AddColoring and
 * returning the page's re-rendered text; TextNode holds an HTML node with its text, span flags and
 * position range.
 */
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Search.Highlight;
using static IndexCommons.Lucene.LuceneSearcher;

namespace IndexCommons.Utils
{
    // Highlights the search results directly in the html
    
    public static class HtmlHighlighter
    {
        /// <summary>
        /// Each result colors End minus Start characters from Start: Start 10 and End 15 give 5
        /// characters with "abc10" as last argument, so two results with the same Start share that
        /// value.
        /// </summary>
        public static string MarkSearchResults(string html, PageAndOffsetInformation[] results, string color, string classname)
        {
            var page = new HtmlPage(html);
            foreach(var one in results)
            {
                page.AddColoring(one.Start, one.End - one.Start, color, classname, "abc" + one.Start);                
            }            
            return page.ToString();
        }
        
        /// <summary>
        /// Collects non-overlapping match positions, resuming after each hit: "aaaa" with term "aa"
        /// yields [0, 2], not [0, 1, 2].
        /// </summary>
        private static int[] AllOccurances(string text, string term)
        {
            int offset = 0;
            List<int> allPos = new();
            int indOf;
            while ((indOf = text.IndexOf(term, offset)) >= 0)
            {
                allPos.Add(indOf);
                offset = indOf + term.Length;
            }
            return allPos.ToArray();
        }
        
    }

    class HtmlProcessor
    {
    }

    public class TextNode
    {
        public HtmlAgilityPack.HtmlNode Node { get; private set; }
        public string Text { get; private set; }
        public bool LeftSpan { get; set; }
        public bool RightSpan { get; set; }
        public int StartPos { get; set; }
        public int EndPos { get; set; }
        /// <summary>
        /// StartPos and EndPos are not set here and stay 0 until assigned.
        /// </summary>
        public TextNode(HtmlAgilityPack.HtmlNode node, string text, bool leftSpan, bool rightSpan)
        {
            this.Node = node;
            this.Text = text;
            this.LeftSpan = leftSpan;
            this.RightSpan = rightSpan;
        }
    }
}
