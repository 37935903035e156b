/*
 * Splash window that, three seconds after it loads, hides itself and opens a new login window
 * stored in App.LoginWin.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanrinia
{
    /// <summary>
    /// StartupPage.xaml 的交互逻辑
    /// </summary>
    public partial class StartupPage : Window
    {
        private System.Threading.Timer showLoginTimer;

        public StartupPage()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Due time 3000 ms with period 0 fires the callback once; it runs on a thread-pool
            // thread, so window calls go through Dispatcher.Invoke.
            showLoginTimer = new System.Threading.Timer(
            (state) =>
            {
                this.Dispatcher.Invoke(new Action(
                delegate
                {
                    this.Hide();                    
                    App.LoginWin = new LoginWin();
                    App.LoginWin.Show();
                }));
            }, null, 3000, 0);
        }
    }
}
