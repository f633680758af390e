namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.ViewModels;
    using GalaSoft.MvvmLight.Messaging;
    using System.Collections.Generic;
    
    internal sealed class OutputMessages : MessageBase
    {
        public List<OutputMessageViewModel> Messages { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputMessages"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private OutputMessages(object sender, List<OutputMessageViewModel> messages)
            : base(sender)
        {
            // The message holds the caller's list instance itself, so later changes to that list
            // are visible to receivers.
            this.Messages = messages;
        }
        
        /// <summary>
        /// Creates a new <see cref="OutputMessages"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="OutputMessages"/>.
        /// </returns>
        public static OutputMessages Create(object sender, List<OutputMessageViewModel> messages)
        {
            return new OutputMessages(sender, messages);
        }
    }
}
