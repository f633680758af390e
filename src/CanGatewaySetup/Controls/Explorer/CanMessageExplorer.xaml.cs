/*
 * Code-behind for a tree explorer of files, messages and signals rooted at MessageData. It keeps
 * signal check boxes in step with other views through the MVVM Light default messenger. A user
 * tick on a focused check box broadcasts a selected or unselected message. Messages from other
 * senders flow into ProcessSignal, which sets IsChecked on every matching SignalModel in the tree.
 * Each change is followed by a recount of selections per message. The control also answers
 * queries: what is selected, whether it lies under the "Custom" file, and how many file models
 * exist. The search box drives filtering through ApplyFiltering and DataFilter.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Data.Filtering;
using CanGatewaySetup.Annotations;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Messages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Melmevo.WPF.Controls.CAN;

namespace CanGatewaySetup.Controls.Explorer
{
    /// <summary>
    /// Interaction logic for CanMessageExplorer.xaml
    /// </summary>
    public partial class CanMessageExplorer : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        public static readonly DependencyProperty EmptyContentMessageProperty =
            DependencyProperty.Register(nameof(EmptyContentMessage), typeof(string), typeof(CanMessageExplorer), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty ClearSearchBoxCommandProperty =
            DependencyProperty.Register(nameof(ClearSearchBoxCommand), typeof(RelayCommand), typeof(CanMessageExplorer), new PropertyMetadata(default(RelayCommand)));

        /// <summary>
        /// No metadata is given, so it defaults to false and filtering starts off.
        /// </summary>
        public static readonly DependencyProperty ApplyFilteringProperty =
            DependencyProperty.Register(nameof(ApplyFiltering), typeof(bool), typeof(CanMessageExplorer));

        public static readonly DependencyProperty DataFilterProperty =
            DependencyProperty.Register(nameof(DataFilter), typeof(DataFilterBase), typeof(CanMessageExplorer));

        public static readonly DependencyProperty FilterTextProperty =
            DependencyProperty.Register(nameof(FilterText), typeof(string), typeof(CanMessageExplorer));

        public static readonly DependencyProperty MessageDataProperty =
            DependencyProperty.Register(nameof(MessageData), typeof(TreeNodeModel), typeof(CanMessageExplorer));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(TreeNodeModel), typeof(CanMessageExplorer));

        #endregion

        #region Constructor

        /// <summary>
        /// Messenger registrations happen here, so the control receives the six message types from
        /// construction on. Each message type resolves to the matching Handle overload.
        /// </summary>
        public CanMessageExplorer()
        {
            InitializeComponent();

            ClearSearchBoxCommand = new RelayCommand(ClearSearchBoxExecute);

            EmptyContentMessage = Properties.Resources.NothingToDisplayConversion;

            Messenger.Default.Register<CanSignalSelectedMessage>(this, Handle);
            Messenger.Default.Register<CanSignalUnselectedMessage>(this, Handle);
            Messenger.Default.Register<QuerySelectedItemMessage>(this, Handle);
            Messenger.Default.Register<UpdateSelectionCountsMessage>(this, Handle);
            Messenger.Default.Register<SelectionRequestMessage>(this, Handle);
            Messenger.Default.Register<QueryFileModelCountMessage>(this, Handle);
        }

        #endregion

        #region Properties

        public string EmptyContentMessage
        {
            get => (string) GetValue(EmptyContentMessageProperty);
            set => SetValue(EmptyContentMessageProperty, value);
        }

        public RelayCommand ClearSearchBoxCommand
        {
            get => (RelayCommand) GetValue(ClearSearchBoxCommandProperty);
            set => SetValue(ClearSearchBoxCommandProperty, value);
        }

        public bool ApplyFiltering
        {
            get => (bool) GetValue(ApplyFilteringProperty);
            set => SetValue(ApplyFilteringProperty, value);
        }

        public DataFilterBase DataFilter
        {
            get => (DataFilterBase) GetValue(DataFilterProperty);
            set => SetValue(DataFilterProperty, value);
        }

        public string FilterText
        {
            get => (string) GetValue(FilterTextProperty);
            set => SetValue(FilterTextProperty, value);
        }

        public TreeNodeModel MessageData
        {
            get => (TreeNodeModel) GetValue(MessageDataProperty);
            set => SetValue(MessageDataProperty, value);
        }

        public TreeNodeModel SelectedItem
        {
            get => (TreeNodeModel) GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only a focused check box broadcasts, so boxes ticked indirectly through ProcessSignal's
        /// IsChecked changes don't send the message again. The message object is sent
        /// synchronously, and its SelectionState is then copied back to the model. A receiver that
        /// changes SelectionState therefore decides the final tick state. The selection count is
        /// refreshed in every case, focused or not.
        /// </summary>
        private void OnSignalChecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox &&
                checkBox.DataContext is SignalModel signalModel &&
                checkBox.IsFocused)
            {
                var message = CanSignalSelectedMessage.Create(this, signalModel.Signal);
                Messenger.Default.Send(message);

                signalModel.IsChecked = message.SelectionState;
            }

            MessageData.SetMessageSelectedCount();
        }

        /// <summary>
        /// Acts only when a TextBlock or Image tagged with the string "Disabled" is clicked; any
        /// other sender returns early.
        /// </summary>
        private void OnLeftMouseDown(object sender, MouseEventArgs e)
        {
            if (!(sender is TextBlock textBlock && string.Equals((string) textBlock.Tag, "Disabled") ||
                  sender is Image image && string.Equals((string) image.Tag, "Disabled")))
                return;

            // Decrementing and then incrementing leaves SignalCount at its starting value, so the
            // only effect comes from the two setter calls themselves.
            IocProvider.Instance.MainViewModel.SignalCount--;
            IocProvider.Instance.MainViewModel.SignalCount++;
        }

        /// <summary>
        /// Same focus rule as OnSignalChecked, but with no reply value to copy back. Other
        /// explorers clear their matching boxes through Handle(CanSignalUnselectedMessage).
        /// </summary>
        private void OnSignalUnchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox &&
                checkBox.DataContext is SignalModel signalModel &&
                checkBox.IsFocused)
                Messenger.Default.Send(CanSignalUnselectedMessage.Create(this, signalModel.Signal));
            MessageData.SetMessageSelectedCount();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProcessSelectedItem();
        }

        /// <summary>
        /// FilterText is a dependency property; PropertyChanged is raised as well for listeners
        /// that watch this control's INotifyPropertyChanged event.
        /// </summary>
        private void ClearSearchBoxExecute()
        {
            FilterText = string.Empty;
            OnPropertyChanged(nameof(FilterText));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reports the current selection to the messenger. The flag is true only when the selected
        /// item is a SignalModel and a signal model matching it exists under the file model found
        /// by GetFileModelMatching("Custom"). When that file model is absent, the null-conditional
        /// chain yields null and the flag stays false.
        /// </summary>
        private void ProcessSelectedItem()
        {
            var customSignalSelected = false;
            var selectedItem = SelectedItem;
            if (selectedItem is SignalModel sig)
            {
                var customFileModel = MessageData.GetFileModelMatching("Custom");

                var foundItem = customFileModel?.Children.OfType<MessageModel>().SelectMany(m => m.GetSignalModelsMatching(sig)).FirstOrDefault();
                if (foundItem != null)
                    customSignalSelected = true;
            }
            else
            {
                // The pattern variable is not definitely assigned when the type test fails, so it
                // is set to null here. Non-signal selections then send a null signal.
                sig = null;
            }

            Messenger.Default.Send(CustomSignalSelectedMessage.Create(this, customSignalSelected, sig?.Signal));
        }

        /// <summary>
        /// A null signal is ignored. Matches are looked for two levels down, in MessageModel
        /// children of each top-level node, and are collected with ToList before IsChecked is
        /// changed. The same signal listed under several files is updated in each.
        /// </summary>
        private void ProcessSignal(CanFdFullSignal signal, bool selectionState)
        {
            if (signal == null)
                return;
            foreach (var signalModel in MessageData.Children.SelectMany(f => f.Children.OfType<MessageModel>()
                .SelectMany(m => m.GetSignalModelsMatching(signal))).ToList()) signalModel.IsChecked = selectionState;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Filtering is switched off before the new filter is set, then on again only for non-empty
        /// text. ApplyFiltering thus changes value on every keystroke instead of staying true, and
        /// clearing the text leaves it off.
        /// </summary>
        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            ApplyFiltering = false;
            DataFilter = new TreeNodeModelStringFilter {Value = textBox.Text};
            ApplyFiltering = !string.IsNullOrEmpty(textBox.Text) && textBox.Text.Length > 0;
        }

        #endregion

        #region Message Handlers

        /// <summary>
        /// Messages this control sent itself are skipped, since OnSignalChecked has already updated
        /// the local model.
        /// </summary>
        private void Handle(CanSignalSelectedMessage message)
        {
            if (message.Sender == this) return;
            ProcessSignal(message.Signal, message.SelectionState);
        }

        private void Handle(CanSignalUnselectedMessage message)
        {
            if (message.Sender == this) return;
            ProcessSignal(message.Signal, false);
        }

        private void Handle(QuerySelectedItemMessage message)
        {
            ProcessSelectedItem();
        }

        private void Handle(UpdateSelectionCountsMessage message)
        {
            MessageData.SetMessageSelectedCount();
        }

        /// <summary>
        /// When no signal model matches, nothing happens. Otherwise the node is marked selected,
        /// becomes SelectedItem, and is scrolled into view in the tree.
        /// </summary>
        private void Handle(SelectionRequestMessage message)
        {
            var signalModel = MessageData.GetSignalModelMatching(message.Signal);
            if (signalModel == null) return;

            signalModel.IsSelected = true;

            SelectedItem = signalModel;

            ExplorerControl.Explorer.BringItemIntoView(SelectedItem);
        }

        /// <summary>
        /// Answers by writing into the message, which the sender reads after Send returns.
        /// </summary>
        private void Handle(QueryFileModelCountMessage message)
        {
            message.Count = MessageData.GetFileModels().Count();
        }

        #endregion
    }
}
