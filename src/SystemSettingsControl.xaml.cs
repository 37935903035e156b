/*
 * A settings pop-up that mirrors three preferences into checkboxes and writes changes back. On
 * load it reads the theme and table flags from R and the keyboard entry from AppSettingsUtils.
 * Only after that does it attach change handlers, so setting the initial states doesn't trigger
 * saves. Table toggles rebuild the main page's left menu, theme toggles merge a theme dictionary
 * into the application resources, and each change is saved through AppSettingsUtils.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using lanrinia;
using Common;
using System.Windows.Controls.Primitives;

namespace lanrinia {
    public partial class SystemSettingsControl : UserControl {
        public SystemSettingsControl() {
            InitializeComponent();
        }

        public void closePage() {
            App.hidePopWin();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Nightly is checked when the default theme is off, so this box is the inverse of
            // R.isDefaultTheme.
            this.chkNightly.IsChecked = !R.isDefaultTheme;
            this.chkTable.IsChecked = R.isTable;
            chkNightly.Checked += ChkNightly_Checked;
            chkNightly.UnChecked += ChkNightly_UnChecked;

            string keyboard = AppSettingsUtils.Get("keyboard");
            // Only a missing, empty or literal "false" value leaves the box unchecked; any other
            // string, such as "True", counts as on.
            if (string.IsNullOrEmpty(keyboard)|| keyboard=="false") {
                this.chkKeyboard.IsChecked = false;
            } else {
                this.chkKeyboard.IsChecked = true;
            }
            chkKeyboard.Checked += ChkKeyboard_Checked;
            chkKeyboard.UnChecked += ChkKeyboard_UnChecked;
            chkTable.Checked += ChkTable_Checked;
            chkTable.UnChecked += ChkTable_UnChecked;
        }

        private void ChkKeyboard_UnChecked(object sender, RoutedEventArgs e) {
            AppSettingsUtils.Set("keyboard", "false");
        }

        private void ChkKeyboard_Checked(object sender, RoutedEventArgs e) {
            AppSettingsUtils.Set("keyboard", "true");
        }

        private void ChkTable_UnChecked(object sender, RoutedEventArgs e) {
            R.isTable = false;
            setTableMenu();
        }

        private void ChkTable_Checked(object sender, RoutedEventArgs e) {
            R.isTable = true;
            setTableMenu();
        }

        /// <summary>
        /// Finds the menu by its name "leftMenuBar" on App.mainPage and casts it, then saves
        /// isTable as "True" or "False" from bool.ToString.
        /// </summary>
        private void setTableMenu() {
            LeftMenuControl leftMenuControl = (LeftMenuControl)App.mainPage.FindName("leftMenuBar");
            leftMenuControl.reloadMenu();
            AppSettingsUtils.Set("isTable", R.isTable.ToString());
        }

        private void ChkNightly_UnChecked(object sender, RoutedEventArgs e) {
            R.isDefaultTheme = true;
            setTheme();
        }

        private void ChkNightly_Checked(object sender, RoutedEventArgs e) {
            R.isDefaultTheme = false;
            setTheme();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            closePage();
        }

        /// <summary>
        /// Static, so it can be called without an instance. It adds the chosen dictionary to
        /// MergedDictionaries and saves isDefaultTheme, so a stored "True" means the default theme.
        /// </summary>
        public static void setTheme() {
            if (!R.isDefaultTheme) {
                ResourceDictionary resd = (ResourceDictionary)Application.LoadComponent(new Uri("/lanrinia;component/Theme/NightlyTheme.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(resd);
            } else {
                ResourceDictionary resd = (ResourceDictionary)Application.LoadComponent(new Uri("/lanrinia;component/Theme/DefaultTheme.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(resd);
            }
            Common.AppSettingsUtils.Set("theme", R.isDefaultTheme.ToString());
        }
    }
}
