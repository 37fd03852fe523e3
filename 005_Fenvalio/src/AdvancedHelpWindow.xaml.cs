/*
 * Shows the advanced help window in the user's saved language and font size, and keeps one
 * instance alive by hiding it instead of closing it.
 */
using IndexCommons.Models;
using System.Windows;

namespace Fenvalio
{
    /// <summary>
    /// Window for displaying an advanced onscreen help
    /// </summary>
    public partial class AdvancedHelpWindow : Window
    {
        public AdvancedHelpWindow()
        {
            var setting = Settings.Load();
            // This is set before InitializeComponent so the window is built under the saved UI
            // language; it changes the UI culture of the whole calling thread.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(setting.UILanguage);
            InitializeComponent();
            this.Closing += AdvancedHelpWindow_Closing;
            FontSize = setting.FontSize;
            AdvancedHelpGrid.FlowDirection = System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        private void AdvancedHelpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding the window leaves the same object usable for a later
            // Show call.
            e.Cancel = true;
            this.Hide();
        }
    }
}
