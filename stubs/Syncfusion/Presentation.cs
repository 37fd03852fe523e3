// Stands in for the suite's presentation library: opens .pptx-family files with
// DocumentFormat.OpenXml for their properties; what OpenXml cannot open is first converted to .pptx
// by LibreOffice. Only the members the parsers call are here.
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.CompoundFile.XlsIO;
using Syncfusion.Office;

namespace Syncfusion.Presentation
{
    public interface IPresentation
    {
        IReadOnlyList<IDocumentProperty> CustomDocumentProperties { get; }
        BuiltInDocumentProperties BuiltInDocumentProperties { get; }
        void Close();
    }

    internal sealed class PresentationFile : IPresentation
    {
        internal byte[] Pptx;
        public IReadOnlyList<IDocumentProperty> CustomDocumentProperties { get; init; }
        public BuiltInDocumentProperties BuiltInDocumentProperties { get; init; }
        public void Close() => Pptx = null;
    }

    public static class Presentation
    {
        public static IPresentation Open(Stream stream)
        {
            var data = LibreOffice.ReadAll(stream);
            PresentationDocument doc;
            try { doc = PresentationDocument.Open(new MemoryStream(data), false); }
            catch (Exception)
            {
                data = LibreOffice.Convert(data, data.Length > 1 && data[0] == 'P' && data[1] == 'K' ? ".pptx" : ".ppt", "pptx");
                doc = PresentationDocument.Open(new MemoryStream(data), false);
            }
            using (doc)
            {
                var info = DocumentInfo.From(doc);
                return new PresentationFile { Pptx = data, CustomDocumentProperties = info.Custom, BuiltInDocumentProperties = new BuiltInDocumentProperties(info) };
            }
        }
    }
}
