/*
 * Six message icon kinds, with NONE declared last so its ordinal is 5.
 */
namespace lanrinia
{
    public enum MessageIconType
    {
        SUCCESS,
        FAIL,
        QUESTION,
        WARING,
        SCAN_CODE,
        NONE
    }
}
