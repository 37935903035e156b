/*
 * Lets the user pick tags and a quantity for one entry. On load it builds a toggle button for each
 * string in tic.tagList and, when selectedTags is set, restores its count and marks its stored
 * items as selected. Clicks and the plus and minus images write changes straight back into
 * selectedTags under "count" and "items". tic must be assigned before the control loads, and
 * selectedTags, if set, must hold both keys.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace lanrinia
{
    /// <summary>
    /// TagControl.xaml 的交互逻辑
    /// </summary>
    public partial class TagControl : UserControl
    {
        public TagControl()
        {
            InitializeComponent();
        }

        private void imgMinus_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Throws if txtCount holds text that is not a decimal.
            decimal count = decimal.Parse(txtCount.Text);
            count--;
            // The count never goes below 1: from "1" it drops to 0 and is reset to 1.
            if (count <= 0)
            {
                count = 1;
            }
            if (selectedTags != null)
                selectedTags["count"] = count;
            txtCount.Text = count.ToString();
        }

        private void imgPlus_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            decimal count = decimal.Parse(txtCount.Text);
            // There is no upper limit on the count.
            count++;
            if (selectedTags != null)
                selectedTags["count"] = count;
            txtCount.Text = count.ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string tag in tic.tagList)
            {
                Button btn = new Button();
                btn.Template = (ControlTemplate)Application.Current.Resources["normalButton"];
                btn.Foreground = (Brush)new BrushConverter().ConvertFromString("#666");
                btn.Margin = new Thickness(5);
                btn.MinHeight = 30;
                btn.Content = tag;
                btn.FontSize = 14;
                btn.FontFamily = new FontFamily("微软雅黑");
                btn.Click += new RoutedEventHandler(Btn_Click);
                // Each button's Tag holds its selected state as a bool; Btn_Click and the restore
                // loop below rely on that.
                btn.Tag = false;
                wpTag.Children.Add(btn);
            }
            if (this.selectedTags == null) return;
            txtCount.Text = selectedTags["count"].ToString();
            // Only the first button whose text matches an item is marked; items with no matching
            // tag are ignored.
            foreach (var item in selectedTags["items"])
            {
                string str = item.ToString();
                foreach (Button c in this.wpTag.Children)
                {
                    if (c.Content.ToString() == str)
                    {
                        c.Foreground = (Brush)Application.Current.Resources["DefaultGreen"];
                        c.Tag = true;
                        break;
                    }
                }
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            bool isSelected = (bool)btn.Tag;
            if (isSelected)
            {
                btn.Foreground = (Brush)new BrushConverter().ConvertFromString("#666");
                isSelected = false;
            }
            else
            {
                btn.Foreground = (Brush)Application.Current.Resources["DefaultGreen"];
                isSelected = true;
            }
            btn.Tag = isSelected;

            // The items array is rebuilt from every button in panel order, so its order follows
            // tagList, not the order of clicks.
            JArray items = new JArray();
            foreach (Button c in this.wpTag.Children)
            {
                if ((bool)c.Tag)
                {
                    items.Add(c.Content.ToString());
                }
            }
            if (selectedTags != null)
                selectedTags["items"] = items;
        }

        private void btnDel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Passes this control and its selectedTags to the owning TableItemControl for removal.
            tic.removeTagItem(this, selectedTags);
        }
        public decimal Count
        {
            get
            {
                // Parses the current text on every read and throws if it is not a decimal.
                return decimal.Parse(this.txtCount.Text);
            }
        }
        public decimal totalCount = 0;
        public TableItemControl tic = null;
        public JObject selectedTags = null;
    }
}
