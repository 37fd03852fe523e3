using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.Icons;

/// <summary>
/// Interaction logic for ExternalLinkIcon.xaml
/// </summary>
public partial class ExternalLinkIcon : UserControl
{
    public ExternalLinkIcon()
    {
        InitializeComponent();
    }
}
