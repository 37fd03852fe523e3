using System.Windows;
using System.Windows.Controls;

namespace EvnoDex.Components
{
    /// <summary>
    /// A square close button drawn as an X. WidthHeight sets both sides; Click is raised with this
    /// control as the sender.
    /// </summary>
    public partial class XButton : UserControl
    {
        public event RoutedEventHandler? Click;

        public XButton()
        {
            InitializeComponent();
        }

        public double WidthHeight
        {
            get => Width;
            set { Width = value; Height = value; }
        }

        private void InnerButton_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}
