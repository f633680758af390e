/*
 * Names wheel positions; NonWheel aliases Unknown, so both equal zero.
 */
namespace CanGatewaySetup.Enums
{
    public enum WheelLocation
    {
        Unknown,
        NonWheel = Unknown,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }
}
