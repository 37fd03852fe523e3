using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for TIFF.xaml
    /// </summary>
    public partial class TIFF : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from TIFF.xaml; removing the call leaves it blank.
        /// </summary>
        public TIFF()
        {
            InitializeComponent();
        }
    }
}
