/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Fenvalio.Icons
{
    public partial class ZoomOut : UserControl
    {
        public ZoomOut()
        {
            this.InitializeComponent();
        }
    }
}
