namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for AAX.xaml
    /// </summary>
    public partial class AAX : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public AAX()
        {
            InitializeComponent();
        }
    }
}
