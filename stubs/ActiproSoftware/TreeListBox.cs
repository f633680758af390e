// Stand-in for Actipro's TreeListBox and TreeListBoxItemAdapter (ActiproSoftware.Windows.Controls.Grids): a list box of
// the tree's visible rows, indented, with an expander on the rows that have children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ActiproSoftware.Windows.Data.Filtering;

namespace ActiproSoftware.Windows.Controls.Grids
{
    // RootItem: the tree (shown itself only when IsRootItemVisible); ItemAdapter: children, expansion and selection of an item;
    // DataFilter: applied while IsFilterActive; SelectedItem and SelectionChanged as in a ListBox (do not set ItemsSource).
    // Rows follow the items' PropertyChanged and their children's CollectionChanged.
    public class TreeListBox : ListBox
    {
        public static readonly DependencyProperty RootItemProperty = Register(nameof(RootItem), typeof(object), null);
        public static readonly DependencyProperty IsRootItemVisibleProperty = Register(nameof(IsRootItemVisible), typeof(bool), true);
        public static readonly DependencyProperty ItemAdapterProperty = Register(nameof(ItemAdapter), typeof(TreeListBoxItemAdapter), null);
        public static readonly DependencyProperty DataFilterProperty = Register(nameof(DataFilter), typeof(DataFilterBase), null);
        public static readonly DependencyProperty IsFilterActiveProperty = Register(nameof(IsFilterActive), typeof(bool), false);

        private readonly ObservableCollection<object> rows = new ObservableCollection<object>();
        private readonly Dictionary<object, (int Level, bool HasChildren)> rowInfo =
            new Dictionary<object, (int Level, bool HasChildren)>(ReferenceEqualityComparer.Instance);
        private readonly HashSet<TreeListBoxItem> containers = new HashSet<TreeListBoxItem>();
        private readonly List<INotifyPropertyChanged> watchedItems = new List<INotifyPropertyChanged>();
        private readonly List<INotifyCollectionChanged> watchedCollections = new List<INotifyCollectionChanged>();
        private bool refreshPending;

        public TreeListBox()
        {
            ItemsSource = rows;
        }

        public object RootItem
        {
            get => GetValue(RootItemProperty);
            set => SetValue(RootItemProperty, value);
        }

        public bool IsRootItemVisible
        {
            get => (bool)GetValue(IsRootItemVisibleProperty);
            set => SetValue(IsRootItemVisibleProperty, value);
        }

        public TreeListBoxItemAdapter ItemAdapter
        {
            get => (TreeListBoxItemAdapter)GetValue(ItemAdapterProperty);
            set => SetValue(ItemAdapterProperty, value);
        }

        public DataFilterBase DataFilter
        {
            get => (DataFilterBase)GetValue(DataFilterProperty);
            set => SetValue(DataFilterProperty, value);
        }

        public bool IsFilterActive
        {
            get => (bool)GetValue(IsFilterActiveProperty);
            set => SetValue(IsFilterActiveProperty, value);
        }

        // Expands the item's ancestors and scrolls to it (it becomes selected too when the adapter says it is).
        public void BringItemIntoView(object item)
        {
            if (item == null || ItemAdapter == null || RootItem == null)
            {
                return;
            }

            foreach (object ancestor in FindAncestors(RootItem, item) ?? Enumerable.Empty<object>())
            {
                ItemAdapter.SetIsExpanded(this, ancestor, true);
            }

            Refresh();
            if (rows.Contains(item))
            {
                ScrollIntoView(item);
            }
        }

        internal void OnContainerExpandedChanged(TreeListBoxItem container, bool value)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (ItemAdapter == null || item == DependencyProperty.UnsetValue || ItemAdapter.GetIsExpanded(this, item) == value)
            {
                return;
            }

            ItemAdapter.SetIsExpanded(this, item, value);
            ScheduleRefresh();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListBoxItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeListBoxItem container = (TreeListBoxItem)element;
            containers.Add(container);
            UpdateContainer(container, item);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            containers.Remove((TreeListBoxItem)element);
            base.ClearContainerForItemOverride(element, item);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (ItemAdapter != null)
            {
                foreach (object item in e.RemovedItems)
                {
                    ItemAdapter.SetIsSelected(this, item, false);
                }

                foreach (object item in e.AddedItems)
                {
                    ItemAdapter.SetIsSelected(this, item, true);
                }
            }

