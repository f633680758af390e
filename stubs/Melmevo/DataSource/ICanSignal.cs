// Stand-in for Melmevo.DataSource's ICanSignal: what one CAN signal copies from another.
using Melmevo.DataSource.Can;

namespace Melmevo.DataSource
{
    public interface ICanSignal
    {
        DataFrame DataFrame { get; }

        DataSignal DataSignal { get; }

        ByteOrder ByteOrder { get; }

        DataFormat DataFormat { get; }

        bool IsEncrypted { get; }

        byte[] EncryptedData { get; }
    }
}
