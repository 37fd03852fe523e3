using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for PreviousPage.xaml
    /// </summary>
    public partial class PreviousPage : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public PreviousPage()
        {
            InitializeComponent();
        }
    }
}
