/*
 * Builds the left-hand menu of the main window and swaps the main frame's page when an item is
 * clicked. reloadMenu runs on Loaded: it clears spMenuBar and adds three or four MenuItemControl
 * entries, adding the table entry only when R.isTable is set. It marks as selected the item whose
 * Name equals SelectedName. The click handler turns the clicked item's Name into a page type,
 * creates an instance, stores it in App.mainPage and shows it in the main window's frame. The two
 * image handlers open the QR code popup or call App.StartManagerSystem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace lanrinia
{
    /// <summary>
    /// leftmenucontrol.xaml 的交互逻辑
    /// </summary>
    public partial class LeftMenuControl : UserControl
    {
        /// <summary>
        /// reloadMenu compares this with each item's Name, so it must be set before the control
        /// loads or before reloadMenu is called again.
        /// </summary>
        public string SelectedName { get; set; }

        /// <summary>
        /// Item last chosen, either by matching SelectedName in reloadMenu or by a click.
        /// reloadMenu assigns it only on a match and never resets it, so it can keep an item from
        /// an earlier build.
        /// </summary>
        private MenuItemControl currentMenu = null;
        public int selectedIndex = 0;
        public LeftMenuControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            reloadMenu();
        }

        public void reloadMenu()
        {
            #region 动态创建菜单
            // Clearing first keeps repeated calls from stacking duplicate items in the bar.
            spMenuBar.Children.Clear();
            MenuItemControl mi = new MenuItemControl();
            mi.txtTitle.Text = "零售";
            // Name also names the page class: a click builds lanrinia.<Name>Page by reflection.
            // Each item needs a page class of that name with a parameterless constructor.
            mi.Name = "Main";
            mi.Selected = SelectedName == mi.Name;
            mi.MouseLeftButtonDown += mi_MouseLeftButtonDown;
            if (mi.Selected)
                currentMenu = mi;
            spMenuBar.Children.Add(mi);
            // Example: with R.isTable false the bar holds Main, Switch and PutAccount; with it
            // true, Table is inserted second.
            if (R.isTable)
            {
                mi = new MenuItemControl();
                mi.txtTitle.Text = "桌台";
                mi.Name = "Table";
                mi.Selected = SelectedName == mi.Name;
                mi.MouseLeftButtonDown += mi_MouseLeftButtonDown;
                if (mi.Selected)
                    currentMenu = mi;
                spMenuBar.Children.Add(mi);
            }

            mi = new MenuItemControl();
            mi.txtTitle.Text = "交班";
            mi.Name = "Switch";
            mi.Selected = SelectedName == mi.Name;
            mi.MouseLeftButtonDown += mi_MouseLeftButtonDown;
            if (mi.Selected)
                currentMenu = mi;
            spMenuBar.Children.Add(mi);

            mi = new MenuItemControl();
            mi.txtTitle.Text = "充值";
            mi.Name = "PutAccount";
            mi.Selected = SelectedName == mi.Name;
            mi.MouseLeftButtonDown += mi_MouseLeftButtonDown;
            if (mi.Selected)
                currentMenu = mi;
            spMenuBar.Children.Add(mi);
            #endregion
        }

        public void mi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!((MenuItemControl)sender).Selected)
            {
                currentMenu = (MenuItemControl)sender;
                // Example: an item named "Switch" resolves to lanrinia.SwitchPage. Type.GetType
                // with a namespace-qualified name searches the calling assembly and then mscorlib.
                string fullname = "lanrinia." + currentMenu.Name + "Page";
                Page page = (Page)Activator.CreateInstance(Type.GetType(fullname));
                App.mainPage = page;
                ((MainWin)App.mainWin).frmMain.Content = page;
                ((MainWin)App.mainWin).frmMain.Navigate(page);
                // Toasts left over from the previous page are cleared once the new page is in the
                // frame.
                App.clearAllToast();
            }
        }

        private void imgQrcode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QrcodeControl qrcodeControl = new QrcodeControl();
            App.showPopWin(qrcodeControl);
        }

        private void imgManager_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.StartManagerSystem();
        }
    }
}
