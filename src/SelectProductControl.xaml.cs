/*
 * Shows a product-picker popup: a left type menu, a search box and a paged grid of products, where
 * choosing a row adds that product to the main page's order table. On load, the control picks a
 * data source: the server when the main page is a TablePage on a client, and the local database
 * otherwise, in which case it also hooks up the shared sync services. initProductType fills the
 * type menu and calls initPageControl, which counts matching products and makes reloadData the
 * only page handler. Search text, menu clicks and a finished sync all rerun initPageControl from
 * page 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanrinia
{
    /// <summary>
    /// SelectProductControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectProductControl : UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares one running sync task and its event
        /// slots.
        /// </summary>
        static SyncDataService syncProductInfoService = SyncManager.CreateSyncProductInfo();
        static SyncDataService syncProductTypeService = SyncManager.CreateSyncProductType();
        /// <summary>
        /// Set in UserControl_Loaded; every query in this control goes through it, so it must be
        /// set before initProductType runs.
        /// </summary>
        private ITableDataSource dataSource = null;
        /// <summary>
        /// Search text used as the query filter; null when the search box is empty.
        /// </summary>
        private string condition = null;
        private List<Dictionary<String, object>> typeListData = null;
        public SelectProductControl()
        {
            this.InitializeComponent();
        }
       
        /// <summary>
        /// Sizes the pager from the count that matches the current search and menu type, then jumps
        /// to page 1. The handler list is cleared before subscribing so repeated calls leave
        /// exactly one reloadData handler.
        /// </summary>
        private void initPageControl() {
            string selectedType = leftMenu.getSelectedType();
            //取得总数量
            long totalNum=dataSource.getProductInfoCount(this.condition,selectedType);
            this.pageControl.TotalNum = (int)totalNum;

            this.pageControl.goPageEvent = null;
            this.pageControl.goPageEvent += delegate(int pageNo) {
                reloadData();
            };
            
            //goPage
            pageControl.goPage(1);
        }

        private void reloadData() {
            //分页数据
            string selectedType = leftMenu.getSelectedType();
            int start = this.pageControl.StartIndex;
            // The limit string is "start,size"; for example, start 20 with page size 10 gives
            // "20,10".
            string limit = start + "," + this.pageControl.PageSize;

            DataTable   dt=dataSource.getProductInfoList(this.condition, selectedType, limit);
            // These display-only columns are added here and later copied into the order row when a
            // product is picked.
            dt.Columns.Add("isDiscountStr");
            dt.Columns.Add("count");
            foreach (DataRow dr in dt.Rows)
            {
                // A database null converts to an empty string, so missing numbers also end up
                // shown as the placeholder.
                string productNo = dr["productNo"] == null ? string.Empty : dr["productNo"].ToString();
                dr["productNo"] = productNo == string.Empty ? "无编号" : productNo;

                bool? isdiscount = (dr["isDiscount"] == DBNull.Value ? false : bool.Parse(dr["isDiscount"].ToString()));
                if (isdiscount == null) isdiscount = false;
                dr["isDiscountStr"] = (isdiscount == true ? "是" : "否");

                // Normalizes isNeedMake to a real bool, with null read as false.
                bool isNeedMake = (dr["isNeedMake"] == DBNull.Value ? false : bool.Parse(dr["isNeedMake"].ToString()));
                dr["isNeedMake"] = isNeedMake;
            }
            this.dataGrid1.ItemsSource=dt.AsDataView();
            Common.DataGridUtils.SetCellBorderBottom(dataGrid1);

            // Preselecting the first row lets Return add a product without a click.
            if (this.dataGrid1.Items.Count>0) {
                this.dataGrid1.SelectedIndex = 0;
            }
      }

        /// <summary>
        /// Closes the popup this control is hosted in.
        /// </summary>
        public void closePage(){
            App.hidePopWin();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //客户端情况下，从服务器读取菜品信息
            if (App.mainPage is TablePage) {
                // Clients read products from the server and cannot resync them, so the refresh
                // area is hidden and no sync handlers are attached.
                if (R.isClient) {
                    dataSource = new TableDataSourceByServer();
                    this.refreshContent.Visibility = Visibility.Collapsed;//屏蔽客户机刷新菜品信息的功能
                }

            }

            if (dataSource == null)
            {
                dataSource = new TableDataSourceByDB();
                initSyncService();
            }
            // Runs after the data source is chosen because it queries it at once.
            initProductType();

            //移动鼠标焦点  
            this.searchBox.Focus();
            this.searchBox.SelectAll();
        }
        //refersh-data
        private void initSyncService() {
            // Sync callbacks are marshalled through the Dispatcher before touching controls. On
            // success, the types, menu and pages are rebuilt from the new data; on failure, the
            // refresh button is enabled again.
            SyncDoneEvent syncDone = new SyncDoneEvent(delegate(Exception ex) {
               this.Dispatcher.Invoke(new Action(delegate() {
                     if (ex == null)
                    {
                        App.showToast("商品同步成功!");
                        stopRefreshView();
                        initProductType();
                        this.leftMenu.initMenu();
                        this.initPageControl();
                    }
                    else
                    {
                        this.refreshBtn.IsEnabled = true;
                        App.showToast("同步数据失败，请检查网络再试");
                        stopRefreshView();
                    }

                    //进度条置空
                     this.spProcessBar.Visibility = Visibility.Collapsed;
               }));
               
            });
            // Progress is startIndex/totalNum as a percentage, e.g. 25 of 200 gives 12.5. A total
            // of 0 shows 100 so the bar never divides by zero.
            SyncProgressPostEvent syncProgress = new SyncProgressPostEvent(delegate(decimal totalNum,decimal startIndex) {
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    if (totalNum > 0)
                    {
                        
                        this.pbProcessBar.Value = double.Parse((((startIndex / totalNum) * 100).ToString()));
                    }
                    else 
                    {
                        this.pbProcessBar.Value = 100;
                    }
                    this.tbProgress.Text = (startIndex)+"/"+(totalNum);
                }));

            });
             //产品信息
            syncProductInfoService.syncDone = null;
            // Both slots are reset before subscribing, so handlers from an earlier instance of
            // this control are dropped and only this one updates its UI.
            syncProductInfoService.syncProgressPost = null;
               
            syncProductInfoService.syncDone += syncDone;
            syncProductInfoService.syncProgressPost += syncProgress;
            // A sync started from an earlier popup may still be running, so the progress bar is
            // shown again for it.
            if (syncProductInfoService.IsRuning)
            {
                this.startRefreshView();
                this.spProcessBar.Visibility = Visibility.Visible;
                this.pbProcessBar.Value = 0;
            }

        }

        //查询菜品种类
        private void initProductType()
        {
            // Each real type starts unselected with a zero count, and three fixed entries are put
            // in front: all products (selected), hot items and uncategorised ("-1").
            typeListData = dataSource.getProductTypeList();
            foreach (Dictionary<string, object> map in typeListData)
            {
                map["selected"] = false;
                map["typeCount"] = 0;
            }

            //add all menu
            Dictionary<string, object> allType = new Dictionary<string, object>();
            allType["_id"] = "ALL";
            allType["name"] = "全部商品";
            allType["selected"] = true;
            allType["typeCount"] = 0;

            typeListData.Insert(0, allType);

            //add hot typeList
            Dictionary<string, object> hotType = new Dictionary<string, object>();
            hotType["_id"] = "HOT";
            hotType["name"] = "热卖商品";
            hotType["selected"] = false;
            hotType["typeCount"] = 0;
            typeListData.Insert(1, hotType);

            Dictionary<string, object> unclassType = new Dictionary<string, object>();
            unclassType["_id"] = "-1";
            unclassType["name"] = "未分类商品";
            unclassType["selected"] = false;
            unclassType["typeCount"] = 0;
            typeListData.Insert(2, unclassType);

            leftMenu.typeList = typeListData;
            // Each menu click repages the grid for the newly selected type.
            leftMenu.menuClick += new MenuClick(listType_SelectionChanged);
            this.initPageControl();
        }
       
        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        //刷新产品资料
        private void refreshBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!syncProductInfoService.IsRuning)
            {   //更新产品类别资料
                // Product types are synced before product info, and the bar is reset to 0 for the
                // new run.
                syncProductTypeService.StartTask();
                //更新产品资料
                syncProductInfoService.StartTask();
                startRefreshView();
                //进度条置0
                this.pbProcessBar.Value = 0;
                this.spProcessBar.Visibility = Visibility.Visible;
            }
            else {
                App.showToast("正在同步产品数据...");
            }


        }

        private void stopRefreshView()
        {
           
        }

        private void startRefreshView()
        {
            
        }
        //点击菜品分类
        private void listType_SelectionChanged(MenuItemControl mi)
        {
            this.initPageControl();
        }

        private void searchBox_KeyUp(object sender, KeyEventArgs e)
        { 
        }
        /// <summary>
        /// Opens the manager system.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            App.StartManagerSystem();
        }

        public void dataGrid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        //To respond to Direction key to select the record
        private void spControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return acts like clicking the selected grid row, adding that product to the order.
            if (e.Key == Key.Return)
            {
                dataGrid1_MouseLeftButtonUp(null,null );
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (e.Key == Key.Up || e.Key == Key.Down))
            {
                int totalBtn = leftMenu.spMenuBar.Children.Count;
                int menuIndex = leftMenu.selectedIndex;
                // Ctrl+Up/Down wraps around the menu: with 5 buttons, Up from 0 gives -1+5=4, and
                // Down from 4 gives 5%5=0.
                menuIndex += e.Key == Key.Up ? -1 : 1;
                menuIndex = menuIndex < 0 ? (menuIndex + totalBtn) : menuIndex;
                menuIndex = menuIndex % totalBtn;
                UIElement ue = leftMenu.spMenuBar.Children[menuIndex];
                ue.Focus();
                // A synthetic left-button press is raised on the focused menu button so it runs
                // the same handling as a real click.
                var rt = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                rt.RoutedEvent = MouseLeftButtonDownEvent;
                ue.RaiseEvent(rt);
                return;
            }            
           
        }

        private void searchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both branches restart from page 1, so the page count matches the new filter.
            if (this.searchBox.Text.Length > 0)
            {
                this.condition = this.searchBox.Text;
                this.initPageControl();
            }
            if (this.searchBox.Text.Length == 0)
            {
                this.condition = null;
                this.initPageControl();
            }
        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataRowView dr = (DataRowView)this.dataGrid1.SelectedItem;
            if (dr == null) return;

            // A null or empty value counts as false; any other text must be "true" or "false" or
            // bool.Parse throws.
            string isWeighingStr = dr["isWeighing"] == DBNull.Value ? "false" : dr["isWeighing"].ToString();
            if (string.IsNullOrEmpty(isWeighingStr)) {
                isWeighingStr = "false";
            }
            bool isWeighing = bool.Parse(isWeighingStr);

            object mp = App.mainPage;
            // The order table and its selection index are static fields of the main page's type,
            // read and written by name through reflection.
            DataTable table = (DataTable)Common.ReflectionUtils.getStaticFieldValue(mp.GetType(), "dt");
            string productid = (string)dr["_id"];
            DataRow orderRow = null;
            int rowIndex = 0;
            // Finds an order line for this product by _id and records its position as the selected
            // index.
            foreach (DataRow r in table.Rows)
            {
                if (r["_id"].Equals(productid))
                {
                    orderRow = r;
                    //选中已有的项目
                    Common.ReflectionUtils.setStaticFieldValue(mp.GetType(), "selectAllIndex", rowIndex);
                    break;
                }
                rowIndex++;
            }

            if (orderRow == null)
            {
                // A new line starts at count 1 with fields copied from the grid row and an empty
                // tag list "[]", then becomes the selected (last) row.
                orderRow = table.NewRow();
                orderRow["_id"] = productid;
                orderRow["count"] = 1;
                orderRow["productNo"] = dr["productNo"];
                orderRow["name"] = dr["name"];
                orderRow["sellPrice"] = dr["sellPrice"];
                orderRow["isDiscountStr"] = dr["isDiscountStr"];
                orderRow["isNeedMake"] = dr["isNeedMake"];
                orderRow["tagInfo"] = "[]";

                table.Rows.Add(orderRow);

                //选中最新增的项目
                Common.ReflectionUtils.setStaticFieldValue(mp.GetType(), "selectAllIndex", (table.Rows.Count - 1));
                if (mp is TablePage)
                {
                    // On a table page, new lines are marked as submitted and pushed to the page's
                    // order handling.
                    orderRow["makeStatus"] = MakeStatus.已提交.ToString();
                    ((TablePage)mp).updateOrderItem(orderRow);
 
                }

            }
            else {
                string count = orderRow["count"].ToString();
                // Picking a product that is already listed adds one to its count, e.g. "2" becomes
                // 3.
                decimal countDec = decimal.Parse(count);
                countDec++;
                orderRow["count"] = countDec;

                if (mp is TablePage)
                {
                    ((TablePage)mp).updateOrderItem(orderRow);
 
                }
            }
            // The main page is refreshed by reflection with true before the popup closes.
            Common.ReflectionUtils.invokeMethod(mp, "initPageControl",new object[] { true});

            //关闭弹出选择框
            closePage();

        }

        //显示软键盘
        private void searchBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            /*這是添加軟件盤事件*/
            App.showKeypad((TextBox)sender);
        }

        /// <summary>
        /// Closes the popup without adding anything.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.closePage();
        }
    }
}
