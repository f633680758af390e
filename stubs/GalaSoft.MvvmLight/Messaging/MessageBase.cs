// Stand-in for MVVM Light's MessageBase (GalaSoft.MvvmLight.Messaging): a plain working replacement.
namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Unlike MVVM Light's MessageBase, this stub has no Target property and no (sender, target)
    /// constructor.
    /// </summary>
    public class MessageBase
    {
        public MessageBase()
        {
        }

        public MessageBase(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; protected set; }
    }
}
