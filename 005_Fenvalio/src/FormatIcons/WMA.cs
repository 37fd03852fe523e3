using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for WMA.xaml
    /// </summary>
    public partial class WMA : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads WMA.xaml; without it the control renders no icon.
        /// </summary>
        public WMA()
        {
            InitializeComponent();
        }
    }
}
