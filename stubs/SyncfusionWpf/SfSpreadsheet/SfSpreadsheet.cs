// Stands in for the suite's WPF spreadsheet control (SfSpreadsheet) with its grid, scroll axes and
// range types: a TabControl (sheet tabs at the bottom) holding one read-only DataGrid per sheet;
// a cell's style colour is painted as its background. Only the members the Excel viewer calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Syncfusion.UI.Xaml.CellGrid;
using Syncfusion.UI.Xaml.Grid.ScrollAxis;
using Syncfusion.XlsIO;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Spreadsheet")]

namespace Syncfusion.UI.Xaml.Spreadsheet
{
    public class WorkbookLoadedEventArgs : EventArgs
    {
    }

    public class SpreadsheetWorkbook
    {
        private readonly SfSpreadsheet owner;

        internal SpreadsheetWorkbook(SfSpreadsheet owner, IEnumerable<IWorksheet> sheets)
        {
            this.owner = owner;
            Worksheets = sheets.ToList();
        }

        public IReadOnlyList<IWorksheet> Worksheets { get; }
        public IWorksheet ActiveSheet => owner.ActiveSheet;
    }

    public class SfSpreadsheet : TabControl
    {
        public SfSpreadsheet()
        {
            TabStripPlacement = Dock.Bottom;
            Show(Array.Empty<Sheet>());
        }

        /// <summary>Raised (on the dispatcher, after Open returned) when an opened workbook is shown.</summary>
        public event EventHandler<WorkbookLoadedEventArgs> WorkbookLoaded;

        public SpreadsheetWorkbook Workbook { get; private set; }
        /// <summary>The grid of each sheet, by sheet name.</summary>
        public Dictionary<string, SpreadsheetGrid> GridCollection { get; } = new();
        public SpreadsheetGrid ActiveGrid => (SelectedItem as TabItem)?.Content as SpreadsheetGrid;
        public IWorksheet ActiveSheet => ActiveGrid?.Worksheet;
        /// <summary>This control shows no dialogs; kept for callers that switch them off.</summary>
        public bool DisplayAlerts { get; set; } = true;

        public void Open(Stream stream)
        {
            Show(Sheet.Load(stream));
            Dispatcher.BeginInvoke(() => WorkbookLoaded?.Invoke(this, new WorkbookLoadedEventArgs()), DispatcherPriority.Background);
        }

        /// <summary>A new workbook of empty sheets (Sheet1, Sheet2, ...).</summary>
        public void Create(int sheetCount) => Show(Enumerable.Range(0, sheetCount).Select(i => new Sheet("Sheet" + (i + 1), i)).ToList());

        private void Show(IReadOnlyList<Sheet> sheets)
        {
            Workbook = new SpreadsheetWorkbook(this, sheets);
            GridCollection.Clear();
            Items.Clear();
            foreach (var sheet in sheets)
            {
                var grid = new SpreadsheetGrid(sheet);
                GridCollection[sheet.Name] = grid;
                Items.Add(new TabItem { Header = sheet.Name, Content = grid });
            }
            SelectedIndex = Items.Count > 0 ? 0 : -1;
        }

        public void SetActiveSheet(string name)
        {
            if (GridCollection.TryGetValue(name, out var grid)) SelectedItem = grid.Parent;
        }

        public void SetZoomFactor(string name, int percent)
        {
            if (GridCollection.TryGetValue(name, out var grid)) grid.LayoutTransform = new ScaleTransform(percent / 100.0, percent / 100.0);
        }
    }

    /// <summary>One sheet's grid. Line 0 is the header line; line n is worksheet row/column n.</summary>
    public class SpreadsheetGrid : DataGrid
    {
        private const double HeaderHeight = 20, HeaderWidth = 40;
        private readonly Sheet sheet;
        private readonly Dictionary<int, double> columnWidths = new();
        private int rowCount, columnCount;

