/*
 * A WPF user control that shows a toolbar of navigation buttons plus a page-number box and a find
 * box, and passes clicks and Enter presses on to its host through public events. The constructor
 * hooks each button's Click to a private handler that re-raises the matching event. A flags value,
 * CurrentNavigationSet, decides which button groups are visible, and ResetLayout applies it.
 * SetBoxAndFontSize resizes the icons and rebuilds both text boxes, then reapplies any key-binding
 * action the host supplied through SetBindingAction, so those bindings follow the new boxes.
 */
using System.Windows;
using System.Windows.Input;
using Syncfusion.Windows.Controls.Input;

namespace Fenvalio
{
	/// <summary>
	/// Interaction logic for ResultNavigation.xaml
	/// </summary>
	public partial class ResultNavigation : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Each value is a distinct power of two so groups combine as bit flags; for example
		/// PageNumbers | FindInDocument is 2 | 32 = 34, and VisibilityFromGroup tests one group
		/// with a bitwise AND.
		/// </summary>
		public enum NavigationGroup
		{
			ResultNavigation = 1,
			PageNumbers = 2,
			ZoomInOut = 4,
			FontProp = 8,
			MovementSelection = 16,
			FindInDocument = 32,
			CopyText = 64,
			AI = 128
		}

		public event RoutedEventHandler PreviousResultClicked;
		public event RoutedEventHandler NextResultClicked;
		public event RoutedEventHandler PreviousPageClicked;
		public event RoutedEventHandler NextPageClicked;
		public event RoutedEventHandler ZoomLargerClicked;
		public event RoutedEventHandler ZoomSmallerClicked;
		public event RoutedEventHandler FontProportionalClicked;
		public event RoutedEventHandler FontFixedClicked;
		public event RoutedEventHandler MovementClicked;
		public event RoutedEventHandler SelectionClicked;
		/// <summary>
		/// Raised only when Enter is released in the page box and its text parses as an integer.
		/// </summary>
		public event PageNumberEventHandler PageNumberChanged;
		/// <summary>
		/// Raised when Enter is released in the find box, carrying the box's current text.
		/// </summary>
		public event TextModifiedEventHandler FindTermChanged;
		public event RoutedEventHandler PreviousFindClicked;
		public event RoutedEventHandler NextFindClicked;
		public event RoutedEventHandler CopySelectionClicked;
		public event RoutedEventHandler SimilaritySearchClicked;
		public event RoutedEventHandler ChatClicked;
		public event RoutedEventHandler SummaryClicked;

		/// <summary>
		/// Backing value for CurrentPageNumber, starting at 1; typing in the page box does not
		/// change it, only the property setter does.
		/// </summary>
		int InternalCurrentPageNumber = 1;
		/// <summary>
		/// The -1 starting values make the first SetBoxAndFontSize call differ from the stored
		/// sizes for any real size, so that call always applies.
		/// </summary>
		private double lastFontSize = -1;
		private double lastBoxSize = -1;
		/// <summary>
		/// The initial true is only the field value; no button is enabled or disabled until
		/// SelectionMode is assigned.
		/// </summary>
		private bool selectionMode = true;
		private bool propFont = false;

		public int CurrentPageNumber
		{
			get => InternalCurrentPageNumber;
			set
			{
				InternalCurrentPageNumber = value;
				((System.Windows.Controls.TextBox)PageNumber).Text = InternalCurrentPageNumber.ToString();
			}
		}

		public int PageNumberValue { get; set; } = 1;

		/// <summary>
		/// When we enter selection mode, enable the movement button and disable the selection button.
		/// </summary>
		public bool SelectionMode
		{
			get => selectionMode; set
			{
				selectionMode = value;
				// After this runs exactly one of the two buttons is enabled, and EnDisableButton
				// also recolours each button's icon.
				EnDisableButton("Movement", selectionMode);
				EnDisableButton("Selection", !selectionMode);
			}
		}


		/// <summary>
		/// When entering proportional mode, enable the fixed font button and disable the proportional font button.
		/// </summary>
		public bool UsePropFont
		{
			get => propFont; set
			{
				propFont = value;
				EnDisableButton("FontFixed", propFont);
				EnDisableButton("FontProportional", !propFont);

			}
		}

