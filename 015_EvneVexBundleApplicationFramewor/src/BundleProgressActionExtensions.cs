/*
 * Converts a package's planned BundleActionState into the BundleProgressAction reported alongside
 * progress; both enums belong to the framework, so no engine type is involved.
 */
using System;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleProgressActionExtensions
    {
        /// <summary>
        /// Most cases add an Execute prefix, for example Repair becomes ExecuteRepair and
        /// MinorUpgrade becomes ExecuteMinorUpgrade.
        /// </summary>
        public static BundleProgressAction ToBootstrapperPackageAction(this BundleActionState action)
        {
            switch (action)
            {
                case BundleActionState.AdminInstall: return BundleProgressAction.ExecuteAdminInstall;
                case BundleActionState.Install: return BundleProgressAction.ExecuteInstall;
                case BundleActionState.MajorUpgrade: return BundleProgressAction.ExecuteMajorUpgrade;
                case BundleActionState.Mend: return BundleProgressAction.ExecuteMend;
                case BundleActionState.MinorUpgrade: return BundleProgressAction.ExecuteMinorUpgrade;
                case BundleActionState.Modify: return BundleProgressAction.ExecuteModify;
                case BundleActionState.Patch: return BundleProgressAction.LastExecuteAction;
                case BundleActionState.Repair: return BundleProgressAction.ExecuteRepair;
                case BundleActionState.Uninstall: return BundleProgressAction.FirstExecuteAction;
                // A package with no planned action reports Unknown rather than throwing.
                case BundleActionState.None: return BundleProgressAction.Unknown;
                // Only values outside the listed BundleActionState members reach this throw.
                default: throw new ArgumentOutOfRangeException("action", action, "Invalid action state");
            }
        }
    }
}
