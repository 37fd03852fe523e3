/*
 * A link-style button control that raises ExternalLinkButtonClick when its inner button is
 * clicked, with a tooltip whose text comes from the write-only Title and Description properties.
 * DataContext is the control itself, so its XAML binds directly to the Ext* dependency properties.
 * The tooltip font size follows the startup main window's FontSizeChanged event if that window
 * exists when the control is built.
 */
using System.Windows;
using System.Windows.Controls;
using Fenvalio.Helper;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaktionslogik für ExternalLink.xaml
    /// </summary>
    public partial class ExternalLink : UserControl
    {
        /// <summary>
        /// Button size in device-independent units, defaulting to 48; changing it repositions the
        /// icon through OnButtonWidthAndHeightChanged.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthAndHeightProperty = DependencyProperty.Register("ButtonWidthAndHeight", typeof(double), typeof(ExternalLink),
new PropertyMetadata(48d, OnButtonWidthAndHeightChanged));

        public static readonly DependencyProperty ExtTitleTextProperty = DependencyProperty.Register("ExtTitleText", typeof(string), typeof(ExternalLink), new PropertyMetadata(""));
        public static readonly DependencyProperty ExtBodyTextProperty = DependencyProperty.Register("ExtBodyText", typeof(string), typeof(ExternalLink), new PropertyMetadata(""));
        public static readonly DependencyProperty ExtShortcutProperty = DependencyProperty.Register("ExtShortcut", typeof(string), typeof(ExternalLink), new PropertyMetadata(""));
        public event RoutedEventHandler? ExternalLinkButtonClick;

        public ExternalLink()
        {
            InitializeComponent();
            ButtonWidthAndHeight = 48;
            this.DataContext = this;

            var mainWindow = MainWindow.StartupWindow;
            if (mainWindow != null)
            {
                mainWindow.FontSizeChanged += ExternalLink_FontSizeChanged;
                ExternalLinkTooltip.TFontSize = mainWindow.FontSize;
            }
        }

        private void ExternalLink_FontSizeChanged(object sender, FontSizeChangedEventArgs e)
        {
            ExternalLinkTooltip.TFontSize = e.NewValue;
        }

        public string Title
        {
            set { ExternalLinkTooltip.TooltipTitle = value; }
        }

        public string Description
        {
            set { ExternalLinkTooltip.Description = value; }
        }

        private static void OnButtonWidthAndHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExternalLink control)
            {
                // Places the icon relative to the button size. At 48 the left margin is 16 and the
                // top is (36 * 7 / 22) + 3, about 14.45, all computed in double arithmetic.
                control.OpenFileViewBox.Margin = new Thickness(control.ButtonWidthAndHeight/3, (control.ButtonWidthAndHeight - 12) * 7/22  + 3, 0, 0);
            }
        }

        public double ButtonWidthAndHeight
        {
            get { return (double)GetValue(ButtonWidthAndHeightProperty); }
            set { SetValue(ButtonWidthAndHeightProperty, value); }
        }

        public string ExtTitleText
        {
            get { return (string)GetValue(ExtTitleTextProperty); }
            set { SetValue(ExtTitleTextProperty, value); }
        }

        public string ExtBodyText
        {
            get { return (string)GetValue(ExtBodyTextProperty); }
            set { SetValue(ExtBodyTextProperty, value); }
        }

        public string ExtShortcut
        {
            get { return (string)GetValue(ExtShortcutProperty); }
            set { SetValue(ExtShortcutProperty, value); }
        }

        /// <summary>
        /// Forwards the inner button's click only when there are subscribers.
        /// </summary>
        private void LinkButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (ExternalLinkButtonClick != null)
            {
                ExternalLinkButtonClick(this, e);
            }
        }
    }
}
