/*
 * Converts a framework BundleRequestState back into the engine's RequestState, the direction
 * needed when a framework-side value has to be passed to the engine.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleRequestStateExtensions
    {
        /// <summary>
        /// Six cases map by name, for example ForceAbsent to RequestState.ForceAbsent; any other
        /// value throws.
        /// </summary>
        public static RequestState ToRequestState(this BundleRequestState state)
        {
            switch (state)
            {
                case BundleRequestState.Absent: return RequestState.Absent;
                case BundleRequestState.Cache: return RequestState.Cache;
                case BundleRequestState.ForceAbsent: return RequestState.ForceAbsent;
                case BundleRequestState.None: return RequestState.None;
                case BundleRequestState.Present: return RequestState.Present;
                case BundleRequestState.Repair: return RequestState.Repair;
                default: throw new ArgumentOutOfRangeException("state", state, "Unknown request state");
            }
        }
    }
}
