/*
 * Runs a payment popup where the cashier picks balance or credit, types a payment password and
 * submits the current order to the server. The constructor takes the amount due, the balance and
 * the credit as strings. On load, balance mode is selected by raising the account button's click,
 * and both mode buttons are hidden when no credit is given. Confirming compares the amount due
 * with the figure shown for the chosen mode, then fills the shared R.orderInfo and posts it. The
 * code field also marks a pending request: it is set while a request is in flight and cleared on
 * each refusal or failure so the user can retry.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace lanrinia
{
    /// <summary>
    /// AccountPayControl.xaml 的交互逻辑
    /// </summary>
    public partial class AccountPayControl : UserControl
    {
        /// <summary>
        /// Holds the trimmed password while a payment is being checked or sent; null means none is
        /// pending, which the Enter handler tests before submitting.
        /// </summary>
        private string code = null;
        /// <summary>
        /// Guards the second null check of code in the Enter handler.
        /// </summary>
        private object lockObj = new object();
        private string receivablePrice;
        private string balancePrice;
        private string creditPrice;
        /// <summary>
        /// True for balance payment, false for credit; it starts false so that the click raised on
        /// load is not skipped by btnAccount_Click's early return.
        /// </summary>
        private bool isAccount = false;

        public AccountPayControl(string receivablePrice, string balancePrice, string creditPrice)
        {
            InitializeComponent();
            this.receivablePrice = receivablePrice;
            this.balancePrice = balancePrice;
            this.creditPrice = creditPrice;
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
            btnDone.Content = "确 定";
            btnCancel.Content = "取 消";
            inputPwd.Focus();
            // Strikes through the password with a pen whose dashes have zero length and round
            // caps, so it paints round dots 10 units wide and 12 units apart over the typed
            // characters.
            TextDecoration myStrikethrought = new TextDecoration();
            myStrikethrought.Location = TextDecorationLocation.Strikethrough;
            Pen mypen = new Pen(System.Windows.Media.Brushes.Black, 10);
            mypen.DashCap = PenLineCap.Round;
            mypen.StartLineCap = PenLineCap.Round;
            mypen.EndLineCap = PenLineCap.Round;
            mypen.DashStyle = new DashStyle(
            new double[] { 0, 1.2 }, 0.6);
            myStrikethrought.Pen = mypen;
            inputPwd.TextDecorations = new TextDecorationCollection { myStrikethrought };
            txtReceivablePrice.Text = receivablePrice;

            // Selects balance mode by default and fills txtBalance, which btnDone_Click compares
            // against.
            ViewUtils.raiseClickEvent(btnAccount);
            // Without a credit figure the mode can't be switched, so both toggles are hidden and
            // balance mode stays.
            if(String.IsNullOrEmpty(creditPrice))
            {
                btnCredit.Visibility = Visibility.Collapsed;
                btnAccount.Visibility = Visibility.Collapsed;
            }
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            code = inputPwd.Text.Trim();
            decimal rPrice = 0;
            decimal bPrice = 0;
            // A failed parse leaves 0; e.g. an unparseable balance makes bPrice 0, so any positive
            // amount due, such as 12.50, is refused as insufficient.
            decimal.TryParse(txtReceivablePrice.Text, out rPrice);
            decimal.TryParse(txtBalance.Text, out bPrice);
            if (rPrice > bPrice)
            {
                // Nothing is submitted, so Enter may submit again.
                code = null;
                if (isAccount)
                {
                    App.showToast("余额不足，请充值");
                    SpeakerUtils.Speak("余额不足，请充值");
                    return;
                } else
                {
                    App.showToast("信用额度不足");
                    SpeakerUtils.Speak("信用额度不足");
                    return;
                }
            }
            
            // Only a non-empty password is sent; the buttons stay disabled until a server callback
            // re-enables them or the popup closes.
            if (code != null && code.Length > 0)
            {
                btnDone.IsEnabled = false;
                btnCancel.IsEnabled = false;
                doPay();
            }
            else
            {
                code = null;
                App.showToast("请输入支付密码");
                SpeakerUtils.Speak("请输入支付密码");
            }
        }

        private void doPay()
        {
            // Fills the shared order dictionary in place, so these keys stay set on R.orderInfo
            // after the call.
            R.orderInfo["type"] = R.ORDER_TYPE_PRODUCT;
            if (isAccount)
            {
                R.orderInfo["payType"] = PayType.PAY_TYPE_CASH;
            }
            else
            {
                R.orderInfo["payType"] = PayType.PAY_TYPE_GUAZHANG;
            }
            R.orderInfo["clientType"] = "ScanCode";
            R.orderInfo["sellerId"] = R.RegisterInfo["sellerId"].ToString();
            // Uses the constructor string rather than the text box; decimal.Parse throws if it
            // isn't a number.
            R.orderInfo["totalFee"] = decimal.Parse(receivablePrice);
            R.orderInfo["storeId"] = R.RegisterInfo["storeId"].ToString();
            R.orderInfo["offlineSessionId"] = R.offlineSession["_id"].ToString();
            if (R.member != null)
            {
                R.orderInfo["memberId"] = R.member["_id"].ToString();
            }
            else
            {
                // -1 is sent when no member is set.
                R.orderInfo["memberId"] = "-1";
            }
            R.orderInfo["authCode"] = code;
            var items = (System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>)R.orderInfo["orderItems"];
            JObject orderData = JObject.FromObject(R.orderInfo);
            // Swaps the serialized items for the list returned by reBuildItems; R.orderInfo itself
            // keeps the original list.
            orderData["orderItems"] = JArray.FromObject(UploadDataService.reBuildItems(items));

            var isTableOrder = (bool)R.orderInfo["isTableOrder"];
            var url = R.online_pay_url;
            // Table orders go to their own endpoint and are sent with orderStatus set to
            // ORDER_TYPE_END.
            if (isTableOrder)
            {
                url = R.online_pay_table_url;
                orderData["orderStatus"] = OrderStatus.ORDER_TYPE_END;
            }
                HttpTaskService.postData(url, orderData, Common.HttpVerb.POST, (resp) =>
                {
                    // Controls are changed through Dispatcher.Invoke, so this runs on the UI
                    // thread whichever thread calls back.
                    this.Dispatcher.Invoke(() =>
                    {
                        bool isSuccess = false;
                        // A missing isSuccess property counts as a failure.
                        if(resp.result.Property ("isSuccess") != null)
                        {
                            isSuccess = (bool)resp.result["isSuccess"];
                        }
                        if (isSuccess)
                        {
                            // Starts a fresh order on whichever of the two page types is current;
                            // any other page only has the popup closed.
                            if(App.mainPage is MainPage)
                            {
                                MainPage mainPage = (MainPage)App.mainPage;
                                mainPage.CreateOrder(-1, false);
                            } else if(App.mainPage is TablePage)
                            {
                                TablePage tablePage = (TablePage)App.mainPage;
                                tablePage.CreateOrder(0, 0, false);
                            }
                            closePage();
                        }
                        else
                        {
                            btnDone.IsEnabled = true;
                            btnCancel.IsEnabled = true;
                            App.showToast("支付失败，请重试!");
                            inputPwd.Focus();
                            inputPwd.SelectAll();
                            code = null;
                        }
                    });
                }, (status, msg) =>
                {
                    // The error callback is always reported as a wrong password, whatever status
                    // and msg hold.
                    this.Dispatcher.Invoke(() =>
                    {
                        btnDone.IsEnabled = true;
                        btnCancel.IsEnabled = true;
                        SpeakerUtils.Speak("密码错误，请重试");
                        App.showToast("密码错误，请重试!");
                        inputPwd.Focus();
                        inputPwd.SelectAll();
                        code = null;
                    });
                });
        }

        private void inputPwd_KeyUp(object sender, KeyEventArgs e)
        {
            // Needs more than four trimmed characters, so a 4-digit entry won't submit on Enter
            // but still can through the confirm button.
            if (e.Key == Key.Enter && inputPwd.Text.Trim().Length > 4)
            {
                // A non-null code means a payment is in progress, so repeated Enter presses are
                // ignored.
                if (code == null)
                {
                    lock (lockObj)
                    {
                        if (code == null)
                        {
                            // Goes through the confirm button's funds check, which sets code and
                            // disables the buttons while the request is pending.
                            btnDone_Click(null, null);
                        }
                    }
                }
            }
        }

        private void btnAccount_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when already in balance mode, so the colours and the spoken prompt
            // aren't repeated.
            if (isAccount)
                return;
            isAccount = true;
            btnAccount.Background = App.Current.Resources["DefaultGreen"] as Brush;
            btnAccount.Foreground = App.Current.Resources["DefaultWhite"] as Brush;
            btnCredit.Background = App.Current.Resources["DefaultWhite"] as Brush;
            btnCredit.Foreground = App.Current.Resources["DefaultGreen"] as Brush;
            txtBalanceTitle.Text = "余额";
            txtBalance.Text = balancePrice;
            SpeakerUtils.SpeakAsync("请输入支付密码");
        }

        private void btnCredit_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when already in credit mode.
            if (!isAccount)
                return;
            isAccount = false;
            btnCredit.Background = App.Current.Resources["DefaultGreen"] as Brush;
            btnCredit.Foreground = App.Current.Resources["DefaultWhite"] as Brush;
            btnAccount.Background = App.Current.Resources["DefaultWhite"] as Brush;
            btnAccount.Foreground = App.Current.Resources["DefaultGreen"] as Brush;
            txtBalanceTitle.Text = "信用额度";
            // btnDone_Click now compares the amount due with this credit figure.
            txtBalance.Text = creditPrice;
            SpeakerUtils.SpeakAsync("请输入支付密码");
        }

        private void inputPwd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!App.showKeypad((TextBox)sender))
            {
            }
            else
            {
                // When showKeypad returns true, confirm is clicked in code, running the same funds
                // check and payment.
                ViewUtils.raiseClickEvent(btnDone);
            }
        }
    }
}
