/*
 * Entity 0, View 1 and All 2 carry friendly names; Default is set explicitly to 3.
 */
using Renravel.Common.Attribute;

namespace MiriRa.Process
{
    public enum RunEventType
    {
        [FriendlyName("an event on an entity")]
        Entity,

        [FriendlyName("an event on a view")]
        View,

        [FriendlyName("all events on an entity")]
        All,
        Default = 3
    }
}
