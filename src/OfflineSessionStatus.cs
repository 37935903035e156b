/*
 * A two-state session flag in which STARTING is 0 and therefore the default value.
 */
namespace lanrinia
{
    public enum OfflineSessionStatus
    {
        STARTING,
        END
    }
}
