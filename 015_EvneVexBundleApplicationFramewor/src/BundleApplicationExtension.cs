/*
 * Converts launch actions between the native engine's LaunchAction and the framework's
 * BundleAction, mapping each value to the same-named value in either direction. BundleApplication
 * uses ToBundleAction for the command-line action and ToLaunchAction when it calls Plan.
 */
using System;
using NativeLaunchAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction;

namespace EvneVex.BundleApplicationFramework
{
    internal static class BundleApplicationExtension
    {
        public static BundleAction ToBundleAction(this NativeLaunchAction action)
        {
            // Unlisted values throw ArgumentOutOfRangeException rather than mapping to Unknown, so
            // an unmapped launch action makes the BundleApplication constructor throw.
            switch (action)
            {
                case NativeLaunchAction.Cache: return BundleAction.Cache;
                case NativeLaunchAction.Help: return BundleAction.Help;
                case NativeLaunchAction.Install: return BundleAction.Install;
                case NativeLaunchAction.Layout: return BundleAction.Layout;
                case NativeLaunchAction.Modify: return BundleAction.Modify;
                case NativeLaunchAction.Repair: return BundleAction.Repair;
                case NativeLaunchAction.Uninstall: return BundleAction.Uninstall;
                case NativeLaunchAction.Unknown: return BundleAction.Unknown;
                case NativeLaunchAction.UpdateReplace: return BundleAction.UpdateReplace;
                case NativeLaunchAction.UpdateReplaceEmbedded: return BundleAction.UpdateReplaceEmbedded;

                default: throw new ArgumentOutOfRangeException(nameof(action), action, "Invalid launch action");
            }
        }

        public static NativeLaunchAction ToLaunchAction(this BundleAction action)
        {
            // Reverse of ToBundleAction. Unknown maps across as well, so a PlanAction that is
            // still Unknown reaches Plan as the native Unknown.
            switch (action)
            {
                case BundleAction.Cache: return NativeLaunchAction.Cache;
                case BundleAction.Help: return NativeLaunchAction.Help;
                case BundleAction.Install: return NativeLaunchAction.Install;
                case BundleAction.Layout: return NativeLaunchAction.Layout;
                case BundleAction.Modify: return NativeLaunchAction.Modify;
                case BundleAction.Repair: return NativeLaunchAction.Repair;
                case BundleAction.Uninstall: return NativeLaunchAction.Uninstall;
                case BundleAction.Unknown: return NativeLaunchAction.Unknown;
                case BundleAction.UpdateReplace: return NativeLaunchAction.UpdateReplace;
                case BundleAction.UpdateReplaceEmbedded: return NativeLaunchAction.UpdateReplaceEmbedded;

                default: throw new ArgumentOutOfRangeException(nameof(action), action, "Invalid launch action");
            }
        }
    }
}
