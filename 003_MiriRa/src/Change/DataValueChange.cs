using Renravel.Common.Identifiers;


namespace MiriRa.Change
{
    /// <summary>
    /// A data value change records a change to data captured by a view or an object or element in a process.
    /// 
    /// <para>In the case of views, data values represent the properties of the entity that is the source of data for the view; e.g., a view might capture data about a list of products, and data values are the properties of each product.</para>
    /// </summary>
    public class DataValueChange : ChangeItem
    {
        public Identifier FromCurrencyId { get; set; }
        public Identifier ToCurrencyId { get; set; }

        /// <summary>
        /// The property id becomes the change id, which is how key value lookups match a change by
        /// property name.
        /// </summary>
        public DataValueChange(Identifier propertyId, ChangeType changeType) : base(propertyId, changeType) { }
    }
}
