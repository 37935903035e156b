/*
 * Shows the member currently held in the shared R.member store and keeps it in step with the
 * server and the linked PayControl. setMember copies name, login name, discount and member number
 * from R.member into the text fields, and clearMember blanks them and sets R.member to null; both
 * then ask the PayControl, when one is linked, to refresh its summary. getMemberInfoByOnline and
 * speakBlance request the member's balance, score and credit asynchronously and apply the reply on
 * the UI thread through the Dispatcher. Click handlers open password reset, drop the member, or
 * forward the click to the member-selection button of the current page.
 */
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanrinia
{
    public partial class MemberControl : UserControl
    {
        /// <summary>
        /// Optional link to the payment panel; when null, the score-rule display, summary refresh
        /// and pending account-pay steps are all skipped.
        /// </summary>
        public PayControl payControl = null;
        public GetMemberOnlieDone getMemberOnlieDone = null;

        /// <summary>
        /// Becomes true only when a server reply carries a non-empty password; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool isSetPwd = false;

        public MemberControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the reset-password link, which is hidden until this is called.
        /// </summary>
        public void UpdateStatus()
        {
            tbRestPwd.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 会员余额,积分与次数,折扣
        /// </summary>
        public void getMemberInfoByOnline()
        {
            // With no member selected there is nothing to fetch.
            if (R.member == null)
                return;

     	    // When offline or not logged in online, nothing is requested and the balance, score
     	    // and credit fields keep whatever they showed before.
     	    if (!RestClient.IsConnectInternet() || R.loginType!=R.LOGIN_TYPE_ONLINE)
            {
            }
            else
            {
                // The id is captured before the request so the reply can later be matched against
                // whichever member is current when it arrives.
                string memberId = R.member["_id"].ToString();
                HttpTaskService.getData(String.Format(R.get_member_info, memberId), response =>
                {
                    // A first check on the callback thread; the check inside the dispatcher
                    // repeats it because the member can still be cleared before the UI thread
                    // runs.
                    if (R.member == null)
                    {
                        return;
                    }

                    JObject returnObj = response.result;

                    this.Dispatcher.Invoke(() =>
                    {
                        // Checked again here, as the member may change before this runs; another
                        // member's figures are dropped too.
                        if (R.member == null || R.member["_id"].ToString() != memberId)
                            return;
                        // Score stays 0 when scoreCount is absent or does not parse as an integer;
                        // balance below falls back to 0.00 the same way.
                        int score = 0;
                        if (returnObj.Property("scoreCount") != null)
                        {
                            int.TryParse(returnObj["scoreCount"].ToString(), out score);
                        }
                      
                        txtScore.Text = score.ToString();
                        Decimal balance = 0.00M;
                        if (returnObj.Property("cashCount") != null)
                        {
                            Decimal.TryParse(returnObj["cashCount"].ToString(), out balance);
                        }
                        // A JSON null for canMonthPay counts as no monthly credit.
                        Boolean creditEnable = returnObj["canMonthPay"].Type == JTokenType.Null ? false : (Boolean)returnObj["canMonthPay"];

                        if (creditEnable)
                        {
                            // The credit limit is shown only when monthly payment is enabled;
                            // otherwise the field is blanked.
                            txtCredit.Text = returnObj["monthPayLimit"].ToString();

                        }
                        else
                        {
                            txtCredit.Text = "";
                        }

                        // Rounds half away from zero to two places, e.g. 12.345 becomes 12.35.
                        balance = decimal.Round(balance, 2, MidpointRounding.AwayFromZero);
                        txtBalance.Text = balance.ToString();

                        // Writes the parsed figures back into R.member so code reading the store
                        // sees the same values as the screen.
                        R.member["scoreCount"] = score;
                        R.member["cashCount"] = balance;

                        if (returnObj.Property("scoreRule") != null)
                        {
                            if (payControl != null)
                            {
                                string scoreRule = returnObj["scoreRule"].ToString();
                                R.member["scoreRule"] = scoreRule;

                                // The rule is split on '=' into points and yuan, e.g. "100=1"
                                // means 100 points are worth 1 yuan.
                                String[] scoreRUles = scoreRule.Split("=".ToCharArray());
                                payControl.txtScoreRule.Text = scoreRUles[0] + "分=" + scoreRUles[1] + "元";

                                decimal scorevalue = decimal.Parse(scoreRUles[0]);
                                decimal scorecashvalue = decimal.Parse(scoreRUles[1]);

                                // Usable points are the score rounded down to a whole multiple of
                                // the rule's points: score 250 with "100=1" leaves remainder 50
                                // and shows 200; below 100 the pay panel's score field is left as
                                // it was.
                                if (score >= scorevalue)
                                {
                                    decimal yuShu = score % scorevalue;
                                    payControl.txtScore.Text = ((decimal)score - yuShu).ToString();
                                }

                                payControl.RefreshSummary();
                            }
                        }

                        if (returnObj.Property("password") != null)
                        {
                            if (!String.IsNullOrEmpty(returnObj["password"].ToString()))
                            {
                                isSetPwd = true;
                            }
                        }

                        // If the pay panel was waiting for this data before showing account
                        // payment, it shows it now and clears the flag so it happens once per
                        // request.
                        if (payControl != null)
                        {
                            if (payControl.isClickAccount)
                            {
                                payControl.showAccountPay();
                                payControl.isClickAccount = false;
                            }

                        }

                        // The balance is spoken only the first time for this R.member object,
                        // because the isSpeak key is added right after.
                        if (!R.member.ContainsKey("isSpeak"))
                        {
                            SpeakerUtils.SpeakAsync( "您的账户余额" + txtBalance.Text + "元");
                            R.member["isSpeak"] = "true";
                        }
                    });
                }, (code, msg) =>
                {
                    // On failure the three account fields are blanked, but R.member keeps its
                    // earlier values.
                    this.Dispatcher.Invoke(() =>
                    {
                        App.showToast("获取会员账户信息失败，请检查网络.");
                        
                        txtScore.Text = String.Empty;

                        txtBalance.Text = String.Empty;

                        txtCredit.Text = String.Empty;
                    });
                });

            }



        }

        /// <summary>
        /// R.member is nulled before RefreshSummary so the pay panel's summary is rebuilt with no
        /// member.
        /// </summary>
        public void clearMember()
        {
            txtName.Text = String.Empty;

            txtLoginName.Text = String.Empty;

            txtDiscount.Text = String.Empty;

            txtMemberNo.Text = String.Empty;

            txtBalance.Text = String.Empty;

            txtScore.Text = String.Empty;

            txtCredit.Text = String.Empty;

            R.member = null;

            if (payControl != null)
            {
                payControl.RefreshSummary();
            }
        }

        public void setMember()
        {
            if (R.member != null)
            {
                // A null name is shown as "匿名", and a null login name as an empty field.
                txtName.Text = R.member["name"] == null?"匿名": R.member["name"].ToString();
                if (R.member["loginName"] == null)
                {
                    txtLoginName.Text = "";
                }
                else
                {
                    txtLoginName.Text = R.member["loginName"].ToString();
                }

                //折扣在线离线保持一致，离线直接使用member["discount"]的值
                Decimal discountrate = Decimal.Parse(R.member["discount"] == null ? "1" : R.member["discount"].ToString());

                // A rate of zero or less, or above 1, is treated as no discount, and the
                // normalised rate is stored back into R.member as a decimal.
                if (discountrate <= 0 || discountrate > 1)
                {
                    discountrate = Decimal.One;
                }
                R.member["discount"] = discountrate;
                if (discountrate < Decimal.One)
                {
                    // Shown as the rate times ten: 0.8 gives "8.0", trimmed to "8"; 0.85 gives
                    // "8.50", which is not trimmed.
                    string dis = (discountrate * 10).ToString();
                    if (dis.EndsWith(".0"))
                    {
                        dis = dis.Replace(".0", "");
                    }
                    txtDiscount.Text = dis;
                }
                else
                {
                    txtDiscount.Text = "无折扣";
                }

                txtMemberNo.Text = R.member["memberNo"].ToString();

                if (payControl != null)
                {
                    payControl.RefreshSummary();
                }
            }
            else
            {
                // A null member falls through to clearing the fields and the pay summary.
                clearMember();
            }
        }



        //更改会员密码
        private void tbRestPwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            showResetPwd();
        }

        /// <summary>
        /// Opens the password-reset popup only while a member is selected.
        /// </summary>
        public void showResetPwd()
        {
            if (R.member == null)
                return;

            ResetPwdControl resetPwdCtrl = new ResetPwdControl();
            App.showPopWin(resetPwdCtrl);
        }

        /// <summary>
        /// Drops the member, then on a table page has that page reset its order info and raise its
        /// table-change notification.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            clearMember();

            if (App.mainPage is TablePage)
            {
                ((TablePage)App.mainPage).setOrderInfo();

                ((TablePage)App.mainPage).notificationTableChange();

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike getMemberInfoByOnline this checks neither connectivity nor login type, does not
        /// confirm the member is unchanged, and speaks on every call; a failed request is ignored.
        /// </summary>
        public void speakBlance()
        {
            if (R.member == null)
                return;

            string memberId = R.member["_id"].ToString();

            HttpTaskService.getData(String.Format(R.get_member_info, memberId), response =>
            {
                JObject returnObj = response.result;

                this.Dispatcher.Invoke(() =>
                {
                    decimal balance = 0.00M;
                    if (returnObj.Property("cashCount") != null)
                    {
                        Decimal.TryParse(returnObj["cashCount"].ToString(), out balance);
                    }


                    // Speaks the rounded value, e.g. 3.456 becomes 3.46, while the balance field
                    // below receives the unrounded figure and is updated only on MainPage.
                    SpeakerUtils.SpeakAsync("您的账户余额" + decimal.Round(balance, 2, MidpointRounding.AwayFromZero) + "元");

                    if (App.mainPage is MainPage)
                    {
                        txtBalance.Text = balance.ToString();
                    }

                });
            }, (code, msg) =>
            {
                this.Dispatcher.Invoke(() =>
                {

                });
            });
        }

        /// <summary>
        /// Clicking the member area acts as a press of the member-selection button: through the pay
        /// panel's operation control on MainPage or TablePage, or the page's own button on
        /// PutAccountPage.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.mainPage is MainPage || App.mainPage is TablePage)
            {
                if (payControl != null && payControl.operationControl != null)
                {
                    ViewUtils.raiseClickEvent(payControl.operationControl.btnMember);
                }
            }

            if (App.mainPage is PutAccountPage)
            {
                ViewUtils.raiseClickEvent(((PutAccountPage)App.mainPage).btnSelectMember);
            }
        }
    }

}
