using Syncfusion.Windows.Controls.Input;
using System.Windows.Input;

namespace Fenvalio
{
    /// <summary>
    /// Text box that keeps the Enter key from reaching the syncfusion edit control
    /// </summary>
    public class SfEE : SfTextBoxExt
    {
        /// <summary>
        /// Enter never reaches the base handler, so the Syncfusion control never sees it and its
        /// default Enter handling never runs.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                return;
            }

            base.OnPreviewKeyDown(e);
        }
    }
}
