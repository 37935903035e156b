/*
 * Picks a text color for a count shown in WPF: red when the count is above zero, and otherwise the
 * theme color, black for the default theme and a light gray otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace lanrinia
{
    [ValueConversion(typeof(String), typeof(String))]
    class CountZeroConvert : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            if(value==null || string.IsNullOrEmpty(value.ToString()))
            {
                if (R.isDefaultTheme)
                {
                    return "#000";
                }
                else
                {
                    return "#E6E6E6";
                }
            }
            else
            {
                // Decimal.Parse throws on text that is not a number. A value of 0.5 gives Red,
                // while 0 or -1 gives the theme color.
                Decimal count = Decimal.Parse(value.ToString());
                if (count > 0)
                {
                    return "Red";
                }
                else
                {
                    if (R.isDefaultTheme)
                    {
                        return "#000";
                    }
                    else
                    {
                        return "#E6E6E6";
                    }
                }
            }
        }

        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Binding back returns an empty string, so the binding is meant to be one-way.
            return "";
        }
    }
}
