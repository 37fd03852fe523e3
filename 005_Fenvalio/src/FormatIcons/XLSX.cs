using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLSX.xaml
    /// </summary>
    public partial class XLSX : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from XLSX.xaml; removing the call leaves it blank.
        /// </summary>
        public XLSX()
        {
            InitializeComponent();
        }
    }
}
