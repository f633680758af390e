/*
 * Represents one bit of a CAN message by two positions (Motorola order and bus order), parallel
 * lists of names and ids, and four UI flags, and raises PropertyChanged when a setter runs. The
 * parameterless constructor seeds each list with one placeholder so Name and Id, which read and
 * write the first entry, work before any data arrives. Create sets the positions and name through
 * the private constructor, and JSON deserialization fills the same state through the private
 * setters and the exposed lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Linq;

namespace CanGatewaySetup.Classes
{
    /// <summary>
    /// Shows only the two most inspected flags when the object is viewed in the debugger.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Used={IsUsed}, Unusable={IsUnusable}")]
    public class BitWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int motorolaPosition;
        [JsonProperty]
        public int MotorolaPosition
        {
            get => motorolaPosition;
            // Only the private constructor or Json.NET (through [JsonProperty]) can assign this;
            // an equal value raises no event.
            private set
            {
                if (value == motorolaPosition) return;
                motorolaPosition = value;
                OnPropertyChanged();
            }
        }

        private int canBusPosition;
        [JsonProperty]
        public int CanBusPosition
        {
            get => canBusPosition;
            private set
            {
                if (value == canBusPosition) return;
                canBusPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Never reassigned, so Names hands out the same list that Name indexes; an empty list
        /// makes First() and names[0] throw.
        /// </summary>
        private readonly List<string> names;
        [JsonIgnore]
        public string Name
        {
            get => names.First();
            set
            {
                // Unlike the other setters this raises PropertyChanged even when the value is
                // unchanged.
                names[0] = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Changes made through this live list raise no notification; it and Ids carry the data
        /// JSON saves, since Name and Id are ignored.
        /// </summary>
        public List<string> Names => names;

        private readonly List<long> ids;
        [JsonIgnore]
        public long Id
        {
            get => ids[0];
            set
            {
                ids[0] = value;
                OnPropertyChanged();
            }
        }
        public List<long> Ids => ids;

        private bool isUsed;
        private bool isSelected;
        private bool isUnusable;
        private bool hasError;

        [JsonConstructor]
        public BitWrapper()
        {
            names = new List<string> { string.Empty };
            ids = new List<long> { 0 };
        }

        /// <summary>
        /// Assignments go through the setters, so a position of 0 raises nothing, being equal to
        /// the default; for example Create(7, 0, "A") leaves Names ["A"], Ids [0], MotorolaPosition
        /// 7.
        /// </summary>
        private BitWrapper(int motorolaPosition, int canBusPosition, string name)
            : this()
        {
            Name = name;
            MotorolaPosition = motorolaPosition;
            CanBusPosition = canBusPosition;
        }

        public static BitWrapper Create(int motorolaPosition, int canBusPosition, string name)
        {
            return new BitWrapper(motorolaPosition, canBusPosition, name);
        }

        // The saved Names and Ids replace the constructor's placeholders
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            names.Clear();
            ids.Clear();
        }

        /// <summary>
        /// These flags have no [JsonIgnore], so Json.NET writes and reads them along with the
        /// positions and lists.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsUnusable
        {
            get => isUnusable;
            set
            {
                if (value == isUnusable) return;
                isUnusable = value;
                OnPropertyChanged();
            }
        }

        public bool HasError
        {
            get => hasError;
            set
            {
                if (value == hasError) return;
                hasError = value;
                OnPropertyChanged();
            }
        }

        public bool IsUsed
        {
            get => isUsed;
            set
            {
                if (value == isUsed) return;
                isUsed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for itself.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
