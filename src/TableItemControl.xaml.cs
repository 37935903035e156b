/*
 * Edits one order line, held in the DataRowView drv, inside a popup: name, price, count, make
 * status and flavour settings. The user can change the count, cycle the make status, add or remove
 * flavours, save, or delete the line. When App.mainPage is a TablePage, changes go through that
 * page and rows detached from their table are refused with a message; otherwise the row is edited
 * directly and handed to MainPage. Flavours live in tagInfo as JSON objects with count and items,
 * each shown by a TagControl in its own grid row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanrinia
{
    /// <summary>
    /// TableItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class TableItemControl : UserControl
    {
        /// <summary>
        /// Chosen in UserControl_Loaded: the table page's own source, or a new database-backed
        /// source otherwise.
        /// </summary>
        ITableDataSource dataSource = null;
        List<TagControl> tagControlList = new List<TagControl>();
        /// <summary>
        /// Must be set before the control loads; UserControl_Loaded reads the name, isNeedMake,
        /// sellPrice, count, _id and tagInfo columns, and makeStatus on a table page.
        /// </summary>
        public DataRowView drv = null;
        /// <summary>
        /// Captured when the control is constructed, so a later change to App.mainPage is not seen
        /// here.
        /// </summary>
        Page mp = App.mainPage;

        public List<string> tagList = null;
        /// <summary>
        /// Shared with the TagControls: createTagItem appends entries, removeTagItem removes them,
        /// and btnSave_Click writes the list back to the row.
        /// </summary>
        public JArray tagInfo = null;

        public TableItemControl()
        {
            InitializeComponent();
        }
        public void closePage()
        {
            // The main page must contain a DataGrid named dataGrid1; its selection is cleared
            // before the popup is hidden.
            DataGrid dg = (mp.FindName("dataGrid1") as DataGrid);
            dg.SelectedIndex = -1;
            App.hidePopWin();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mp is TablePage)
            {
                dataSource = (mp as TablePage).dataSource;
            }
            else
            {
                dataSource = new TableDataSourceByDB();
            }
            txtName.Text = (string)drv["name"];
            string needMake = drv["isNeedMake"].ToString();
            bool isNeedMake = false;
            // The grid gives the product's flag as "True"/"False"; only the table page has a make status.
            if (needMake == bool.TrueString && mp is TablePage)
            {
                isNeedMake = true;
            }
            if (!isNeedMake)
            {
                // Row 2 holds the make status; zero height hides it for items without the make
                // flag or when not on the table page.
                grid1.RowDefinitions[2].Height = new GridLength(0);
            }
            txtPrice.Text = drv["sellPrice"].ToString();
            if (mp is TablePage)
                txtStatus.Text = drv["makeStatus"].ToString();
            txtCount.Text = drv["count"].ToString();
            if (mp is TablePage)
                setStatusColor();

            //产品口味设置
            string productId = drv["_id"].ToString();
            tagList = getTagList(productId);
            if (tagList.Count == 0)
            {
                // Row 4 holds the flavour area, hidden when the product offers no flavours.
                grid1.RowDefinitions[4].Height = new GridLength(0);
            }
            string tagInfoJson = drv["tagInfo"].ToString();
            if (string.IsNullOrEmpty(tagInfoJson))
            {
                // An empty value is replaced with an empty array so JArray.Parse always gets valid
                // JSON.
                tagInfoJson = "[]";
            }
            tagInfo = JArray.Parse(tagInfoJson);
            if (tagInfo.Count != 0)
            {
                decimal count = decimal.Parse(txtCount.Text);
                // setCount is summed once before the loop, so every restored flavour row gets the
                // same remaining total; on a first load the list is still empty, making that the
                // full count.
                decimal setCount = 0;
                foreach (TagControl tc in tagControlList)
                {
                    setCount += tc.Count;
                }
                foreach (JObject jo in tagInfo)
                {
                    createTagItem(count, setCount, jo);
                }
            }
        }

        //获取商品可选口味，无口味返回空list
        private List<string> getTagList(string productId)
        {
            return dataSource.getTagList(productId);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The removal and close run inside the callback handed to the dialog, not right after
            // Show returns.
            MsgBox.Show("确认删除这项吗？", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, new ClickEvent(() =>
            {
                if (mp is TablePage)
                {
                    (mp as TablePage).removeItem(drv);
                }
                else
                {
                    (mp as MainPage).removeItem(drv);
                }
                closePage();
            }));
        }

        public void removeTagItem(TagControl tagControl, JObject selectedTag)
        {
            // The grid row that held the control stays in RowDefinitions; later flavour rows are
            // still appended after it.
            grid1.Children.Remove(tagControl);
            tagControlList.Remove(tagControl);
            tagInfo.Remove(selectedTag);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //保存口味信息
            JArray savedTagInfo = new JArray();
            foreach (JObject tag in tagInfo)
            {
                // Only flavour entries with at least one chosen item are saved; entries with none
                // are dropped.
                if (((JArray)tag["items"]).Count != 0)
                {
                    savedTagInfo.Add(tag);
                }
            }
            //验证数量
            decimal totalCount = decimal.Parse(txtCount.Text);
            decimal tagCount = 0;
            // The count check sums all entries, including those dropped above: for 3 items,
            // flavour counts 2 and 2 give 4 > 3, so a toast is shown and nothing is written or
            // closed.
            foreach (JObject tag in tagInfo)
            {
                tagCount += (decimal)tag["count"];
            }
            if (tagCount > totalCount)
            {
                App.showToast("口味设置的数量超过商品总数，请调整后再保存！");
                return;
            }
            // The filtered flavours are written to the row before the detached check, and the
            // popup closes afterwards on every branch.
            drv["tagInfo"] = savedTagInfo.ToString();
            if (mp is TablePage)
            {
                // A Detached row is no longer in its table, so its changes are not sent and a
                // message is shown instead.
                if (drv.Row.RowState == DataRowState.Detached)
                {
                    MsgBox.Show("这个订单已在另外一个终端被修改，本次修改无效，请重试", "提示");
                }
                else
                {
                    (mp as TablePage).updateOrderItem(drv.Row);
                }
            }
            else
            {
                (mp as MainPage).SetItemInfo(drv);
            }
            closePage();
        }

        private void imgMinus_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mp is TablePage)
            {
                if (drv.Row.RowState == DataRowState.Detached)
                {
                    MsgBox.Show("这个订单已在另外一个终端被修改，本次修改无效，请重试", "提示");
                    closePage();
                }
                else
                {
                    (mp as TablePage).minusItemCount(drv);
                    // The count text is re-read from the row because the table page applies the
                    // change itself.
                    txtCount.Text = drv["count"].ToString();
                }
            }
            else
            {
                decimal count = decimal.Parse(drv["count"].ToString());
                count = count - 1;
                // When not on the table page the count never drops below 1: from 1, 1 - 1 = 0 is
                // raised back to 1.
                if (count < 1)
                {
                    count = 1;
                }
                drv["count"] = count;
                txtCount.Text = count.ToString();
            }
        }

        private void imgPlus_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mp is TablePage)
            {
                if (drv.Row.RowState == DataRowState.Detached)
                {
                    MsgBox.Show("这个订单已在另外一个终端被修改，本次修改无效，请重试", "提示");
                    closePage();
                }
                else
                {
                    (mp as TablePage).addItemCount(drv);
                    txtCount.Text = drv["count"].ToString();
                }
            }
            else
            {
                decimal count = decimal.Parse(drv["count"].ToString());
                drv["count"] = count + 1;
                txtCount.Text = (count + 1).ToString();
            }
        }

        private void spStatus_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The detached check comes before the page check, so it runs on either page; the make
            // status changes only on a table page.
            if (drv.Row.RowState == DataRowState.Detached)
            {
                MsgBox.Show("这个订单已在另外一个终端被修改，本次修改无效，请重试", "提示");
                closePage();
            }
            else if (mp is TablePage)
            {
                (mp as TablePage).updateOrderItemMakeStatus(drv);
                string status = drv["makeStatus"].ToString();
                txtStatus.Text = status;
                setStatusColor();
            }
        }

        private void setStatusColor()
        {
            MakeStatusConvert converter = new MakeStatusConvert();
            // The converter may return a colour string, parsed with BrushConverter, or a Brush
            // used as is; any other result leaves the colour unchanged.
            object result = converter.Convert(txtStatus.Text, null, null, null);
            BrushConverter bc = new BrushConverter();
            if (result is string)
            {
                txtStatus.Foreground = (Brush)bc.ConvertFromString(result.ToString());
            }
            else if (result is Brush)
            {
                txtStatus.Foreground = result as Brush;
            }
        }

        private void btnTag_Click(object sender, RoutedEventArgs e)
        {
            // A flavour row added by hand gets the full item count as its total, since setCount is
            // passed as 0.
            decimal count = decimal.Parse(txtCount.Text);
            decimal setCount = 0;
            createTagItem(count, setCount);
        }

        private void createTagItem(decimal count, decimal setCount, JObject selectedTags = null)
        {
            //添加一行，放置新口味设置（删除的口味行留在表格中，新行总在最后）
            int newRowIndex = grid1.RowDefinitions.Count;
            TagControl tc = new TagControl();
            // The control gets the count still free to assign, plus a reference back to this
            // editor.
            tc.totalCount = count - setCount;
            tc.tic = this;
            if (selectedTags == null)
            {
                // A new entry starts with count 1 and no items and is appended to tagInfo at once,
                // so tagInfo must already have been parsed in UserControl_Loaded.
                selectedTags = new JObject();
                selectedTags["count"] = 1;
                selectedTags["items"] = new JArray();
                tagInfo.Add(selectedTags);
            }
            tc.selectedTags = selectedTags;
            //添加行
            if (grid1.RowDefinitions.Count <= newRowIndex)
            {
                grid1.RowDefinitions.Add(new RowDefinition());
            }
            //添加内容
            grid1.Children.Add(tc);
            Grid.SetColumnSpan(tc, 2);
            Grid.SetRow(tc, newRowIndex);
            tagControlList.Add(tc);

        }
    }
}
