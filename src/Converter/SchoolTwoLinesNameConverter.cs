/*
 * Two one-way WPF value converters for bindings. One picks a top margin from whether the bound
 * value parses to a non-zero number. The other wraps the bound value's text between a fixed prefix
 * and suffix. Neither converts back; ConvertBack returns null.
 */
using System;
using System.Windows.Data;
namespace MeldeVel.Converter
{
    public class MarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return new System.Windows.Thickness(0, -4, 0, 0);
            string strValue = value.ToString();
            double doubleValue = 0;
            double.TryParse(strValue, out doubleValue);
            // Text that fails to parse leaves doubleValue at 0, so "abc", "0" and null all give a
            // top margin of -4, while "3" or "-1.5" gives 6.
            if (doubleValue != 0)
                return new System.Windows.Thickness(0, 6, 0, 0);
            return new System.Windows.Thickness(0, -4, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class SchoolNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string str = value.ToString();
                // A null value gives an empty string rather than the prefix and suffix with
                // nothing between them.
                return "您好, " + str + "的用户";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
