using System;
using System.Globalization;
using System.Windows.Data;

namespace Fenvalio.Converter
{
    /// <summary>
    /// The counterpart of EnlargeFontSizeConverter: Convert divides by 1.2 and ConvertBack
    /// multiplies, so 60 becomes 50 and 50 becomes 60. Non-double values pass through unchanged.
    /// </summary>
    public class ReduceHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double doubleValue ? doubleValue / 1.2 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double doubleValue ? doubleValue * 1.2 : value;
        }
    }
}
