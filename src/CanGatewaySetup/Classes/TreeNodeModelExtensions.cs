/*
 * Query and edit helpers for the explorer tree, where a root TreeNodeModel holds FileModel
 * children, each file holds MessageModel children, and each message holds SignalModel children
 * wrapping a CanFdFullSignal. Lookups walk these levels with OfType filters and return null or an
 * empty sequence when nothing matches. SetMessageSelectedCount derives each message's identifier,
 * name and checked count from its current signal children, so it must be run again after signals
 * are moved or checked.
 */
using System.Collections.Generic;
using System.Linq;
using CanGatewaySetup.Controls.Explorer;
using CanGatewaySetup.ViewModels;
using Melmevo.DataSource;

namespace CanGatewaySetup.Classes
{
    public static class TreeNodeModelExtensions
    {
        /// <summary>
        /// File names are compared with invariant culture, ignoring case.
        /// </summary>
        public static FileModel GetFileModelMatching(this TreeNodeModel treeNodeModel, string name) => treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => string.Equals(f.Name, name, System.StringComparison.InvariantCultureIgnoreCase));

        public static IEnumerable<FileModel> GetFileModels(this TreeNodeModel treeNodeModel) => treeNodeModel.Children.OfType<FileModel>();

        public static FileModel GetVehicleFileModel(this TreeNodeModel treeNodeModel) => treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => f.IsVehicle);

        /// <summary>
        /// A null signal yields null. Otherwise the result is the first file with a message holding
        /// a signal of equal Identifier and Name.
        /// </summary>
        public static FileModel GetFileModelMatching(this TreeNodeModel treeNodeModel, CanFdFullSignal signal) => signal is not null ? treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => f.GetMessageModels().SelectMany(m => m.GetSignalModelsMatching(signal)).Any()) : null;

        public static void RemoveFile(this TreeNodeModel treeNodeModel, FileModel fileModel) => treeNodeModel.Children.Remove(fileModel);

        public static void RemoveMessage(this FileModel fileModel, MessageModel messageModel) => fileModel.Children.Remove(messageModel);

        public static void RemoveSignal(this MessageModel messageModel, SignalModel signalModel) => messageModel.Children.Remove(signalModel);

        public static void RemoveSignal(this MessageModel messageModel, CanFdFullSignal canFullSignal) => messageModel.RemoveSignal(messageModel.GetSignalModelMatching(canFullSignal));

        public static void RemoveItem<T>(this TreeNodeModel treeNodeModel, T item) where T : TreeNodeModel => treeNodeModel.Children.Remove(item);

        /// <summary>
        /// Children that are null count as having no children.
        /// </summary>
        public static bool HasChildren(this TreeNodeModel treeNodeModel) => treeNodeModel.Children is not null && treeNodeModel.Children.Any();

        public static MessageModel GetMessageModelMatching(this FileModel fileModel, uint messageIdentifier) => fileModel.Children.OfType<MessageModel>().FirstOrDefault(m => m.Identifier == messageIdentifier);

        /// <summary>
        /// Uses == on the signal objects, unlike the overload below, which compares Identifier and
        /// Name.
        /// </summary>
        public static SignalModel GetSignalModelMatching(this MessageModel messageModel, CanFdFullSignal signal) => messageModel.Children.OfType<SignalModel>().FirstOrDefault(s => s.Signal == signal);

        public static IEnumerable<SignalModel> GetSignalModelsMatching(this MessageModel messageModel, SignalModel signalModel) => messageModel.Children.OfType<SignalModel>().Where(s => s == signalModel);

        /// <summary>
        /// Name is compared with the default ordinal, case-sensitive comparison.
        /// </summary>
        public static IEnumerable<SignalModel> GetSignalModelsMatching(this MessageModel messageModel, CanFdFullSignal canFullSignal) => messageModel.Children.OfType<SignalModel>().Where(s => s.Signal.Identifier == canFullSignal.Identifier && string.Equals(s.Signal.Name, canFullSignal.Name));

        public static void SetMessageSelectedCount(this TreeNodeModel treeNodeModel)
        {
            foreach (var file in treeNodeModel.Children.OfType<FileModel>())
            foreach (var message in file.Children.OfType<MessageModel>())
            {
                var signals = message.Children.OfType<SignalModel>().ToList();

                // The most common signal identifier wins. For signals with identifiers 0x100,
                // 0x100 and 0x200, it is 0x100 with a count of 2. OrderByDescending is stable, so
                // a tie goes to the identifier seen first. With no signals, the default tuple
                // gives an identifier of 0.
                var messageIdentifier = signals.Select(s => s.Signal.Identifier).Distinct().Select(id => (id, signals.Count(s => s.Signal.Identifier == id))).OrderByDescending(s => s.Item2).FirstOrDefault();
                
                message.Identifier = messageIdentifier.id;

                // The most common group, counted case-insensitively, becomes the name. Ties go to
                // the group seen first, and a message with no signals gets null.
                var messageName = signals.Select(s => s.Signal.Group).Distinct().Select(group => (group, signals.Count(s => string.Equals(s.Signal.Group, group, System.StringComparison.InvariantCultureIgnoreCase)))).OrderByDescending(s => s.Item2).FirstOrDefault();
                
                message.Name = messageName.group;
                
                // Counts every checked child, not only SignalModel ones.
                message.SelectedCount = message.Children.Count(c => c.IsChecked);
            }
        }

        public static List<MessageModel> GetMessageModels(this FileModel fileModel) => fileModel.Children.OfType<MessageModel>().ToList();

        public static List<CanFdFullSignal> GetSignals(this FileModel fileModel) => fileModel.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>().Select(s => s.Signal)).ToList();

        public static List<SignalModel> GetSignalModels(this FileModel fileModel) => fileModel.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>()).ToList();

        public static List<CanFdFullSignal> GetSignals(this System.Collections.ObjectModel.ObservableCollection<OutputMessageViewModel> outputMessages) => outputMessages.SelectMany(m => m.Signals.Select(s => s.SourceSignal)).ToList();

        /// <summary>
        /// Searches across all files and messages and returns the first match in tree order.
        /// Matching uses == on the signal.
        /// </summary>
        public static SignalModel GetSignalModelMatching(this TreeNodeModel treeNodeModel, CanFdFullSignal canFullSignal) => treeNodeModel.Children.OfType<FileModel>().SelectMany(f => f.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>().Where(s => s.Signal == canFullSignal))).FirstOrDefault();

        /// <summary>
        /// Returns the item only if it is a direct child of type T, otherwise null.
        /// </summary>
        public static T GetItemMatching<T>(this TreeNodeModel treeNodeModel, T item) where T : TreeNodeModel => treeNodeModel.Children.OfType<T>().FirstOrDefault(c => c == item);
    }
}
