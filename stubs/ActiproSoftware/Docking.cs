// Stand-in for Actipro's docking controls (ActiproSoftware.Windows.Controls.Docking): SplitContainer, ToolWindowContainer
// and ToolWindow, plain working replacements without splitters, floating or title bars.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls.Docking
{
    // Lays its Children side by side: a ToolWindowContainer, or a child with a set Width, keeps its own width;
    // the other children share the rest of the width equally.
    public class SplitContainer : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double fixedWidth = 0;
            double height = 0;
            int flexibleCount = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (IsFixed(child))
                {
                    child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                    fixedWidth += child.DesiredSize.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }
                else
                {
                    flexibleCount++;
                }
            }

            double share = flexibleCount == 0 ? 0 : Math.Max(0, availableSize.Width - fixedWidth) / flexibleCount;
            double flexibleWidth = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (!IsFixed(child))
                {
                    child.Measure(new Size(share, availableSize.Height));
                    flexibleWidth += child.DesiredSize.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }
            }

            return new Size(fixedWidth + flexibleWidth, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double fixedWidth = 0;
            int flexibleCount = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (IsFixed(child))
                {
                    fixedWidth += child.DesiredSize.Width;
                }
                else
                {
                    flexibleCount++;
                }
            }

            double share = flexibleCount == 0 ? 0 : Math.Max(0, finalSize.Width - fixedWidth) / flexibleCount;
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                double width = IsFixed(child) ? child.DesiredSize.Width : share;
                child.Arrange(new Rect(x, 0, width, finalSize.Height));
                x += width;
            }

            return finalSize;
        }

        private static bool IsFixed(UIElement child)
        {
            return child is ToolWindowContainer || (child is FrameworkElement element && !double.IsNaN(element.Width));
        }
    }

    // Shows its Windows one above the other, sharing its height.
    public class ToolWindowContainer : ItemsControl
    {
        public ToolWindowContainer()
        {
            // Actipro's ToolWindowContainer shows its windows as tabs, one at a time; this stub
            // stacks all of them in one column.
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetValue(UniformGrid.ColumnsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(panel);
            ItemsSource = Windows;
        }

        public ObservableCollection<ToolWindow> Windows { get; } = new ObservableCollection<ToolWindow>();
    }

    // Shows its Content; it never has a title bar or an options button. The container sizes set its width; an unbounded
    // docked width leaves the width to layout.
    public class ToolWindow : ContentControl
    {
        private Size containerMinSize;
        private Size containerDockedSize;

        public ToolWindow(bool isOpen)
        {
            Visibility = isOpen ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool HasOptionsButton { get; set; }

        public bool HasTitleBar { get; set; }

        public Size ContainerMinSize
        {
            get => containerMinSize;
            set
            {
                containerMinSize = value;
                MinWidth = value.Width;
            }
        }

        public Size ContainerDockedSize
        {
            get => containerDockedSize;
            set
            {
                containerDockedSize = value;
                Width = double.IsInfinity(value.Width) ? double.NaN : value.Width;
            }
        }
    }
}
