namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Has two forms. The one-argument Create leaves PropertyName, OldValue and NewValue null, so
    /// recipients then get a change with no details.
    /// </summary>
    internal class SignalChangedInConverterMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalChangedInConverterMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private SignalChangedInConverterMessage(object sender)
            : base(sender)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalChangedInConverterMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private SignalChangedInConverterMessage(object sender, string propertyName, object oldValue, object newValue)
            : this(sender)
        {
            this.PropertyName = propertyName;
            // Value types are boxed here. Compare OldValue and NewValue with Equals, because == on
            // two boxed values compares references.
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
        
        public string PropertyName { get; }

        public object OldValue { get; }
        
        public object NewValue { get; }
        
        /// <summary>
        /// Creates a new <see cref="SignalChangedInConverterMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="SignalChangedInConverterMessage"/>.
        /// </returns>
        public static SignalChangedInConverterMessage Create(object sender)
        {
            return new SignalChangedInConverterMessage(sender);
        }
        
        /// <summary>
        /// Creates a new <see cref="SignalChangedInConverterMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="SignalChangedInConverterMessage"/>.
        /// </returns>
        public static SignalChangedInConverterMessage Create(object sender, string propertyName, object oldValue, object newValue)
        {
            return new SignalChangedInConverterMessage(sender, propertyName, oldValue, newValue);
        }
    }
}
