/*
 * A user control that shows a square link button with a tooltip, and passes a click on the button
 * to subscribers of ExternalLinkButtonClick. Its button size is a dependency property whose change
 * callback moves the inner OpenFileViewBox. The tooltip's font size follows the FontSizeChanged
 * event of MainWindow.StartupWindow when that window exists. Title and Description are write-only
 * and are passed straight to the tooltip.
 */
using Fenvalio.Helper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaction logic for ExternalLink.xaml
    /// </summary>
    public partial class ExternalLink
    {

        /// <summary>
        /// Defaults to 48, and each change of this value makes the callback recompute the icon
        /// margin from it.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthAndHeightProperty = DependencyProperty.Register(
            nameof(ButtonWidthAndHeight), typeof(double), typeof(ExternalLink), new PropertyMetadata(48.0, OnButtonWidthAndHeightChanged)
        );

        public static readonly DependencyProperty ExtTitleTextProperty = DependencyProperty.Register(
            nameof(ExtTitleText), typeof(string), typeof(ExternalLink), new PropertyMetadata("")
        );

        public static readonly DependencyProperty ExtBodyTextProperty = DependencyProperty.Register(
            nameof(ExtBodyText), typeof(string), typeof(ExternalLink), new PropertyMetadata("")
        );

        public static readonly DependencyProperty ExtShortcutProperty = DependencyProperty.Register(
            nameof(ExtShortcut), typeof(string), typeof(ExternalLink), new PropertyMetadata("")
        );

        

        public ExternalLink() {
            InitializeComponent();
            ButtonWidthAndHeight = 48.0;
            // The control is its own DataContext, so its XAML can bind to the dependency
            // properties declared here.
            DataContext = this;

            // If no startup window exists yet, nothing is subscribed and the tooltip keeps its own
            // default font size.
            var w = MainWindow.StartupWindow;
            if (w != null)
            {
                w.FontSizeChanged += ExternalLink_FontSizeChanged;
                this.ExternalLinkTooltip.TFontSize = w.FontSize;
            }
            
        }

        public event RoutedEventHandler ExternalLinkButtonClick;

        private void ExternalLink_FontSizeChanged(object sender, FontSizeChangedEventArgs e)
        {
            this.ExternalLinkTooltip.TFontSize = e.NewValue;
        }

        public string Title
        {
            set => ExternalLinkTooltip.TooltipTitle = value;
        }
        public string Description
        {
            set => ExternalLinkTooltip.Description = value;
        }
        
        static void OnButtonWidthAndHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var c = (ExternalLink) d;
            
            // The left margin is a third of the size and the top is (size − 12) × 7/22 + 3. For 48
            // that gives 16 and about 14.45.
            c.OpenFileViewBox.Margin = new Thickness(c.ButtonWidthAndHeight/3, (c.ButtonWidthAndHeight-12)*7/22 + 3, 0, 0);
        }

        public double ButtonWidthAndHeight {
            get => (double) GetValue(ButtonWidthAndHeightProperty);
            set => SetValue(ButtonWidthAndHeightProperty, value);
        }

        public string ExtTitleText {
            get => (string) GetValue(ExtTitleTextProperty);
            set => SetValue(ExtTitleTextProperty, value);
        }

        public string ExtBodyText {
            get => (string) GetValue(ExtBodyTextProperty);
            set => SetValue(ExtBodyTextProperty, value);
        }

        public string ExtShortcut {
            get => (string) GetValue(ExtShortcutProperty);
            set => SetValue(ExtShortcutProperty, value);
        }

        private void LinkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Passes on the inner button's routed event args with this control as sender. Nothing
            // happens when no handler is attached.
            ExternalLinkButtonClick?.Invoke(this, e);
        }
    }
}
