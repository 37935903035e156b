/*
 * Declares the handler signature for menu clicks, which receives a MenuItemControl.
 */
using Common;
using System.Windows;

namespace lanrinia
{
    public delegate void MenuClick(MenuItemControl currentMenu);

   
}
