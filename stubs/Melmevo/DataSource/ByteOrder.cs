// Stand-in for Melmevo.DataSource's ByteOrder: Motorola (big endian) = 0, Intel (little endian) = 1.
namespace Melmevo.DataSource
{
    public enum ByteOrder
    {
        Motorola = 0,
        Intel = 1
    }
}
