/*
 * Wraps a background ComboBox that holds the items and the selection. DefaultItem shows the
 * display text of the selected item, and FrontCombo's minimum width sets the control's width.
 * Selection changes, closing the dropdown and the explicit setters all go through
 * InitChangeOfSelectedItem. That method refreshes the text, stores CurrentSelection and re-raises
 * SelectionChanged with this control as the sender. The DataContext points at the control itself,
 * so its XAML can bind to properties such as ComboBoxLabelText.
 */
using Fenvalio.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
	/// <summary>
	/// Interaktionslogik für ComboBoxExt.xaml
	/// </summary>
	public partial class ComboBoxExt : UserControl
	{
		/// <summary>
		/// Only used to build synthetic SelectionChangedEventArgs for selection changes made in
		/// code and for closing the dropdown.
		/// </summary>
		public static readonly RoutedEvent DummyComboBoxEvent = EventManager.RegisterRoutedEvent("DummyComboBox", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboBoxExt));
		public event RoutedEventHandler DropDownOpened;
		public event SelectionChangedEventHandler SelectionChanged;

		public ComboBoxItem CurrentSelection { get; set; }
		public object CurrentValue { get; set; }
		public string ComboBoxLabelText { get; set; }

		public ComboBoxExt()
		{
			InitializeComponent();
			DefaultItem.Content = "";
			this.DataContext = this;
		}

		public void AddItem(ComboBoxItem item)
		{
			try
			{
				BackgroundCombo.Items.Add(item);
			}
			catch { }
		}

		/// <summary>
		/// Any exception, such as an index beyond Items.Count, is swallowed and the list stays as
		/// it was.
		/// </summary>
		public void InsertItem(int insertIndex, ComboBoxItem item)
		{
			try
			{
				BackgroundCombo.Items.Insert(insertIndex, item);
			}
			catch { }
		}

		public void RemoveItem(ComboBoxItem item)
		{
			try
			{
				BackgroundCombo.Items.Remove(item);
			}
			catch { }
		}

		public int IndexOf(ComboBoxItem item)
		{
			return BackgroundCombo.Items.IndexOf(item);
		}

		public void ClearItems()
		{
			BackgroundCombo.Items.Clear();
		}

		public System.Windows.Controls.ItemCollection Items
		{
			get { return BackgroundCombo.Items; }
		}

		public double ContainerWidth
		{
			get
			{
				return FrontCombo.MinWidth;
			}
			set
			{
				FrontCombo.MinWidth = value;
			}
		}

		/// <summary>
		/// Runs the selection-changed path even when the selection did not change, with an empty
		/// removed list and the current SelectedValue as the only added item.
		/// </summary>
		private void DropDownClosed(object sender, EventArgs e)
		{
			InitChangeOfSelectedItem(new SelectionChangedEventArgs(DummyComboBoxEvent, new List<object>(), new List<object>() { BackgroundCombo.SelectedValue }));
		}

		public void SetSelection(object newSelection)
		{
			// Unlike SetSelectionIndex and SetSelectedItem, this setter is not followed by an
			// explicit call to the change handler.
			BackgroundCombo.SelectedItem = newSelection;
		}

		public void SetSelectionIndex(int index)
		{
			BackgroundCombo.SelectedIndex = index;
			ComboboxSelectionChanged(
				BackgroundCombo,
				new SelectionChangedEventArgs(DummyComboBoxEvent, new List<object>(), new List<object>() { BackgroundCombo.SelectedValue }));
		}

		public void SetSelectedItem(ComboBoxItem item)
		{
			BackgroundCombo.SelectedItem = item;
			ComboboxSelectionChanged(
				BackgroundCombo,
				new SelectionChangedEventArgs(DummyComboBoxEvent, new List<object>(), new List<object>() { BackgroundCombo.SelectedValue }));
			BackgroundCombo.IsDropDownOpen = false;
		}

		public void ComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			InitChangeOfSelectedItem(e);
		}

		private void InitChangeOfSelectedItem(SelectionChangedEventArgs e)
		{
			var item = BackgroundCombo.SelectedItem as IAdditionalInfo;
			if (item != null)
			{
				DefaultItem.Content = item.DisplayText;
			}
			else
			{
				DefaultItem.Content = "";
			}

			// Null when nothing is selected or when the selected item is not a ComboBoxItem.
			this.CurrentSelection = BackgroundCombo.SelectedItem as ComboBoxItem;
			if (SelectionChanged != null)
			{
				SelectionChanged(this, e);
			}
		}

		private void DropDownOpenedEvent(object sender, EventArgs e)
		{
			if (DropDownOpened != null)
				DropDownOpened(this, new RoutedEventArgs());
		}
	}
}
