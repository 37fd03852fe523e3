/*
 * Displays a spreadsheet or CSV document taken from the search index inside a Syncfusion
 * spreadsheet control, with its metadata on a separate tab, and highlights where the index search
 * term and a separate in-document find term match. SetResult loads the file from the PDF cache or
 * from a temporary clone of the compressed source. It then either imports CSV records into a new
 * one-sheet workbook or opens the workbook directly. Result initialization measures each sheet,
 * builds cumulative row and column pixel offsets, colours matching cells and text box shapes, and
 * records each match as a pixel rectangle. LayoutChanged groups nearby rectangles into per-sheet
 * result sets ordered by sheet index, and the navigation handlers step through those sets by
 * scrolling the active grid. Find highlights are stored in restore arrays so the next find term
 * change can undo them before marking again.
 */
using CsvHelper;
using CsvHelper.Configuration;
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Fenvalio.Helper;
using Serilog;
using Syncfusion.UI.Xaml.CellGrid;
using Syncfusion.UI.Xaml.Grid.ScrollAxis;
using Syncfusion.UI.Xaml.Spreadsheet;
using Syncfusion.UI.Xaml.Spreadsheet.GraphicCells;
using Syncfusion.UI.Xaml.Spreadsheet.Helpers;
using Syncfusion.UI.Xaml.SpreadsheetHelper;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Size = System.Windows.Size;

namespace Fenvalio
{
  /// <summary>
  /// Interaction logic for ExcelResultViewer.xaml
  /// </summary>
  public partial class ExcelResultViewer : UserControl
  {
    /// <summary>
    /// Shared by all instances; every handler below writes its debug traces through it.
    /// </summary>
    private static Fenvalio.Helper.Logger Logger { get; set; }

    /// <summary>
    /// Current zoom as a fraction, where 1.0 means 100 %. The zoom buttons only step it while the
    /// new value stays below 4.0 or above 0.5, but the NavigationalSettings setter assigns it
    /// unchecked.
    /// </summary>
    private double ZoomFactor = 1.0;
    /// <summary>
    /// Unzoomed grid size seen at the last regrouping. Setting both to 0 makes the next
    /// LayoutUpdated see a size change, which regroups the results and runs any pending jump.
    /// </summary>
    private double LastWidth = 0.0;
    private double LastHeight = 0.0;

    /// <summary>
    /// Registers the code-page encodings so that a legacy code page returned by the charset
    /// detection in GetStringInCorrectEncoding can be used to decode CSV bytes.
    /// </summary>
    static ExcelResultViewer()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Token placed between "address text" entries when a sheet's cells are joined into one string
    /// for the searcher. AllCellsResult receives the same token so it can map matches back to
    /// individual cells.
    /// </summary>
    private readonly string CellSeparator = "FFFF0B5F313A4D649D6BD3F71E27983A";

    /// <summary>
    /// Hooks grid and navigation bar events and registers chart and sparkline renderers so embedded
    /// graphics draw. It starts with empty result lists and restore arrays, so handlers that fire
    /// before any document is set iterate nothing.
    /// </summary>
    public ExcelResultViewer()
    {
      Logger.Debug("ExcelResultViewer:ExcelResultViewer:Init");
      InitializeComponent();
      Logger.Debug("ExcelResultViewer:ExcelResultViewer:Initialized");

      SearchResults = new List<SearchResultInformation>();
      FindResults = new List<SearchResultInformation>();
      JumpToSearchResultAfterInitialization = false;

      GraphicCellHelper.AddGraphicChartCellRenderer(ExcelResult, new GraphicChartCellRenderer());
      GraphicCellHelper.AddSparklineCellRenderer(ExcelResult, new SparklineCellRenderer());

      // Files opened with ExcelResult.Open reach result initialization through this event; the CSV
      // branch of SetResult calls it directly instead.
      ExcelResult.WorkbookLoaded += ExcelResult_WorkbookLoaded;

      ExcelResult.LayoutUpdated += this.ExcelResult_LayoutUpdated;
      ExcelResult.LostFocus += this.ExcelResult_LostFocus;

      Navigation.NextResultClicked += new RoutedEventHandler(this.Navigation_NextSearchResultClicked);
      Navigation.PreviousResultClicked += new RoutedEventHandler(this.Navigation_PreviousSearchResultClicked);
      Navigation.ZoomSmallerClicked += new RoutedEventHandler(this.Navigation_ZoomSmallerClicked);
      Navigation.ZoomLargerClicked += new RoutedEventHandler(this.Navigation_ZoomLargerClicked);
      Navigation.FindTermChanged += new TextModifiedEventHandler(this.Navigation_FindTermChanged);
      Navigation.NextFindClicked += new RoutedEventHandler(this.Navigation_NextFindClicked);
      Navigation.PreviousFindClicked += new RoutedEventHandler(this.Navigation_PreviousFindClicked);
      Navigation.CopySelectionClicked += new RoutedEventHandler(this.Navigation_CopySelectionClicked);

      TabMetadataText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Metadata));
      TabPreviewText.Inlines.Add(new Run(Fenvalio.Properties.Resources.Resources_Preview));

      // Empty arrays mean the first find term change has no earlier highlighting to undo.
      FindRestoreShapes = new ShapeRestoreInformation[0];
      FindRestoreCells = new CellRestoreInformation[0];

