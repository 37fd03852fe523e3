using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Summary.xaml
    /// </summary>
    public partial class Summary : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public Summary()
        {
            InitializeComponent();
        }
    }
}
