using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace lanrinia
{
    /// <summary>
    /// 开关按钮
    /// </summary>
    public partial class ToggleSwitchButtonControl : UserControl
    {
        private bool isChecked = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler UnChecked;

        public ToggleSwitchButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting it in code only updates the look; only a click raises Checked/UnChecked.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                bdTrack.Background = value ? Brushes.MediumSeaGreen : Brushes.LightGray;
                elThumb.HorizontalAlignment = value ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // handled here, so the pop-up's backdrop under it does not close the pop-up
            e.Handled = true;
            IsChecked = !IsChecked;
            if (IsChecked)
            {
                Checked?.Invoke(this, new RoutedEventArgs());
            }
            else
            {
                UnChecked?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
