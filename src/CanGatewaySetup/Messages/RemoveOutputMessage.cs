namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Carries only Sender. Which output is meant is not part of the message.
    /// </summary>
    internal sealed class RemoveOutputMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveOutputMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private RemoveOutputMessage(object sender)
            : base(sender)
        {
            
        }
        
        /// <summary>
        /// Creates a new <see cref="RemoveOutputMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="RemoveOutputMessage"/>.
        /// </returns>
        public static RemoveOutputMessage Create(object sender)
        {
            return new RemoveOutputMessage(sender);
        }
    }
}
