namespace CanGatewaySetup.Enums
{
    /// <summary>
    /// Describes the length of a CAN message.
    /// </summary>
    public enum MessageSize : uint
    {
        /// <summary>
        /// The standard CAN message size in bits.
        /// </summary>
        Can = Classes.Constants.MaximumStdMessageLength,

        /// <summary>
        /// The CAN FD message size in bits.
        /// </summary>
        CanFd = Classes.Constants.MaximumFdMessageLength
    }
}
