// PLACEHOLDER (integration only): helper B replaces this file with the real controls.
using System;
using System.Windows;
using System.Windows.Controls;
namespace lanrinia
{
    public class PrintControl : UserControl { public Button btnPrint = new Button(); }
    public class ToggleSwitchButtonControl : UserControl { public bool IsChecked { get; set; } public event RoutedEventHandler Checked; public event RoutedEventHandler UnChecked; }
    public class ToastViewModel { public ToastViewModel(Window parent) { } public void ShowCustomMessage(string m) { } public void ClearAllMessages() { } public void OnUnloaded() { } }
    public class Keypad : Window { public Keypad(Window owner) { } public string Result { get; set; } }
    public class PrintSettingsControl : UserControl { }
}
