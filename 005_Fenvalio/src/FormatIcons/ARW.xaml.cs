namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for ARW.xaml
    /// </summary>
    public partial class ARW : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public ARW()
        {
            InitializeComponent();
        }
    }
}
