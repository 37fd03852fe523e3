/*
 * Icon control whose shape colour can be replaced after it is created.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Fenvalio.Icons;

/// <summary>
/// Interaction logic for ErrorIcon.xaml
/// </summary>
public partial class ErrorIcon : UserControl
{
    public ErrorIcon()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Swaps the fill brush of the path9 shape from the XAML.
    /// </summary>
    public void FillColor(Brush fillColor)
    {
        path9.Fill = fillColor;
    }
}
