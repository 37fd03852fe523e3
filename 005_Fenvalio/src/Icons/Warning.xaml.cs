/*
 * Icon control whose Sign shape is painted with a replaceable brush, defaulting to red (RGB 238,
 * 32, 44).
 */
using System.Windows.Media;
using System.Windows.Controls;

namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for Warning.xaml
    /// </summary>
    public partial class Warning : UserControl
    {
        public Warning()
        {
            InitializeComponent();
            DataContext = this;
            Sign.Fill = warningColor;
        }

        public Brush WarningColor
        {
            get { return warningColor; }
            set
            {
                warningColor = value;
                Sign.Fill = warningColor;
            }
        }

        /// <summary>
        /// Setting this field directly leaves Sign unchanged; the WarningColor setter repaints it.
        /// </summary>
        protected Brush warningColor = new SolidColorBrush(Color.FromRgb(238, 32, 44)) { };
    }
}
