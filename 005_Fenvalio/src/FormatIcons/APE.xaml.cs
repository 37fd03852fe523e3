namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for APE.xaml
    /// </summary>
    public partial class APE : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public APE()
        {
            InitializeComponent();
        }
    }
}
