/*
 * Warning icon whose Sign shape is painted with the WarningColor brush, starting from a fixed
 * default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fenvalio.Icons;

/// <summary>
/// Interaction logic for Warning.xaml
/// </summary>
public partial class Warning : UserControl
{
    public Brush WarningColor
    {
        get => warningColor;
        set
        {
            warningColor = value;
            // Assigning the field alone would not repaint, so the setter pushes the brush to Sign
            // at once.
            Sign.Fill = warningColor;
        }
    }

    protected Brush warningColor = new SolidColorBrush(Color.FromRgb(0xee, 0x20, 0x2c));

    public Warning()
    {
        InitializeComponent();
        DataContext = this;
        Sign.Fill = warningColor;
    }
}
