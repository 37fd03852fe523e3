/*
 * Shows a dialog for choosing additional file types. The constructor hands the positive and
 * negative extension lists, the extra formats and the active-format set to the embedded FileTypes
 * control. OK and Cancel report the outcome through DialogResult. The window is its own
 * DataContext so XAML can bind to LibreOfficeIsNotInstalled.
 */
using IndexCommons.Models;
using IndexCommons.Utils;
using System.Windows;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for AdditionalFileTypeWindow.xaml
    /// </summary>
    public partial class AdditionalFileTypeWindow : Window
    {

        /// <summary>
        /// Starts the window.
        /// </summary>
        public AdditionalFileTypeWindow(
            string[] positiveExtensions,
            string[] negativeExtensions,
            FormatConfig[] extraFormats,
            HashSet<string> activeFormats)
        {
            InitializeComponent();
            DataContext = this;
            FileTypes.FileTypeTree.PositiveList = positiveExtensions;
            FileTypes.FileTypeTree.NegativeList = negativeExtensions;
            FileTypes.ExtraFormats = extraFormats;
            FileTypes.ActiveFormats = activeFormats;
            var settings = Settings.Load();
            FontSize = settings.FontSize;

            // Lays the window out right to left when the current UI culture is right-to-left.
            AdditionalTypesWindow.FlowDirection = System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Returns true if LibreOffice is not installed.
        /// </summary>
        public bool LibreOfficeIsNotInstalled
        {
            get
            {
                // Inverts the converter's availability flag so XAML can bind to it directly, for
                // example to show a notice.
                return !LibreOfficeConverter.IsLibreOfficeAvailable;
            }
        }

        private void OK(object sender, RoutedEventArgs e)
        {
            // A true DialogResult is what ShowDialog returns to the caller to signal acceptance.
            DialogResult = true;
            Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            // False is returned from ShowDialog to signal that the choice was discarded.
            DialogResult = false;
            Close();
        }

    }
}
