// Stand-in for Melmevo.DataSource.Can's DataFrame: a CAN message (frame) as the signal editor edits it.
namespace Melmevo.DataSource.Can
{
    public class DataFrame
    {
        public string Name { get; set; }

        public uint Identifier { get; set; }

        public bool IsExtended { get; set; }

        public uint DataLengthCode { get; set; } = 8;

        internal DataFrame Copy() => (DataFrame)MemberwiseClone();
    }
}
