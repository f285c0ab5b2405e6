/*
 * Multi-binding converter that returns true only for exactly two double values that are equal,
 * such as 120.0 and 120.0; any other count, type or pair gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PulseOximeter_PC_Client
{
    public class ScrollLimitConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2 && values[0] is double && values[1] is double)
            {
                return (double)values[0] == (double)values[1];
            }
            return false;
        }

        /// <summary>
        /// Throws, so bindings using this converter must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
