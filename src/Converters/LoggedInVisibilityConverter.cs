/*
 * Maps a logged-in flag to visibility: true gives Hidden, which still reserves layout space, and
 * false gives Visible; ConvertBack applies the same mapping from a bool, and non-bool input yields
 * UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace bralafen.Converters
{
    class LoggedInVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isLoggedIn)
            {
                return isLoggedIn ? Visibility.Hidden : Visibility.Visible;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isLoggedIn)
            {
                return isLoggedIn ? Visibility.Hidden : Visibility.Visible;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
