using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for WV.xaml
    /// </summary>
    public partial class WV : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads WV.xaml; without that call nothing is drawn here.
        /// </summary>
        public WV()
        {
            InitializeComponent();
        }
    }
}
