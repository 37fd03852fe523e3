using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// The drawing is defined entirely in the XAML, and this constructor only loads it.
        /// </summary>
        public Settings()
        {
            InitializeComponent();
        }
    }
}
