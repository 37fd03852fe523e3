using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for RW2.xaml
    /// </summary>
    public partial class RW2 : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from RW2.xaml; leaving it out renders an empty
        /// control.
        /// </summary>
        public RW2()
        {
            InitializeComponent();
        }
    }
}
