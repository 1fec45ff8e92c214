/*
 * Formats a bound value for display by wrapping its text in parentheses, or yields an empty
 * string.
 */
using System;
using System.Windows.Data;
using MeldeVel.ViewModel;
using System.Windows;

namespace MeldeVel.Converter
{
    public class SearchConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, empty or whitespace-only text gives ""; otherwise, for example, 12 becomes
            // "(12)".
            if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
            {
                return string.Format("({0})", value.ToString());
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
