namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Carries only Sender; the message names no file.
    /// </summary>
    internal sealed class UnloadFileMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnloadFileMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private UnloadFileMessage(object sender)
            : base(sender)
        {
        }
        
        /// <summary>
        /// Creates a new <see cref="UnloadFileMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="UnloadFileMessage"/>.
        /// </returns>
        public static UnloadFileMessage Create(object sender)
        {
            return new UnloadFileMessage(sender);
        }
    }
}
