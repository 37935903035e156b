/*
 * Defines a callback type that takes no arguments and returns nothing.
 */
namespace lanrinia
{
    public delegate void ClickEvent();
}
