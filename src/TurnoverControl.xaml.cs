/*
 * Shows a shift turnover summary for the current offline session. On load it reads the local
 * SQLite database and writes a count and an amount per pay type into labels, first for finished
 * orders and then for member recharges. reloadData must run before reloadCashData, because the
 * cash total adds the order cash amount that reloadData writes. Amounts are shown rounded to one
 * decimal. After a print the button stays disabled for three seconds, and a one-shot timer's
 * callback re-enables it on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Threading;
using Common;

namespace lanrinia
{
    /// <summary>
    /// TurnoverControl.xaml 的交互逻辑
    /// </summary>
    public partial class TurnoverControl : UserControl
    {
        /// <summary>
        /// Holds the one-shot timer started by a print so that its callback can dispose it.
        /// </summary>
        System.Threading.Timer m_timerToEnableButton;
        public TurnoverControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the popup that hosts this control through App.hidePopWin.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            closePage();
        }

        public void closePage()
        {
            App.hidePopWin();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: reloadCashData parses txtCashAmount, which reloadData fills.
            reloadData();
            reloadCashData();
        }

        private static string sqlText(object value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
            // becomes a''b.
            return Convert.ToString(value).Replace("'", "''");
        }

        private void reloadCashData()
        {
            // Groups this session's recharge log rows by pay type, where c is the row count and s
            // is the summed COUNT column.
            string sql = "SELECT COUNT(_id) as c,SUM(COUNT) as s,payType FROM membercashlog WHERE offlineSessionId = '" + sqlText(R.currentSessionId) + "' GROUP BY payType";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(sql);
            int totalCount = 0;
            decimal totalSum = 0;
            foreach (DataRow row in dt.Rows)
            {
                int payType = (int)row["payType"];
                int count = (int)((long)row["c"]);
                // The sum is read back from text, so decimal.Parse accepts whatever numeric type
                // the column returns.
                decimal sum = decimal.Parse(row["s"].ToString());
                if (payType == PayType.PAY_TYPE_GET_CASH)
                {
                    txtRechargeCashCount.Text = count.ToString();
                    txtRechargeCashAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_POS)
                {
                    txtRechargePosCount.Text = count.ToString();
                    txtRechargePosAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_WECHAT
                    || payType == PayType.PAY_TYPE_SAOBEI_WECHAT)
                {
                    txtRechargeWechatCount.Text = count.ToString();
                    txtRechargeWechatAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_ALIPAY
                    || payType == PayType.PAY_TYPE_SAOBEI_ALIPAY)
                {
                    txtRechargeAlipayCount.Text = count.ToString();
                    txtRechargeAlipayAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_SAOBEI_QPAY)
                {
                    txtRechargeQQCount.Text = count.ToString();
                    txtRechargeQQAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_GUAZHANG)
                {
                    txtRechargeCreditCount.Text = count.ToString();
                    txtRechargeCreditAmount.Text = decimalToString(sum);
                }
                // The totals include every row, also rows whose pay type has no labels above.
                totalCount += count;
                totalSum = totalSum + sum;
            }
            txtRechargeTotalCount.Text = totalCount.ToString();
            txtRechargeTotalAmount.Text = decimalToString(totalSum);

            // Total cash is recharge cash plus order cash, both parsed back from their labels, so
            // each label must already hold a number in the current culture's format.
            decimal totalCash = decimal.Parse(txtRechargeCashAmount.Text) + decimal.Parse(txtCashAmount.Text);
            txtTotalCash.Text = decimalToString(totalCash);
        }

        private void reloadData()
        {
            // Counts finished orders (status 5) that are either not cancelled or cancelled with a
            // refund, linked to this session through offlinesessionorder. Each adds payMoney less
            // returnPrice, floored at 0: 50 paid with 20 returned adds 30, and with 60 returned
            // adds 0.
            string sql = @"SELECT COUNT(oi._id) AS c,SUM(case when oi.returnPrice > oi.payMoney then 0 else oi.payMoney - oi.returnPrice end) AS s,oi.payType FROM orderinfo oi,offlinesessionorder oso  
                WHERE oi.`_id` = oso.`orderId` and ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                AND oso.`sessionId` = '" + sqlText(R.currentSessionId) + "'  GROUP BY oi.payType ";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(sql);
            int totalCount = 0;
            decimal totalSum = 0;
            foreach (DataRow row in dt.Rows)
            {
                int payType = (int)row["payType"];
                // COUNT arrives as a boxed long, so it is unboxed as long before narrowing to int.
                int count = (int)((long)row["c"]);
                decimal sum = decimal.Parse(row["s"].ToString()); 
                if ( payType == PayType.PAY_TYPE_GET_CASH)
                {
                    txtCashCount.Text = count.ToString();
                    txtCashAmount.Text = decimalToString( sum);
                }
                else if (payType == PayType.PAY_TYPE_POS )
                {
                    txtPosCount.Text = count.ToString();
                    txtPosAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_CASH)
                {
                    txtAccountCount.Text = count.ToString();
                    txtAccountAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_WECHAT
                    || payType == PayType.PAY_TYPE_SAOBEI_WECHAT)
                {
                    txtWechatCount.Text = count.ToString();
                    txtWechatAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_ALIPAY
                    || payType == PayType.PAY_TYPE_SAOBEI_ALIPAY)
                {
                    txtAlipayCount.Text = count.ToString();
                    txtAlipayAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_SAOBEI_QPAY)
                {
                    txtQQCount.Text = count.ToString();
                    txtQQAmount.Text = decimalToString(sum);
                }
                else if (payType == PayType.PAY_TYPE_GUAZHANG)
                {
                    txtCreditCount.Text = count.ToString();
                    txtCreditAmount.Text = decimalToString(sum);
                }
                totalCount += count;
                totalSum = totalSum + sum;
            }
            txtTotalCount.Text = totalCount.ToString();
            txtTotalAmount.Text = decimalToString(totalSum);
        }

        private string decimalToString(decimal num)
        {
            // Rounds to one decimal with halves away from zero, e.g. 12.35 becomes 12.4 and -12.35
            // becomes -12.4.
            return Math.Round(num, 1, MidpointRounding.AwayFromZero).ToString();
        }

        private delegate void EnableButtonMethod();
        private void EnableButton() { btnPrint.IsEnabled = true; }
        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. It disposes the one-shot timer and
        /// queues EnableButton on the Dispatcher, because WPF controls may only be changed on their
        /// own UI thread.
        /// </summary>
        public void EnableButtonTimerCallback(Object state)
        {
            m_timerToEnableButton.Dispose();
            this.Dispatcher.BeginInvoke(new EnableButtonMethod(EnableButton));
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled before printing so that clicks during the following three seconds
                // cannot start another print.
                btnPrint.IsEnabled = false;
                PrinterManager.printSummary();
                // A due time of 3000 ms with an Infinite period makes the timer fire exactly once.
                m_timerToEnableButton = new System.Threading.Timer(new TimerCallback(EnableButtonTimerCallback), null, 3000, System.Threading.Timeout.Infinite);
            }
            catch (Exception ex)
            {
                // No timer was started, so the button is enabled again here.
                btnPrint.IsEnabled = true;
                // Shows the stack trace in a toast, and the exception is not rethrown.
                App.showToast(ex.StackTrace);
            }
        }

    }
}
