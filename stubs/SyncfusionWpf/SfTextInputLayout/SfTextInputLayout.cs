// Stands in for Syncfusion's SfTextInputLayout (a labelled frame around an input control), which is not served.
// A ContentControl showing the hint above the input view and the error text below it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.TextInputLayout")]

namespace Syncfusion.UI.Xaml.TextInputLayout
{
    /// <summary>The XAML child (or InputView) is the input; Hint labels it and ErrorText shows
    /// under it while HasError is true.</summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentControl
    {
        private readonly TextBlock hint = new TextBlock { Foreground = Brushes.Gray };
        private readonly ContentPresenter input = new ContentPresenter();
        private readonly TextBlock error = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };

        public SfTextInputLayout()
        {
            var panel = new StackPanel();
            panel.Children.Add(hint);
            panel.Children.Add(input);
            panel.Children.Add(error);
            Content = panel;
        }

        public string Hint { get => hint.Text; set => hint.Text = value; }

        public UIElement InputView { get => input.Content as UIElement; set => input.Content = value; }

        public string ErrorText { get => error.Text; set => error.Text = value; }

        public bool HasError
        {
            get => error.Visibility == Visibility.Visible;
            set => error.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
