/*
 * Four status values with ordinals 0 to 3; the first one is the default.
 */
namespace lanrinia
{
   public enum MakeStatus
    {
        已提交, 制作中,
        已上菜, 已取消,
    }
}
