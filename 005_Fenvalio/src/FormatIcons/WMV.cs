using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for WMV.xaml
    /// </summary>
    public partial class WMV : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from WMV.xaml; skipping it leaves it empty.
        /// </summary>
        public WMV()
        {
            InitializeComponent();
        }
    }
}
