/*
 * Shows one order's items in a popup and lets the user either view them, return some or all of
 * them, or confirm a pickup. When a pickup order JObject is passed in, the control is in pickup
 * mode: it lists that order's items and posts a pickup confirmation over HTTP. Otherwise it works
 * on a local order, and isDetail switches between a read-only detail view and a return view. In
 * the return view, the plus and minus handlers edit returnCount in the shared DataTable dt.
 * confirmReturn then writes those counts and a computed refund back through BaseDAO. On load a
 * click on btnDetail is simulated, so the detail view is the first one shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using System.Windows.Media;
using lanrinia.DAO;

namespace lanrinia
{
    /// <summary>
    /// OrderDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class OrderDetailControl : UserControl
    {
        /// <summary>
        /// Non-null only in pickup mode, and nearly every handler branches on it to choose between
        /// pickup and order behaviour.
        /// </summary>
        private JObject pickupOrder = null;
        private JArray orderItems;
        /// <summary>
        /// Loaded only when an orderId is given, so the return view, which reads totalPrice and
        /// payMoney from it, relies on orderId being set.
        /// </summary>
        private Dictionary<string, object> orderInfo = null;
        private string itemsSql = null;
        /// <summary>
        /// Rows behind dataGrid1, shared by reloadData, showOrderItems, the plus/minus handlers and
        /// confirmReturn.
        /// </summary>
        private DataTable dt = null;
        private string phone;
        /// <summary>
        /// Set by reloadData when the paid amount differs from the total; confirmReturn then forces
        /// every row to a full return.
        /// </summary>
        private bool isAllReturn = false;
        public string orderId;
        /// <summary>
        /// True while the detail view is shown; the two tab handlers use it to ignore clicks on the
        /// tab that is already active.
        /// </summary>
        private bool isDetail = false;
        public OrderDetailControl(string orderId, JObject pickupOrder,string phone)
        {
            InitializeComponent();
            this.orderId = orderId;
            if (this.orderId != null)
            {
                this.orderInfo = BaseDAO.getById(BaseDAO.ORDER_INFO, this.orderId);
            }
            if (pickupOrder != null)
            {
                this.pickupOrder = pickupOrder;
                this.orderItems = (JArray)this.pickupOrder["orderItems"];
                this.phone = phone;
            }
         }


        /// <summary>
        /// Loads the order's rows from SQLite and sets which grid columns and confirm button state
        /// fit the current view and the order's return state.
        /// </summary>
        private void reloadData()
        {
           

            this.dataGrid1.Columns[3].Visibility = Visibility.Visible;

            // Joins each item to its product to get an isWeighing flag of 1 or 0; single quotes in
            // orderId are doubled, and a null orderId becomes an empty string.
            itemsSql = "select oi.*,case when pi.isWeighing = 1 then 1 else 0 end  as isWeighing from OrderItem oi inner join ProductInfo pi on oi.productId = pi._id where oi.orderId = '" + (orderId ?? "").Replace("'", "''") + "'";


            dt = SQLiteConn.GetInstance().getDataTable(itemsSql);



            dataGrid1.ItemsSource = dt.AsDataView();


            // In the detail view, column 4 and the confirm button are hidden, so nothing can be
            // edited.
            if (isDetail)
            {
                this.dataGrid1.Columns[4].Visibility = Visibility.Hidden;
                btnConfirm.Visibility = Visibility.Hidden;
            }
            else
            {
                // Any row with returnCount above zero means the order was already returned, and
                // the else branch below locks the button as done.
                bool hasReturnCount = false;
                foreach (DataRow dr in dt.Rows)
                {
                    decimal returnCount = decimal.Parse(dr["returnCount"].ToString());
                    if(returnCount > 0)
                    {
                        hasReturnCount = true;
                        break;
                    }
                }
                btnConfirm.Visibility = Visibility.Visible;
                if(!hasReturnCount)
                {
                    this.dataGrid1.Columns[4].Visibility = Visibility.Visible;

                    decimal totalPrice = 0;
                    if (orderInfo["totalPrice"] != null)
                    {
                        decimal.TryParse(orderInfo["totalPrice"].ToString(), out totalPrice);
                    }

                    decimal payMoney = 0;

                    if (orderInfo["payMoney"] != null)
                    {
                        decimal.TryParse(orderInfo["payMoney"].ToString(), out payMoney);
                    }

                    // A total that differs from the amount paid (for example totalPrice 25.3,
                    // payMoney 25.0) hides the per-item column and marks the order as
                    // all-or-nothing.
                    if(totalPrice != payMoney)
                    {
                        dataGrid1.Columns[4].Visibility = Visibility.Hidden;
                        this.isAllReturn = true;
                    }
                }
                else
                {
                    this.dataGrid1.Columns[4].Visibility = Visibility.Hidden;
                    btnConfirm.IsEnabled = false;
                    btnConfirm.Content = "退货成功";
                }
            }
            DataGridUtils.SetCellBorder(dataGrid1);
        }

        /// <summary>
        /// Refreshes the page stored in Tag, which must be a SwitchPage, then hides the popup. An
        /// order list is reloaded, while a pickup list is re-queried for the same phone.
        /// </summary>
        public void closePage()
        {
            SwitchPage switchPage = (SwitchPage)this.Tag;
            if(this.pickupOrder == null)
            {
                switchPage.reloadData();
            }
            else
            {
                switchPage.queryPickupOrder(this.phone);
            }
            
            App.hidePopWin();

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (this.pickupOrder != null)
            {
                btnReturn.Visibility = Visibility.Hidden;
                btnDetail.Visibility = Visibility.Hidden;
            }

            // Simulated click so the detail view loads at start; isDetail is still false here, so
            // the handler does not return early.
            ViewUtils.raiseClickEvent(btnDetail);


        }

        /// <summary>
        /// Switches to the detail view, recolours the two tab buttons to mark it active, and fills
        /// the grid from the database or from the pickup JSON.
        /// </summary>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            btnConfirm.IsEnabled = true;


            btnConfirm.IsEnabled = true;
            if (isDetail)
            {
                return;
            }
            isDetail = true;

            btnDetail.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnDetail.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;

            btnReturn.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnReturn.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            if (this.pickupOrder == null)
            {
                reloadData();
            }
            else
            {
                showOrderItems();
            }
            

        }


        /// <summary>
        /// Builds a four-column table from the pickup order's JSON items instead of querying the
        /// database, hides columns 3 and 4, and relabels the confirm button for pickup.
        /// </summary>
        private void showOrderItems()
        {
            dt = new DataTable();
            dt.Columns.Add("_id");
            dt.Columns.Add("name");
            dt.Columns.Add("price");
            dt.Columns.Add("count");
            foreach (JObject item in orderItems)
            {
                DataRow dr = dt.NewRow();
                dr["_id"] = item["_id"];
                dr["name"] = item["name"];
                dr["price"] = item["price"];
                dr["count"] = item["count"];
                dt.Rows.Add(dr);
            }
            dataGrid1.ItemsSource = dt.AsDataView();
            this.dataGrid1.Columns[3].Visibility = Visibility.Hidden;
            this.dataGrid1.Columns[4].Visibility = Visibility.Hidden;
            DataGridUtils.SetCellBorder(dataGrid1);
            btnConfirm.Visibility = Visibility.Visible;
            btnConfirm.Content = "确认提货";
        }

        /// <summary>
        /// Switches from the detail view to the return view. It does nothing if the return view is
        /// already active, because isDetail is then false.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            btnConfirm.IsEnabled = true;
            if (!isDetail)
            {
                return;
            }
            isDetail = false;
            btnDetail.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            btnDetail.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            btnReturn.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            btnReturn.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;


            reloadData();


        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (this.pickupOrder == null)
            {
                this.confirmReturn();
            }
            else
            {
                this.confirmPickup();
            }
            
        }

        /// <summary>
        /// 确认提货
        /// </summary>
        private void confirmPickup()
        {
            
            JObject jParam = new JObject();
            // The pickup order's own id, as orderId may be null in pickup mode.
            jParam["_id"] = this.pickupOrder["_id"];
            jParam["phone"] = this.phone;
            // Both callbacks update the UI through Dispatcher.Invoke so that the controls are
            // touched on the control's own thread.
            HttpTaskService.postData(string.Format(R.pickup_order_url), jParam,HttpVerb.POST,(Response resp) => {

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MsgBox.Show("提货成功!", "提示", MessageIconType.SUCCESS,MessageButtonType.DONE,null,null,null);
                    this.btnConfirm.Content = "提货成功";
                    // Disabling the button after success stops the same pickup from being posted
                    // twice from this popup.
                    this.btnConfirm.IsEnabled = false;
                }));


            }, (HttpStatusCode status, String msg) => {

                this.Dispatcher.Invoke(new Action(() =>
                {
                    App.showToast(msg);
                }));

            });

        }

        /// <summary>
        /// Checks that at least one item is marked for return, then asks for confirmation. On
        /// confirm, it saves each item's returnCount and the order's refund and cancel status.
        /// </summary>
        private void confirmReturn()
        {

            bool hasReturnCount = false;

            foreach (DataRow dr in dt.Rows)
            {
                // For all-or-nothing orders every row's returnCount is overwritten with its full
                // count, so the check below passes even if nothing was picked.
                if (isAllReturn)
                {
                    dr["returnCount"] = dr["count"];
                }
                decimal returnCount = decimal.Parse(dr["returnCount"].ToString());
                decimal count = decimal.Parse(dr["count"].ToString());
                if (returnCount > 0)
                {
                    hasReturnCount = true;
                }
            }
            // With no rows, or no row above zero, the method stops here; this is also what keeps
            // orderId non-null inside the callback.
            if(!hasReturnCount)
            {
                App.showToast("请选择要退货的商品!");
                return;
            }
            // Handed to the OK/Cancel message box below, so the database writes happen only after
            // the user confirms.
            ClickEvent e = new ClickEvent(() =>
            {

                btnConfirm.IsEnabled = false;
                string orderId = null;
                decimal totalPrice = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    // Every row comes from the same order because the load query filters on
                    // orderId, so the last row's value is the order id.
                    orderId = dr["orderId"].ToString();
                    string isWeighing = dr["isWeighing"].ToString();
                    decimal count = decimal.Parse(dr["count"].ToString());
                    decimal returnCount = 0;
                    returnCount = decimal.Parse(dr["returnCount"].ToString());
                    // Weighed items are returned whole: any positive returnCount becomes the full
                    // count, and the line's itemPrice is refunded.
                    if (isWeighing == "1")//称重的需要特殊计算
                    {
                        if (returnCount > 0)
                        {
                            returnCount = count;
                            totalPrice += decimal.Parse(dr["itemPrice"].ToString());
                        }

                    }
                    else
                    {
                        decimal price = decimal.Parse(dr["price"].ToString());
                        // Other items refund the unit price rounded to one decimal, times the
                        // count, rounded again; for example price 2.5 and returnCount 3 gives 7.5.
                        totalPrice += MyMath.Round(MyMath.Round(price, 1) * returnCount, 1);
                    }
                    if (returnCount > 0)//修改实际退货数量
                    {
                        string id = dr["_id"].ToString();
                        Dictionary<string, object> orderItem = BaseDAO.getById(BaseDAO.ORDER_ITEM, id);
                        orderItem["returnCount"] = returnCount;
                        BaseDAO.update(BaseDAO.ORDER_ITEM, orderItem);
                    }
                }

                Dictionary<string, object> order = BaseDAO.getById(BaseDAO.ORDER_INFO, orderId);

                if (order["scoreMoney"] != null)
                {
                    // Score money is taken off the refund; for example 7.5 minus 1.0 gives a
                    // returnPrice of 6.5.
                    totalPrice = totalPrice - decimal.Parse(order["scoreMoney"].ToString());


                }
                order["returnPrice"] = totalPrice;

                order["cancelStatus"] = OrderStatus.CANCEL_STATUS_YES;
                order["uploadStatus"] = 0;
                order["retryCount"] = 0;
                BaseDAO.update(BaseDAO.ORDER_INFO, order);
                btnConfirm.Content = "退货成功";
                // After the reload, the saved returnCount values make reloadData disable the
                // button as already returned.
                reloadData();

            });


            if (this.isAllReturn)
            {
                MsgBox.Show("该笔订单使用了抹零或积分抵扣、优惠券等优惠，必须全部退款，请确认!", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, e, null, null);
            }
            else
            {
                MsgBox.Show("只能退货一次，请确认!", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, e, null, null);
            }

        }

        /// <summary>
        /// Raises the clicked row's return count by one, capped at the ordered count (for example
        /// count 2 and returnCount 2 stays 2). A weighed product is set straight to its full count.
        /// </summary>
        private void btnPlus_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            DataRowView dr = (DataRowView)((Image)sender).DataContext;
            decimal returnCount = decimal.Parse(dr["returnCount"].ToString());
            decimal count = decimal.Parse(dr["count"].ToString());

            string isWeighing = dr["isWeighing"].ToString();
            if (isWeighing == "1")
            {
                returnCount = count;
                // Weighed items are all-or-nothing, so every row with the same productId is set to
                // its full count as well.
                setOtherItemToAllReturn(dr["productId"].ToString());
            }
            else
            {
                returnCount = returnCount + 1;

                if (returnCount > count)
                {
                    returnCount = count;
                }
            }


            dr["returnCount"] = returnCount;


        }

        /// <summary>
        /// Clears returnCount on every row of the given product, keeping the rows of a weighed
        /// product in step.
        /// </summary>
        private void setOtherItemToNotReturn(string productId)
        {
            foreach (DataRow dr in dt.Rows)
            {
                string id = dr["productId"].ToString();
                if(id == productId)
                {
                    dr["returnCount"] = 0;
                }
            }



        }

        /// <summary>
        /// Sets every row of the given product to return its full ordered count.
        /// </summary>
        private void setOtherItemToAllReturn(string productId)
        {
            foreach (DataRow dr in dt.Rows)
            {
                string id = dr["productId"].ToString();
                if (id == productId)
                {
                    decimal count = decimal.Parse(dr["count"].ToString());
                    dr["returnCount"] = count;
                }
            }
        }

        /// <summary>
        /// Lowers the row's return count by one, stopping at zero. A weighed product is cleared
        /// outright, together with its other rows.
        /// </summary>
        private void btnMinus_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataRowView dr = (DataRowView)((Image)sender).DataContext;
            decimal returnCount = decimal.Parse(dr["returnCount"].ToString());
            decimal count = decimal.Parse(dr["count"].ToString());
          

            string isWeighing = dr["isWeighing"].ToString();
            if (isWeighing == "1")
            {
                returnCount = 0;
                setOtherItemToNotReturn(dr["productId"].ToString());
            }
            else
            {
                returnCount = returnCount - 1;

                if (returnCount < 0)
                {
                    returnCount = 0;
                }
            }


            dr["returnCount"] = returnCount;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.closePage();
        }

        /// <summary>
        /// Prints the pickup ticket from the JSON in pickup mode, otherwise the order ticket by
        /// orderId.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (this.pickupOrder != null)
            {
                PrinterManager.printPickupOrderTicket(this.pickupOrder);
            }
            else
            {
                PrinterManager.printTicket(this.orderId);
            }
        }
    }
}
