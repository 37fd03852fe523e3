/*
 * Provides a tooltip body whose title, description and shortcut text live in dependency
 * properties, with the control as its own DataContext so its markup can bind to them. The font
 * size has its own property defaulting to 14, and the shortcut panel can be collapsed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    public partial class TTooltip : UserControl
    {
        /// <summary>
        /// Each text property defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TooltipTitleProperty = DependencyProperty.Register("TooltipTitle", typeof(string), typeof(TTooltip), new PropertyMetadata(""));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(TTooltip), new PropertyMetadata(""));
        public static readonly DependencyProperty ShortcutProperty = DependencyProperty.Register("Shortcut", typeof(string), typeof(TTooltip), new PropertyMetadata(""));
        /// <summary>
        /// This binds two-way by default, so a binding without an explicit Mode also writes changes
        /// back to its source; AffectsRender requests a new render on change.
        /// </summary>
        public static readonly DependencyProperty TFontSizeProperty = DependencyProperty.Register("TFontSize", typeof(double), typeof(TTooltip), new FrameworkPropertyMetadata(14.0, OnTFontSizeChanged) { BindsTwoWayByDefault = true, DefaultValue = 14.0, Journal = true, AffectsRender = true });

        /// <summary>
        /// This reads true only while the panel is Collapsed; a Hidden panel reads as false.
        /// </summary>
        public bool HideShortcut { get => ShortcutPanel.Visibility == Visibility.Collapsed; set => ShortcutPanel.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        public string TooltipTitle
        {
            get => (string)GetValue(TooltipTitleProperty);
            set
            {
                SetValue(TooltipTitleProperty, value);
            }
        }
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }
        public string Shortcut
        {
            get => (string)GetValue(ShortcutProperty);
            set
            {
                SetValue(ShortcutProperty, value);
            }
        }
        public double TFontSize
        {
            get => (double)GetValue(TFontSizeProperty);
            set
            {
                SetValue(TFontSizeProperty, value);
            }
        }
        private static void OnTFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Writes the new value back to the same property; setting an equal value raises no
            // further change, so this does not recurse.
            TTooltip tooltip = (TTooltip)d;
            tooltip.TFontSize = (double)e.NewValue;
        }

        public TTooltip()
        {
            InitializeComponent();
            // Makes bindings in the markup resolve against this control's own properties.
            DataContext = this;
            TFontSize = 14.0;
        }
    }
}
