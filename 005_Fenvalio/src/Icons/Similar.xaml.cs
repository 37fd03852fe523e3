using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Similar.xaml
    /// </summary>
    public partial class Similar : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public Similar()
        {
            InitializeComponent();
        }
    }
}
