using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Common
{
    public static class ViewUtils
    {
        /// <summary>
        /// Raises the button's Click as if it were pressed. A disabled or collapsed button (a payment not offered offline)
        /// stays quiet; a hidden one is still pressed.
        /// </summary>
        public static void raiseClickEvent(Button b)
        {
            if (b != null && b.IsEnabled && b.Visibility != Visibility.Collapsed)
                b.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, b));
        }
    }
}
