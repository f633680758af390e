using System;

namespace CanGatewaySetup.Classes
{
    /// <summary>
    /// Derived values: DefaultDataLengthCode is 64 / 8 = 8 bytes, MaximumStdMessageLength is 64
    /// bits, and MaximumFdMessageLength is 512 bits (64 bytes). Constants are resolved at compile
    /// time, so declaring one before another it depends on is fine. NotSorted is int.MaxValue so an
    /// unsorted item orders after every real index. WheelSpeedGroupName is the underscore form of
    /// WheelSpeed, for use as a DBC name.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The number of bits in a byte.
        /// </summary>
        public const int BitsInByte = 8;

        /// <summary>
        /// The number of bits in a correction output signal.
        /// </summary>
        public const int WheelSpeedOutboundSignalLength = 32;

        /// <summary>
        /// The maximum number of CAN signals supported by a CAN message.
        /// </summary>
        public const int MaximumStandardSignals = 32;

        /// <summary>
        /// The maximum number of correction segments for a signal.
        /// </summary>
        public const int MaximumSignalConversions = 8;

        /// <summary>
        /// The maximum length of a length (Bit for CAN, Byte for CAN FD).
        /// </summary>
        public const int MaximumSignalLength = 64;

        /// <summary>
        /// Maximum number of Vehicle Database channels.
        /// </summary>
        public const int MaximumVehicleDbChannels = 8;

        /// <summary>
        /// The default data length code (DLC) for CAN FD messages.
        /// </summary>
        /// <remarks>From "CAN with Flexible Data-Rate Specification - Version 1.0, 17 April 2012".</remarks>
        public const int DefaultDataLengthCode = MaximumStdMessageLength / BitsInByte;

        /// <summary>
        /// The maximum length of a standard CAN message (in Bits).
        /// </summary>
        public const int MaximumStdMessageLength = 8 * BitsInByte;

        /// <summary>
        /// The maximum length of a CAN FD message (in Bits).
        /// </summary>
        /// <remarks>From "CAN with Flexible Data-Rate Specification - Version 1.0, 17 April 2012".</remarks>
        public const int MaximumFdMessageLength = 64 * BitsInByte;

        /// <summary>
        /// A value used to check if items are sorted in linq.
        /// </summary>
        public const int NotSorted = int.MaxValue;

        /// <summary>
        /// A string which is used in list boxes when the specified value is not in the list.
        /// </summary>
        public const string CustomIdentifier = "Custom";

        #region Filenames

        /// <summary>
        /// The INI filename used for VeDa.
        /// </summary>
        public const string IniFilename = "GWCONFIG.INI";

        /// <summary>
        /// The README filename.
        /// </summary>
        public const string ReadMeFilename = "README.HTML";

        /// <summary>
        /// The DBC filename used that is loaded into a CAN device.
        /// </summary>
        public const string DbcFilename = "GW-CONFIG.DBC";
        #endregion

        #region Wheel
        /// <summary>
        /// The name of the wheel in the DBC.
        /// </summary>
        public const string WheelName = "WheelName";

        /// <summary>
        /// A unique name for the Wheel Speed group.
        /// </summary>
        public const string WheelSpeed = "Wheel Speed";

        /// <summary>
        /// The name of the wheel speed DBC group.
        /// </summary>
        public const string WheelSpeedGroupName = "Wheel_Speed";
        #endregion

        #region Controls

        /// <summary>
        /// The editor control key.
        /// </summary>
        public const string SignalEditorKey = "EditorControlKey";

        /// <summary>
        /// The vehicle editor key.
        /// </summary>
        public const string VehicleEditorKey = "VehicleEditorKey";

        /// <summary>
        /// Thesignal converter key.
        /// </summary>
        public const string SignalConverterKey = "SignalConverterKey";

        /// <summary>
        /// Each value equals its constant's name.
        /// </summary>
        public const string InboundUnitsTextBox = "InboundUnitsTextBox";
        public const string InboundUnitsComboBox = "InboundUnitsComboBox";
        public const string InboundUnitsListBox = "InboundUnitsListBox";
        public const string OutboundUnitsTextBox = "OutboundUnitsTextBox";
        public const string OutboundUnitsComboBox = "OutboundUnitsComboBox";
        public const string OutboundUnitsListBox = "OutboundUnitsListBox";
        /// <summary>
        /// Text values for the pinned and unpinned states.
        /// </summary>
        public const string PinnedStateLocked = "pinned";
        public const string PinnedStateUnlocked = "unpinned";

        #endregion
    }
}
