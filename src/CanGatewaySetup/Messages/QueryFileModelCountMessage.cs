namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    
    public class QueryFileModelCountMessage : MessageBase
    {
        /// <summary>
        /// Recipients write the answer here while Send runs. It stays 0 if nobody answers, the same
        /// as a real count of zero.
        /// </summary>
        public int Count { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryFileModelCountMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private QueryFileModelCountMessage(object sender)
            : base(sender)
        {
        }
        
        /// <summary>
        /// Creates a new <see cref="QueryFileModelCountMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="QueryFileModelCountMessage"/>.
        /// </returns>
        public static QueryFileModelCountMessage Create(object sender)
        {
            return new QueryFileModelCountMessage(sender);
        }
    }
}
