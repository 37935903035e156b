using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Common
{
    public static class ViewUtils
    {
        /// <summary>
        /// Raises the button's Click as if it were pressed (a disabled or hidden button stays quiet).
        /// </summary>
        public static void raiseClickEvent(Button b)
        {
            if (b != null && b.IsEnabled && b.IsVisible)
                b.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, b));
        }
    }
}
