using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for WEBP.xaml
    /// </summary>
    public partial class WEBP : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from WEBP.xaml; removing it leaves nothing to
        /// display.
        /// </summary>
        public WEBP()
        {
            InitializeComponent();
        }
    }
}
