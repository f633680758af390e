/*
 * A view model for one signal row in a converter table, holding its layout (name, length, byte
 * order, value type, start bit) and scaling (factor, offset, minimum, maximum, units) as
 * change-notifying properties. Instances are normally built through the Create factories. These
 * set every property, fill the value-type selector, record the starting factor and offset, and
 * snapshot a hash as the clean state. IsDirty compares the current hash with that snapshot, and
 * every instance answers QuerySignalConverterIsDirtyMessage with it through the messenger.
 * ApplyUnitConversion rescales factor and offset from the stored originals until the user edits
 * either value while its field has keyboard focus. Start bit changes on pinnable Motorola signals
 * are first sent out for validation, and the receiver can reject or replace them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Melmevo.DataSource;
using Melmevo.Core;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using CanGatewaySetup.Classes;
using CanGatewaySetup.Messages;

namespace CanGatewaySetup.ViewModels
{
    [JsonObject]
    public class ConverterSignalViewModel : ViewModelBase, ICloneable, IEquatable<ConverterSignalViewModel>
    {
        #region Members

        /// <summary>
        /// Hash captured by MarkClean. Only the fields that GetHashCode mixes in count towards
        /// dirtiness, so changing IsExpanded or IsPadded never makes the signal dirty.
        /// </summary>
        private int cleanHashcode;

        private string name;
        private uint length;
        private ByteOrder byteOrder;
        private DataFormat valueType;
        private double factor;
        private double offset;
        private double minimum;
        private double maximum;
        private uint? startBit;
        private string units;
        private bool isPinnable;
        private bool isPinned;
        private bool isExpanded;
        private bool isPadded;

        /// <summary>
        /// Wrapper bound to the value-type selector. Its setter copies the wrapped value into
        /// ValueType.
        /// </summary>
        private EnumWrapper<DataFormat> selectedValueType;

        // Store the original factor/offset so they can be modified and reverted back if the unit conversion is used
        [JsonProperty]
        private double originalFactor;
        /// <summary>
        /// JsonProperty makes Newtonsoft serialise these private fields. The unit conversion base
        /// therefore survives a project save and load.
        /// </summary>
        [JsonProperty]
        private double originalOffset;

        private RelayCommand<string> factorOffsetGotKeyboardFocus;
        private RelayCommand<string> startBitGotKeyboardFocus;

        /// <summary>
        /// These flags are set only by the two focus commands below. The Factor, Offset and
        /// StartBit setters read them to tell user edits from programmatic ones.
        /// </summary>
        private bool factorOffsetHasKeyboardFocus;
        private bool startBitHasKeyboardFocus;
        /// <summary>
        /// Nothing in this class ever sets this back to false. Once the user has edited factor or
        /// offset by hand, ApplyUnitConversion stays a no-op for this instance.
        /// </summary>
        private bool disableUnitConversion;
        private bool startBitChangedWithFocus;

        #endregion

        #region Properties

        /// <summary>
        /// Created lazily on first access. The parameter is the string "True" or "False" and is
        /// parsed as a bool.
        /// </summary>
        public RelayCommand<string> FactorOffsetGotKeyboardFocus =>
            factorOffsetGotKeyboardFocus ??
            (factorOffsetGotKeyboardFocus = new RelayCommand<string>(FactorOffsetGotKeyboardFocusExecute));

        public RelayCommand<string> StartBitGotKeyboardFocus =>
            startBitGotKeyboardFocus ??
            (startBitGotKeyboardFocus = new RelayCommand<string>(StartBitGotKeyboardFocusExecute));

        // Base
        public string Name
        {
            get => name;
            set => Set(nameof(Name), ref name, value);
        }

        public uint Length
        {
            get => length;
            set => Set(nameof(Length), ref length, value);
        }

        public ByteOrder ByteOrder
        {
            get => byteOrder;
            set => Set(nameof(ByteOrder), ref byteOrder, value);
        }

        public DataFormat ValueType
        {
            get => valueType;
            set => Set(nameof(ValueType), ref valueType, value);
        }

        public bool StartBitChangedWithFocus
        {
            get => startBitChangedWithFocus;
            private set => Set(nameof(StartBitChangedWithFocus), ref startBitChangedWithFocus, value);
        }

        public bool DisableUnitConversion
        {
            get => disableUnitConversion;
            private set => Set(nameof(DisableUnitConversion), ref disableUnitConversion, value);
        }

        public double Factor
        {
            get => factor;
            set
            {
                // Set returns false when the value is unchanged. An equal value therefore neither
                // raises PropertyChanged nor disables unit conversion.
                if (!Set(nameof(Factor), ref factor, value))
                {
                    return;
                }

                // A changed value while the factor/offset field has focus is treated as a manual
                // edit. For example, typing 2 into Factor locks the value, and later
                // ApplyUnitConversion calls leave it at 2.
                if (factorOffsetHasKeyboardFocus)
                {
                    DisableUnitConversion = true;
                }
            }
        }

        public double Offset
        {
            get => offset;
            set
            {
                if (!Set(nameof(Offset), ref offset, value))
                {
                    return;
                }

                if (factorOffsetHasKeyboardFocus)
                {
                    DisableUnitConversion = true;
                }
            }
        }

        public double Minimum
        {
            get => minimum;
            set => Set(nameof(Minimum), ref minimum, value);
        }

        public double Maximum
        {
            get => maximum;
            set => Set(nameof(Maximum), ref maximum, value);
        }

        public string Units
        {
            get => units;
            // Passing true as the broadcast argument makes MvvmLight also send a
            // PropertyChangedMessage through the messenger.
            set => Set(nameof(Units), ref units, value, true);
        }

        public uint? StartBit
        {
            set
            {
                // Only pinnable Motorola signals are validated. A recipient marks the message
                // invalid to keep the old start bit, or supplies NewStartBit to store a different
                // value than the one requested.
                if (IsPinnable && ByteOrder == ByteOrder.Motorola)
                {
                    var propertyChangeValidationMessage = PropertyChangeValidationMessage.Create(this, startBit, value);
                    Messenger.Default.Send(propertyChangeValidationMessage);
                    if (!propertyChangeValidationMessage.IsValid)
                    {
                        return;
                    }

                    if (propertyChangeValidationMessage.NewStartBit.HasValue)
                    {
                        value = propertyChangeValidationMessage.NewStartBit;
                    }
                }


                // Set before the value is stored, so listeners reacting to the StartBit change
                // already see whether it came from the focused field. This flag is updated even
                // when the start bit itself does not change.
                StartBitChangedWithFocus = startBitHasKeyboardFocus;
                Set(nameof(StartBit), ref startBit, value);
            }

            get => startBit;
        }

        public bool IsPinnable
        {
            get => isPinnable;
            set => Set(nameof(IsPinnable), ref isPinnable, value);
        }

        public bool IsPinned
        {
            get => isPinned;
            set => Set(nameof(IsPinned), ref isPinned, value, true);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => Set(nameof(IsExpanded), ref isExpanded, value);
        }

        public bool IsPadded
        {
            get => isPadded;
            set => Set(nameof(IsPadded), ref isPadded, value);
        }

        public void FactorOffsetGotKeyboardFocusExecute(string parameter)
        {
            bool hasFocus;
            // A parameter that does not parse as a bool leaves the previous focus state in place.
            if (bool.TryParse(parameter, out hasFocus))
            {
                factorOffsetHasKeyboardFocus = hasFocus;
            }
        }

        public void StartBitGotKeyboardFocusExecute(string parameter)
        {
            if (bool.TryParse(parameter, out bool focus))
            {
                startBitHasKeyboardFocus = focus;
            }
        }

        // For presentation
        public ObservableCollection<EnumWrapper<DataFormat>> AvailableValueTypes { get; set; }

        public EnumWrapper<DataFormat> SelectedValueType
        {
            get => selectedValueType;
            set
            {
                Set(nameof(SelectedValueType), ref selectedValueType, value);
                // ValueType follows the selector. A null selection would throw here.
                ValueType = selectedValueType.Value;
            }
        }

        #endregion

        public bool IsDirty() => cleanHashcode != GetHashCode();

        /// <summary>
        ///     Required blank constructor for derived classes when deserialising the project
        /// </summary>
        [JsonConstructor]
        public ConverterSignalViewModel()
        {
            // Each instance, including those built by Create through this(), registers here. Each
            // one writes its own dirty state into a QuerySignalConverterIsDirtyMessage it
            // receives.
            Messenger.Default.Register<QuerySignalConverterIsDirtyMessage>(this, Handle);
        }

        /// <summary>
        /// Properties are assigned before IsPinnable, so during construction the StartBit setter
        /// never sends a validation message. The focus flags are still false at this point, so
        /// DisableUnitConversion and StartBitChangedWithFocus also stay false.
        /// </summary>
        private ConverterSignalViewModel(string name,  uint length, ByteOrder byteOrder, DataFormat valueType, double factor, double offset, double minimum,
            double maximum, uint? startBit, string units, bool isPinnable) : this()
        {
            Name = name;
            Length = length;
            ByteOrder = byteOrder;
            ValueType = valueType;
            Factor = factor;
            Offset = offset;
            Minimum = minimum;
            Maximum = maximum;
            StartBit = startBit;
            Units = units;

            IsPinnable = isPinnable;
            
            //Populate and set Value Type selector
            PopulateAvailableValueTypes();
            // DEC is filtered out of the choices, so a signal whose ValueType is DEC falls back to
            // the first listed format. Assigning SelectedValueType below then overwrites ValueType
            // with that format.
            var selectedValueType = AvailableValueTypes.FirstOrDefault(x => x.Value == ValueType) ?? AvailableValueTypes.First();
            selectedValueType.IsSelected = true;
            SelectedValueType = selectedValueType;

            // The originals come from the arguments, which match Factor and Offset because neither
            // setter altered them during construction.
            originalFactor = factor;
            originalOffset = offset;

            // Snapshotting the hash last makes a freshly built signal report IsDirty() as false.
            MarkClean();
        }

        /// <summary>
        ///     Use this method to create a validation viewmodel for a table
        /// </summary>
        /// <param name="isPinnable">Used to determine if the converter is used in basic or full converter tables</param>
        public static ConverterSignalViewModel Create(string name, uint length, ByteOrder byteOrder, DataFormat valueType, double factor, double offset, double minimum,
            double maximum, uint? startBit, string units, bool isPinnable = false)
        {
            return new ConverterSignalViewModel(name, length, byteOrder, valueType, factor, offset, minimum, maximum, startBit, units, isPinnable);
        }

        /// <summary>
        /// The signal's Scale becomes the factor. nullStartBit leaves the start bit null, and the
        /// result is not pinnable.
        /// </summary>
        public static ConverterSignalViewModel Create(CanFdFullSignal signal, bool nullStartBit = false)
        {
            return Create(signal.Name, signal.Length, signal.ByteOrder,
                signal.DataFormat, signal.Scale, signal.Offset, signal.Minimum,
                signal.Maximum, nullStartBit ? null : (uint?)signal.StartBit, signal.Units);
        }

        /// <summary>
        /// Same mapping as Create(CanFdFullSignal), but the result is pinnable, so later StartBit
        /// changes on Motorola signals go through validation.
        /// </summary>
        public static ConverterSignalViewModel CreatePinnable(CanFdFullSignal signal, bool nullStartBit = false)
        {
            return Create(signal.Name, signal.Length, signal.ByteOrder,
                signal.DataFormat, signal.Scale, signal.Offset, signal.Minimum,
                signal.Maximum, nullStartBit ? null : (uint?)signal.StartBit, signal.Units, true);
        }

        /// <summary>
        /// Create records the current Factor and Offset as originals, so the true originals are
        /// copied over afterwards. IsPinned is part of the hash, so MarkClean runs again after it
        /// is set. IsPadded, DisableUnitConversion and the focus state are not copied.
        /// </summary>
        public object Clone()
        {
            var clone = Create(Name, Length, ByteOrder, ValueType, Factor, Offset, Minimum, Maximum, StartBit, Units, IsPinnable);
            clone.IsPinned = IsPinned;
            clone.IsExpanded = IsExpanded;
            clone.originalOffset = originalOffset;
            clone.originalFactor = originalFactor;
            clone.MarkClean();
            return clone;
        }

        /// <summary>
        /// Both values are computed from the originals, not the current ones, so repeated calls
        /// never compound. Example: original factor 0.1 and offset -40 with a valid output
        /// conversion of factor 10 and offset 5 give factor 1 and offset -35. An invalid conversion
        /// restores the originals.
        /// </summary>
        public void ApplyUnitConversion(UnitConversion unitConversion, bool output = false)
        {
            if (disableUnitConversion)
            {
                return;
            }

            if (output)
            {
                Factor = originalFactor * (double)(unitConversion.IsValid ? unitConversion.OutputFactor : 1);
                Offset = originalOffset + (double)(unitConversion.IsValid ? unitConversion.OutputOffset : 0);
            }
            else
            {
                Factor = originalFactor * (double)(unitConversion.IsValid ? unitConversion.InputFactor : 1);
                Offset = originalOffset + (double)(unitConversion.IsValid ? unitConversion.InputOffset : 0);
            }
        }

        private void PopulateAvailableValueTypes()
        {
            //Create the localised value types
            var enumType = typeof(DataFormat);
            // Values and description attributes are paired by index, so both lists must come out
            // in the same order. Every DataFormat member needs a LocalizableDescriptionAttribute,
            // otherwise Description is read on null and throws.
            var availableSettings = Enum.GetValues(enumType).Cast<DataFormat>().ToList();
            var localisedDescriptions = enumType.GetFields(BindingFlags.Static | BindingFlags.Public).Where(m => m.DeclaringType == enumType)
                .Select(x => x.GetCustomAttribute(typeof(LocalizableDescriptionAttribute), false) as LocalizableDescriptionAttribute)
                .ToList();

            var availableValueTypes = new List<EnumWrapper<DataFormat>>();
            for (var i = 0; i < availableSettings.Count; i++)
            {
                availableValueTypes.Add(EnumWrapper<DataFormat>.Create(availableSettings[i], localisedDescriptions[i].Description));
            }

            // DEC is never offered as a choice.
            AvailableValueTypes = new ObservableCollection<EnumWrapper<DataFormat>>(availableValueTypes.Where(p => p.Value != DataFormat.DEC));
        }

        public void MarkClean()
        {
            cleanHashcode = GetHashCode();
        }

        #region Equals & HashCode

        /// <summary>
        /// Compares the same fields that GetHashCode mixes in. The four doubles are compared
        /// through Maths.Compare with a tolerance of 1e-11 rather than exactly.
        /// </summary>
        public bool Equals(ConverterSignalViewModel other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return string.Equals(name, other.name) && length == other.length &&
                             byteOrder == other.byteOrder && valueType == other.valueType &&
                             Maths.Compare(factor, other.factor, 1e-11) == ValueIs.Equal &&
                             Maths.Compare(offset, other.offset, 1e-11) == ValueIs.Equal &&
                             Maths.Compare(minimum, other.minimum, 1e-11) == ValueIs.Equal &&
                             Maths.Compare(maximum, other.maximum, 1e-11) == ValueIs.Equal &&
                             startBit == other.startBit && units == other.units &&
                             isPinnable == other.isPinnable && isPinned == other.isPinned;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance.
            return other.GetType() == GetType() && Equals((ConverterSignalViewModel)other);
        }

        /// <summary>
        /// Combines fields by multiplying by 397 and XOR-ing. unchecked lets the multiplication
        /// wrap on overflow instead of throwing. IsExpanded, IsPadded and the original factor and
        /// offset are left out.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (name != null ? name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)length;
                hashCode = (hashCode * 397) ^ (int)byteOrder;
                hashCode = (hashCode * 397) ^ (int)valueType;
                hashCode = (hashCode * 397) ^ factor.GetHashCode();
                hashCode = (hashCode * 397) ^ offset.GetHashCode();
                hashCode = (hashCode * 397) ^ minimum.GetHashCode();
                hashCode = (hashCode * 397) ^ maximum.GetHashCode();
                hashCode = (hashCode * 397) ^ startBit.GetHashCode();
                hashCode = (hashCode * 397) ^ (units != null ? units.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ isPinnable.GetHashCode();
                hashCode = (hashCode * 397) ^ isPinned.GetHashCode();
                return hashCode;
            }
        }

        #endregion

        /// <summary>
        /// Reached through the messenger registration in the constructor.
        /// </summary>
        private void Handle(QuerySignalConverterIsDirtyMessage message) => message.IsDirty = IsDirty();
    }
}
