/*
 * Converts between CAN signal representations and identifies wheel-speed signals by name. Signal
 * names are matched, ignoring case, against four fixed name lists to pick a wheel location. A CAN
 * FD file's messages are flattened into one record per signal, each carrying its message's
 * identifier, name, size and extended flag. Such records are later grouped back into messages by
 * identifier to build a file. Motorola start bits are stored as the least significant bit via
 * MotorolaMsbToLsb, and MotorolaLsbToMsb walks the opposite way.
 */
using CanGatewaySetup.Controls.Explorer;
using CanGatewaySetup.Enums;
using Melmevo.CanPackage;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.DataSource.CanFd.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CanGatewaySetup.Classes
{
    internal static class CanSignalExtensionMethods
    {
        /// <summary>
        /// Exact names that mark a front-left wheel-speed signal. WheelSpeed tests this list before
        /// the other three, so a name that appears in several lists resolves to the first list
        /// checked.
        /// </summary>
        private static readonly string[] FrontLeft = new[]
            {
                "1_fl_ws",
                "bmw_flwsp",
                "dvl",
                "esp_wheelspeedfrl_hs",
                "fl_speed",
                "fl_wheel_speed",
                "fl_wheelspeed",
                "fl_whspd",
                "fl_ws",
                "fl_wspd",
                "flspeed",
                "flws",
                "flwspd",
                "ford_wsfl",
                "front_left_wheel_speed",
                "frontleftwheelspeed",
                "gtr_ws_fl",
                "left_wheel_speed_(driven)",
                "lf_wheel_speed",
                "mb_flwsp",
                "nwheelfl",
                "psm_wheelspeed_fl",
                "speed_fl",
                "vwheel_fl",
                "whangvlcfl",
                "wheel_fl",
                "wheel_speed_fl",
                "wheel speed fl",
                "wheel_speed_fl_kph",
                "wheelspd_fl",
                "wheelspeed_fl",
                "wheelspeedfl",
                "wheelspeedfrl",
                "whl_spd_fl",
                "whl_spd_frnt_l",
                "whlfl_w_meas",
                "whlgrndvlctylftdrvn",
                "whlrpm_fl",
                "whlspd_fl",
                "whlspdfl",
                "whspd_fl",
                "whspd_lf",
                "ws_fl",
                "wsp_fl",
                "wspd_fl",
                "wspd_flh",
                "wss_fl",
                "wss_flh",
                "wss_lf",
                "wss1_fl_kmh",
                "wss1_fl_mph"
            };

        private static readonly string[] FrontRight = new[]
            {
                "2_fr_ws",
                "bmw_frwsp",
                "dvr",
                "esp_wheelspeedfrr_hs",
                "ford_wsfr",
                "fr_speed",
                "fr_wheel_speed",
                "fr_wheelspeed",
                "fr_whspd",
                "fr_ws",
                "fr_wspd",
                "front_right_wheel_speed",
                "frontrightwheelspeed",
                "frspeed",
                "frws",
                "frwspd",
                "gtr_ws_fr",
                "mb_frwsp",
                "nwheelfr",
                "psm_wheelspeed_fr",
                "rf_wheel_speed",
                "right_wheel_speed_(driven)",
                "speed_fr",
                "vwheel_fr",
                "whangvlcfr",
                "wheel_fr",
                "wheel_speed_fr",
                "wheel speed fr",
                "wheel_speed_fr_kph",
                "wheelspd_fr",
                "wheelspeed_fr",
                "wheelspeedfr",
                "wheelspeedfrr",
                "whl_spd_fr",
                "whl_spd_frnt_r",
                "whlfr_w_meas",
                "whlgrndvlctyrtdrvn",
                "whlrpm_fr",
                "whlspd_fr",
                "whlspdfr",
                "whspd_rf",
                "ws_fr",
                "wsp_fr",
                "wspd_fr",
                "wspd_frh",
                "wss_fr",
                "wss_frh",
                "wss_rf",
                "wss2_fr_kmh",
                "wss2_fr_mph"
            };

        private static readonly string[] RearLeft = new[]
            {
                "3_rl_ws",
                "bmw_rlwsp",
                "dhl",
                "esp_wheelspeedrel_hs",
                "ford_wsrl",
                "gtr_ws_rl",
                "left_wheel_speed_(non-driven)",
                "lr_wheel_speed",
                "mb_rlwsp",
                "nwheelrl",
                "psm_wheelspeed_rl",
                "rear_left_wheel_speed",
                "rearleftwheelspeed",
                "rl_speed",
                "rl_wheel_speed",
                "rl_wheelspeed",
                "rl_whspd",
                "rl_ws",
                "rl_wspd",
                "rlspeed",
                "rlws",
                "rlwspd",
                "speed_rl",
                "vwheel_rl",
                "whangvlcrl",
                "wheel_rl",
                "wheel_speed_rl",
                "wheel speed rl",
                "wheel_speed_rl_kph",
                "wheelspd_rl",
                "wheelspeed_rl",
                "wheelspeedrel",
                "wheelspeedrl",
                "whl_spd_rear_l",
                "whl_spd_rl",
                "whlgrndvlctylftnndrvn",
                "whlrl_w_meas",
                "whlrpm_rl",
                "whlspd_rl",
                "whlspdrl",
                "whspd_lr",
                "whspd_rl",
                "whspd2_lr",
                "ws_rl",
                "wsp_rl",
                "wspd_rl",
                "wspd_rlh",
                "wss_lr",
                "wss_rl",
                "wss_rl_2",
                "wss_rlh",
                "wss3_rl_kmh",
                "wss3_rl_mph"
            };

        private static readonly string[] RearRight = new[]
            {
                "4_rr_ws",
                "bmw_rrwsp",
                "dhr",
                "esp_wheelspeedrer_hs",
                "ford_wsrr",
                "gtr_ws_rr",
                "mb_rrwsp",
                "nwheelrr",
                "psm_wheelspeed_rr",
                "rear_right_wheel_speed",
                "rearrightwheelspeed",
                "right_wheel_speed_(non-driven)",
                "rr_speed",
                "rr_wheel_speed",
                "rr_wheelspeed",
                "rr_whspd",
                "rr_ws",
                "rr_wspd",
                "rrspeed",
                "rrws",
                "rrwspd",
                "speed_rr",
                "vwheel_rr",
                "whangvlcrr",
                "wheel_rr",
                "wheel_speed_rr",
                "wheel speed rr",
                "wheel_speed_rr_kph",
                "wheelspd_rr",
                "wheelspeed_rr",
                "wheelspeedrer",
                "wheelspeedrr",
                "whl_spd_rear_r",
                "whl_spd_rr",
                "whlgrndvlctyrtnndrvn",
                "whlrpm_rr",
                "whlrr_w_meas",
                "whlspd_rr",
                "whlspdrr",
                "whspd_rr",
                "whspd1_rr",
                "ws_rr",
                "wsp_rr",
                "wspd_rr",
                "wspd_rrh",
                "wss_rr",
                "wss_rr_2",
                "wss_rrh",
                "wss4_rr_kmh",
                "wss4_rr_mph"
            };

        /// <summary>
        /// Classifies by the model's Name alone, so the result is the same as calling WheelSpeed on
        /// that string.
        /// </summary>
        internal static WheelLocation WheelSpeed(this SignalModel signalModel)
        {
            return WheelSpeed(signalModel.Name);
        }

        /// <summary>
        /// This is a whole-name lookup, not a substring search. "FL_WS" matches FrontLeft because
        /// case is ignored, but "fl_ws_raw" falls through all four lists and yields Unknown. The
        /// lists are checked in the order front-left, front-right, rear-left, rear-right.
        /// </summary>
        internal static WheelLocation WheelSpeed(this string text)
        {
            if (FrontLeft.Contains(text, StringComparer.InvariantCultureIgnoreCase))
            {
                return WheelLocation.FrontLeft;
            }
            if (FrontRight.Contains(text, StringComparer.InvariantCultureIgnoreCase))
            {
                return WheelLocation.FrontRight;
            }
            if (RearLeft.Contains(text, StringComparer.InvariantCultureIgnoreCase))
            {
                return WheelLocation.RearLeft;
            }
            return RearRight.Contains(text, StringComparer.InvariantCultureIgnoreCase) ? WheelLocation.RearRight : WheelLocation.Unknown;
        }

        /// <summary>
        /// Wraps the signal's frame and signal data in a full signal named after its Type. It
        /// carries the encrypted payload along and flags the result as encrypted whatever the input
        /// says.
        /// </summary>
        internal static CanFdFullSignal ToFdFullSignal(this Signal signal)
        {
            return new CanFdFullSignal(signal.DataFrame, signal.DataSignal)
            {
                Name = signal.Type,
                EncryptedData = signal.EncryptedData,
                IsEncrypted = true
            };
        }

        /// <summary>
        /// Produces one record per signal, in message order and then signal order. Message-level
        /// fields are copied onto every record of that message, and ToCanFdFile later relies on
        /// them to regroup the records.
        /// </summary>
        internal static List<CanFdFullSignal> ToCanFdFullSignals(this ICanFdFile canFdFile)
        {
            List<CanFdFullSignal> result = new List<CanFdFullSignal>();
            foreach (var message in canFdFile.Messages)
            {
                foreach (var signal in message.Signals)
                {
                    // The indicator test is case-sensitive and checks "M" first. An indicator
                    // containing "M" becomes a multiplexor, one with only "m" (such as "m3")
                    // becomes a multiplexed signal, and anything else is regular. StartBit holds
                    // the Motorola least significant bit, while OriginalStartBit keeps the file's
                    // value; Intel signals get the same number in both.
                    var fullSignal = new CanFdFullSignal
                    {
                        ByteOrder = signal.ByteOrder,
                        Name = signal.SignalName,
                        Offset = signal.Offset,
                        DataFormat = signal.ValueType,
                        DataLengthCode = message.MessageSize,
                        Group = message.MessageName,
                        Identifier = message.MessageId,
                        IsExtended = message.IsExtended,
                        Length = signal.SignalSize,
                        Maximum = signal.Maximum,
                        Minimum = signal.Minimum,
                        Multiplexor = signal.MultiplexerSwitchValue,
                        MultiplexorType = signal.MultiplexerIndicator.Contains("M")
                            ? MultiplexorType.Multiplexor
                            : signal.MultiplexerIndicator.Contains("m") ? MultiplexorType.MultiplexedSignal : MultiplexorType.Regular,
                        OriginalStartBit = signal.StartBit,
                        Scale = signal.Factor,
                        StartBit = signal.MotorolaMsbToLsb(),
                        Units = signal.Unit
                    };
                    result.Add(fullSignal);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when two different message descriptions share an identifier. An empty
        /// collection gives a file with no messages, because both counts are zero.
        /// </summary>
        internal static ICanFdFile ToCanFdFile(this Collection<CanFdFullSignal> signals)
        {
            // A message is a distinct combination of size, group name, identifier and extended
            // flag. Records that differ in any one of these produce separate tuples.
            var messages = signals.Select(s => (s.DataLengthCode, s.Group, s.Identifier, s.IsExtended)).Distinct().ToList();
            // Example: records with identifier 0x100 under groups A and B give two tuples but only
            // one distinct identifier, so the counts differ and the method returns null.
            if (messages.Select(m => m.Identifier).Distinct().Count() != messages.Count)
            {
                // Clash of identifiers
                return null;
            }
            var canFd = new CanFdFile();
            foreach (var message in messages)
            {
                var messageSignals = new List<ICanFdSignal>();
                // Signals are collected by identifier only, which the uniqueness check above makes
                // sufficient to keep messages apart.
                foreach (var messageSignal in signals.Where(s => s.Identifier == message.Identifier))
                {
                    // StartBit goes in as stored in the record, without any byte-order conversion.
                    var canFdSignal = CanFdSignal.Create(
                        messageSignal.Name,
                        messageSignal.StartBit,
                        messageSignal.Length,
                        messageSignal.ByteOrder,
                        messageSignal.DataFormat,
                        messageSignal.Scale,
                        messageSignal.Offset,
                        messageSignal.Minimum,
                        messageSignal.Maximum,
                        messageSignal.Units, null);
                    // Rebuilds the indicator text. A multiplexor gets "M", and a multiplexed
                    // signal gets "m" followed by its switch value: value 3 gives "m3", and a null
                    // value gives just "m". A regular signal gets a single space.
                    canFdSignal.MultiplexerIndicator = messageSignal.MultiplexorType == MultiplexorType.Multiplexor ? "M"
                        : messageSignal.MultiplexorType == MultiplexorType.MultiplexedSignal ? $"m{messageSignal.Multiplexor}" : " ";
                    // A missing switch value is written as 0.
                    canFdSignal.MultiplexerSwitchValue = messageSignal.Multiplexor ?? 0;
                    messageSignals.Add(canFdSignal);
                }
                var messageLine = CanFdMessage.Create(message.Identifier, message.IsExtended, message.Group, messageSignals.ToArray());
                // The size is assigned after Create, from the data length code shared by the
                // message's records.
                messageLine.MessageSize = message.DataLengthCode;
                canFd.Messages.Add(messageLine);
            }
            return canFd;
        }

        /// <summary>
        /// For Motorola signals the start bit names the most significant bit, and this walks
        /// SignalSize minus one bits toward the least significant bit. Within a byte the bit number
        /// falls. On reaching a multiple of BitsInByte, adding 16 and then subtracting 1 lands on
        /// the top bit of the next byte. Example with BitsInByte at 8: start 7 and size 12 go from
        /// 7 down to 0, jump to 15, then 14, 13 and 12, returning 12. Size 1 returns the start
        /// unchanged.
        /// </summary>
        internal static uint MotorolaMsbToLsb(this ICanFdSignal signal)
        {
            // Intel start bits already name the least significant bit, so no walk is needed.
            if (signal.ByteOrder == ByteOrder.Intel)
            {
                return signal.StartBit; // Intel
            }
            var msb = signal.StartBit;
            var size = signal.SignalSize;
            while (--size > 0)
            {
                if (msb % Constants.BitsInByte == 0)
                {
                    msb += 16;
                }
                msb--;
            }
            return msb;
        }

        /// <summary>
        /// The inverse of MotorolaMsbToLsb: from the least significant bit it climbs Length minus
        /// one bits. When an increment reaches a multiple of BitsInByte, subtracting 16 moves to
        /// the lowest bit of the previous byte. Example with BitsInByte at 8: start 12 and length
        /// 12 go 13, 14, 15, then 16 becomes 0, then rise to 7, returning 7. MotorolaMsbToLsb maps
        /// that 7 back to 12.
        /// </summary>
        internal static uint MotorolaLsbToMsb(this CanFdFullSignal signal)
        {
            if (signal.ByteOrder == ByteOrder.Intel)
            {
                return signal.StartBit; // Intel
            }
            var startBit = (int) signal.StartBit;
            var length = (int) signal.Length;
            while (--length > 0)
            {
                startBit++;
                if (startBit % Constants.BitsInByte == 0)
                {
                    startBit -= 16;
                }
            }
            return (uint) startBit;
        }
    }
}
