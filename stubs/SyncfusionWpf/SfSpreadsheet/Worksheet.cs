// Stands in for the spreadsheet library's worksheet and range interfaces (IWorksheet, IRange, cell
// style) as the WPF spreadsheet control shows them: a sheet read with NPOI, cells addressed 1-based.
// Only the members the Excel viewer calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Color = System.Drawing.Color;

namespace Syncfusion.XlsIO
{
    public interface IStyle
    {
        /// <summary>Background colour of the cell; Color.Empty for none.</summary>
        Color Color { get; set; }
    }

    public interface IRange
    {
        int Row { get; }
        int Column { get; }
        int LastRow { get; }
        int LastColumn { get; }
        string DisplayText { get; }
        string HtmlString { get; set; }
        string AddressLocal { get; }
        IStyle CellStyle { get; }
        bool IsMerged { get; }
        IRange MergeArea { get; }
    }

    public interface IWorksheet
    {
        string Name { get; }
        int Index { get; }
        int TabIndex { get; }
        /// <summary>One range per used row / column (Length is the last used row / column).</summary>
        IRange[] Rows { get; }
        IRange[] Columns { get; }
        /// <summary>The cells that hold a value.</summary>
        IRange[] Cells { get; }
        IReadOnlyList<object> Shapes { get; }
        IRange this[int row, int column] { get; }
        IRange this[string address] { get; }
        void ImportArray(string[,] data, int firstRow, int firstColumn);
        void SetColumnWidthInPixels(int column, int width);
        void AutofitColumn(int column);
        int GetColumnWidthInPixels(int column);
        int GetRowHeightInPixels(int row);
    }
}

namespace Syncfusion.UI.Xaml.Spreadsheet
{
    using Syncfusion.XlsIO;

    /// <summary>A cell (or, for Rows/Columns/MergeArea, a block of cells).</summary>
    public sealed class CellRange : IRange, IStyle
    {
        private string html;

        internal CellRange(int row, int column, int lastRow, int lastColumn)
        {
            Row = row; Column = column; LastRow = lastRow; LastColumn = lastColumn;
        }

        public int Row { get; }
        public int Column { get; }
        public int LastRow { get; }
        public int LastColumn { get; }
        public string DisplayText { get; internal set; } = "";
        /// <summary>Rich text of the cell; the grid shows DisplayText.</summary>
        public string HtmlString { get => html ?? WebUtility.HtmlEncode(DisplayText); set => html = value; }
        public string AddressLocal => Sheet.Address(Row, Column) + (LastRow != Row || LastColumn != Column ? ":" + Sheet.Address(LastRow, LastColumn) : "");
        public IStyle CellStyle => this;
        public Color Color { get; set; }
        public bool IsMerged => MergeArea != null;
        public IRange MergeArea { get; internal set; }
        /// <summary>What the grid paints behind the cell.</summary>
        public Brush Background => Color.IsEmpty ? null : new SolidColorBrush(System.Windows.Media.Color.FromArgb(Color.A, Color.R, Color.G, Color.B));
    }

    /// <summary>A text box on a sheet (found by the viewer by this class name; rows/columns 1-based).</summary>
    public sealed class TextBoxShapeImpl
    {
        internal TextBoxShapeImpl(string text, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            Text = text; TopRow = topRow; LeftColumn = leftColumn; BottomRow = bottomRow; RightColumn = rightColumn;
        }

        public string Text { get; }
        public int TopRow { get; }
        public int LeftColumn { get; }
        public int BottomRow { get; }
        public int RightColumn { get; }
        public ShapeFill Fill { get; } = new ShapeFill();
    }

    public sealed class ShapeFill
    {
        /// <summary>Palette index of the fill colour.</summary>
        public int ForeColorIndex { get; set; }
    }

    internal sealed class Sheet : IWorksheet
    {
        private const int DefaultColumnWidth = 64, DefaultRowHeight = 20;
        private readonly Dictionary<(int, int), CellRange> cells = new();
        internal readonly Dictionary<int, int> ColumnWidths = new(), RowHeights = new();
        internal readonly List<object> ShapeList = new();
        private int lastRow, lastColumn;

        /// <summary>Raised when ImportArray changed the cells.</summary>
        internal event Action Changed;

        internal Sheet(string name, int index) { Name = name; Index = index; }

        public string Name { get; }
        public int Index { get; }
        public int TabIndex => Index;
        public IRange[] Rows => Enumerable.Range(1, lastRow).Select(r => (IRange)new CellRange(r, 1, r, Math.Max(1, lastColumn))).ToArray();
        public IRange[] Columns => Enumerable.Range(1, lastColumn).Select(c => (IRange)new CellRange(1, c, Math.Max(1, lastRow), c)).ToArray();
        public IRange[] Cells => cells.Values.Where(c => c.DisplayText.Length > 0).OrderBy(c => c.Row).ThenBy(c => c.Column).ToArray();
        public IReadOnlyList<object> Shapes => ShapeList;
        public IRange this[int row, int column] => At(row, column);
        /// <summary>
        /// Dollar signs are dropped and only the part before any colon is read, so "A1:C3" gives
        /// just the single cell A1 in this stub, unlike XlsIO, where a range address gives the
        /// whole block of cells.
        /// </summary>
        public IRange this[string address]
        {
            get
            {
                string a = address.Replace("$", "").Split(':')[0].ToUpperInvariant();
                int i = a.TakeWhile(char.IsLetter).Count(), column = 0;
                foreach (char ch in a[..i]) column = column * 26 + ch - 'A' + 1;
                return At(int.Parse(a[i..], CultureInfo.InvariantCulture), column);
            }
        }

