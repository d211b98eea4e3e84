/*
 * Severity levels for a service error, with implicit values from 0 for Ignore to 3 for Critical.
 */
using System.Diagnostics.CodeAnalysis;

namespace VelroLor.Framework.Service
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum ServiceError
    {
        Ignore,
        Normal,
        Severe,
        Critical
    }
}
