using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for TXT.xaml
    /// </summary>
    public partial class TXT : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads TXT.xaml; without it the icon has no visual content.
        /// </summary>
        public TXT()
        {
            InitializeComponent();
        }
    }
}
