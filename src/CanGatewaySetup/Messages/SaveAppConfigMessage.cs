/*
 * Carries one file name, given to Create and read-only afterwards, with a null Sender; the name is
 * stored as given, unchecked and possibly null.
 */
namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    internal sealed class SaveAppConfigMessage : MessageBase
    {
        public string Filename { get; }

        private SaveAppConfigMessage(string filename)
            : base(null)
        {
            Filename = filename;
        }

        public static SaveAppConfigMessage Create(string filename)
        {
            return new SaveAppConfigMessage(filename);
        }
    }
}
