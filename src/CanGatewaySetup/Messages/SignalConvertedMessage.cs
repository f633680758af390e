namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.ViewModels;
    using GalaSoft.MvvmLight.Messaging;
    
    /// <summary>
    /// Pairs the source and output view models of one conversion. Both are held by reference, so
    /// later edits to them show through.
    /// </summary>
    public class SignalConvertedMessage : MessageBase
    {
        public ConverterSignalViewModel SourceSignal { get; }

        public ConverterSignalViewModel OutputSignal { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalConvertedMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private SignalConvertedMessage(object sender, ConverterSignalViewModel sourceSignal, ConverterSignalViewModel outputSignal)
            : base(sender)
        {
            this.SourceSignal = sourceSignal;
            this.OutputSignal = outputSignal;
        }
        
        /// <summary>
        /// Creates a new <see cref="SignalConvertedMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="SignalConvertedMessage"/>.
        /// </returns>
        public static SignalConvertedMessage Create(object sender, ConverterSignalViewModel sourceSignal, ConverterSignalViewModel outputSignal)
        {
            return new SignalConvertedMessage(sender, sourceSignal, outputSignal);
        }
    }
}
