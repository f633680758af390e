// Stand-in for Melmevo.DataSource's CanFullSignal: a CanSignal made from a frame and a signal, and copied.
using Melmevo.DataSource.Can;

namespace Melmevo.DataSource
{
    public class CanFullSignal : CanSignal
    {
        public CanFullSignal()
        {
        }

        public CanFullSignal(DataFrame frame, DataSignal signal)
        {
            DataFrame = frame.Copy();
            DataSignal = signal.Copy();
        }

        public void Copy(ICanSignal sourceSignal)
        {
            DataFrame = sourceSignal.DataFrame.Copy();
            DataSignal = sourceSignal.DataSignal.Copy();
            IsEncrypted = sourceSignal.IsEncrypted;
            EncryptedData = sourceSignal.EncryptedData;
        }

        public object Clone()
        {
            var copy = new CanFullSignal();
            copy.Copy(this);
            return copy;
        }
    }
}
