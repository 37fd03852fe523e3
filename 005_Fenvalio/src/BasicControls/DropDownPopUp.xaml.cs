/*
 * Shows a filtered, clickable list of recent search terms in a popup below an edit control, each
 * row with a delete button that appears on hover. Assigning EditControl hooks its focus, key and
 * text events, so each focus gain or text change calls ShowList, which merges LastSearches
 * case-insensitively, keeps rows containing the current text and decides whether the popup opens.
 * Up and Down move the highlight through AllItems. Enter copies the highlighted row into the text
 * box, while a mouse click copies the row and raises LastSearchSelected. The trash button raises
 * LastSearchDeleted with its row's text. EditControl must be an SfTextBoxExt, and it must be
 * assigned before LastSearches or ContainingWindow reactivation, because both read its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Syncfusion.Windows.Controls.Input;
using Fenvalio.Icons;
using Syncfusion.Windows.Shared;
using IndexCommons.Models;
using System.Windows.Data;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using TextBlock = System.Windows.Controls.TextBlock;
using Settings = IndexCommons.Models.Settings;

namespace Fenvalio.BasicControls;

public partial class DropDownPopUp : UserControl
{
    /// <summary>
    /// Window whose move, activate and deactivate events drive the popup's position and open state.
    /// </summary>
    private Window _window;

    /// <summary>
    /// Its text is read through an `as SfTextBoxExt` cast that is dereferenced directly, so this
    /// must be that control type.
    /// </summary>
    private Control _editControl;

    /// <summary>
    /// Raw history, which may hold case variants of one term; CleanUpLastSearches merges them
    /// before display.
    /// </summary>
    private LastSearch[] _lastSearches;

    /// <summary>
    /// Control the popup is placed under and whose width it copies.
    /// </summary>
    private Control _target;

    public delegate void SearchTermEventHandler(object sender, SearchTermEventArgs e);

    /// <summary>
    /// Raised only for mouse clicks on a row; choosing a row with Enter fills the text without
    /// raising it.
    /// </summary>
    public event SearchTermEventHandler LastSearchSelected;

    /// <summary>
    /// Carries the row's text; the control does not remove the row itself.
    /// </summary>
    public event SearchTermEventHandler LastSearchDeleted;

    /// <summary>
    /// Text grid of the keyboard-highlighted row; null means no highlight.
    /// </summary>
    private Grid _currentSelectedItem = null;

    /// <summary>
    /// Text grids of the shown rows in display order; MoveSelectionUp and MoveSelectionDown index
    /// into this list.
    /// </summary>
    private List<Grid> AllItems = new List<Grid>();

    public Window ContainingWindow
    {
        get
        {
            return _window;
        }
        set
        {
            _window = value;
            // Moving the window re-nudges the popup so it follows its placement target.
            _window.LocationChanged += _window_LocationChanged;

            // Losing activation closes the popup.
            _window.Deactivated += (object sender, EventArgs args) => { IsOpen = false; };
            _window.Activated += (object sender, EventArgs args) =>
            {
                // Reopens on reactivation only if the text box still holds focus, filtered by its
                // current text.
                if(_editControl.IsFocused) ShowList((_editControl as SfTextBoxExt).Text);
            };
        }
    }

    private void GotFocusEventHandler(object sender, RoutedEventArgs args)
    {
        ShowList((_editControl as SfTextBoxExt).Text);
    }

    private void LostFocusEventHandler(object sender, RoutedEventArgs args)
    {
        IsOpen = false;
    }


    public Control EditControl
    {
        get
        {
            return _editControl;
        }
        set
        {
            // Reassigning the same control returns early, so its handlers are not attached twice.
            if (_editControl == value) return;

            if (_editControl != null)
            {
                // Detaching the old control stops it from driving this popup.
                _editControl.GotFocus -= GotFocusEventHandler;
                _editControl.LostFocus -= LostFocusEventHandler;
                _editControl.PreviewKeyDown -= _editControl_KeyDown;
                (_editControl as SfTextBoxExt).TextChanged -= _editControl_TextInput;
            }

            _editControl = value;

            _editControl.GotFocus += GotFocusEventHandler;
            _editControl.LostFocus += LostFocusEventHandler;
            // The tunnelling preview event sees Up, Down and Enter before the text box handles
            // them.
            _editControl.PreviewKeyDown += _editControl_KeyDown;
            (_editControl as SfTextBoxExt).TextChanged += _editControl_TextInput;
        }
    }

    private void _editControl_TextInput(object sender, TextChangedEventArgs e)
    {
        ShowList((_editControl as SfTextBoxExt).Text);
    }

    /// <summary>
    /// Enter with no highlighted row is left unhandled and passes through to the text box.
    /// </summary>
    private void _editControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Up)
        {
            MoveSelectionUp();
        }
        else if (e.Key == Key.Down)
        {
            MoveSelectionDown();
        }
        else if (e.Key == Key.Enter)
        {
            if (CurrentSelectedItem != null)
            {
                // Setting Text fires TextChanged, which rebuilds the list and clears the
                // highlight; if the chosen term is then the only match and equals the text, the
                // popup closes.
                SetTextAndStartSearch(((CurrentSelectedItem.Children[0]) as TextBlock).Text, false);
                e.Handled = true;
            }
        }
    }



    /// <summary>
    /// The sender is the row's text grid, whose first child is the TextBlock built in AddItem.
    /// </summary>
    private void ItemClicked(object sender, MouseButtonEventArgs e)
    {
        if (sender != null && sender is Grid)
        {
            string t = (((sender as Grid).Children[0]) as TextBlock).Text;
            SetTextAndStartSearch(t, true);
        }
    }

    /// <summary>
    /// The text is set before the event is raised, so listeners see the list already refiltered.
    /// </summary>
    private void SetTextAndStartSearch(string text, bool startSearch)
    {
        if (_editControl is SfTextBoxExt)
        {
            (_editControl as SfTextBoxExt).Text = text;
            if (startSearch) SendLastSearchStart(text);
        }
    }

    public LastSearch[] LastSearches
    {
        get
        {
            return _lastSearches;
        }
        set
        {
            _lastSearches = value;
            // Assigning the history immediately refilters against the current text.
            ShowList((_editControl as SfTextBoxExt).Text);
        }
    }

    /// <summary>
    /// Builds one row as a Layout grid with a star text column and an auto trash column, appends it
    /// to ItemList and returns the text grid, which is what AllItems and the highlight track.
    /// </summary>
    private Grid AddItem(string a)
    {
        Grid Layout = new Grid();
        Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
        Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });

        // A transparent, rather than null, background lets the padded area receive mouse input.
        TextBlock textBlock = new TextBlock() { Padding = new Thickness(10, 5, 10, 5), Background = Brushes.Transparent, Text = a };
        textBlock.VerticalAlignment = VerticalAlignment.Center;


        Grid textBlockGrid = new Grid();
        textBlockGrid.MouseEnter += SetHoverBrush;
        textBlockGrid.MouseLeave += SetNormalBrush;
        textBlockGrid.MouseLeftButtonUp += ItemClicked;
        Grid.SetColumn(textBlockGrid, 0);
        Grid.SetColumnSpan(textBlockGrid, 1);
        textBlockGrid.Children.Add(textBlock);

        // Hidden rather than Collapsed keeps the button's space reserved, so the row does not
        // shift when it appears.
        Button trashCan = new Button() { Name = "DeleteEntry", BorderThickness = new Thickness(0), Background = Brushes.Transparent, Visibility = Visibility.Hidden, Padding = new Thickness(5) };
        Viewbox trashCanVb = new Viewbox() { Margin = new Thickness(5), Width = 10, Height = 10 };
        trashCan.Content = trashCanVb;

        // set the binding on Viewbox to DropDownPopUp.TrashCanDropDownWidthAndHeight
        Binding trashcanSizeBinding = new Binding
        {
            Source = this,
            Path = new PropertyPath(nameof(TrashCanDropDownWidthAndHeight)),
            Mode = BindingMode.OneWay
        };
        // Both dimensions bind to one property, so the icon stays square; the binding replaces the
        // 10 set above.
        trashCanVb.SetBinding(Viewbox.WidthProperty, trashcanSizeBinding);
        trashCanVb.SetBinding(Viewbox.HeightProperty, trashcanSizeBinding);

        // Marking the press handled stops the Button's own press handling; deletion runs on
        // release instead.
        trashCan.PreviewMouseLeftButtonDown += TrashcanPreview_Click;
        trashCan.PreviewMouseLeftButtonUp += Trashcan_MouseLeftButtonDown;

        Trashcan t = new Trashcan();
        Grid TrashCanGrid = new Grid();

        // Hidden elements get no mouse input, so this transparent overlay in the trash cell is
        // what shows the button on hover.
        Grid TrashCanForegroundLayout = new Grid();
        TrashCanForegroundLayout.Background = Brushes.Transparent;
        TrashCanGrid.Children.Add(TrashCanForegroundLayout);
        TrashCanGrid.Children.Add(trashCan);            

        Grid.SetColumn(TrashCanGrid, 1);
        Grid.SetColumnSpan(TrashCanGrid, 1);

        Style s = new Style(typeof(Button));
        Trigger tr = new Trigger { Property = Button.IsMouseOverProperty, Value = true };
        Setter st = new Setter { Property = Button.BackgroundProperty, Value = HoverBrush };
        tr.Setters.Add(st);
        s.Triggers.Add(tr);
        trashCan.Style = s;

        // The text grid takes the button's actual height, so both columns line up.
        Binding b = new Binding("ActualHeight") { Source = trashCan };
        textBlockGrid.SetBinding(HeightProperty, b);

        trashCanVb.Child = t;

        Layout.Children.Add(TrashCanGrid);

        ItemList.Children.Add(Layout);

        Layout.Children.Add(textBlockGrid);

        // Entering or leaving the text grid, the overlay or the button toggles that row's trash
        // button.
        trashCan.MouseEnter += ShowTrashcan;
        trashCan.MouseLeave += HideTrashcan;
        TrashCanForegroundLayout.MouseEnter += ShowTrashcan;
        TrashCanForegroundLayout.MouseLeave += HideTrashcan;
        textBlockGrid.MouseEnter += ShowTrashcan;
        textBlockGrid.MouseLeave += HideTrashcan;

        return textBlockGrid;
    }


    /// <summary>
    /// Wired to the button's PreviewMouseLeftButtonUp. SearchForObject enters only Grids, so the
    /// icon inside the Button is skipped and the single TextBlock found is the row's text.
    /// </summary>
    private void Trashcan_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (LastSearchDeleted != null)
        {
            DoActionOnObject(sender, typeof(TextBlock), obj =>
            {
                string text = (obj as TextBlock).Text;
                LastSearchDeleted.Invoke(this, new SearchTermEventArgs() { SearchTerm = text });
            });
        }
    }


    private void TrashcanPreview_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
    }


    /// <summary>
    /// The setter clears every row's background, including any hover tint, then paints the new row;
    /// assigning null only clears.
    /// </summary>
    private Grid CurrentSelectedItem
    {
        get { return _currentSelectedItem; }
        set
        {
            _currentSelectedItem = value;
            foreach(Grid item in AllItems)
            {
                item.Background = Brushes.Transparent;
            }
            if (_currentSelectedItem != null)
            {
                _currentSelectedItem.Background = SelectionBrush;
            }

        }
    }

    /// <summary>
    /// Both use the same blue, but alpha 102 against 60 makes the selected row more opaque than a
    /// hovered one.
    /// </summary>
    static private Brush SelectionBrush = new SolidColorBrush(Color.FromArgb(102, 0, 120, 215));
    static private Brush HoverBrush = new SolidColorBrush(Color.FromArgb(60, 0, 120, 215));

    private void SetHoverBrush(object sender, MouseEventArgs e)
    {
        (sender as Grid).Background = HoverBrush;
    }

    /// <summary>
    /// On leave, the highlighted row gets its selection colour back instead of going transparent.
    /// </summary>
    private void SetNormalBrush(object sender, MouseEventArgs e)
    {
        (sender as Grid).Background = sender == CurrentSelectedItem?  SelectionBrush: Brushes.Transparent;
    }


    private void ShowTrashcan(object sender, MouseEventArgs e)
    {
        ShowHideTrashcan(sender, true);
    }

    private void HideTrashcan(object sender, MouseEventArgs e)
    {
        ShowHideTrashcan(sender, false);
    }

    /// <summary>
    /// Toggles every Button under the sender's row; the trash button is the only one in that tree.
    /// </summary>
    private static void ShowHideTrashcan(object sender, bool showTrashcan)
    {
        DoActionOnObject(sender, typeof(Button), obj =>
        {
            (obj as Button).Visibility = showTrashcan ? Visibility.Visible : Visibility.Hidden;
        });
    }

    /// <summary>
    /// Climbs Parent links to the element whose parent is a StackPanel, which is the row's Layout
    /// grid, then searches that grid. If no StackPanel ancestor exists, sender ends as null and
    /// nothing runs.
    /// </summary>
    private static void DoActionOnObject(object sender, Type objectType, Action<object> action)
    {
        while (sender != null)
        {
            if ((sender as FrameworkElement).Parent is StackPanel) break;
            else sender = (sender as FrameworkElement).Parent;
        }
        if (sender != null)
        {
            SearchForObject(sender, objectType, action);
        }
    }

    /// <summary>
    /// Depth-first: a matching child gets the action and is not entered, nested Grids are searched,
    /// and other elements are not entered.
    /// </summary>
    private static void SearchForObject(object sender, Type objectType, Action<object> action)
    {
        foreach (var item in (sender as Grid).Children)
        {
            if (objectType.IsInstanceOfType(item))
            {
                action.Invoke(item);
            }
            else if (item is Grid)
            {
                SearchForObject(item, objectType, action);
            }
        }
    }

    /// <summary>
    /// Rebuilds from scratch each time: detaches handlers from old rows, dedupes the history, then
    /// adds matching rows.
    /// </summary>
    private void ShowList(string filter)
    {
        ItemList.Children.Clear();

        var validSearches = CleanUpLastSearches(LastSearches).ToArray();

        foreach (Grid item in AllItems)
        {
            item.MouseEnter -= SetHoverBrush;
            item.MouseLeave -= SetNormalBrush;
            item.MouseLeftButtonUp -= ItemClicked;

        }
        AllItems.Clear();
            
        foreach (LastSearch searchTerm in validSearches)
        {
            // An empty filter matches every term, so up to 20 rows are shown.
            if (searchTerm.Term.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
            {
                var item = AddItem(searchTerm.Term);
                AllItems.Add(item);
            }

        }

        // The popup opens only when it offers more than the typed text, focus is held and the
        // setting allows it. For example, filter "abc" with only "ABC" closes it, while "abc" and
        // "abcd" may open it. An exception here leaves IsOpen as it was.
        try
        {
            if (AllItems.Count > 1 || (AllItems.Count == 1 && !((AllItems[0].Children[0]) as TextBlock).Text.Equals(filter, StringComparison.InvariantCultureIgnoreCase)))
            {
                CurrentSelectedItem = null;
                var settings = Settings.Load();
                IsOpen = _editControl.IsFocused && settings.ShowLastSearchTermsWindow;
            }
            else
            {
                CurrentSelectedItem = null;
                IsOpen = false;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Groups terms case-insensitively, keeping the first-seen spelling and the newest date, then
    /// sorts newest first and keeps 20. Example: an older "Foo" and a newer "foo" become one "Foo"
    /// carrying the newer date.
    /// </summary>
    public static IEnumerable<LastSearch> CleanUpLastSearches(IEnumerable<LastSearch> lastSearches)
    {
        return lastSearches.GroupBy(x => x.Term, StringComparer.InvariantCultureIgnoreCase).Select(x => new LastSearch() { Term = x.Key, LastSearchDate = x.Max(y => y.LastSearchDate) }).OrderByDescending(x => x.LastSearchDate).Take(20);
    }


    /// <summary>
    /// Setting a different offset and restoring it makes the popup recompute its position against
    /// its placement target.
    /// </summary>
    private void _window_LocationChanged(object sender, EventArgs e)
    {
        PopupItem.HorizontalOffset = 0.1;
        PopupItem.HorizontalOffset = 0;
    }

    public DropDownPopUp()
    {
        InitializeComponent();
    }

    /// <summary>
    /// With no highlight, IndexOf gives -1, so ndx is -2 and the highlight stays null; from the
    /// first row, Up clears it.
    /// </summary>
    public void MoveSelectionUp()
    {
        var ndx = AllItems.IndexOf(CurrentSelectedItem) - 1;
        CurrentSelectedItem = ndx < 0 ? null : AllItems[ndx];
    }

    private void SendLastSearchStart(string term)
    {
        if (LastSearchSelected != null) LastSearchSelected.Invoke(this, new SearchTermEventArgs() { SearchTerm = term });
    }

    /// <summary>
    /// With no highlight, -1 + 1 selects the first row; at the last row the highlight stays put.
    /// </summary>
    public void MoveSelectionDown()
    {
        var ndx = AllItems.IndexOf(CurrentSelectedItem) + 1;
        if (ndx < AllItems.Count)
        {
            CurrentSelectedItem = AllItems[ndx];
        }
    }

    public bool IsOpen
    {
        get
        {
            return PopupItem.IsOpen;
        }
        set
        {
            PopupItem.IsOpen = value;
        }
    }


    /// <summary>
    /// Moves the SizeChanged subscription to the new control and anchors the popup to it.
    /// </summary>
    public Control Target
    {
        get
        {
            return _target;
        }
        set
        {
            if (_target == value) return;

            if (_target != null)
            {
                _target.SizeChanged -= _target_SizeChanged;
            }

            _target = value;

            _target.SizeChanged += _target_SizeChanged;
            PopupItem.PlacementTarget = _target;
        }
    }

    /// <summary>
    /// Matches the popup's width to the target's, then forces it to reposition.
    /// </summary>
    private void _target_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        PopupItem.Width = _target.ActualWidth;
        PopupItem.HorizontalOffset = 0.1;
        PopupItem.HorizontalOffset = 0;
    }


    public double TrashCanDropDownWidthAndHeight
    {
        get { return (double)GetValue(ButtonWidthAndHeightProperty); }
        set { SetValue(ButtonWidthAndHeightProperty, value); }
    }

    /// <summary>
    /// Registered under the CLR property's name so the path binding in AddItem resolves; the
    /// default size is 16.
    /// </summary>
    public static readonly DependencyProperty ButtonWidthAndHeightProperty = DependencyProperty.Register("TrashCanDropDownWidthAndHeight", typeof(double), typeof(DropDownPopUp),
    new PropertyMetadata(16.0));
}
