/*
 * Keeps the engine's PackageState type out of the framework's public surface by converting it at
 * the boundary.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    /// <summary>
    /// Maps engine package states to the framework enum; values outside the engine's enum throw.
    /// </summary>
    static class BundlePackageStateExtensions
    {
        /// <summary>
        /// Each of the six engine states maps to the framework member of the same name, for example
        /// PackageState.Superseded to BundlePackageState.Superseded.
        /// </summary>
        public static BundlePackageState ToBundlePackageState(this PackageState state)
        {
            switch (state)
            {
                case PackageState.Absent: return BundlePackageState.Absent;
                case PackageState.Cached: return BundlePackageState.Cached;
                case PackageState.Obsolete: return BundlePackageState.Obsolete;
                case PackageState.Present: return BundlePackageState.Present;
                case PackageState.Superseded: return BundlePackageState.Superseded;
                case PackageState.Unknown: return BundlePackageState.Unknown;
                // The parameter name and value in the exception identify exactly which state was
                // rejected.
                default: throw new ArgumentOutOfRangeException("state", state, "Unknown package state.");
            }
        }
    }
}
