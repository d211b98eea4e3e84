/*
 * Service start modes, given implicit values 0 through 4 in order from Start to Disabled.
 */
using System.Diagnostics.CodeAnalysis;

namespace VelroLor.Framework.Service
{
    [SuppressMessage("ReSharper", "UnusedType.Global")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum ServiceBootFlag
    {
        Start,
        SystemStart,
        AutoStart,
        DemandStart,
        Disabled
    }
}
