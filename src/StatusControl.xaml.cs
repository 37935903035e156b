/*
 * WPF user control that shows a status text, coloured red for offline and green for online; the
 * display changes only when UpdateStatus is called.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace lanrinia
{
    public partial class StatusControl : UserControl
    {
        public StatusControl()
        {
            InitializeComponent();
        }

        public void UpdateStatus()
        {
            bool isOffline = false;
            // Either check alone marks the status offline, so online is shown only when both the
            // network type and login type differ from their offline constants.
            if (R.networkType == R.NETWORK_TYPE_OFFLINE || R.loginType == R.LOGIN_TYPE_OFFLINE)
            {
                isOffline = true;
            }

            txtStatus.Text = isOffline ? "离线" : "在线";
            if (isOffline)
            {
                txtStatus.Foreground = Brushes.Red;
            }
            else
            {
                txtStatus.Foreground = Brushes.Green;
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
       
        }
    }
}
