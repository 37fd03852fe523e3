// Stands in for Syncfusion's WPF NotifyIcon (tray icon with balloon tips), which is not served.
// The balloon is a plain WPF popup at the bottom right of the work area; only the members the callers use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>Placed in the window's visual tree, takes no space; ShowBalloonTip shows
    /// BalloonTipText for the given time while ShowInTaskBar is true.</summary>
    public class NotifyIcon : FrameworkElement
    {
        private readonly TextBlock text = new TextBlock { Margin = new Thickness(12), TextWrapping = TextWrapping.Wrap, MaxWidth = 360 };
        private readonly Popup balloon;
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private bool showInTaskBar;

        public NotifyIcon()
        {
            Visibility = Visibility.Collapsed;
            balloon = new Popup
            {
                Placement = PlacementMode.AbsolutePoint,
                AllowsTransparency = true,
                Child = new Border
                {
                    Background = SystemColors.InfoBrush,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Child = text,
                },
            };
            timer.Tick += (s, e) => HideBalloonTip();
        }

        /// <summary>Turning it off also closes a balloon that is showing.</summary>
        public bool ShowInTaskBar
        {
            get => showInTaskBar;
            set
            {
                showInTaskBar = value;
                if (!value)
                    HideBalloonTip();
            }
        }

        public string BalloonTipText { get => text.Text; set => text.Text = value; }

        /// <summary>Shows the text for timeout milliseconds; a new call restarts the time. Nothing
        /// shows while ShowInTaskBar is false.</summary>
        public void ShowBalloonTip(int timeout)
        {
            if (!ShowInTaskBar)
                return;
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var area = SystemParameters.WorkArea;
            balloon.HorizontalOffset = area.Right - text.DesiredSize.Width - 40;
            balloon.VerticalOffset = area.Bottom - text.DesiredSize.Height - 40;
            balloon.IsOpen = true;
            timer.Stop();
            timer.Interval = TimeSpan.FromMilliseconds(timeout);
            timer.Start();
        }

        private void HideBalloonTip()
        {
            timer.Stop();
            balloon.IsOpen = false;
        }
    }
}
