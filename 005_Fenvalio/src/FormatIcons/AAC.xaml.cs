namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for AAC.xaml
    /// </summary>
    public partial class AAC : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public AAC()
        {
            InitializeComponent();
        }
    }
}
