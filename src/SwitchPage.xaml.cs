/*
 * Shows the shift screen in three views: the paid orders of a session in a paged grid, customer
 * pickup orders fetched by phone number, and a paged list of ended sessions whose orders can be
 * opened. The field currentTab records which view is active. The tab buttons set it and restyle
 * themselves, and R.currentSessionId decides whose orders reloadData reads from SQLite. The field
 * dt holds whichever table the last loader built, and pageControl's goPageEvent is swapped to the
 * loader of the list being paged. The shift-switch button closes the offline session, clears the
 * shared login state and returns to the login window.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using lanrinia.DAO;

namespace lanrinia
{
    public partial class SwitchPage : Page
    {
        public SwitchPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Backing table of the grid loaded last, so its columns depend on which loader filled it.
        /// reloadData, reloadSessionData and queryPickupOrder replace it; the pickup tab and a
        /// phone entry of the wrong length only clear its rows.
        /// </summary>
        DataTable dt = null;
        string currentTab = "";

        /// <summary>
        /// Pickup orders from the last phone query, keyed by order _id. It is rebuilt on each query
        /// and read by showOrderDetailControl to hand the order's JSON to the detail dialog.
        /// </summary>
        private Dictionary<string, JObject> pickupOrderDic = new Dictionary<string, JObject>();

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each quote, e.g. a'b
        /// becomes a''b; null gives an empty string.
        /// </summary>
        private static string escapeSql(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Loads one page of the current session's orders into dataGrid1, using the window given by
        /// pageControl.StartIndex and PageSize. Each row then gets a product name, a readable pay
        /// type and a formatted creation time.
        /// </summary>
        public void reloadData()
        {
            string sql = @"SELECT distinct oi.`_id`,'' AS name,oi.`totalCount`, oi.`payMoney`,oi.`storeReviceMoney`,oi.`returnPrice` as returnPrice, oi.payType,oi.`createTime`,oi.deductMoney,oi.scoreMoney ";
            // Keeps paid orders (status 5) that were never cancelled, plus those with cancelStatus
            // -1 that still carry a positive refund.
            string sql_from = " FROM orderinfo oi,offlinesessionorder oso\r\n" +
                         @"WHERE oi.`_id` = oso.`orderId` AND oso.`sessionId` = '{0}' and  ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                    ORDER BY oi.`createTime` DESC";
            int StartIndex = pageControl.StartIndex;
            int PageSize = pageControl.PageSize;
            string sql_limit = " limit " + StartIndex + "," + PageSize;
            // The escaped session id fills the {0} placeholder; InitPageControl counts rows with
            // the same filter, so the pager's total matches these pages.
            dt = Common.SQLiteConn.GetInstance().getDataTable(string.Format(sql + sql_from + sql_limit ,escapeSql(R.currentSessionId)));
            // Display columns the query does not return, filled per row below.
            dt.Columns.Add("payTypeStr");
            dt.Columns.Add("createTimeStr");
            foreach (DataRow dr in dt.Rows)
            {
                var deductMoney = 0.0M;
                if (dr["deductMoney"] != DBNull.Value)
                {
                    deductMoney = Decimal.Parse(dr["deductMoney"].ToString());
                }
                decimal returnMoney = 0.0M;
                if (dr["returnPrice"] != DBNull.Value)
                {
                    returnMoney = decimal.Parse(dr["returnPrice"].ToString());
                }
                // A nonzero refund has the deducted amount taken off and is then capped at
                // payMoney. Example: returnPrice 30, deductMoney 5 and payMoney 20 give 25, which
                // is at least 20, so the row shows 20. When the result stays below payMoney, the
                // row keeps the returnPrice it was read with.
                if(returnMoney != decimal.Zero)
                {
                    returnMoney = returnMoney - deductMoney;
                }
                var payMoney = decimal.Parse(dr["payMoney"].ToString());
                if(returnMoney >= payMoney)
                {
                    dr["returnPrice"] = payMoney;
                }
                // The query selects '' AS name; here it is filled with the name of one product of
                // the order, from the first matching order item, and stays blank when no item
                // matches.
                string orderId = (string)dr["_id"];
                string sql_name = @"SELECT p.`_id`,p.`name` FROM orderitem item,productinfo p
                                WHERE item.`productId` = p.`_id`
                                 AND item.`orderId` = '" + escapeSql(orderId) + @"' LIMIT 1";
                DataTable nameTable = Common.SQLiteConn.GetInstance().getDataTable(sql_name);
                if (nameTable.Rows.Count > 0)
                {
                    dr["name"] = nameTable.Rows[0]["name"];
                }
                int payType = int.Parse(dr["payType"].ToString());
                dr["payTypeStr"] = PayType.ToString(payType);
                // createTime is stored as a number and turned into a DateTime by DateUtils before
                // formatting.
                dr["createTimeStr"] = DateUtils.ConvertLongDateTime(long.Parse(dr["createTime"].ToString())).ToString("yyyy/MM/dd HH:mm");

            }                 
            dataGrid1.ItemsSource = dt.AsDataView();
            DataGridUtils.SetCellBorder(dataGrid1);
        }

        /// <summary>
        /// Counts the orders of R.currentSessionId with the same filter as reloadData, sets eight
        /// rows per page and points the pager at reloadData.
        /// </summary>
        private void InitPageControl()
        {
            string sql = "SELECT count(oi.`_id`) ";
            string sql_from = @" FROM orderinfo oi,offlinesessionorder oso
                         WHERE oi.`_id` = oso.`orderId` AND oso.`sessionId` = '" + escapeSql(R.currentSessionId)+
                @"' and  ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null))  ORDER BY oi.`createTime` DESC  ";
            int count = Common.SQLiteConn.GetInstance().getCount(sql + sql_from);

            pageControl.TotalNum = count;
            pageControl.PageSize = 8;
            // Assigning null first drops any handler left by the history list, so reloadData alone
            // answers page changes. The page number is ignored because reloadData reads its window
            // from the pager.
            pageControl.goPageEvent = null;
            pageControl.goPageEvent = new GoPageEvent((int pageNo) =>
            {
                reloadData();
            });
            // Requests page 1; the load itself goes through goPageEvent.
            pageControl.goPage(1);
        }

        private void btnCurrent_Click(object sender, RoutedEventArgs e)
        {
            // currentTab records the active tab ("Current", "Pickup" or "Previous"). Clicking the
            // active tab again does nothing. showOrderDetailControl also reads this value.
            if (this.currentTab == "Current") return;
            this.currentTab = "Current";          
            btnCurrent.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnCurrent.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPickup.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPickup.Foreground =Application.Current.Resources["DefaultGreen"] as Brush;
            btnPrevious.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPrevious.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            spQuery.Visibility = Visibility.Collapsed;
            dataGridHistory.Visibility = Visibility.Collapsed;
            dataGrid1.Visibility = Visibility.Visible;
            dataGrid1.Columns[3].Visibility = Visibility.Visible;
            txtSessionTitle.Visibility = Visibility.Collapsed;
            // The pickup tab hides the pager; this list pages again.
            pageControl.Visibility = Visibility.Visible;
            // Returns to the open offline session, undoing any past session chosen on the Previous
            // tab.
            R.currentSessionId = (string)R.offlineSession["_id"];
            InitPageControl();
        }      

        private void btnPickup_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentTab == "Pickup") return;
            this.currentTab = "Pickup";
            btnCurrent.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnCurrent.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPickup.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPickup.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPrevious.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPrevious.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            spQuery.Visibility = Visibility.Visible;
            dataGridHistory.Visibility = Visibility.Collapsed;
            dataGrid1.Visibility = Visibility.Visible;
            txtSessionTitle.Visibility = Visibility.Collapsed;
            // Focus goes to the phone box, where an 11-character entry starts the lookup.
            txtPhone.Focus();
            // Empties the grid instead of showing the previous tab's rows; dt is null only while
            // no loader has run yet.
            if(dt != null)
            {
                dt.Rows.Clear();
                dataGrid1.ItemsSource = dt.AsDataView();
            }
            dataGrid1.Columns[3].Visibility = Visibility.Collapsed;
            // Hidden, unlike Collapsed, keeps the pager's layout space.
            pageControl.Visibility = Visibility.Hidden;
        }
        private void showDialog(UserControl control)
        {
            App.showPopWin(control);
        }

        private void btnTurnover_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            showDialog(new TurnoverControl());
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // currentTab starts empty, so the raised click is not skipped and the Current tab
            // loads on first display.
            R.currentSessionId = (string)R.offlineSession["_id"];

            Common.ViewUtils.raiseClickEvent(btnCurrent);
        }

        private void hook_KeyUpEvent(Key key)
        {
            if (!App.mainWin.IsActive)
                return;
        }

        private void stpBG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.hidePopWin();
            // Reloads the order list of R.currentSessionId so changes made in a dialog show up.
            // The pickup rows and the shift history list are not that list, so they stay.
            if (currentTab != "Pickup" && dataGrid1.Visibility == Visibility.Visible)
                reloadData();
        }

        /// <summary>
        /// Closing this ends the whole application.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Unsettled table orders are looked up first only to choose the wording of the
        /// confirmation.
        /// </summary>
        private void btnSwitch_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            // A local table, distinct from the dt field.
            DataTable dt = checkTableOrder();
            // The shift is closed only inside this callback, which is handed to MsgBox.Show
            // together with the OK and Cancel buttons.
            ClickEvent ce = new ClickEvent(() =>
            {                
                var session = R.offlineSession;
                // Marks the session ended at the current time and sets uploadStatus and retryCount
                // back to 0 before saving it.
                session["status"] = OfflineSessionStatus.END.ToString();
                session["endTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);
                session["uploadStatus"] = 0;
                session["retryCount"] = 0;
                BaseDAO.update(BaseDAO.OFFLINE_SESSION, session);
               
                if (MainPage.dt != null)
                {
                    MainPage.dt.Rows.Clear();
                }
                // Clearing the shared session, member and user makes the next login start from
                // nothing; the main window is hidden, not closed.
                R.offlineSession = null;
                R.member = null;
                R.user = null;
                App.hideMainWin();
                App.LoginWin.Show();
            });
            // The longer message, which warns that open tables carry over into the next shift, is
            // used when any table order is still unsettled.
            string message = dt.Rows.Count > 0 ? "还有桌台没有结账，交班后将结算到下一班营业额中，是否确认要交班?" : "是否确认要交班?";
            MsgBox.Show(message, "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, ce, null, null);
        }

        /// <summary>
        /// Returns the latest order of each table in this session whose status is not 5. The
        /// subquery finds the newest createTime per table, and orders are matched to it by
        /// createTime alone.
        /// </summary>
        private DataTable checkTableOrder()
        {
            var session = R.offlineSession;
            string offlineSessionId = (string)session["_id"];
            string sql = @"select oi._id as orderId,oi.status from areaInfo ai inner join TableInfo ti on ai._id = ti.areaInfoId
                                        inner join TableOrder to1 on ti._id = to1.tableInfoId
                                        inner join OrderInfo oi on to1.orderId = oi._id
                                        inner join(select max(oi.createTime) as orderCreateTime from OrderInfo oi
                                       inner  join TableOrder to1 on oi._id = to1.orderId group by to1.tableInfoId ) as maxOrder
                                        on maxOrder.orderCreateTime = oi.createTime
                                        inner join OfflineSessionOrder oso on oso.orderId = oi._id and oso.sessionId = '{0}'
                                        where oi.status != 5";
            return Common.SQLiteConn.GetInstance().getDataTable(string.Format(sql, escapeSql(offlineSessionId)));
        }

        private void btnMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            showDialog(new MessageBoardControl());
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the grid row it sits in.
            DataRowView dr = (DataRowView)((FrameworkElement)sender).DataContext;
            string orderId = (string)dr["_id"];
            showOrderDetailControl(orderId);
        }

        /// <summary>
        /// On the Pickup tab only orders from the last phone query open, together with their JSON
        /// and the phone number, and an id missing from pickupOrderDic does nothing. Other tabs
        /// open the order by id alone.
        /// </summary>
        private void showOrderDetailControl(string orderId)
        {
            if (currentTab == "Pickup")
            {
                if (!pickupOrderDic.ContainsKey(orderId))
                    return;
                showDialog(new OrderDetailControl(orderId, pickupOrderDic[orderId],txtPhone.Text));
            }
            else
            {
                showDialog(new OrderDetailControl(orderId, null,null));
            }
        }

        private void dataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter opens the selected order; marking the key handled keeps the DataGrid from also
            // moving the selection down.
            if (e.Key == Key.Return)
            {
                var dr = (DataRowView)dataGrid1.SelectedItem;
                if (dr != null)
                {
                    string orderId = (string)dr["_id"];
                    showOrderDetailControl(orderId);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ended sessions are counted before anything changes: when there are none, a toast is
        /// shown and the current tab stays as it is.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            long sessionCount = BaseDAO.getCountByWhere(BaseDAO.OFFLINE_SESSION, " status = 'END' ");
            // Clicking the Previous tab while it is active, as btnSessionBack does, shows the
            // session list again from page 1.
            if (this.currentTab == "Previous")
            {
                if (sessionCount > 0)
                {
                    InitHistoryPageControl(sessionCount);
                }
                return;
            }

            if (sessionCount == 0)
            {
                App.showToast("无历史班次信息");
                return;
            }
            // Set only once the tab really switches, so the tab shown keeps its state.
            this.currentTab = "Previous";
            btnCurrent.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnCurrent.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPickup.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnPickup.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPrevious.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnPrevious.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;
            spQuery.Visibility = Visibility.Collapsed;
            pageControl.Visibility = Visibility.Visible;
            dataGrid1.Columns[3].Visibility = Visibility.Visible;
            InitHistoryPageControl(sessionCount);           

        }
        /// <summary>
        /// Shows the session grid, sets ten rows per page and points the pager at
        /// reloadSessionData; the count is cast to int for the pager.
        /// </summary>
        private void InitHistoryPageControl(long count)
        {
            dataGridHistory.Visibility = Visibility.Visible;
            dataGrid1.Visibility = Visibility.Collapsed;
            txtSessionTitle.Visibility = Visibility.Collapsed;
            pageControl.TotalNum = (int)count;
            pageControl.PageSize = 10;           
            pageControl.goPageEvent = null;
            pageControl.goPageEvent = new GoPageEvent((int pageNo) =>
            {
                reloadSessionData();
            });
            pageControl.goPage(1);
        }

        /// <summary>
        /// Loads one page of the sessions that have an endTime, newest end first, with the
        /// creator's name, and formats both times for display.
        /// </summary>
        private void reloadSessionData()
        {
            string sql = @"select u.name as name,os._id as _id,os.createTime as createTime,os.endTime as endTime from OfflineSession os inner
join User u on os.creator = u._id where os.endTime is not null order by os.endTime desc";
            int StartIndex = pageControl.StartIndex;
            int PageSize = pageControl.PageSize;
            string sql_limit = " limit " + StartIndex + "," + PageSize;
            // Replaces dt with the session table.
            dt = Common.SQLiteConn.GetInstance().getDataTable(sql + sql_limit);            
            dt.Columns.Add("createTimeStr");
            dt.Columns.Add("endTimeStr");
            foreach (DataRow dr in dt.Rows)
            {
                dr["createTimeStr"] = DateUtils.ConvertLongDateTime(long.Parse(dr["createTime"].ToString())).ToString("yyyy/MM/dd HH:mm");
                dr["endTimeStr"] = DateUtils.ConvertLongDateTime(long.Parse(dr["endTime"].ToString())).ToString("yyyy/MM/dd HH:mm");
            }
            dataGridHistory.ItemsSource = dt.AsDataView();
            DataGridUtils.SetCellBorder(dataGridHistory);
        }

        /// <summary>
        /// Switches R.currentSessionId to the chosen past session, so reloadData lists its orders;
        /// the Current tab sets it back.
        /// </summary>
        private void loadHistoryOrderInfo(string sessionId)
        {
            R.currentSessionId = sessionId;
            dataGridHistory.Visibility = Visibility.Collapsed;
            dataGrid1.Visibility = Visibility.Visible;
            InitPageControl();
        }

        public void queryPickupOrder(string phone)
        {            
            // The phone number is formatted into R.get_pickup_order_url.
            HttpTaskService.getData(string.Format(R.get_pickup_order_url, phone), (Response resp) =>
            {
                // Both callbacks switch to the page's Dispatcher before touching controls, since
                // WPF controls belong to the UI thread.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    JArray items = (JArray)resp.result["items"];
                    // An empty result only shows a toast, and the grid keeps what it had.
                    if(items.Count == 0)
                    {
                        App.showToast("没有可以提货的订单");
                        return;
                    }
                    // Builds a fresh table with the column names of reloadData's rows, minus
                    // deductMoney and scoreMoney.
                    dt = new DataTable();                
                    dt.Columns.Add("_id");
                    dt.Columns.Add("name");
                    dt.Columns.Add("totalCount");
                    dt.Columns.Add("payMoney");
                    dt.Columns.Add("storeReviceMoney");
                    dt.Columns.Add("returnPrice");
                    dt.Columns.Add("payType");
                    dt.Columns.Add("createTime");
                    dt.Columns.Add("payTypeStr");
                    dt.Columns.Add("createTimeStr");
                    pickupOrderDic.Clear();                    
                    foreach (JObject pickupOrder in items)
                    {
                        string orderId = (string)pickupOrder["_id"];
                        pickupOrderDic[orderId] = pickupOrder;
                        JArray orderItems = (JArray)pickupOrder["orderItems"];
                        // The row shows the first item's name and the sum of all item counts, e.g.
                        // counts of 2 and 3 give 5.
                        string name = (string)orderItems[0]["name"];                        
                        int totalCount = 0;
                        foreach(JObject item in orderItems)
                        {
                            totalCount += (int)item["count"];
                        }
                        DataRow dr = dt.NewRow();
                        dr["_id"] = pickupOrder["_id"];
                        dr["name"] = name;
                        dr["totalCount"] = totalCount;                        
                        dr["payMoney"] = pickupOrder["payMoney"];
                        // Pickup rows carry no store receipt or refund, so both are shown as 0.
                        dr["storeReviceMoney"] = 0;
                        dr["returnPrice"] = 0;
                        dr["payType"] = pickupOrder["payType"];
                        dr["createTime"] = pickupOrder["createTime"];
                        int payType = int.Parse(dr["payType"].ToString());
                        dr["payTypeStr"] = PayType.ToString(payType);                       
                        dr["createTimeStr"] = DateUtils.ConvertLongDateTime(long.Parse(dr["createTime"].ToString())).ToString("yyyy/MM/dd HH:mm");
                        dt.Rows.Add(dr);
                    }
                    dataGrid1.ItemsSource = dt.AsDataView();
                    DataGridUtils.SetCellBorder(dataGrid1);
                }));
            }, (System.Net.HttpStatusCode status, string msg) =>
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    App.showToast(msg);
                }));
            });
        }

        /// <summary>
        /// Queries each time the text reaches exactly 11 characters; any other length empties the
        /// grid.
        /// </summary>
        private void txtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtPhone.Text.Length == 11)
            {
                queryPickupOrder(txtPhone.Text);
            }
            else
            {
                if (dt != null)
                {
                    dt.Rows.Clear();
                    dataGrid1.ItemsSource = dt.AsDataView();
                }
            }
        }

        private void dataGrid1_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
        {
            // With no selected row, nothing opens.
            DataRowView dr = (DataRowView)dataGrid1.SelectedItem;
            if (dr != null)
            {
                string orderId = dr["_id"].ToString();
                showOrderDetailControl(orderId);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtPhone_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the on-screen keypad for the phone box.
            App.showKeypad((TextBox)sender);
        }

        private void txtHistoryDetail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Titles the order list with the session's formatted start and end times, then loads
            // that session's orders.
            DataRowView dr = (DataRowView)((FrameworkElement)sender).DataContext;
            txtSessionTitle.Visibility = System.Windows.Visibility.Visible;
            txtSessionTitle.Text = dr["createTimeStr"] + " 至 " + dr["endTimeStr"] + "的订单列表 ";           
            loadHistoryOrderInfo((string)dr["_id"]);           
        }

        private void btnSessionBack_Click(object sender, RoutedEventArgs e)
        {
            // Because currentTab is still Previous, the raised click reloads the session list
            // instead of switching tabs.
            ViewUtils.raiseClickEvent(btnPrevious);
        }
    }
}
