using CanGatewaySetup.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CanGatewaySetup.Classes
{
    /// <summary>
    /// An interface for returning fully populated signals.
    /// </summary>
    public interface IOutputContentCreation
    {
        /// <summary>
        /// Return a collection of output signals and formatted INI string.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="enablePassthrough"></param>
        /// <param name="workflow"></param>
        /// <returns>A collection of output signals and formatted INI string.</returns>
        (Collection<CanFdFullSignal> canFdSignals, string outputText) CreateIniContent(List<OutputMessageViewModel> messages, bool enablePassthrough, Enums.WorkflowConfiguration workflow);
    }
}
