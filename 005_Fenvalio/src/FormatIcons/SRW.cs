using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for SRW.xaml
    /// </summary>
    public partial class SRW : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads the SRW.xaml markup; without that call nothing is drawn.
        /// </summary>
        public SRW()
        {
            InitializeComponent();
        }
    }
}
