/*
 * A popup that confirms the amount due and completes payment for whichever page is current.
 * receivablePrice must be set before Loaded, since that is when it is copied into the text box.
 * Done picks a path from the member's useScore. If it is above zero, the order held in R.orderInfo
 * is posted to a server, and the page's CreateOrder runs only after a successful reply. Otherwise
 * CreateOrder runs at once on the local path. Outcomes are reported by toast and speech, and the
 * popup is hidden through App.hidePopWin.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;

using Common;
using Newtonsoft.Json.Linq;

namespace lanrinia
{
    /// <summary>
    /// 线上支付界面
    /// </summary>
    public partial class PosPayControl : UserControl
    {
        private bool isPaying = false;

        /// <summary>
        /// The amount due, as text. It is shown in txtReceivablePrice and parsed with decimal.Parse
        /// on both payment paths, so it must hold a valid decimal.
        /// </summary>
        public string receivablePrice;

        public PosPayControl()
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
            btnDone.Content = "确 定";
            btnCancel.Content = "取 消";

            txtReceivablePrice.Text = receivablePrice;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
			// Example: a member whose useScore is 50 takes the online path. No member, no useScore
			// key, or a value of zero or less takes the local path.
			int useScore = 0;
            if (R.member != null && R.member.ContainsKey("useScore"))
            {
                useScore = (int)R.member["useScore"];
            }
            if (useScore > 0)
            {
                doOnlinePay(useScore);
            }
            else
            {
                doLocalPay();
            }

        }

        private void doLocalPay()
        {
            try
            {
                // Only the displayed text is checked for empty or "."; any other unparsable amount
                // makes decimal.Parse throw, and the catch below logs it and tells the user.
                if (txtReceivablePrice.Text != "" && txtReceivablePrice.Text != ".")
                {
                    // Parsing here makes a malformed amount throw before any button is disabled or
                    // any order is created.
                    decimal receivablePrice = decimal.Parse(this.receivablePrice);
                    btnDone.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    // For the recharge page, App.mainPage is used only for the type test. The
                    // instance itself comes from this.Tag, so whoever opens the popup must put
                    // that page there.
                    if (App.mainPage is MainPage)
                    {
                        MainPage page = (MainPage)App.mainPage;
                        // Passes false here; the online path passes true, and only after the
                        // server confirms the payment.
                        page.CreateOrder(-1, false);
                    }
                    else if (App.mainPage is TablePage)
                    {
                        TablePage page = (TablePage)App.mainPage;
                        page.CreateOrder(0, 0, false);
                    }
                    else if (App.mainPage is PutAccountPage)
                    {
                        PutAccountPage page = (PutAccountPage)this.Tag;
                        page.CreateOrder(0);
                    }
                    btnCancel.IsEnabled = true;
                    btnDone.IsEnabled = true;

                }
                else
                {
                    SpeakerUtils.Speak("金额不正确!");

                    App.showToast("金额不正确!");
                }
            }
            catch (Exception ex)
            {
                // The buttons are re-enabled here as well, because an exception thrown from
                // CreateOrder skips the re-enabling above.
                FileWrite.writeLog(ex.StackTrace.ToString());
                btnCancel.IsEnabled = true;
                btnDone.IsEnabled = true;
                App.showToast("支付失败，请重试!");
            }
        }

        private void doOnlinePay(int useScore)
        {
            // These fields are written into the shared R.orderInfo dictionary itself, so they stay
            // on it after this call. R.orderInfo must already hold orderItems and isTableOrder,
            // which are read below.
            R.orderInfo["type"] = R.ORDER_TYPE_PRODUCT;
            R.orderInfo["sellerId"] = R.RegisterInfo["sellerId"].ToString();
            R.orderInfo["totalFee"] = decimal.Parse(this.receivablePrice);
            R.orderInfo["storeId"] = R.RegisterInfo["storeId"].ToString();
            R.orderInfo["offlineSessionId"] = R.offlineSession["_id"].ToString();
            if (R.member != null)
            {
                R.orderInfo["memberId"] = R.member["_id"].ToString();
            }
            else
            {
                R.orderInfo["memberId"] = "-1";

            }
            List<Dictionary<string, object>> orderItems = (List<Dictionary<string, object>>)R.orderInfo["orderItems"];
            JObject jData = JObject.FromObject(R.orderInfo);
            // Only the payload's items are replaced with the form that
            // UploadDataService.reBuildItems returns; R.orderInfo keeps its original list.
            jData["orderItems"] = JArray.FromObject(UploadDataService.reBuildItems(orderItems));

            bool isTableOrder = (bool)R.orderInfo["isTableOrder"];
            string pushUrl = R.online_pay_url;
            // Table orders are posted to a separate address and are marked with
            // OrderStatus.ORDER_TYPE_END in the payload only.
            if (isTableOrder)
            {
                pushUrl = R.online_pay_table_url;
                jData["orderStatus"] = OrderStatus.ORDER_TYPE_END;
            }
            // Both buttons stay disabled while the request is pending, so it cannot be posted twice.
            btnDone.IsEnabled = false;
            btnCancel.IsEnabled = false;
            HttpTaskService.postData(pushUrl, jData, HttpVerb.POST, (Response resp) =>
            {
                // Invoke runs the reply handling on this control's UI thread, which the button and
                // page calls require.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    bool isSuccess = false;
                    // A reply that has no isSuccess property counts as a failure.
                    if (resp.result.Property("isSuccess") != null)
                    {
                        isSuccess = (bool)resp.result["isSuccess"];
                    }
                    if (isSuccess)
                    {
                        if (App.mainPage is MainPage)
                        {
                            MainPage page = (MainPage)App.mainPage;
                            page.CreateOrder(-1, true);
                        }
                        else if (App.mainPage is TablePage)
                        {
                            TablePage page = (TablePage)App.mainPage;
                            page.CreateOrder(0, 0, true);
                        }
                        else if (App.mainPage is PutAccountPage)
                        {
                            PutAccountPage page = (PutAccountPage)this.Tag;
                            page.CreateOrder(0);
                        }
                        // On success the popup closes with the buttons still disabled; on failure
                        // they are re-enabled so the user can retry.
                        closePage();
                    }
                    else
                    {
                        btnDone.IsEnabled = true;
                        btnCancel.IsEnabled = true;

                        SpeakerUtils.Speak("支付失败，请重试");
                        App.showToast("支付失败，请重试!");
                    }
                }));
            },
            (HttpStatusCode status, string msg) =>
            {
                // Request errors re-enable both buttons, then speak and show the message that
                // arrives with the status.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    btnDone.IsEnabled = true;
                    btnCancel.IsEnabled = true;

                    SpeakerUtils.Speak(msg);
                    App.showToast(msg);
                }));
            });
        }
    }
}
