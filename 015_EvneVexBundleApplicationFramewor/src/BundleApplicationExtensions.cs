/*
 * Maps the native engine's ActionState onto BundleActionState by matching names, covering the nine
 * listed states from AdminInstall to Modify. Any other native value throws
 * ArgumentOutOfRangeException instead of being given a substitute state.
 */
using System;
using NativeActionState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState;

namespace EvneVex.BundleApplicationFramework
{
    internal static class BundleApplicationExtensions
    {
        public static BundleActionState ToBundleActionState(this NativeActionState state)
        {
            switch (state)
            {
                case NativeActionState.AdminInstall: return BundleActionState.AdminInstall;
                case NativeActionState.Install: return BundleActionState.Install;
                case NativeActionState.MajorUpgrade: return BundleActionState.MajorUpgrade;
                case NativeActionState.MinorUpgrade: return BundleActionState.MinorUpgrade;
                case NativeActionState.None: return BundleActionState.None;
                case NativeActionState.Patch: return BundleActionState.Patch;
                case NativeActionState.Repair: return BundleActionState.Repair;
                case NativeActionState.Uninstall: return BundleActionState.Uninstall;
                case NativeActionState.Modify: return BundleActionState.Modify;

                default: throw new ArgumentOutOfRangeException(nameof(state), state, "Invalid action state");
            }
        }
    }
}
