/*
 * Prints a shift summary and several kinds of receipt through WPF, first choosing the receipt
 * printer by making it the system default. Each public print method builds a data object and has
 * PrintPreviewWindow.LoadDocumentAndRender load a XAML FlowDocument and fill it through an
 * IDocumentRenderer. It then queues the actual print call on the application dispatcher at
 * ApplicationIdle priority, so printing runs after the current work finishes. SwitchData reads its
 * totals and grouped tables from SQLite in its constructor, all limited to the current session,
 * and SwitchDocumentRenderer copies those tables into named row groups of the summary document.
 * Failures caught here are reported to the user as toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Printing;
using System.Drawing.Printing;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common;
using System.Data.SQLite;
using System.Linq.Expressions;
using lanrinia.DAO;
using System.Threading;

namespace lanrinia
{
    public  class PrinterManager
    {

        /// <summary>
        /// Picks the receipt printer and makes it the default. A non-empty "ticketPrint" setting
        /// wins; otherwise the first installed printer whose name contains the text "58" is used.
        /// If neither gives a name, the default printer is left unchanged. A failure to switch is
        /// shown as a toast naming the printer and is not passed to the caller.
        /// </summary>
        public static void setTicketPrinter()
        {
            string printerName = AppSettingsUtils.Get("ticketPrint");
            if (string.IsNullOrEmpty(printerName))
            {
                // Printers are checked in the order PrinterSettings returns them, and the loop
                // stops at the first match, so when two printers match only the earlier one is
                // chosen.
                foreach (string item in PrinterSettings.InstalledPrinters)
                {
                    if (item.Contains("58"))
                    {
                        printerName = item;
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(printerName))
            {
                try
                {
                    PrinterUtils.ChangeDefaultPrinter(printerName);
                }
                catch
                {
                    App.showToast("未找到设置的打印机" + printerName + ",请检查打印机是否工作正常！");
                }
                
            }
        }

        // 打印交班单
        public static void printSummary()
        {
            // The default printer is switched before the dialog is created, so the dialog, which
            // uses the default queue unless given another, prints to the receipt printer.
            setTicketPrinter();
            PrintDialog pdlg = new PrintDialog();
            // 创建数据对象
            SwitchData data = new SwitchData();
            // 执行所有数据装载和呈现
            FlowDocument doc = PrintPreviewWindow.LoadDocumentAndRender("/Print/SwitchDocument.xaml", data,
                new SwitchDocumentRenderer());
            // Printing is deferred to ApplicationIdle, so the toast below runs before the queued
            // print. This method returns before anything is sent, which means printing errors
            // surface only as the toast in DoPrintSummary.
            Application.Current.Dispatcher.BeginInvoke(
                (DoPrintSummaryMethod)DoPrintSummary, DispatcherPriority.ApplicationIdle, pdlg, ((IDocumentPaginatorSource)doc).DocumentPaginator);
            App.showToast("正在打印交班单");
        }

        /// <summary>
        /// Dispatcher.BeginInvoke takes a Delegate plus loose arguments, so the method group is
        /// cast to this type. Its parameter list must match the arguments passed in printSummary.
        /// </summary>
        private delegate void DoPrintSummaryMethod(PrintDialog pdlg, DocumentPaginator paginator);
        /// <summary>
        /// Runs on the dispatcher thread and submits the paginated document as a job titled with
        /// the summary name. Any exception becomes a failure toast.
        /// </summary>
        private static void DoPrintSummary(PrintDialog pdlg, DocumentPaginator paginator)
        {
            try
            {
                pdlg.PrintDocument(paginator, "交班单");
            }
            catch (Exception)
            {
                App.showToast("打印失败，请检查打印机是否工作正常");
            }
        }

        /// <summary>
        /// 打印投币小票
        /// </summary>
        public static void printTicket(JObject cashOrderLog, Dictionary<string,object> member, Dictionary<string, object> user)
        {
            // Everything from choosing the printer to rendering sits inside the try. A missing
            // "name" or "memberNo" key in member, or a missing "count" or "afterBalance" token in
            // cashOrderLog, therefore ends in the failure toast with nothing queued.
            try
            {
                setTicketPrinter();
                PrintDialog pdlg = new PrintDialog();
                // 创建数据对象
                PutAccountData data = new PutAccountData();
                data.cashOrderLog = cashOrderLog;
                data.memberInfo = member;
                data.Name = member["name"].ToString();
                data.MemberNo = member["memberNo"].ToString();
                data.PutAmount = cashOrderLog["count"].ToString();
                data.TotalAmount = cashOrderLog["afterBalance"].ToString();
                data.creatorUser = user;
                // 执行所有数据装载和呈现
                FlowDocument doc = PrintPreviewWindow.LoadDocumentAndRender("/Print/PutAccountDocument.xaml", data,
                    new PutAccountDocumentRenderer());
                // Queued with a sleep of 0, so DoPrintTicket prints as soon as the dispatcher is
                // idle. Unlike the other paths, no toast announces this print.
                Application.Current.Dispatcher.BeginInvoke(
                    (DoPrintTicketMethod)DoPrintTicket, DispatcherPriority.ApplicationIdle, pdlg, ((IDocumentPaginatorSource)doc).DocumentPaginator, 0);
            }
            catch (Exception)
            {
                App.showToast("打印失败，请检查打印机是否工作正常");
            }
        }


        /// <summary>
        /// 打印订单小票
        /// </summary>
        /// <param name="orderId"></param>
        public static void printTicket(string orderId)
        {
            try
            {
                // An id with no matching order shows a toast and returns before any printer is
                // changed.
                var orderData = BaseDAO.getById(BaseDAO.ORDER_INFO, orderId);
                if (orderData == null)
                {
                    App.showToast("无订单可打印");
                    return;
                }
                // The "printCount" setting gives the number of copies. TryParse writes 0 when the
                // text is missing or not a number, and zero is then raised to 1. For example, "3"
                // gives three copies and "abc" gives one, while a negative value makes the loop
                // below run zero times.
                string printcountstr = AppSettingsUtils.Get("printCount");
                int printcount = 1;
                int.TryParse(printcountstr, out printcount);
                if (printcount == 0)
                {
                    printcount = 1;
                }
                setTicketPrinter();
                bool isFirst = true;
                while (printcount-- > 0)
                {
                    // Each copy gets its own dialog, a new OrderData built from the id and a
                    // freshly rendered document, so every queued job owns a separate paginator.
                    PrintDialog pdlg = new PrintDialog();
                    // 创建数据对象
                    OrderData data = new OrderData(orderId);
                    // 执行所有数据装载和呈现
                    FlowDocument doc = PrintPreviewWindow.LoadDocumentAndRender("/Print/OrderDocument.xaml", data,
                        new OrderDocumentRenderer());
                    // Only the first copy is queued without delay and announced by a toast; later
                    // copies are queued with a 3-second delay. All copies share one priority, so
                    // they run one after another on the dispatcher. With three copies, the second
                    // and third each wait 3 seconds before printing.
                    if (isFirst)
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            (DoPrintTicketMethod)DoPrintTicket, DispatcherPriority.ApplicationIdle, pdlg, ((IDocumentPaginatorSource)doc).DocumentPaginator, 0);
                        App.showToast("正在打印小票");
                        isFirst = false;
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            (DoPrintTicketMethod)DoPrintTicket, DispatcherPriority.ApplicationIdle, pdlg, ((IDocumentPaginatorSource)doc).DocumentPaginator, 3);
                    }
                }
            }
            catch (Exception)
            {
                App.showToast("打印失败，请检查打印机是否工作正常");
            }
        }

        private delegate void DoPrintTicketMethod(PrintDialog pdlg, DocumentPaginator paginator, int sleep);
        /// <summary>
        /// Shared by every receipt path. sleep is given in seconds and multiplied by 1000 for
        /// Thread.Sleep. Because this runs on the dispatcher thread, the UI processes no other work
        /// during the pause. Errors from the wait or the print become a failure toast. The job
        /// title is the same for order, deposit and pickup receipts.
        /// </summary>
        private static void DoPrintTicket(PrintDialog pdlg, DocumentPaginator paginator,int sleep = 0)
        {
            try
            {
                if (sleep > 0)
                {
                    Thread.Sleep(sleep * 1000);
                }
                pdlg.PrintDocument(paginator, "订单小票");
            }
            catch (Exception)
            {
                App.showToast("打印失败，请检查打印机是否工作正常");
            }
        }


        /// <summary>
        /// 打印外卖小票
        /// </summary>
        /// <param name="pickupOrder"></param>
        public static void printPickupOrderTicket(JObject pickupOrder)
        {
            // The printer is switched before the try, so only failures in rendering or queueing
            // reach the catch below. The pickup JObject itself is handed to the renderer as the
            // data object.
            setTicketPrinter();
            try
            {
                PrintDialog pdlg = new PrintDialog();
                // 执行所有数据装载和呈现
                FlowDocument doc = PrintPreviewWindow.LoadDocumentAndRender("/Print/PickupOrderDocument.xaml", pickupOrder,
                    new PickupOrderDocumentRenderer());
                Application.Current.Dispatcher.BeginInvoke(
                    (DoPrintTicketMethod)DoPrintTicket, DispatcherPriority.ApplicationIdle, pdlg, ((IDocumentPaginatorSource)doc).DocumentPaginator, 0);
                App.showToast("正在打印小票");
            }
            catch (Exception)
            {
                App.showToast("打印失败，请检查打印机是否工作正常");
            }
        }

    }

    #region 投币数据
    /// <summary>
    /// Plain holder that printTicket fills for the deposit receipt renderer. The string properties
    /// are copied out of member and cashOrderLog, and the raw objects are kept alongside them.
    /// </summary>
    public class PutAccountData
    {
        public string Name { get; set; }
        public string MemberNo { get; set; }
        public string PutAmount { get; set; }
        public string TotalAmount { get; set; }
        public JObject cashOrderLog { get; set; }
        public Dictionary<string, object> memberInfo { get; set; }

        public Dictionary<string, object> creatorUser { get; set; }
    }
    #endregion

    #region 交班单数据
    /// <summary>
    /// Collects the figures for the shift summary. Every query runs on the connection from
    /// SQLiteConn.GetInstance() and is limited to the current session id. The order-based queries
    /// count only orders with status 5 whose cancelStatus is either null, or -1 with a returnPrice
    /// above 0.
    /// </summary>
    public class SwitchData
    {
        public decimal payTypeTotal { get; set; }
        public decimal productTypeTotal { get; set; }
        public decimal productInfoTotal { get; set; }
        public decimal rechargePayTypeTotal { get; set; }

        public DataTable payTypeDetails { get; set; }

        public DataTable productTypeDetails { get; set; }
        public DataTable productInfoDetails { get; set; }
        public DataTable rechargePayTypeDetails { get; set; }

        public decimal cashPriceTotal { get; set; }
        public string endTime { get; set; }
        public string startTime { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// Every query runs here in the constructor, so creating a SwitchData reads the database
        /// immediately and the object reflects the session at that moment.
        /// </summary>
        public SwitchData()
        {
            payTypeDetails = getPayTypeData();
            payTypeTotal = getPayTypeTotal();            
            productTypeDetails = getProductTypeData();
            productTypeTotal = getProductTypeTotal();
            string isPrintProductInfo = AppSettingsUtils.Get("printProductInfoDetails");
            if (string.IsNullOrEmpty(isPrintProductInfo))
            {
                isPrintProductInfo = "false";
            }
            // Product detail rows are loaded only when the setting is exactly "true", which is
            // case-sensitive. Any other value leaves an empty table, and SwitchDocumentRenderer
            // then removes the product details section. The product total on the next line is
            // computed either way.
            if (isPrintProductInfo == "true")
            {
                productInfoDetails = getProductInfoData();
            }
            else
            {
                productInfoDetails = new System.Data.DataTable();
            }
            productInfoTotal = getProductInfoTotal();
            rechargePayTypeDetails = getRechargePayTypeData();
            rechargePayTypeTotal = getRechargePayTypeTotal();
            cashPriceTotal = getCashPriceTotal();
            setSwitchInfo();
        }

        /// <summary>
        /// Reads the name of the session's creator and the session's start and end times. It reads
        /// Rows[0] unconditionally, so the session row must exist. The stored times are cast to
        /// long before DateUtils.ConvertLongDateTime converts them.
        /// </summary>
        public void setSwitchInfo()
        {
            string strSql = "SELECT u.name,o.`createTime`,o.`endTime` FROM offlinesession o left join USER u on o.`creator` = u.`_id` " +
            @" WHERE o._id =  '" + R.currentSessionId + "' ";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            long startTime = (long)dt.Rows[0]["createTime"];
            // When endTime is NULL, the current local time is used as the end.
            if (dt.Rows[0]["endTime"] != DBNull.Value)
            {
                endTime = DateUtils.ConvertLongDateTime((long)dt.Rows[0]["endTime"]).ToString();
            }
            else
            {
                endTime = DateTime.Now.ToString();
            }
            this.startTime = DateUtils.ConvertLongDateTime(startTime).ToString();
            userName = dt.Rows[0]["name"] as string;
            // The left join yields a null name when the creator has no USER row, and that null is
            // replaced with an empty string.
            userName = userName == null ? "" : userName;
        }

        /// <summary>
        /// Adds two amounts for payType 6: the session's membercashlog sum and the order payments
        /// net of returns. UNION ALL keeps both one-row SUM results in a fixed order, so Rows[0] is
        /// the log sum and Rows[1] is the order sum.
        /// </summary>
        public decimal getCashPriceTotal()
        {
            string strSql = @"SELECT SUM(COUNT) FROM membercashlog WHERE offlineSessionId = '" + R.currentSessionId + "'"+
             @" AND payType = 6  UNION ALL
                    SELECT SUM(case when oi.returnPrice > oi.payMoney then 0 else oi.payMoney - oi.returnPrice end)  FROM orderinfo oi,offlinesessionorder oso WHERE oi._id = oso.orderId
                    AND oi.payType = 6 AND oso.sessionId = '" + R.currentSessionId + "' and " +
            " ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) ";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            decimal putcount = 0;
            decimal orderCount = 0;
            // SUM over no rows yields NULL, whose string is empty, so TryParse leaves 0. Example:
            // a log sum of 12.5 and an order sum of 30.34 give 42.84, which MyMath.Round takes to
            // one decimal as 42.8.
            decimal.TryParse(dt.Rows[0][0].ToString(), out putcount);
            decimal.TryParse(dt.Rows[1][0].ToString(), out orderCount);
            return MyMath.Round(putcount + orderCount, 1);
        }

        /// <summary>
        /// Totals all membercashlog counts for the session across every payType, which equals the
        /// sum of the third column of getRechargePayTypeData. An empty session gives 0.
        /// </summary>
        public decimal getRechargePayTypeTotal()
        {
            string strSql = @"SELECT SUM(COUNT) FROM membercashlog WHERE
            offlineSessionId =  '" + R.currentSessionId + "'";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            decimal allPrice = 0;
            decimal.TryParse(dt.Rows[0][0].ToString(), out allPrice);
            return MyMath.Round(allPrice, 1);
        }

        /// <summary>
        /// Returns one row per payType with its number of log entries and summed count. The
        /// renderer turns the payType column into a name through PayType.ToString.
        /// </summary>
        public DataTable getRechargePayTypeData()
        {
            string strSql = @"SELECT payType,COUNT(*) ,SUM(COUNT) FROM membercashlog WHERE
            offlineSessionId =  '" + R.currentSessionId + "' GROUP BY payType";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            return dt;
        }

        /// <summary>
        /// Net product sales: each item's price times (count minus returnCount), summed over
        /// qualifying orders. For example, price 8 with count 3 and returnCount 1 contributes 16.
        /// The inner join with productInfo drops items whose productId has no productInfo row.
        /// </summary>
        public decimal getProductInfoTotal()
        {
            string strSql = "SELECT ROUND(SUM(item.`price`* (item.`count`-item.`returnCount`)),1) AS allPrice FROM " +
                        @"orderInfo oi,offlinesessionorder oso,productInfo p,orderitem item WHERE item.`orderId` = oi.`_id` 
                        AND p.`_id` = item.`productId` AND oi.`_id` = oso.`orderId` 
                        AND  ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                        AND oso.sessionId = '" + R.currentSessionId + "'";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            decimal allPrice = 0;
            decimal.TryParse(dt.Rows[0][0].ToString(), out allPrice);
            return MyMath.Round(allPrice, 1);
        }

        /// <summary>
        /// Same figures as getProductInfoTotal, grouped by product name, so products that share a
        /// name are merged into one row.
        /// </summary>
        public DataTable getProductInfoData()
        {
            string strSql = "SELECT p.name,SUM((item.`count`-item.`returnCount`)) AS COUNT," +
                                @"ROUND(SUM(item.`price`* (item.`count`-item.`returnCount`)),1) AS allPrice FROM " +
                        @"orderInfo oi,offlinesessionorder oso,productInfo p,orderitem item WHERE item.`orderId` = oi.`_id` 
                        AND p.`_id` = item.`productId` AND oi.`_id` = oso.`orderId` 
                        AND ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                        AND oso.sessionId = '" + R.currentSessionId + "' GROUP BY p.name ";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            return dt;
        }

        /// <summary>
        /// Like getProductInfoTotal but also joins productType. Items whose product has no matching
        /// type are left out, so this total can differ from the product total.
        /// </summary>
        public decimal getProductTypeTotal()
        {
            string strSql = "SELECT ROUND(SUM(item.`price`* (item.`count`-item.`returnCount`)),1) AS allPrice FROM " +
                        @"orderInfo oi,offlinesessionorder oso,productInfo p,orderitem item,productType pt WHERE item.`orderId` = oi.`_id` 
                        AND p.`_id` = item.`productId` AND p.`typeId` = pt.`_id` AND oi.`_id` = oso.`orderId` 
                        AND ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                        AND oso.sessionId = '" + R.currentSessionId + "'";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            decimal allPrice = 0;
            decimal.TryParse(dt.Rows[0][0].ToString(), out allPrice);
            return MyMath.Round(allPrice, 1);
        }

        public DataTable getProductTypeData()
        {
            string strSql = "SELECT pt.name,SUM((item.`count`-item.`returnCount`)) AS COUNT," +
                        @"ROUND(SUM(item.`price`* (item.`count`-item.`returnCount`)),1) AS allPrice FROM " +
                        @"orderInfo oi,offlinesessionorder oso,productInfo p,orderitem item,productType pt WHERE item.`orderId` = oi.`_id` 
                        AND p.`_id` = item.`productId` AND p.`typeId` = pt.`_id` AND oi.`_id` = oso.`orderId` 
                        AND  ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                        AND oso.sessionId = '" + R.currentSessionId + "' GROUP BY pt.`name` ";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            return dt;
        }

        /// <summary>
        /// Sums, per order, payMoney minus returnPrice, using 0 when returnPrice is larger. For
        /// example, payMoney 20 with returnPrice 5 adds 15, while returnPrice 25 adds 0. The SQL
        /// rounds to one decimal before MyMath.Round is applied again.
        /// </summary>
        public decimal getPayTypeTotal()
        {
            string strSql = "SELECT ROUND(SUM(case when oi.returnPrice > oi.payMoney then 0 else oi.payMoney - oi.returnPrice end),1)  AS allPrice FROM " +
                @"orderInfo oi,offlinesessionorder oso WHERE oi.`_id` = oso.`orderId` 
               and  ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
              AND oso.sessionId = '" + R.currentSessionId + "'";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            decimal allPrice = 0;
            decimal.TryParse(dt.Rows[0][0].ToString(), out allPrice);
            return MyMath.Round(allPrice, 1);
        }

        /// <summary>
        /// Same per-order amount as getPayTypeTotal, grouped by payType and counted per order.
        /// SwitchDocumentRenderer checks for the payType column name to print a name instead of the
        /// code.
        /// </summary>
        public DataTable getPayTypeData()
        {
            string strSql = "SELECT oi.payType,COUNT(oi._id) AS COUNT," +
               @"ROUND(SUM(case when oi.returnPrice > oi.payMoney then 0 else oi.payMoney - oi.returnPrice end),1)  AS allPrice FROM " +
                @"orderInfo oi,offlinesessionorder oso WHERE oi.`_id` = oso.`orderId` 
               and  ((oi.`status` = 5 and oi.cancelStatus = -1 and oi.`returnPrice` > 0) or (oi.`status` = 5 and oi.`cancelStatus` is null)) 
                AND oso.sessionId = '" + R.currentSessionId + "' GROUP BY oi.payType ";
            DataTable dt = SQLiteConn.GetInstance().getDataTable(strSql);
            return dt;
        }

    }
    #endregion

    #region 打印交班单
    /// <summary>
    /// Fills the summary document. Each of the four DataTable properties is matched by name to a
    /// TableRowGroup in the XAML, and every data row becomes a table row with one bordered cell per
    /// column, in column order.
    /// </summary>
    class SwitchDocumentRenderer : IDocumentRenderer
    {
        public void Render(FlowDocument doc, object data)
        {
            SwitchData switchData = (SwitchData)data;
            Style cellStyle = doc.Resources["BorderedCell"] as Style;
            // These strings are both SwitchData property names and element names in
            // SwitchDocument.xaml, so renaming either side breaks the lookup. A name with no
            // matching property is skipped.
            string[] findNames = new string[] { "payTypeDetails", "productTypeDetails", "productInfoDetails", "rechargePayTypeDetails" };
            Type classType = switchData.GetType();
            foreach (string name in findNames)
            {
                System.Reflection.PropertyInfo p = classType.GetProperty(name);
                if (p == null)
                {
                    continue;
                }
                DataTable dt = (DataTable)p.GetValue(switchData, null);
                if (dt != null)
                {
                    TableRowGroup tg = doc.FindName(name) as TableRowGroup;
                    // Only the product details table removes its section when it is empty; any
                    // other empty table simply adds no rows to its group.
                    if (dt.Rows.Count == 0 && name == "productInfoDetails")
                    {
                        Section sec = (Section)doc.FindName("secProductDetails");
                        doc.Blocks.Remove(sec);
                    }
                    else
                    {
                        foreach (DataRow dr in dt.Rows)
                        {

                            TableRow tr = new TableRow();
                            foreach (DataColumn dc in dt.Columns)
                            {
                                string val = dr[dc.ColumnName].ToString();
                                // A column named payType holds numeric codes. Each is parsed with
                                // int.Parse and replaced by the text from PayType.ToString.
                                if (dc.ColumnName.Equals("payType"))
                                {
                                    val = PayType.ToString(int.Parse(val));
                                }
                                TableCell c = new TableCell(new Paragraph(new Run(val)));
                                c.Style = cellStyle;
                                tr.Cells.Add(c);
                            }
                            tg.Rows.Add(tr);
                        }
                    }
                }
            }
        }
    }
    #endregion

}
