/*
 * A pop-up help panel whose only behaviour is closing: the cancel button goes through closePage,
 * which hands the work to App.hidePopWin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using lanrinia;

namespace lanrinia {
    /// <summary>
    /// HelpControl.xaml 的交互逻辑
    /// </summary>
    public partial class HelpControl : UserControl {
        public HelpControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Public so code outside the control can also dismiss the panel.
        /// </summary>
        public void closePage() {
            App.hidePopWin();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            closePage();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }
    }
}
