// Stand-in for Actipro's shared helpers (ObservableObjectBase, VisualTreeHelperExtended, WindowChromeTitleBarPanel,
// collection extensions): plain working replacements.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiproSoftware.Windows
{
    public abstract class ObservableObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace ActiproSoftware.Windows.Media
{
    public static class VisualTreeHelperExtended
    {
        // Depth first, parents before their children.
        public static IEnumerable<T> GetAllDescendants<T>(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    yield return match;
                }

                foreach (T descendant in GetAllDescendants<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Primitives
{
    public class WindowChromeTitleBarPanel : DockPanel
    {
    }
}

namespace ActiproSoftware.Windows.Extensions
{
    public static class IListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                list.Add(item);
            }
        }
    }
}
