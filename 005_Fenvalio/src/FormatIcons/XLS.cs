using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for XLS.xaml
    /// </summary>
    public partial class XLS : FormatIcon
    {
        /// <summary>
        /// InitializeComponent loads XLS.xaml; without it the icon has no content.
        /// </summary>
        public XLS()
        {
            InitializeComponent();
        }
    }
}
