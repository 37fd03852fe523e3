/*
 * Wraps a list inside a scroll viewer, exposing its items and scrolling a chosen item to the
 * vertical centre of the viewport.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.BasicControls
{
	/// <summary>
	/// Interaction logic for AlternativeList.xaml
	/// </summary>
	public partial class AlternativeList : UserControl
	{
		public AlternativeList()
		{
			InitializeComponent();
		}

		public void ScrollIntoView(FrameworkElement item)
		{
			ResultListStackPanel.UpdateLayout();
			ResultListStackPanel.UpdateLayout();
			// Scroll the list to the FrameworkElement
			int index = ResultListStackPanel.Items.IndexOf(item);
			// Assumes every item has this item's height: index 3 at height 20 gives top 60; a
			// 100-high viewport gives offset 40, so the list scrolls to 20.
			double itemTop = index * (item.ActualHeight);
			double offset = (ListBoxScrollViewer.ViewportHeight - item.ActualHeight) / 2;
			this.ListBoxScrollViewer.ScrollToVerticalOffset(itemTop - offset);
		}
		public ItemCollection Items
		{
			get { return ResultListStackPanel.Items; }
		}
	}
}
