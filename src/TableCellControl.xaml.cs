/*
 * A WPF user control for one table cell, with a number, a price and a status text framed by a top
 * and bottom border. TableCellStatus maps each of three statuses to a pair of named styles from
 * the control's resources. Three methods recolour the borders to mark the cell as switch-selected,
 * selected or unselected, independently of the status.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanrinia
{
    /// <summary>
    /// TableCellControl.xaml 的交互逻辑
    /// </summary>
    public partial class TableCellControl : UserControl
    {
        public TableCellControl()
        {
            InitializeComponent();
        }

        public String TitleText
        {
            set { this.txtNo.Text = value; }
            get { return this.txtNo.Text; }
        }

        public String PriceText
        {
            set { this.txtPrice.Text = value; }
            get { return this.txtPrice.Text; }
        }

        /// <summary>
        /// Starts as IDLE, but only the setter applies styles, so the look before the first
        /// assignment comes from the XAML alone.
        /// </summary>
        private TableCellStatus status = TableCellStatus.IDLE;
        public TableCellStatus TableCellStatus
        {
            get { return this.status; }
            set
            {
                Style styleTitle = null;
                Style styleContent = null;

                this.status = value;
                if (status == TableCellStatus.IDLE)
                {
                    styleTitle = (Style)this.Resources["idleStatusTitle"];
                    styleContent = (Style)this.Resources["idleStatusContent"];
                }
                else if (status == TableCellStatus.USE)
                {
                    styleTitle = (Style)this.Resources["useStatusTitle"];
                    styleContent = (Style)this.Resources["useStatusContent"];
                }
                else if (status == TableCellStatus.BOOKING)
                {
                    styleTitle = (Style)this.Resources["bookingStatusTitle"];
                    styleContent = (Style)this.Resources["bookingStatusContent"];
                }

                // A value matching none of the three statuses leaves both styles null, which
                // clears the styles on both text blocks.
                this.txtNo.Style = styleTitle;
                this.txtStatus.Style = styleContent;
            }
        }
        

        public void SwitchSelected()
        {
            // 切换选中
            this.borderTop.BorderBrush = Brushes.GreenYellow;
            // The top border draws the left, top and right edges and the bottom border the left,
            // right and bottom edges, so together they frame the cell 4 units wide.
            this.borderTop.BorderThickness = new Thickness(4, 4, 4, 0);
            this.borderBottom.BorderBrush = Brushes.GreenYellow;
            this.borderBottom.BorderThickness = new Thickness(4, 0, 4, 4);
        }
        public void Selected()
        {
            // 选中
            this.borderTop.BorderBrush = Brushes.Pink;
            this.borderTop.BorderThickness = new Thickness(4, 4, 4, 0);
            this.borderBottom.BorderBrush = Brushes.Pink;
            this.borderBottom.BorderThickness = new Thickness(4, 0, 4, 4);
        }
        /// <summary>
        /// Colours the borders with the text blocks' current backgrounds, so a later status change
        /// does not recolour them until this runs again.
        /// </summary>
        public void UnSelecte()
        {
            // 取消选中
            this.borderTop.BorderBrush = this.txtNo.Background;
            this.borderTop.BorderThickness = new Thickness(0,4,0,0);
            this.borderBottom.BorderBrush = this.txtStatus.Background;
            this.borderBottom.BorderThickness = new Thickness(0, 0, 0, 4);
        }
    }
}
