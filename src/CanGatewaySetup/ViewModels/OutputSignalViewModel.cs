/*
 * Tracks one signal routed to an output message: its source signal, the converted pair saved for
 * it, its target message id, wheel location and card flags. Create gives each new instance an
 * increasing id and subscribes it to two broadcasts, conversion results sent with that id as token
 * and the current selection. A conversion result replaces both converted signals and the pin flag,
 * and assigning either converted signal re-raises the derived IsModified and Description. Every
 * public property not marked JsonIgnore is saved.
 */
using System.Threading;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Enums;
using CanGatewaySetup.Messages;

namespace CanGatewaySetup.ViewModels
{
    /// <summary>
    /// A selected signal on its way to an output message, with its conversion if any.
    /// </summary>
    [JsonObject]
    public sealed class OutputSignalViewModel : ViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Shared by all instances and seeded with the tick count at type initialisation;
        /// Interlocked.Increment gives each Create a distinct, larger id even across threads. Ids
        /// read from JSON keep their saved values and do not move this counter.
        /// </summary>
        private static long lastId = System.DateTime.Now.Ticks;

        private long id;
        private CanFdFullSignal sourceSignal;
        private ConverterSignalViewModel sourceConvertedSignal;
        private ConverterSignalViewModel outputConvertedSignal;
        private bool isPadded;
        private bool isPinned;
        private bool bypassSignalLayout;
        private int sortOrder = Constants.NotSorted;
        private uint targetMessageId;
        private WheelLocation wheel;
        private bool isSelected;
        private bool hasError;

        #endregion

        #region Constructors

        /// <summary>
        /// Used only by JSON deserialization; it registers no messages, so a restored instance
        /// hears neither broadcast until RegisterMessages is called.
        /// </summary>
        [JsonConstructor]
        private OutputSignalViewModel()
        {
        }

        public static OutputSignalViewModel Create(CanFdFullSignal signal)
        {
            return Create(signal, WheelLocation.NonWheel);
        }

        public static OutputSignalViewModel Create(CanFdFullSignal signal, WheelLocation wheel)
        {
            // A null signal gives null rather than an exception, so callers must check the result.
            if (signal == null)
            {
                return null;
            }

            // The target starts as the source signal's own identifier; each call draws a new Id,
            // so two calls for one signal give two separate cards.
            var outputSignal = new OutputSignalViewModel
            {
                Id = Interlocked.Increment(ref lastId),
                SourceSignal = signal,
                TargetMessageId = signal.Identifier,
                Wheel = wheel
            };
            outputSignal.RegisterMessages();
            return outputSignal;
        }

        #endregion

        #region Properties

        [JsonProperty]
        public long Id
        {
            get => id;
            private set => Set(nameof(Id), ref id, value);
        }

        public CanFdFullSignal SourceSignal
        {
            get => sourceSignal;
            set => Set(nameof(SourceSignal), ref sourceSignal, value);
        }

        public ConverterSignalViewModel SourceConvertedSignal
        {
            get => sourceConvertedSignal;
            set
            {
                Set(nameof(SourceConvertedSignal), ref sourceConvertedSignal, value);
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        public ConverterSignalViewModel OutputConvertedSignal
        {
            get => outputConvertedSignal;
            set
            {
                Set(nameof(OutputConvertedSignal), ref outputConvertedSignal, value);
                // Description reads this output: with no output, or one of the same name, a 16-bit
                // source named Speed shows "Speed (16 bits)", the output's length winning when
                // set; an output named SpeedOut of 12 bits shows "Speed > SpeedOut (12 bits)".
                RaisePropertyChanged(nameof(Description));
                // Names are not compared, so an output that only renames the signal leaves
                // IsModified false while Description shows the new name.
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>
        /// True once the signal converter has saved a pair that converts the value: length, byte order, value type,
        /// factor or offset differ between the source and the output.
        /// </summary>
        [JsonIgnore]
        public bool IsModified => SourceConvertedSignal != null && OutputConvertedSignal != null &&
            (SourceConvertedSignal.Length != OutputConvertedSignal.Length ||
             SourceConvertedSignal.ByteOrder != OutputConvertedSignal.ByteOrder ||
             SourceConvertedSignal.ValueType != OutputConvertedSignal.ValueType ||
             Maths.Compare(SourceConvertedSignal.Factor, OutputConvertedSignal.Factor) != ValueIs.Equal ||
             Maths.Compare(SourceConvertedSignal.Offset, OutputConvertedSignal.Offset) != ValueIs.Equal);

        public bool IsPadded
        {
            get => isPadded;
            set => Set(nameof(IsPadded), ref isPadded, value);
        }

        public bool IsPinned
        {
            get => isPinned;
            set => Set(nameof(IsPinned), ref isPinned, value);
        }

        public bool BypassSignalLayout
        {
            get => bypassSignalLayout;
            set => Set(nameof(BypassSignalLayout), ref bypassSignalLayout, value);
        }

        public int SortOrder
        {
            get => sortOrder;
            set => Set(nameof(SortOrder), ref sortOrder, value);
        }

        public uint TargetMessageId
        {
            get => targetMessageId;
            set => Set(nameof(TargetMessageId), ref targetMessageId, value);
        }

        public WheelLocation Wheel
        {
            get => wheel;
            set => Set(nameof(Wheel), ref wheel, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => Set(nameof(IsSelected), ref isSelected, value);
        }

        public bool HasError
        {
            get => hasError;
            set => Set(nameof(HasError), ref hasError, value);
        }

        // For presentation on the signal card: the source signal's name comes first
        [JsonIgnore]
        public string Description => OutputConvertedSignal == null || OutputConvertedSignal.Name == SourceSignal.Name
            ? $"{SourceSignal.Name} ({OutputConvertedSignal?.Length ?? SourceSignal.Length} bits)"
            : $"{SourceSignal.Name} > {OutputConvertedSignal.Name} ({OutputConvertedSignal.Length} bits)";

        #endregion

        #region Messages

        public void RegisterMessages()
        {
            // The Id token means only SignalConvertedMessage sends made with this card's Id reach
            // this handler; Id must be set before the call, as Create does.
            Messenger.Default.Register<SignalConvertedMessage>(this, Id, Handle);
            // Registered without a token, so every registered instance receives each selection
            // broadcast.
            Messenger.Default.Register<SignalSelectedMessage>(this, Handle);
        }

        private void Handle(SignalConvertedMessage message)
        {
            SourceConvertedSignal = message.SourceSignal;
            OutputConvertedSignal = message.OutputSignal;
            // A null output unpins the card, and with either converted signal null IsModified
            // turns false.
            IsPinned = message.OutputSignal?.IsPinned == true;
        }

        private void Handle(SignalSelectedMessage message)
        {
            // Each receiver compares with its own Id, so one broadcast selects only the cards with
            // that Id and clears all others.
            IsSelected = message.Id == Id;
        }

        #endregion
    }
}
