namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Carries only Sender and no payload. Its only constructor is private, so instances come from
    /// Create alone.
    /// </summary>
    internal class SignalAllocationRequestMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalAllocationRequestMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private SignalAllocationRequestMessage(object sender)
            : base(sender)
        {
        }
        
        /// <summary>
        /// Creates a new <see cref="SignalAllocationRequestMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="SignalAllocationRequestMessage"/>.
        /// </returns>
        public static SignalAllocationRequestMessage Create(object sender)
        {
            return new SignalAllocationRequestMessage(sender);
        }
    }
}
