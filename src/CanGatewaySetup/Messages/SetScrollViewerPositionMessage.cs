namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Sender is set to null explicitly and there is no payload, so recipients cannot filter on who
    /// sent it.
    /// </summary>
    public class SetScrollViewerPositionMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetScrollViewerPositionMessage"/> class.
        /// </summary>
        private SetScrollViewerPositionMessage()
            : base(null)
        {
        }
        
        /// <summary>
        /// Creates a new <see cref="SetScrollViewerPositionMessage"/>.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="SetScrollViewerPositionMessage"/>.
        /// </returns>
        public static SetScrollViewerPositionMessage Create()
        {
            return new SetScrollViewerPositionMessage();
        }
    }
}
