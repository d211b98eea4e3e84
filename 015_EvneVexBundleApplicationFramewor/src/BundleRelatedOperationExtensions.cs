/*
 * Converts the engine's RelatedOperation values into the framework's BundleRelatedOperation enum
 * so public types stay free of engine types.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleRelatedOperationExtensions
    {
        public static BundleRelatedOperation ToBundleRelatedOperation(this RelatedOperation operation)
        {
            switch (operation)
            {
                case RelatedOperation.None: return BundleRelatedOperation.None;
                case RelatedOperation.Downgrade: return BundleRelatedOperation.Downgrade;
                // The names differ here: the engine's MinorUpdate becomes the framework's
                // MinorUpgrade.
                case RelatedOperation.MinorUpdate: return BundleRelatedOperation.MinorUpgrade;
                case RelatedOperation.MajorUpgrade: return BundleRelatedOperation.MajorUpgrade;
                case RelatedOperation.Remove: return BundleRelatedOperation.Remove;
                case RelatedOperation.Install: return BundleRelatedOperation.Install;
                case RelatedOperation.Repair: return BundleRelatedOperation.Repair;
                // Unlisted values throw rather than defaulting to None, so a missing case surfaces
                // at the first conversion.
                default: throw new ArgumentOutOfRangeException("operation", operation, "Invalid related operation");
            }
        }
    }
}
