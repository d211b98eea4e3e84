/*
 * Single, First and Array take values 0 to 2 and carry friendly names; Default to SingleOrDefault
 * are fixed at 3 to 6.
 */
using Renravel.Common.Attribute;

namespace MiriRa.Process
{
    public enum ResultType
    {
        [FriendlyName("One")]
        Single,

        [FriendlyName("The First")]
        First,

        [FriendlyName("A List Of")]
        Array,
        Default = 3,
        All = 4,
        Last = 5,
        SingleOrDefault = 6
    }
}
