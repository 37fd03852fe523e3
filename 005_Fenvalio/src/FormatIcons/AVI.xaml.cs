namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for AVI.xaml
    /// </summary>
    public partial class AVI : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public AVI()
        {
            InitializeComponent();
        }
    }
}
