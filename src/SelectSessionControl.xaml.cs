/*
 * Parks and restores shopping-cart sessions. All parked sessions live in the static, key-sorted
 * sessionList and are saved as one BinaryFormatter blob in the data column of the OrderSession row
 * whose _id is '1'. On load that blob is read back and shown as grid rows. Creating a session
 * snapshots MainPage's cart table, member and seller into a SessionEntity, saves the whole list
 * and closes the popup. Clicking a row copies that session back into MainPage and R, and records
 * its key in selectedKey so a later park or removeSessionList acts on the same entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;

namespace lanrinia
{
    /// <summary>
    /// SelectSessionControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSessionControl : UserControl
    {
        /// <summary>
        /// Table behind the grid; it is kept and refilled each time the grid is rebuilt.
        /// </summary>
        private DataTable dt = new DataTable();
        public SelectSessionControl()
        {
            InitializeComponent();
        }
        private void initDataGrid()
        {
            // Columns are added only on the first build, because initDataGrid runs again after
            // every delete.
            if (dt.Columns.Count == 0)
            {
                dt.Columns.Add("_id");
                dt.Columns.Add("index");
                dt.Columns.Add("createTime");
                dt.Columns.Add("productInfo");
            }
            dt.Rows.Clear();

            // Row numbers start at 1 and follow the dictionary's key order, not creation time.
            int index = 1;
            foreach (KeyValuePair<string, SessionEntity> entry in sessionList)
            {
                DataRow row = dt.NewRow();
                row["_id"] = entry.Value.id;
                row["index"] = (index++);
                row["createTime"] = entry.Value.createTime.ToString("HH:mm");
                // Sums the count column. Counts 2 and 1.5 show as "共(3.5)个商品" followed by the
                // first product's name. Rows[0] needs at least one product, and btnCreate is
                // hidden when the cart is empty.
                decimal countAll = 0;
                foreach(DataRow product in entry.Value.productList.Rows)
                {
                    decimal count = Decimal.Parse(product["count"].ToString());
                    countAll += count;
                }
                row["productInfo"] = string.Format("共({0})个商品 {1}", countAll, entry.Value.productList.Rows[0]["name"]);
                dt.Rows.Add(row);
            }
            this.dataGrid1.ItemsSource = dt.AsDataView();
            DataGridUtils.SetCellBorderBottom(dataGrid1);
        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        public void closePage()
        {
            App.hidePopWin();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The load must run first, since initDataGrid reads sessionList.
            this.loadSessionFromDB();
            initDataGrid();
            //没有单品记录
            if(MainPage.dt.Rows.Count == 0)
            {
                this.btnCreate.Visibility = Visibility.Hidden;
            }
            // With no sessions, the grid and clear button give way to the empty-state text and
            // image.
            if(dt.Rows.Count == 0)
            {
                this.btnClearAll.Visibility = Visibility.Hidden;
                dataGrid1.Visibility = Visibility.Hidden;
                txtNotSession.Visibility = Visibility.Visible;
                imgNotSession.Visibility = Visibility.Visible;
            } else
            {
                this.btnClearAll.Visibility = Visibility.Visible;
                dataGrid1.Visibility = Visibility.Visible;
                txtNotSession.Visibility = Visibility.Hidden;
                imgNotSession.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Key of the session restored from the grid. getSessionEntity reuses it, so parking again
        /// overwrites that entry instead of adding a new one.
        /// </summary>
        public static string selectedKey = null;
        public static SortedDictionary<string, SessionEntity> sessionList = new SortedDictionary<string, SessionEntity>();
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            SessionEntity entity = getSessionEntity();
            sessionList[entity.id] = entity;

            saveSessionToDB();
            selectedKey = null;
            closePage();
        }
        /// <summary>
        /// Replaces the stored blob with the whole list. It only updates the existing row with _id
        /// '1' and never inserts one.
        /// </summary>
        public static void saveSessionToDB()
        {
            byte[] bytes = Serialize(sessionList);
            using (SQLiteConnection conn = SQLiteConn.GetInstance().CreateConn(null))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update  OrderSession set data = @data where _id = '1'";
                    cmd.Parameters.Add(new SQLiteParameter("data", bytes));
                    cmd.ExecuteNonQuery();
                }
            }
        }
        public void loadSessionFromDB()
        {
            DataTable dt = SQLiteConn.GetInstance().getDataTable("select * from `OrderSession` limit 1");
            // A NULL blob leaves the in-memory sessionList as it was. Rows[0] needs the
            // OrderSession table to hold a row.
            byte[] data = dt.Rows[0]["data"] != DBNull.Value ? (byte[])dt.Rows[0]["data"] : null;
            if (data != null)
            {
                sessionList = (SortedDictionary<string, SessionEntity>) Deserialize(data);
            }
        }
        /// <summary>
        /// 获取当前会话的对象信息
        /// </summary>
        /// <returns></returns>
        public SessionEntity getSessionEntity()
        {
            // Tag must hold the owning MainPage, or this cast fails.
            MainPage page = (MainPage)this.Tag;
            //创建一个新的对象
            SessionEntity entity = new SessionEntity();
            //页面生成键
            entity.id = (selectedKey != null) ? selectedKey : Guid.NewGuid().ToString();
            ////把当前购物车列表删除语存起来
            entity.productList = BeanUtils.CloneDataTable(MainPage.dt);
            //创建时间
            entity.createTime = System.DateTime.Now;
            //会员信息
            entity.memberInfo = R.member != null ? BeanUtils.CloneDictionary(R.member) : null;
            //卖家信息
            entity.sellerInfo = R.sellerUser != null ? BeanUtils.CloneDictionary(R.sellerUser) : null;

            // Called only after the clones are taken, so whatever it resets is already kept in the
            // snapshot.
            page.resetAllStatus();

            return entity;
        }
        //序列化方法
        public static byte[] Serialize(object obj)
        {
            using (MemoryStream ms = new MemoryStream()) {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                byte[] bytes = ms.GetBuffer();
                ms.Close();
                return bytes;
            }
        }
        //反序列化方法
        public static object Deserialize(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                object retVal = formatter.Deserialize(ms);
                ms.Close();
                return retVal;
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            closePage();
        }

        private void StackPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            //没有单品记录
            if (MainPage.dt.Rows.Count == 0)
            {
                this.btnCreate.IsEnabled = false;
            }
            else
            {
                this.btnCreate.IsEnabled = true;
            }
        }

        private void btnDel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each delete button carries its session id in Tag.
            string key = (string)((FrameworkElement)sender).Tag;
            sessionList.Remove(key);
            saveSessionToDB();
            initDataGrid();
            // Clearing the key after deleting the restored session makes the next park get a fresh
            // GUID.
            if(key == selectedKey)
            {
                selectedKey = null;
            }
        }
        private void btnClearAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs only if the user confirms in the dialog. Until then nothing is cleared or
            // saved.
            ClickEvent clearEvent= new ClickEvent(()=> {
                sessionList.Clear();
                selectedKey = null;
                saveSessionToDB();
                closePage();
            });
            MsgBox.Show("是否要确认要清空所有会话?", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, clearEvent, null, null);
        }
        /// <summary>
        /// 如果有配着，移除这个配着
        /// </summary>
        public static void removeSessionList()
        {
            // Does nothing when no session was restored or its entry is already gone. Otherwise it
            // drops the entry and saves the list.
            if(!String.IsNullOrEmpty(selectedKey) && sessionList.ContainsKey(selectedKey))
            {
                sessionList.Remove(selectedKey);
                saveSessionToDB();
            }
        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click that lands outside a data row leaves SelectedItem empty, and the method
            // returns.
            DataRowView row = this.dataGrid1.SelectedItem as DataRowView;
            if (row == null) return;
            selectedKey = (string)row["_id"];
            SessionEntity entity = sessionList[selectedKey];
            MainPage page = (MainPage) this.Tag;
             
           //恢复数据
            MainPage.dt = entity.productList;
            R.member = entity.memberInfo;
            R.sellerUser = entity.sellerInfo;

            // The page is rebuilt from the restored data before the member details are fetched
            // online.
            page.initPageControl(false);
            //加载会员信息
            page.getMemberInfoByOnline();
            closePage();
        }
    }
}
