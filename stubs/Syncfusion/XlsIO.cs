// Stands in for the suite's spreadsheet library (XlsIO): workbooks are read with NPOI (.xls, .xlsx,
// .xlsm, .xltx, ...); what NPOI cannot open (.xlsb, old binary files) is first converted to .xlsx by
// LibreOffice. Properties of Office Open XML workbooks come from DocumentFormat.OpenXml. Only the
// members the parsers call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Syncfusion.CompoundFile.XlsIO;
using Syncfusion.Office;
using Syncfusion.XlsIO.Implementation.Shapes;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013, Excel2016 }

    public enum ExcelPageOrientation { Portrait, Landscape }

    public class ExcelEngine : IDisposable
    {
        public ExcelApplication Excel { get; } = new ExcelApplication();
        /// <summary>
        /// Dispose does nothing in this stub, unlike XlsIO's ExcelEngine, which releases its
        /// resources when disposed; each workbook opened here is closed only by its own Close.
        /// </summary>
        public void Dispose() { }
    }

    public class ExcelApplication
    {
        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2016;
        public bool UseFastRecordParsing { get; set; }
        public ExcelWorkbooks Workbooks { get; } = new ExcelWorkbooks();
    }

    public class ExcelWorkbooks
    {
        public IWorkbook Open(Stream stream)
        {
            var data = LibreOffice.ReadAll(stream);
            NPOI.SS.UserModel.IWorkbook book;
            try { book = WorkbookFactory.Create(new MemoryStream(data)); }
            catch (Exception)
            {
                data = LibreOffice.Convert(data, data.Length > 1 && data[0] == 'P' && data[1] == 'K' ? ".xlsb" : ".xls", "xlsx");
                book = WorkbookFactory.Create(new MemoryStream(data));
            }
            DocumentInfo info;
            if (book is HSSFWorkbook hssf)
                info = DocumentInfo.From(hssf.SummaryInformation, hssf.DocumentSummaryInformation);
            else
                using (var doc = SpreadsheetDocument.Open(new MemoryStream(data), false))
                    info = DocumentInfo.From(doc);
            return new Workbook(book, info);
        }
    }

    public interface IWorkbook
    {
        IReadOnlyList<Worksheet> Worksheets { get; }
        IReadOnlyList<IDocumentProperty> CustomDocumentProperties { get; }
        BuiltInDocumentProperties BuiltInDocumentProperties { get; }
        void Close();
    }

    internal sealed class Workbook : IWorkbook
    {
        private readonly NPOI.SS.UserModel.IWorkbook book;

        internal Workbook(NPOI.SS.UserModel.IWorkbook book, DocumentInfo info)
        {
            this.book = book;
            var formatter = new DataFormatter();
            var evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            Worksheets = Enumerable.Range(0, book.NumberOfSheets).Select(i => new Worksheet(book.GetSheetAt(i), formatter, evaluator)).ToList();
            CustomDocumentProperties = info.Custom;
            BuiltInDocumentProperties = new BuiltInDocumentProperties(info);
        }

        public IReadOnlyList<Worksheet> Worksheets { get; }
        public IReadOnlyList<IDocumentProperty> CustomDocumentProperties { get; }
        public BuiltInDocumentProperties BuiltInDocumentProperties { get; }
        public void Close() => book.Close();
    }

    public class PageSetup
    {
        public ExcelPageOrientation Orientation { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
    }

    public class Range
    {
        internal Range(string text) => DisplayText = text;
        /// <summary>The cell value as the sheet shows it (number formats applied, formulas evaluated).</summary>
        public string DisplayText { get; }
    }

    public class Worksheet
    {
        internal Worksheet(ISheet sheet, DataFormatter formatter, IFormulaEvaluator evaluator)
        {
            Cells = Enumerable.Range(sheet.FirstRowNum, Math.Max(0, sheet.LastRowNum - sheet.FirstRowNum + 1))
                .Select(sheet.GetRow).Where(r => r != null).SelectMany(r => r.Cells)
                .Select(c => new Range(Format(c, formatter, evaluator))).ToList();
            var shapes = new List<object>();
            void Add(IEnumerable<object> children)
            {
                foreach (var s in children)
                {
                    if (s is HSSFTextbox hb) shapes.Add(new TextBoxShapeImpl(hb.String?.String));
                    else if (s is XSSFSimpleShape xs && !string.IsNullOrEmpty(xs.Text)) shapes.Add(new TextBoxShapeImpl(xs.Text));
                    else if (s is HSSFShapeGroup hg) Add(hg.Children);
                    else shapes.Add(s);
                }
            }
            if (sheet is HSSFSheet hs && hs.DrawingPatriarch is HSSFPatriarch hp) Add(hp.Children);
            else if (sheet is XSSFSheet xsh && xsh.GetDrawingPatriarch() is XSSFDrawing xd) Add(xd.GetShapes());
            Shapes = shapes;
        }

        private static string Format(ICell cell, DataFormatter formatter, IFormulaEvaluator evaluator)
        {
            try { return formatter.FormatCellValue(cell, evaluator); }
            catch (Exception)
            {
                return cell.CachedFormulaResultType switch
                {
                    CellType.Numeric => cell.NumericCellValue.ToString(),
                    CellType.Boolean => cell.BooleanCellValue.ToString().ToUpperInvariant(),
                    CellType.String => cell.StringCellValue,
                    _ => "",
                };
            }
        }

        /// <summary>
        /// A new PageSetup with default values (portrait orientation, zero margins) that is never
        /// read from the sheet, whereas XlsIO's PageSetup reflects the sheet's own page settings;
        /// values set here change nothing else.
        /// </summary>
        public PageSetup PageSetup { get; } = new PageSetup();
        public IReadOnlyList<Range> Cells { get; }
        /// <summary>
        /// Text boxes become TextBoxShapeImpl, which carries only its text, and every other shape
        /// stays the NPOI object itself, whereas XlsIO's Shapes holds its own shape types.
        /// </summary>
        public IReadOnlyList<object> Shapes { get; }
    }
}

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>A text box of a sheet; the parser finds it by this class name and reads Text.</summary>
    public class TextBoxShapeImpl
    {
        internal TextBoxShapeImpl(string text) => Text = text;
        public string Text { get; }
    }
}
