/*
 * Drives a member top-up page. The price box accepts at most one decimal place, and each payment
 * button opens the dialog for its method, or for POS a confirmation box. The server's recharge
 * result goes to createLocalOrder, which announces it, saves it to the local SQLite log and
 * refreshes the list. currentPayType is set on a button press and read again when that
 * asynchronous result arrives. A shift toggle sets R.currentSessionId, which filters the paged
 * table of top-ups; clicking a row's text reprints its ticket.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using lanrinia.DAO;

namespace lanrinia {
    public partial class PutAccountPage : Page {
        /// <summary>
        /// Holds the last recharge record the server returned; it is assigned in createLocalOrder
        /// before the record is enriched and stored.
        /// </summary>
        JObject cashOrderLog = null;

        public PutAccountPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Set by pay_ButtonClick and read later by CreateOrder and createLocalOrder, so it must
        /// still hold the chosen method when the server replies.
        /// </summary>
        private int currentPayType;
        //是否当班
        bool isCurrent = false;
        private void showDialog(UserControl uc) {
            App.showPopWin(uc);
        }

        /// <summary>
        /// Allows only digits, Backspace, Delete and the arrow keys, plus one decimal point that
        /// cannot come first. Digits are refused once the text has any character after the point,
        /// so "12." still accepts a digit but "12.5" refuses more. The check reads the whole text,
        /// not the caret position.
        /// </summary>
        private void inputPrice_PreviewKeyDown(object sender, KeyEventArgs e) {
            bool canHandle = false;
            if (((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9)
                || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right)) {
                canHandle = true;
            }
            // A point is rejected on an empty box or when one is already present, which keeps the
            // text parseable as a decimal.
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal) {
                if (this.inputPrice.Text == "" || this.inputPrice.Text.Contains(".")) {
                    e.Handled = true;
                    return;
                } else {
                    canHandle = true;
                }
            }
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9)) {
                if (this.inputPrice.Text.Contains(".") && this.inputPrice.Text.Split('.')[1].Length > 0) {
                    e.Handled = true; return;
                }
            }
            e.Handled = !canHandle;
        }

        /// <summary>
        /// Validates the amount and the member, then branches on which button raised the click;
        /// every branch records currentPayType first, so the later callbacks know the method.
        /// </summary>
        private void pay_ButtonClick(object sender, RoutedEventArgs e) {
            if (this.inputPrice.Text == "") {
                App.showToast("请输入金额");
                return;
            }

            decimal currentPrice = 0;
            // A failed parse leaves currentPrice at 0, so text such as "." falls into the same
            // "enter amount" toast as an empty box.
            decimal.TryParse(this.inputPrice.Text, out currentPrice);
            if (currentPrice <= 0) {
                App.showToast("请输入金额");
                return;
            }

            // With no member chosen, the member picker is opened instead and the payment is
            // abandoned; the user has to press pay again.
            if (R.member == null) {
                btnSelectMember_Click(null, null);
                return;
            }

            if (sender == btnCash) {
                currentPayType = PayType.PAY_TYPE_GET_CASH;
                CashPayControl cpc = new CashPayControl();
                cpc.receivablePrice = this.inputPrice.Text;
                showDialog(cpc);
                return;
            }

            if (sender == btnPos) {
                currentPayType = PayType.PAY_TYPE_POS;
                // POS card swipes happen outside the app, so the order is only created after the
                // operator confirms with OK.
                ClickEvent okEvent = () => {
                    CreateOrder(0);
                };
                MsgBox.Show("刷卡成功后点击确定", "POS充值", MessageIconType.SCAN_CODE, MessageButtonType.OK_CANCEL, okEvent);
                return;
            }
            if (sender == btnWechat) {
                currentPayType = PayType.PAY_TYPE_WECHAT;
                OnlinePayControl weChatControl = new OnlinePayControl();
                weChatControl.payType = currentPayType;
                weChatControl.orderType = R.ORDER_TYPE_PUSH_CASH;
                weChatControl.receivablePrice = this.inputPrice.Text;
                showDialog(weChatControl);
                return;
            }
            if (sender == btnAlipay) {
                currentPayType = PayType.PAY_TYPE_ALIPAY;
                OnlinePayControl alipayControl = new OnlinePayControl();
                alipayControl.payType = currentPayType;
                alipayControl.orderType = R.ORDER_TYPE_PUSH_CASH;
                alipayControl.receivablePrice = this.inputPrice.Text;
                showDialog(alipayControl);
                return;
            }

            if (sender == btnQQ) {
                // The QQ button uses the SAOBEI_QPAY type; createLocalOrder has no voice message
                // for this type, so it speaks nothing.
                currentPayType = PayType.PAY_TYPE_SAOBEI_QPAY;
                OnlinePayControl qqPayControl = new OnlinePayControl();
                qqPayControl.payType = currentPayType;
                qqPayControl.orderType = R.ORDER_TYPE_PUSH_CASH;
                qqPayControl.receivablePrice = this.inputPrice.Text;
                showDialog(qqPayControl);
                return;
            }

        }

        private void stpBG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            closePop();
        }

        private void closePop() {
            App.hidePopWin();

        }

        private void btnSelectMember_Click(object sender, RoutedEventArgs e) {
            resetView();
            SelectMemberControl smc = new SelectMemberControl();
            showDialog(smc);
        }

        /// <summary>
        /// Clearing the member before raising btnCurrent's click matters because isCurrent starts
        /// false, so that click switches the list to the current shift and loads it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            updateStatus();
            ctlMember.clearMember();
            ViewUtils.raiseClickEvent(btnCurrent);
            inputPrice.Focus();
        }



        //控制按钮
        public void updateStatus() {

        }

        //充值 生成订单
        public void CreateOrder(decimal storeReviceMoney = 0) {
            // decimal.Parse throws on unparseable text; pay_ButtonClick has already checked that
            // the amount is positive before any path reaches here.
            JObject req = new JObject();
            req["payType"] = currentPayType.ToString();
            req["totalFee"] = decimal.Parse(this.inputPrice.Text);
            req["memberId"] = R.member["_id"].ToString();
            req["offlineSessionId"] = R.offlineSession["_id"].ToString();
            // Both callbacks go through Dispatcher.Invoke so the page's controls are only touched
            // on the UI thread.
            HttpTaskService.postData(R.put_account_cash_url, req, HttpVerb.POST, (Response resp) => {
                this.Dispatcher.Invoke(() => {
                    createLocalOrder(resp.result);
                });
            }, (HttpStatusCode code, String msg) => {
                this.Dispatcher.Invoke(() => {
                    App.showToast(msg);
                });
            });
        }

        // 记录生成订单
        public void createLocalOrder(JObject cashOrderLog) {
            this.cashOrderLog = cashOrderLog;
            if (currentPayType == PayType.PAY_TYPE_GET_CASH) {
                SpeakerUtils.Speak("充值" + this.inputPrice.Text + "元成功，谢谢惠顾");
            } else if (currentPayType == PayType.PAY_TYPE_POS) {
                SpeakerUtils.Speak("充值" + this.inputPrice.Text + "元成功，谢谢惠顾");
            } else if (currentPayType == PayType.PAY_TYPE_ALIPAY) {
                SpeakerUtils.Speak("充值" + this.inputPrice.Text + "元成功,谢谢惠顾!");
            } else if (currentPayType == PayType.PAY_TYPE_WECHAT) {
                SpeakerUtils.Speak("充值" + this.inputPrice.Text + "元成功,谢谢惠顾!");
            }
            closePop();


            decimal receivablePrice = decimal.Parse(cashOrderLog["count"].ToString()); // 本次充值
            // The member control's displayed balance is taken as the pre-recharge balance and
            // stored with the log; it throws if that text is not a number.
            decimal beforeBalance = decimal.Parse(ctlMember.txtBalance.Text); // 会员卡原有余额
            cashOrderLog["beforeBalance"] = beforeBalance;


            // The server record, with beforeBalance added, is flattened to a dictionary and
            // inserted into the local cash log table that the grid queries.
            BaseDAO.insert(BaseDAO.MEMBER_CASH_LOG, Common.BeanUtils.Json2Dic(cashOrderLog));
            this.inputPrice.Text = "";


            ctlMember.speakBlance();
            ctlMember.clearMember();

            //刷新当班列表
            InitPageControl();
        }

        //切换会员 重新加载,判断是否余额支付
        public void reloadData() {
            // The member is shown from local state first, then refreshed from the server.
            ctlMember.setMember(); //显示会员

            ctlMember.getMemberInfoByOnline();

        }

        //清空选择会员
        private void resetView() {
            ctlMember.clearMember();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e) {

        }

        //当班
        private void btnCurrent_Click(object sender, RoutedEventArgs e) {
            // Re-clicking the active tab does nothing, which also avoids reloading the list.
            if (isCurrent) {
                return;
            }
            isCurrent = true;
            btnCurrent.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnCurrent.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPickup.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPickup.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            // The current shift's id comes from R.offlineSession, the same session id that
            // CreateOrder sends with each recharge.
            R.currentSessionId = (String)R.offlineSession["_id"];
            InitPageControl();
        }


        //上一班
        private void btnPickup_Click(object sender, RoutedEventArgs e) {
            if (!isCurrent) {
                return;
            }

            // Takes the single most recently ended session, ordered by endTime descending with a
            // limit of 1.
            List<Dictionary<String, object>> list = BaseDAO.getListByWhere(BaseDAO.OFFLINE_SESSION, " status = 'END' ", " endTime desc ", "1");
            if (list.Count == 0) {
                App.showToast("无上一班订单信息");
                return;
            }
            // The session id is switched only after a previous shift is found, so an empty result
            // leaves the current view unchanged.
            R.currentSessionId = (String)list[0]["_id"];
            isCurrent = false;
            btnCurrent.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnCurrent.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPickup.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPickup.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;

            InitPageControl();
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling quotes, so a'b becomes a''b;
        /// null becomes an empty string.
        /// </summary>
        private static string sqlText(string value) {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Counts the selected shift's logs for the pager, with 6 rows per page. The page handler
        /// is cleared and reassigned so repeated calls do not leave several handlers, then page 1
        /// is requested.
        /// </summary>
        private void InitPageControl() {
            string selectSql = "SELECT count(oi.`_id`) ";
            string fromSql = " FROM MemberCashLog oi,Member m\r\n                         WHERE m._id = oi.memberId\r\n                        AND oi.`offlineSessionId` = '" + sqlText(R.currentSessionId) + "' ORDER BY oi.`createTime` DESC  ";
            int defaultCount = Common.SQLiteConn.GetInstance().getCount(selectSql + fromSql);
            pageControl.TotalNum = defaultCount;
            pageControl.PageSize = 6;
            pageControl.goPageEvent = null;
            // The page number argument is ignored; reloadOrderData reads the offset from
            // pageControl.StartIndex instead.
            pageControl.goPageEvent = (int pageNo) => {
                reloadOrderData();
            };
            pageControl.goPage(1);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            // The TextBlock's Tag carries the cash log id; the log, its member and its creator
            // user are loaded locally to reprint the ticket.
            String id = (String)((TextBlock)sender).Tag;
            Dictionary<string, object> cashLog = BaseDAO.getById(BaseDAO.MEMBER_CASH_LOG, id);
            JObject cashOrderLog = JObject.FromObject(cashLog);
            String memberId = (String)cashOrderLog["memberId"];
            string creator = (string)cashOrderLog["creator"];

            Dictionary<string, object> member = BaseDAO.getById(BaseDAO.MEMBER, memberId);
            Dictionary<string, object> user = BaseDAO.getById(BaseDAO.USER, creator);

            PrinterManager.printTicket(cashOrderLog, member, user);
        }

        private void reloadOrderData() {
            // Joins each cash log to its member for the name and login shown in the grid,
            // restricted to the selected shift and newest first.
            string selectSql = "SELECT oi.`_id`,m.name AS name,m.loginName as mobile, oi.`count`,oi.`beforeBalance`,oi.`afterBalance`, oi.payType,oi.`createTime` ";
            string fromSql = " FROM MemberCashLog oi,Member m\r\n                         WHERE  m._id = oi.memberId and oi.`offlineSessionId`  = '" + sqlText(R.currentSessionId) + "' ORDER BY oi.`createTime` DESC  ";
            int startIndex = this.pageControl.StartIndex;
            int pageSize = this.pageControl.PageSize;
            // SQLite's "limit offset,count" form; with StartIndex 6 and PageSize 6 it is "limit
            // 6,6", which skips six rows and returns the next six.
            string limitSql = " limit " + startIndex + "," + pageSize;
            System.Data.DataTable data = Common.SQLiteConn.GetInstance().getDataTable(selectSql + fromSql + limitSql);
            // Display columns are added after the query and filled per row, leaving the raw
            // payType and createTime values in place.
            data.Columns.Add("payTypeStr");
            data.Columns.Add("createTimeStr");

            foreach (System.Data.DataRow item in data.Rows) {
                int payType = int.Parse(item["payType"].ToString());
                item["payTypeStr"] = PayType.ToString(payType);
                // createTime is stored as a long and converted by DateUtils before formatting as
                // year/month/day hour:minute.
                item["createTimeStr"] = DateUtils.ConvertLongDateTime(long.Parse(item["createTime"].ToString())).ToString("yyyy/MM/dd HH:mm");
            }
            dataGrid1.ItemsSource = data.AsDataView();
            DataGridUtils.SetCellBorder(dataGrid1);
        }

        private void inputPrice_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Opens the on-screen keypad bound to this text box.
            App.showKeypad((TextBox)sender);
        }
    }
}
