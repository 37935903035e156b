/*
 * Popup control that shows a caller-supplied DataTable in a grid; a left click on a row passes
 * that row to the MainPage held in Tag, then hides the popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Common;

namespace lanrinia
{
	/// <summary>
	/// SelectScanProductControl.xaml 的交互逻辑
	/// </summary>
	public partial class SelectScanProductControl : UserControl
	{
        /// <summary>
        /// Must be set before Loaded fires, because initDataGrid binds to it without a null check.
        /// </summary>
        public System.Data.DataTable dt;

		public SelectScanProductControl()
		{
			this.InitializeComponent();
            
		}

        private void initDataGrid()
        {
            dataGrid1.ItemsSource = dt.AsDataView();
            // Selects the first row, so SelectedIndex starts at 0 rather than -1.
            dataGrid1.SelectedIndex = 0;
            DataGridUtils.SetCellBorderBottom(dataGrid1);
        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }
        public void closePage()
        {
            App.hidePopWin();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            initDataGrid();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            closePage();
        }

        private void dataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tag must hold a MainPage, or this cast throws.
            MainPage page = (MainPage)this.Tag;
            page.setScanProduct(dt.Rows[this.dataGrid1.SelectedIndex]);
            closePage();
        }

   }
}
