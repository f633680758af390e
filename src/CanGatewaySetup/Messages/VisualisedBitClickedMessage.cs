namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    internal class VisualisedBitClickedMessage : MessageBase
    {
        /// <summary>
        /// The click is reported only as this Id; nothing else about the bit is carried.
        /// </summary>
        public long Id { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VisualisedBitClickedMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private VisualisedBitClickedMessage(object sender, long id)
            : base(sender)
        {
            this.Id = id;
        }
        
        /// <summary>
        /// Creates a new <see cref="VisualisedBitClickedMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="VisualisedBitClickedMessage"/>.
        /// </returns>
        public static VisualisedBitClickedMessage Create(object sender, long id)
        {
            return new VisualisedBitClickedMessage(sender, id);
        }
    }
}