        internal static string Address(int row, int column)
        {
            string name = "";
            for (int c = column; c > 0; c = (c - 1) / 26) name = (char)('A' + (c - 1) % 26) + name;
            return name + row;
        }

        internal int LastRow => lastRow;
        internal int LastColumn => lastColumn;

        /// <summary>The cell at row/column, without adding it when it does not exist (grid display).</summary>
        internal CellRange Peek(int row, int column) => cells.TryGetValue((row, column), out var c) ? c : null;

        internal CellRange At(int row, int column)
        {
            if (!cells.TryGetValue((row, column), out var c)) cells[(row, column)] = c = new CellRange(row, column, row, column);
            return c;
        }

        internal void Set(int row, int column, string text)
        {
            At(row, column).DisplayText = text ?? "";
            lastRow = Math.Max(lastRow, row);
            lastColumn = Math.Max(lastColumn, column);
        }

        public void ImportArray(string[,] data, int firstRow, int firstColumn)
        {
            for (int r = 0; r < data.GetLength(0); r++)
                for (int c = 0; c < data.GetLength(1); c++)
                    Set(firstRow + r, firstColumn + c, data[r, c]);
            Changed?.Invoke();
        }

        public void SetColumnWidthInPixels(int column, int width) => ColumnWidths[column] = width;

        /// <summary>Sets the column as wide as its widest text (Segoe UI 12) plus padding.</summary>
        public void AutofitColumn(int column)
        {
            var typeface = new Typeface("Segoe UI");
            double width = cells.Values.Where(c => c.Column == column && c.DisplayText.Length > 0)
                .Select(c => new FormattedText(c.DisplayText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, Brushes.Black, 1.0).Width)
                .DefaultIfEmpty(DefaultColumnWidth - 10).Max();
            ColumnWidths[column] = (int)Math.Ceiling(width) + 10;
        }

        public int GetColumnWidthInPixels(int column) => ColumnWidths.TryGetValue(column, out int w) ? w : DefaultColumnWidth;
        public int GetRowHeightInPixels(int row) => RowHeights.TryGetValue(row, out int h) ? h : DefaultRowHeight;

        /// <summary>Reads every sheet of a workbook file; what NPOI cannot open is converted to .xlsx by LibreOffice first.</summary>
        internal static List<Sheet> Load(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] data = ms.ToArray();
            NPOI.SS.UserModel.IWorkbook book;
            try { book = WorkbookFactory.Create(new MemoryStream(data)); }
            catch (Exception) { book = WorkbookFactory.Create(new MemoryStream(ConvertToXlsx(data))); }
            var formatter = new DataFormatter();
            var evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            var sheets = new List<Sheet>();
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                ISheet s = book.GetSheetAt(i);
                var sheet = new Sheet(s.SheetName, i);
                for (int r = Math.Max(0, s.FirstRowNum); r <= s.LastRowNum; r++)
                {
                    IRow row = s.GetRow(r);
                    if (row == null) continue;
                    if (row.Height != s.DefaultRowHeight) sheet.RowHeights[r + 1] = (int)Math.Round(row.HeightInPoints * 96 / 72);
                    foreach (ICell cell in row.Cells)
                    {
                        string text;
                        try { text = formatter.FormatCellValue(cell, evaluator); }
                        catch (Exception) { text = cell.ToString(); }
                        sheet.Set(r + 1, cell.ColumnIndex + 1, text);
                    }
                }
                for (int c = 1; c <= sheet.lastColumn; c++) sheet.ColumnWidths[c] = (int)Math.Round(s.GetColumnWidthInPixels(c - 1));
                for (int m = 0; m < s.NumMergedRegions; m++)
                {
                    var a = s.GetMergedRegion(m);
                    var area = new CellRange(a.FirstRow + 1, a.FirstColumn + 1, a.LastRow + 1, a.LastColumn + 1);
                    for (int r = a.FirstRow; r <= a.LastRow; r++)
                        for (int c = a.FirstColumn; c <= a.LastColumn; c++)
                            sheet.At(r + 1, c + 1).MergeArea = area;
                }
                if (s is XSSFSheet xs && xs.GetDrawingPatriarch() is XSSFDrawing drawing)
                {
                    foreach (var shape in drawing.GetShapes())
                        if (shape is XSSFSimpleShape simple && !string.IsNullOrEmpty(simple.Text) && simple.GetAnchor() is XSSFClientAnchor xa)
                            sheet.ShapeList.Add(new TextBoxShapeImpl(simple.Text, xa.Row1 + 1, xa.Col1 + 1, xa.Row2 + 1, xa.Col2 + 1));
                }
                else if (s is HSSFSheet hs && hs.DrawingPatriarch is HSSFPatriarch patriarch)
                {
                    foreach (var shape in patriarch.Children)
                        if (shape is HSSFTextbox box && box.Anchor is HSSFClientAnchor ha)
                            sheet.ShapeList.Add(new TextBoxShapeImpl(box.String?.String, ha.Row1 + 1, ha.Col1 + 1, ha.Row2 + 1, ha.Col2 + 1));
                }
                sheets.Add(sheet);
            }
            book.Close();
            return sheets;
        }

        /// <summary>Converts a workbook NPOI can't read (.xlsb, .ods, old binary) to .xlsx with LibreOffice (soffice --headless).</summary>
        private static byte[] ConvertToXlsx(byte[] data) =>
            Syncfusion.Office.LibreOffice.Convert(data, data.Length > 1 && data[0] == 'P' && data[1] == 'K' ? ".xlsb" : ".xls", "xlsx");
    }
}
