/*
 * Keeps paging state for a list (page size, current page, total item count) and draws a pager with
 * previous/next buttons and up to five numbered page buttons. It also works out the page count and
 * the first item index from that state. Callers set TotalNum and PageSize, then call goPage or
 * renderView. goPage clamps the requested page, redraws, and then raises goPageEvent with the new
 * page number, so the owner can load rows starting at StartIndex. The window of numbered pages is
 * carried across redraws in middleNum, and the control stays hidden unless there are at least two
 * pages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanrinia
{
    /// <summary>
    /// PageControl.xaml 的交互逻辑
    /// </summary>
    public partial class PageControl : UserControl
    {
        private int pageSize = 8; //每页显示条数
        private int pageNo = 1;   //当前页数
        private int totalNum = 0; //数据总条数

        /// <summary>
        /// Invoked by goPage with the clamped page number after the view has been redrawn; when it
        /// is null, a page change only redraws.
        /// </summary>
        public GoPageEvent goPageEvent = null;  //跳页调用事件
        /// <summary>
        /// These brushes are looked up once from application resources when the control is created;
        /// a missing key gives null because of the as cast.
        /// </summary>
        private Brush greyColor = Application.Current.Resources["GreyButtonBGColor"] as Brush;
        private Brush greenColor = Application.Current.Resources["DefaultGreen"] as Brush;
        private Brush fontColor = Application.Current.Resources["FontColor"] as Brush;
        private Brush whiteColor = Application.Current.Resources["DefaultWhite"] as Brush;

        //是否显示3-5页码
        public bool showNumber = true;
        //页码中间显示的数
        public int middleNum = 0;

        // 构造函数
        public PageControl()
        {
            InitializeComponent();
            // renderView is what makes the control visible again, once there are two or more
            // pages.
            this.Visibility = Visibility.Hidden;  //最开始的时候为隐藏状态
        }
        public int PageSize
        {
            get { return pageSize; }
            set { this.pageSize = value; }
        }
        public int PageNo
        {
            get { return pageNo; }
            // Setting this only stores the value; unlike goPage, it neither clamps nor redraws.
            set { this.pageNo = value; }
        }
        public int TotalPage
        {
            // Ceiling division: 17 items at 8 per page gives 17 / 8 = 2 with remainder 1, so 3
            // pages; 0 items gives 0 pages.
            get { return totalNum % pageSize == 0 ? totalNum / pageSize : totalNum / pageSize + 1; }
        }
        public int TotalNum
        {
            get { return totalNum; }
            set { this.totalNum = value; }
        }
        public int StartIndex
        {
            // Zero-based offset of the current page's first item, e.g. page 3 at 8 per page starts
            // at 16.
            get { return (this.pageNo - 1) * this.pageSize; }
        }
        private void firstPage()
        {
            goPage(1);
        }
        private void lastPage()
        {
            goPage(TotalPage);
        }
        private void nextPage()
        {
            goPage(pageNo + 1);
        }
        private void previousPage()
        {
            goPage(pageNo - 1);
        }
        public void goPage(int p)
        {
            // The upper bound is applied first, so with zero pages TotalPage is 0 and the lower
            // bound then lifts p to 1.
            if (p > TotalPage)
            {
                p = TotalPage;
            }
            if (p < 1)
            {
                p = 1;
            }
            PageNo = p;
            renderView();
            // The event fires after renderView, so a handler already sees the updated PageNo and
            // labels.
            if (goPageEvent != null)
            {
                goPageEvent(pageNo);
            }
        }
        public void renderView()
        {
            this.tbTotalCount.Text = totalNum.ToString();
            this.tbTotalPage.Text = TotalPage.ToString();
            if (TotalPage == 0)   //无数据时隐藏整个控件
            {
                this.Visibility = Visibility.Hidden;
                return;
            }
            if (showNumber)
            {
                //设置页码颜色为灰色
                for (int i = 1; i <= 5; i++)
                {
                    // Each pass first resets all five numbered buttons to enabled, grey and
                    // numbered 1 to 5, so no highlight from the previous page lingers.
                    Button btn = this.FindName("btn" + i) as Button;
                    btn.IsEnabled = true;
                    btn.Content = i.ToString();
                    btn.Background = greyColor;
                    btn.Foreground = fontColor;
                    btn.Visibility = Visibility.Visible;
                }
                if (TotalPage < 5)
                {
                    // With fewer than five pages the buttons keep the numbers 1 to 5; e.g. 3 pages
                    // collapses btn4 and btn5, and the current page's button is found directly by
                    // its number.
                    for (int i = TotalPage; i < 5; i++)
                    {
                        Button btn = this.FindName("btn" + (i + 1)) as Button;
                        btn.Visibility = Visibility.Collapsed;
                    }
                    Button currentPageBtn = this.FindName("btn" + pageNo) as Button;
                    currentPageBtn.Background = greenColor;
                    currentPageBtn.Foreground = whiteColor;
                    currentPageBtn.IsEnabled = false;
                }
                else
                {
                    //计算中间值

                    if (pageNo >= middleNum + 2)
                    {
                        // The five-page window is centred on middleNum and shifts only when the
                        // current page reaches its edge. From the initial 0, page 1 changes
                        // nothing and the minimum below makes it 3 (pages 1 to 5). Moving to page
                        // 5 meets 5 >= 3 + 2, so middleNum becomes 7 and the buttons show 5 to 9,
                        // with the current page on the first button.
                        middleNum = pageNo + 2;
                    }
                    else if (pageNo <= middleNum - 2)
                    {
                        // Going back to page 4 from middleNum 7 meets 4 <= 5, giving 2, which is
                        // raised to 3 below, so pages 1 to 5 show again.
                        middleNum = pageNo - 2;
                    }
                    if (middleNum < 3)
                    {
                        middleNum = 3;
                    }
                    //设置数字
                    for (int i = 1; i <= 5; i++)
                    {
                        // Button i shows middleNum + i - 3; numbers past the last page are
                        // collapsed below, since middleNum has no upper bound.
                        string pageText = (middleNum + i - 3).ToString();
                        Button btn = this.FindName("btn" + i) as Button;
                        btn.Content = pageText;
                        if (int.Parse(pageText) == pageNo)
                        {
                            btn.Background = greenColor;
                            btn.Foreground = whiteColor;
                            // Disabling the current page's button keeps it from being clicked
                            // again.
                            btn.IsEnabled = false;
                        }
                        if (int.Parse(pageText) > TotalPage)
                        {
                            btn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            else
            {
                // With showNumber off, only the previous/next buttons and the page label remain.
                for (int i = 1; i <= 5; i++)
                {
                    Button btn = this.FindName("btn" + i) as Button;
                    btn.Visibility = Visibility.Collapsed;
                }
            }
            this.tbPageNo.Text = this.pageNo.ToString();
            if (pageNo == TotalPage)
            {
                // Next and previous are disabled on the last and first page, so those clicks never
                // ask for a page out of range.
                btnNext.IsEnabled = false;
            }
            else
            {
                btnNext.IsEnabled = true;
            }
            if (pageNo == 1)
            {
                btnPrevious.IsEnabled = false;
            }
            else
            {
                btnPrevious.IsEnabled = true;
            }

            // A single page is hidden just like zero pages, though the page label and counts were
            // still updated above.
            if (TotalPage > 1)
            {
                this.Visibility = Visibility.Visible;  //只有一页的时候隐藏控件
            }
            else
            {
                this.Visibility = Visibility.Hidden;
            }
        }


        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            previousPage();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            nextPage();
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            // A numbered button's Content holds the page number set by renderView, so parsing it
            // gives the target page; this local hides the field of the same name.
            int pageNo = int.Parse((sender as Button).Content.ToString());
            goPage(pageNo);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
