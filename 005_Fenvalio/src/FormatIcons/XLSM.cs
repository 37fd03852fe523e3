using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLSM.xaml
    /// </summary>
    public partial class XLSM : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads the XLSM.xaml markup; without it nothing is drawn.
        /// </summary>
        public XLSM()
        {
            InitializeComponent();
        }
    }
}
