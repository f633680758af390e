/*
 * Carries no data and has a null Sender; the constructor is private, so Create is the only way to
 * build one.
 */
namespace CanGatewaySetup.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    public class GetScrollViewerPositionMessage : MessageBase
    {
        private GetScrollViewerPositionMessage()
            : base(null)
        {
        }

        public static GetScrollViewerPositionMessage Create()
        {
            return new GetScrollViewerPositionMessage();
        }
    }
}
