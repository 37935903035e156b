/*
 * Runs a point-of-sale checkout page. A global keyboard hook turns scanner and keypad keystrokes
 * into barcode lookups, quantity edits, paging and shortcut clicks on the operation, payment,
 * member and print controls. All order lines live in the static table dt. reloadData recomputes
 * per-line prices and copies the current page's slice into currentPageData, which the grid binds
 * to. initPageControl picks the page to show and routes the pager's page change back into
 * reloadData. At checkout, createLocalOrderInfo must build R.orderInfo from dt and the payment
 * fields before CreateOrder announces the payment, stores the order, prints it and marks the order
 * as finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using lanrinia.DAO;
using System.Diagnostics;
using System.Speech.Synthesis;

namespace lanrinia
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>

    public partial class MainPage : Page
    {
        /// <summary>
        /// Row position within the current page to reselect after a reload; -1 means no remembered
        /// row, and reloadData then falls back to the first row.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Holds every line of the order in progress across all pages. It is static, so it outlives
        /// page instances and is read elsewhere as MainPage.dt or by reflection.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// The slice of dt for the page on screen. It has the same columns in the same order, so
        /// whole ItemArrays can be copied between the two tables.
        /// </summary>
        public static DataTable currentPageData = new DataTable();

        /// <summary>
        /// Absolute row index in dt that the next initPageControl call should bring into view and
        /// select. reloadData resets it to -1 once used.
        /// </summary>
        public static int selectAllIndex = -1;

        /// <summary>
        /// Timestamp of the last accepted scan, used by ScanProduct to drop a second Return that
        /// arrives within 500 units of the previous one.
        /// </summary>
        public static long privousScanTime = -1;

        /// <summary>
        /// Global keyboard hook that feeds hook_KeyUpEvent. It is installed in Page_Loaded and
        /// removed in MainWindow_Unloaded.
        /// </summary>
        private KeyboardHook hook = new KeyboardHook();

        public bool isClickAccount = false;

        /// <summary>
        /// Keypad buffer built from digit, period and backspace keys. Return then treats it as a
        /// barcode or as a quantity, and it is mirrored in the status message box.
        /// </summary>
        private System.Text.StringBuilder sb = new System.Text.StringBuilder();

        public MainPage()
        {
            InitializeComponent();           
        }
        /// <summary>
        /// Builds the schema only when dt has no columns yet, because the static tables keep their
        /// columns across page instances and adding them twice would throw. The columns get no
        /// type, so every value is stored as a string; that is why counts and prices are parsed
        /// with decimal.Parse and ids can be cast with (string).
        /// </summary>
        void initDataGrid()
        {




            if (dt.Columns.Count == 0)
            {
                dt.Columns.Add("productNo");
                dt.Columns.Add("name");
                dt.Columns.Add("count");
                dt.Columns.Add("sellPrice");
                dt.Columns.Add("_id");
                dt.Columns.Add("isDiscountStr");
                dt.Columns.Add("isWeighing");
                dt.Columns.Add("itemPrice");
                dt.Columns.Add("price");
                dt.Columns.Add("discount");
                dt.Columns.Add("isNeedMake");
                dt.Columns.Add("tagInfo");

                currentPageData.Columns.Add("productNo");
                currentPageData.Columns.Add("name");
                currentPageData.Columns.Add("count");
                currentPageData.Columns.Add("sellPrice");
                currentPageData.Columns.Add("_id");
                currentPageData.Columns.Add("isDiscountStr");
                currentPageData.Columns.Add("isWeighing");
                currentPageData.Columns.Add("itemPrice");
                currentPageData.Columns.Add("price");
                currentPageData.Columns.Add("discount");
                currentPageData.Columns.Add("isNeedMake");
                currentPageData.Columns.Add("tagInfo");
            }

            // Computes paging and shows the first page, which also triggers the first reloadData
            // through the pager callback.
            initPageControl();




        }

        /// <summary>
        /// Chooses the page to show and hands it to the pager, whose callback reloads the grid.
        /// Pass isAdd after appending a row so the view can move onto a new page that the row
        /// opened.
        /// </summary>
        public void initPageControl(bool isAdd = false)
        {
            int startIndex = pageControl.StartIndex;
            int endIndex = startIndex + pageControl.PageSize;
            int pageNo = pageControl.PageNo;
            // When a specific dt row must be shown, jump to its page if it falls outside the
            // current one. For example, with PageSize 10 and selectAllIndex 23, pageNo becomes
            // floor(2.3)+1 = 3 and selectedIndex becomes 3.
            if (selectAllIndex != -1)
            {
                if (selectAllIndex < startIndex || selectAllIndex >= endIndex)
                {
                    pageNo = (int)Math.Floor(selectAllIndex * 1.0 / pageControl.PageSize) + 1;
                    // TotalPage is read here before TotalNum is refreshed below, so this cap
                    // reflects the row count as it was before the latest change.
                    if (pageNo > pageControl.TotalPage)
                    {
                        pageNo = pageControl.TotalPage;
                    }
                }
                selectedIndex = selectAllIndex % pageControl.PageSize;

            }
            // After a row is appended to a page that already showed a full PageSize rows, move one
            // page further so the new row is visible. This combines with the cap above: 10 rows on
            // page 1, add an 11th, pageNo is capped back to 1, then bumped to 2.
            if (isAdd)
            {
                if (currentPageData.Rows.Count == pageControl.PageSize)
                {
                    pageNo++;
                }
            }
            // The pager must know the new total before goPage, so it can lay out the page count.
            pageControl.TotalNum = dt.Rows.Count;
            pageControl.goPageEvent = null;
            // Replaces any earlier callback so a page change runs reloadData once, whether it
            // comes from here, the arrow keys or the pager itself.
            pageControl.goPageEvent = (pageNo) =>
            {
                reloadData();
            };
            pageControl.goPage(pageNo);
        }

        /// <summary>
        /// Recalculates member, seller and line prices, then rebuilds the visible page from dt. It
        /// must run after any change to dt for the grid and totals to match.
        /// </summary>
        public void reloadData()
        {
            setMember();
            setSeller();
            setItemPrice();

            // setItemPrice has already written price columns into dt, so copying rows after it
            // carries the fresh values onto the page.
            currentPageData.Rows.Clear();

            int startIndex = pageControl.StartIndex;
            int endIndex = startIndex + pageControl.PageSize;
            // Clamps the slice on the last page. For example, 23 rows with PageSize 10 on page 3
            // copies indices 20 to 22.
            if (endIndex > dt.Rows.Count)
            {
                endIndex = dt.Rows.Count;
            }
            for (int i = startIndex; i < endIndex && dt.Rows.Count > 0; i++)
            {
                DataRow dataRow = currentPageData.NewRow();
                dataRow.ItemArray = dt.Rows[i].ItemArray;
                currentPageData.Rows.Add(dataRow);
            }


            dataGrid1.ItemsSource = currentPageData.AsDataView();

            // Totals are refreshed only after prices were recomputed, because the summary reads
            // the updated line values.
            refreshSummary();
            dataGrid1.Focus();
            DataGridUtils.SetCellBorderBottom(dataGrid1);
            // Restores the remembered row if it still exists on this page. Otherwise the first row
            // is selected, for example after deleting the last row of a shorter page.
            if (dataGrid1.Items.Count > 0)
            {
                if (selectedIndex != -1 && selectedIndex < currentPageData.Rows.Count)
                {
                    dataGrid1.SelectedIndex = selectedIndex;
                }
                else
                {
                    dataGrid1.SelectedIndex = 0;
                }
            }
            // Consumed: later reloads from plain paging must not jump back to this row.
            selectAllIndex = -1;

        }

        public void setSeller()
        {
            ctlOperation.SetSeller();
        }

        private void btnDel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The delete image sits inside a grid row, so its DataContext is that row's
            // DataRowView.
            DataRowView dr = (DataRowView)((Image)sender).DataContext;
            removeItem(dr);
            // removeItem already reloaded the grid. This second pass recomputes the total and the
            // page, so a page emptied by the deletion is left.
            initPageControl();
            // Stops the press from bubbling up to the grid row under the image.
            e.Handled = true;
        }

        private void btnPlus_Click(object sender, MouseButtonEventArgs e)
        {
            DataRowView dr = (DataRowView)((Image)sender).DataContext;
            addItemCount(dr);
            e.Handled = true;
        }

        private void btnMinus_Click(object sender, MouseButtonEventArgs e)
        {
            DataRowView dr = (DataRowView)((Image)sender).DataContext;
            minusItemCount(dr);
            e.Handled = true;
        }





        public void showDialog(UserControl control)
        {
            App.showPopWin(control);
        }
        /// <summary>
        /// Order matters: the hook is attached before the control cross-references, and these are
        /// in place before initDataGrid reloads data and the status and member controls refresh
        /// against each other.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            hook.KeyUpEvent += hook_KeyUpEvent;

            hook.SetHook();

            // The pay, operation and member controls call into each other through these
            // references, so they must be set before any status update or data reload.
            this.ctlPay.operationControl = this.ctlOperation;
            this.ctlPay.memberControl = this.ctlMember;
            this.ctlMember.payControl = this.ctlPay;

            initDataGrid();
            updateStatus();
            ctlMember.clearMember();

        }

        public void updateStatus()
        {
            ctlStatus.UpdateStatus();
            ctlPay.UpdateStatus();
            ctlMember.UpdateStatus();
        }


        public void printTicket(string orderId)
        {
            PrinterManager.printTicket(orderId);
        }





        /// <summary>
        /// Handles every key released anywhere in the system, but only while the main window is
        /// active. Escape closes an open popup. Up/Down move the selection and Left/Right change
        /// the page, in the popup when one is open and otherwise in this page. Function keys click
        /// toolbar buttons, and the remaining keys build or apply the keypad buffer.
        /// </summary>
        void hook_KeyUpEvent(Key key)
        {
            if (!App.mainWin.IsActive)
            {
                return;
            }
            // The popup background being visible is the sign that a dialog is open.
            bool dialogVisible = stpBG.Visibility == Visibility.Visible;

            if (dialogVisible)
            {
                if (key == Key.Escape)
                {
                    App.hidePopWin();
                    return;
                }

            }
            // Ctrl with Up/Down is left alone on the main grid, so the main grid only responds to
            // plain arrows.
            bool isModifier = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (key == Key.Up || key == Key.Down)
            {
                DataGrid dg = null;
                if (dialogVisible)
                {
                    // The open popup is expected to name its grid dataGrid1. If it has none,
                    // FindName returns null and the key is ignored.
                    UserControl uc = (UserControl)ccl.Content;
                    dg = (DataGrid)uc.FindName("dataGrid1");
                }
                else
                {
                    if (!isModifier)
                    {
                        dg = dataGrid1;
                    }
                }

                if (dg == null)
                {
                    return;
                }
                int itemCount = dg.Items.Count;
                if (itemCount > 0)
                {

                    // Wraps around in both directions. With 5 items, Up from 0 gives -1+5 = 4, and
                    // Down from 4 gives 5 % 5 = 0. With no selection (-1), Up gives -2+5 = 3.
                    int index = dg.SelectedIndex;
                    index += key == Key.Up ? -1 : 1;
                    index = index < 0 ? index + itemCount : index;
                    index = index % itemCount;
                    dg.SelectedIndex = index;
                }
            }
            else if (key == Key.Left || key == Key.Right)
            {
                var focusEl = Keyboard.FocusedElement;
                // Left/Right keep their caret role in any text box other than the one named
                // searchBox.
                if (focusEl != null && focusEl.GetType() == typeof(TextBox))
                {
                    TextBox tb = (TextBox)focusEl;
                    if (tb.Name != "searchBox")
                    {
                        return;
                    }
                }
                PageControl pc = pageControl;
                if (dialogVisible)
                {
                    UserControl uc = (UserControl)ccl.Content;
                    pc = (PageControl)uc.FindName("pageControl");
                    if (pc == null)
                    {
                        return;
                    }
                }
                // Same wrap-around over pages, using zero-based index. With 3 pages, Left on page
                // 1 goes to page 3, and Right on page 3 goes to page 1.
                int pageCount = pc.TotalPage;
                if (pageCount > 0)
                {
                    int index = pc.PageNo - 1;
                    index += key == Key.Left ? -1 : 1;
                    index = index < 0 ? index + pageCount : index;
                    index = index % pageCount;
                    pc.goPage(index + 1);
                }
            }
            else if (!dialogVisible)
            {
                // Function-key shortcuts act only when no popup is open, because they simulate
                // clicks on the main page's buttons.
                if (key == Key.F2)
                {
                    ViewUtils.raiseClickEvent(ctlOperation.btnMember);
                }
                else if (key == Key.F3)
                {
                    ViewUtils.raiseClickEvent(ctlOperation.btnSelectSeller);
                }
                else if (key == Key.F4)
                {
                    ViewUtils.raiseClickEvent(ctlOperation.btnProduct);
                }
                else if (key == Key.F5)
                {
                    ViewUtils.raiseClickEvent(ctlPay.btnCash);
                }
                else if (key == Key.F6)
                {
                    ViewUtils.raiseClickEvent(ctlPay.btnPos);
                }
                else if (key == Key.F7)
                {
                    ViewUtils.raiseClickEvent(ctlPay.btnAccount);
                }
                else if (key == Key.F8)
                {
                    ViewUtils.raiseClickEvent(ctlPay.btnWechat);
                }
                else if (key == Key.F9)
                {
                    ViewUtils.raiseClickEvent(ctlPay.btnAlipay);
                }
                else if (key == Key.F10)
                {
                    ViewUtils.raiseClickEvent(ctlPrint.btnPrint);
                }
                else if (key == Key.F11)
                {
                    this.btnSession_Click(null, null);
                }
                else if (key == Key.F12)
                {
                    this.clearMember();
                }
                else
                {
                    // Only digits, period and backspace go into the buffer, so its contents can
                    // only hold digits and at most one decimal point.
                    if ((key >= Key.D0 && key <= Key.D9)
                        || (key >= Key.NumPad0 && key <= Key.NumPad9) || key == Key.Decimal || key == Key.OemPeriod || key == Key.Back)
                    {
                        // Backspace on an empty buffer falls into the branch below, where the
                        // regex strips every character of "Back" and nothing is appended.
                        if (key == Key.Back && sb.Length > 0)
                        {
                            sb = sb.Remove(sb.Length - 1, 1);
                            ctlStatus.txtMessage.Text = sb.ToString();
                        }
                        else
                        {
                            // A leading point and a second point are rejected, so the buffer
                            // always parses as a decimal number.
                            if (sb.Length == 0 && (key == Key.Decimal || key == Key.OemPeriod))
                            {
                                return;
                            }
                            if (sb.ToString().Contains(".") && (key == Key.Decimal || key == Key.OemPeriod))
                            {
                                return;
                            }
                            if (key == Key.Decimal || key == Key.OemPeriod)
                            {
                                sb.Append(".");
                            }
                            else
                            {
                                // Key names carry one digit after letters, for example D5 or
                                // NumPad5, so removing the non-digits leaves "5".
                                var regex = new System.Text.RegularExpressions.Regex("[^\\d]+");
                                string str = regex.Replace(key.ToString(), "");
                                sb.Append(str);
                            }

                            ctlStatus.txtMessage.Text = sb.ToString();
                        }
                    }
                    else
                    {
                        // Return decides how to use the buffer. More than 5 characters with no
                        // point, or a buffer starting with "1234", is treated as a barcode. 1 to 5
                        // characters set the selected line's quantity. Anything else, including an
                        // empty buffer or a long value with a point, is rejected and cleared.
                        if (key == Key.Return)
                        {
                            if ((sb.Length > 5 && !(sb.ToString().Contains("."))) || sb.ToString().StartsWith("1234"))
                            {
                                ScanProduct();
                                return;
                            }
                            else
                            {
                                if (sb.Length > 0 && sb.Length <= 5)
                                {
                                    SetItemCount();
                                    return;
                                }
                                else
                                {
                                    App.showToast("无法识别的输入: " + sb.ToString() + ",如果想设置数量，请输入不超过5位的整数或小数");
                                    sb.Clear();
                                }
                            }
                        }
                        // Plus, minus and Delete act on the selected grid row. The helpers ignore
                        // a null row.
                        if (key == Key.OemPlus || key == Key.Add)
                        {
                            addItemCount((DataRowView)dataGrid1.SelectedItem);
                        }
                        else if (key == Key.OemMinus || key == Key.Subtract)
                        {
                            minusItemCount((DataRowView)dataGrid1.SelectedItem);
                        }
                        else if (key == Key.Delete)
                        {
                            removeItem((DataRowView)dataGrid1.SelectedItem);
                        }
                        else if (key == Key.N)//新建订单
                        {
                            // If the previous order already ended, its data is gone and no
                            // confirmation is needed. Otherwise the user must confirm before the
                            // current lines are discarded.
                            if (!R.orderEndClear)
                            {
                                ClickEvent yesClick = () =>
                                {
                                    resetAllStatus();
                                };
                                MsgBox.Show("新建订单会丢失现有订单数据，是否继续？", "提示", MessageIconType.WARING, MessageButtonType.OK_CANCEL, yesClick, null, null);

                            }
                            else
                            {
                                resetAllStatus();
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Closes the current popup by calling its closePage method by name. This works for any
        /// popup type that defines it.
        /// </summary>
        void closeDialog()
        {
            if (App.currentPopWin != null)
            {
                ReflectionUtils.invokeMethod(App.currentPopWin, "closePage", null);
            }
        }



        private void stpBG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            closeDialog();
        }

        //刷新合计区域
        public void refreshSummary()
        {
            ctlPay.RefreshSummary();
        }

        public void setMember()
        {
            ctlMember.setMember();

        }
        public void getMemberInfoByOnline()
        {
            ctlMember.getMemberInfoByOnline();
        }


        public void clearMember()
        {
            ctlMember.clearMember();
            refreshSummary();



        }

        /// <summary>
        /// Called after a successful checkout. It clears the lines and sets the flag so the next
        /// scan or session action performs the full reset. Meanwhile member, seller and R.orderInfo
        /// stay in place, for example for printing.
        /// </summary>
        public void orderEndStatus()
        {
            R.orderEndClear = true;
            resetStatus();
        }

        /// <summary>
        /// Full reset for a new order: lines, order info, seller, member and the collected and
        /// change fields. It then re-pages the empty table.
        /// </summary>
        public void resetAllStatus()
        {
            currentPageData.Rows.Clear();
            dt.Rows.Clear();
            this.dataGrid1.ItemsSource = currentPageData.AsDataView();
            R.orderInfo = null;
            ctlPay.ClearSeller();
            ctlMember.clearMember();
            ctlPay.txtCollect.Text = "0";
            ctlPay.txtChange.Text = "0";
            App.hidePopWin();
            initPageControl();

        }

        /// <summary>
        /// Lighter reset that only empties the lines and closes the popup. It keeps member, seller,
        /// payment fields and R.orderInfo.
        /// </summary>
        public void resetStatus()
        {
            currentPageData.Rows.Clear();
            dt.Rows.Clear();
            this.dataGrid1.ItemsSource = currentPageData.AsDataView();
            App.hidePopWin();
        }

        public void removeSessionList()
        {
            SelectSessionControl.removeSessionList();
        }
        /// <summary>
        /// Also reached from F11 with null arguments, which the body never reads.
        /// </summary>
        private void btnSession_Click(object sender, RoutedEventArgs e)
        {
            // A finished order is fully cleared before the session dialog opens, and the flag is
            // lowered so this happens once.
            if (R.orderEndClear)
            {
                R.orderEndClear = false;
                ReflectionUtils.invokeMethod(App.mainPage, "resetAllStatus");
            }
            SelectSessionControl sessionControl = new SelectSessionControl();
            showDialog(sessionControl);
        }

        private void Page_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the line behind the given row view and reloads.
        /// </summary>
        public void removeItem(DataRowView dr)
        {
            if (dr != null)
            {
                // When the last item is selected, select the one above it after deletion. With 4
                // items and index 3, selectedIndex becomes 2.
                selectedIndex = this.dataGrid1.SelectedIndex;
                if (selectedIndex >= this.dataGrid1.Items.Count - 1)
                {
                    selectedIndex = this.dataGrid1.Items.Count - 2;
                }
                string isWeighing = dr["isWeighing"].ToString();
                string colName = "_id";
                // Weighed rows are matched by their full scanned barcode, which
                // setScanWeighingProduct keeps unique within the order.
                if (isWeighing == "1")
                {
                    colName = "productNo";
                }

                string itemId = (string)dr[colName];
                // Only the first matching row is deleted; the break also leaves the loop before
                // the modified collection is enumerated again.
                foreach (DataRow r in dt.Rows)
                {
                    if (r[colName].Equals(itemId))
                    {
                        r.Delete();
                        break;
                    }
                }

                reloadData();
            }



        }




        /// <summary>
        /// Adds one to the line's quantity in dt and reloads. For example, a stored "1.0" becomes
        /// 2.0.
        /// </summary>
        public void addItemCount(DataRowView dr)
        {
            if (dr != null)
            {
                // Weighed rows take their count from the scanned label, and they share one _id.
                if (dr["isWeighing"].ToString() == "1")
                {
                    App.showToast("称重商品不可修改数量");
                    return;
                }
                selectedIndex = this.dataGrid1.SelectedIndex;
                string itemId = (string)dr["_id"];
                foreach (DataRow r in dt.Rows)
                {
                    if (r["_id"].Equals(itemId))
                    {
                        // Counts are stored as strings in the untyped column, so they are parsed
                        // before the arithmetic.
                        string countStr = r["count"].ToString();
                        decimal count = decimal.Parse(countStr);
                        count++;

                        r["count"] = count;
                        break;
                    }
                }
                reloadData();
            }
        }







        /// <summary>
        /// Subtracts one from the line's quantity but never goes below 1. For example, 3 becomes 2,
        /// 1 stays 1, and 1.5 becomes 0.5 and is raised to 1. Removing a line needs Delete or the
        /// delete button.
        /// </summary>
        public void minusItemCount(DataRowView dr)
        {
            if (dr != null)
            {
                // Weighed rows take their count from the scanned label, and they share one _id.
                if (dr["isWeighing"].ToString() == "1")
                {
                    App.showToast("称重商品不可修改数量");
                    return;
                }
                selectedIndex = this.dataGrid1.SelectedIndex;
                string itemId = (string)dr["_id"];
                foreach (DataRow r in dt.Rows)
                {
                    if (r["_id"].Equals(itemId))
                    {
                        string countStr = r["count"].ToString();
                        decimal count = decimal.Parse(countStr);
                        count--;
                        if (count < 1)
                        {
                            count = 1;
                        }
                        r["count"] = count;
                        break;
                    }
                }
                reloadData();
            }
        }


        /// <summary>
        /// Copies the count and tagInfo edited on the given row view back into the matching dt row,
        /// matched by _id, then reloads. Values come from dr, not from r.
        /// </summary>
        public void SetItemInfo(DataRowView dr)
        {
            if (dr != null)
            {
                selectedIndex = this.dataGrid1.SelectedIndex;

                string itemId = (string)dr["_id"];
                foreach (DataRow r in dt.Rows)
                {

                    if (r["_id"].Equals(itemId))
                    {
                        string countStr = dr["count"].ToString();
                        decimal count = decimal.Parse(countStr);

                        r["count"] = count;
                        r["tagInfo"] = dr["tagInfo"];

                        break;
                    }
                }
                reloadData();

            }

        }

        /// <summary>
        /// Applies the keypad buffer as the quantity of the selected line. For example, a buffer of
        /// "2.5" sets the count to 2.5. The buffer is cleared only when a matching row is found.
        /// </summary>
        public void SetItemCount()
        {
            selectedIndex = this.dataGrid1.SelectedIndex;
            DataRowView dr = (DataRowView)dataGrid1.SelectedItem;
            if (dr == null) return;

            string isWeighing = dr["isWeighing"].ToString();
            if (isWeighing == "1")
            {
                App.showToast("称重商品不可修改数量");
                return;
            }

            string productNo = (string)dr["productNo"];
            decimal count = 0;
            // The buffer holds only digits and one inner or trailing point, so a 1 to 5 character
            // value from hook_KeyUpEvent is parsed here.
            count = decimal.Parse(sb.ToString());
            if (count < 0)
            {
                count = 0.1m;
            }
            string itemId = dr["_id"].ToString();
            foreach (DataRow r in dt.Rows)
            {
                string rowId = r["_id"].ToString();
                if (rowId.Equals(itemId))
                {

                    r["count"] = count;
                    reloadData();
                    sb.Clear();
                    break;
                }
            }


        }

        /// <summary>
        /// Looks up the buffered barcode and adds the product to the order. A 13-character code is
        /// first tried as a weighed label, then as an ordinary product number. Several matches open
        /// a picker dialog, and no match shows a toast.
        /// </summary>
        private void ScanProduct()
        {
            ctlStatus.txtStatus.Text = "";
            long current = DateUtils.ConvertDataTimeLong(DateTime.Now);

            // A Return within 500 units of the previous scan is dropped and its buffer discarded.
            if (privousScanTime != -1)
            {
                if (current - privousScanTime < 500)
                {
                    sb.Clear();
                    return;
                }
            }
            privousScanTime = current;

            // The first scan after a finished order starts a fresh order before adding the
            // product.
            if (R.orderEndClear)
            {
                R.orderEndClear = false;
                ReflectionUtils.invokeMethod(App.mainPage, "resetAllStatus");
            }


            string productNo = sb.ToString();

            bool isWeighed = false;
            DataTable dtProduct = null;
            // A 13-character code is tried as a weighed label, whose characters 2 to 6 are the
            // product's weighingCode.
            if (productNo.Length == 13)
            {
                string weighCode = productNo.Substring(2, 5);

                // Both queries alias columns to exactly dt's schema and order, including count 1.0
                // and zeroed price fields, so the result row's ItemArray can be copied straight
                // into dt. Single quotes are doubled before the code goes into the SQL literal.
                string sql = "select productNo,name,1.0 as `count`,sellPrice,_id, case when isDiscount = 1 then '是' else '否' end  as isDiscountStr, case when isWeighing = 1 then 1 else 0 end  as isWeighing, 0.0 as itemPrice, 0.0 as price, 0.0 as discount,isNeedMake,'[]' as tagInfo  from " + BaseDAO.PRODUCT_INFO + " where isDeploy = 1 and isWeighing = 1 and weighingCode = '" + weighCode.Replace("'", "''") + "' ";
                dtProduct = SQLiteConn.GetInstance().getDataTable(sql);
                // Only a single match counts as weighed. Otherwise the same code is looked up as
                // an ordinary product number below.
                if (dtProduct.Rows.Count == 1)
                {
                    isWeighed = true;
                }
            }
            if (isWeighed)
            {
                // Characters 7 to 11 gain a point after their third digit; "12345" becomes
                // "123.45".
                string weighcountStr = productNo.Substring(7, 5).Insert(3, ".");
                decimal weigh = MyMath.RoundFloor(weighcountStr);
                decimal price = MyMath.Round(decimal.Parse(dtProduct.Rows[0]["sellPrice"].ToString()), 2);
                dtProduct.Rows[0]["productNo"] = productNo;
                // The count becomes that value divided by the unit price, to 3 places. For
                // example, 123.45 / 10.00 = 12.345, if the rounding helpers keep those digits.
                // When either value is not positive, the count stays 1.0.
                if (weigh > 0 && price > 0)
                {
                    dtProduct.Rows[0]["count"] = Math.Round(weigh / price, 3);
                }

                setScanWeighingProduct(dtProduct.Rows[0]);
            }
            else
            {
                // Falls through here for any non-13-character code, and for a 13-character code
                // that matched no single weighed product.
                string sql = "select productNo,name,1.0 as `count`,sellPrice,_id, case when isDiscount = 1 then '是' else '否' end  as isDiscountStr, case when isWeighing = 1 then 1 else 0 end  as isWeighing, 0.0 as itemPrice, 0.0 as price, 0.0 as discount,isNeedMake,'[]' as tagInfo from " + BaseDAO.PRODUCT_INFO + " where isDeploy = 1 and productNo = '" + productNo.Replace("'", "''") + "' ";


                dtProduct = SQLiteConn.GetInstance().getDataTable(sql);

                if (dtProduct.Rows.Count == 1)
                {
                    setScanProduct(dtProduct.Rows[0]);


                }
                else if (dtProduct.Rows.Count > 1)
                {
                    // Several products share this number, so the picker dialog receives all
                    // matching rows.
                    SelectScanProductControl sc = new SelectScanProductControl();
                    sc.dt = dtProduct;
                    showDialog(sc);
                }
                else
                {
                    App.showToast("未发现商品,商品条码" + productNo);
                }

            }
            // The buffer is cleared after every scan attempt, whatever its outcome.
            sb.Clear();
        }


        /// <summary>
        /// Adds a weighed line whose productNo holds the full scanned label. The same label may
        /// appear once per order, and scanning it again only shows a toast.
        /// </summary>
        public void setScanWeighingProduct(DataRow row)
        {
            string productNo = (string)row["productNo"];

            bool found = false;
            int rowIndex = 0;
            foreach (DataRow r in dt.Rows)
            {
                string rowProductNo = r["productNo"].ToString();
                if (rowProductNo.Equals(productNo))
                {
                    App.showToast("该笔订单中,此条码已经被扫过了");
                    return;

                }
                rowIndex++;
            }
            if (!found)
            {
                // The new row is appended at the end and made the row to reveal, so the view moves
                // to the last page.
                DataRow newRow = dt.NewRow();
                newRow.ItemArray = row.ItemArray;
                dt.Rows.Add(newRow);

                selectAllIndex = dt.Rows.Count - 1;
                initPageControl(true);
            }
            else
            {
                initPageControl();
            }


            this.ctlStatus.txtMessage.Text = "扫码成功 " + row["productNo"].ToString();
        }
        /// <summary>
        /// Adds a product by _id. If the order already has it, that line's count goes up by one and
        /// the line is revealed. Otherwise a new line with count 1.0 is appended.
        /// </summary>
        public void setScanProduct(DataRow row)
        {
            string itemId = (string)row["_id"];

            bool found = false;
            int rowIndex = 0;
            foreach (DataRow r in dt.Rows)
            {
                string rowId = r["_id"].ToString();
                if (rowId.Equals(itemId))
                {
                    found = true;
                    decimal count = decimal.Parse(r["count"].ToString());
                    r["count"] = count + 1;
                    // rowIndex counts from the start of dt, so it is the absolute index
                    // initPageControl needs to find the page.
                    selectAllIndex = rowIndex;
                    break;

                }
                rowIndex++;
            }
            if (!found)
            {
                DataRow newRow = dt.NewRow();
                newRow.ItemArray = row.ItemArray;
                dt.Rows.Add(newRow);

                selectAllIndex = dt.Rows.Count - 1;
                initPageControl(true);
            }
            else
            {
                initPageControl();
            }


            this.ctlStatus.txtMessage.Text = "扫码成功 " + row["productNo"].ToString();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.ctlStatus.txtStatus.Text = "扫码模式";
        }

        /// <summary>
        /// While a row is remembered, Return is marked handled so the DataGrid's own Enter
        /// navigation does not move the selection.
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {

                if (selectedIndex != -1)
                {
                    e.Handled = true;
                }
                return;




            }
        }












        /// <summary>
        /// Finalises the order prepared in R.orderInfo by createLocalOrderInfo. It announces the
        /// payment by speech, saves the order, its items, a sale counter per product and the
        /// session link, ends the order, then prints. storeReviceMoney is the cash handed over, or
        /// -1 when none applies. Any exception is reported by toast and logged.
        /// </summary>
        public void CreateOrder(decimal storeReviceMoney = -1, bool isScorePay = false)
        {
            try
            {
                List<Dictionary<string, object>> items = null;

                Dictionary<string, object> newOrder = null;
                // newOrder is the same dictionary as R.orderInfo, so later writes through either
                // name change one object.
                if (R.orderInfo != null)
                {
                    newOrder = R.orderInfo;

                }
                string pay = ctlPay.txtInputReceiveAmount.Text;
                string memberBalance = ctlMember.txtBalance.Text;
                int payType = ctlPay.currentPayType;
                decimal change = 0;
                if (payType == PayType.PAY_TYPE_GET_CASH)
                {
                    // Change is cash handed over minus the amount due. For example, 100 handed
                    // over against 87.5 gives 12.5.
                    change = storeReviceMoney - decimal.Parse(pay);
                    string changeText = change.ToString();
                    if (change == 0)
                    {
                        // A zero change is spoken as a word rather than the digit 0.
                        changeText = "零";
                    }
                    SpeakerUtils.Speak("收您" + storeReviceMoney + "元,找零" + changeText + "元");
                    SpeakerUtils.Speak("谢谢惠顾");
                }
                else if (payType == PayType.PAY_TYPE_POS)
                {
                    SpeakerUtils.Speak("支付成功，收您" + pay + "元，谢谢惠顾");
                }
                else if (payType == PayType.PAY_TYPE_ALIPAY)
                {
                    SpeakerUtils.Speak("支付成功,收您" + pay + "元,谢谢惠顾!");
                }
                else if (payType == PayType.PAY_TYPE_WECHAT)
                {
                    SpeakerUtils.Speak("支付成功,收您" + pay + "元,谢谢惠顾!");
                }
                else if (payType == PayType.PAY_TYPE_CASH)
                {
                    SpeakerUtils.Speak("支付成功,收您" + pay + "元,谢谢惠顾!");
                    ctlMember.speakBlance();
                }
                // Speech has already played when an order with no items returns here without
                // saving.
                items = (List<Dictionary<string, object>>)R.orderInfo["orderItems"];

                if (items.Count <= 0)
                {
                    return;
                }
                // For this payment type the amount paid is deducted from the member balance shown
                // on screen.
                if ((int)newOrder["payType"] == PayType.PAY_TYPE_CASH)
                {
                    newOrder["memberBalance"] = decimal.Parse(memberBalance) - decimal.Parse(pay);
                }
                if (storeReviceMoney != -1)
                {
                    newOrder["storeReviceMoney"] = storeReviceMoney;
                }

                newOrder["status"] = OrderStatus.ORDER_TYPE_END;
                // Orders paid by score are always marked as uploaded. Otherwise payment types
                // GET_CASH and POS are saved as not uploaded.
                if (!isScorePay)
                {
                    if (payType == PayType.PAY_TYPE_GET_CASH || payType == PayType.PAY_TYPE_POS)
                    {
                        newOrder["uploadStatus"] = false;
                    }
                    else
                    {
                        newOrder["uploadStatus"] = true;
                    }
                }
                else
                {
                    newOrder["uploadStatus"] = true;
                }


                // The sequence number is drawn from the open offline session before the order row
                // is inserted.
                R.orderInfo["seqNo"] = BaseDAO.getSeqNo((string)R.offlineSession["_id"]);
                BaseDAO.insert(BaseDAO.ORDER_INFO, newOrder);


                // Each item row is inserted, and its product's saleCount goes up by one per order
                // line, not by the quantity sold.
                foreach (var item in (List<Dictionary<string, object>>)newOrder["orderItems"])
                {
                    BaseDAO.insert(BaseDAO.ORDER_ITEM, item);
                    //保存销售数量
                    string productId = item["productId"].ToString();
                    Dictionary<string, object> prodDic = BaseDAO.getById(BaseDAO.PRODUCT_INFO, productId);
                    if (prodDic != null)
                    {
                        int saleCount = 0;
                        if (prodDic.ContainsKey("saleCount")&&prodDic["saleCount"]!=null)
                        {
                            saleCount = (int)prodDic["saleCount"];
                        }
                        prodDic["saleCount"] = saleCount+1;
                        BaseDAO.update(BaseDAO.PRODUCT_INFO,prodDic);
                    }

                }
                // Links the saved order to the current offline session.
                Dictionary<string, object> dicSessionOrder = new Dictionary<string, object>();
                dicSessionOrder["orderId"] = newOrder["_id"].ToString();
                dicSessionOrder["sessionId"] = R.offlineSession["_id"].ToString();
                dicSessionOrder["createTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);
                BaseDAO.insert(BaseDAO.OFFLINE_SESSION_ORDER, dicSessionOrder);




                // Clears the lines and sets orderEndClear, so the next scan or session action will
                // reset member and payment state.
                orderEndStatus();




                removeSessionList();



                // R.orderInfo still points at the saved order, so the ticket is printed for the
                // order just completed.
                R.orderInfo = newOrder;
                PrinterManager.printTicket(R.orderInfo["_id"].ToString());

                // For this payment type a modal window shows the amount received and the change.
                // It is sized to cover the main window.
                if (payType == PayType.PAY_TYPE_GET_CASH)
                {
                    ShowChangeWin win = new ShowChangeWin();

                    win.txtChange.Text = change.ToString();
                    win.txtReceive.Text = storeReviceMoney.ToString();
                    win.Owner = App.mainWin;
                    win.Width = App.mainWin.ActualWidth;
                    win.Height = App.mainWin.ActualHeight;
                    win.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // The order may be only partly saved when an exception occurs, because the inserts
                // above run one by one.
                App.showToast("收银出错，请联系系统管理员!");

                FileWrite.writeLog(e.StackTrace.ToString());
            }


        }

        /// <summary>
        /// Recomputes price, discount and itemPrice for every line in dt from sellPrice, count and
        /// the member discount rate. The rate applies only to lines whose isDiscountStr is the
        /// discounted value. For example, sellPrice 10, rate 0.85 and count 2 give price 8.5,
        /// discount 1.5 and itemPrice 17, if the rounding helpers keep those digits.
        /// </summary>
        public static void setItemPrice()
        {
            foreach (DataRow r in dt.Rows)
            {
                decimal discount = 1;
                // Without a member the rate stays 1, so every line takes the rounded sell price.
                if (R.member != null)
                {
                    discount = decimal.Parse(R.member["discount"].ToString());
                }

                decimal cnt = decimal.Parse(r["count"].ToString());


                string prdPrcStr = r["sellPrice"].ToString();

                decimal prdPrc = decimal.Parse(prdPrcStr);


                string productIsDiscount = r["isDiscountStr"].ToString();
                decimal rawItemPrice = 0;


                decimal prc = 0;
                if (discount < 1 && productIsDiscount == "是")
                {
                    prc = MyMath.RoundFloor(prdPrc * discount);
                }
                else
                {
                    prc = MyMath.Round(prdPrc, 1);
                }
                r["price"] = prc;
                // The discount column holds the per-unit difference between list and charged
                // price, not a line total.
                r["discount"] = prdPrc - prc;

                // The line total is floored first and then rounded to one decimal place.
                rawItemPrice = MyMath.RoundFloor(prc * cnt);
                r["itemPrice"] = MyMath.Round(rawItemPrice, 1);
            }
        }
        /// <summary>
        /// Builds R.orderInfo from the payment fields, member, seller and every line of dt.
        /// CreateOrder needs this to have run first. storeReviceMoney is recorded only when
        /// positive.
        /// </summary>
        public void createLocalOrderInfo(decimal storeReviceMoney = -1)
        {
            Dictionary<string, object> newOrder = new Dictionary<string, object>();
            // A GUID without dashes gives a 32-character order id.
            newOrder["_id"] = System.Guid.NewGuid().ToString().Replace("-", "");
            newOrder["createTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);
            if (R.member != null)
            {
                newOrder["memberId"] = R.member["_id"].ToString();
            }
            else
            {
                // "-1" marks an order without a member.
                newOrder["memberId"] = "-1";
            }
            newOrder["creator"] = R.user["_id"].ToString();
            if (R.sellerUser != null)
            {
                newOrder["saleUserId"] = R.sellerUser["_id"].ToString();
            }
            int payType = ctlPay.currentPayType;
            newOrder["payType"] = payType;
            // These fields are parsed from the pay control's text boxes, so they must hold
            // numbers, or decimal.Parse throws.
            decimal money = decimal.Parse(ctlPay.txtInputReceiveAmount.Text);

            decimal discount = 1;
            newOrder["payMoney"] = money;

            decimal productPrice = decimal.Parse(ctlPay.txtTotalAmount.Text);
            decimal receiveMoney = decimal.Parse(ctlPay.txtReceiveAmount.Text);
            // totalPrice is the amount to receive, while productPrice below keeps the undiscounted
            // total shown on screen.
            newOrder["totalPrice"] = receiveMoney;
            if (storeReviceMoney > 0)
            {
                newOrder["storeReviceMoney"] = storeReviceMoney;
            }
            newOrder["totalCount"] = decimal.Parse(ctlPay.txtCount.Text);
            if (R.member != null)
            {

                discount = decimal.Parse(R.member["discount"].ToString());


            }
            newOrder["discount"] = discount;
            List<Dictionary<string, object>> orderItems = new List<Dictionary<string, object>>();

            // Reads the static dt of the current main page by reflection, which is the line table
            // this class fills.
            DataTable dataTable = (DataTable)ReflectionUtils.getStaticFieldValue(App.mainPage.GetType(), "dt");
            foreach (DataRow dr in dataTable.Rows)
            {
                decimal count = decimal.Parse(dr["count"].ToString());
                decimal sellPrice = decimal.Parse(dr["sellPrice"].ToString());
                Dictionary<string, object> orderItem = new Dictionary<string, object>();
                orderItem["productId"] = dr["_id"].ToString();
                orderItem["name"] = dr["name"].ToString();
                orderItem["productNo"] = dr["productNo"].ToString();
                orderItem["orderId"] = newOrder["_id"].ToString();
                orderItem["count"] = count;
                orderItem["sellPrice"] = sellPrice;
                orderItem["itemPrice"] = dr["itemPrice"];
                orderItem["price"] = dr["price"];
                orderItem["discount"] = dr["discount"];
                orderItem["returnCount"] = 0;
                // Line breaks and spaces are removed from the tag JSON before it is stored.
                orderItem["tagInfo"] = dr["tagInfo"].ToString().Replace("\r\n", "").Replace(" ", "");


                orderItems.Add(orderItem);
            }
            newOrder["orderItems"] = orderItems;
            newOrder["productPrice"] = MyMath.Round(productPrice, 1);

            // The discount amount is recorded only when the totals differ. For example, 100 total
            // and 95 to receive gives 5.
            if (productPrice != receiveMoney)
            {
                newOrder["discountMoney"] = MyMath.Round(productPrice - receiveMoney, 2);
            }

            decimal scoreDiscount = 0;
            // Score fields are added only when the member record carries useScore greater than
            // zero.
            if (R.member != null && R.member.ContainsKey("useScore"))
            {

                int useScore = (int)R.member["useScore"];
                if (useScore > 0)
                {
                    scoreDiscount = decimal.Parse(ctlPay.txtScoreDeduction.Text);
                    newOrder["scoreRule"] = R.member["scoreRule"];
                    newOrder["useScore"] = useScore;
                    newOrder["scoreMoney"] = scoreDiscount;
                    newOrder["useScoreMoney"] = scoreDiscount;
                }


            }
            // Whatever the payment is short of the amount to receive, after score money, is kept
            // as deductMoney. For example, 95 to receive, 90 paid and 3 of score give 2.
            if (receiveMoney != money)
            {
                newOrder["deductMoney"] = MyMath.Round(receiveMoney - money - scoreDiscount, 1);
            }

            // Same upload rule as CreateOrder uses for non-score payments.
            if (payType == PayType.PAY_TYPE_GET_CASH || payType == PayType.PAY_TYPE_POS)
            {
                newOrder["uploadStatus"] = false;
            }
            else
            {
                newOrder["uploadStatus"] = true;
            }
            newOrder["isTableOrder"] = false;

            R.orderInfo = newOrder;



        }

        /// <summary>
        /// Removes the global hook so keystrokes stop reaching this page after it is unloaded.
        /// </summary>
        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            hook.UnHook();
        }

        /// <summary>
        /// 清空
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {

            // On confirmation the pager goes back to page 1 before the table is emptied and paging
            // is rebuilt. Member and payment state are kept.
            ClickEvent yesClick = () =>
            {
                this.pageControl.PageNo = 1;
                MainPage.dt.Rows.Clear();
                initPageControl();
            };
            MsgBox.Show("确认要清空所有商品?", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, yesClick, null, null);
        }

        /// <summary>
        /// Opens the line editor popup for the clicked row. Weighed lines are refused, because
        /// their quantity comes from the label. The editor's result is expected to come back
        /// through SetItemInfo.
        /// </summary>
        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataRowView drv = (DataRowView)dataGrid1.SelectedItem;
            if (drv == null) return;

            string isWeighing = drv["isWeighing"].ToString();
            if (isWeighing == "1")
            {
                App.showToast("称重商品不可调整数量");
                return;
            }
            TableItemControl ti = new TableItemControl();
            ti.drv = drv;
            App.showPopWin(ti);



        }
    }
}
