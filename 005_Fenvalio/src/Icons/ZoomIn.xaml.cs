using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for ZoomIn.xaml
    /// </summary>
    public partial class ZoomIn : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public ZoomIn()
        {
            InitializeComponent();
        }
    }
}
