/*
 * Edits three stored settings through AppSettingsUtils: the ticket printer, the print count and
 * whether product details are printed. Loading fills the controls from the stored values, Save
 * writes all three back at once, and closing hides the pop-up without saving.
 */
using Common;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanrinia
{
    /// <summary>
    /// 打印设置: the settings PrinterManager reads
    /// </summary>
    public partial class PrintSettingsControl : UserControl
    {
        public PrintSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cbPrinter.ItemsSource = PrinterSettings.InstalledPrinters;
            // An empty ticketPrint selects nothing, and PrinterManager then picks a "58" printer.
            cbPrinter.SelectedItem = AppSettingsUtils.Get("ticketPrint");
            txtPrintCount.Text = AppSettingsUtils.Get("printCount");
            chkProductDetails.IsChecked = AppSettingsUtils.Get("printProductInfoDetails") == "true";
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A stored name that is not among the installed printers leaves nothing selected, so
            // this stores an empty name.
            AppSettingsUtils.Set("ticketPrint", (string)cbPrinter.SelectedItem ?? "");
            AppSettingsUtils.Set("printCount", txtPrintCount.Text);
            // Stored as lowercase "true"/"false" because Loaded compares against "true" exactly.
            AppSettingsUtils.Set("printProductInfoDetails", chkProductDetails.IsChecked == true ? "true" : "false");
            App.showToast("保存成功");
        }

        /// <summary>
        /// Called by MainPage when its backdrop is clicked.
        /// </summary>
        public void closePage()
        {
            App.hidePopWin();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            App.hidePopWin();
        }

        private void txtPrintCount_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The count box is filled through the on-screen keypad, and Save stores its text
            // without checking it.
            App.showKeypad((TextBox)sender);
        }
    }
}
