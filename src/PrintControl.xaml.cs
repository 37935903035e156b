/*
 * Reprints the ticket of the order held in R.orderInfo by passing its _id to the printTicket
 * method of whichever page App.mainPage currently is, or shows a toast when no order is held.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanrinia
{
    /// <summary>
    /// 重打最近一笔订单的小票
    /// </summary>
    public partial class PrintControl : UserControl
    {
        public PrintControl()
        {
            InitializeComponent();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (R.orderInfo != null)
            {

                // When mainPage is neither a MainPage nor a TablePage, the click does nothing.
                if (App.mainPage is MainPage)
                {
                    ((MainPage)App.mainPage).printTicket(R.orderInfo["_id"].ToString());
                }
                else if (App.mainPage is TablePage)
                {
                    ((TablePage)App.mainPage).printTicket(R.orderInfo["_id"].ToString());
                }

            }
            else
            {
                App.showToast("无订单可打印");
            }
        }
    }
}
