/*
 * Shared integer codes for an order's cancel flag (0 or -1) and its status: booked 1, confirmed 2,
 * ended 5.
 */
namespace lanrinia
{
  public  class OrderStatus
    {

        //取消状态 -1=已取消，0=未取消
      public static readonly int CANCEL_STATUS_NO = 0;
      public static readonly int CANCEL_STATUS_YES = -1;


        //订单状态 1=已预约（未使用） 2=确认（使用） 5=结束（已结帐）
         public static readonly int ORDER_TYPE_BOOKING = 1;
        public static readonly int ORDER_TYPE_CONFIRM = 2;
        public static readonly int ORDER_TYPE_END = 5;
    }
}
