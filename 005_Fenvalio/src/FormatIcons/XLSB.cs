using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLSB.xaml
    /// </summary>
    public partial class XLSB : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from XLSB.xaml; skipping it leaves the control
        /// empty.
        /// </summary>
        public XLSB()
        {
            InitializeComponent();
        }
    }
}
