/*
 * Converts a bool into a Visibility with the sense flipped, so false gives Visible and true gives
 * Collapsed, for one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Cydevel.Wpf.Helpers.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a Visibility target is accepted, and value must be a boxed bool, so null or any
            // other type makes the cast throw.
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a Visibility");

            return !(bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
