namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Carries only Sender and no payload; sending it is the whole request.
    /// </summary>
    public class ShowVehicleCanMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShowVehicleCanMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private ShowVehicleCanMessage(object sender)
            : base(sender)
        {
        }
        
        /// <summary>
        /// Creates a new <see cref="ShowVehicleCanMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="ShowVehicleCanMessage"/>.
        /// </returns>
        public static ShowVehicleCanMessage Create(object sender)
        {
            return new ShowVehicleCanMessage(sender);
        }
    }
}
