/*
 * Shows product types as a vertical list of MenuItemControl entries, one per dictionary in
 * typeList, and tracks the selected one. Each entry keeps its dictionary in Tag, and reloadMenu
 * restyles all entries from the name, selected and typeCount values there, so changes are made to
 * the dictionaries first and then redrawn. A click moves the selected flag, redraws, calls
 * menuClick and scrolls the list toward the entry; setTypeCount updates a count the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lanrinia;
using Common;
using System.Windows.Media.Animation;

namespace lanrinia
{
    /// <summary>
    /// ProductLeftMenuControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProductLeftMenuControl : UserControl
    {
        public List<Dictionary<string, object>> typeList { get; set; }
        /// <summary>
        /// Called with the newly selected entry after each change of selection; null means no
        /// callback.
        /// </summary>
        public MenuClick menuClick = null;
        private MenuItemControl currentMenu = null;
        private Brush selectedBG = Application.Current.Resources["BackgroundColor"] as Brush;
        private Brush defaultBG = Application.Current.Resources["DataGridRowColor1"] as Brush;
        private Brush greenColor = Application.Current.Resources["DefaultGreen"] as Brush;
        private Brush fontColor = Application.Current.Resources["FontColor"] as Brush;
        private Brush borderColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#888"));
        /// <summary>
        /// Index of the selected entry in display order, rebuilt by each reloadMenu; 0 when none is
        /// selected.
        /// </summary>
        public int selectedIndex = 0;
        private Point lastPoint = new Point(0, 0);
        public ProductLeftMenuControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            initMenu();
        }

        public void initMenu()
        {
            spMenuBar.Children.Clear();
            if (typeList != null)
            {
                foreach (var menuItem in typeList)
                {
                    MenuItemControl mi = new MenuItemControl();
                    mi.imgIcon.Visibility = Visibility.Collapsed;
                    mi.txtTitle.Text = (string)menuItem["name"];
                    mi.Selected = (bool)menuItem["selected"];
                    mi.MouseLeftButtonDown += mi_MouseLeftButtonDown;
                    // Only a selection already flagged in the data becomes currentMenu here; if
                    // several are flagged the last one wins.
                    if (mi.Selected)
                        currentMenu = mi;
                    mi.Tag = menuItem;
                    spMenuBar.Children.Add(mi);
                }
            }

            reloadMenu();
        }

        private void reloadMenu()
        {
            selectedIndex = 0;
            int itemIndex = 0;
            foreach (MenuItemControl mi in spMenuBar.Children)
            {
                Dictionary<string, object> menuItem = (Dictionary<string, object>)mi.Tag;
                // Titles are rebuilt from the name each time, so the count suffix is replaced
                // rather than appended again: typeCount 3 shows (3) once.
                mi.txtTitle.Text = (string)menuItem["name"];
                mi.Selected = (bool)menuItem["selected"];
                int typeCount = (int)menuItem["typeCount"];
                if (typeCount > 0)
                    mi.txtTitle.Text += "(" + typeCount + ")";
                if (mi.Selected)
                {
                    selectedIndex = itemIndex;
                    mi.Background = selectedBG;
                    mi.txtTitle.Foreground = greenColor;
                    mi.lineLeft.Stroke = greenColor;
                    // The selected entry drops its side borders and keeps the bottom one;
                    // unselected entries keep left, right and bottom, and their left line takes
                    // the background brush so it doesn't show.
                    mi.borderLine.BorderThickness = new Thickness(0, 0, 0, 1);
                }
                else
                {
                    mi.Background = defaultBG;
                    mi.txtTitle.Foreground = fontColor;
                    mi.lineLeft.Stroke = defaultBG;
                    mi.borderLine.BorderThickness = new Thickness(1, 0, 1, 1);
                }
                itemIndex++;
            }
        }

        public void setTypeCount(string typeId, int count)
        {
            foreach (var menuItem in typeList)
            {
                // string.Equals(object) matches only a string _id with the same text; only the
                // first match is updated, and the menu is redrawn even when nothing matched.
                if (typeId.Equals(menuItem["_id"]))
                {
                    menuItem["typeCount"] = count;
                    break;
                }
            }
            reloadMenu();
        }

        public String getSelectedType()
        {
            if (this.currentMenu != null)
            {
                return (string)((Dictionary<string, object>)currentMenu.Tag)["_id"];
            }

            // "ALL" is returned when no entry has been selected yet.
            return "ALL";
        }

        public void mi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MenuItemControl mi = (MenuItemControl)sender;
            // Clicking the entry already selected does nothing: no redraw, callback or scroll.
            if (mi == currentMenu)
                return;
            foreach (var menuItem in typeList)
            {
                // Every flag is cleared first so only the clicked entry's dictionary stays marked.
                menuItem["selected"] = false;
            }
            currentMenu = mi;
            ((Dictionary<string, object>)currentMenu.Tag)["selected"] = true;
            reloadMenu();
            if (menuClick != null)
            {
                menuClick(currentMenu);
            }
            setScrollViewPosition(mi);
        }

        /// <summary>
        /// 设置滚动条画定到点击元素
        /// </summary>
        /// <param name="clickMenu"></param>
        private void setScrollViewPosition(MenuItemControl clickMenu)
        {
            svMenu.ScrollToVerticalOffset(GetVerticalOffset(clickMenu, svMenu));
        }
        private double GetVerticalOffset(FrameworkElement child, ScrollViewer scrollViewer)
        {
            GeneralTransform generalTransform = child.TransformToVisual(scrollViewer);
            // Position of the entry relative to the top of the viewport, after the current scroll.
            Point p = generalTransform.Transform(new Point(child.Margin.Left, child.Margin.Top));
            Rect bounds = new Rect(p, child.RenderSize);
            // Aligns the entry's bottom with the viewport's bottom: viewport 400, offset 100,
            // bottom at 450 gives 150. A bottom more than two viewports down is capped at the
            // viewport height, leaving the offset unchanged, and an entry high in view can give a
            // negative value, clamped to 0.
            double endOffset = bounds.Bottom - scrollViewer.ViewportHeight > scrollViewer.ViewportHeight ? scrollViewer.ViewportHeight : bounds.Bottom;
            double offset = scrollViewer.VerticalOffset + (endOffset - scrollViewer.ViewportHeight);
            return offset < 0 ? 0 : offset;
        }
    }
}
