namespace CanGatewaySetup.Enums
{
    public enum WheelLocation
    {
        Unknown,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }
}
