/*
 * Defines a callback type that takes one integer argument and returns nothing.
 */
namespace lanrinia
{
    public delegate void GoPageEvent(int p);
}
