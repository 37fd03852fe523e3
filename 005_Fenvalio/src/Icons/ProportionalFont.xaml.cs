namespace Fenvalio.Icons
{
    /// <summary>
    /// Interaction logic for ProportionalFont.xaml
    /// </summary>
    public partial class ProportionalFont : IconBase
    {
        public ProportionalFont()
        {
            InitializeComponent();
            // Only the canvas gets this control as its data context, so bindings inside the
            // drawing resolve against the icon itself.
            IconCanvas.DataContext = this;
        }
    }
}