      Navigation.CurrentNavigationSet = ResultNavigation.NavigationGroup.ResultNavigation | ResultNavigation.NavigationGroup.ZoomInOut | ResultNavigation.NavigationGroup.FindInDocument | ResultNavigation.NavigationGroup.CopyText;
      Navigation.SimilaritySearchClicked += new RoutedEventHandler(this.Navigation_SimilaritySearchClicked);
      Logger.Debug("ExcelResultViewer:ExcelResultViewer:Done");
    }


    public event SimilarityEventHandler SimilaritySearchClicked;

    /// <summary>
    /// Forwards the click with the document number of the currently shown document, which SetResult
    /// stores from the index record.
    /// </summary>
    public void Navigation_SimilaritySearchClicked(object sender, RoutedEventArgs e)
    {
      if (SimilaritySearchClicked != null)
      {
        SimilaritySearchClicked(sender, new SimilarityEventArgs(this.DocNum));
      }
    }


    private void CopyToClipboard(string text)
    {
      ClipboardHelper.CopyToClipboard(text);
    }

    /// <summary>
    /// On the metadata tab the metadata control copies its own selection. Otherwise every selected
    /// range is walked cell by cell and each DisplayText is appended followed by a newline. For
    /// example, selecting A1:B2 yields four lines in the order GetNextCell visits the cells.
    /// </summary>
    public void Navigation_CopySelectionClicked(object sender, RoutedEventArgs e)
    {
      if (TabControl.SelectedItem == TabMetadata)
      {
        Metadata.CopySelectedTextToClipboard();
      }
      else
      {
        GridRangeInfoList selectedRanges = ExcelResult.ActiveGrid.SelectedRanges;
        int curr_row, curr_col;
        string selectedCellValue = "";

        foreach (GridRangeInfo currentRange in selectedRanges)
        {
          bool next = currentRange.GetFirstCell(out curr_row, out curr_col);
          while (next)
          {
            selectedCellValue += ExcelResult.ActiveSheet[curr_row, curr_col].DisplayText + Environment.NewLine;
            next = currentRange.GetNextCell(out curr_row, out curr_col);
          }
        }

        if (!string.IsNullOrEmpty(selectedCellValue))
        {
          // WPF clipboard access needs an STA thread, so the copy runs on a new thread set to
          // ApartmentState.STA instead of depending on the apartment of the calling thread.
          Thread t = new Thread(() => CopyToClipboard(selectedCellValue));
          t.SetApartmentState(ApartmentState.STA);
          t.Start();
        }

        // The copy-done marker flashes even when the selection produced no text.
        Marker.FlashCopyDoneMarker(null);
      }
    }

    /// <summary>
    /// The setter applies the zoom to every sheet immediately. The getter returns a new snapshot
    /// that carries only the zoom.
    /// </summary>
    public ExcelNavigationalSettings NavigationalSettings
    {
      set
      {
        this.ZoomFactor = value.Zoom;
        this.SetZoomFactorToAllSheets();
      }
      get
      {
        return new ExcelNavigationalSettings
        {
          Zoom = this.ZoomFactor
        };
      }
    }

    /// <summary>
    /// Find navigation uses the groups built from FindResults, so it steps independently of the
    /// index search results.
    /// </summary>
    public void Navigation_PreviousFindClicked(object sender, RoutedEventArgs e)
    {
      var res = this.DeterminePreviousSearchResult(this.OrderedFindResults);
      this.JumpToSearchResult(res.index, res.set);
    }

    public void Navigation_NextFindClicked(object sender, RoutedEventArgs e)
    {
      var res = this.DetermineNextSearchResult(this.OrderedFindResults);
      this.JumpToSearchResult(res.index, res.set);
    }

    /// <summary>
    /// Text box fills whose fore colour index the last find changed, each paired with the value it
    /// had before. The array is replayed and then emptied on the next find term change.
    /// </summary>
    private ShapeRestoreInformation[] FindRestoreShapes { get; set; }
    /// <summary>
    /// Cells the last find highlighted, with their HTML text and background colour from before the
    /// highlight.
    /// </summary>
    private CellRestoreInformation[] FindRestoreCells { get; set; }

    /// <summary>
    /// The cell object is stored as object, so HtmlString is set through reflection on its runtime
    /// type, writing back the text captured before highlighting.
    /// </summary>
    private void RestoreHtmlText(CellRestoreInformation cellInfo)
    {
      var baseClass = cellInfo.CellBlockHtml.GetType();
      var htmlProperty = baseClass.GetProperty("HtmlString");
      htmlProperty.SetValue(cellInfo.CellBlockHtml, cellInfo.CellText);
    }

    /// <summary>
    /// Writes the saved background colour back through reflection on the stored style object's
    /// runtime type.
    /// </summary>
    private void RestoreBackgroundColor(CellRestoreInformation cellInfo)
    {
      var baseClass = cellInfo.CellBlockStyle.GetType();
      var htmlProperty = baseClass.GetProperty("Color");
      htmlProperty.SetValue(cellInfo.CellBlockStyle, cellInfo.Color);
    }

    /// <summary>
    /// Undoes the previous find's highlighting. If the new term is not blank, every sheet is
    /// searched and matches are coloured light green while restore information is recorded. The
    /// results are then regrouped, a jump to the first match is scheduled, and all grids are
    /// repainted. A QueryParseException leaves the find box showing the message at the failing
    /// position and the count at 0.
    /// </summary>
    private void Navigation_FindTermChanged(object sender, TextModifiedEventArgs e)
    {
      try
      {
        // Shape fills are restored before cells. Each entry sets the saved value back on the same
        // fill object.
        foreach (var field in this.FindRestoreShapes)
        {
          field.Property.SetValue(field.Object, field.Value);
        }

        foreach (var cellInfo in FindRestoreCells)
        {
          // Order is intentionally, as in case if cell info contains a style object,
          // then the HTML string needs to be retored first
          this.RestoreHtmlText(cellInfo);
          this.RestoreBackgroundColor(cellInfo);
        }

        this.FindRestoreShapes = new ShapeRestoreInformation[0];
        this.FindRestoreCells = new CellRestoreInformation[0];

        this.FindResults.Clear();

        // The loop below makes each sheet active in turn, so the sheet shown before the search is
        // remembered and reactivated when nothing is found.
        IWorksheet oldWorksheet = ExcelResult.ActiveSheet;

        if (!string.IsNullOrWhiteSpace(e.Text))
        {
          Dictionary<int, CellInfoTextBlocks[]> cellsInSheetViaIndex = new Dictionary<int, CellInfoTextBlocks[]>();
          List<ShapeRestoreInformation> restoreShapes = new List<ShapeRestoreInformation>();
          List<CellRestoreInformation> restoreCells = new List<CellRestoreInformation>();

          foreach (var kk in ExcelResult.GridCollection.Values)
          {
            ExcelResult.SetActiveSheet(kk.SheetName);
            // Measuring with a fixed size makes the grid's scroll lines report sizes, which
            // CalculateLineHeights reads.
            kk.Measure(new Size(2000, 1000));
            // Must run before the marking calls, because they look up this sheet's entries in
            // RowSummedHeights and ColumnSummedWidths by worksheet index.
            this.CalculateLineHeights(kk);

            // A null docNum is passed, so the find term is searched without the document number
            // used for the index search highlighting.
            restoreShapes.AddRange(this.MarkSearchResultInShapes(kk, e.Text, null, this.FindResults, ExcelColors.Light_green));
            restoreCells.AddRange(this.MarkSearchResultInCells(kk, cellsInSheetViaIndex, e.Text, null, this.FindResults, Color.LightGreen));
          }

          if (!this.FindResults.Any())
          {
            Marker.FlashNoResultsFoundMarker(null);
          }

          this.FindRestoreShapes = restoreShapes.ToArray();
          this.FindRestoreCells = restoreCells.ToArray();
        }

        // Also runs for a blank term, in which case FindResults was just cleared and the count
        // shown is 0.
        this.Navigation.SetNumSearchResults(this.FindResults.Count);
        // When at least one group exists, the jump to it is deferred to ExcelResult_LayoutUpdated,
        // which sees the size reset below and then jumps to the first find group.
        this.OrderedFindResults = this.LayoutChanged(this.FindResults);
        var sheets = this.OrderedFindResults.FirstOrDefault();
        if (sheets != null)
        {
          this.JumpToFindResultAfterInitialization = true;
        }
        else
        {
          ExcelResult.SetActiveSheet(oldWorksheet.Name);
        }

        foreach (var kk in ExcelResult.GridCollection)
        {
          // Repaints every sheet so the restored and newly applied colours and HTML become
          // visible.
          kk.Value.InvalidateCells(true);
        }

        this.ExcelResult.InvalidateVisual();

        // Forces the next layout pass to treat the grid size as changed, which triggers regrouping
        // and the pending find jump.
        this.LastWidth = 0.0;
        this.LastHeight = 0.0;

        this.Navigation.ClearFindTextBoxError();
      }
      catch (IndexCommons.Lucene.QueryParseException ex)
      {
        this.Navigation.SetFindTextBoxErrorMessage(ex.Message, ex.Position);
        this.Navigation.SetNumSearchResults(0);
      }
    }

    /// <summary>
    /// Converts the fraction to a whole percentage by truncation, for example 1.25 becomes 125, and
    /// applies it to each worksheet by name.
    /// </summary>
    private void SetZoomFactorToAllSheets()
    {
      Logger.Debug("ExcelResultViewer:SetZoomFactorToAllSheets");
      int wanted_zoom = (int)(ZoomFactor * 100.0);

      foreach (IWorksheet worksheet in ExcelResult.Workbook.Worksheets) 
      {
        ExcelResult.SetZoomFactor(worksheet.Name, wanted_zoom);
      }
    }

    public void Navigation_ZoomLargerClicked(object sender, RoutedEventArgs e)
    {
      Logger.Debug("ExcelResultViewer:Navigation_ZoomLargerClicked");
      // The zoom is multiplied by the step only if the result stays below 4.0; otherwise the click
      // does nothing.
      if (this.ZoomFactor * Constants.ZoomFactor < 4.0)
      {
        this.ZoomFactor = this.ZoomFactor * Constants.ZoomFactor;

        this.SetZoomFactorToAllSheets();
      }
    }

    public void Navigation_ZoomSmallerClicked(object sender, RoutedEventArgs e)
    {
      Logger.Debug("ExcelResultViewer:Navigation_ZoomSmallerClicked");
      // The zoom is divided by the step only if the result stays above 0.5; otherwise the click
      // does nothing.
      if (this.ZoomFactor / Constants.ZoomFactor > 0.5)
      {
        this.ZoomFactor = this.ZoomFactor / Constants.ZoomFactor;
        this.SetZoomFactorToAllSheets();
      }
    }

    /// <summary>
    /// Visible grid size divided by the zoom, giving the area in 100 % terms; for example 800 px at
    /// zoom 2.0 becomes 400. The grouping and scroll-start logic use these values as the size of
    /// the view.
    /// </summary>
    private double GridActualWidth => this.ExcelResult.ActiveGrid.ActualWidth / ZoomFactor;
    private double GridActualHeight => this.ExcelResult.ActiveGrid.ActualHeight / ZoomFactor;

    /// <summary>
    /// Set when initialization finds index search results and consumed by the first layout pass
    /// that can jump.
    /// </summary>
    private bool JumpToSearchResultAfterInitialization { get; set; }
    /// <summary>
    /// Set when a find produced results; cleared once ExcelResult_LayoutUpdated has jumped to the
    /// first find group.
    /// </summary>
    private bool JumpToFindResultAfterInitialization { get; set; }

    /// <summary>
    /// Works in two phases. First, if the grid has fewer lines than the sheet's used rows and
    /// columns plus one, it enlarges the grid and jumps, either to the first result when one is
    /// pending or to the result preceding the current view. Second, when the unzoomed grid size
    /// differs from the last recorded size and is positive, it regroups both result lists, records
    /// the size, and performs pending jumps once the grid covers the sheet.
    /// </summary>
    private void ExcelResult_LayoutUpdated(object sender, EventArgs e)
    {
      Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Init");
      if (ExcelResult?.ActiveGrid?.RowCount != null && ExcelResult?.ActiveSheet?.Rows != null)
      {
        Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Layout changed");
        // CalculateLineHeights gives grid row 0 no worksheet height and sheet rows start at 1, so
        // covering N used rows needs N + 1 grid lines. The CSV import sizes the grid the same way.
        int rows = ExcelResult.ActiveSheet.Rows.Length + 1;
        int cols = ExcelResult.ActiveSheet.Columns.Length + 1;
        if (ExcelResult.ActiveGrid.RowCount < rows || ExcelResult.ActiveGrid.ColumnCount < cols)
        {
          Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Smaller");
          ExcelResult.ActiveGrid.ColumnCount = cols;
          ExcelResult.ActiveGrid.RowCount = rows;

          if (JumpToSearchResultAfterInitialization)
          {
            Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Jump to search after initialization");
            this.JumpToFirstResult(this.OrderedSearchResults);
            JumpToSearchResultAfterInitialization = false;
          }
          else
          {
            Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Jump to result");
            // With the flash suppressed, the view is re-placed on the group that
            // DeterminePreviousSearchResult returns for the current scroll position.
            this.DetermineNextSearchResult(this.OrderedSearchResults, false);
            var res = this.DeterminePreviousSearchResult(this.OrderedSearchResults, false);
            this.JumpToSearchResult(res.index, res.set);
          }
          Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Jump done");
        }
      }

      Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Height change test");
      if (ExcelResult.ActiveGrid != null)
      {
        if (this.LastHeight != this.GridActualHeight || this.LastWidth != this.GridActualWidth)
        {
          Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Height changed");
          // A zero height skips regrouping, so groups are never built against an empty visible
          // area. LastHeight stays unchanged, so the check repeats on the next pass.
          if (this.GridActualHeight > 0.0 && this.GridActualWidth >= 0)
          {
            Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Positive Height and Width");
            this.OrderedSearchResults = this.LayoutChanged(this.SearchResults);
            this.OrderedFindResults = this.LayoutChanged(this.FindResults);
            this.LastHeight = this.GridActualHeight;
            this.LastWidth = this.GridActualWidth;

            if (ExcelResult?.ActiveGrid?.RowCount != null && ExcelResult?.ActiveSheet?.Rows != null)
            {
              Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Has Rows");
              int rows = ExcelResult.ActiveSheet.Rows.Length + 1;
              int cols = ExcelResult.ActiveSheet.Columns.Length + 1;
              // Pending jumps wait until the grid holds every used row and column, so the target
              // scroll lines exist.
              if (ExcelResult.ActiveGrid.RowCount >= rows && ExcelResult.ActiveGrid.ColumnCount >= cols && rows >= 1 && cols >= 1)
              {
                Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Enough rows");
                if (JumpToSearchResultAfterInitialization)
                {
                  Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Jump search after initialization");
                  this.JumpToFirstResult(this.OrderedSearchResults);
                  JumpToSearchResultAfterInitialization = false;
                }

                if (JumpToFindResultAfterInitialization)
                {
                  Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Jump find after initialization");
                  this.JumpToFirstResult(this.OrderedFindResults);
                  JumpToFindResultAfterInitialization = false;
                }
                Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Jump done");
              }
            }
          }
        }
      }
      Logger.Debug("ExcelResultViewer:ExcelResult_LayoutUpdated:Done");
    }

    /// <summary>
    /// Queued at Background priority so it runs after pending layout and render work. It targets
    /// the first group of the first sheet, or does nothing when there are no results.
    /// </summary>
    private void JumpToFirstResult(SheetResult[] orderedResults)
    {
      this.Dispatcher.Invoke(() =>
      {
        var sheetResult = orderedResults.FirstOrDefault();
        if (sheetResult != null)
        {
          var resultSet = sheetResult.ResultSets.FirstOrDefault();
          if (resultSet != null)
          {
            this.JumpToSearchResult(sheetResult.Index, resultSet);
          }
        }
      }, System.Windows.Threading.DispatcherPriority.Background);
    }

    public void Navigation_PreviousSearchResultClicked(object sender, RoutedEventArgs e)
    {
      Logger.Debug("ExcelResultViewer:Navigation_PreviousResultClicked");
      var res = this.DeterminePreviousSearchResult(this.OrderedSearchResults);
      this.JumpToSearchResult(res.index, res.set);
    }

    public void Navigation_NextSearchResultClicked(object sender, RoutedEventArgs e)
    {
      Logger.Debug("ExcelResultViewer:Navigation_NextResultClicked");
      var res = this.DetermineNextSearchResult(this.OrderedSearchResults);
      this.JumpToSearchResult(res.index, res.set);
    }

    public UIElement GetDisplayElement()
    {
      return ExcelResult;
    }





    /// <summary>
    /// Scrolls an axis so that line value becomes the first visible line. If the axis then reports
    /// a different first line, one step toward value is taken, which corrects by one line at most.
    /// </summary>
    private void JJ(ScrollAxisBase scrollAxis, int value)
    {
      Logger.Debug("ExcelResultViewer:JJ");
      scrollAxis.SetScrollLineIndex(value, 0.01);
      if (scrollAxis.ScrollLineIndex < value)
      {
        scrollAxis.ScrollToNextLine();
      }
      else if (scrollAxis.ScrollLineIndex > value)
      {
        scrollAxis.ScrollToPreviousLine();
      }
    }

    /// <summary>
    /// Does nothing for a null set. It switches to the sheet whose Index matches when one exists,
    /// then scrolls columns and rows to the set's target. Finally it stores the scroll lines
    /// actually reached, which can differ from the target near the end of a sheet.
    /// DetermineNextSearchResult and DeterminePreviousSearchResult compare these stored lines with
    /// the current scroll position to recognise that the view is sitting on this set.
    /// </summary>
    private void JumpToSearchResult(int index, SingleResultSet set)
    {
      if (set != null)
      {
        Logger.Debug("ExcelResultViewer:JumpToSearchResult");

        var sheet = ExcelResult.Workbook.Worksheets.SingleOrDefault(x => x.Index == index);
        if (sheet != null)
        {
          ExcelResult.SetActiveSheet(sheet.Name);
        }

        JJ(ExcelResult.ActiveGrid.ScrollColumns, set.Column);
        JJ(ExcelResult.ActiveGrid.ScrollRows, set.Row);
        ExcelResult.ActiveGrid.InvalidateVisual();

        set.GridColumn = ExcelResult.ActiveGrid.ScrollColumns.ScrollLineIndex;
        set.GridRow = ExcelResult.ActiveGrid.ScrollRows.ScrollLineIndex;
      }
    }

    private (int index, SingleResultSet set) DetermineNextSearchResult(SheetResult[] results, bool showFlash = true)
    {
      Logger.Debug("ExcelResultViewer:DetermineNextSearchResult");
      int column = ExcelResult.ActiveGrid.ScrollColumns.ScrollLineIndex;
      int row = ExcelResult.ActiveGrid.ScrollRows.ScrollLineIndex;

      int sheetIndex = ExcelResult.ActiveSheet.Index;
      var currSheet = results.SingleOrDefault(x => x.Index == sheetIndex);
      if (currSheet != null)
      {
        var currResult = currSheet.ResultSets.FirstOrDefault(x => x.GridRow == row && x.GridColumn == column);
        if (currResult != null)
        {
          row = currResult.Row;
          column = currResult.Column;
        }

        var nextResult = currSheet.ResultSets.FirstOrDefault(x => x.Row > row || (x.Row == row && x.Column > column));
        if (nextResult != null)
        {
          // When the view already shows the sheet's last line, the in-sheet candidate is skipped
          // and the search moves on to the next sheet.
          if (ExcelResult.ActiveGrid.ScrollRows.LastBodyVisibleLineIndex < ExcelResult.ActiveGrid.ScrollRows.LineCount - 1)
          {
            return (sheetIndex, nextResult);
          }
        }
      }

      // Sheets are ordered by Index in LayoutChanged, so the first sheet with a higher index is
      // the nearest following one.
      var nextSheet = results.FirstOrDefault(x => x.Index > sheetIndex);
      if (nextSheet != null)
      {
        return (nextSheet.Index, nextSheet.ResultSets?.FirstOrDefault());
      }
      else
      {
        // Wrapping past the last sheet flashes the end-of-document marker after a 100 ms delay on
        // the UI thread. It then returns the first group of the first sheet, or (0, null) when
        // there are no results, which JumpToSearchResult ignores.
        if (showFlash) Task.Run(() =>
        {
          Thread.Sleep(100);
          this.Dispatcher.Invoke(() =>
          {
            Marker.FlashEndOfDocumentMarker(null);
          }, System.Windows.Threading.DispatcherPriority.Background);
        });

        var sheet = results.FirstOrDefault();
        if (sheet != null)
        {
          return (sheet.Index, sheet.ResultSets?.FirstOrDefault());
        }
        else
        {
          return (0, null);
        }
      }
    }

    /// <summary>
    /// Mirrors DetermineNextSearchResult in reverse: it returns the last set before the current
    /// position on this sheet, otherwise the last set of the nearest lower sheet. When it wraps, it
    /// flashes the end-of-document marker and returns the last set of the last sheet, or (0, null)
    /// when there are no results. Unlike the forward search, it has no last-visible-line condition.
    /// </summary>
    private (int index, SingleResultSet set) DeterminePreviousSearchResult(SheetResult[] results, bool showFlash = true)
    {
      Logger.Debug("ExcelResultViewer:DeterminePreviousSearchResult");
      int column = ExcelResult.ActiveGrid.ScrollColumns.ScrollLineIndex;
      int row = ExcelResult.ActiveGrid.ScrollRows.ScrollLineIndex;

      int sheetIndex = ExcelResult.ActiveSheet.Index;
      var currSheet = results.SingleOrDefault(x => x.Index == sheetIndex);
      if (currSheet != null)
      {
        var currResult = currSheet.ResultSets.FirstOrDefault(x => x.GridRow == row && x.GridColumn == column);
        if (currResult != null)
        {
          row = currResult.Row;
          column = currResult.Column;
        }

        var nextResult = currSheet.ResultSets.LastOrDefault(x => x.Row < row || (x.Row == row && x.Column < column));
        if (nextResult != null)
        {
          return (sheetIndex, nextResult);
        }
      }

      var nextSheet = results.LastOrDefault(x => x.Index < sheetIndex);
      if (nextSheet != null)
      {
        return (nextSheet.Index, nextSheet.ResultSets?.LastOrDefault());
      }
      else
      {
        if (showFlash) Task.Run(() =>
        {
          Thread.Sleep(100);
          this.Dispatcher.Invoke(() =>
          {
            Marker.FlashEndOfDocumentMarker(null);
          }, System.Windows.Threading.DispatcherPriority.Background);
        });

        var sheet = results.LastOrDefault();
        if (sheet != null)
        {
          return (sheet.Index, sheet.ResultSets?.LastOrDefault());
        }
        else
        {
          return (0, null);
        }
      }
    }

    private void ExcelResult_LostFocus(object sender, RoutedEventArgs e)
    {
      Logger.Debug("ExcelResultViewer:ExcelResult_LostFocus");
    }

    /// <summary>
    /// Index search term highlighted by result initialization; SetResult stores it before loading
    /// starts.
    /// </summary>
    private string SearchTerm { get; set; }
    /// <summary>
    /// Stream for the document being shown, read by the CSV import or by ExcelResult.Open.
    /// </summary>
    private Stream CurrentFile { get; set; }

    /// <summary>
    /// Hides all three no-preview overlays and empties the find box before a new document is shown.
    /// </summary>
    public void InitDocument()
    {
      this.NoPreviewAvailable.Visibility = Visibility.Hidden;
      this.NoPreviewAvailableDoc.Visibility = Visibility.Hidden;
      this.NoPreviewAvailableMeta.Visibility = Visibility.Hidden;

      this.Navigation.ClearFindTextBox();
    }

    public void SetBoxAndFontSize(double boxSize, double fontSize)
    {
      Navigation.SetBoxAndFontSize(boxSize, fontSize, true);
    }

    /// <summary>
    /// Temporary clone of the previous non-cached document. The next SetResult disposes it and
    /// deletes the file; failures are ignored.
    /// </summary>
    private StreamCascade CurrentStreamCascade { get; set; }
    private string CurrentTempFilename { get; set; }
    /// <summary>
    /// Document number passed to the searcher for highlighting. When it has a value, the preview
    /// tab is selected even if only the metadata has matches.
    /// </summary>
    private int? HighlightDocNum { get; set; }

    /// <summary>
    /// Looks up the index record, resets per-document state, and starts a new progress entry
    /// identified by a fresh Guid. It opens the file from the cache or a temporary clone, then
    /// builds the view on a background task that reaches the UI through the dispatcher. CSV files
    /// are decoded, split and imported into a one-sheet workbook, after which results are
    /// initialized directly. Other files are opened through the control, and
    /// ExcelResult_WorkbookLoaded initializes their results.
    /// </summary>
    public void SetResult(IndexType type, string documentid, string searchterm, int? docNum)
    {
      Logger.Debug("ExcelResultViewer:SetResult");
      try
      {
        Settings settings = Settings.Load();
        LuceneSearcher fs = ParserInitialization.GetLuceneSearcher(settings);
        IndexedTextInformation document = fs.GetDocumentByIndexAndId(type, documentid);
        this.DocNum = document.DocNum;

        this.HighlightDocNum = docNum;
        this.SearchTerm = searchterm;
        this.FindRestoreShapes = new ShapeRestoreInformation[0];
        this.FindRestoreCells = new CellRestoreInformation[0];

        // Marks this load. Progress states are cleared and the new Guid is registered before
        // loading starts, and it is finished by InitalizeSearchResults or by the failure paths.
        this.CurrentGuid = Guid.NewGuid();

        //Clear existing States
        ProgressCircle.ClearProgressStates();
        ProgressCircle.Init(this.CurrentGuid, true);

        ProgressCircle.SetProgressStatusStarted(this.CurrentGuid);
        this.Visibility = Visibility.Visible;

        try
        {
          if (CurrentStreamCascade != null) CurrentStreamCascade.Dispose();
          if (CurrentTempFilename != null) StreamCascade.DeleteTemporaryClone(CurrentTempFilename);
        }
        catch { /* Deletion does not matter. The file might still be in usage by another instance */ }


        // The cache is keyed by the path hash code. Cached bytes are shown from memory, so no
        // temporary file is kept.
        if (PDFCache.FileExists(document.FullPathHashCode))
        {
          byte[] bb = PDFCache.GetPDFFromCache(document.FullPathHashCode);
          this.CurrentFile = new MemoryStream(bb);
          this.CurrentTempFilename = null;
          this.CurrentStreamCascade = null;
        }
        else
        {
          // The compressed source is expanded to a temporary clone. The clone is opened read-only
          // with FileShare.ReadWrite, so other handles on the same file may stay open.
          this.CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(document.FullPath, CancellationToken.None);
          this.CurrentTempFilename = this.CurrentStreamCascade.GetFilenameOfTemporaryClone();
          this.CurrentFile = new FileStream(this.CurrentTempFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        Task.Run(() =>
        {
          try
          {
            if (document.Extension.ToLower() == "csv")
            {
              using StreamReader sr = new StreamReader(this.CurrentFile);
              // The whole stream is decoded with the detected encoding, and the CSV parser reads
              // from that decoded string.
              string inputtext = GetStringInCorrectEncoding(this.CurrentFile);
              // The delimiter is chosen from the decoded text. Records are parsed without a header
              // row, so the first line is imported as ordinary data.
              char x = ExcelFileParser.DetectCSVSeparator(inputtext);


              var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
              {
                Delimiter = x.ToString(),
                Encoding = Encoding.UTF32,
                HasHeaderRecord = false
              };

              using (var stringReader = new StringReader(inputtext))
              using (var csv = new CsvReader(stringReader, csvConfig))
              {
                var data = new List<string[]>();
                while (csv.Read())
                {
                  data.Add(csv.Parser.Record);
                }

                // The array is as wide as the longest record. For example, records of 3, 5 and 2
                // fields give 5 columns, and the missing cells stay null. With no records, Max
                // throws and the outer catch shows the general no-preview overlay.
                int numColumns = data.Max(x => x.Length);

                string[,] xxx = new string[data.Count, numColumns];

                for (int i = 0; i < data.Count; i++)
                {
                  for (int j = 0; j < data[i].Length; j++)
                  {
                    xxx[i, j] = data[i][j];
                  }
                }

                this.Dispatcher.Invoke(() =>
                {
                  // Builds a one-sheet workbook sized to the data plus one header line in each
                  // direction, and imports the array starting at sheet cell (1, 1).
                  ExcelResult.Create(1);
                  ExcelResult.ActiveGrid.ColumnCount = numColumns + 1;
                  ExcelResult.ActiveGrid.RowCount = data.Count + 1;
                  ExcelResult.Workbook.ActiveSheet.ImportArray(xxx, 1, 1);

                  // Each used column is widened, autofitted, and its resulting sheet width copied
                  // to the grid column so grid and sheet widths agree.
                  int lastRow = ExcelResult.ActiveSheet.Columns.Length;
                  for (int i = 1; i <= lastRow; i++)
                  {
                    ExcelResult.ActiveSheet.SetColumnWidthInPixels(i, 5000);
                    ExcelResult.ActiveSheet.AutofitColumn(i);
                    ExcelResult.ActiveGrid.SetColumnWidth(i, i, ExcelResult.ActiveSheet.GetColumnWidthInPixels(i));
                  }

                  this.ResultTitle.SetFilename(document.FullPath);

                  this.Metadata.SetMetadata(fs, document.Metadata, searchterm, docNum);
                  // Metadata is set first because result initialization reads the metadata set and
                  // its match flag to choose the visible tab.
                  this.InitalizeSearchResults(this.CurrentGuid, this.HighlightDocNum);

                  this.SetZoomFactorToAllSheets();
                }, System.Windows.Threading.DispatcherPriority.Background);
              }
            }
            else
            {
              // A failed open finishes progress and shows the document overlay, and metadata is
              // still attempted separately. A metadata failure shows only the metadata overlay.
              this.Dispatcher.Invoke(() =>
              {
                try
                {
                  ExcelResult.Open(this.CurrentFile);
                }
                catch
                {
                  ProgressCircle.SetProgressStatusFinished(this.CurrentGuid);
                  this.ShowNoPreviewAvailable(NoPreviewType.Doc);
                }

                this.ResultTitle.SetFilename(document.FullPath);
                try
                {
                  this.Metadata.SetMetadata(fs, document.Metadata, searchterm, docNum);
                }
                catch
                {
                  ProgressCircle.SetProgressStatusFinished(this.CurrentGuid);
                  this.ShowNoPreviewAvailable(NoPreviewType.Meta);
                }

              }, System.Windows.Threading.DispatcherPriority.Background);
            }
          }
          catch
          {
            // Any exception in the background work, such as a CSV without records, shows the
            // general overlay.
            this.ShowNoPreviewAvailable(NoPreviewType.All);
          }
        });
      }
      catch
      {
        this.ShowNoPreviewAvailable(NoPreviewType.All);
      }
    }

    private int DocNum { get; set; }

    /// <summary>
    /// Marshals to the UI thread, since callers include the background task. Doc and Meta show
    /// their specific overlays; All shows the general one.
    /// </summary>
    private void ShowNoPreviewAvailable(NoPreviewType type)
    {
      this.Dispatcher.Invoke(() =>
      {
        if (type == NoPreviewType.Doc)
        {
          NoPreviewAvailableDoc.Visibility = Visibility.Visible;
        }
        else if (type == NoPreviewType.Meta)
        {
          NoPreviewAvailableMeta.Visibility = Visibility.Visible;
        }
        else
        {
          NoPreviewAvailable.Visibility = Visibility.Visible;
        }
      });
    }

    private Guid CurrentGuid { get; set; }
    /// <summary>
    /// Gets a string in its correct encoding from an input stream.
    /// </summary>
    /// <param name="stream">input stream.</param>
    /// <returns>String in its correct form.</returns>
    private string GetStringInCorrectEncoding(Stream stream)
    {
      // Reads the stream into a buffer sized to its Length, which requires a stream that reports
      // its length, as the memory and file streams created in SetResult do. The detector then
      // picks the encoding used to decode the buffer.
      byte[] bb = new byte[stream.Length];
      int read = stream.Read(bb, 0, bb.Length);
        
      UtfUnknown.DetectionResult reading = UtfUnknown.CharsetDetector.DetectFromBytes(bb);
      string inputtext = reading.Detected.Encoding.GetString(bb);

      return inputtext;
    }

    /// <summary>
    /// Greedily grows a bounding box from the base result. A candidate joins when the combined box
    /// stays within the current extent or below 80 % of the visible size, in both directions. For
    /// example, with a base box 100 to 200 wide and a 1000 px view, a candidate ending at 700 joins
    /// because 600 is less than 800. A later candidate ending at 1100 is rejected. Each joined
    /// result enlarges the box used for later candidates, so the input order affects the grouping.
    /// </summary>
    private SearchResultInformation[] FindAnotherMatchingResult(SearchResultInformation baseResult, SearchResultInformation[] allResults)
    {
      Logger.Debug("ExcelResultViewer:FindAnotherMatchingResult");
      var l = baseResult.Left;
      var r = baseResult.Right;
      var t = baseResult.Top;
      var b = baseResult.Bottom;

      List<SearchResultInformation> matching = new() { baseResult };

      foreach (var res in allResults)
      {
        if (res == baseResult) continue;

        var curL = Math.Min(l, res.Left);
        var curR = Math.Max(r, res.Right);
        var curT = Math.Min(t, res.Top);
        var curB = Math.Max(b, res.Bottom);

        var actW = curR - curL;
        var actH = curB - curT;

        if ((actW <= (r - l) || actW < GridActualWidth * 0.8) && (actH <= (b - t) || actH < GridActualHeight * 0.8))
        {
          l = curL;
          r = curR;
          t = curT;
          b = curB;
          matching.Add(res);
        }
      }
      return matching.ToArray();
    }

    /// <summary>
    /// One match as a pixel rectangle built from the summed row and column offsets, plus the sheet
    /// cell range it covers.
    /// </summary>
    protected class SearchResultInformation
    {
      public double Left { get; set; }
      public double Top { get; set; }
      public double Right { get; set; }
      public double Bottom { get; set; }

      public double Width => Right - Left;
      public double Height => Bottom - Top;

      public string WorksheetName { get; set; }
      public int Row { get; set; }
      public int Column { get; set; }
      public int LastRow { get; set; }
      public int LastColumn { get; set; }
      public int WorksheetIndex { get; set; }

      public SearchResultInformation()
      {

      }
    }


    /// <summary>
    /// Palette indices written as integers to a text box fill's ForeColorIndex in
    /// MarkSearchResultInShapes.
    /// </summary>
    private enum ExcelColors
    {
      Black = 0,
      White = 1,
      Red = 2,
      LightGreen = 3, // V3.5
      Blue = 4,
      Yellow = 5,
      Magenta = 6,
      Cyan = 7,
      Aqua = 49,
      BlackCustom = 64,
      BlueCustom = 12,
      Blue_grey = 54,
      Bright_green = 11,
      Brown = 60,
      Dark_blue = 18,
      Dark_green = 58,
      Dark_red = 16,
      Dark_teal = 56,
      Dark_yellow = 19,
      Gold = 51,
      Green = 17,
      Grey_25_percent = 22,
      Grey_40_percent = 55,
      Grey_50_percent = 23,
      Grey_80_percent = 63,
      Indigo = 62,
      Lavender = 46,
      Light_blue = 48,
      Light_green = 42,
      Light_orange = 52,
      Light_turquoise = 41,
      Light_yellow = 43,
      Lime = 50,
      Olive_green = 59,
      Orange = 53,
      Pale_blue = 44,
      Pink = 14,
      Plum = 61,
      Red2 = 10,
      Rose = 45,
      Sea_green = 57,
      Sky_blue = 40,
      Tan = 47,
      Teal = 21,
      Turquoise = 15,
      Violet = 20,
      WhiteCustom = 9,
      YellowCustom = 13
    }


    /// <summary>
    /// Rectangles of index search matches; rebuilt by every result initialization.
    /// </summary>
    private List<SearchResultInformation> SearchResults { get; set; }
    /// <summary>
    /// Rectangles of find box matches; cleared on every find term change.
    /// </summary>
    private List<SearchResultInformation> FindResults { get; set; }
    /// <summary>
    /// Per worksheet index, the cumulative pixel offsets of grid rows. Element i is the top of row
    /// i and the last element is the total height.
    /// </summary>
    private Dictionary<int, List<double>> RowSummedHeights { get; set; }
    /// <summary>
    /// Per worksheet index, the cumulative pixel offsets of grid columns. Element i is the left
    /// edge of column i and the last element is the total width.
    /// </summary>
    private Dictionary<int, List<double>> ColumnSummedWidths { get; set; }
    private void ExcelResult_WorkbookLoaded(object sender, WorkbookLoadedEventArgs args)
    {
      Logger.Debug("ExcelResultViewer:ExcelResult_WorkbookLoaded:Init");
      this.InitalizeSearchResults(this.CurrentGuid, this.HighlightDocNum);
      Logger.Debug("ExcelResultViewer:ExcelResult_WorkbookLoaded:Search Results initialized");

      SetZoomFactorToAllSheets();
      Logger.Debug("ExcelResultViewer:ExcelResult_WorkbookLoaded:Set Zoom Factor done");

      Logger.Debug("ExcelResultViewer:ExcelResult_WorkbookLoaded:Done");
    }

    /// <summary>
    /// For each sheet it activates the sheet, re-measures it, computes the summed offsets, and then
    /// marks matching text boxes and cells in yellow, collecting their rectangles. That order
    /// matters because marking reads the offsets. It then groups the results, schedules the first
    /// jump, and picks the tab. Any failure shows the document overlay, and the progress entry with
    /// this id is finished in all cases.
    /// </summary>
    private void InitalizeSearchResults(Guid id, int? docNum)
    {
      try
      {
        Logger.Debug("ExcelResultViewer:InitializeSearchResults");
        this.SearchResults = new List<SearchResultInformation>();
        this.JumpToSearchResultAfterInitialization = false;

        this.RowSummedHeights = new Dictionary<int, List<double>>();
        this.ColumnSummedWidths = new Dictionary<int, List<double>>();

        Dictionary<int, CellInfoTextBlocks[]> cellsInSheetViaIndex = new Dictionary<int, CellInfoTextBlocks[]>();
        foreach (var grid in ExcelResult.GridCollection.Values)
        {
          this.Dispatcher.Invoke(() =>
          {
            ExcelResult.SetActiveSheet(grid.SheetName);
            this.Dispatcher.Invoke(() => { });
            this.Dispatcher.Invoke(() =>
            {
              grid.InvalidateMeasure();
              grid.UpdateLayout();
              grid.Measure(new Size(2000, 2000));

              this.Dispatcher.Invoke(() =>
              {
                this.CalculateLineHeights(grid);
                MarkSearchResultInShapes(grid, SearchTerm, docNum, this.SearchResults, ExcelColors.Yellow);
                MarkSearchResultInCells(grid, cellsInSheetViaIndex, SearchTerm, docNum, this.SearchResults, Color.Yellow);
              });
            });
          });
        }

        // A non-empty grouping schedules the jump to the first result for the next layout pass.
        this.OrderedSearchResults = this.LayoutChanged(this.SearchResults);
        var sheets = this.OrderedSearchResults.FirstOrDefault();
        if (sheets != null)
        {
          this.JumpToSearchResultAfterInitialization = true;
        }

        // The metadata tab appears only when metadata exists, and each tab colour shows whether
        // that part has matches. The documents tab is chosen when there is no metadata, when the
        // preview has matches, or when a document number is highlighted. The metadata tab is
        // chosen only when metadata alone has matches.
        TabMetadata.Visibility = (Metadata.MetadataSet != null && Metadata.MetadataSet.Any()) ? Visibility.Visible : Visibility.Hidden;
        TabMetadataColor.Background = Metadata.HasSearchResults ? Brushes.Yellow : Brushes.Transparent;
        TabPreviewColor.Background = sheets != null ? Brushes.Yellow : Brushes.Transparent;
        if ((Metadata.MetadataSet == null || !Metadata.MetadataSet.Any() || sheets != null) || this.HighlightDocNum.HasValue)
        {
          TabControl.SelectedItem = TabDocuments;
        }
        else if (Metadata.HasSearchResults)
        {
          TabControl.SelectedItem = TabMetadata;
        }
        else
        {
          TabControl.SelectedItem = TabDocuments;
        }

        foreach (var kk in ExcelResult.GridCollection)
        {
          kk.Value.InvalidateCells(true);
        }

        this.ExcelResult.InvalidateVisual();

        // Forces the next layout pass to regroup and run the scheduled jump.
        this.LastWidth = 0.0;
        this.LastHeight = 0.0;
      }
      catch
      {
        this.ShowNoPreviewAvailable(NoPreviewType.Doc);
      }

      ProgressCircle.SetProgressStatusFinished(id);
    }

    /// <summary>
    /// Joins every cell as "address text", separated by the cell separator; for example A1 "foo"
    /// and B1 "bar" become "A1 foo", separator, "B1 bar". For each cell the searcher returns, it
    /// saves the cell's style, object, HTML and colour. It then paints the background and rewrites
    /// the HTML with match blocks in red and other text in black, and adds a rectangle for the cell
    /// or its whole merge area. An empty sheet joins to an empty string and is skipped.
    /// </summary>
    private CellRestoreInformation[] MarkSearchResultInCells(SpreadsheetGrid grid, Dictionary<int, CellInfoTextBlocks[]> cellsInSheetViaIndex, string searchTerm, int? docNum, List<SearchResultInformation> results, Color backColor)
    {
      List<CellRestoreInformation> restoreCells = new List<CellRestoreInformation>();

      IWorksheet currentSheet = grid.Worksheet;
      string searchValue = String.Join(" " + CellSeparator + " ", currentSheet.Cells.Select(x => x.AddressLocal + " " + x.DisplayText));
      if (searchValue.Length > 1)
      {
        var cellKeyValue = currentSheet.Cells.ToDictionary(x => x.AddressLocal, x => x.DisplayText);
        // Stored under the sheet's tab index in the dictionary the caller shares across all sheets
        // of one pass.
        cellsInSheetViaIndex[currentSheet.TabIndex] = ParserInitialization.GetLuceneSearcher().AllCellsResult(searchValue, searchTerm, docNum, CellSeparator, cellKeyValue);

        foreach (var res in cellsInSheetViaIndex[currentSheet.TabIndex])
        {
          // Captured before any change, so the restore puts back the original text and colour.
          restoreCells.Add(new CellRestoreInformation
          {
            CellBlockStyle = currentSheet[res.CellPos].CellStyle,
            CellBlockHtml = currentSheet[res.CellPos],
            CellText = currentSheet[res.CellPos].HtmlString,
            Color = currentSheet[res.CellPos].CellStyle.Color
          });

          currentSheet[res.CellPos].CellStyle.Color = backColor;

          // Ampersands are escaped before spaces become &nbsp;, so the entities added here are not
          // escaped again.
          string res2 = String.Join("", res.TextSplit.Select(x => x.BlockType == TextBlockType.Match ? "<span style=\"color:#FF0000;\">" + x.Text.Replace("&", "&amp;").Replace(" ", "&nbsp;") + "</span>" : "<span style=\"color:#000000;\">" + x.Text.Replace("&", "&amp;").Replace(" ", "&nbsp;") + "</span>"));
          // For example, a block "a & b" becomes a&nbsp;&amp;&nbsp;b inside its colour span.
          currentSheet[res.CellPos].HtmlString = res2;

          // A merged cell is recorded over its whole merge area, so grouping and scrolling cover
          // the visible merged block.
          if (currentSheet[res.CellPos].IsMerged)
          {
            var area = currentSheet[res.CellPos].MergeArea;
            results.Add(this.CalcCoordinates(grid.SheetName, grid.Worksheet.Index, area.Row, area.Column, area.LastRow, area.LastColumn, this.RowSummedHeights[grid.Worksheet.Index], this.ColumnSummedWidths[grid.Worksheet.Index]));
          }
          else
          {
            results.Add(this.CalcCoordinates(grid.SheetName, grid.Worksheet.Index, currentSheet[res.CellPos].Row, currentSheet[res.CellPos].Column, currentSheet[res.CellPos].Row, currentSheet[res.CellPos].Column, this.RowSummedHeights[grid.Worksheet.Index], this.ColumnSummedWidths[grid.Worksheet.Index]));
          }

        }
        ExcelResult.ActiveGrid.InvalidateCells(true);
        // Editing and alerts are switched off for the control once cells of a sheet have been
        // rewritten.
        ExcelResult.ActiveGrid.AllowEditing = false;
        ExcelResult.DisplayAlerts = false;
      }

      return restoreCells.ToArray();
    }

    /// <summary>
    /// Only shapes whose runtime type is named TextBoxShapeImpl are examined, and their anchor
    /// rows, columns, text and fill are read through reflection. Each text is searched on its own
    /// with an empty cell map. When the first returned entry contains a match block, the fill's
    /// fore colour index is set to backColor, the old value is saved for restoring, and the anchor
    /// range is recorded as a rectangle.
    /// </summary>
    private ShapeRestoreInformation[] MarkSearchResultInShapes(SpreadsheetGrid grid, string searchTerm, int? docNum, List<SearchResultInformation> results, ExcelColors backColor)
    {
      List<ShapeRestoreInformation> restoreShapes = new List<ShapeRestoreInformation>();

      IWorksheet currentSheet = grid.Worksheet;
      LuceneSearcher ls = ParserInitialization.GetLuceneSearcher();
      foreach (var shape in currentSheet.Shapes)
      {
        var shapeClass = shape.GetType();
        if (shapeClass.Name == "TextBoxShapeImpl")
        {
          int bottomRow = (int)shapeClass.GetProperty("BottomRow").GetValue(shape);
          int topRow = (int)shapeClass.GetProperty("TopRow").GetValue(shape);
          int leftColumn = (int)shapeClass.GetProperty("LeftColumn").GetValue(shape);
          int rightColumn = (int)shapeClass.GetProperty("RightColumn").GetValue(shape);

          var textProperty = shapeClass.GetProperty("Text");
          var textValue = textProperty.GetValue(shape);
          var lst = ls.AllCellsResult(textValue as string, searchTerm, docNum, CellSeparator, new Dictionary<string, string>());


          // Null when the searcher returned no entries or no text blocks; such shapes are left
          // unchanged.
          bool? hasMatches = lst.FirstOrDefault()?.TextSplit?.Any(x => x.BlockType == TextBlockType.Match);
          if (hasMatches.HasValue && hasMatches.Value)
          {
            var fillProperty = shapeClass.GetProperty("Fill");
            object fillValue = fillProperty.GetValue(shape);
            Type fillClass = fillValue.GetType();
            var foreColor = fillClass.GetProperty("ForeColorIndex");
            object oldColorValue = foreColor.GetValue(fillValue);
            foreColor.SetValue(fillValue, (int)backColor);

            restoreShapes.Add(new ShapeRestoreInformation
            {
              Object = fillValue,
              Property = foreColor,
              Value = oldColorValue
            });

            results.Add(this.CalcCoordinates(grid.SheetName, grid.Worksheet.Index, topRow, leftColumn, bottomRow, rightColumn, this.RowSummedHeights[grid.Worksheet.Index], this.ColumnSummedWidths[grid.Worksheet.Index]));
          }
        }
      }

      return restoreShapes.ToArray();
    }

    /// <summary>
    /// Cell state from before highlighting. The cell and its style are held as object because the
    /// restore sets HtmlString and Color on them through reflection.
    /// </summary>
    private class CellRestoreInformation
    {
      public String CellText { get; set; }
      public Color Color { get; set; }
      public Object CellBlockStyle { get; set; }
      public Object CellBlockHtml { get; set; }
    }

    /// <summary>
    /// A reflected property, the object that owns it, and the value to set back on it.
    /// </summary>
    private class ShapeRestoreInformation
    {
      public PropertyInfo Property;
      public Object Object;
      public Object Value;
    }

    /// <summary>
    /// Builds prefix sums of row heights and column widths for one sheet. For example, grid row
    /// heights 20, 15 and 15 give [0, 20, 35, 50]. Rows the grid cannot size use the worksheet
    /// height scaled by the average grid-to-worksheet ratio of the earlier rows, at least 0.1. Row
    /// heights come from ExcelResult.ActiveSheet, so callers make this grid's sheet active first.
    /// </summary>
    private void CalculateLineHeights(SpreadsheetGrid kk)
    {
      List<double> rowHeights = new List<double>();
      RowSummedHeights[kk.Worksheet.Index] = new List<double>();
      List<double> columnWidths = new List<double>();
      ColumnSummedWidths[kk.Worksheet.Index] = new List<double>();

      double summedRowHeight = 0.0;
      double summedColumnWidth = 0.0;

      List<double> exactRowHeights = new List<double>();
      double? defaultRowHeightFactor = null;

      // Covers grid rows 0 through the sheet's row count, so CalcCoordinates can read the offset
      // after the last used row.
      for (int row = 0; row <= ExcelResult.ActiveSheet.Rows.Length; row++)
      {
        double worksheetRowHeight = 0.0;
        double? gridRowHeight = null;
        if (row > 0)
        {
          worksheetRowHeight = ExcelResult.ActiveSheet.GetRowHeightInPixels(row);
        }
        if (row < kk.RowCount)
        {
          int valueSize = 0;
          gridRowHeight = kk.ScrollRows?.ScrollLinesHost?.GetSize(row, out valueSize);
        }

        if (gridRowHeight != null)
        {
          if (worksheetRowHeight > 0.0)
          {
            exactRowHeights.Add(gridRowHeight.Value / worksheetRowHeight);
          }
          RowSummedHeights[kk.Worksheet.Index].Add(summedRowHeight);
          summedRowHeight += gridRowHeight.Value;
          rowHeights.Add(gridRowHeight.Value);
        }
        else
        {
          RowSummedHeights[kk.Worksheet.Index].Add(summedRowHeight);

          if (defaultRowHeightFactor == null)
          {
            // Computed once, at the first row the grid cannot size, from the ratios gathered so
            // far. For example, two ratios of 1.25 make a 16 px sheet row count as 20.
            defaultRowHeightFactor = Math.Max(0.1, exactRowHeights.Sum() / exactRowHeights.Count);
          }

          double value = worksheetRowHeight * defaultRowHeightFactor.Value;

          summedRowHeight += value;
          rowHeights.Add(value);
        }
      }
      // The final total is appended so the index lastRow + 1 exists for the last row.
      RowSummedHeights[kk.Worksheet.Index].Add(summedRowHeight);

      for (int column = 0; column < kk.ColumnCount; column++)
      {
        int asd = 0;
        var gridColumnWidth = kk.ScrollColumns?.ScrollLinesHost?.GetSize(column, out asd);
        if (gridColumnWidth != null)
        {
          ColumnSummedWidths[kk.Worksheet.Index].Add(summedColumnWidth);
          summedColumnWidth += gridColumnWidth.Value;
          columnWidths.Add(gridColumnWidth.Value);
        }
        else
        {
          Console.WriteLine("BB");
        }
      }
      // The final total is appended so the index lastColumn + 1 exists for the last column.
      ColumnSummedWidths[kk.Worksheet.Index].Add(summedColumnWidth);
    }

    private int DetermineCellStart(double pos, double size, List<double> positions, double actualSize)
    {
      Logger.Debug("ExcelResultViewer:DetermineCellStart");
      int begin = 1;
      int start = 1;
      while (begin < positions.Count && positions[begin] <= pos)
      {
        start = begin;
        begin++;
      }

      double divider = 1.0;
      for (int i = start; i >= 1; i--)
      {
        double height = positions[start] - positions[i - 1];
        if (height > ((actualSize - size) / divider)) return Math.Min(i, start);
        divider = 2.0;
      }
      return Math.Min(1, start);
    }

    /// <summary>
    /// Takes the bounding box of a group and derives the column and row to scroll to from its left
    /// and top edges, its size, and the visible area. The pair is returned as (row, column). Any
    /// exception, such as a missing offset list, yields (0, 0).
    /// </summary>
    private (int, int) DetermineBestCoordinate(int worksheetIndex, SearchResultInformation[] resultSet)
    {
      try
      {
        Logger.Debug("ExcelResultViewer:DetermineBestCoordinate");
        var minX = resultSet.Min(x => x.Left);
        var maxX = resultSet.Max(x => x.Right);
        var width = maxX - minX;
        var minY = resultSet.Min(x => x.Top);
        var maxY = resultSet.Max(x => x.Bottom);
        var height = maxY - minY;

        var computedColumn = this.DetermineCellStart(minX, width, this.ColumnSummedWidths[worksheetIndex], this.GridActualWidth);
        var computedRow = this.DetermineCellStart(minY, height, this.RowSummedHeights[worksheetIndex], this.GridActualHeight);
        Logger.Debug("ExcelResultViewer:DetermineBestCoordinate End");
        return (computedRow, computedColumn);
      }
      catch (Exception) { }
      return (0, 0);
    }


    private SheetResult[] OrderedSearchResults { get; set; }
    private SheetResult[] OrderedFindResults { get; set; }
    /// <summary>
    /// Groups rectangles by worksheet index. It repeatedly takes the first remaining rectangle,
    /// gathers its neighbours with FindAnotherMatchingResult, and removes them, so each rectangle
    /// lands in exactly one group. Each group becomes a set with a computed scroll target, and the
    /// sheets are returned ordered by Index. For example, five matches where two lie far apart from
    /// the other three usually yield two sets.
    /// </summary>
    private SheetResult[] LayoutChanged(List<SearchResultInformation> searchResults)
    {
      Logger.Debug("ExcelResultViewer:LayoutChanged");
      Dictionary<int, SearchResultInformation[]> aa = searchResults.GroupBy(x => x.WorksheetIndex).ToDictionary(x => x.Key, x => x.ToArray());
      Dictionary<int, SearchResultInformation[][]> bb = new Dictionary<int, SearchResultInformation[][]>();

      foreach (var kk in aa)
      {
        var a = kk.Value;
        List<SearchResultInformation[]> ii = new List<SearchResultInformation[]>();
        while (a.Any())
        {
          var x = this.FindAnotherMatchingResult(a.First(), a.Skip(1).ToArray());
          // SearchResultInformation does not override equality, so Except removes exactly the
          // rectangle objects just grouped.
          a = a.Except(x).ToArray();
          ii.Add(x);
        }
        bb[kk.Key] = ii.ToArray();
      }

      string log = "";

      var searchResultSets = bb.Select(x => new SheetResult
      {
        Index = x.Key,
        ResultSets = x.Value.Select(y =>
        {
          var coords = this.DetermineBestCoordinate(x.Key, y);
          int row = coords.Item1;
          int col = coords.Item2;

          log += row + "/" + col + "    " + y.Min(z => z.Left) + "-" + y.Max(z => z.Right) + ", " + y.Min(z => z.Top) + "-" + y.Max(z => z.Bottom) + Environment.NewLine;

          // GridRow and GridColumn start at -1, which matches no scroll line index, until a jump
          // records the lines actually reached.
          var cell = new SingleResultSet
          {
            Row = row,
            Column = col,
            SearchResults = y,
            GridRow = -1,
            GridColumn = -1
          };

          return cell;
        }).ToArray()
      }).OrderBy(x => x.Index).ToArray();
      return searchResultSets;
    }



    /// <summary>
    /// Left and Top are the offsets at the first column and row, while Right and Bottom are the
    /// offsets just after the last ones. For example, rows 2 to 3 with offsets [0,20,40,55,70] give
    /// Top 40 and Bottom 70.
    /// </summary>
    private SearchResultInformation CalcCoordinates(string worksheetName, int worksheetIndex, int row, int column, int lastRow, int lastColumn, List<double> rowSummedHeights, List<double> columnSummedWidths)
    {
      Logger.Debug("ExcelResultViewer:CalcCoordinates");
      return new SearchResultInformation
      {
        Column = column,
        Row = row,
        WorksheetName = worksheetName,
        WorksheetIndex = worksheetIndex,

        Left = columnSummedWidths[column],
        Right = columnSummedWidths[lastColumn + 1],

        Top = rowSummedHeights[row],
        Bottom = rowSummedHeights[lastRow + 1],

        LastColumn = lastColumn,
        LastRow = lastRow
      };
    }

    /// <summary>
    /// Returns the first index whose offset is not below pos, plus one when begin is false. For
    /// example, offsets [0,20,40] and pos 25 give 2, or 3 when begin is false.
    /// </summary>
    private int FindGridPosition(double pos, List<double> summedPositions, bool begin)
    {
      Logger.Debug("ExcelResultViewer:FindGridPosition");
      int i = 0;
      while (i < summedPositions.Count && summedPositions[i] < pos) i++;
      return i + (begin ? 0 : 1);
    }

    /// <summary>
    /// All result groups of one worksheet; Index is the worksheet's Index, which is also used when
    /// jumping.
    /// </summary>
    private class SheetResult
    {
      public int Index { get; set; }
      public SingleResultSet[] ResultSets { get; set; }
    }

    /// <summary>
    /// Row and Column are the computed scroll target. GridRow and GridColumn hold the scroll lines
    /// the last jump actually reached, or -1 before any jump.
    /// </summary>
    private class SingleResultSet
    {
      public int Row { get; set; }
      public int Column { get; set; }
      public SearchResultInformation[] SearchResults { get; set; }
      public int GridColumn { get; set; }
      public int GridRow { get; set; }
    }

    /// <summary>
    /// Selects which overlay ShowNoPreviewAvailable reveals: the document overlay, the metadata
    /// overlay, or the general one.
    /// </summary>
    private enum NoPreviewType
    {
      Doc = 0,
      Meta = 1,
      All = 2
    }
  }
}
