/*
 * Marks a process map as normal, base or derived, with Normal as 0.
 */
#region

using System.ComponentModel;

#endregion

namespace MiriRa.Entity
{
    public enum ProcessMapType
    {
        [Description("Normal")] Normal = 0,
        [Description("Base")] Base = 1,
        [Description("Derived")] Derived = 2
    }
}
