/*
 * Two WPF value converters turn a MainViewType into a Visibility, as mirror images.
 * MainViewTypeConverter hides its target on the login view and shows it elsewhere, while
 * MainViewTypeConverter1 shows it only on the login view; both return null from ConvertBack.
 */
using System;
using System.Windows.Data;
using MeldeVel.ViewModel;
using System.Windows;

namespace MeldeVel.Converter
{
    public class MainViewTypeConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a MainViewType, or this cast throws. For example, LoginView
            // gives Collapsed, while MainView or SchoolListView gives Visible.
            MainViewType type = (MainViewType)value;
            if (type == MainViewType.LoginView)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }


    public class MainViewTypeConverter1 : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MainViewType type = (MainViewType)value;
            if (type == MainViewType.LoginView)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