            base.OnSelectionChanged(e);
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(TreeListBox),
                new PropertyMetadata(defaultValue, (d, e) => ((TreeListBox)d).ScheduleRefresh()));
        }

        private void ScheduleRefresh()
        {
            if (refreshPending)
            {
                return;
            }

            refreshPending = true;
            Dispatcher.BeginInvoke(new Action(Refresh), DispatcherPriority.Background);
        }

        // Rebuilds the visible rows and changes the row list only where it differs, so the selected row stays selected.
        private void Refresh()
        {
            refreshPending = false;
            watchedItems.ForEach(i => i.PropertyChanged -= OnItemPropertyChanged);
            watchedCollections.ForEach(c => c.CollectionChanged -= OnChildrenChanged);
            watchedItems.Clear();
            watchedCollections.Clear();
            rowInfo.Clear();

            List<object> newRows = new List<object>();
            if (RootItem != null && ItemAdapter != null)
            {
                bool filter = IsFilterActive && DataFilter != null;
                if (IsRootItemVisible)
                {
                    AddItem(RootItem, 0, newRows, filter);
                }
                else
                {
                    AddChildren(RootItem, 0, newRows, filter);
                }
            }

            HashSet<object> keep = new HashSet<object>(newRows, ReferenceEqualityComparer.Instance);
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (!keep.Contains(rows[i]))
                {
                    rows.RemoveAt(i);
                }
            }

            for (int i = 0; i < newRows.Count; i++)
            {
                if (i < rows.Count && ReferenceEquals(rows[i], newRows[i]))
                {
                    continue;
                }

                int oldIndex = -1;
                for (int j = i + 1; j < rows.Count && oldIndex < 0; j++)
                {
                    oldIndex = ReferenceEquals(rows[j], newRows[i]) ? j : -1;
                }

                if (oldIndex < 0)
                {
                    rows.Insert(i, newRows[i]);
                }
                else
                {
                    rows.Move(oldIndex, i);
                }
            }

            while (rows.Count > newRows.Count)
            {
                rows.RemoveAt(rows.Count - 1);
            }

            foreach (TreeListBoxItem container in containers.ToList())
            {
                UpdateContainer(container, ItemContainerGenerator.ItemFromContainer(container));
            }

            object requested = ItemAdapter == null ? null : rows.FirstOrDefault(r => r != SelectedItem && ItemAdapter.GetIsSelected(this, r));
            if (requested != null)
            {
                SetCurrentValue(SelectedItemProperty, requested);
            }
        }

        // Adds the item and, when it is expanded, its shown descendants (output null: only looks); returns whether it is shown.
        private bool AddItem(object item, int level, List<object> output, bool filter)
        {
            DataFilterResult result = filter ? DataFilter.Filter(item, this) : DataFilterResult.Included;
            if (result == DataFilterResult.Excluded)
            {
                return false;
            }

            int start = output?.Count ?? 0;
            output?.Add(item);
            bool expanded = ItemAdapter.GetIsExpanded(this, item);
            bool hasChildren = AddChildren(item, level + 1, expanded ? output : null, filter && result != DataFilterResult.IncludedWithDescendants);
            if (result == DataFilterResult.IncludedByDescendants && !hasChildren)
            {
                output?.RemoveRange(start, output.Count - start);
                return false;
            }

            rowInfo[item] = (level, hasChildren);
            return true;
        }

        private bool AddChildren(object item, int level, List<object> output, bool filter)
        {
            if (item is INotifyPropertyChanged observableItem)
            {
                observableItem.PropertyChanged += OnItemPropertyChanged;
                watchedItems.Add(observableItem);
            }

            IEnumerable children = ItemAdapter.GetChildren(this, item);
            if (children is INotifyCollectionChanged observableChildren)
            {
                observableChildren.CollectionChanged += OnChildrenChanged;
                watchedCollections.Add(observableChildren);
            }

            bool anyShown = false;
            foreach (object child in children ?? Enumerable.Empty<object>())
            {
                anyShown |= AddItem(child, level, output, filter);
            }

            return anyShown;
        }

        private IEnumerable<object> FindAncestors(object parent, object item)
        {
            foreach (object child in ItemAdapter.GetChildren(this, parent) ?? Enumerable.Empty<object>())
            {
                if (ReferenceEquals(child, item))
                {
                    return new[] { parent };
                }

                IEnumerable<object> found = FindAncestors(child, item);
                if (found != null)
                {
                    return found.Prepend(parent);
                }
            }

            return null;
        }

        private void UpdateContainer(TreeListBoxItem container, object item)
        {
            if (ItemAdapter == null || !rowInfo.TryGetValue(item, out (int Level, bool HasChildren) row))
            {
                return;
            }

            container.Padding = new Thickness(row.Level * 16, 0, 0, 0);
            container.HasChildren = row.HasChildren;
            container.IsExpanded = ItemAdapter.GetIsExpanded(this, item);
            container.Focusable = ItemAdapter.GetIsSelectable(this, item);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ScheduleRefresh();
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScheduleRefresh();
        }
    }

    // A row: Padding indents it, HasChildren shows its expander, IsExpanded follows the expander. A row that is not
    // selectable is not focusable and does not select on click.
    public class TreeListBoxItem : ListBoxItem
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(nameof(IsExpanded), typeof(bool),
            typeof(TreeListBoxItem), new PropertyMetadata(false, OnIsExpandedChanged));

        public static readonly DependencyProperty HasChildrenProperty = DependencyProperty.Register(nameof(HasChildren), typeof(bool),
            typeof(TreeListBoxItem), new PropertyMetadata(false));

        static TreeListBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListBoxItem), new FrameworkPropertyMetadata(typeof(TreeListBoxItem)));
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool HasChildren
        {
            get => (bool)GetValue(HasChildrenProperty);
            set => SetValue(HasChildrenProperty, value);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (Focusable)
            {
                base.OnMouseLeftButtonDown(e);
            }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeListBoxItem container = (TreeListBoxItem)d;
            (ItemsControl.ItemsControlFromItemContainer(container) as TreeListBox)?.OnContainerExpandedChanged(container, (bool)e.NewValue);
        }
    }

    // Gives TreeListBox an item's children, expansion and selection: by default from the properties the paths name.
    public class TreeListBoxItemAdapter
    {
        public string ChildrenPath { get; set; }

        public string IsExpandedPath { get; set; }

        public string IsLoadingPath { get; set; }

        public string IsSelectablePath { get; set; }

        public string IsSelectedPath { get; set; }

        public virtual IEnumerable GetChildren(TreeListBox ownerControl, object item)
        {
            return GetValue(item, ChildrenPath) as IEnumerable;
        }

        public virtual bool GetIsExpanded(TreeListBox ownerControl, object item)
        {
            return GetValue(item, IsExpandedPath) is true;
        }

        public virtual bool GetIsLoading(TreeListBox ownerControl, object item)
        {
            return GetValue(item, IsLoadingPath) is true;
        }

        public virtual bool GetIsSelectable(TreeListBox ownerControl, object item)
        {
            return IsSelectablePath == null || GetValue(item, IsSelectablePath) is true;
        }

        public virtual bool GetIsSelected(TreeListBox ownerControl, object item)
        {
            return GetValue(item, IsSelectedPath) is true;
        }

        public virtual string GetPath(TreeListBox ownerControl, object item)
        {
            return item?.ToString();
        }

        public virtual string GetSearchText(TreeListBox ownerControl, object item)
        {
            return item?.ToString();
        }

        public virtual void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
        {
            SetValue(item, IsExpandedPath, value);
        }

        public virtual void SetIsSelected(TreeListBox ownerControl, object item, bool value)
        {
            SetValue(item, IsSelectedPath, value);
        }

        private static object GetValue(object item, string path)
        {
            return path == null ? null : item?.GetType().GetProperty(path)?.GetValue(item);
        }

        private static void SetValue(object item, string path, object value)
        {
            if (path != null)
            {
                item?.GetType().GetProperty(path)?.SetValue(item, value);
            }
        }
    }
}
