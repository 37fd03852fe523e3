// Stands in for Syncfusion's SfTextBoxExt (WPF text box with a suggestion box), which is not served.
// A plain WPF TextBox; only the members the callers use.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Input")]

namespace Syncfusion.Windows.Controls.Input
{
    /// <summary>Where the suggestion list opens; the callers only ask for Bottom.</summary>
    public enum SuggestionBoxPlacement
    {
        Bottom
    }

    /// <summary>Text, selection, KeyUp and TextChanged come from TextBox. No suggestion source is
    /// ever set by the callers, so the suggestion list never opens and its placement is only kept.</summary>
    public class SfTextBoxExt : TextBox
    {
        public SuggestionBoxPlacement SuggestionBoxPlacement { get; set; }
    }
}
