/*
 * Shows a placeholder message that defaults to the localized no-preview text from the resources
 * and that callers can replace through SetDifferentLabel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for NoPreviewAvailable.xaml
    /// </summary>
    public partial class NoPreviewAvailable : UserControl
    {
        public NoPreviewAvailable()
        {
            InitializeComponent();
            LabelNoPreviewAvailable.Text = Properties.Resources.Resources_NoPreviewAvailable;
        }

        public void SetDifferentLabel(string label)
        {
            LabelNoPreviewAvailable.Text = label;
        }
    }
}
