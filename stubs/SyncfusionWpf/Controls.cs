// Stands in for Syncfusion's WPF ComboBoxAdv, SfRangeSlider and SfGridSplitter, which are not served.
// Plain WPF ComboBox, Slider and GridSplitter; only the members the callers use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Input")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls")]

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>Items, SelectedItem/Index/Value and SelectionChanged come from ComboBox.</summary>
    public class ComboBoxAdv : ComboBox
    {
    }
}

namespace Syncfusion.Windows.Controls.Input
{
    /// <summary>Minimum, Maximum, Value, ValueChanged and the thumb's drag events come from Slider.</summary>
    public class SfRangeSlider : Slider
    {
        /// <summary>Slider's default range 0-10 would cut the font sizes (12 by default) set without one.</summary>
        public SfRangeSlider() { Maximum = 100; }
    }
}

namespace Syncfusion.Windows.Controls
{
    /// <summary>DragCompleted comes from GridSplitter; MoveSplitter moves it by code.</summary>
    public class SfGridSplitter : GridSplitter
    {
        /// <summary>
        /// Moves the splitter by delta pixels (positive: right) by shifting width from the column on
        /// one side to the column on the other, keeping both star-sized so they still share later
        /// resizes. The move stops at either column's edge. A splitter outside a Grid, or without a
        /// column on both sides, does not move.
        /// </summary>
        public void MoveSplitter(double delta)
        {
            if (Parent is not Grid grid)
                return;
            int column = Grid.GetColumn(this);
            if (column < 1 || column + 1 >= grid.ColumnDefinitions.Count)
                return;
            var left = grid.ColumnDefinitions[column - 1];
            var right = grid.ColumnDefinitions[column + 1];
            delta = Math.Clamp(delta, -left.ActualWidth, right.ActualWidth);
            left.Width = new GridLength(left.ActualWidth + delta, GridUnitType.Star);
            right.Width = new GridLength(right.ActualWidth - delta, GridUnitType.Star);
        }
    }
}
