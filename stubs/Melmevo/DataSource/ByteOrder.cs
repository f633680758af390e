// Stand-in for Melmevo.DataSource's ByteOrder: Motorola (big endian) = 0, Intel (little endian) = 1.
namespace Melmevo.DataSource
{
    public enum ByteOrder
    {
        Motorola = 0,
        Moto = 0,
        MOTOROLLA = 0,
        BigEndian = 0,
        Intel = 1,
        INTEL = 1,
        LittleEndian = 1
    }
}
