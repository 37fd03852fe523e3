using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for WEBM.xaml
    /// </summary>
    public partial class WEBM : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads the WEBM.xaml markup; without that call the icon stays blank.
        /// </summary>
        public WEBM()
        {
            InitializeComponent();
        }
    }
}
