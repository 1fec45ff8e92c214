/*
 * Turns an integer group type into display text for WPF binding: only the user-created value gives
 * the user-group label, and every other number, including unknown ones, gives the system-group
 * label; binding back yields null.
 */
using System;
using System.Windows.Data;

namespace MeldeVel.Converter
{
    /// <summary>
    /// 群类型的显示文字转化器
    /// </summary>
    public class GroupTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int iGroupType = (int)value;
            if (iGroupType == (int)GroupModel.enmGroupType.USER_CREATE_GROUP)
                return "(用户自建群)";
            else
                return "(系统群)";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
