namespace Fenvalio.FormatIcons;

/// <summary>
/// Interaction logic for RW1.xaml
/// </summary>
public partial class RW1 : FormatIcon
{
	/// <summary>
	/// InitializeComponent loads this icon's paired XAML markup; without it the control shows
	/// nothing.
	/// </summary>
	public RW1()
	{
		InitializeComponent();
	}
}
