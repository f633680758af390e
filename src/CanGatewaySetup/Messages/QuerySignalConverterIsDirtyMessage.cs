namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    public class QuerySignalConverterIsDirtyMessage : MessageBase
    {
        /// <summary>
        /// Recipients set this while Send runs. It stays false if nobody replies; with several
        /// recipients, the last one to write wins.
        /// </summary>
        public bool IsDirty { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="QuerySignalConverterIsDirtyMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private QuerySignalConverterIsDirtyMessage(object sender)
            : base(sender)
        {
        }
        
        /// <summary>
        /// Creates a new <see cref="QuerySignalConverterIsDirtyMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="QuerySignalConverterIsDirtyMessage"/>.
        /// </returns>
        public static QuerySignalConverterIsDirtyMessage Create(object sender)
        {
            return new QuerySignalConverterIsDirtyMessage(sender);
        }
    }
}
