/*
 * Shows a long list of DocumentSearchResult rows with a fixed pool of DocumentResult controls.
 * InitializeInternal must run first: it builds the pool and the collections. SetItems then lays
 * out one grid row per result, recording each result's height and offset. Each scroll pass gives
 * pooled controls to the results within half a viewport above or below the visible area and
 * returns the others to the pool. Heights are measured again when a control is assigned, so
 * offsets are recomputed after each pass. The selection is kept by result in selectedInfo, so it
 * survives recycling; a click raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using IndexCommons.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaction logic for VirtualScrollableList.xaml
    /// </summary>
    public partial class VirtualScrollableList : UserControl
    {
        public delegate void MySelectionChangedEventHandler(object sender, MySelectionChangedEventArgs e);

        public event MySelectionChangedEventHandler SelectionChanged;

        public DocumentResult? SelectedItem { get; private set; } = null;

        private DocumentSearchResult? selectedInfo = null;

        /// <summary>
        /// The key is the number of excerpts shown, clamped to 0..MaxExamples, so every key in that
        /// range must exist; its ActualHeight becomes the row height.
        /// </summary>
        public Dictionary<int, DocumentResult> ResultTemplateByNumberOfExcerpts { get; set; }
        private int MaxExamples { get; set; } = 5;
        public VirtualScrollableList()
        {
            InitializeComponent();
        }

        private Queue<DocumentResult> FreeItems { get; set; }
        private List<DocumentResult> AssignedItems { get; set; }

        private Dictionary<int, RowDefinition> ItemPosToRow { get; set; }

        public void InitializeInternal(Control referenceControl)
        {
            ItemPosToRow = new Dictionary<int, RowDefinition>();
            FreeItems = new Queue<DocumentResult>();
            AssignedItems = new List<DocumentResult>();
            // At most 100 results can hold a control at once, because FreeItems.Dequeue throws
            // when the pool is empty.
            for (int i = 0; i < 100; i++)
            {
                DocumentResult newItem = new DocumentResult(referenceControl)
                {
                    Visibility = Visibility.Collapsed
                };
                // The row set here is replaced with the result's row when the control is assigned.
                Grid.SetRow(newItem, 5);
                Grid.SetRowSpan(newItem, 1);
                newItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                ListGrid.Children.Add(newItem);
                FreeItems.Enqueue(newItem);
            }
        }

        /// <summary>
        /// Calls both pooled sets, so controls taken from the pool later match those already shown.
        /// </summary>
        public void SetupResultGrid(Control referenceControl)
        {
            foreach (var assignedItem in AssignedItems)
            {
                assignedItem.SetupResultGrid(referenceControl);
            }

            foreach (var freeItem in FreeItems)
            {
                freeItem.SetupResultGrid(referenceControl);
            }
        }

        private void SetHeight(double height)
        {
            ListGrid.Height = height;
        }

        private DocumentSearchResult[] ResultItems { get; set; }

        public void SetItems(DocumentSearchResult[] items)
        {
            SetHeight(items.Sum(i => i.ItemHeight));
            // ClearItems returns all assigned controls and removes the old rows before the new
            // rows are added.
            ClearItems();
            double myPos = 0;
            for (int i = 0; i < items.Length; i++)
            {
                RowDefinition row = new RowDefinition() { Height = new GridLength(items[i].ItemHeight) };
                ListGrid.RowDefinitions.Add(row);
                // ResultItemPos finds the row again when its height changes; ItemPos is the
                // running offset, e.g. heights 40, 60, 50 give offsets 0, 40, 100.
                ItemPosToRow[i] = row;
                items[i].ResultItemPos = i;
                items[i].ItemPos = myPos;
                myPos += items[i].ItemHeight;
            }
            ResultItems = items;
            // The first fill is delayed to Loaded priority so that the ScrollViewer has its
            // viewport size; the handler never reads its event argument.
            Dispatcher.BeginInvoke(new Action(() => ListScrollViewer_OnScrollChanged(ListScrollViewer, null)), DispatcherPriority.Loaded);
        }


        public void ResetItems(int maxExamples)
        {
            // MaxExamples is set after SetItems, and the delayed scroll pass still reads the new
            // value.
            if (ResultItems != null) { SetItems(ResultItems); }
            MaxExamples = maxExamples;
        }

        public void ClearItems()
        {
            ListGrid.RowDefinitions.Clear();
            foreach (DocumentResult documentResult in AssignedItems) 
            {
                FreeItems.Enqueue(documentResult);
                documentResult.Visibility = Visibility.Collapsed;
            }
            AssignedItems.Clear();
            ListScrollViewer.ScrollToTop();
        }

        private void ListScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Example: offset 1000 and viewport 400 give a window of 800 to 1600; a result counts
            // if any part of it lies within the window.
            double start = ListScrollViewer.VerticalOffset - ListScrollViewer.ViewportHeight / 2;
            double end   = ListScrollViewer.VerticalOffset + ListScrollViewer.ViewportHeight + ListScrollViewer.ViewportHeight / 2;
            if (ResultItems != null)
            {
                //get list of items that should be visible
                HashSet<DocumentSearchResult> shouldBeVisible =
                    ResultItems.Where(x => x.ItemPos + x.ItemHeight >= start && x.ItemPos <= end).ToHashSet();
                //find elements that should be hidden
                var hide = AssignedItems.Where(x => x.DocumentInfo.ItemPos + x.DocumentInfo.ItemHeight < start || x.DocumentInfo.ItemPos > end);
                // The lazy query is turned into a set before RemoveAll changes the list it reads.
                HashSet<DocumentResult> toBeRemoved = hide.ToHashSet();
                //hide those
                AssignedItems.RemoveAll(x => toBeRemoved.Contains(x));
                foreach (var item in toBeRemoved)
                {
                    FreeItems.Enqueue(item);
                    item.Visibility = Visibility.Collapsed;
                }
                //check those that should be added
                var toBeAdded = shouldBeVisible.Except(AssignedItems.Select(x => x.DocumentInfo));
                var count = toBeAdded.Count();
                // Built after the removals, so it holds only results that keep their control in
                // this pass.
                var dict = AssignedItems.ToDictionary(x => x.DocumentInfo, x => x);
                // PrepareData runs in parallel for every visible result, already assigned or not;
                // PreparePresentation below runs only for newly assigned ones, on the UI thread.
                Parallel.ForEach(shouldBeVisible, item =>
                {
                    item.PrepareData(item);
                });
                foreach (DocumentSearchResult item in shouldBeVisible)
                {                
                    if (!dict.ContainsKey(item))
                    {
                        DocumentResult freeElem = FreeItems.Dequeue();
                        Grid.SetRow(freeElem, item.ResultPosition);
                        // When the selected result scrolls back in, SelectedItem moves to the
                        // control that now shows it.
                        if (item == selectedInfo) SelectedItem = freeElem;
                        freeElem.Background = item == selectedInfo ? new SolidColorBrush(Color.FromArgb(0x66, 0x00, 0x78, 0xD7)) : item.ResultPosition%2 == 0 ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.WhiteSmoke;
                        item.PreparePresentation(item);
                        freeElem.SetData(item, "abc",0, MaxExamples);
                        int numExamples = item.Excerpts.Count;
                        // Example: MaxExamples 5 and 8 excerpts use template 5; the row takes that
                        // template's height, which moves the rows after it.
                        item.ItemHeight = ResultTemplateByNumberOfExcerpts[numExamples < 0 ? 0 : numExamples > MaxExamples ? MaxExamples : numExamples].ActualHeight;
                        if (ItemPosToRow.TryGetValue(item.ResultItemPos, out var row))
                        {
                            row.Height = new GridLength(item.ItemHeight);
                        }
                        freeElem.Visibility = Visibility.Visible;
                        AssignedItems.Add(freeElem);
                    }
                }
                //adjust height and positions of all elements
                SetHeight(ResultItems.Sum(i => i.ItemHeight));
                // Offsets are rebuilt from the new heights, and the next scroll pass tests its
                // window against them.
                double myPos = 0;
                for (int i = 0; i < ResultItems.Length; i++)
                {
                    ResultItems[i].ItemPos = myPos;
                    myPos += ResultItems[i].ItemHeight;
                }
            }
        }

        private void ListGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks are handled only when the routed event's Source is a DocumentResult.
            if (e.Source is DocumentResult item)
            {
                DocumentResult? oldSelectedItem = this.SelectedItem;
                this.SelectedItem = e.Source as DocumentResult;
                selectedInfo = item.DocumentInfo;
                foreach (DocumentResult element in AssignedItems)
                {
                    // Only assigned controls are repainted; free ones get their colour when
                    // assigned.
                    element.Background = element == this.SelectedItem ? new SolidColorBrush(Color.FromArgb(0x66, 0x00, 0x78, 0xD7)) : element.DocumentInfo.ResultPosition % 2 == 0 ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.WhiteSmoke;
                }
                if (SelectionChanged != null)
                {
                    var removedItemsList = new List<DocumentResult>();
                    var addedItemsList = new List<DocumentResult>();
                    // Each list holds at most one control; clicking the selected row again reports
                    // it as both removed and added.
                    if (oldSelectedItem != null) removedItemsList.Add(oldSelectedItem);
                    if (this.SelectedItem != null) addedItemsList.Add(this.SelectedItem);
                    SelectionChanged?.Invoke(this, new MySelectionChangedEventArgs(removedItemsList,addedItemsList));
                }
            }
        }

    }

    /// <summary>
    /// RemovedItems holds the control selected before the click, AddedItems the one selected by it.
    /// </summary>
    public class MySelectionChangedEventArgs : System.EventArgs
    {
        public MySelectionChangedEventArgs(List<DocumentResult> removedItems, List<DocumentResult> addedItems)
        {
            this.AddedItems = addedItems;
            this.RemovedItems = removedItems;
        }
        public List<DocumentResult> AddedItems { get; }
        public List<DocumentResult> RemovedItems { get; }
    }
}