		/// <summary>
		/// Assigning a new set re-runs ResetLayout at once, so panel visibility always follows the
		/// flags.
		/// </summary>
		public NavigationGroup CurrentNavigationSet { get => currentSet; set { currentSet = value; ResetLayout(); } }

		/// <summary>
		/// The default turns on every group except AI, so SetUpAINavigation collapses the AI panel
		/// unless the host adds that flag.
		/// </summary>
		private NavigationGroup currentSet = NavigationGroup.ResultNavigation |
				NavigationGroup.PageNumbers |
				NavigationGroup.ZoomInOut |
				NavigationGroup.FontProp |
				NavigationGroup.MovementSelection |
				NavigationGroup.FindInDocument |
				NavigationGroup.CopyText;


		/// <summary>
		/// Visible when any bit of group is present in the current set; e.g. with set 3
		/// (ResultNavigation | PageNumbers) and group 4, 3 &amp; 4 = 0 gives Collapsed.
		/// </summary>
		Visibility VisibilityFromGroup(NavigationGroup group) => (CurrentNavigationSet & group) != 0 ? Visibility.Visible : Visibility.Collapsed;

		public void ResetLayout()
		{
			// PageNumbers and FindInDocument each drive two panels that toggle together; the AI
			// panel is handled by SetUpAINavigation, not here.
			ResultNavigationStackPanel.Visibility = VisibilityFromGroup(NavigationGroup.ResultNavigation);
			PageNumbers.Visibility = VisibilityFromGroup(NavigationGroup.PageNumbers);
			PageNumbers2.Visibility = VisibilityFromGroup(NavigationGroup.PageNumbers);
			ZoomInOut.Visibility = VisibilityFromGroup(NavigationGroup.ZoomInOut);
			FontProp.Visibility = VisibilityFromGroup(NavigationGroup.FontProp);
			MovementSelection.Visibility = VisibilityFromGroup(NavigationGroup.MovementSelection);
			FindInDocument.Visibility = VisibilityFromGroup(NavigationGroup.FindInDocument);
			FindInDocument2.Visibility = VisibilityFromGroup(NavigationGroup.FindInDocument);
			CopySelectionPanel.Visibility = VisibilityFromGroup(NavigationGroup.CopyText);
		}

		public void SetUpAINavigation(IndexCommons.Models.Settings aaset)
		{
			// The AI panel shows only when AI is in use or configured and the current set also
			// holds the AI flag; otherwise it is collapsed.
			if (aaset.AISettings.UseAI || aaset.AISettings.IsAIConfigured() )
				AIPanel.Visibility = VisibilityFromGroup(NavigationGroup.AI);
			else
				AIPanel.Visibility = Visibility.Collapsed;
		}

