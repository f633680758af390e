namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Uses MessageBase's parameterless constructor, so Sender is null and the message carries no
    /// data.
    /// </summary>
    internal sealed class QuerySelectedItemMessage : MessageBase
    {      
        /// <summary>
        /// Initializes a new instance of the <see cref="QuerySelectedItemMessage"/> class.
        /// </summary>
        private QuerySelectedItemMessage()
        {
            
        }
        
        /// <summary>
        /// Creates a new <see cref="QuerySelectedItemMessage"/>.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="QuerySelectedItemMessage"/>.
        /// </returns>
        public static QuerySelectedItemMessage Create()
        {
            return new QuerySelectedItemMessage();
        }
    }
}
