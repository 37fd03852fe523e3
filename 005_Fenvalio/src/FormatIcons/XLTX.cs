using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLTX.xaml
    /// </summary>
    public partial class XLTX : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads the XLTX.xaml markup; without that call the icon stays empty.
        /// </summary>
        public XLTX()
        {
            InitializeComponent();
        }
    }
}
