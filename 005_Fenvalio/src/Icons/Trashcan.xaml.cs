using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Trashcan.xaml
    /// </summary>
    public partial class Trashcan : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public Trashcan()
        {
            InitializeComponent();
        }
    }
}
