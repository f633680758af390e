/*
 * Tests the explorer's string filter directly, calling Filter with no context on a single signal
 * node or message node.
 */
using ActiproSoftware.Windows.Data.Filtering;
using CanGatewaySetup.Controls.Explorer;
using Xunit;

namespace CanGatewaySetup.Tests
{
    // J7: the explorer's search box filter on signals and messages.
    public class ExplorerFilterTests
    {
        [Fact]
        public void SignalIsIncludedOnlyWhenItsNameContainsTheText()
        {
            var signal = new SignalModel { Name = "WheelSpeed_FL" };

            // The lower-case "speed" matches "WheelSpeed_FL", so the name comparison ignores case.
            Assert.Equal(DataFilterResult.Included, Filter("speed", signal));
            Assert.Equal(DataFilterResult.Excluded, Filter("rpm", signal));
        }

        [Fact]
        public void MessageIsMatchedByHexIdentifierWithItsSignalsOrByNameOrShownForItsSignals()
        {
            var message = new MessageModel { Name = "EngineData", Identifier = 0x18FEF100 };

            Assert.Equal(DataFilterResult.IncludedWithDescendants, Filter("0x18FE", message));
            Assert.Equal(DataFilterResult.Included, Filter("engine", message));
            // The message has no signals here, yet missing on both name and identifier still gives
            // IncludedByDescendants, which leaves the decision to its signals. A hex identifier
            // match includes all of them.
            Assert.Equal(DataFilterResult.IncludedByDescendants, Filter("rpm", message));
        }

        private static DataFilterResult Filter(string text, TreeNodeModel item)
        {
            return new TreeNodeModelStringFilter { Value = text }.Filter(item, null);
        }
    }
}
