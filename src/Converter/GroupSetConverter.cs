/*
 * Maps an integer group setting to a boolean for WPF binding: 0 gives true and any other value
 * false, while binding back yields null.
 */
using System;
using System.Windows.Data;

namespace MeldeVel.Converter
{
    /// <summary>
    /// 群设置的 是否允许自由加入 的转化器
    /// </summary>
    public class GroupSetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int, or the cast throws.
            int iGroupSet = (int)value;
            if (iGroupSet == 0)
                return true;
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
