using HtmlAgilityPack;

namespace IndexCommons.Utils
{
    /// <summary>
    /// An HTML page with its visible text. Offsets given to AddColoring count characters of
    /// InnerText, which is the text the index holds for the page.
    /// </summary>
    public class HtmlPage
    {
        public HtmlDocument HtmlDocument { get; private set; }

        public HtmlPage(string html)
        {
            HtmlDocument = new HtmlDocument();
            HtmlDocument.LoadHtml(html ?? "");
        }

        private HtmlNode Root => HtmlDocument.DocumentNode.SelectSingleNode("//body") ?? HtmlDocument.DocumentNode;

        private List<TextNode> GetTextNodes()
        {
            var result = new List<TextNode>();
            int pos = 0;
            foreach (var node in Root.Descendants().Where(x => x.NodeType == HtmlNodeType.Text))
            {
                if (node.Ancestors().Any(x => x.Name == "script" || x.Name == "style")) continue;
                var text = HtmlEntity.DeEntitize(node.InnerText);
                result.Add(new TextNode(node, text, false, false) { StartPos = pos, EndPos = pos + text.Length });
                pos += text.Length;
            }
            return result;
        }

        public string InnerText => string.Concat(GetTextNodes().Select(x => x.Text));

        /// <summary>
        /// Wraps the characters start..start+length of InnerText in spans; a hit that crosses
        /// elements gets one span per text node, only the first with the id.
        /// </summary>
        public void AddColoring(int start, int length, string color, string cssClass, string id)
        {
            int end = start + length;
            bool first = true;
            foreach (var textNode in GetTextNodes().Where(x => x.EndPos > start && x.StartPos < end))
            {
                int from = Math.Max(start, textNode.StartPos) - textNode.StartPos;
                int to = Math.Min(end, textNode.EndPos) - textNode.StartPos;
                var parent = textNode.Node.ParentNode;
                var span = HtmlDocument.CreateElement("span");
                span.SetAttributeValue("class", cssClass);
                span.SetAttributeValue("style", "background-color:" + color);
                if (first) span.SetAttributeValue("id", id);
                first = false;
                span.AppendChild(HtmlDocument.CreateTextNode(HtmlEntity.Entitize(textNode.Text.Substring(from, to - from))));
                parent.InsertBefore(HtmlDocument.CreateTextNode(HtmlEntity.Entitize(textNode.Text.Substring(0, from))), textNode.Node);
                parent.InsertBefore(span, textNode.Node);
                parent.InsertBefore(HtmlDocument.CreateTextNode(HtmlEntity.Entitize(textNode.Text.Substring(to))), textNode.Node);
                parent.RemoveChild(textNode.Node);
            }
        }

        /// <summary>
        /// Splits the page at each mbp:pagebreak; each part keeps the head and lists the anchors it holds.
        /// </summary>
        public IEnumerable<(string html, HashSet<string> anchors)> SplitPage()
        {
            string head = HtmlDocument.DocumentNode.SelectSingleNode("//head")?.OuterHtml ?? "";
            var parts = new List<List<HtmlNode>> { new List<HtmlNode>() };
            foreach (var node in Root.ChildNodes)
            {
                if (node.Name == "mbp:pagebreak" || node.Descendants().Any(x => x.Name == "mbp:pagebreak") && node.ChildNodes.All(x => x.Name == "mbp:pagebreak" || string.IsNullOrWhiteSpace(x.InnerText)))
                {
                    parts.Add(new List<HtmlNode>());
                    continue;
                }
                parts[^1].Add(node);
            }
            foreach (var part in parts.Where(x => x.Any(n => !string.IsNullOrWhiteSpace(n.InnerText))))
            {
                var anchors = new HashSet<string>(part.SelectMany(n => n.DescendantsAndSelf())
                    .Select(n => n.GetAttributeValue("id", null) ?? (n.Name == "a" ? n.GetAttributeValue("name", null) : null))
                    .Where(x => x != null));
                yield return ("<html>" + head + "<body>" + string.Concat(part.Select(n => n.OuterHtml)) + "</body></html>", anchors);
            }
        }

        /// <summary>
        /// Removes the mbp: tags that Kindle conversions leave, keeping what they enclose.
        /// </summary>
        public void RemoveMBPTags()
        {
            foreach (var node in HtmlDocument.DocumentNode.Descendants().Where(x => x.Name.StartsWith("mbp:")).Reverse().ToList())
            {
                foreach (var child in node.ChildNodes.ToList())
                    node.ParentNode.InsertBefore(child, node);
                node.Remove();
            }
        }

        /// <summary>
        /// Points links to anchors on other pages at the page that holds them.
        /// </summary>
        public void CorrectAnchors(HtmlNode body, Dictionary<string, string> anchors)
        {
            foreach (var link in body.Descendants("a"))
            {
                var href = link.GetAttributeValue("href", "");
                var anchor = href.Contains('#') ? href.Substring(href.IndexOf('#') + 1) : null;
                if (anchor != null && anchors.TryGetValue(anchor, out var page))
                    link.SetAttributeValue("href", page + "#" + anchor);
            }
        }

        public override string ToString() => HtmlDocument.DocumentNode.OuterHtml;
    }
}
