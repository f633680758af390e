/*
 * Base node for the explorer tree: name, child collection and expanded, loading, selectable,
 * selected and checked flags. The ContentProperty attribute lets XAML place child nodes directly
 * inside a node element. Every flag and Name setter returns early when the value is unchanged, so
 * notifications fire only on real changes.
 */
using System.Collections.ObjectModel;
using System.Windows.Markup;
using ActiproSoftware.Windows;
using Melmevo.CanPackage;

namespace CanGatewaySetup.Controls.Explorer
{
    [ContentProperty(nameof(Children))]
    public class TreeNodeModel : ObservableObjectBase
    {
        private bool isExpanded;

        private bool isLoading;

        private bool isSelectable;

        private bool isSelected;

        private bool isChecked;
        private ObservableCollection<TreeNodeModel> children = new ObservableCollection<TreeNodeModel>();

        private string name;

        /// <summary>
        /// The getter recreates an empty collection whenever the field is null, so callers never
        /// receive null. For example, after Children = null the next read returns a new empty
        /// collection.
        /// </summary>
        public ObservableCollection<TreeNodeModel> Children
        {
            get => children ?? (children = new ObservableCollection<TreeNodeModel>());
            // Assigning Children raises no property-change notification.
            set
            {
                if (children == null)
                    children = new ObservableCollection<TreeNodeModel>();
                children = value;
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (value == isExpanded)
                    return;

                isExpanded = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (value == isLoading)
                    return;

                isLoading = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsSelectable
        {
            get => isSelectable;
            set
            {
                if (value == isSelectable)
                    return;

                isSelectable = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected)
                    return;

                isSelected = value;
                NotifyPropertyChanged();
            }
        }

        public string Name
        {
            get => name;
            set
            {
                // string.Equals gives an ordinal, case-sensitive comparison, so changing only the
                // case still notifies.
                if (string.Equals(value, name))
                    return;

                name = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (value == isChecked)
                    return;

                isChecked = value;
                NotifyPropertyChanged();
            }
        }
    }
}
