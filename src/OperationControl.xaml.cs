/*
 * Toolbar that opens the seller, member and product pickers as popups and shows the chosen seller
 * on its button. Before any of these pickers opens, a pending end-of-order flag in R makes the
 * main page reset its state once. The picker content is then created fresh for each popup.
 */
using Common;
using System.Windows;
using System.Windows.Controls;

namespace lanrinia
{
    /// <summary>
    /// Interaction logic for OperationControl.xaml
    /// </summary>
    public partial class OperationControl : UserControl
    {
        public Button selectPayTypeBtn;

        public bool isClickAccount = false;

        public OperationControl()
        {
            InitializeComponent();
        }

        private void btnSelectSeller_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before the reset. resetAllStatus therefore runs only for the
            // first picker opened after an order ends, until something sets R.orderEndClear again.
            if (R.orderEndClear)
            {
                R.orderEndClear = false;
                // resetAllStatus is looked up by name through reflection, so the main page must
                // keep a method with exactly that name.
                ReflectionUtils.invokeMethod(App.mainPage, "resetAllStatus");
            }

            SelectSellerControl control = new SelectSellerControl();
            App.showPopWin(control);
        }

        public void ClearSeller()
        {
            // Only the shared seller is cleared here. The button keeps the old name and colour
            // until SetSeller runs.
            R.sellerUser = null;
        }

        public void btnMember_Click(object sender,RoutedEventArgs e)
        {
            if (R.orderEndClear)
            {
                R.orderEndClear = false;
                ReflectionUtils.invokeMethod(App.mainPage, "resetAllStatus");
            }
            // showSelectMember opens the same popup but skips this end-of-order reset.
            showSelectMember();

        }
        public void showSelectMember()
        {
            SelectMemberControl control = new SelectMemberControl();
            App.showPopWin(control);
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            if (R.orderEndClear)
            {
                R.orderEndClear = false;
                ReflectionUtils.invokeMethod(App.mainPage, "resetAllStatus");
            }

            SelectProductControl control = new SelectProductControl();
            App.showPopWin(control);
        }

        public void SetSeller()
        {
            // With a seller, the button shows the "name" entry. Without one, it falls back to the
            // default label and the DefaultGreen brush, which must exist in application resources
            // or the cast yields null.
            if (R.sellerUser != null)
            {
                btnSelectSeller.Content = R.sellerUser["name"];
                btnSelectSeller.Foreground = System.Windows.Media.Brushes.LightSalmon;
            }
            else
            {
                btnSelectSeller.Content = "销售员";
                btnSelectSeller.Foreground = (System.Windows.Media.Brush)Application.Current.Resources["DefaultGreen"];
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
