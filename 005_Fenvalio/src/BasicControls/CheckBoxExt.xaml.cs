/*
 * User control whose label content is exposed through a pass-through property.
 */
using System.Windows.Controls;

namespace Fenvalio.BasicControls
{
	/// <summary>
	/// Interaction logic for CheckBoxExt.xaml
	/// </summary>
	public partial class CheckBoxExt : UserControl
	{
		/// <summary>
		/// Stores nothing itself; it reads and writes ButtonLabel.Content.
		/// </summary>
		public object? LabelContent
		{
			get { return ButtonLabel.Content; }
			set { ButtonLabel.Content = value; }
		}
		public CheckBoxExt()
		{
			InitializeComponent();
		}
	}
}
