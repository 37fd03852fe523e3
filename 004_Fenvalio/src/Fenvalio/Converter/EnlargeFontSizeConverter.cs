/*
 * A binding converter that scales a double font size by 1.2 and divides it back in ConvertBack, so
 * 10 becomes 12 and 12 returns to 10. Values that are not doubles pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Fenvalio.Converter
{
    public class EnlargeFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double doubleValue)
            {
                return doubleValue * 1.2; // Enlarge the font size by 20%
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double doubleValue)
            {
                return doubleValue / 1.2; // Revert the enlargement
            }
            return value;
        }
    }
}
