using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// Cell borders of the program's tables, applied after ItemsSource is set.
    /// </summary>
    public static class DataGridUtils
    {
        private static readonly Brush line = new SolidColorBrush(Color.FromRgb(0xDD, 0xDD, 0xDD));

        /// <summary>A thin border around every cell.</summary>
        public static void SetCellBorder(DataGrid grid)
        {
            grid.GridLinesVisibility = DataGridGridLinesVisibility.All;
            grid.HorizontalGridLinesBrush = line;
            grid.VerticalGridLinesBrush = line;
        }

        /// <summary>Only a line under each row.</summary>
        public static void SetCellBorderBottom(DataGrid grid)
        {
            grid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
            grid.HorizontalGridLinesBrush = line;
        }
    }
}
