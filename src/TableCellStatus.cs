using System.Windows;
using System.Windows.Controls;

namespace lanrinia 
{
   /// <summary>
   /// Declaration order fixes the values, IDLE = 0 through END = 4. Reordering changes any stored
   /// or compared numbers.
   /// </summary>
   public enum TableCellStatus
    {
        IDLE, //空闲状态
        USE, //开台状态
        BOOKING, //预定状态
        CLOSE, //封存状态
        END //已完成状态
    }
}
