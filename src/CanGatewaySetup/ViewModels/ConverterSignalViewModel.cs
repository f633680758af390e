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

        private int cleanHashcode;

        private string nameBackingField;
        private uint lengthBackingField;
        private ByteOrder byteOrderBackingField;
        private DataFormat valueTypeBackingField;
        private double factorBackingField;
        private double offsetBackingField;
        private double minimumBackingField;
        private double maximumBackingField;
        private uint? startBitBackingField;
        private string unitsBackingField;
        private bool isPinnableBackingField;
        private bool isPinnedBackingField;
        private bool isExpandedBackingField;
        private bool isPaddedBackingField;

        private EnumWrapper<DataFormat> selectedValueTypeBackingField;

        // Store the original factor/offset so they can be modified and reverted back if the unit conversion is used
        [JsonProperty]
        private double originalFactor;
        [JsonProperty]
        private double originalOffset;

        private RelayCommand<string> factorOffsetGotKeyboardFocusBackingField;
        private RelayCommand<string> startBitGotKeyboardFocusBackingField;

        private bool factorOffsetHasKeyboardFocus;
        private bool startBitHasKeyboardFocus;
        private bool disableUnitConversion;
        private bool startBitChangedWithFocusBackingField;

        #endregion

        #region Properties

        public RelayCommand<string> FactorOffsetGotKeyboardFocus =>
            factorOffsetGotKeyboardFocusBackingField ??
            (factorOffsetGotKeyboardFocusBackingField = new RelayCommand<string>(FactorOffsetGotKeyboardFocusExecute));

        public RelayCommand<string> StartBitGotKeyboardFocus =>
            startBitGotKeyboardFocusBackingField ??
            (startBitGotKeyboardFocusBackingField = new RelayCommand<string>(StartBitGotKeyboardFocusExecute));

        // Base
        public string Name
        {
            get => nameBackingField;
            set => Set(nameof(Name), ref nameBackingField, value);
        }

        public uint Length
        {
            get => lengthBackingField;
            set => Set(nameof(Length), ref lengthBackingField, value);
        }

        public ByteOrder ByteOrder
        {
            get => byteOrderBackingField;
            set => Set(nameof(ByteOrder), ref byteOrderBackingField, value);
        }

        public DataFormat ValueType
        {
            get => valueTypeBackingField;
            set => Set(nameof(ValueType), ref valueTypeBackingField, value);
        }

        public bool StartBitChangedWithFocus
        {
            get => startBitChangedWithFocusBackingField;
            private set => Set(nameof(StartBitChangedWithFocus), ref startBitChangedWithFocusBackingField, value);
        }

        public bool DisableUnitConversion
        {
            get => disableUnitConversion;
            private set => Set(nameof(DisableUnitConversion), ref disableUnitConversion, value);
        }

        public double Factor
        {
            get => factorBackingField;
            set
            {
                if (!Set(nameof(Factor), ref factorBackingField, value))
                {
                    return;
                }

                if (factorOffsetHasKeyboardFocus)
                {
                    DisableUnitConversion = true;
                }
            }
        }

        public double Offset
        {
            get => offsetBackingField;
            set
            {
                if (!Set(nameof(Offset), ref offsetBackingField, value))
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
            get => minimumBackingField;
            set => Set(nameof(Minimum), ref minimumBackingField, value);
        }

        public double Maximum
        {
            get => maximumBackingField;
            set => Set(nameof(Maximum), ref maximumBackingField, value);
        }

        public string Units
        {
            get => unitsBackingField;
            set => Set(nameof(Units), ref unitsBackingField, value, true);
        }

        public uint? StartBit
        {
            set
            {
                if (IsPinnable && ByteOrder == ByteOrder.BigEndian)
                {
                    var propertyChangeValidationMessage = PropertyChangeValidationMessage.Create(this, startBitBackingField, value);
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


                StartBitChangedWithFocus = startBitHasKeyboardFocus;
                if (!Set(nameof(StartBit), ref startBitBackingField, value))
                {
                    return;
                }
            }

            get => startBitBackingField;
        }

        public bool IsPinnable
        {
            get => isPinnableBackingField;
            set => Set(nameof(IsPinnable), ref isPinnableBackingField, value);
        }

        public bool IsPinned
        {
            get => isPinnedBackingField;
            set => Set(nameof(IsPinned), ref isPinnedBackingField, value, true);
        }

        public bool IsExpanded
        {
            get => isExpandedBackingField;
            set => Set(nameof(IsExpanded), ref isExpandedBackingField, value);
        }

        public bool IsPadded
        {
            get => isPaddedBackingField;
            set => Set(nameof(IsPadded), ref isPaddedBackingField, value);
        }

        public void FactorOffsetGotKeyboardFocusExecute(string parameter)
        {
            bool hasFocus;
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
            get => selectedValueTypeBackingField;
            set
            {
                Set(nameof(SelectedValueType), ref selectedValueTypeBackingField, value);
                ValueType = selectedValueTypeBackingField.Value;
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
            Messenger.Default.Register<QuerySignalConverterIsDirtyMessage>(this, Handle);
        }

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
            var selectedValueType = AvailableValueTypes.FirstOrDefault(x => x.Value == ValueType) ?? AvailableValueTypes.First();
            selectedValueType.IsSelected = true;
            SelectedValueType = selectedValueType;

            originalFactor = factor;
            originalOffset = offset;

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

        public static ConverterSignalViewModel Create(CanFdFullSignal signal, bool nullStartBit = false)
        {
            return Create(signal.Name, signal.Length, signal.ByteOrder,
                signal.DataFormat, signal.Scale, signal.Offset, signal.Minimum,
                signal.Maximum, nullStartBit ? null : (uint?)signal.StartBit, signal.Units);
        }

        public static ConverterSignalViewModel CreatePinnable(CanFdFullSignal signal, bool nullStartBit = false)
        {
            return Create(signal.Name, signal.Length, signal.ByteOrder,
                signal.DataFormat, signal.Scale, signal.Offset, signal.Minimum,
                signal.Maximum, nullStartBit ? null : (uint?)signal.StartBit, signal.Units, true);
        }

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
            var availableSettings = Enum.GetValues(enumType).Cast<DataFormat>().ToList();
            var localisedDescriptions = enumType.GetFields(BindingFlags.Static | BindingFlags.Public).Where(m => m.DeclaringType == enumType)
                .Select(x => x.GetCustomAttribute(typeof(LocalizableDescriptionAttribute), false) as LocalizableDescriptionAttribute)
                .ToList();

            var availableValueTypes = new List<EnumWrapper<DataFormat>>();
            for (var i = 0; i < availableSettings.Count; i++)
            {
                availableValueTypes.Add(EnumWrapper<DataFormat>.Create(availableSettings[i], localisedDescriptions[i].Description));
            }

            AvailableValueTypes = new ObservableCollection<EnumWrapper<DataFormat>>(availableValueTypes.Where(p => p.Value != DataFormat.DEC));
        }

        public void MarkClean()
        {
            cleanHashcode = GetHashCode();
        }

        #region Equals & HashCode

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
            return string.Equals(nameBackingField, other.nameBackingField) && lengthBackingField == other.lengthBackingField &&
                             byteOrderBackingField == other.byteOrderBackingField && valueTypeBackingField == other.valueTypeBackingField &&
                             Maths.Compare(factorBackingField, other.factorBackingField, 1e-11) == ValueIs.Equal &&
                             Maths.Compare(offsetBackingField, other.offsetBackingField, 1e-11) == ValueIs.Equal &&
                             Maths.Compare(minimumBackingField, other.minimumBackingField, 1e-11) == ValueIs.Equal &&
                             Maths.Compare(maximumBackingField, other.maximumBackingField, 1e-11) == ValueIs.Equal &&
                             startBitBackingField == other.startBitBackingField && unitsBackingField == other.unitsBackingField &&
                             isPinnableBackingField == other.isPinnableBackingField && isPinnedBackingField == other.isPinnedBackingField;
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
            return other.GetType() == GetType() && Equals((ConverterSignalViewModel)other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (nameBackingField != null ? nameBackingField.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)lengthBackingField;
                hashCode = (hashCode * 397) ^ (int)byteOrderBackingField;
                hashCode = (hashCode * 397) ^ (int)valueTypeBackingField;
                hashCode = (hashCode * 397) ^ factorBackingField.GetHashCode();
                hashCode = (hashCode * 397) ^ offsetBackingField.GetHashCode();
                hashCode = (hashCode * 397) ^ minimumBackingField.GetHashCode();
                hashCode = (hashCode * 397) ^ maximumBackingField.GetHashCode();
                hashCode = (hashCode * 397) ^ startBitBackingField.GetHashCode();
                hashCode = (hashCode * 397) ^ (unitsBackingField != null ? unitsBackingField.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ isPinnableBackingField.GetHashCode();
                hashCode = (hashCode * 397) ^ isPinnedBackingField.GetHashCode();
                return hashCode;
            }
        }

        #endregion

        private void Handle(QuerySignalConverterIsDirtyMessage message) => message.IsDirty = IsDirty();
    }
}
