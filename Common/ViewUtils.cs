using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Common
{
    public static class ViewUtils
    {
        /// <summary>
        /// Raises the button's Click as if it were pressed (a disabled button stays quiet; a hidden one is still pressed).
        /// </summary>
        public static void raiseClickEvent(Button b)
        {
            if (b != null && b.IsEnabled)
                b.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, b));
        }
    }
}
