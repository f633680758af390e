// Stand-in for Actipro's TaskBoard (ActiproSoftware.Windows.Controls.Views): columns of cards, a card dragged onto a
// column raises CardDragOver, then CardDropped, and unless cancelled moves its item into that column's collection.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ActiproSoftware.Windows.Controls.Views
{
    // ItemsSource: the columns; ItemTemplate: a column's header; CardsPath: the column item's property holding its cards
    // (a list); CardTemplate: a card. Columns and cards get their items as DataContext.
    public class TaskBoard : ItemsControl
    {
        public static readonly DependencyProperty CardsPathProperty =
            DependencyProperty.Register(nameof(CardsPath), typeof(string), typeof(TaskBoard));

        public static readonly DependencyProperty CardTemplateProperty =
            DependencyProperty.Register(nameof(CardTemplate), typeof(DataTemplate), typeof(TaskBoard));

        private TaskBoardCard pressedCard;
        private Point pressedPoint;

        static TaskBoard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskBoard), new FrameworkPropertyMetadata(typeof(TaskBoard)));
        }

        public TaskBoard()
        {
            AllowDrop = true;
        }

        public event EventHandler<TaskCardEventArgs> CardDragOver;

        public event EventHandler<TaskCardEventArgs> CardDropped;

        public string CardsPath
        {
            get => (string)GetValue(CardsPathProperty);
            set => SetValue(CardsPathProperty, value);
        }

        public DataTemplate CardTemplate
        {
            get => (DataTemplate)GetValue(CardTemplateProperty);
            set => SetValue(CardTemplateProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TaskBoardColumn();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TaskBoardColumn;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item || !(element is TaskBoardColumn column))
            {
                return;
            }

            column.Header = item;
            column.HeaderTemplate = ItemTemplate;
            column.ItemTemplate = CardTemplate;
            if (CardsPath != null)
            {
                column.SetBinding(ItemsSourceProperty, new Binding(CardsPath));
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            pressedCard = FindAncestor<TaskBoardCard>(e.OriginalSource as DependencyObject);
            pressedPoint = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (pressedCard == null || e.LeftButton != MouseButtonState.Pressed)
            {
                pressedCard = null;
                return;
            }

            Vector moved = e.GetPosition(this) - pressedPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            TaskBoardCard card = pressedCard;
            pressedCard = null;
            DragDrop.DoDragDrop(card, new DataObject(typeof(TaskBoardCard), card), DragDropEffects.Move);
        }

        // While a handler has set Mouse.OverrideCursor (a card that won't fit, say), the drag shows it.
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
            if (Mouse.OverrideCursor != null)
            {
                e.UseDefaultCursors = false;
                Mouse.SetCursor(Mouse.OverrideCursor);
                e.Handled = true;
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            TaskCardEventArgs args = CreateArgs(e);
            if (args != null)
            {
                CardDragOver?.Invoke(this, args);
            }

            e.Effects = args == null || args.Cancel ? DragDropEffects.None : DragDropEffects.Move;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            e.Handled = true;
            TaskCardEventArgs args = CreateArgs(e);
            if (args == null)
            {
                return;
            }

            CardDropped?.Invoke(this, args);
            if (!args.Cancel)
            {
                MoveCard(args, GetDropIndex(args.TargetColumn, e));
            }
        }

        private TaskCardEventArgs CreateArgs(DragEventArgs e)
        {
            TaskBoardCard card = e.Data.GetData(typeof(TaskBoardCard)) as TaskBoardCard;
            TaskBoardColumn source = card == null ? null : ItemsControlFromItemContainer(card) as TaskBoardColumn;
            TaskBoardColumn target = FindAncestor<TaskBoardColumn>(e.OriginalSource as DependencyObject);
            return source == null || target == null ? null : new TaskCardEventArgs(source, target, card);
        }

        // Before the card under the pointer (after it, in its lower half), or at the end of the column.
        private static int GetDropIndex(TaskBoardColumn column, DragEventArgs e)
        {
            TaskBoardCard over = FindAncestor<TaskBoardCard>(e.OriginalSource as DependencyObject);
            int index = over == null ? -1 : column.ItemContainerGenerator.IndexFromContainer(over);
            if (index < 0)
            {
                return column.Items.Count;
            }

            return e.GetPosition(over).Y > over.ActualHeight / 2 ? index + 1 : index;
        }

        private static void MoveCard(TaskCardEventArgs e, int index)
        {
            IList source = e.SourceColumn.ItemsSource as IList ?? e.SourceColumn.Items;
            IList target = e.TargetColumn.ItemsSource as IList ?? e.TargetColumn.Items;
            object item = e.SourceColumn.ItemContainerGenerator.ItemFromContainer(e.Card);
            int oldIndex = source.IndexOf(item);
            if (oldIndex < 0)
            {
                return;
            }

            source.RemoveAt(oldIndex);
            if (source == target && oldIndex < index)
            {
                index--;
            }

            target.Insert(Math.Min(index, target.Count), item);
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element as T;
        }
    }

    // A column: its header, then its cards.
    public class TaskBoardColumn : HeaderedItemsControl
    {
        static TaskBoardColumn()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskBoardColumn), new FrameworkPropertyMetadata(typeof(TaskBoardColumn)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TaskBoardCard();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TaskBoardCard;
        }
    }

    public class TaskBoardCard : ContentControl
    {
    }

    public class TaskCardEventArgs : CancelEventArgs
    {
        public TaskCardEventArgs(TaskBoardColumn sourceColumn, TaskBoardColumn targetColumn, TaskBoardCard card)
        {
            SourceColumn = sourceColumn;
            TargetColumn = targetColumn;
            Card = card;
        }

        public TaskBoardColumn SourceColumn { get; }

        public TaskBoardColumn TargetColumn { get; }

        public TaskBoardCard Card { get; }
    }
}