        internal SpreadsheetGrid(Sheet sheet)
        {
            this.sheet = sheet;
            IsReadOnly = true;
            AutoGenerateColumns = false;
            CanUserSortColumns = false;
            CanUserReorderColumns = false;
            SelectionUnit = DataGridSelectionUnit.Cell;
            HeadersVisibility = DataGridHeadersVisibility.All;
            EnableColumnVirtualization = true;
            var rowStyle = new Style(typeof(DataGridRow));
            rowStyle.Setters.Add(new Setter(HeightProperty, new Binding(nameof(SheetRow.Height))));
            RowStyle = rowStyle;
            LoadingRow += (_, e) => e.Row.Header = ((SheetRow)e.Row.Item).Row;
            ScrollRows = new ScrollAxisBase(this, true);
            ScrollColumns = new ScrollAxisBase(this, false);
            rowCount = sheet.LastRow + 1;
            columnCount = sheet.LastColumn + 1;
            sheet.Changed += Rebuild;
            Rebuild();
        }

        public IWorksheet Worksheet => sheet;
        public string SheetName => sheet.Name;
        public int RowCount { get => rowCount; set { rowCount = value; Rebuild(); } }
        public int ColumnCount { get => columnCount; set { columnCount = value; Rebuild(); } }
        public bool AllowEditing { get => !IsReadOnly; set => IsReadOnly = !value; }
        public ScrollAxisBase ScrollRows { get; }
        public ScrollAxisBase ScrollColumns { get; }

        /// <summary>The selected cells, one range each, in selection order.</summary>
        public GridRangeInfoList SelectedRanges => new GridRangeInfoList(SelectedCells.Where(c => c.Item is SheetRow)
            .Select(c => new GridRangeInfo(((SheetRow)c.Item).Row, Columns.IndexOf(c.Column) + 1)));

        public void SetColumnWidth(int from, int to, double width)
        {
            for (int c = from; c <= to; c++)
            {
                columnWidths[c] = width;
                if (c >= 1 && c <= Columns.Count) Columns[c - 1].Width = width;
            }
        }

        /// <summary>Repaints the cells (text and colours) from the sheet.</summary>
        public void InvalidateCells(bool _) => Items.Refresh();

        internal double RowSize(int line) => line == 0 ? HeaderHeight : sheet.GetRowHeightInPixels(line);
        internal double ColumnSize(int line) => line == 0 ? HeaderWidth : columnWidths.TryGetValue(line, out double w) ? w : sheet.GetColumnWidthInPixels(line);
        internal ScrollViewer ScrollViewer => GetTemplateChild("DG_ScrollViewer") as ScrollViewer;

        private void Rebuild()
        {
            Columns.Clear();
            for (int c = 1; c < columnCount; c++)
            {
                var cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(BackgroundProperty, new Binding("[" + c + "]." + nameof(CellRange.Background))));
                Columns.Add(new DataGridTextColumn
                {
                    Header = Sheet.Address(1, c)[..^1],
                    Binding = new Binding("[" + c + "]." + nameof(CellRange.DisplayText)),
                    Width = ColumnSize(c),
                    CellStyle = cellStyle,
                });
            }
            ItemsSource = Enumerable.Range(1, Math.Max(0, rowCount - 1)).Select(r => new SheetRow(sheet, r)).ToList();
        }
    }

    /// <summary>A grid row: cell c is this[c] (an empty cell where the sheet has none).</summary>
    public sealed class SheetRow
    {
        private static readonly CellRange Empty = new CellRange(0, 0, 0, 0);
        private readonly Sheet sheet;

        internal SheetRow(Sheet sheet, int row) { this.sheet = sheet; Row = row; }

        public int Row { get; }
        public double Height => sheet.GetRowHeightInPixels(Row);
        public CellRange this[int column] => sheet.Peek(Row, column) ?? Empty;
    }
}

namespace Syncfusion.UI.Xaml.Grid.ScrollAxis
{
    using Syncfusion.UI.Xaml.Spreadsheet;

    /// <summary>Sizes of a grid's lines (rows or columns).</summary>
    public class LineSizeHost
    {
        private readonly Func<int, double> size;
        internal LineSizeHost(Func<int, double> size) => this.size = size;

        public double GetSize(int index, out int repeatValueCount)
        {
            repeatValueCount = 1;
            return size(index);
        }
    }

    /// <summary>Scroll position of a grid in lines: rows scroll by item, columns by pixel (summed widths).</summary>
    public class ScrollAxisBase
    {
        private readonly SpreadsheetGrid grid;
        private readonly bool rows;
        private int wanted = 1;

