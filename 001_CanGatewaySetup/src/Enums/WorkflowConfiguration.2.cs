namespace CanGatewaySetup.Enums
{
    /// <summary>
    /// Defines the workflow configuration used for the CAN setup.
    /// </summary>
    public enum WorkflowConfiguration
    {
        Unset,
        Conversion,
        Passthrough,
        WheelSpeeds
    }
}
