#region

using System.ComponentModel;

#endregion

namespace MiriRa.Data
{
    /// <summary>
    /// Kind of data entry held for an entity.
    /// </summary>
    public enum DataEntryType
    {
        /// <summary>
        ///     None is the final default value to be used if a type cannot be derived.
        /// </summary>
        [Description("<Not specified>")] None = 0,
        /// <summary>
        /// Enumeration and Event entries are listed separately from plain data entries.
        /// </summary>
        [Description("Data Entry")] DataEntry = 1,
        [Description("Enumeration Entry")] Enumeration = 2,
        [Description("Event")] Event = 3,
        Composition = 4
    }
}
