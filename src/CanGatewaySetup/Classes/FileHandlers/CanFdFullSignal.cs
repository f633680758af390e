/*
 * Signal record for CAN FD frames that extends CanFullSignal with unsigned start bit, original
 * start bit and length, plus the frame's data length code and identifier. It is built from a frame
 * and a signal, serialised with Json.NET, and duplicated through Clone.
 */
using Melmevo.DataSource;
using Newtonsoft.Json;
using System.Diagnostics;
using Melmevo.DataSource.Can;

namespace CanGatewaySetup.Classes
{
    /// <summary>
    /// New variables compared to CanFullSignal:
    /// OriginalStartBit, StartBit and Length are now uint instead of int 
    /// </summary>
    [DebuggerDisplay("{Name}, {StartBit}, {Length}")]
    [JsonObject]
    public class CanFdFullSignal : CanFullSignal
    {
        public uint  StartBit {get; set; }
        public uint  OriginalStartBit {get; set; }
        public uint  DataLengthCode { get; set; }
        public uint  Identifier { get; set; }
        public uint  Length { get; set; }

        /// <summary>
        /// Json.NET uses this parameterless constructor during deserialisation, then fills the
        /// properties through their setters.
        /// </summary>
        [JsonConstructor]
        internal CanFdFullSignal()
        { }
        public CanFdFullSignal(DataFrame frame, DataSignal signal) : base(frame, signal)
        {
            StartBit = (uint)signal.StartBit;
            OriginalStartBit = (uint)signal.OriginalStartBit;
            DataLengthCode = frame.DataLengthCode;
            Identifier = (uint)frame.Identifier;
            Length = (uint)signal.Length;
            
        }
        /// <summary>
        /// Only delegates to the base Copy, so none of the five unsigned properties declared here
        /// are copied by it.
        /// </summary>
        public void Copy(ICanSignal sourceSignal)
        {
            base.Copy(sourceSignal);
        }
        /// <summary>
        /// Hides the base Clone; base fields come through Copy, and the five unsigned properties
        /// are assigned one by one because Copy leaves them out.
        /// </summary>
        public new object Clone()
        {
            var copy = new CanFdFullSignal();
            copy.Copy(this);
            copy.StartBit = StartBit;
            copy.OriginalStartBit = OriginalStartBit;
            copy.DataLengthCode = DataLengthCode;
            copy.Identifier = Identifier;
            copy.Length = Length;
            return copy;
        }
    }
}
