// Stand-in for Actipro's RibbonWindow and Ribbon (ActiproSoftware.Windows.Controls.Ribbon): a plain window, and a ribbon
// that holds any plain controls (buttons, a TabControl, group boxes) as items.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Ribbon
{
    public class RibbonWindow : Window
    {
    }

    public class Ribbon : ItemsControl
    {
    }
}
