using System.Collections.Generic;
using System.ComponentModel;
using Renravel.Common.Identifiers;
using MiriRa.Change;
using MiriRa.Entity;

namespace MiriRa.Data
{
    /// <summary>
    /// An <see cref="IDataEntry" /> for use with Renravel.NET when operating
    /// </summary>
    public class OperableDataEntry : DataEntry
    {
        /// <summary>
        /// Starts as ChangeType.None from the constructor and raises a change notification only
        /// when the value differs.
        /// </summary>
        private ChangeType changeType;
        private List<DataValue> changedDataValues;

        /// <summary>
        /// Gets or sets the <see cref="ChangeType"/> describing the changes made to the dataset
        /// </summary>
        public ChangeType ChangeType
        {
            get => this.changeType;
            set
            {
                if (this.changeType == value)
                {
                    return;
                }

                this.changeType = value;
                this.OnPropertyChanged(nameof(this.ChangeType));
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="List{T}"/> of <see cref="DataValue"/> containing all changed <see cref="DataValue">data values</see> for the <see cref="IDataEntry" />
        /// </summary>
        public List<DataValue> ChangedDataValues
        {
            get => this.changedDataValues;
            set
            {
                // This compares list references, not contents. Assigning a different list with the
                // same items still raises the notification.
                if (Equals(this.ChangedDataValues, value))
                {
                    return;
                }

                this.changedDataValues = value;
                this.OnPropertyChanged(nameof(this.ChangedDataValues));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperableDataEntry" /> class with the specified <see cref="EntityDefinition" />, <see cref="Identifier" /> and primitive type values
        /// </summary>
        /// <param name="dataEntryType"> The <see cref="DataEntryType" /> of the entry </param>
        /// <param name="dataId"> The <see cref="Identifier" /> for the associated <see cref="IDataEntry" /> </param>
        /// <param name="propertyIds"> The <see cref="Identifier" />s for the associated <see cref="IEntityDefinitionProperty">properties </see></param>
        /// <param name="owner"> The owner <see cref="EntityDefinition" /> </param>
        public OperableDataEntry(DataEntryType dataEntryType, Identifier dataId, IEnumerable<Identifier> propertyIds, IEntityDefinition owner)
            : base(dataEntryType, dataId, propertyIds, owner)
        {
            // Both are set through the property setters, so listeners attached during base
            // construction can still be notified.
            this.ChangeType = ChangeType.None;
            this.ChangedDataValues = new List<DataValue>();
            // Only the values present at construction are watched. Values added to DataValues
            // later are never tracked.
            foreach (DataValue dataValue in this.DataValues)
            {
                dataValue.PropertyChanged += this.DataValue_PropertyChanged;
            }
        }

        /// <summary>
        /// Any property change on a value marks it as changed, even one that sets it back to its
        /// earlier content.
        /// </summary>
        private void DataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Contains check keeps each value in the list at most once. The handler adds to
            // whichever list ChangedDataValues holds at the time of the event.
            if (sender is DataValue dataValue && (!this.ChangedDataValues.Contains(dataValue)))
            {
                this.ChangedDataValues.Add(dataValue);
            }
        }
    }
}
