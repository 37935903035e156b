/*
 * Three message button layouts, with ordinals 0 to 2 in declaration order.
 */
namespace lanrinia
{
    public enum MessageButtonType
    {
        DONE,
        OK_CANCEL,
        CANCEL
    }
}
