// Stands in for the suite's document-property readers: reads the built-in and custom properties of
// Office Open XML packages (DocumentFormat.OpenXml) and of binary Office files (NPOI's HPSF).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.DocIO;

namespace Syncfusion.Office
{
    internal sealed class CustomProperty : Syncfusion.CompoundFile.XlsIO.IDocumentProperty
    {
        public string Name { get; init; }
        public PropertyValueType ValueType { get; init; }
        public object Value { get; init; }
        public string Text => ValueType == PropertyValueType.Text ? Value as string : null;
    }

    internal sealed class DocumentInfo
    {
        public string Title, ApplicationName, Template, Subject, Company, Author, Keywords;
        public DateTime Created;
        public List<CustomProperty> Custom = new List<CustomProperty>();

        internal static DocumentInfo From(OpenXmlPackage package)
        {
            var p = package.PackageProperties;
            var info = new DocumentInfo { Title = p.Title, Subject = p.Subject, Author = p.Creator, Keywords = p.Keywords, Created = p.Created ?? default };
            var extended = package.GetPartsOfType<ExtendedFilePropertiesPart>().FirstOrDefault()?.Properties;
            info.ApplicationName = extended?.Application?.Text;
            info.Template = extended?.Template?.Text;
            info.Company = extended?.Company?.Text;
            var custom = package.GetPartsOfType<CustomFilePropertiesPart>().FirstOrDefault()?.Properties;
            foreach (var prop in custom?.Elements<CustomDocumentProperty>() ?? Enumerable.Empty<CustomDocumentProperty>())
            {
                var value = prop.FirstChild;
                if (prop.Name?.Value == null || value == null) continue;
                string text = value.InnerText;
                (PropertyValueType type, object v) = value.LocalName switch
                {
                    "lpwstr" or "lpstr" or "bstr" => (PropertyValueType.Text, (object)text),
                    "bool" => (PropertyValueType.Boolean, text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase)),
                    "filetime" or "date" => (PropertyValueType.Date, DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : text),
                    "i1" or "i2" or "i4" or "i8" or "int" or "ui1" or "ui2" or "ui4" or "ui8" or "uint" => (PropertyValueType.Int, long.TryParse(text, out var l) ? l : text),
                    "r4" or "r8" or "decimal" => (PropertyValueType.Double, double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : text),
                    _ => (PropertyValueType.Other, text),
                };
                info.Custom.Add(new CustomProperty { Name = prop.Name.Value, ValueType = type, Value = v });
            }
            return info;
        }

        internal static DocumentInfo From(NPOI.HPSF.SummaryInformation summary, NPOI.HPSF.DocumentSummaryInformation documentSummary)
        {
            var info = new DocumentInfo
            {
                Title = summary?.Title, Subject = summary?.Subject, Author = summary?.Author, Keywords = summary?.Keywords,
                Template = summary?.Template, ApplicationName = summary?.ApplicationName, Created = summary?.CreateDateTime ?? default,
                Company = documentSummary?.Company,
            };
            var custom = documentSummary?.CustomProperties;
            if (custom != null)
                foreach (string name in custom.NameSet())
                {
                    var v = custom[name];
                    var type = v switch { string => PropertyValueType.Text, bool => PropertyValueType.Boolean, DateTime => PropertyValueType.Date, int or long => PropertyValueType.Int, double or float => PropertyValueType.Double, _ => PropertyValueType.Other };
                    info.Custom.Add(new CustomProperty { Name = name, ValueType = type, Value = v });
                }
            return info;
        }
    }

    /// <summary>The built-in properties as the word, spreadsheet and presentation stand-ins give them
    /// (the word document names the creation date CreateDate).</summary>
    public class BuiltInDocumentProperties
    {
        internal BuiltInDocumentProperties(DocumentInfo i)
        {
            Title = i.Title; ApplicationName = i.ApplicationName; Template = i.Template; Subject = i.Subject;
            Company = i.Company; Author = i.Author; Keywords = i.Keywords; CreationDate = i.Created;
        }
        public string Title { get; }
        public string ApplicationName { get; }
        public string Template { get; }
        public string Subject { get; }
        public string Company { get; }
        public string Author { get; }
        public string Keywords { get; }
        public DateTime CreationDate { get; }
        public DateTime CreateDate => CreationDate;
    }
}

namespace Syncfusion.CompoundFile.XlsIO
{
    public interface IDocumentProperty
    {
        string Name { get; }
        string Text { get; }
    }
}
