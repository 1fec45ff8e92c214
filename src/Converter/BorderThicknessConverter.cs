/*
 * Value converter whose Convert and ConvertBack both return null for any input, so a binding that
 * uses it receives null in either direction.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MeldeVel.Converter
{
    public class BorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
