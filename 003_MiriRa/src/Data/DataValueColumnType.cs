#region

using System.ComponentModel;

#endregion

namespace MiriRa.Data
{
    /// <summary>
    ///     The data type that indicates the type of value that a DataValue entry holds in the database.
    /// </summary>
    public enum DataValueColumnType
    {
        /// <summary>
        /// The first member is 0, so an unset field reads as None; the members have no explicit
        /// values.
        /// </summary>
        [Description("<Not Set>")] None,
        [Description("Child Entity")] Child,
        [Description("Child Entity List")] ChildList,
        /// <summary>
        /// Members without a Description attribute show their member name.
        /// </summary>
        Entity,
        EntityList,
        Enumeration,
        Currency,
        Date,
        Decimal,
        Integer,
        Sequence,
        Text,
        Single,
        InGroup,
        ParentInGroup,
        List,
        AlwaysSelected,
        Reference,
        ParentReference,
    }
}
