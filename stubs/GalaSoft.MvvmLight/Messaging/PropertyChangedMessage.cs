// Stand-in for MVVM Light's PropertyChangedMessage<T> (GalaSoft.MvvmLight.Messaging), which ViewModelBase broadcasts.
namespace GalaSoft.MvvmLight.Messaging
{
    public class PropertyChangedMessage<T> : MessageBase
    {
        public PropertyChangedMessage(object sender, T oldValue, T newValue, string propertyName) : base(sender)
        {
            OldValue = oldValue;
            NewValue = newValue;
            PropertyName = propertyName;
        }

        public T OldValue { get; }

        public T NewValue { get; }

        public string PropertyName { get; }
    }
}
