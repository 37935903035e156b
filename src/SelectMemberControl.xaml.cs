/*
 * Popup for finding a member to attach to the current order, or for registering a new one. Typing
 * in the search box queries the local SQLite Member table, joined with its level, for up to five
 * usable matches. Tapping a row copies it into R.member, refreshes the page held in App.mainPage
 * and closes the popup. The registration tab posts a new member to the server and then runs the
 * member-level and member syncs. When the member sync finishes, it switches back to search with
 * the new phone number as the filter. The two sync services are static, so every instance of the
 * popup shares them and re-hooks their events on load.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace lanrinia
{
    /// <summary>
    /// Interaction logic for SelectMemberControl.xaml
    /// </summary>
    public partial class SelectMemberControl : UserControl
    {
        /// <summary>
        /// Last search result. It is kept so that clearing the search box can empty the grid
        /// without running another query.
        /// </summary>
        private DataTable dt = null;
        /// <summary>
        /// Static, so these services are shared across all popup instances. initSyncDataService
        /// replaces their handlers each time a popup loads.
        /// </summary>
        private static SyncDataService syncMemberService = SyncManager.CreateSyncMember();
        private static SyncDataService syncMemberLevelService = SyncManager.CreateSyncMemberLevel();
        /// <summary>
        /// True while the search tab is shown and false on the registration tab. Each tab handler
        /// returns early when its tab is already active.
        /// </summary>
        private bool isCurrent = true;
        public SelectMemberControl()
        {
            InitializeComponent();
      
           
            
        }

        private void reloadData()
        {
            // The filter is placed into every LIKE pattern through string.Format, with single
            // quotes doubled. For example, O'Neil becomes O''Neil and stays inside the literal.
            // Members without a level get discount 1.0 and a levelName of one space. Only rows
            // with canUse = 1 are returned, and at most five of them.
            string filter = txtInputData.Text;

            // An empty filter runs no query. The TextChanged handler clears the grid in that case
            // instead.
            if (!String.IsNullOrEmpty(filter))
            {
                string sql = @"SELECT m._id,m.name,m.`memberNo`,m.`loginName`,
                CASE WHEN ml.`discount` IS NULL THEN 1.0 ELSE ml.`discount` END AS   discount,
                    CASE WHEN ml.name IS NULL THEN ' ' ELSE ml.name END AS levelName 
                    FROM Member m LEFT JOIN MemberLevel ml ON m.`levelId` = ml.`_id` 
            WHERE m.`canUse` = 1 AND   (m.`memberNo` LIKE '%{0}%' OR m.`loginName` LIKE '%{0}%' OR m.`name` LIKE '%{0}%' 
              OR m.`namePinyin` LIKE '%{0}%'  OR m.`nickName` LIKE '%{0}%')  limit 0,5";


                dt = SQLiteConn.GetInstance().getDataTable(string.Format(sql, filter.Replace("'", "''")));
                dataGrid1.ItemsSource = (dt.AsDataView());
                // Preselects the first match; a single tap on its row attaches it.
                dataGrid1.SelectedIndex = 0;
                DataGridUtils.SetCellBorderBottom(dataGrid1);

            }
        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
         
        }

        private void btnCurrent_Click(object sender, RoutedEventArgs e)
        {
            if (isCurrent)
                return;

            isCurrent = true;


            // The two tab buttons swap their green and white brushes, so the active tab is the
            // green one.
            this.btnCurrent.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            this.btnCurrent.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;
            this.btnPickup.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            this.btnPickup.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;

            this.spSearch.Visibility = Visibility.Visible;
            this.spCreate.Visibility = Visibility.Collapsed;
        }

        private void btnPickup_Click(object sender, RoutedEventArgs e)
        {
            if (!isCurrent)
                return;

            isCurrent = false;


            this.btnCurrent.Background = Application.Current.Resources["DefaultWhite"] as Brush;
            this.btnCurrent.Foreground = Application.Current.Resources["DefaultGreen"] as Brush;
            this.btnPickup.Background = Application.Current.Resources["DefaultGreen"] as Brush;
            this.btnPickup.Foreground = Application.Current.Resources["DefaultWhite"] as Brush;

            this.spSearch.Visibility = Visibility.Collapsed;
            this.spCreate.Visibility = Visibility.Visible;
        }


        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            
            #region create
            // Registration is refused while the member sync runs, because a successful
            // registration hooks the sync's completion and starts a new sync.
            if (syncMemberService.IsRuning)
            {
                MsgBox.ShowWaring(@"会员数据正在同步，请同步完成后再注册会员。");
                return;
            }
            // Both name and phone are required, and the phone is also sent as the login name. If
            // either field is blank, the click does nothing.
            if (txtName.Text != "" && txtPhone.Text != "")
            {

                JObject postdata = new JObject();
                postdata["name"] = txtName.Text;
                postdata["loginName"] = txtPhone.Text;
                // The client generates the id as a GUID with its hyphens removed, giving 32 hex
                // characters.
                postdata["_id"] = System.Guid.NewGuid().ToString().Replace("-", "");


                HttpTaskService.postData(R.save_member_info, postdata, HttpVerb.POST, (Response reponse) =>
                {
                    // Both response callbacks go through Dispatcher.Invoke before touching any
                    // control.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        MsgBox.Show("添加会员成功","提示",MessageIconType.SUCCESS,MessageButtonType.DONE);
                        // The handler is declared as null first so the lambda can refer to itself
                        // and unsubscribe after the first completion. It runs whether or not the
                        // sync reported an error.
                        SyncDoneEvent newMemberSynced = null;
                        newMemberSynced = new SyncDoneEvent((Exception ex) =>
                        {
                            syncMemberService.syncDone -= newMemberSynced;
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                // Setting the search text raises TextChanged, which searches by
                                // the new phone number. btnCurrent_Click works with null arguments
                                // because it never reads them.
                                txtInputData.Text = txtPhone.Text;
                                txtPhone.Text = String.Empty;
                                txtName.Text = String.Empty;
                                btnCurrent_Click(null, null);
                            }));
                        });

                        // The level sync starts first. The one-shot handler is attached before the
                        // member sync starts, alongside the handler added by initSyncDataService.
                        syncMemberLevelService.StartTask();
                        syncMemberService.syncDone += newMemberSynced;
                        syncMemberService.StartTask();

                    }));
                }, (HttpStatusCode code, string msg) =>
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // On failure the server message is shown as a toast, and the form keeps
                        // what was typed.
                        App.showToast(msg);
                    }));

                });
            }
            #endregion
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
          
            txtInputData.Focus();
            initSyncDataService();
        }


        /// <summary>
        ///  添加数据同步监听事件
        /// </summary>
        private void initSyncDataService()
        {

            // On success or failure alike, this handler shows a toast and hides the progress bar.
            SyncDoneEvent syncMemDone = new SyncDoneEvent((Exception ex) =>
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (ex == null)
                    {

                        App.showToast("会员同步成功!");
                        stopRefreshView();

                    }
                    else
                    {

                       
                        App.showToast("同步数据失败，请检查网络再试");
                        stopRefreshView();
                    }
                    this.spProcessBar.Visibility = Visibility.Collapsed;

                }));

            });

            SyncProgressPostEvent syncMemProgressPost = new SyncProgressPostEvent((decimal totalNum, decimal startIndex) =>
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (totalNum > 0)
                    {
                        // The percentage is computed in decimal and then parsed to double. For
                        // example, startIndex 30 and totalNum 120 give 25. A total of zero shows a
                        // full bar.
                        this.pbProcessBar.Value = double.Parse((startIndex / totalNum * 100).ToString());
                    }
                    else
                    {
                        this.pbProcessBar.Value = 100;
                    }
                    // The counter reads, for example, "30/120".
                    this.tbProgress.Text = startIndex + "/" + totalNum;

                }));
            });

            
            // Nulling both delegates drops handlers left by earlier popup instances and any
            // pending one-shot handler. Only this instance's handlers stay on the shared services.
            syncMemberService.syncDone = null;
            syncMemberService.syncProgressPost = null;

            syncMemberService.syncDone += syncMemDone;
          

            syncMemberService.syncProgressPost += syncMemProgressPost;
            

            // If a sync is already running when the popup opens, the bar is shown from 0 until the
            // next progress report.
            if (syncMemberService.IsRuning)
            {
                startRefreshView();
                this.spProcessBar.Visibility = Visibility.Visible;
                this.pbProcessBar.Value = 0;
            }

        }



        private void txtInputData_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text triggers a new query. Empty text clears the rows of the last
            // result. Before the first search, dt is null and nothing changes.
            if (txtInputData.Text.Length > 0)
            {
                reloadData();
            }
            else
            {
                if (dt != null)
                {
                    dt.Rows.Clear();
                    dataGrid1.ItemsSource = (dt.AsDataView());
                }

            }
        }

       
        private void txtInputData_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            
        }


        private void dataGrid1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

       

        private void stopRefreshView()
        {
        }

        private void startRefreshView()
        {
        }

        private void refreshBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A second start is refused while the member sync runs.
            if (syncMemberService.IsRuning)
            {
                App.showToast("会员同步中...");
                return;
            }

            startRefreshView();
            this.spProcessBar.Visibility = Visibility.Visible;
            this.pbProcessBar.Value = 0;

            // The level sync starts before the member sync, the same order used after a
            // registration.
            syncMemberLevelService.StartTask();
            syncMemberService.StartTask();

        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // A tap outside the rows attaches nothing, though the first match is preselected.
            DataRowView selectrow = (DataRowView)this.dataGrid1.SelectedItem;
            // ContainerFromElement returns null when the released click did not come from inside a
            // row, for example from the header or the empty area.
            if (selectrow == null || ItemsControl.ContainerFromElement(dataGrid1, (DependencyObject)e.OriginalSource) == null)
                return;

            // A new dictionary replaces R.member rather than updating the old one. Six columns
            // from the search query are copied into it.
            R.member = new Dictionary<string, object>();

            R.member["name"] = selectrow["name"];
            R.member["_id"] = selectrow["_id"];
            R.member["memberNo"] = selectrow["memberNo"];
            R.member["loginName"] = selectrow["loginName"];
            R.member["discount"] = selectrow["discount"];
            R.member["levelName"] = selectrow["levelName"];

            // Which refresh runs depends on the runtime type of App.mainPage. Any other page type
            // only gets R.member updated.
            Page page = App.mainPage;

            if (page is MainPage)
            {
                ((MainPage)(page)).reloadData();
                ((MainPage)(page)).ctlMember.getMemberInfoByOnline();

            }
            else if (page is PutAccountPage)
            {
				((PutAccountPage)(page)).reloadData();
            }
			else if(page is TablePage)
			{
				((TablePage)(page)).RefreshMemberInfo(true);
				((TablePage)(page)).tablePayControl.ctlMember.getMemberInfoByOnline();
			}

            // The popup closes after attaching, whichever page branch ran.
            closePage();
        }

        private void txtInputData_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // These preview handlers open the on-screen keypad for the tapped control, passing it
            // as a TextBox.
            App.showKeypad(sender as TextBox);
        }

        private void TextBlock_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad(sender as TextBox);
        }

        private void txtPhone_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad(sender as TextBox);
        }

    }
}
