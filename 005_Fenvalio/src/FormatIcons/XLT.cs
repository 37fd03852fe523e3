using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLT.xaml
    /// </summary>
    public partial class XLT : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads XLT.xaml; without it the control renders no icon.
        /// </summary>
        public XLT()
        {
            InitializeComponent();
        }
    }
}
