using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Selection.xaml
    /// </summary>
    public partial class Selection : IconBase
    {
        /// <summary>
        /// Derives from IconBase, and the constructor only loads the XAML drawing.
        /// </summary>
        public Selection()
        {
            InitializeComponent();
        }
    }
}
