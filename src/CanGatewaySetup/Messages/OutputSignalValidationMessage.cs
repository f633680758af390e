namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Has only a three-argument Create, so NewText is whatever the caller passes, null included.
    /// </summary>
    public class OutputSignalValidationMessage : MessageBase
    {
        public string PropertyName { get; }

        public string NewText { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputSignalValidationMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private OutputSignalValidationMessage(object sender, string propertyName, string newText)
            : base(sender)
        {
            this.PropertyName = propertyName;
            this.NewText = newText;
        }
        
        /// <summary>
        /// Creates a new <see cref="OutputSignalValidationMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="OutputSignalValidationMessage"/>.
        /// </returns>
        public static OutputSignalValidationMessage Create(object sender, string propertyName, string newText)
        {
            return new OutputSignalValidationMessage(sender, propertyName, newText);
        }
    }
}
