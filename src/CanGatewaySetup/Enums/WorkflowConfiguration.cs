/*
 * Enumerates the gateway workflows; the enum itself and its last four members carry
 * LocalizableDescription keys in Properties.Resources.
 */
namespace CanGatewaySetup.Enums
{
    /// <summary>
    /// The workflow configuration within GW.
    /// <see cref="WorkflowDescriptionConverter"/>
    /// </summary>
    [Melmevo.Core.LocalizableDescription("EnumHeader_WorkflowConfiguration", typeof(Properties.Resources))]
    public enum WorkflowConfiguration
    {
        /// <summary>
        /// Unset is 0, the enum's default value; values run implicitly from 0 to 7, and the first
        /// four members have no description attribute.
        /// </summary>
        Unset,
        Conversion,
        Passthrough,
        WheelSpeeds,
        [Melmevo.Core.LocalizableDescription("Workflow_CanToCanFd", typeof(Properties.Resources))]
        CanToCanFd,
        [Melmevo.Core.LocalizableDescription("Workflow_CanFdToCan", typeof(Properties.Resources))]
        CanFdToCan,
        [Melmevo.Core.LocalizableDescription("Workflow_CanToCan", typeof(Properties.Resources))]
        CanToCan,
        [Melmevo.Core.LocalizableDescription("Workflow_CanFdToCanFd", typeof(Properties.Resources))]
        CanFdToCanFd,
    }
}
