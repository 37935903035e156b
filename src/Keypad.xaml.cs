using System.Windows;
using System.Windows.Controls;

namespace lanrinia
{
    /// <summary>
    /// 数字键盘
    /// </summary>
    public partial class Keypad : Window
    {
        public Keypad(Window owner)
        {
            InitializeComponent();
            // Owner keeps the keypad above the calling window and closes it along with that
            // window.
            Owner = owner;
        }

        public string Result
        {
            get { return txtResult.Text; }
            set { txtResult.Text = value; }
        }

        private void btnNumber_Click(object sender, RoutedEventArgs e)
        {
            string key = (string)((Button)sender).Content;
            // An amount takes one point at most.
            if (key == "." && txtResult.Text.Contains("."))
                return;
            // Each button's Content is appended as typed, so it must be the exact character to
            // enter.
            txtResult.Text += key;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (txtResult.Text.Length > 0)
            {
                txtResult.Text = txtResult.Text.Substring(0, txtResult.Text.Length - 1);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtResult.Text = "";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a keypad opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }
    }
}
