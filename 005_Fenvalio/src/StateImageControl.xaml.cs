/*
 * Draws a clickable tri-state toggle as a stack of icons, one per state, showing at most one at a
 * time. On Loaded, six icons are built in plus or minus form according to IconType and named after
 * StateEnum values. SetNewState derives the state from IsDisabled, IsChecked and the hover flag,
 * and ShowState reveals the matching icon by opacity. Property callbacks, mouse enter and leave,
 * and mouse down all go through SetNewState, so calls made before Loaded find no icons and change
 * nothing visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for StateImageControl.xaml
    /// </summary>
    public partial class StateImageControl : UserControl
    {
        /// <summary>
        /// Nullable, so null can mean indeterminate; it defaults to false and binds two-way, so the
        /// toggle done in MouseDown is written back to a bound source.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(StateImageControl),
                                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsCheckedChanged))
                                    { DefaultValue = false,
                                    BindsTwoWayByDefault = true,
                                        Journal = true, AffectsRender = true
                                    });
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        /// <summary>
        /// Hover flag set by MouseEnter and MouseLeave; it selects the highlighted variant of the
        /// current state and, being a plain property, cannot be bound.
        /// </summary>
        private bool IsHighlight { set; get; }
        public static readonly DependencyProperty IsDisabledProperty =
            DependencyProperty.Register("IsDisabled", typeof(bool), typeof(StateImageControl),
                                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsDisabledChanged))
                                {
                                    DefaultValue = false,
                                    BindsTwoWayByDefault = true,
                                    Journal = true,
                                    AffectsRender = true
                                });
        public bool IsDisabled
        {
            get { return (bool)GetValue(IsDisabledProperty); }
            set { SetValue(IsDisabledProperty, value); }
        }

        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the control loads; changing it
        /// later does not rebuild the icons.
        /// </summary>
        public enum StateType {Plus, Minus}
        public StateType IconType { get; set; }

        /// <summary>
        /// Icon names come from these values through ToString, so renaming a member changes which
        /// icon ShowState matches; Disabled has no icon, so selecting it hides them all.
        /// </summary>
        private enum StateEnum
        {
            Unchecked,
            UncheckedHighlighted,
            Checked,
            CheckedHighlighted,
            Indeterminate,
            IndeterminateHighlighted,
            Disabled
        }

        public event RoutedEventHandler Click;

        public StateImageControl()
        {
            InitializeComponent();
            Loaded += StateImageControl_Loaded;
        }

        /// <summary>
        /// Runs on every IsChecked change, whether from a binding or from MouseDown, and redraws
        /// the icon.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stateImageControl = (StateImageControl)d;
            stateImageControl.IsChecked = (bool?)e.NewValue;
            stateImageControl.SetNewState();
        }
        private static void OnIsDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stateImageControl = (StateImageControl)d;
            stateImageControl.IsDisabled = (bool)e.NewValue;
            stateImageControl.SetNewState();
        }

        private void StateImageControl_Loaded(object sender, EventArgs e)
        {
            // Both branches add the same six states in the same order, differing only in shape and
            // brush; checked states use the filled shape, and indeterminate states reuse the
            // outline with the checked brushes.
            if (IconType == StateType.Plus)
            {
                IconGrid.Children.Add(new Icons.PlusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0xa0, 0xa0, 0xa0)))
                    { Name = StateEnum.Unchecked.ToString() });
                IconGrid.Children.Add(new Icons.PlusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0xc0, 0xc0, 0xc0)))
                    { Name = StateEnum.UncheckedHighlighted.ToString() });
                IconGrid.Children.Add(new Icons.PlusFilled(new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0xc0, 0x00)))
                    { Name = StateEnum.Checked.ToString() });
                IconGrid.Children.Add(new Icons.PlusFilled(new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0xff, 0x00)))
                    { Name = StateEnum.CheckedHighlighted.ToString() });
                IconGrid.Children.Add(new Icons.PlusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0xc0, 0x00)))
                    { Name = StateEnum.Indeterminate.ToString() });
                IconGrid.Children.Add(new Icons.PlusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0xff, 0x00)))
                    { Name = StateEnum.IndeterminateHighlighted.ToString() });
            }
            else
            {
                IconGrid.Children.Add(new Icons.MinusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0xa0, 0xa0, 0xa0)))
                    { Name = StateEnum.Unchecked.ToString() });
                IconGrid.Children.Add(new Icons.MinusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0xc0, 0xc0, 0xc0)))
                    { Name = StateEnum.UncheckedHighlighted.ToString() });
                IconGrid.Children.Add(new Icons.MinusFilled(new SolidColorBrush(Color.FromArgb(0xff, 0xc0, 0x00, 0x00)))
                    { Name = StateEnum.Checked.ToString() });
                IconGrid.Children.Add(new Icons.MinusFilled(new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x00, 0x00)))
                    { Name = StateEnum.CheckedHighlighted.ToString() });
                IconGrid.Children.Add(new Icons.MinusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0xc0, 0x0, 0x00)))
                    { Name = StateEnum.Indeterminate.ToString() });
                IconGrid.Children.Add(new Icons.MinusOutline(new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x00, 0x00)))
                    { Name = StateEnum.IndeterminateHighlighted.ToString() });
            }

            SetNewState();
        }

        /// <summary>
        /// Gives opacity 1 to the child whose Name matches the state and 0 to all others; while
        /// IsEnabled is false every icon gets 0.
        /// </summary>
        private void ShowState(StateEnum state)
        {
            foreach (Control c in IconGrid.Children)
            {
                c.Opacity = (c.Name == state.ToString() && IsEnabled) ? 1 : 0;
            }
        }

        /// <summary>
        /// Checks IsDisabled first, then IsChecked as null, true or otherwise false; each of those
        /// three picks its highlighted variant while IsHighlight is set.
        /// </summary>
        private void SetNewState()
        {
            if (IsDisabled)
            {
                ShowState(StateEnum.Disabled);
            }
            else if (IsChecked == null)
            {
                if (IsHighlight)
                    ShowState(StateEnum.IndeterminateHighlighted);
                else
                    ShowState(StateEnum.Indeterminate);
            }
            else if (IsChecked == true)
            {
                if (IsHighlight)
                    ShowState(StateEnum.CheckedHighlighted);
                else
                    ShowState(StateEnum.Checked);
            }
            else
            {
                if (IsHighlight)
                    ShowState(StateEnum.UncheckedHighlighted);
                else
                    ShowState(StateEnum.Unchecked);
            }
        }

        /// <summary>
        /// Ignored while IsEnabled is false; IsDisabled is not checked here, but SetNewState still
        /// shows Disabled in that case.
        /// </summary>
        private void MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsEnabled)
            {
                IsHighlight = true;
                SetNewState();
            }
        }

        private void MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsEnabled)
            {
                IsHighlight = false;
                SetNewState();
            }
        }

        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Needs both the control's own IsDisabled to be false and the framework's IsEnabled to
            // be true.
            if(!IsDisabled && IsEnabled)
            {
                // Nullable negation turns null into null, which GetValueOrDefault makes false, so
                // indeterminate goes to unchecked, true to false and false to true.
                IsChecked = (!IsChecked).GetValueOrDefault();
                // Raised after the new value is set, so handlers see the updated IsChecked.
                if (Click != null)
                {
                    Click(this, e);
                }
            }
        }
    }
}
