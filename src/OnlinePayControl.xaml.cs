/*
 * Collects a scanned payment code in a popup, posts it with the current order or account data to
 * the pay service, and keeps polling until the service reports success or the attempt is given up.
 * A Return in txtCode or a click on the confirm button reaches btnDone_Click, which resets
 * retryCount and starts doPay. doPay runs each request on a new thread and hands every result back
 * through the dispatcher. A pending answer stores payId and schedules another doPay two seconds
 * later, a non-OK status counts toward MAXCOUNT, and success goes to whichever page App.mainPage
 * is. code, payId and retryCount are shared by the UI thread and the request threads.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using lanrinia.DAO;

namespace lanrinia
{
    /// <summary>
    /// OnlinePayControl.xaml 的交互逻辑
    /// </summary>
    public partial class OnlinePayControl : UserControl
    {
        /// <summary>
        /// Shown in txtReceivablePrice on load and parsed with Decimal.Parse as totalFee on every
        /// request; text that doesn't parse throws inside doPay and ends in payFailed.
        /// </summary>
        public string receivablePrice;

        /// <summary>
        /// Selects the title and icon on load and is sent as its integer text in payType; a value
        /// outside the three handled types keeps the XAML title and icon.
        /// </summary>
        public int payType = PayType.PAY_TYPE_ALIPAY;

        /// <summary>
        /// Any value other than R.ORDER_TYPE_PRODUCT takes the account-cash request branch in
        /// doPay.
        /// </summary>
        public string orderType = R.ORDER_TYPE_PRODUCT;
        /// <summary>
        /// Id the service returns while a payment waits for the customer; it is sent back on each
        /// later poll, and while it is set closePage asks before closing. paySuccess clears it.
        /// </summary>
        private string payId = null;

        /// <summary>
        /// Auth code of the current attempt; while it is non-null txtCode_KeyUp ignores further
        /// Return presses, and payFailed sets it back to null.
        /// </summary>
        private string code = null;
        private object lockObj = new object();

        public OnlinePayControl()
        {
            InitializeComponent();
        }

        public void closePage()
        {
            // A non-empty payId means the service already holds a pending payment, so the user
            // must confirm before leaving it.
            if (!string.IsNullOrEmpty(payId))
            {
                MsgBox.Show("支付进行中，关闭页面会导致支付中断，是否确认?", "提示", MessageIconType.WARING,
                    MessageButtonType.OK_CANCEL, new ClickEvent(() =>
                    {
                        // Raising the count to MAXCOUNT makes the next doPay thread go to
                        // payFailed instead of sending another poll.
                        retryCount = MAXCOUNT;
                        App.hidePopWin();
                    }), null, null);
            }
            else
            {
                retryCount = MAXCOUNT;
                App.hidePopWin();
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            closePage();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (payType == PayType.PAY_TYPE_WECHAT)
            {
                txtTitle.Text = "微信支付";
                imgIcon.Source = new BitmapImage(new Uri("/Resources/PutAccount/wechat.png", UriKind.Relative));
            }
            else if (payType == PayType.PAY_TYPE_ALIPAY)
            {
                txtTitle.Text = "支付宝支付";
                imgIcon.Source = new BitmapImage(new Uri("/Resources/PutAccount/alipay.png", UriKind.Relative));
            }
            else if (payType == PayType.PAY_TYPE_SAOBEI_QPAY)
            {
                txtTitle.Text = "QQ钱包支付";
                imgIcon.Source = new BitmapImage(new Uri("/Resources/PutAccount/qqpay.png", UriKind.Relative));
            }
           
            // Focus goes to txtCode so the typed or scanned code and its closing Return reach
            // txtCode_KeyUp.
            SpeakerUtils.SpeakAsync("请出示您的付款码");
            txtCode.Focus();
            btnDone.Content = "确 定";
            btnCancel.Content = "取 消";
            txtReceivablePrice.Text = receivablePrice;
        }

        private void CheckPayStatusTimer_Tick(object sender, System.EventArgs e)
        {
        }


        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // A null sender marks a call from txtCode_KeyUp, which has already set code; a real
            // click reads whatever is in the box.
            if (sender != null)
                code = txtCode.Text;
            if (code != null && code.Length > 0)
            {
                // Both buttons stay disabled while the first request runs; a pending answer
                // re-enables only Cancel, and payFailed re-enables both.
                btnDone.IsEnabled = false;
                btnCancel.IsEnabled = false;
                retryCount = 0;
                doPay();
            }
            else
            {
                App.showToast("请扫码");
                SpeakerUtils.Speak("请扫码");
                txtCode.Focus();
                // Clearing code lets the next Return in txtCode start a new attempt.
                txtCode.IsReadOnly = false;
                code = null;
            }

        }

        private void paySuccess(JObject result)
        {
            payId = null;
            App.showToast(txtTitle.Text + "成功");
            // The result is routed by the type of page behind the popup; for any other page type
            // only the toast is shown.
            if (App.mainPage is MainPage)
            {
                MainPage mainPage = (MainPage)(App.mainPage);
                mainPage.CreateOrder(-1, false);
            }
            else if (App.mainPage is PutAccountPage)
            {
                PutAccountPage putPage = (PutAccountPage)App.mainPage;
                putPage.createLocalOrder(result);
            }
            else if (App.mainPage is TablePage)
            {
                TablePage tablePage = (TablePage)(App.mainPage);
                tablePage.CreateOrder(0, 0, false);
            }
        }

        /// <summary>
        /// Each instance has its own count, so a new attempt on another instance does not revive
        /// the polling of a closed one.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// Static, so the limit is common to all instances. With consecutive non-OK responses,
        /// requests go out at counts 0 to 5, the sixth failure raises the count to 6, and the next
        /// call ends in payFailed, so six requests are sent in all.
        /// </summary>
        private static int MAXCOUNT = 6;
        private void doPay(int sleep = 0)
        {
            // Every call, each retry included, runs on its own new background thread; the sleep
            // delays only that thread, and UI work goes through Dispatcher.Invoke.
            new System.Threading.Thread(() =>
            {
                try
                {
                    // Checked before the sleep and the request, so a count raised by closePage or
                    // by failures stops the loop here.
                    if (retryCount >= MAXCOUNT)
                    {
                        payFailed();
                        return;
                    }
                    if (sleep > 0)
                    {
                        System.Threading.Thread.Sleep(sleep);
                    }
                    RestClient rest = new RestClient();
                    rest.Method = HttpVerb.POST;
                    if (orderType == R.ORDER_TYPE_PRODUCT)
                    {
                        // Without order data the thread ends with no request and no UI change.
                        if (R.orderInfo == null)
                        {
                            return;
                        }
                        // Table orders go to a separate endpoint and are also sent with an end
                        // order status.
                        var isTableOrder = (bool)R.orderInfo["isTableOrder"];
                        var payUrl = R.online_pay_url;
                        if (isTableOrder)
                        {
                            payUrl = R.online_pay_table_url;
                        }
                        rest.EndPoint = payUrl;
                        var items = (List<Dictionary<string, object>>)R.orderInfo["orderItems"];
                        // The whole order dictionary is posted, with its item list replaced by the
                        // form that UploadDataService.reBuildItems returns.
                        rest.PostData = JObject.FromObject(R.orderInfo);
                        rest.PostData["orderItems"] = JArray.FromObject(UploadDataService.reBuildItems(items));
                        rest.PostData["type"] = orderType;
                        rest.PostData["payType"] = payType.ToString();
                        rest.PostData["clientType"] = "ScanCode";
                        rest.PostData["totalFee"] = Decimal.Parse(receivablePrice);
                        if (isTableOrder)
                        {
                            rest.PostData["orderStatus"] = OrderStatus.ORDER_TYPE_END;
                        }
                    }
                    else
                    {
                        rest.PostData = new JObject();
                        rest.EndPoint = string.Format(R.put_account_cash_url);
                        rest.PostData["type"] = orderType;
                        rest.PostData["payType"] = payType.ToString();
                        rest.PostData["clientType"] = "ScanCode";
                        rest.PostData["sellerId"] = R.RegisterInfo["sellerId"].ToString();
                        rest.PostData["totalFee"] = Decimal.Parse(receivablePrice);
                        rest.PostData["storeId"] = R.RegisterInfo["storeId"].ToString();
                        rest.PostData["offlineSessionId"] = R.offlineSession["_id"].ToString();
                    }
                    // "-1" stands for no member, the same marker OrderData checks before loading a
                    // member.
                    if (R.member != null)
                    {
                        rest.PostData["memberId"] = R.member["_id"].ToString();
                    }
                    else
                    {
                        rest.PostData["memberId"] = "-1";
                    }
                    // Follow-up polls carry the payId from the previous pending answer so the
                    // service can match them to the same payment; the auth code is sent every time
                    // as well.
                    if (!String.IsNullOrEmpty(payId))
                    {
                        rest.PostData["payId"] = payId;
                    }
                    rest.PostData["authCode"] = code;
                    rest.MakeRequest();
                    Response resp = rest.Response;
                    // An OK status alone is not success: the body must carry isSuccess true, and a
                    // missing property counts as pending.
                    if (resp.code == System.Net.HttpStatusCode.OK)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            bool statusSuccess = false;
                            if (resp.result.Property("isSuccess") != null)
                            {
                                statusSuccess = (bool)resp.result["isSuccess"];
                            }
                            if (statusSuccess)
                            {
                                retryCount = 0;
                                paySuccess(resp.result);
                            }
                            else
                            {
                                // The waiting prompt is spoken only on the first pending answer,
                                // because the box becomes read-only right after.
                                if (txtCode.IsReadOnly == false)
                                {
                                    SpeakerUtils.SpeakAsync("等待用户输入支付密码");
                                }
                                txtCode.IsReadOnly = true;
                                btnDone.Content = "等待用户确认...";
                                btnDone.IsEnabled = false;
                                btnCancel.IsEnabled = true;
                                txtMsg.Text = "等待用户输入支付密码,请勿关闭窗口!";
                                // Pending rounds leave retryCount unchanged, so polling goes on
                                // every two seconds until success, an exception, or closePage
                                // raises the count.
                                payId = (string)resp.result["payId"];
                                doPay(2000);
                            }

                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // A non-OK HTTP status counts toward MAXCOUNT and is retried after two
                            // seconds with the same code.
                            retryCount++;
                            txtCode.Focus();
                            doPay(2000);
                        });
                    }

                }
                catch (Exception ex)
                {
                    // Any exception, such as a price that doesn't parse or a missing key, is
                    // logged by its stack trace and ends the attempt.
                    FileWrite.writeLog(ex.StackTrace);
                    payFailed();
                }
            }).Start();
        }

        /// <summary>
        /// Tells the user the attempt failed and frees the dialog; the next attempt takes a newly
        /// scanned code, by Return or by click.
        /// </summary>
        private void payFailed()
        {
            App.showToast("支付失败，请重试!");
            // UI state is restored on the dispatcher because payFailed is called from the request
            // threads.
            Application.Current.Dispatcher.Invoke(() =>
            {
                code = null;
                txtCode.Text = "";
                // Swaps back from the read-only code display that txtCode_KeyUp showed.
                txtCode.Visibility = Visibility.Visible;
                txtCodeShow.Visibility = Visibility.Collapsed;
                txtCode.IsReadOnly = false;
                btnDone.Content = "确定";
                btnDone.IsEnabled = true;
                btnCancel.IsEnabled = true;
            });
        }

        private void inputPwd_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void inputPwd_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtCode_KeyUp(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.Return)
            {
                // Only text longer than four characters after trimming is taken as a code; shorter
                // input on Return is ignored.
                if (txtCode.Text.Trim().Length > 4)
                {
                    if (code == null)
                    {
                        // The second check inside the lock lets only one Return start an attempt
                        // while code is unset.
                        lock (lockObj)
                        {
                            if (code == null)
                            {
                                txtCode.Visibility = Visibility.Collapsed;
                                code = txtCode.Text;
                                txtCodeShow.Text = "支付码：" + code;
                                txtCodeShow.Visibility = Visibility.Visible;
                                // Called with a null sender so btnDone_Click keeps the code set
                                // here.
                                btnDone_Click(null, null);
                            }
                        }
                    }
                }
            }
        }
    }
}
