/*
 * Popup for choosing the current seller. Text typed into the box searches usable users by number,
 * mobile, login name, name or pinyin, and shows at most five rows. Clicking a row stores the user
 * in the shared R.sellerUser and tells the main page, either a MainPage or a TablePage, to refresh
 * its seller; then the popup closes. The control also attaches to a static user-sync service
 * shared across instances, showing its progress and reporting whether it succeeded or failed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;
using Common;
namespace lanrinia
{
    /// <summary>
    /// SelectSellerControl.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSellerControl : UserControl
    {
        private DataTable dt = null;
        public SelectSellerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the search only for non-empty text, and preselects the first row so keyboard
        /// navigation into the grid starts on a result.
        /// </summary>
        private void reloadData()
        {
            string seller = txtInputData.Text;
            if (!string.IsNullOrEmpty(seller))
            {
                // The same {0} is used in all five LIKE clauses, and limit 0,5 keeps only the
                // first five matches.
                string sql = @"SELECT _id,name,userNo,mobile FROM USER m  
                WHERE m.`canUse` = 1 AND  (m.`userNo` LIKE '%{0}%' OR m.`mobile` LIKE '%{0}%' OR m.`loginName` LIKE '%{0}%' OR m.`name` LIKE '%{0}%' OR m.`namePinyin` LIKE '%{0}%') limit 0,5";
                // Single quotes in the input are doubled before being placed into the LIKE
                // patterns.
                dt = SQLiteConn.GetInstance().getDataTable(string.Format(sql, seller.Replace("'", "''")));
                dataGrid1.ItemsSource = dt.AsDataView();
                this.dataGrid1.SelectedIndex = 0;
                DataGridUtils.SetCellBorderBottom(dataGrid1);
            }

        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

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
            this.txtInputData.Focus();

            // The cancel button shows only when a seller is already chosen, since its job is to
            // clear that choice.
            if (R.sellerUser != null)
            {
                btnCancelSelect.Visibility = Visibility.Visible;
            }
            else
            {
                btnCancelSelect.Visibility = Visibility.Hidden;
            }


            initSyncService();
        }

        /// <summary>
        /// Static, so one sync service and its running state are shared by every instance of this
        /// popup.
        /// </summary>
        private static SyncDataService syncUserService = SyncManager.CreateSyncUserInfo();
        /// <summary>
        /// 初始化同步服务
        /// </summary>
        private void initSyncService()
        {

            // Runs when the sync finishes; a null exception means success. It reports the result
            // and hides the progress panel on the UI thread.
            SyncDoneEvent syncDone = new SyncDoneEvent((Exception ex) =>
            {

                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        App.showToast("销售员同步成功!");
                        this.stopRefreshView();
                    }
                    else
                    {
                        App.showToast("同步数据失败，请检查网络再试");
                        this.stopRefreshView();
                    }
                    spProcessBar.Visibility = Visibility.Hidden;
                }));





            });
            SyncProgressPostEvent progress = new SyncProgressPostEvent((decimal totalNum, decimal startIndex) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Guarding totalNum above zero avoids dividing by zero; for example, 50 of 200
                    // gives 25, and a total of 0 shows 100.
                    if (totalNum > 0)
                    {
                        this.pbProcessBar.Value = double.Parse((startIndex / totalNum * 100).ToString());
                    }
                    else
                    {
                        this.pbProcessBar.Value = 100;
                    }
                    this.tbProgress.Text = startIndex + "/" + totalNum;
                }));
            });




            // Nulling both delegates before adding drops the handlers of earlier popups, so only
            // this instance gets the callbacks, each once.
            syncUserService.syncDone = null;
            syncUserService.syncProgressPost = null;
            syncUserService.syncDone += syncDone;
            syncUserService.syncProgressPost += progress;


            // If a sync started earlier is still running, the progress bar is reset to 0 so the
            // new handlers can track it.
            if (syncUserService.IsRuning)
            {
                startRefreshView();
                this.pbProcessBar.Value = 0;

                this.pbProcessBar.Visibility = Visibility.Visible;
            }
        }


        private void txtInputData_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text clears the old results, because reloadData itself skips empty text and
            // would leave them showing.
            if (this.txtInputData.Text.Length < 1)
            {
                if(dt != null)
                {
                    dt.Rows.Clear();
                    dataGrid1.ItemsSource = dt.AsDataView();
                }
                
                return;
            }
            reloadData();
        }

        private void txtInputData_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter or Down moves focus into the result grid; Handled stops the key being
            // processed any further.
            if (e.Key == Key.Enter || e.Key == Key.Down)
            {
                this.dataGrid1.Focus();
                e.Handled = true;
            }
        }

        private void dataGrid1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Up from the grid returns focus to the search box, the reverse of the handler above.
            if (e.Key == Key.Up)
            {
                this.txtInputData.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the shared seller, lets the current main page refresh its seller, then closes.
        /// </summary>
        private void btnCancelSelect_Click(object sender, RoutedEventArgs e)
        {
            R.sellerUser = null;
            if (App.mainPage is MainPage)
            {

                ((MainPage)App.mainPage).setSeller();
            }
            else if (App.mainPage is TablePage)
            {
                ((TablePage)App.mainPage).setSeller();
            }
            this.closePage();
        }

 
        private void stopRefreshView()
        {

        }
        private void startRefreshView()
        {

        }

        private void refreshBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A second sync is not started while one runs; the user gets a toast instead.
            if (!syncUserService.IsRuning)
            {
                startRefreshView();
                this.pbProcessBar.Value = 0;
                this.spProcessBar.Visibility = Visibility.Visible;
                syncUserService.StartTask();
            }
            else
            {
                App.showToast("正在同步销售员数据...");
            }


        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataRowView dr = (DataRowView)dataGrid1.SelectedItem;
            if (dr == null)
            {
                return;
            }
            // A new dictionary replaces any earlier seller, so no values from a previous choice
            // remain.
            R.sellerUser = new System.Collections.Generic.Dictionary<string, object>();
            R.sellerUser["name"] = dr["name"];
            R.sellerUser["_id"] = dr["_id"];
            R.sellerUser["userNo"] = dr["userNo"];
            R.sellerUser["mobile"] = dr["mobile"];
            R.sellerUser["loginName"] = dr["mobile"];
            System.Windows.Controls.Page mainPage = App.mainPage;
            if (mainPage is MainPage)
            {
                ((MainPage)mainPage).setSeller();
            }
            else if (mainPage is TablePage)
            {
                ((TablePage)mainPage).setSeller();
            }
             this.closePage();
        }

        /// <summary>
        /// Opens the on-screen keypad for the search box when it is clicked.
        /// </summary>
        private void txtInputData_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad((TextBox)sender);
        }

    }



}
