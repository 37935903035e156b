/*
 * Stacks messages as rounded dark text boxes in a StackPanel, which a popup centred on the parent
 * window displays. Each message gets its own DispatcherTimer, which removes only that message
 * after 3 seconds and closes the popup once the panel is empty. The timers list lets
 * ClearAllMessages stop every pending timer before emptying the panel, and OnUnloaded also
 * detaches the panel from the popup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace lanrinia
{
    /// <summary>
    /// Toast messages shown over a window, stacked, each removed after 3 seconds.
    /// </summary>
    public class ToastViewModel
    {
        private Popup popup;
        private StackPanel panel = new StackPanel();
        private List<DispatcherTimer> timers = new List<DispatcherTimer>();

        public ToastViewModel(Window parent)
        {
            popup = new Popup { PlacementTarget = parent, Placement = PlacementMode.Center, AllowsTransparency = true, IsHitTestVisible = false, Child = panel };
        }

        public void ShowCustomMessage(string message)
        {
            Border toast = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(20, 10, 20, 10),
                Margin = new Thickness(5),
                Child = new TextBlock { Text = message, Foreground = Brushes.White, FontSize = 16, TextWrapping = TextWrapping.Wrap, MaxWidth = 500 }
            };
            panel.Children.Add(toast);
            popup.IsOpen = true;
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) =>
            {
                // Stopping makes each timer fire once.
                timer.Stop();
                timers.Remove(timer);
                panel.Children.Remove(toast);
                // For example, with two toasts shown a second apart, the first tick leaves one
                // child, so the popup stays open until the second toast's tick.
                if (panel.Children.Count == 0)
                {
                    popup.IsOpen = false;
                }
            };
            timers.Add(timer);
            timer.Start();
        }

        public void ClearAllMessages()
        {
            foreach (DispatcherTimer timer in timers)
            {
                timer.Stop();
            }
            // The timers are stopped before the panel is cleared, so no pending Tick acts on a
            // toast that is already gone.
            timers.Clear();
            panel.Children.Clear();
            popup.IsOpen = false;
        }

        public void OnUnloaded()
        {
            ClearAllMessages();
            popup.Child = null;
        }
    }
}
