namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Uses MessageBase's parameterless constructor, so Sender is null and nothing else is carried.
    /// </summary>
    internal sealed class UpdateSelectionCountsMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateSelectionCountsMessage"/> class.
        /// </summary>
        private UpdateSelectionCountsMessage()
        {
            
        }
        
        /// <summary>
        /// Creates a new <see cref="UpdateSelectionCountsMessage"/>.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="UpdateSelectionCountsMessage"/>.
        /// </returns>
        public static UpdateSelectionCountsMessage Create()
        {
            return new UpdateSelectionCountsMessage();
        }
    }
}
