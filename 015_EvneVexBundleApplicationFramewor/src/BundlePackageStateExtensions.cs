using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    /// <summary>
    /// Maps engine package states to the framework enum; unknown values throw.
    /// </summary>
    static class BundlePackageStateExtensions
    {
        public static BundlePackageState ToBundlePackageState(this PackageState state)
        {
            switch (state)
            {
                case PackageState.Absent: return BundlePackageState.Absent;
                case PackageState.Cached: return BundlePackageState.Cached;
                case PackageState.Obsolete: return BundlePackageState.Obsolete;
                case PackageState.Present: return BundlePackageState.Present;
                case PackageState.Superseded: return BundlePackageState.Superseded;
                default: throw new ArgumentOutOfRangeException("state", state, "Unknown package state.");
            }
        }
    }
}
