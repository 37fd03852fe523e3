/*
 * Binding converter between an integer indent level and a left margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Fenvalio.Converter
{
	public class IndentToMarginConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Level 2 with a Control of font size 10 gives left 36 and right 10; without a Control
			// it gives left 40 and right 12. Values that are not int pass through unchanged.
			return (value is int lvl)
				? (parameter != null && parameter is Control ctrl)
					? new Thickness(lvl * ctrl.FontSize * 1.8, 0, ctrl.FontSize, 0)
					: new Thickness(lvl * 20, 0, 12, 0)
				: value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Divides the left margin by a double parameter, or by 20 otherwise, and rounds half
			// up: left 45 with no double gives 2. A value that is not a Thickness returns null.
			return (value is Thickness thickness)
				? (parameter != null && parameter is double pDouble)
					? ((int)(thickness.Left / pDouble + 0.5))
					: ((int)(thickness.Left / 20 + 0.5))
				: null;
		}
	}
}
