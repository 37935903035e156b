/*
 * Hosts a payment view whose constructor links the pay, member and operation child controls to one
 * another and hides the product button; summary refreshes pass to the pay control.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanrinia {
    /// <summary>
    /// TablePayControl.xaml 的交互逻辑
    /// </summary>
    public partial class TablePayControl : UserControl {
        public TablePayControl() {
            InitializeComponent();

            ctlOperation.btnProduct.Visibility = Visibility.Hidden;

            ctlPay.memberControl = ctlMember;

            ctlPay.operationControl = ctlOperation;

            ctlMember.payControl = ctlPay;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        public void RefreshSummary() {
            this.ctlPay.RefreshSummary();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // Closing clears the paying flag and writes the order back before hiding the pop-up
            // window.
            R.orderInfo["isPaying"] = 0;
            lanrinia.DAO.BaseDAO.update(lanrinia.DAO.BaseDAO.ORDER_INFO, R.orderInfo);
            App.hidePopWin();
        }
    }
}
