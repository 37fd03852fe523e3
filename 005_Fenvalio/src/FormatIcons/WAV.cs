using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for WAV.xaml
    /// </summary>
    public partial class WAV : FormatIcon
    {
        /// <summary>
        /// InitializeComponent builds the icon from WAV.xaml; skipping it leaves it empty.
        /// </summary>
        public WAV()
        {
            InitializeComponent();
        }
    }
}
