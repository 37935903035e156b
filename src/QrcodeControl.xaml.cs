/*
 * A popup with three tabs, chosen by btnWechat, btnApp and btnPc, each showing one of gridWechat,
 * gridApp and gridPC. Each tab handler paints its own button with a DefaultGreen background and
 * DefaultWhite text and paints the other two the reverse way. It also collapses the two grids it
 * does not own. On load, a click on the Wechat button is raised through Common.ViewUtils. The
 * remaining handlers open download addresses with Process.Start, and closePage hides the popup
 * through App.hidePopWin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanrinia
{
    public partial class QrcodeControl : UserControl
    {
        /// <summary>
        /// Key of the tab on show: "Wechat", "App" or "PC". Each handler returns at once when its
        /// own key already matches, so a repeated click changes nothing.
        /// </summary>
        string currentSelected = "Wechat";

        public QrcodeControl()
        {
            InitializeComponent();
        }

        public void closePage()
        {
            App.hidePopWin();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            closePage();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
            Common.ViewUtils.raiseClickEvent(btnWechat);
        }

        private void btnWechat_Click(object sender, RoutedEventArgs e)
        {
            if (currentSelected == "Wechat")
                return;
            currentSelected = "Wechat";
            // Brushes are looked up by key in the application resources. The as-cast yields null
            // when a key is missing or is not a Brush, which clears that property.
            btnWechat.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnWechat.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;

            btnApp.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnApp.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            btnPc.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPc.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            // After each switch exactly one grid is Visible; the other two are Collapsed, so they
            // take no layout space.
            gridWechat.Visibility = Visibility.Visible;
            gridApp.Visibility = Visibility.Collapsed;
            gridPC.Visibility = Visibility.Collapsed;
        }
        private void btnApp_Click(object sender, RoutedEventArgs e)
        {
            if (currentSelected == "App")
                return;
            currentSelected = "App";

            btnApp.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnApp.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;

            btnWechat.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnWechat.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            btnPc.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPc.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            gridWechat.Visibility = Visibility.Collapsed;
            gridApp.Visibility = Visibility.Visible;
            gridPC.Visibility = Visibility.Collapsed;
        }

        private void btnPc_Click(object sender, RoutedEventArgs e)
        {
            if (currentSelected == "PC")
                return;
            currentSelected = "PC";

            btnPc.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPc.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;

            btnApp.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnApp.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            btnWechat.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnWechat.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            gridWechat.Visibility = Visibility.Collapsed;
            gridApp.Visibility = Visibility.Collapsed;
            gridPC.Visibility = Visibility.Visible;
        }

        private void btnPos_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The image click and hlPos_Click open the same address.
            System.Diagnostics.Process.Start("https://downloads.example/files/setup/pos_setup.msi");
        }

        private void btnManager_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The image click and hlManager_Click open the same address.
            System.Diagnostics.Process.Start("https://downloads.example/files/setup/store_setup.msi");
        }

        private void hlPos_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://downloads.example/files/setup/pos_setup.msi");
        }

        private void hlManager_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://downloads.example/files/setup/store_setup.msi");
        }
    }
}
