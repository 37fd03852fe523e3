/*
 * Icon control whose glyph fill tracks the control's enabled state, black when enabled and light
 * gray when disabled.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Submit.xaml
    /// </summary>
    public partial class Submit : UserControl
    {
        public Submit()
        {
            InitializeComponent();
            this.DataContext = this;
            // Starts black because IsEnabledChanged only fires on a later change, not for the
            // initial value.
            SubmitIcon.Fill = Brushes.Black;
            IsEnabledChanged += Submit_IsEnabledChanged;
        }

        private void Submit_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
                SubmitIcon.Fill = Brushes.Black;
            else
                SubmitIcon.Fill = Brushes.LightGray;
        }
    }
}