		public void SetBoxAndFontSize(double box, double fontSize, bool isPageNumbers = true)
		{
			// Skipping unchanged sizes avoids re-creating both text boxes on every call.
			if (box != lastBoxSize || lastFontSize != fontSize) // BoxSize can stay the same if we change font size.
			{
				lastBoxSize = box;
				lastFontSize = fontSize;

				NextResultTooltip.TFontSize = fontSize;
				PreviousResultTooltip.TFontSize = fontSize;
				PreviousPageTooltip.TFontSize = fontSize;
				NextPageTooltip.TFontSize = fontSize;
				ZoomInTooltip.TFontSize = fontSize;
				ZoomOutTooltip.TFontSize = fontSize;
				ProportionalTooltip.TFontSize = fontSize;
				FixedTooltip.TFontSize = fontSize;
				MovementTooltip.TFontSize = fontSize;
				SelectionTooltip.TFontSize = fontSize;

				// Every icon view box is made square, box by box.
				NextResultViewBox.Height = box;
				NextResultViewBox.Width = box;
				PreviousResultViewBox.Height = box;
				PreviousResultViewBox.Width = box;

				NextPageViewBox.Height = box;
				NextPageViewBox.Width = box;
				PreviousPageViewBox.Height = box;
				PreviousPageViewBox.Width = box;

				ZoomLargerViewBox.Width = box;
				ZoomLargerViewBox.Height = box;
				ZoomSmallerViewBox.Width = box;
				ZoomSmallerViewBox.Height = box;

				FontProportionalViewBox.Width = box;
				FontProportionalViewBox.Height = box;
				FontFixedViewBox.Width = box;
				FontFixedViewBox.Height = box;

				MovementViewBox.Width = box;
				MovementViewBox.Height = box;
				SelectionViewBox.Width = box;
				SelectionViewBox.Height = box;

				PreviousFindResultViewBox.Width = box;
				PreviousFindResultViewBox.Height = box;
				NextFindResultViewBox.Width = box;
				NextFindResultViewBox.Height = box;

				CopySelectionViewBox.Width = box;
				CopySelectionViewBox.Height = box;

				SimilaritySearchViewBox.Width = box;
				SimilaritySearchViewBox.Height = box;

				ChatViewBox.Width = box;
				ChatViewBox.Height = box;

				SummaryViewBox.Width = box;
				SummaryViewBox.Height = box;

				// The typed text is kept, then a new layout and box replace the old ones; FindText
				// and FindSearchTerm are repointed so later calls such as
				// SetFindTextBoxErrorMessage act on the new pair.
				string text = FindSearchTerm.Text;
				(var srt, var ft) = CreateNewSearchTermTextBox(text, Properties.Resources.Resources_SearchTerm, SearchTermChanged, "SearchTerm", fontSize);
				FindText = srt;
				FindSearchTerm = ft;
				FindTermContainer.Children.Clear();
				FindTermContainer.Children.Add(FindText);

				// Same rebuild for the page box, with a chapter hint instead of a page hint when
				// isPageNumbers is false.
				text = PageNumber.Text;
				(srt, ft) = CreateNewSearchTermTextBox(text,
					isPageNumbers ? Properties.Resources.Resources_PageNumber : Properties.Resources.Resources_ChapterNumber,
					PageNumberChangedEvent, "PageNumber", fontSize);
				PageNumberLayout = srt;
				PageNumber = ft;
				// The top margin grows with the icon size: box 50 gives (50 - 30) * 0.9 = 18, box
				// 30 gives 0, and a box under 30 gives a negative margin.
				var marginSpacing = new Thickness(0, (box - 30) * .9, 0, 0);
				PageNumberContainer.Margin = marginSpacing;
				FindTermContainer.Margin = marginSpacing;
				PageNumberContainer.Children.Clear();
				PageNumberContainer.Children.Add(PageNumberLayout);
				// The new boxes carry none of the host's bindings, so the stored action is applied
				// again.
				SetKeyBindings();
			}

		}

		// Keeping the text color at black is problematic for dark mode.
		// So we will change the text color of the icon when the button is disabled.
		private void EnDisableButton(string name, bool enable)
		{
			// Both elements are found by name, the icon under the button name plus "Icon", e.g.
			// "Movement" and "MovementIcon"; the code relies on both existing.
			System.Windows.Controls.Button button = FindName(name) as System.Windows.Controls.Button;
			Icons.IconBase icon = FindName(name + "Icon") as Icons.IconBase;

			button.IsEnabled = enable;
			if (enable)
			{
				icon.DrawColor = System.Windows.Media.Colors.Black;
			}
			else
			{
				icon.DrawColor = System.Windows.Media.Colors.White;
			}
		}

