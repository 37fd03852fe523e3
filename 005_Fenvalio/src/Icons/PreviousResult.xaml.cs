using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for PreviousResult.xaml
    /// </summary>
    public partial class PreviousResult : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public PreviousResult()
        {
            InitializeComponent();
        }
    }
}
