namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Interaction logic for ASF.xaml
    /// </summary>
    public partial class ASF : FormatIcon
    {
        /// <summary>
        /// Loads the XAML-defined icon for this format.
        /// </summary>
        public ASF()
        {
            InitializeComponent();
        }
    }
}
