/*
 * Combo-box item that also implements IAdditionalInfo, carrying a display text and an arbitrary
 * UserData object beside its normal content.
 */
using Fenvalio.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.BasicControls
{
	/// <summary>
	/// Interaction logic for ComboBoxItemWithInfo.xaml
	/// </summary>
	public partial class ComboBoxItemWithInfo : ComboBoxItem, IAdditionalInfo
	{
		public ComboBoxItemWithInfo()
		{
			InitializeComponent();
		}
		public string DisplayText { get; set; }
		public object UserData { get; set; }		
	}
}
