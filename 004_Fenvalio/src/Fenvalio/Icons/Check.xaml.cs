using System.Windows.Controls;

namespace Fenvalio.Icons;

/// <summary>
/// Interaction logic for Check.xaml
/// </summary>
public partial class Check : UserControl
{
    /// <summary>
    /// Stroke colour follows the control's Foreground.
    /// </summary>
    public Check()
    {
        InitializeComponent();
    }
}
