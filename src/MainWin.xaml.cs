/*
 * Main shell window of the cashier app. Ctrl+Up and Ctrl+Down cycle the frame through a fixed
 * table of page types. The title is rebuilt from registration and user data each time the window
 * is activated. Closing is always cancelled and replaced by a confirmation dialog whose OK action
 * ends the process. Menu items open the print and system settings in pop-up windows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lanrinia.DAO;

namespace lanrinia
{
    public partial class MainWin : Window
    {
        /// <summary>
        /// Keys must stay contiguous from 0 to Count-1, because page cycling wraps the index with
        /// modulo and then looks it up directly.
        /// </summary>
        private static Dictionary<int, Type> pages = new Dictionary<int, Type>() {
            { 0, typeof(MainPage) }, { 1, typeof(TablePage) }, { 2, typeof(SwitchPage) }, { 3, typeof(PutAccountPage) }
        };
        /// <summary>
        /// Static, so every MainWin instance in the process shares the current page position.
        /// </summary>
        private static int currentPageIndex = 0;

        public MainWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            //添加windows命令支持
            frmMain.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, OnBrowseBack));//添加 
            frmMain.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
        }

        public void reloadTitle()
        {
            this.Title="快易帮 - 智能收银系统"+App.getVersion()+ getUserInfo();
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs args) { }
        private void OnBrowseBack(object sender, ExecutedRoutedEventArgs args) { }
        private string getUserInfo()
        {
            // Without a registration record the title gets no suffix. Otherwise R.user is read as
            // well.
            if (R.RegisterInfo == null) return "";
            string orgName = (string)R.RegisterInfo["storeName"];
            string posName = (string)R.RegisterInfo["posName"];
            string loginName = (string)R.user["loginName"];
            string loginMobile= (string)R.user["mobile"];

            // Looks up the user row by mobile number, with single quotes doubled inside the SQL
            // literal. If there is no row, or the name is null, the login name is used instead.
            Dictionary<string, object> item = BaseDAO.getOneByWhere( BaseDAO.USER, " mobile = '" + (loginMobile ?? "").Replace("'", "''") + "'");
            string userName =null;
            if (item != null)
            {
                userName = (string)item["name"];
            }
            if(userName == null)
            {
                userName =loginName;
            }
            // Produces a suffix such as " [A] - B - C" for store A, POS B and user C.
            return " ["+orgName+ "] - " + posName + " - " + userName;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (e.Key == Key.Up || e.Key == Key.Down))
            {
                int pageCount = pages.Count;
                currentPageIndex += e.Key == Key.Up ? -1 : 1;
                // Wraps in both directions with 4 pages: from index 0, Up gives -1, +4 gives 3, %4
                // gives 3; from index 3, Down gives 4, %4 gives 0.
                currentPageIndex = (currentPageIndex < 0 ? currentPageIndex + pageCount : currentPageIndex) % pageCount;
                // A new page instance is created on every switch, so state from a previously shown
                // page is not kept.
                frmMain.Content = Activator.CreateInstance(pages[currentPageIndex]);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled here. The process ends only through the OK action below,
            // which shuts down the application and then calls Environment.Exit(0). Cancel leaves
            // the window open.
            e.Cancel = true;
            ClickEvent exitSystemEvent = () =>
            {
                //退出当前应用程序
                Application.Current.Shutdown();
                //强制退出程序
                System.Environment.Exit(0);
            };
            MsgBox.Show("亲，您还没有交班，是否确认退出系统？", "提示", MessageIconType.WARING, MessageButtonType.OK_CANCEL, exitSystemEvent, null, null);

        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Rebuilt on every activation, so a change of logged-in user or store shows up the
            // next time the window gets focus.
            reloadTitle();
        }

        private void menuPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintSettingsControl printSettingsControl = new PrintSettingsControl();
            App.showPopWin(printSettingsControl);

        }

        private void menuSystem_Click(object sender, RoutedEventArgs e)
        {
            SystemSettingsControl systemSettingsControl = new SystemSettingsControl();
            App.showPopWin(systemSettingsControl);
        }

        private void menuClose_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Window_Closing, so the exit confirmation still appears.
            this.Close();
        }
    }
}
