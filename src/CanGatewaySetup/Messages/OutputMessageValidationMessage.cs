namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Carries a property name and, optionally, new text. The two-argument Create leaves NewText
    /// null.
    /// </summary>
    public class OutputMessageValidationMessage : MessageBase
    {
        public string PropertyName { get; }

        public string NewText { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputMessageValidationMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private OutputMessageValidationMessage(object sender, string propertyName, string newText)
            : this(sender, propertyName)
        {
            // The chained two-argument constructor runs first and sets Sender and PropertyName.
            // NewText is stored only after that.
            this.NewText = newText;
        }
        
        private OutputMessageValidationMessage(object sender, string propertyName)
            : base(sender)
        {
            this.PropertyName = propertyName;
        }
        
        /// <summary>
        /// Creates a new <see cref="OutputMessageValidationMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="OutputMessageValidationMessage"/>.
        /// </returns>
        public static OutputMessageValidationMessage Create(object sender, string propertyName)
        {
            return new OutputMessageValidationMessage(sender, propertyName);
        }
        
        /// <summary>
        /// Creates a new <see cref="OutputMessageValidationMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="OutputMessageValidationMessage"/>.
        /// </returns>
        public static OutputMessageValidationMessage Create(object sender, string propertyName, string newText)
        {
            return new OutputMessageValidationMessage(sender, propertyName, newText);
        }
    }
}
