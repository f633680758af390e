/*
 * Carries one file name, given to Create and read-only afterwards, with a null Sender; the name is
 * stored as given, unchecked and possibly null.
 */
namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    internal sealed class LoadAppConfigMessage : MessageBase
    {
        public string Filename { get; }

        private LoadAppConfigMessage(string filename)
            : base(null)
        {
            Filename = filename;
        }

        public static LoadAppConfigMessage Create(string filename)
        {
            return new LoadAppConfigMessage(filename);
        }
    }
}