        internal ScrollAxisBase(SpreadsheetGrid grid, bool rows)
        {
            this.grid = grid;
            this.rows = rows;
            ScrollLinesHost = new LineSizeHost(rows ? grid.RowSize : grid.ColumnSize);
        }

        public LineSizeHost ScrollLinesHost { get; }
        public int LineCount => rows ? grid.RowCount : grid.ColumnCount;

        /// <summary>The first body line shown.</summary>
        public int ScrollLineIndex
        {
            get
            {
                var sv = grid.ScrollViewer;
                if (sv == null) return wanted;
                return rows ? (int)sv.VerticalOffset + 1 : LineAt(sv.HorizontalOffset);
            }
        }

        /// <summary>The last body line (partly) shown.</summary>
        public int LastBodyVisibleLineIndex
        {
            get
            {
                var sv = grid.ScrollViewer;
                if (sv == null) return wanted;
                return rows ? (int)Math.Ceiling(sv.VerticalOffset + sv.ViewportHeight) : LineAt(sv.HorizontalOffset + sv.ViewportWidth);
            }
        }

        public void SetScrollLineIndex(int index, double _)
        {
            wanted = Math.Max(1, index);
            var sv = grid.ScrollViewer;
            if (sv == null) return;
            if (rows) sv.ScrollToVerticalOffset(wanted - 1);
            else sv.ScrollToHorizontalOffset(Enumerable.Range(1, wanted - 1).Sum(grid.ColumnSize));
            grid.UpdateLayout();
        }

        public void ScrollToNextLine() => SetScrollLineIndex(ScrollLineIndex + 1, 0);
        public void ScrollToPreviousLine() => SetScrollLineIndex(ScrollLineIndex - 1, 0);

        private int LineAt(double offset)
        {
            int line = 1;
            for (double x = grid.ColumnSize(1); x <= offset && line < grid.ColumnCount - 1; x += grid.ColumnSize(line)) line++;
            return line;
        }
    }
}

namespace Syncfusion.UI.Xaml.CellGrid
{
    /// <summary>A block of cells; GetFirstCell/GetNextCell walk it row by row.</summary>
    public class GridRangeInfo
    {
        private int row, column;

        public GridRangeInfo(int row, int column) : this(row, column, row, column) { }

        public GridRangeInfo(int top, int left, int bottom, int right)
        {
            Top = top; Left = left; Bottom = bottom; Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }

        public bool GetFirstCell(out int row, out int column)
        {
            this.row = row = Top;
            this.column = column = Left;
            return Top <= Bottom && Left <= Right;
        }

        public bool GetNextCell(out int row, out int column)
        {
            if (++this.column > Right) { this.column = Left; this.row++; }
            row = this.row;
            column = this.column;
            return this.row <= Bottom;
        }
    }

    public class GridRangeInfoList : List<GridRangeInfo>
    {
        public GridRangeInfoList(IEnumerable<GridRangeInfo> ranges) : base(ranges) { }
    }
}

namespace Syncfusion.UI.Xaml.Spreadsheet.GraphicCells
{
    /// <summary>Draws chart cells; this grid shows no charts, so nothing is drawn.</summary>
    public class GraphicChartCellRenderer
    {
    }
}

namespace Syncfusion.UI.Xaml.SpreadsheetHelper
{
    /// <summary>Draws sparkline cells; this grid shows no sparklines, so nothing is drawn.</summary>
    public class SparklineCellRenderer
    {
    }
}

namespace Syncfusion.UI.Xaml.Spreadsheet.Helpers
{
    using Syncfusion.UI.Xaml.Spreadsheet;
    using Syncfusion.UI.Xaml.Spreadsheet.GraphicCells;
    using Syncfusion.UI.Xaml.SpreadsheetHelper;

    public static class GraphicCellHelper
    {
        /// <summary>Registers a chart renderer with the control; the plain grid draws no charts, so there is nothing to register.</summary>
        public static void AddGraphicChartCellRenderer(SfSpreadsheet spreadsheet, GraphicChartCellRenderer renderer) { }

        /// <summary>Registers a sparkline renderer; as above, nothing to register.</summary>
        public static void AddSparklineCellRenderer(SfSpreadsheet spreadsheet, SparklineCellRenderer renderer) { }
    }
}
