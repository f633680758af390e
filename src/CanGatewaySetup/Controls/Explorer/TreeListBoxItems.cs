/*
 * Adapter that lets the tree list box read and write tree state straight from TreeNodeModel
 * properties. The path strings name the same properties for binding. Items that aren't
 * TreeNodeModels yield null children and false flags, and the setters ignore them.
 */
using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;

namespace CanGatewaySetup.Controls.Explorer
{
    internal sealed class DefaultTreeListBoxItemAdapter : TreeListBoxItemAdapter
    {
        public DefaultTreeListBoxItemAdapter()
        {
            ChildrenPath = nameof(TreeNodeModel.Children);
            IsExpandedPath = nameof(TreeNodeModel.IsExpanded);
            IsLoadingPath = nameof(TreeNodeModel.IsLoading);
            IsSelectablePath = nameof(TreeNodeModel.IsSelectable);
            IsSelectedPath = nameof(TreeNodeModel.IsSelected);
        }

        public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
        {
            return (item as TreeNodeModel)?.Children;
        }

        public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        {
            return item is TreeNodeModel node && node.IsExpanded;
        }

        public override bool GetIsLoading(TreeListBox ownerControl, object item)
        {
            return item is TreeNodeModel node && node.IsLoading;
        }

        public override bool GetIsSelectable(TreeListBox ownerControl, object item)
        {
            return item is TreeNodeModel node && node.IsSelectable;
        }

        public override bool GetIsSelected(TreeListBox ownerControl, object item)
        {
            return item is TreeNodeModel node && node.IsSelected;
        }

        /// <summary>
        /// Both the path and the search text are the node's Name, so searching in the tree matches
        /// node names only.
        /// </summary>
        public override string GetPath(TreeListBox ownerControl, object item)
        {
            return (item as TreeNodeModel)?.Name;
        }

        public override string GetSearchText(TreeListBox ownerControl, object item)
        {
            return (item as TreeNodeModel)?.Name;
        }

        /// <summary>
        /// Writes go through the model's setters, which raise change notification only when the
        /// value actually changes.
        /// </summary>
        public override void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
        {
            if (!(item is TreeNodeModel node))
                return;
            node.IsExpanded = value;
        }

        public override void SetIsSelected(TreeListBox ownerControl, object item, bool value)
        {
            if (!(item is TreeNodeModel node))
                return;
            node.IsSelected = value;
        }
    }
}
