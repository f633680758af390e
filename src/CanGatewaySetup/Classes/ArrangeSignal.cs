/*
 * Holds one signal's layout settings (start, length, byte order, name, id, sort order, conversion
 * flag) for arranging, plus two lists named SpansBytes and SignalLayout. Instances come only from
 * the static Create factory, which forwards to the private constructor. Every setter stores the
 * value and then raises PropertyChanged with the property's own name. No setter compares old and
 * new values, so assigning an unchanged value still notifies. Length, ByteOrder, Name, Id,
 * SortOrder and IsConversion have private setters, so they keep their constructor values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CanGatewaySetup.Annotations;
using Melmevo.DataSource;

namespace CanGatewaySetup.Classes
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    class ArrangeSignal : INotifyPropertyChanged
    {
        #region Fields

        private int? start;

        private int length;

        private ByteOrder byteOrder;

        private string name;

        private long id;

        private bool success;

        private int sortOrder;

        private bool isConversion;

        private List<int> spansBytes;

        private List<BitWrapper> signalLayout;

        private bool bypassSignalLayout;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Assigns through the properties rather than the fields, so each assignment raises
        /// PropertyChanged. No handler can be attached yet, so those events reach no one. Both
        /// lists start empty, never null.
        /// </summary>
        private ArrangeSignal(int? start, int length, ByteOrder byteOrder, string name, long id, int sortOrder, bool isConversion)
        {
            Start = start;
            Length = length;
            ByteOrder = byteOrder;
            Name = name;
            Id = id;
            SortOrder = sortOrder;
            IsConversion = isConversion;
            SpansBytes = new List<int>();
            SignalLayout = new List<BitWrapper>();
        }

        #endregion // Constructor

        #region Public Static Methods

        /// <summary>
        /// Only way to build an instance from outside, since the constructor is private.
        /// </summary>
        public static ArrangeSignal Create(int? start, int length, ByteOrder byteOrder, string name, long id, int sortOrder, bool isConversion)
        {
            return new ArrangeSignal(start, length, byteOrder, name, id, sortOrder, isConversion);
        }

        #endregion // Public Static Methods

        #region Properties

        public bool BypassSignalLayout
        {
            get => bypassSignalLayout;
            set
            {
                bypassSignalLayout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable, so a signal can exist with no start position. The constructor accepts null
        /// unchanged.
        /// </summary>
        public int? Start
        {
            get => start;
            set
            {
                start = value;
                OnPropertyChanged();
            }
        }

        public int Length
        {
            get => length;
            private set
            {
                length = value;
                OnPropertyChanged();
            }
        }

        public ByteOrder ByteOrder
        {
            get => byteOrder;
            private set
            {
                byteOrder = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => name;
            private set
            {
                name = value;
                OnPropertyChanged();
            }
        }

        public long Id
        {
            get => id;
            private set
            {
                id = value;
                OnPropertyChanged();
            }
        }

        public bool Success
        {
            get => success;
            set
            {
                success = value;
                OnPropertyChanged();
            }
        }

        public int SortOrder
        {
            get => sortOrder;
            private set
            {
                sortOrder = value;
                OnPropertyChanged();
            }
        }

        public bool IsConversion
        {
            get => isConversion;
            private set
            {
                isConversion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning a new list raises PropertyChanged, but adding to or removing from the existing
        /// list does not. A plain List&lt;T&gt; raises no change events, so views bound to it see
        /// edits only after the list is reassigned.
        /// </summary>
        public List<int> SpansBytes
        {
            get => spansBytes;
            set
            {
                spansBytes = value;
                OnPropertyChanged();
            }
        }

        public List<BitWrapper> SignalLayout
        {
            get => signalLayout;
            set
            {
                signalLayout = value;
                OnPropertyChanged();
            }
        }

        #endregion // Properties

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter that calls
        /// OnPropertyChanged() notifies for itself. For example, setting Start raises the event
        /// with "Start".
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged
    }
}
