/*
 * Maps a MakeStatus value to a text color in WPF: 已提交 and 已上菜 use the FontColor and DefaultGreen
 * application resources, 制作中 uses a fixed hex color, 已取消 is red, and anything else is black.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace lanrinia
{
    [ValueConversion(typeof(string), typeof(string))]
    class MakeStatusConvert : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Enum.Parse accepts either a member name or its numeric value as text. A null value
            // throws here, and so does text that matches no member.
            MakeStatus status = (MakeStatus)Enum.Parse(typeof(MakeStatus), value.ToString());
            if (status == MakeStatus.已提交)
            {
                return Application.Current.Resources["FontColor"];
            }
            else if (status == MakeStatus.制作中)
            {
                return "#FFA500";
            }
            else if (status == MakeStatus.已上菜)
            {
                return Application.Current.Resources["DefaultGreen"];
            }
            else if (status == MakeStatus.已取消)
            {
                return "Red";
            }
            else
            {
                return "Black";
            }
        }

        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Binding back returns an empty string, so the binding is meant to be one-way.
            return "";
        }
    }
}
