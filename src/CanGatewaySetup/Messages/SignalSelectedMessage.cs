namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    public class SignalSelectedMessage : MessageBase
    {
        /// <summary>
        /// The selected signal is identified only by this Id.
        /// </summary>
        public long Id { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalSelectedMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private SignalSelectedMessage(object sender, long id)
            : base(sender)
        {
            this.Id = id;
        }
        
        /// <summary>
        /// Creates a new <see cref="SignalSelectedMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="SignalSelectedMessage"/>.
        /// </returns>
        public static SignalSelectedMessage Create(object sender, long id)
        {
            return new SignalSelectedMessage(sender, id);
        }
    }
}
