/*
 * A window that closes on any of three actions and keeps no state: a left mouse press anywhere on
 * it, releasing the Return key, or the close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanrinia {
    /// <summary>
    /// ShowChangeWin.xaml 的交互逻辑
    /// </summary>
    public partial class ShowChangeWin : Window {
        public ShowChangeWin() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.Close();
        }
        
        /// <summary>
        /// Acts on key release rather than key press, and ignores every key other than Return.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Return) {
                this.Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
