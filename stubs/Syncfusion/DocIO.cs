// Stands in for the suite's word-processing library (DocIO): opens .docx-family files with
// DocumentFormat.OpenXml; .doc, .rtf, .dot, HTML, text and anything OpenXml cannot open are first
// converted to .docx by LibreOffice. Only the members the parsers call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.Office;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType { Doc, Docx, Rtf, Html, Txt, WordML, Dotx, Docm, Dotm }

    public enum PropertyValueType { Text, Boolean, Date, Int, Double, Other }
}

namespace Syncfusion.DocIO.DLS
{
    public enum RevisionColor { ByAuthor, Black }

    public enum CommentDisplayMode { ShowInBalloons, ShowInAnnotations, Hide }

    public class RevisionOptions
    {
        public RevisionColor CommentColor { get; set; }
        public CommentDisplayMode CommentDisplayMode { get; set; } = CommentDisplayMode.Hide;
    }

    public class DocumentProperty
    {
        internal DocumentProperty(CustomProperty p) { Name = p.Name; Value = p.Value; ValueType = p.ValueType; }
        public string Name { get; }
        public object Value { get; }
        public PropertyValueType ValueType { get; }
    }

    public class WordDocument : IDisposable
    {
        private static readonly Dictionary<FormatType, string> Extensions = new Dictionary<FormatType, string>
        {
            { FormatType.Doc, ".doc" }, { FormatType.Docx, ".docx" }, { FormatType.Rtf, ".rtf" }, { FormatType.Html, ".html" },
            { FormatType.Txt, ".txt" }, { FormatType.WordML, ".xml" }, { FormatType.Dotx, ".dotx" }, { FormatType.Docm, ".docm" }, { FormatType.Dotm, ".dotm" },
        };

        private readonly string text;

        /// <summary>The document as .docx bytes (what the renderer hands to LibreOffice).</summary>
        internal byte[] Docx { get; }

        public WordDocument(Stream stream, FormatType type)
        {
            var data = LibreOffice.ReadAll(stream);
            WordprocessingDocument doc = null;
            if (type is FormatType.Docx or FormatType.Dotx or FormatType.Docm or FormatType.Dotm)
            {
                try { doc = WordprocessingDocument.Open(new MemoryStream(data), false); Docx = data; }
                catch (Exception) { doc = null; }
            }
            if (doc == null)
            {
                Docx = LibreOffice.Convert(data, Extensions[type], "docx");
                doc = WordprocessingDocument.Open(new MemoryStream(Docx), false);
            }
            using (doc)
            {
                var body = doc.MainDocumentPart?.Document?.Body;
                text = body == null ? "" : string.Join("\r\n", body.Descendants<W.Paragraph>().Select(p => string.Concat(p.Descendants<W.Text>().Select(t => t.Text))));
                Comments = doc.MainDocumentPart?.WordprocessingCommentsPart?.Comments?.Elements<W.Comment>()
                    .Select(c => string.Join("\r\n", c.Descendants<W.Paragraph>().Select(p => p.InnerText))).ToList() ?? new List<string>();
                var info = DocumentInfo.From(doc);
                CustomDocumentProperties = info.Custom.Select(p => new DocumentProperty(p)).ToList();
                BuiltinDocumentProperties = new BuiltInDocumentProperties(info);
            }
        }

        public RevisionOptions RevisionOptions { get; } = new RevisionOptions();
        /// <summary>The text of each comment.</summary>
        public IReadOnlyList<string> Comments { get; }
        public IReadOnlyList<DocumentProperty> CustomDocumentProperties { get; }
        public BuiltInDocumentProperties BuiltinDocumentProperties { get; }

        public string GetText() => text;

        /// <summary>
        /// Close does nothing in this stub, unlike DocIO's Close, which releases the document's
        /// resources. Here the OpenXml package is already disposed when the constructor ends, and
        /// the text, comments and properties stay readable after Close.
        /// </summary>
        public void Close() { }

        public void Dispose() => Close();
    }
}
