/*
 * Maps a bool to a brush for WPF bindings: true gives black and false light gray, and any other
 * value passes through unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Fenvalio
{
    public class DisabledButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return (bool)value
                        ? Brushes.Black
                        : Brushes.LightGray;

            return value;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Any SolidColorBrush, light gray included, converts back to true; anything else gives
            // false.
            if (value is SolidColorBrush)
                return true;

            return false;
        }
    }
}
