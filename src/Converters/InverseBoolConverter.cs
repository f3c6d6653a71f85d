/*
 * Negates a bool in both binding directions, so a two-way binding round-trips to the original
 * value; input that is not a bool yields UnsetValue, which WPF treats as the converter producing
 * no value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace bralafen.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
