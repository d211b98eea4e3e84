using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;

namespace MiriRa.Data
{
    /// <summary>
    /// This class represents an individual value in the entity data.
    /// </summary>
    public class DataValue : INotifyPropertyChanged
    {
        /// <summary>
        /// This constructor will create an empty value with a specific property id.
        /// </summary>
        /// <param name="propertyId">Value property id</param>
        public DataValue(Identifier propertyId)
        {
            // Set through the property, which raises PropertyChanged before any listener can be
            // attached.
            PropertyId = propertyId;
        }

        private Identifier propertyId;
        /// <summary>
        /// Unique identifier of the property that owns this value.
        /// </summary>
        public Identifier PropertyId
        {
            get => propertyId;
            set
            {
                if (propertyId == value)
                    return;

                propertyId = value;
                OnPropertyChanged();
            }
        }

        private object data;
        /// <summary>
        /// Data stored by this value.
        /// </summary>
        public object Value
        {
            get => data;
            set
            {
                // Unchanged values return without an event; this test runs before the empty-string
                // conversion below.
                if (Equals(data, value))
                    return;

                // Anything whose string form is empty is stored as null, so an empty string ""
                // ends up as null and reads back as null.
                if (value != null && Convert.ToString(value) == string.Empty)
                {
                    // A value that converts to empty while data is already null still raises
                    // PropertyChanged, since the earlier check compared against the unconverted
                    // value.
                    data = null;
                    OnPropertyChanged();
                }
                else
                {
                    data = value;
                    OnPropertyChanged();
                }
            }
        }

        private Identifier currencyId;
        /// <summary>
        /// The currency Id of this <see cref="DataValue"/>.
        /// </summary>
        public Identifier CurrencyId
        {
            get => currencyId;
            set
            {
                if (currencyId == value)
                    return;

                currencyId = value;
                OnPropertyChanged();
            }
        }

        private bool immutable;
        /// <summary>
        /// A value indicating if this object is immutable.
        /// </summary>
        public bool IsImmutable
        {
            get => immutable;
            set
            {
                if (immutable == value)
                    return;

                // This flag only records state; no setter in this class checks it.
                immutable = value;
                OnPropertyChanged();
            }
        }

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Creates a copy of this <see cref="DataValue"/>.
        /// </summary>
        /// <param name="ownerDataEntry">The new owner of the copy.</param>
        /// <returns>A copy of this <see cref="DataValue"/>.</returns>
        public DataValue CopyTo(DataEntry ownerDataEntry) // My thinking is that we need to keep the id consistant since there are things that bind to this id
        {
            try
            {
                // Value and CurrencyId are copied by reference; an object held in Value is shared
                // with the copy.
                return new DataValue(PropertyId)
                {
                    Value = Value,
                    CurrencyId = CurrencyId
                };
            }
            catch (Exception ex)
            {
                // Logged with the given entry, then rethrown unchanged.
                ExceptionLogger.LogException(ex, "copying data value into data entry [{0}].", ownerDataEntry);
                throw;
            }
        }
    }
}
