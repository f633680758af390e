namespace CanGatewaySetup.Classes
{
    /// <summary>
    /// This class represents the 4 different StartBit values
    /// </summary>
    internal class StartBits
    {
        /// <summary>
        /// This constructor will populate the four Start Bit values.
        /// </summary>
        public StartBits(uint iniStd, uint iniConv, uint dbc, uint ui)
        {
            // The four values are stored as given, with no conversion between them, and the
            // get-only properties can be set only here.
            this.IniStandard = iniStd;
            this.IniConversion = iniConv;
            this.Dbc = dbc;
            this.Ui = ui;
        }

        /// <summary>
        /// This constructor will populate the four Start Bit values.
        /// </summary>
        public StartBits(int iniStd, int iniConv, int dbc, int ui)
        {
            // In the default unchecked context a negative argument wraps instead of throwing, so
            // -1 is stored as 4294967295.
            this.IniStandard = (uint)iniStd;
            this.IniConversion = (uint)iniConv;
            this.Dbc = (uint)dbc;
            this.Ui = (uint)ui;
        }

        /// <summary>
        /// This property will hold the standard ini start bit.
        /// </summary>
        public uint IniStandard { get; }

        /// <summary>
        /// This property will hold the Conversion ini start bit.
        /// </summary>
        public uint IniConversion { get; }

        /// <summary>
        /// This property will hold the Dbc start bit.
        /// </summary>
        public uint Dbc { get; }

        /// <summary>
        /// This property will hold the UI representation start bit.
        /// </summary>
        public uint Ui { get; }
    }
}
