/*
 * Converts feature states between the native FeatureState and BundleFeatureState in both
 * directions, name to name, over the five states Absent, Advertised, Local, Source and Unknown.
 * Any other value throws ArgumentOutOfRangeException.
 */
using System;
using NativeFeatureState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState;


namespace EvneVex.BundleApplicationFramework
{
    internal static class BundleFeatureStateExtensions
    {
        public static BundleFeatureState ToBundleFeatureState(this NativeFeatureState state)
        {
            switch (state)
            {
                case NativeFeatureState.Absent: return BundleFeatureState.Absent;
                case NativeFeatureState.Advertised: return BundleFeatureState.Advertised;
                case NativeFeatureState.Local: return BundleFeatureState.Local;
                case NativeFeatureState.Source: return BundleFeatureState.Source;
                case NativeFeatureState.Unknown: return BundleFeatureState.Unknown;

                default: throw new ArgumentOutOfRangeException(nameof(state), state, "Unknown Feature state.");
            }
        }

        /// <summary>
        /// Reverse of ToBundleFeatureState, so a round trip of any of the five states returns the
        /// starting value: Local becomes native Local and then Local again.
        /// </summary>
        public static NativeFeatureState ToFeatureState(this BundleFeatureState state)
        {
            switch (state)
            {
                case BundleFeatureState.Absent: return NativeFeatureState.Absent;
                case BundleFeatureState.Advertised: return NativeFeatureState.Advertised;
                case BundleFeatureState.Local: return NativeFeatureState.Local;
                case BundleFeatureState.Source: return NativeFeatureState.Source;
                case BundleFeatureState.Unknown: return NativeFeatureState.Unknown;
                    
                default: throw new ArgumentOutOfRangeException(nameof(state), state, "Unknown Feature state.");
            }
        }

    }
}
