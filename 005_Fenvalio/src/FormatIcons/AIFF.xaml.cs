namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for AIFF.xaml
    /// </summary>
    public partial class AIFF : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public AIFF()
        {
            InitializeComponent();
        }
    }
}
