using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLTM.xaml
    /// </summary>
    public partial class XLTM : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from XLTM.xaml; skipping it leaves nothing visible.
        /// </summary>
        public XLTM()
        {
            InitializeComponent();
        }
    }
}
