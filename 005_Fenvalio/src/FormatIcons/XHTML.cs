using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XHTML.xaml
    /// </summary>
    public partial class XHTML : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from XHTML.xaml; removing the call leaves it blank.
        /// </summary>
        public XHTML()
        {
            InitializeComponent();
        }
    }
}
