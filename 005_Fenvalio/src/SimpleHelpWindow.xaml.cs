/*
 * Shows the small help window in the saved language and font size, hiding it on close so the same
 * instance can be shown again.
 */
using IndexCommons.Models;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace Fenvalio
{
    /// <summary>
    /// Window for displaying a small onscreen help
    /// </summary>
    public partial class SimpleHelpWindow : Window
    {
        public SimpleHelpWindow()
        {
            var setting = Settings.Load();
            // The thread's UI culture is switched before the markup loads, so the window is built
            // in the saved language; other windows on this thread see the change too.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(setting.UILanguage);
            InitializeComponent();
            this.Closing += SimpleHelpWindow_Closing;
            FontSize = setting.FontSize;
            SimpleHelpGrid.FlowDirection = System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }
        private void SimpleHelpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled and the window only hidden, so the object survives for reuse.
            e.Cancel = true;
            this.Hide();
        }
    }
}
