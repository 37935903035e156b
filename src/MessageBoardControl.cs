/*
 * Shows a paged list of message-board posts, newest first, and lets the user add a post or read
 * one in full. Loading the control sets up the pager once, and every page change, plus each new
 * post, runs reloadData, which queries one page and adds a poster name and a readable time to each
 * row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lanrinia.DAO;
using Common;
using System.Data;
namespace lanrinia
{
    /// <summary>
    /// MessageBoardControl.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoardControl : UserControl
    {
        /// <summary>
        /// Filter text passed to the count and page queries; it is set to empty before each use, so
        /// all posts are included.
        /// </summary>
        string whereStr = null;
        public MessageBoardControl()
        {
            InitializeComponent();
        }

        private void InitPageControl()
        {
            whereStr = "";
            long count = BaseDAO.getCountByWhere(BaseDAO.MESSAGE_BOARD, whereStr);

            pageControl.TotalNum = (int)count;
            pageControl.PageSize = 5;
            pageControl.goPageEvent = null;
            pageControl.goPageEvent = new GoPageEvent(pageNo =>
            {
                reloadData();
            });
            // The page-change handler ignores pageNo, because reloadData reads the page position
            // from pageControl.StartIndex.
            pageControl.goPage(1);
        }
        private void reloadData()
        {
            whereStr = "";
            int startIndex = pageControl.StartIndex;
            // The limit string is start index and page size, e.g. start 10 with size 5 gives
            // "10,5", sorted by createTime descending.
            DataTable dt = BaseDAO.getDataTableByWhere(BaseDAO.MESSAGE_BOARD, whereStr, " createTime desc ", startIndex + "," + pageControl.PageSize);
            dt.Columns.Add("name");
            dt.Columns.Add("createTimeStr");
            foreach (DataRow dr in dt.Rows)
            {
                string userId = dr["creator"].ToString();


                // Looks up the poster by the row's creator id, one lookup per row.
                Dictionary<string, object> creator = BaseDAO.getById(BaseDAO.USER, userId);


                dr["name"] = (string)creator["name"];




                // createTime is stored as a long number and is converted to a date string for
                // display.
                dr["createTimeStr"] = DateUtils.ConvertLongDateTime(long.Parse(dr["createTime"].ToString())).ToString();
               
            }

            dataGrid1.ItemsSource = dt.AsDataView(); 
        }
        public void closePage()
        {
            App.hidePopWin();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitPageControl();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (txtMessage.Text != "")
            {
                // The 1000-character limit is checked on the trimmed text.
                if (txtMessage.Text.Trim().Length > 1000)
                {

                    App.showToast("请勿超过1000字");
                    return;
                }
                // The button stays disabled during the insert and reload, so a second click cannot
                // post twice.
                btnSubmit.IsEnabled = false;
                Dictionary<string, object> note = new Dictionary<string, object>();
                note["creator"] = R.user["_id"].ToString();
                note["content"] = txtMessage.Text.Trim();
                note["createTime"] = DateUtils.ConvertDataTimeLong(DateTime.Now);
                note["storeId"] = R.RegisterInfo["storeId"];
                BaseDAO.insert(BaseDAO.MESSAGE_BOARD, note);
                // Returns to page 1 so the new post, which is the newest, is in view.
                pageControl.PageNo = 1;
                reloadData();
                btnSubmit.IsEnabled = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            App.hidePopWin();
        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Data.DataRowView dv = (System.Data.DataRowView)dataGrid1.SelectedItem;
            if (dv == null)
                return;

            MsgBox.Show(dv["content"].ToString(), "内容",
                  MessageIconType.NONE, MessageButtonType.CANCEL, null, null, null);
        }
    }
}
