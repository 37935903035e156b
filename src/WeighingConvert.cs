/*
 * Hides an element when the bound value is 1 and shows it otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace lanrinia
{
    [ValueConversion(typeof(int), typeof(Visibility))]
    class WeighingConvert : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Compares the value as text, so both the int 1 and the string 1 match. A null value
            // throws.
            var isWeighing = value.ToString() == "1";
            if (isWeighing)
            {
                 return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Binding back always gives Collapsed.
            return Visibility.Collapsed;
        }
    }
}
