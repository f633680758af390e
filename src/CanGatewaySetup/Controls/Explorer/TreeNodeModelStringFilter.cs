/*
 * Search filter for the explorer tree. Signals are included only when their name matches Value. A
 * message whose identifier text matches is shown with all its signals. Otherwise a message with a
 * matching name is included, and one without appears only if a descendant passes. Other nodes,
 * such as files, are always included.
 */
using ActiproSoftware.Windows.Data.Filtering;

namespace CanGatewaySetup.Controls.Explorer
{
    internal sealed class TreeNodeModelStringFilter : StringFilterBase
    {
        public override DataFilterResult Filter(object item, object context)
        {
            switch (item)
            {
                case SignalModel signalModel:
                    return !FilterByString(signalModel.Name, Value) ? DataFilterResult.Excluded : DataFilterResult.Included;
                case MessageModel messageModel:
                    // Identifier 291 formats as "0x123", so typing "0x123" matches it.
                    if (FilterByString($"0x{messageModel.Identifier:X}", Value))
                        return DataFilterResult.IncludedWithDescendants;
                    return !FilterByString(messageModel.Name, Value) ? DataFilterResult.IncludedByDescendants : DataFilterResult.Included;
            }

            return DataFilterResult.Included;
        }
    }
}
