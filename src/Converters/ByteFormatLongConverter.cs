/*
 * Turns a long byte count into text with a 1024-based unit, rounded to two decimals, for WPF
 * bindings; both directions apply the same formatting, and any value that is not a long yields
 * UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace bralafen.Converters
{
    public class ByteFormatLongConverter : IValueConverter
    {
        string ToHumanSize(long value) 
        {
            String[] UNITS = new string[] {"B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            int level = UNITS.Length - 1;

            // Scans from the largest unit down and returns at the first power of 1024 not above
            // the value; index 0 is never tested, so values under 1024 and negatives fall through,
            // e.g. 1048576 becomes "1 MB" and 500 becomes "500 B".
            for (int i = level; i > 0; i--)
            {
                var b = Math.Pow(1024, i);
                if (value >= b)
                {
                    // Example: 1536 gives 1536/1024 = 1.5, then 150, so the result is "1.5 KB".
                    var result = Math.Round(value / b * 100, MidpointRounding.AwayFromZero) / 100;
                    return $"{result} {UNITS[i]}";
                }
            }
            return $"{value} B";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // convert long to human-readable size
            if (value is long num) 
            {
                return ToHumanSize(num);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is long num)
            {
                return ToHumanSize(num);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
