/*
 * Runs the table-service screen: area buttons and table cells come from a data source, which is
 * the local database on the server terminal and the server when R.isClient is set. Clicking a cell
 * makes it currentTableCell, and loadOrderInfo then fills R.orderInfo, tableOrder and the static
 * dish table dt, which initPageControl and reloadData copy one page at a time into currentPageData
 * for dataGrid1. Each dish edit goes through updateOrderItem or removeOrderItem, then
 * RefreshSummary, then setOrderItemCountAndDiscount, which ends in setOrderInfo and reads its
 * totals from tablePayControl's text boxes, so these calls must stay in that order. Switch mode
 * moves an order to an idle table, union mode pays several occupied tables together, and
 * CreateOrder or closing a table ends the order through resetStatus. State is shared through the
 * static R fields, and after each change notificationTableChange sends "table reload" to the other
 * terminals.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lanrinia.DAO;

namespace lanrinia
{
    /// <summary>
    /// TablePage.xaml 的交互逻辑
    /// </summary>
    public partial class TablePage : Page
    {

        /// <summary>
        /// The selected cell. Its Tag holds the DataRow that getTableInfo returned, which has
        /// tableInfoId, orderId, tableOrderId, totalPrice and other columns. initTable rebuilds
        /// every cell and re-points this field at the new cell with the same tableInfoId, so the
        /// Tag always carries the latest row.
        /// </summary>
        public TableCellControl currentTableCell;//当前操作桌子
         
        /// <summary>
        /// Shown in txtArea by initTable. It is "全部" while areaId is null.
        /// </summary>
        private string areaName;
        /// <summary>
        /// Released by UnHook in Page_Unloaded.
        /// </summary>
        Common.KeyboardHook hook = new Common.KeyboardHook();

        //数据库数据源对象
        public ITableDataSource dataSource = null;

        //服务器client
        private MyTcpClient tcpClient = null;

        /*
        * 桌台状态颜色文件
        */
        Brush fontColor = Brushes.Gray;

        /*
         * 是否已支付
         */
        public bool isPaySuccess = false;


        /*
         *桌台区域
         */
        string areaId = null;

        /*
         * 当前桌台订单
         */
        Dictionary<string, object> tableOrder = null;

        /*
         * 列表当前索引
         */ 
        int selectedIndex = -1;

        /// <summary>
        /// Holds every dish row of the current table order, while currentPageData holds only the
        /// visible page. The field is static, so every TablePage instance shares it.
        /// </summary>
        public static DataTable dt = new DataTable();

        /// <summary>
        /// Has the same columns, in the same order, as dt, because reloadData copies rows by
        /// ItemArray position. dataGrid1 is bound to this table.
        /// </summary>
        public static DataTable currentPageData = new DataTable();

        /// <summary>
        /// Position in dt of a row to bring into view. It is -1 when there is none; initPageControl
        /// reads it and reloadData resets it.
        /// </summary>
        public static int selectAllIndex = -1;

        /// <summary>
        /// True in switch-table mode. A cell click then picks a target instead of loading an order,
        /// and initTable keeps the other occupied cells hidden.
        /// </summary>
        private bool switching = false;

        /// <summary>
        /// The target cell picked in switch mode. It is cleared by cancelSwitchMode.
        /// </summary>
        TableCellControl toTableCell;

        /// <summary>
        /// Created once in Page_Loaded and reused for every payment. setOrderInfo and CreateOrder
        /// parse its text boxes, so it must show current totals before they run.
        /// </summary>
        public TablePayControl tablePayControl;

        public TablePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// dataSource must be assigned before initArea, because initArea calls getAreaInfoList and
        /// initTable through it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            /*
            * 初始化数据源, 根据不同设备展示不同桌台
            */ 
            if (!R.isClient)
            {
                dataSource = new TableDataSourceByDB();
            }
            else
            {
                dataSource = new TableDataSourceByServer();
                // On a client terminal the left menu bar is hidden, and the page registers itself
                // as App.mainPage.
                leftMenuBar.Visibility = Visibility.Collapsed;
                App.mainPage = this;
                // The client keeps one TCP connection to the configured server on port 8005.
                // notificationTableChange uses it, and Page_Unloaded closes it.
                tcpClient = new MyTcpClient(Common.AppSettingsUtils.Get("server"), 8005);               
            }

            initArea();//初始化区域
            initDataGrid();
            

            // The pay panel is built after the first table load. initArea and initDataGrid do not
            // touch it.
            tablePayControl = new TablePayControl();
            // Each newly loaded page starts outside union checkout mode.
            R.isUnionPay = false;
        }

        /// <summary>
        /// A click on the background closes the current popup, except for the dish editor and the
        /// pay panel, which stay open until their own actions close them.
        /// </summary>
        private void stpBG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.currentPopWin is TableItemControl || App.currentPopWin is TablePayControl)
            {
                return;
            }
            App.hidePopWin();
        }

        /// <summary>
        /// When no area is selected, the "all" button gets the highlight template. Then one button
        /// is added per area, and the one whose _id matches areaId is highlighted. initTable is
        /// called last, so the cells match the selected area.
        /// </summary>
        private void initArea()
        {
            if (areaId == null)
            {
                btnAllArea.Template = Application.Current.Resources["confirmButton"] as ControlTemplate;
                btnAllArea.Foreground = Brushes.White;
                areaName = "全部";
            }

            //加载区域
            List<Dictionary<string, object>> list = dataSource.getAreaInfoList();
            // Each area dictionary must have "_id" and "name" keys. A missing key throws at the
            // indexer.
            foreach (Dictionary<string, object> area in list)
            {
                Button button = new Button();
                // areaId is compared as a string, so an area whose _id is not a string is never
                // highlighted.
                if (areaId != null && areaId == area["_id"] as string)
                {
                    button.Template = Application.Current.Resources["confirmButton"] as ControlTemplate;
                    button.Foreground = Brushes.White;
                }
                else
                {
                    button.Template = Application.Current.Resources["delButton"] as ControlTemplate;
                    // Unselected buttons use the gray #888 color, the same one selectAreaClick
                    // applies.
                    button.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#888") as SolidColorBrush;
                }
                button.Content = area["name"];
                button.Width = 100;
                button.Height = 40;
                button.FontSize = 14;
                button.Margin = new Thickness(5);
                button.Click += selectAreaClick;
                // The area dictionary rides in Tag. selectAreaClick reads _id and name from it,
                // and treats a null Tag as "all areas".
                button.Tag = area;
                wrapArea.Children.Add(button);
            }
            //加载桌台
            initTable();
        }

        /// <summary>
        /// Finishes a payment. It completes and saves R.orderInfo, announces the amount by speech,
        /// prints the ticket, ends the other joined orders in union mode, resets the table and
        /// notifies other terminals. inputPrice is the amount received and changePrice the change.
        /// isScorePay marks a payment already sent to the server, so the order is flagged as
        /// uploaded.
        /// </summary>
        public void CreateOrder(decimal inputPrice=0, decimal changePrice=0, bool isScorePay=false)
        {   
            // Any exception stops the remaining steps and is logged with a toast. Updates already
            // saved before the failure stay saved.
            try
            {
                // The account panel charges credit (挂账) under the balance button: that pay type is kept.
                bool isCredit = Convert.ToInt32(R.orderInfo["payType"]) == PayType.PAY_TYPE_GUAZHANG;
                //设置订单信息
                if (!R.isUnionPay)
                {
                    // setOrderInfo overwrites payType with the pay panel's current type. That is
                    // why isCredit is read before this call and credit is written back below.
                    setOrderInfo();
                }
                else
                {
                    // Union checkout: every joined order already holds its own amounts (RefreshUnionOrderInfo).
                    R.orderInfo = BaseDAO.getById(BaseDAO.ORDER_INFO, R.orderInfo["_id"] as string);
                    // In union mode the order is reread from the database, and only the pay type
                    // is taken from the panel.
                    R.orderInfo["payType"] = tablePayControl.ctlPay.currentPayType;
                }
                // A credit order keeps the credit pay type whatever button the panel shows.
                if (isCredit)
                {
                    R.orderInfo["payType"] = PayType.PAY_TYPE_GUAZHANG;
                }

                TablePayControl tpc = tablePayControl;
                // From here on, speech and upload decisions follow the panel's pay type, even when
                // the order itself keeps credit.
                int payType = tpc.ctlPay.currentPayType;//获取支付类型
                string payInputValue = tpc.ctlPay.txtInputReceiveAmount.Text;
                // An inputPrice of 0 leaves any earlier storeReviceMoney untouched.
                if (inputPrice > 0)
                {
                    R.orderInfo["storeReviceMoney"] = inputPrice;
                }
                R.orderInfo["status"] = OrderStatus.ORDER_TYPE_END;
                if (payType == PayType.PAY_TYPE_GET_CASH)
                {
                    string changePriceStr = changePrice.ToString();
                    // Only a change whose decimal text is exactly "0" is spoken as "零". For
                    // example, 0m gives "0" and is replaced, while 0.0m gives "0.0" and is read as
                    // it is.
                    if (changePriceStr == "0")
                    {
                        changePriceStr = "零";
                    }
                    SpeakerUtils.Speak("收您" + inputPrice + "元,找零" + changePriceStr + "元");
                    SpeakerUtils.Speak("谢谢惠顾");
                }else if (payType == PayType.PAY_TYPE_POS)
                {
                    SpeakerUtils.Speak("支付成功，收您"+ payInputValue + "元，谢谢惠顾");
                }else if (payType == PayType.PAY_TYPE_ALIPAY)
                {
                    SpeakerUtils.Speak("支付成功,收您" + payInputValue + "元,谢谢惠顾!");
                }
                else if (payType == PayType.PAY_TYPE_WECHAT)
                {
                    SpeakerUtils.Speak("支付成功,收您" + payInputValue + "元,谢谢惠顾!");
                }
                else if (payType == PayType.PAY_TYPE_CASH)
                {
                    SpeakerUtils.Speak("支付成功,收您" + payInputValue + "元,谢谢惠顾!");
                }

                //积分支付，因为订单已经上传服务器，所以这里无需再次上传
                if (!isScorePay)
                {
                    //现金和pos机支付是需要到收银台操作的，所以需要上传状态置为false
                    if (payType == PayType.PAY_TYPE_GET_CASH || payType == PayType.PAY_TYPE_POS)
                    {
                        // A false uploadStatus flags the order for a later upload, like
                        // uploadOrderInfo does. Every other pay type, and any score payment, is
                        // marked as uploaded.
                        R.orderInfo["uploadStatus"] = false;
                    }
                    else
                    {
                        R.orderInfo["uploadStatus"] = true;
                    }
                }else
                {
                    R.orderInfo["uploadStatus"] = true;
                }
                // Each finished order takes the next sequence number of the offline session, so
                // R.offlineSession must be set.
                R.orderInfo["seqNo"] = BaseDAO.getSeqNo((string)R.offlineSession["_id"]);
                // Clears the paying flag that btnStartPay_Click set when the pay panel opened.
                R.orderInfo["isPaying"] = 0;
                // Written straight through BaseDAO rather than dataSource, and before printing, so
                // the ticket is printed after the finished order is saved.
                BaseDAO.update(BaseDAO.ORDER_INFO, R.orderInfo);
                
                PrinterManager.printTicket(R.orderInfo["_id"] as string);

                //联台结账：其他联台桌台的订单同样结账
                if (R.isUnionPay)
                {
                    // The current order is in the set too and has already been saved above, so the
                    // loop skips it by comparing _id. Every other joined order copies the status
                    // and pay type and gets its own sequence number and ticket.
                    foreach (TableCellControl tcl in R.unionTableCellSet)
                    {
                        Dictionary<string, object> unionOrderInfo = BaseDAO.getById(BaseDAO.ORDER_INFO, ((DataRow)tcl.Tag)["orderId"].ToString());
                        if (unionOrderInfo["_id"].Equals(R.orderInfo["_id"]))
                        {
                            continue;
                        }
                        unionOrderInfo["status"] = OrderStatus.ORDER_TYPE_END;
                        unionOrderInfo["payType"] = R.orderInfo["payType"];
                        // the payment sent only the current order to the cloud: the joined ones are uploaded later
                        unionOrderInfo["uploadStatus"] = false;
                        unionOrderInfo["seqNo"] = BaseDAO.getSeqNo((string)R.offlineSession["_id"]);
                        unionOrderInfo["isPaying"] = 0;
                        BaseDAO.update(BaseDAO.ORDER_INFO, unionOrderInfo);
                        PrinterManager.printTicket(unionOrderInfo["_id"] as string);
                    }
                    // Called with null arguments only to leave union mode. It restores cell
                    // visibility and reselects currentTableCell, so it must run before
                    // resetStatus.
                    btnCancelUnion_Click(null, null);
                }

                // resetStatus sets R.orderInfo to null, which is why payType, inputPrice and
                // changePrice are kept in locals for the steps after it.
                resetStatus();

                //隐藏支付面板
                isPaySuccess = true;
                // isPaySuccess is true only around this hidePopWin call, so code that runs while
                // the popup closes sees a finished payment.
                App.hidePopWin();
                tablePayControl.ctlPay.selectPayTypeBtn.Opacity = 0;
                isPaySuccess = false;

                // Cash payments show the change window, sized to the main window. ShowDialog
                // blocks, so the other terminals are notified only after it closes.
                if (payType == PayType.PAY_TYPE_GET_CASH)
                {
                    ShowChangeWin showChangeWin = new ShowChangeWin();
                    showChangeWin.txtChange.Text = changePrice.ToString();
                    showChangeWin.txtReceive.Text = inputPrice.ToString();
                    showChangeWin.Owner = App.mainWin;
                    showChangeWin.Width = App.mainWin.ActualWidth;
                    showChangeWin.Height = App.mainWin.ActualHeight;
                    showChangeWin.ShowDialog();
                }

                notificationTableChange();

            }
            catch (Exception ex)
            {
                // The user sees a fixed message, and only the stack trace goes to the log file.
                App.showToast("收银出错，请联系系统管理员!");
                FileWrite.writeLog(ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Recomputes the pay panel totals from dt. setOrderInfo reads those totals, so this call
        /// must come before setOrderItemCountAndDiscount.
        /// </summary>
        public void RefreshSummary()
        {
            tablePayControl.RefreshSummary();
        }

        /// <summary>
        /// Recalculates every order item of R.orderInfo from the valid table order items, then
        /// saves the order through setOrderInfo. The two optional arguments replace tableOrder and
        /// R.orderInfo first, which lets RefreshUnionOrderInfo recalculate each joined table in
        /// turn.
        /// </summary>
        public void setOrderItemCountAndDiscount(Dictionary<string, object> tableOrderParam = null,Dictionary<string,object> orderInfoParam=null)
        {
            if (tableOrderParam != null)
            {
                tableOrder = tableOrderParam;
            }

            if (orderInfoParam != null)
            {
                R.orderInfo = orderInfoParam;
            }

            // In union checkout 确认结账 has recalculated every joined order (RefreshUnionOrderInfo):
            // a pay button keeps the amount the pay panel shows.
            if (R.isUnionPay && tableOrderParam == null)
            {
                return;
            }

            decimal totalCount = 0;
            // Without a member the discount is 1, which means full price.
            decimal discount = 1;
            if (R.member != null)
            {
                // The member's discount is parsed from its text form and recorded on the order
                // together with the member id.
                discount = decimal.Parse(R.member["discount"].ToString());
                R.orderInfo["memberId"] = R.member["_id"];
                R.orderInfo["discount"] = discount;
            }
            // tableOrder must be set here. Rows are grouped by itemId, which updateOrderItem sets
            // to the order item's _id, so the map key is an order item id whatever the local name
            // says. For example, two rows for the same item with counts 2 and 1 give itemMap 3 and
            // add 3 to totalCount.
            List<Dictionary<string, object>> oiList = dataSource.getValidTableOrderItemList(tableOrder["_id"] as string);
            Dictionary<string, decimal> itemMap = new Dictionary<string, decimal>();
            foreach (Dictionary<string, object> oiDic in oiList)
            {
                string productId = oiDic["itemId"] as string;
                decimal count = 0;
                if (itemMap.ContainsKey(productId))
                {
                    count = itemMap[productId];
                }
                count = count + decimal.Parse(oiDic["count"].ToString());
                itemMap[productId] = count;
                totalCount = totalCount + decimal.Parse(oiDic["count"].ToString());
            }
            // The order items of the order are matched against that map by their _id.
            List<Dictionary<string, object>> orderInfoItemList = dataSource.getOrderItemList(R.orderInfo["_id"] as string);
           
            foreach (Dictionary<string, object> itemDic in orderInfoItemList)
            {
                string itemId = itemDic["_id"] as string;
                // An order item with no valid table order item left is deleted here.
                // removeOrderItem relies on this, since it only deletes the table order item.
                if (!itemMap.ContainsKey(itemId))
                {
                    dataSource.deleteOrderItem(itemId);
                }
                else
                {
                    itemDic["count"] = itemMap[itemId];
                    decimal sellPrice = decimal.Parse(itemDic["sellPrice"].ToString());
                    string productId = itemDic["productId"].ToString();
                    Dictionary<string,object>  productInfo =dataSource.getProductInfo(productId);
                    // A DBNull isDiscount counts as not discountable.
                    bool isDiscount = productInfo["isDiscount"] != DBNull.Value && (bool)productInfo["isDiscount"];
                   
                    decimal price = 0;
                    // The member discount applies only below 1 and only to discountable products.
                    // Otherwise the price is the sell price rounded to one decimal, away from
                    // zero.
                    if (discount < 1 && isDiscount)
                    {
                        price = Common.MyMath.RoundFloor(sellPrice * discount);//直接去掉
                    }
                    else
                    {
                        price = Math.Round(sellPrice, 1, MidpointRounding.AwayFromZero);
                    }
                    itemDic["sellPrice"] = sellPrice;
                    itemDic["price"] = price;

                    // The per-unit discount is sellPrice minus price. Rounding alone can make it
                    // nonzero: 12.35 becomes 12.4, which gives a discount of -0.05.
                    itemDic["discount"] = sellPrice - price;
                    
                    // The line total is price times the grouped count, passed through
                    // Common.MyMath.RoundFloor.
                    itemDic["itemPrice"] = Common.MyMath.RoundFloor((decimal)itemDic["price"] * (decimal.Parse(itemDic["count"].ToString())));

                    
                    dataSource.saveOrderItem(itemDic);
                    // The sale count is raised where the dish is ordered (updateOrderItem), not on
                    // each recalculation.
                }
            }
            // setOrderInfo below replaces totalCount with the pay panel's txtCount value.
            R.orderInfo["discount"] = discount;
            R.orderInfo["totalCount"] = totalCount;
            setOrderInfo();
            txtTotalPrice.Text = R.orderInfo["totalPrice"].ToString();
        }

        /**
         * 上传订单信息
         */ 
        private void uploadOrderInfo()
        {
            R.orderInfo["uploadStatus"] = false;
            R.orderInfo["retryCount"] = 0;//重试次数
            dataSource.saveOrderInfo(R.orderInfo);
        }

        /// <summary>
        /// Copies the pay panel's figures into R.orderInfo and saves it. Each text box is parsed
        /// with decimal.Parse, so empty or non-numeric text throws. The subtotal, total, paid
        /// amount and score deduction produce discountMoney and deductMoney. A key is removed
        /// rather than set to zero when its difference is zero.
        /// </summary>
        public void setOrderInfo()
        {
            TablePayControl tpc = tablePayControl;
            int payType = tpc.ctlPay.currentPayType;//获取支付类型
            R.orderInfo["payType"] = payType;
            decimal payMoney = decimal.Parse(tpc.ctlPay.txtInputReceiveAmount.Text);
            R.orderInfo["payMoney"] = payMoney;

            decimal productPrice = decimal.Parse(tpc.ctlPay.txtTotalAmount.Text);//商品金额小计
            decimal totalPrice = decimal.Parse(tpc.ctlPay.txtReceiveAmount.Text);//需支付的总计金额
            R.orderInfo["totalPrice"] = totalPrice;
            R.orderInfo["totalCount"] = decimal.Parse(tpc.ctlPay.txtCount.Text);
            R.orderInfo["productPrice"] = Common.MyMath.Round(productPrice, 1);
            // discountMoney is the subtotal minus the total to pay, rounded to 2 places. It is
            // dropped when the two are equal.
            if (productPrice != totalPrice)
            {
                R.orderInfo["discountMoney"] = Common.MyMath.Round(productPrice - totalPrice, 2);
            }
            else
            {
                R.orderInfo.Remove("discountMoney");
            }
            decimal scoreMoney = 0;
            // Score fields are written only when the member has a useScore greater than 0.
            // useScore must be a boxed int, or the cast throws.
            if (R.member != null)
            {
                if (R.member.ContainsKey("useScore"))
                {
                    int useScore = (int)R.member["useScore"];
                    if (useScore > 0)
                    {
                        scoreMoney = decimal.Parse(tpc.ctlPay.txtScoreDeduction.Text);
                        R.orderInfo["scoreRule"] = R.member["scoreRule"];
                        R.orderInfo["useScore"] = useScore;
                        R.orderInfo["scoreMoney"] = scoreMoney;
                        R.orderInfo["useScoreMoney"] = scoreMoney;
                    }
                }
            }

            // Without a member, or without a useScore key, stale score fields are removed. A
            // useScore of 0 leaves any earlier score fields as they are.
            if (R.member == null || !R.member.ContainsKey("useScore"))
            {
                if (R.orderInfo.ContainsKey("scoreRule"))
                {
                    R.orderInfo.Remove("scoreRule");
                }
                if (R.orderInfo.ContainsKey("useScore"))
                {
                    R.orderInfo.Remove("useScore");
                }
                if (R.orderInfo.ContainsKey("scoreMoney"))
                {
                    R.orderInfo.Remove("scoreMoney");
                }
                if (R.orderInfo.ContainsKey("useScoreMoney"))
                {
                    R.orderInfo.Remove("useScoreMoney");
                }
            }

            if (R.member == null)
            {
                R.orderInfo["memberId"] = null;
            }
            
            // deductMoney is what is still missing after payment and score. For example, a total
            // of 58, a payment of 50 and a score of 5 give 3 before rounding.
            if (totalPrice != payMoney)
            {
                R.orderInfo["deductMoney"] = Common.MyMath.Round(totalPrice - payMoney - scoreMoney, 1);
            }
            else
            {
                R.orderInfo.Remove("deductMoney");
            }
            // The order is saved with its current order item list embedded.
            R.orderInfo["orderItems"] = dataSource.getOrderItemList(R.orderInfo["_id"] as string);

            dataSource.saveOrderInfo(R.orderInfo);
        }

        /**
         * 设置员工信息
         */ 
        public void setSeller()
        {
            tablePayControl.ctlOperation.SetSeller();
        }

        /// <summary>
        /// Highlights the clicked area button and grays all the others. It then takes areaId and
        /// areaName from the button's Tag, where a null Tag means all areas, and rebuilds the
        /// cells. Every child of wrapArea must be a Button, or the foreach cast throws.
        /// </summary>
        private void selectAreaClick(object sender, RoutedEventArgs e)
        {
            foreach (Button btn in wrapArea.Children)
            {
                if (btn == sender)
                {
                    btn.Template = Application.Current.Resources["confirmButton"] as ControlTemplate;
                    btn.Foreground = new BrushConverter().ConvertFromString("#fff") as SolidColorBrush;
                    if (btn.Tag == null)
                    {
                        areaId = null;
                        areaName = "全部";
                    }
                    else
                    {
                        areaId = (btn.Tag as Dictionary<string, object>)["_id"].ToString();
                        areaName = (btn.Tag as Dictionary<string, object>)["name"].ToString();
                    }
                }
                else
                {
                    btn.Template = Application.Current.Resources["delButton"] as ControlTemplate;
                    btn.Foreground = new BrushConverter().ConvertFromString("#888") as SolidColorBrush;
                }
            }

            initTable();
        }
        

        public void printTicket(string orderId)
        {
            PrinterManager.printTicket(orderId);
        }

        /// <summary>
        /// Reloads the member and seller into the pay panel, then recomputes the totals, the order
        /// items and the cells, in that order. RefreshSummary must come before
        /// setOrderItemCountAndDiscount. Nothing runs in union mode.
        /// </summary>
        public void RefreshMemberInfo(bool isUploadOrder=false)
        {
            if (!R.isUnionPay)
            {
                setMember();
                setSeller();
                RefreshSummary();
                setOrderItemCountAndDiscount();
                initTable();
            }
        }

        private void setMember()
        {
            tablePayControl.ctlMember.setMember();
        }
        /// <summary>
        /// Rebuilds every cell of the selected area from dataSource.getTableInfo. The local dt here
        /// is the table list and hides the static dish table of the same name. The status text "2"
        /// gives an occupied cell showing its total. A null, empty or "5" status gives an idle cell
        /// counted in txtTableCount. Any other status shows as idle but is not counted. For
        /// example, the statuses 2, null, 5 and 3 give a count of 2.
        /// </summary>
        public void initTable()
        {
            wrapTable.Children.Clear();
            DataTable dt = dataSource.getTableInfo(areaId);
            int tableCount = 0;
            foreach (DataRow row in dt.Rows)
            {
                TableCellControl ctlTableCell = new TableCellControl();
                ctlTableCell.Margin = new Thickness(5);
                string tableStatus = row["status"] != DBNull.Value ? row["status"].ToString() : null;
                TableCellStatus cellStatus = TableCellStatus.IDLE;
                if (tableStatus == "2")
                {
                    cellStatus = TableCellStatus.USE;
                    decimal totalPrice=0;
                    // A totalPrice that does not parse is shown as ¥ 0.
                    decimal.TryParse(row["totalPrice"].ToString(), out totalPrice);
                    ctlTableCell.PriceText = "¥ "+totalPrice;
                }
                else if (string.IsNullOrEmpty(tableStatus) || tableStatus=="5")
                {
                    cellStatus = TableCellStatus.IDLE;
                    tableCount++;
                }
                ctlTableCell.TableCellStatus = cellStatus;
                ctlTableCell.TitleText = row["areaName"].ToString();
                ctlTableCell.txtStatus.Text = row["tableName"].ToString();
                // Tag keeps the whole row, which the click handlers and later loads read.
                ctlTableCell.Tag = row;
                ctlTableCell.MouseLeftButtonDown += TableCellControl_MouseLeftButtonDown;
                wrapTable.Children.Add(ctlTableCell);
                // The old cell object is gone after the rebuild, so the cell with the same
                // tableInfoId becomes currentTableCell again and gets the selected look and
                // panels.
                if (currentTableCell != null)
                {
                    DataRow currentDr = (DataRow)currentTableCell.Tag;
                    if (row["tableInfoId"].ToString() == currentDr["tableInfoId"].ToString())
                    {
                        currentTableCell = ctlTableCell;
                        setTableCellStatus(ctlTableCell);
                    }
                }

                // In switch mode the rebuilt occupied cells, except the current one, are hidden
                // again.
                if(switching && ctlTableCell.TableCellStatus == TableCellStatus.USE && ctlTableCell != currentTableCell)
                {
                    ctlTableCell.Visibility = Visibility.Collapsed;
                }
            }
            txtArea.Text = areaName;
            txtTableCount.Text = tableCount.ToString();
        }

        /**
         * 点击菜品按钮
         * 
         */
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            SelectProductControl spc = new SelectProductControl();
            App.showPopWin(spc);
        }

        

        /// <summary>
        /// Handles a cell click in three ways. In switch mode it picks the target cell. In union
        /// mode it adds or removes the cell from the joined set, and the current table cannot be
        /// removed. Otherwise it selects the table and loads its order. A click on the already
        /// current cell does nothing in the last two modes.
        /// </summary>
        private void TableCellControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (switching)
            {
                if(toTableCell!= null)
                {
                    toTableCell.UnSelecte();
                }
                toTableCell = sender as TableCellControl;
                // The current table cannot be its own target, so it only shows a message and is
                // not selected.
                if(toTableCell == currentTableCell)
                {
                    txtToTable.Text = "不能换台到此桌";
                }
                else
                {
                    
                    toTableCell.SwitchSelected();
                    txtToTable.Text = toTableCell.TitleText+ " - "+ toTableCell.txtStatus.Text;
                }
               
                return;
            }

            if (R.isUnionPay)//如果是联台结账模式，选中桌子一直处于选中状态
            {
                TableCellControl selectedCell = sender as TableCellControl;
                if (currentTableCell == selectedCell)
                {
                    return;
                }
                if (!R.unionTableCellSet.Contains(selectedCell))
                {
                    selectedCell.Selected();
                    addUnionPayTable(selectedCell);
                }
                else
                {
                    selectedCell.UnSelecte();
                    removeUnionPayTable(selectedCell);
                }
                
                return;
            }
            TableCellControl tcl = sender as TableCellControl;
            if (tcl == currentTableCell)
            {
                return;
            }

            if (currentTableCell != null)
            {
                currentTableCell.UnSelecte();
            }
            currentTableCell = tcl;
            setTableCellStatus(tcl);
            // The right-hand title combines the cell's txtNo and txtStatus texts.
            txtRightTitle.Text = tcl.txtNo.Text + "-" + tcl.txtStatus.Text;
            loadOrderInfo();
        }

        /// <summary>
        /// An idle table shows the start panel. Any other status shows the dish panel and the clear
        /// button. The cell is marked selected either way.
        /// </summary>
        private void setTableCellStatus(TableCellControl tcl)
        {
            if (tcl.TableCellStatus == TableCellStatus.IDLE)
            {
                spStart.Visibility = Visibility.Visible;
                spProduct.Visibility = Visibility.Collapsed;
                btnClear.Visibility = Visibility.Collapsed;
            }
            else
            {
                spStart.Visibility = Visibility.Collapsed;
                spProduct.Visibility = Visibility.Visible;
                btnClear.Visibility = Visibility.Visible;
            }
            tcl.Selected();
        }

        /// <summary>
        /// R.member is cleared first, so a table never inherits the previous table's member. A
        /// table without an orderId returns right after that, leaving R.orderInfo, tableOrder and
        /// dt untouched. Otherwise the order and table order are loaded. A linked member is loaded
        /// with the discount stored on the order, which replaces the member's own.
        /// </summary>
        public void loadOrderInfo()
        {

            if (currentTableCell == null)
            {
                return;
            }
            R.member = null;
            DataRow dr = (DataRow)currentTableCell.Tag;
            string orderId = dr["orderId"] == DBNull.Value ? null : dr["orderId"].ToString();
            if (string.IsNullOrEmpty(orderId))
            {
                return;
            }
            string tableOrderId = dr["tableOrderId"].ToString();
            R.orderInfo = dataSource.getOrderInfo(orderId);
            tableOrder = dataSource.getTableOrder(tableOrderId);

            //加载会员
            if (R.orderInfo["memberId"] != null)
            {
                //加载会员信息
                R.member = dataSource.getMemberInfo((string)R.orderInfo["memberId"]);

                //设置会员的折扣
                R.member["discount"] = R.orderInfo["discount"];
            }

            loadOrderItem();
        }

        
        /// <summary>
        /// dt is cleared and replaced only by a non-empty result, so an empty order keeps the
        /// columns set up in initDataGrid. An order whose status is ended is only displayed. Any
        /// other order is recalculated and saved through RefreshMemberInfo.
        /// </summary>
        private void loadOrderItem()
        {
            dt.Clear();
            if (tableOrder != null)
            {
                DataRow tableRow = (DataRow)currentTableCell.Tag;
                DataTable tmpDt = dataSource.getOrderItems(tableOrder["_id"] as string, tableRow["tableInfoId"] as string);
                if (tmpDt.Rows.Count > 0)
                {
                    dt = tmpDt;
                }
            }
            initPageControl();

            if ((int)R.orderInfo["status"] == OrderStatus.ORDER_TYPE_END)
            {
                return;
            }

            RefreshMemberInfo();
        }
       

        /*
         * 更新订单菜品状态
         */ 
        public void updateOrderItemMakeStatus(DataRowView drv)
        {
            string tableOrderItemId = drv["tableOrderItemId"] as string;
            Dictionary<string, object> tableOrderItem = dataSource.getTableOrderItem(tableOrderItemId);
            MakeStatus ms = (MakeStatus)Enum.Parse(typeof(MakeStatus), tableOrderItem["makeStatus"].ToString());
            switch (ms)
            {
                case MakeStatus.已提交:
                    ms = MakeStatus.制作中;
                    break;
                case MakeStatus.制作中:
                    ms = MakeStatus.已上菜;
                    break;
                case MakeStatus.已上菜:
                    ms = MakeStatus.已取消;
                    break;
                case MakeStatus.已取消:
                    ms = MakeStatus.已提交;
                    break;
                default:
                    break;
            }

            tableOrderItem["makeStatus"] = (int)ms;
            dataSource.saveTableOrderItem(tableOrderItem);

            string drvId = drv["_id"].ToString();

            foreach (DataRow row in dt.Rows)
            {
                string rowTmpId = row["_id"].ToString();
                if (rowTmpId.Equals(drvId))
                {
                    row["makeStatus"] = ms.ToString();
                    break;
                }
            }
            drv["makeStatus"] = ms.ToString();
            //上传订单信息到服务端
            uploadOrderInfo();
        }

        //在换台模式下，选中某个桌台, 将订单转移到某个桌台上
        private void switchOrder(TableCellControl toTcl)
        {
            // The table order is moved to the target table id, and the order's createTime restarts
            // at the current time.
            DataRow toCellDataRow = (DataRow)toTcl.Tag;
            //更换table
            string toTableInfoId = toCellDataRow["tableInfoId"].ToString();
            tableOrder["tableInfoId"] = toTableInfoId;
            dataSource.saveTableOrder(tableOrder);
            //更换下单时间
            R.orderInfo["createTime"] = Common.DateUtils.ConvertDataTimeLong(DateTime.Now);
            dataSource.saveOrderInfo(R.orderInfo);
            // The target becomes current before the rebuild, so initTable finds its fresh row by
            // tableInfoId and loadOrderInfo reads the moved order from it.
            currentTableCell = toTcl;
            toTcl.TableCellStatus = TableCellStatus.USE;            

            // Leaving switch mode before initTable keeps the rebuild from hiding the occupied
            // cells.
            cancelSwitchMode();//取消选择下一张桌子
            RefreshSummary();
            setOrderItemCountAndDiscount();
            initTable();
            loadOrderInfo();
            notificationTableChange();
        }

        /*开始订单*/
        private void startOrder(DataRow dr)
        {
            // dataSource.startOrder opens the order for this table. initTable must run before
            // loadOrderInfo, because only the rebuilt cell's row carries the new orderId and
            // tableOrderId.
            R.orderInfo = dataSource.startOrder(dr["tableInfoId"] as string);

            currentTableCell.TableCellStatus = TableCellStatus.USE;
            spStart.Visibility = Visibility.Collapsed;
            spProduct.Visibility = Visibility.Visible;
            btnClear.Visibility = Visibility.Visible;

            initTable();
            loadOrderInfo();
            notificationTableChange();
        }

        /// <summary>
        /// The columns are added once. Both tables are static, so a later page instance finds the
        /// columns already in currentPageData and skips this step. Both tables get the same columns
        /// in the same order for the positional copy in reloadData.
        /// </summary>
        private void initDataGrid()
        {
            if (currentPageData.Columns.Count == 0)//未初始化
            {
                dt.Columns.Add("productNo");
                dt.Columns.Add("name");
                dt.Columns.Add("count");
                dt.Columns.Add("sellPrice");
                dt.Columns.Add("_id");
                dt.Columns.Add("isDiscountStr");
                dt.Columns.Add("makeStatus");
                dt.Columns.Add("tableOrderItemId");
                dt.Columns.Add("isNeedMake");
                dt.Columns.Add("tagInfo");

                currentPageData.Columns.Add("productNo");
                currentPageData.Columns.Add("name");
                currentPageData.Columns.Add("count");
                currentPageData.Columns.Add("sellPrice");
                currentPageData.Columns.Add("_id");
                currentPageData.Columns.Add("isDiscountStr");
                currentPageData.Columns.Add("makeStatus");
                currentPageData.Columns.Add("tableOrderItemId");
                currentPageData.Columns.Add("isNeedMake");
                currentPageData.Columns.Add("tagInfo");
            }
            initPageControl();
        }

        /// <summary>
        /// Saves one dish row from dt. Its _id is the product id, and count must be an integer
        /// string. The order item is found or created, then the table order item is found or
        /// created with the new count. Totals are recalculated and the order is flagged for upload.
        /// The product's sale count rises by one each time this runs, whether the count went up or
        /// down.
        /// </summary>
        public void updateOrderItem(DataRow dr)
        {
            string countStr = dr["count"].ToString();
            string id = dr["_id"].ToString();


            int count = int.Parse(countStr);
            string sellPriceStr = dr["sellPrice"].ToString();
            decimal sellPrice = decimal.Parse(sellPriceStr);

            /*
             * 1.查找订单子项, 如果没有就保存
             */
            Dictionary<string, object> orderItem = dataSource.getOrderItem(R.orderInfo["_id"] as string, id);
            if (orderItem == null)
            {
                orderItem = new Dictionary<string, object>();
                orderItem["productId"] = id;
                orderItem["name"] = dr["name"].ToString();
                orderItem["productNo"] = dr["productNo"].ToString();
                orderItem["orderId"] = R.orderInfo["_id"].ToString();
                orderItem["sellPrice"] = sellPrice;
                orderItem["tagInfo"] = dr["tagInfo"];
            }
            else
            {
                
                orderItem["tagInfo"] = dr["tagInfo"];
            }
            // saveOrderItem returns the stored item, and the table order item needs the _id it
            // assigned.
            orderItem = dataSource.saveOrderItem(orderItem);

            /*
             * 2.判断下单桌台商品是否存在，存在更新数量，否则添加
             */
            Dictionary<string, object> tableOrderItem = dataSource.getTableOrderItem(tableOrder["_id"] as string, orderItem["_id"] as string);
            // An existing table order item gets the new count and is flagged for upload with a
            // fresh retry counter. A new one starts with makeStatus 0 and points to the order item
            // through itemId.
            if (tableOrderItem != null)
            {
                tableOrderItem["count"] = count;
                tableOrderItem["uploadStatus"] = false;
                tableOrderItem["retryCount"] = 0;
            }
            else
            {
                tableOrderItem = new Dictionary<string, object>();
                tableOrderItem["tableOrderId"] = tableOrder["_id"];
                tableOrderItem["makeStatus"] = 0;
                tableOrderItem["itemId"] = orderItem["_id"];
                tableOrderItem["count"] = count;
            }
            tableOrderItem = dataSource.saveTableOrderItem(tableOrderItem);
            // The id is written back to the row, so updateOrderItemMakeStatus can find the table
            // order item later.
            dr["tableOrderItemId"] = tableOrderItem["_id"];

            // RefreshSummary has to run before setOrderItemCountAndDiscount, because setOrderInfo
            // reads the pay panel's totals.
            RefreshSummary();
            setOrderItemCountAndDiscount();
            initTable();

            //上传订单数据
            uploadOrderInfo();

            Dictionary<string, object> productInfo = dataSource.getProductInfo(orderItem["productId"].ToString());
            int saleCount = 0;
            if(productInfo["saleCount"] != null)
            {
                saleCount = (int)productInfo["saleCount"];
            }
            productInfo["saleCount"] = saleCount + 1;
            productInfo["lastSaleTime"] = DateTime.Now;
            dataSource.saveProductInfo(productInfo);

            notificationTableChange();
        }

        /// <summary>
        /// Chooses the page to show and hands the paging to pageControl. If selectAllIndex lies on
        /// the current page, the page stays and selectedIndex becomes its offset on that page. For
        /// example, a PageSize of 8 and an index of 19 give an offset of 3. Otherwise the page is
        /// floor(19 / 8) + 1 = 3, capped at TotalPage. With isAdd, a full current page moves on one
        /// page so an added row can be seen.
        /// </summary>
        public  void initPageControl(bool isAdd=false)
        {
            pageControl.showNumber = false;//不显示总记录数
            int startIndex = pageControl.StartIndex;
            int endIndex = startIndex + pageControl.PageSize;
            int pageNo = pageControl.PageNo;

            if (selectAllIndex != -1)//如果要选中某一行
            {
                if (selectAllIndex >= startIndex && selectAllIndex < endIndex)
                {
                    selectedIndex = selectAllIndex % pageControl.PageSize;
                }
                else
                {
                    pageNo = (int)Math.Floor(selectAllIndex / (double)pageControl.PageSize) + 1;
                    if (pageNo > pageControl.TotalPage)
                    {
                        pageNo = pageControl.TotalPage;
                    }

                }
            }

            if (isAdd)
            {
                if (currentPageData.Rows.Count == pageControl.PageSize)
                {
                    pageNo++;
                }
            }

            
            // Sets the row count from dt before navigating.
            pageControl.TotalNum = dt.Rows.Count;//会触发更新事件
            // The handler is replaced, not added to, so each page change runs reloadData once.
            pageControl.goPageEvent = null;
            pageControl.goPageEvent = delegate (int goPageNo) { 
                //刷新数据
                reloadData(); 
            };
            pageControl.goPage(pageNo);
        }

        /// <summary>
        /// Copies the rows from StartIndex up to one page, capped at dt's row count, into
        /// currentPageData. For example, with 20 rows, a PageSize of 8 and a StartIndex of 16, the
        /// end is capped from 24 to 20 and rows 16 to 19 are copied. It then rebinds and focuses
        /// the grid and clears selectAllIndex.
        /// </summary>
        public void reloadData()
        {
            currentPageData.Rows.Clear();
            int startIndex = pageControl.StartIndex;
            int endIndex = startIndex + pageControl.PageSize;
            if (endIndex > dt.Rows.Count) endIndex = dt.Rows.Count;
            for (int i = startIndex; (i < endIndex && dt.Rows.Count > 0); i++)
            {
                DataRow newRow = currentPageData.NewRow();
                newRow.ItemArray = dt.Rows[i].ItemArray;
                currentPageData.Rows.Add(newRow);
            }

            dataGrid1.ItemsSource = currentPageData.AsDataView();
            dataGrid1.Focus();
            Common.DataGridUtils.SetCellBorderBottom(dataGrid1);
            
            selectAllIndex = -1;
        }

        /*列表+1*/
        public void addItemCount(DataRowView dr)
        {
            if (dr != null)
            {
                selectedIndex = dataGrid1.SelectedIndex;
                string id = (string)dr["_id"];
                foreach (DataRow row in dt.Rows)
                {
                    if (row["_id"].Equals(id))
                    {
                        string countStr = row["count"].ToString();
                        int count = int.Parse(countStr);
                        count++;
                        row["count"] = count;
                        updateOrderItem(row);//修改列表需要注意重新添加监听器
                        dr["count"] = count.ToString();
                        break;
                    }
                }
            }
        }

        /*减去产品列表数量*/
        public void minusItemCount(DataRowView dr)
        {
            if (dr != null)
            {
                selectedIndex = dataGrid1.SelectedIndex;
                string id = (string)dr["_id"];
                foreach (DataRow row in dt.Rows)
                {
                    if (row["_id"].Equals(id))
                    {
                        string countStr = row["count"].ToString();
                        int count = int.Parse(countStr);
                        count--;
                        if (count < 1)
                        {
                            count = 1;
                        }
                        row["count"] = count;
                        updateOrderItem(row);//修改列表需要注意重新添加监听器
                        dr["count"] = count.ToString();
                        break;
                    }
                }
            }
        }

        /*
         * 删除列表某行
         */ 
        public void removeItem(DataRowView dr)
        {
            if (dr != null)
            {
                selectedIndex = dataGrid1.SelectedIndex;
                if (selectedIndex >= dataGrid1.Items.Count - 1)
                {
                    selectedIndex = dataGrid1.Items.Count - 2;
                }

                string id = (string)dr["_id"];
                foreach (DataRow row in dt.Rows)
                {
                    if (row["_id"].Equals(id))
                    {
                        row.Delete();
                        break;
                    }
                }
                removeOrderItem(dr);

                reloadData();

            }
        }

        /// <summary>
        /// Only the table order item is deleted here. setOrderItemCountAndDiscount then deletes the
        /// order item, because no valid table order item points to it anymore. getOrderItem must
        /// find the item, or the _id lookup fails.
        /// </summary>
        private void removeOrderItem(DataRowView dr)
        {
            string id = dr["_id"].ToString();
            Dictionary<string, object> orderItem = dataSource.getOrderItem(R.orderInfo["_id"] as string, id);
            dataSource.deleteTableOrderItem(tableOrder["_id"] as string, orderItem["_id"] as string);
            RefreshSummary();
            setOrderItemCountAndDiscount();
            initTable();
            notificationTableChange();
        }

        /*
         * 显示对话框
         */
        public void showDialog(UserControl uc)
        {

            if(uc is TablePayControl)
            {
                if(R.member != null)
                {
                    tablePayControl.ctlMember.getMemberInfoByOnline();
                }
            }
           
            App.showPopWin(uc);
        }

        /// <summary>
        /// Enter is swallowed while a row index is remembered, so the DataGrid's default move to
        /// the next row does not happen.
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (selectedIndex != -1)
                {
                    e.Handled = true;
                }
            }
        }

        #region 界面按钮事件处理
        /*开始下单按钮*/
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // A table must be selected, because the order is opened for the row in
            // currentTableCell's Tag.
            DataRow dr = (DataRow)currentTableCell.Tag;
            startOrder(dr);
        }

        /*并台按钮*/
        private void btnSwitch_Click(object sender, RoutedEventArgs e)
        {
            App.showToast("请选择你要交换的桌台");
            toSwitchingMode();
        }

        /// <summary>
        /// Enters switch mode only once. Occupied cells other than the current one are hidden, so
        /// only idle tables can be picked. The operation panel, the clear button and the grid make
        /// way for the confirm panel. The pager is hidden only when dt has more than 8 rows.
        /// </summary>
        private void toSwitchingMode()
        {
            if (!switching)
            {
                txtToTable.Text = "请选择要调换的桌台";
                switching = true;
                foreach (TableCellControl tcl in wrapTable.Children)
                {
                    if (tcl.TableCellStatus == TableCellStatus.USE && tcl!=currentTableCell)
                    {
                        tcl.Visibility = Visibility.Collapsed;
                    }
                }
                spOperation.Visibility = Visibility.Collapsed;
                spConfirm.Visibility = Visibility.Visible;
                btnClear.Visibility = Visibility.Collapsed;
                dataGrid1.Visibility = Visibility.Collapsed;
                if (dt.Rows.Count > 8)
                {
                    pageControl.Visibility = Visibility.Collapsed;
                }
            }

        }

        /*
         * 关台
         */
        private void btnCloseTable_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation the order is ended, marked as cancelled and flagged for upload,
            // and every dish is marked cancelled. All of this is saved before resetStatus sets
            // R.orderInfo to null.
            MsgBox.Show("确认关台吗？", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL,
    delegate ()
    {
        R.orderInfo["status"] = OrderStatus.ORDER_TYPE_END;
        R.orderInfo["cancelStatus"] = OrderStatus.CANCEL_STATUS_YES;

        R.orderInfo["uploadStatus"] = false;
        R.orderInfo["retryCount"] = 0;//重试次数
        dataSource.saveOrderInfo(R.orderInfo);
        cancelItemMakeStatus();

        isPaySuccess = true;//设置支付成功，避免前端二次更新订单状态

        resetStatus();

        isPaySuccess = false;
        notificationTableChange();
    }, null, null);
        }

        /// <summary>
        /// Ends the current table on screen. R.orderEndClear is set, R.orderInfo is cleared, and
        /// the table returns to its idle panels. Cells and the empty dish list are rebuilt, seller,
        /// member and amounts are cleared from the pay panel, and the popup closes.
        /// currentTableCell must not be null.
        /// </summary>
        public void resetStatus()
        {
            //关闭订单
            R.orderEndClear = true;
            R.orderInfo = null;
            spProduct.Visibility = Visibility.Collapsed;
            spStart.Visibility = Visibility.Visible;
            btnClear.Visibility = Visibility.Collapsed;
            //更新状态
            currentTableCell.TableCellStatus = TableCellStatus.IDLE;

            initTable();

            //清空数据
            dt.Rows.Clear();
            initPageControl();
            tablePayControl.ctlPay.ClearSeller();
            tablePayControl.ctlMember.clearMember();
            tablePayControl.ctlPay.txtCollect.Text = "0";
            tablePayControl.ctlPay.txtChange.Text = "0";
            tablePayControl.RefreshSummary();
            //关闭界面
            App.hidePopWin();
        }

        /// <summary>
        /// Uses tableOrder, not R.orderInfo, so it can run after the order has been saved as ended.
        /// </summary>
        private void cancelItemMakeStatus()
        {
            //关台后桌台的菜品都标为已取消
            foreach (Dictionary<string, object> tableOrderItem in dataSource.getValidTableOrderItemList(tableOrder["_id"] as string))
            {
                tableOrderItem["makeStatus"] = (int)MakeStatus.已取消;
                dataSource.saveTableOrderItem(tableOrderItem);
            }
        }

        /*开台并进入结算界面*/
        private void btnStartPay_Click(object sender, RoutedEventArgs e)
        {
            #region 客户端逻辑
            // On a client terminal the pay button does nothing, and payment happens on the server
            // terminal.
            if (R.isClient)
            {
                return;
            }
            #endregion
            // The totals, order items and cells are recalculated before payment. isPaying is set
            // to 1 and saved, and CreateOrder clears it.
            RefreshSummary();
            setOrderItemCountAndDiscount();
            initTable();
            R.orderInfo["isPaying"] = 1;
            BaseDAO.update(BaseDAO.ORDER_INFO, R.orderInfo);

            showDialog(tablePayControl);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Runs only after the user confirms. Each order item and its table order item are
            // deleted, then the list and totals are rebuilt and the other terminals are told.
            ClickEvent clickEvent = new ClickEvent(delegate ()
            {
                List<Dictionary<string, object>> list = dataSource.getOrderItemList(R.orderInfo["_id"] as string);
                foreach (Dictionary<string, object> item in list)
                {
                    dataSource.deleteOrderItem(item["_id"] as string);
                    dataSource.deleteTableOrderItem(tableOrder["_id"] as string, item["_id"] as string);
                }
                dt.Rows.Clear();
                initPageControl();

                RefreshSummary();
                setOrderItemCountAndDiscount();
                initTable();
                notificationTableChange();
            });
            MsgBox.Show("确认要清空所有商品?", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, clickEvent, null, null);
        }
        #endregion

        private void btnConfirmSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Only an idle target is accepted. Any other target, or none at all, leaves switch
            // mode on.
            if (toTableCell != null)
            {
                if (toTableCell.TableCellStatus == TableCellStatus.IDLE)
                {
                    switchOrder(toTableCell);
                }
            }
        }

        /// <summary>
        /// Leaves whichever mode is active. Both checks can run in one click.
        /// </summary>
        private void btnCancelSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (switching)
            {
                cancelSwitchMode();
            }
            //联台结账情况
            if (R.isUnionPay)
            {
                cancelUnionPayMode();
            }
        }

        /// <summary>
        /// 取消联台结账
        /// </summary>
        private void cancelUnionPayMode()
        {
            R.isUnionPay = false;
            foreach (TableCellControl tcl in wrapTable.Children)
            {
                if (tcl.TableCellStatus == TableCellStatus.IDLE)
                {
                    tcl.Visibility = Visibility.Visible;
                }
            }
            spOperation.Visibility = Visibility.Visible;
            spConfirm.Visibility = Visibility.Collapsed;
            btnClear.Visibility = Visibility.Visible;
            dataGrid1.Visibility = Visibility.Visible;
            if (dt.Rows.Count > 8)
            {
                pageControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 取消换台
        /// </summary>
        private void cancelSwitchMode()
        {
            switching = false;
            if (toTableCell != null)
            {
                toTableCell.UnSelecte();
                toTableCell = null;
            }
            foreach (TableCellControl tcl in wrapTable.Children)
            {
                if (tcl.TableCellStatus == TableCellStatus.USE && tcl!=currentTableCell)
                {
                    tcl.Visibility = Visibility.Visible;
                }
            }
            spOperation.Visibility = Visibility.Visible;
            spConfirm.Visibility = Visibility.Collapsed;
            btnClear.Visibility = Visibility.Visible;
            dataGrid1.Visibility = Visibility.Visible;
            if (dt.Rows.Count > 8)
            {
                pageControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clicking a selected grid row opens the dish editor for it. A click with no selection is
        /// ignored.
        /// </summary>
        private void dataGrid1_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            DataRowView dr = (DataRowView)dataGrid1.SelectedItem;
            if (dr == null) return;
            TableItemControl tic = new TableItemControl();
            tic.drv = dr;
            showDialog(tic);
        }
        /*
         * 进入联台结账模式
         */ 
        private void btnGoUnionPay_Click(object sender, RoutedEventArgs e)
        {
            // Like 结账, union checkout happens on the server terminal only.
            if (R.isClient)
            {
                return;
            }
            App.showToast("请选择您要联台结账的桌台");
            toUnionPayMode();
        }

        /*
         * 进入联台结账模式
         */ 
        private void toUnionPayMode()
        {
            if (!R.isUnionPay)
            {
                R.isUnionPay = true;
                foreach(TableCellControl tcl in wrapTable.Children)
                {
                    if (tcl.TableCellStatus == TableCellStatus.IDLE)
                    {
                        tcl.Visibility = Visibility.Collapsed;
                    }else
                    {
                        DataRow dr = (DataRow)tcl.Tag;
                        decimal totalPrice=0;
                        decimal.TryParse(dr["totalPrice"].ToString(),out totalPrice);
                        if(totalPrice == 0)
                        {
                            tcl.Visibility=Visibility.Collapsed;
                        }
                    }
                }
                R.unionTableCellSet.Clear();
                addUnionPayTable(currentTableCell);
                txtRightTitle.Text = "请选择您要联台结账的桌台";
                spUnion.Visibility = Visibility.Visible;
                spOperation.Visibility = Visibility.Collapsed;
                btnClear.Visibility = Visibility.Collapsed;
                dataGrid1.Visibility = Visibility.Collapsed;
                if (dt.Rows.Count > 8)
                {
                    pageControl.Visibility = Visibility.Collapsed;
                }
            }
        }


        private void removeUnionPayTable(TableCellControl selectedCell)
        {
            // Every change to the joined set rebuilds the title list, so the list always matches
            // the set.
            R.unionTableCellSet.Remove(selectedCell);
            showUnionPayTitle();
        }

        private void addUnionPayTable(TableCellControl selectedCell)
        {
            R.unionTableCellSet.Add(selectedCell);
            showUnionPayTitle();
        }

        /// <summary>
        /// Lists the joined tables in the set's enumeration order, each as area title and table
        /// name.
        /// </summary>
        private void showUnionPayTitle()
        {
            spUnion.Children.Clear();
            foreach (TableCellControl tcl in R.unionTableCellSet)
            {
                spUnion.Children.Add(createTextBlockByTitle(tcl.TitleText + " - " + tcl.txtStatus.Text));
            }
        }

        private TextBlock createTextBlockByTitle(string text)
        {
            TextBlock txt = new TextBlock();
            txt.Text = text;
            txt.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            txt.FontSize = 18;
            txt.TextAlignment = TextAlignment.Center;
            txt.HorizontalAlignment = HorizontalAlignment.Center;
            txt.Margin = new Thickness(5);
            return txt;
        }

        /*
         * 确认联台结账
         */ 
        private void btnConfirmUnion_Click(object sender, RoutedEventArgs e)
        {
            // Every joined order is recalculated before the pay panel opens. CreateOrder then
            // rereads the saved amounts instead of recomputing them.
            RefreshUnionOrderInfo();
            showDialog(tablePayControl);
        }

        /// <summary>
        /// 刷新联台订单信息
        /// </summary>
        public void RefreshUnionOrderInfo()
        {
            Dictionary<string, object> myOrderInfo=R.orderInfo;
            Dictionary<string, object> myTableOrder=tableOrder;
            DataTable myDt = dt;
            // The pay panel sums one table at a time here, not the union (see PayControl.RefreshSummary).
            R.isUnionPay = false;
            foreach (TableCellControl tcl in R.unionTableCellSet)
            {
                
                DataRow dr = (DataRow)tcl.Tag;
                string tableInfoId = dr["tableInfoId"].ToString();
                string tableOrderId = dr["tableOrderId"].ToString();
                string orderId=dr["orderId"].ToString();
                // The orders are read straight from BaseDAO by the ids in each cell's row. The
                // table order is passed in, so the early return for union mode never applies in
                // this loop.
                Dictionary<string, object> orderInfo=BaseDAO.getById(BaseDAO.ORDER_INFO,orderId);
                Dictionary<string, object> tableOrderInfo = BaseDAO.getById(BaseDAO.TABLE_ORDER, tableOrderId);
                // RefreshSummary has to run before each recalculation, because
                // setOrderItemCountAndDiscount ends in setOrderInfo, and setOrderInfo reads its
                // totals from the pay panel's text boxes. The panel sums the dishes in dt, so dt
                // holds this table's dishes meanwhile.
                dt = dataSource.getOrderItems(tableOrderId, tableInfoId);
                RefreshSummary();
                setOrderItemCountAndDiscount(tableOrderInfo, orderInfo);
            }
            tableOrder = myTableOrder;
            R.orderInfo = myOrderInfo;
            dt = myDt;
            // Union mode is turned back on before the panel sums all joined tables.
            R.isUnionPay = true;
            //支付面板显示联台合计
            tablePayControl.ctlPay.RefreshUnionPaySummary();
        }

        /*
         * 取消联台结账
         */ 
        private void btnCancelUnion_Click(object sender, RoutedEventArgs e)
        {
            // Leaves union mode. Every cell is shown and unselected, and then only the current
            // table is selected again, with its title and the normal panels back.
            R.isUnionPay = false;
            foreach (TableCellControl tcl in wrapTable.Children)
            {
                tcl.Visibility = Visibility.Visible;
                tcl.UnSelecte();             
            }
            currentTableCell.Selected();
            txtRightTitle.Text = currentTableCell.TitleText + " - "+currentTableCell.txtStatus.Text;
            spOperation.Visibility = Visibility.Visible;
            spUnion.Visibility = Visibility.Collapsed;
            btnClear.Visibility = Visibility.Visible;
            dataGrid1.Visibility = Visibility.Visible;
            if (dt.Rows.Count > 8)
            {
                pageControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Keys are ignored unless the main window is active. Escape closes an open popup while
        /// stpBG is visible. Enter on an idle current table acts like the start button.
        /// </summary>
        private void hook_KeyUpEvent(Key key)
        {
            if (!App.mainWin.IsActive)
            {
                return;
            }
            if (stpBG.Visibility == System.Windows.Visibility.Visible)
            {
                if (key == Key.Escape)
                {
                    App.hidePopWin();
                    return;
                }
            }

            if(key == Key.Return)
            {
                if (currentTableCell != null && currentTableCell.TableCellStatus == TableCellStatus.IDLE)
                {
                    Common.ViewUtils.raiseClickEvent(btnStart);
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The hook and the client connection are released when the page unloads.
            hook.UnHook();
            if (tcpClient != null)
            {
                tcpClient.Close();
            }
        }

        /// <summary>
        /// 通知其他桌台刷新
        /// </summary>
        public void notificationTableChange()
        {
            // The server terminal broadcasts "table reload" through App.tcpServer, and a client
            // sends it through the connection opened in Page_Loaded.
            if (!R.isClient)//通知所有端刷新
            {
                App.tcpServer.SendMsg("table reload");
            }
            else
            {
                tcpClient.SendMsg("table reload");
            }
        }
    }
}