		/// <summary>
		/// Builds a hinted input layout around a new text box; a null text leaves the box empty and
		/// a null handler adds no KeyUp listener.
		/// </summary>
		private (Syncfusion.UI.Xaml.TextInputLayout.SfTextInputLayout, SfTextBoxExt) CreateNewSearchTermTextBox(string text, string hint, System.Windows.Input.KeyEventHandler eventMethod, string name, double fontSize)
		{
			var layout = new Syncfusion.UI.Xaml.TextInputLayout.SfTextInputLayout();
			layout.FocusVisualStyle = null;
			layout.Hint = hint;
			layout.Margin = new Thickness(10, 5, 10, 5);
			layout.Name = "FindText";

			var textBox = new SfTextBoxExt();
			textBox.VerticalAlignment = VerticalAlignment.Bottom;
			textBox.FocusVisualStyle = null;
			textBox.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
			textBox.Name = name;
			// Right-to-left when either the installed UI culture or the current thread's UI
			// culture reads right to left.
			textBox.FlowDirection = (System.Globalization.CultureInfo.InstalledUICulture.TextInfo.IsRightToLeft || System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
			if (text != null) textBox.Text = text;
			if (eventMethod != null) textBox.KeyUp += eventMethod;
			textBox.FontSize = fontSize;
			layout.InputView = textBox;
			return (layout, textBox);
		}

		/// <summary>
		/// Set by the host; applied to the page box and the find box each time they are created or
		/// the action changes.
		/// </summary>
		private System.Action<UIElement> KeyBindingAction { get; set; } = null;

		public ResultNavigation()
		{
			InitializeComponent();
			NextResult.Click += NextResult_Click;
			PreviousResult.Click += PreviousResult_Click;
			NextPage.Click += NextPage_Click;
			PreviousPage.Click += PreviousPage_Click;
			ZoomLarger.Click += ZoomLarger_Click;
			ZoomSmaller.Click += ZoomSmaller_Click;
			FontProportional.Click += FontProportional_Click;
			FontFixed.Click += FontFixed_Click;
			Movement.Click += Movement_Click;
			Selection.Click += Selection_Click;
			PreviousFindResult.Click += PreviousFindResult_Click;
			NextFindResult.Click += NextFindResult_Click;
			CopySelection.Click += CopySelection_Click;
			SimilaritySearch.Click += SimilaritySearch_Click;
			Chat.Click += Chat_Click;
            Summary.Click += Summary_Click;
            // Lets bindings in the XAML resolve against this control's own properties.
            DataContext = this;
			// Gives the find box from the XAML the same direction rule that
			// CreateNewSearchTermTextBox applies to rebuilt boxes.
			FindSearchTerm.FlowDirection = (System.Globalization.CultureInfo.InstalledUICulture.TextInfo.IsRightToLeft || System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
		}

        private void Chat_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber a click does nothing; this handler and the others like it pass
            // the clicked button on as sender.
            if (ChatClicked != null)
            {
                this.ChatClicked(sender, e);
            }
        }

		private void Summary_Click(object sender, RoutedEventArgs e)
		{
			if (SummaryClicked != null)
			{
				this.SummaryClicked(sender, e);
			}
		}

        private void SimilaritySearch_Click(object sender, RoutedEventArgs e)
        {
            if (SimilaritySearchClicked != null)
            {
                this.SimilaritySearchClicked(sender, e);
            }
        }

        private void CopySelection_Click(object sender, RoutedEventArgs e)
		{
			if (CopySelectionClicked != null)
			{
				this.CopySelectionClicked(sender, e);
			}

		}

		/// <summary>
		/// Shows the error, puts the caret at position when it is zero or more, and focuses the
		/// box; the previous and next find buttons stay hidden until SetNumSearchResults shows
		/// them.
		/// </summary>
		public void SetFindTextBoxErrorMessage(string message, int position)
		{
			FindText.ErrorText = message;
			FindText.HasError = true;
			if (position >= 0)
			{
				FindSearchTerm.SelectionStart = position;
				FindSearchTerm.SelectionLength = 0;
			}
			FindSearchTerm.Focus();
			PreviousFindResult.Visibility = Visibility.Collapsed;
			NextFindResult.Visibility = Visibility.Collapsed;
		}

		public void ClearFindTextBoxError()
		{
			FindText.ErrorText = "";
			FindText.HasError = false;
		}

		/// <summary>
		/// Clearing the text raises no FindTermChanged, since only an Enter key release does.
		/// </summary>
		public void ClearFindTextBox()
		{
			FindSearchTerm.Text = "";
			ClearFindTextBoxError();
			PreviousFindResult.Visibility = Visibility.Collapsed;
			NextFindResult.Visibility = Visibility.Collapsed;
		}

		private void NextFindResult_Click(object sender, RoutedEventArgs e)
		{
			if (NextFindClicked != null)
			{
				this.NextFindClicked(sender, e);
			}
		}

		private void PreviousFindResult_Click(object sender, RoutedEventArgs e)
		{
			if (PreviousFindClicked != null)
			{
				this.PreviousFindClicked(sender, e);
			}
		}

		private void ZoomSmaller_Click(object sender, RoutedEventArgs e)
		{
			if (ZoomSmallerClicked != null)
			{
				this.ZoomSmallerClicked(sender, e);
			}
		}

		private void ZoomLarger_Click(object sender, RoutedEventArgs e)
		{
			if (ZoomLargerClicked != null)
			{
				this.ZoomLargerClicked(sender, e);
			}
		}

		private void FontFixed_Click(object sender, RoutedEventArgs e)
		{
			if (FontFixedClicked != null)
			{
				this.FontFixedClicked(sender, e);
			}
		}

		private void FontProportional_Click(object sender, RoutedEventArgs e)
		{
			if (FontProportionalClicked != null)
			{
				this.FontProportionalClicked(sender, e);
			}
		}

		private void Movement_Click(object sender, RoutedEventArgs e)
		{
			if ( MovementClicked != null)
			{
				this.MovementClicked(sender, e);
			}
		}

		private void Selection_Click(object sender, RoutedEventArgs e)
		{
			if (SelectionClicked != null)
			{
				this.SelectionClicked(sender, e);
			}
		}

		/// <summary>
		/// The result and page handlers pass this control as sender, not the clicked button.
		/// </summary>
		private void PreviousResult_Click(object sender, RoutedEventArgs e)
		{
			if (PreviousResultClicked != null)
			{
				this.PreviousResultClicked(this, e);
			}
		}

		private void NextResult_Click(object sender, RoutedEventArgs e)
		{
			if (NextResultClicked != null)
			{
				this.NextResultClicked(this, e);
			}
		}

		private void PreviousPage_Click(object sender, RoutedEventArgs e)
		{
			if (PreviousPageClicked != null)
			{
				this.PreviousPageClicked(this, e);
			}
		}

		private void NextPage_Click(object sender, RoutedEventArgs e)
		{
			if (NextPageClicked != null)
			{
				this.NextPageClicked(this, e);
			}
		}

		private void SetKeyBindings()
		{
			if (KeyBindingAction != null)
			{
				// Both boxes get the action, so host bindings reach the page box and the find box
				// alike.
				KeyBindingAction(PageNumber);
				KeyBindingAction(FindSearchTerm);
			}

		}

		/// <summary>
		/// The action is stored and applied at once, so it takes effect whether it is set before or
		/// after SetBoxAndFontSize.
		/// </summary>
		public void SetBindingAction(System.Action<UIElement> action)
		{
			KeyBindingAction = action;
			SetKeyBindings();
		}

		public void SetNumSearchResults(int numResults)
		{
			// Zero or a negative count hides both find buttons.
			if (numResults > 0)
			{
				PreviousFindResult.Visibility = Visibility.Visible;
				NextFindResult.Visibility = Visibility.Visible;
			}
			else
			{
				PreviousFindResult.Visibility = Visibility.Collapsed;
				NextFindResult.Visibility = Visibility.Collapsed;
			}
		}

		private void SearchTermChanged(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Attached to KeyUp, so the event fires when Enter is released; other keys are
			// ignored.
			if (e.Key == Key.Enter)
			{
				if (FindTermChanged != null)
				{
					FindTermChanged(this, new TextModifiedEventArgs(FindSearchTerm.Text));
				}
			}
		}

		private void PageNumberChangedEvent(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				if (PageNumberChanged != null)
				{
					// Text that is not an integer, such as empty or "abc", raises nothing, and
					// CurrentPageNumber is not updated here either way.
					if (int.TryParse(PageNumber.Text, out int pageNum))
						PageNumberChanged(this, new PageNumberEventArgs(pageNum));

				}
			}
		}
	}
}
