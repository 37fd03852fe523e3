// Stands in for Syncfusion's WPF progress bars (SfCircularProgressBar, SfLinearProgressBar), which are not served.
// Plain WPF ProgressBars; only the members the callers use.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.ProgressBar")]

namespace Syncfusion.UI.Xaml.ProgressBar
{
    /// <summary>A busy indicator; IsIndeterminate and Visibility come from ProgressBar.</summary>
    public class SfCircularProgressBar : System.Windows.Controls.ProgressBar
    {
    }

    /// <summary>A bar from 0 to 100: Progress is the value, ProgressColor the bar and TrackColor the track.</summary>
    public class SfLinearProgressBar : System.Windows.Controls.ProgressBar
    {
        public double Progress { get => Value; set => Value = value; }
        public Brush ProgressColor { get => Foreground; set => Foreground = value; }
        public Brush TrackColor { get => Background; set => Background = value; }
    }
}
