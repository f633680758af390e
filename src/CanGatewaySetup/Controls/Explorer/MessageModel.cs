/*
 * Message node that groups signals and shows a selection count. It is deserialized through the
 * parameterless constructor or built from a group name and signals. Both properties skip
 * notification when the value is unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CanGatewaySetup.Classes;
using Newtonsoft.Json;
using Melmevo.DataSource;

namespace CanGatewaySetup.Controls.Explorer
{
    [JsonObject]
    public sealed class MessageModel : TreeNodeModel
    {
        private int selectedCount;

        private uint identifier;

        [JsonConstructor]
        public MessageModel()
        {
        }

        public int SelectedCount
        {
            get => selectedCount;
            set
            {
                if (value == selectedCount)
                    return;

                selectedCount = value;
                NotifyPropertyChanged();
            }
        }

        public uint Identifier
        {
            get => identifier;
            set
            {
                if (value == identifier)
                    return;

                identifier = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Each signal is wrapped in a SignalModel child. The identifier is taken from the first
        /// signal, so an empty sequence throws. The node itself can't be selected and starts
        /// expanded.
        /// </summary>
        public MessageModel(string groupName, IEnumerable<CanFdFullSignal> signals)
        {
            Name = groupName;
            Children = new ObservableCollection<TreeNodeModel>(signals.Select(s => new SignalModel(s)));
            Identifier = signals.First().Identifier;
            IsSelectable = false;
            IsExpanded = true;
        }
    }
}
