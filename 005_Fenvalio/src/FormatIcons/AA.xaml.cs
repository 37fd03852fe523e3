namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for AA.xaml
    /// </summary>
    public partial class AA : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public AA()
        {
            InitializeComponent();
        }
    }
}
