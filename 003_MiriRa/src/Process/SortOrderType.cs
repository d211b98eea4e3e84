/*
 * Sort directions, each with a lowercase friendly name, valued 0 to 2 with Dynamic last.
 */
using Renravel.Common.Attribute;

namespace MiriRa.Process
{
    public enum SortOrderType
    {
        [FriendlyName("ascending")]
        Ascending,

        [FriendlyName("descending")]
        Descending,

        [FriendlyName("dynamic")]
        Dynamic
    }
}
