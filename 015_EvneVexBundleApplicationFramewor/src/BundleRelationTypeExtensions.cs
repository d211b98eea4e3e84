/*
 * Converts the engine's RelationType into the framework's BundleRelationType enum, matching
 * members by name so UI code never handles the engine type.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleRelationTypeExtensions
    {
        /// <summary>
        /// For example RelationType.Addon returns BundleRelationType.Addon, and None maps to None
        /// rather than being rejected.
        /// </summary>
        public static BundleRelationType ToBundleRelationType(this RelationType type)
        {
            switch (type)
            {
                case RelationType.Addon: return BundleRelationType.Addon;
                case RelationType.Dependent: return BundleRelationType.Dependent;
                case RelationType.Detect: return BundleRelationType.Detect;
                case RelationType.None: return BundleRelationType.None;
                case RelationType.Patch: return BundleRelationType.Patch;
                case RelationType.Update: return BundleRelationType.Update;
                case RelationType.Upgrade: return BundleRelationType.Upgrade;
                // Anything else throws ArgumentOutOfRangeException naming the parameter type.
                default: throw new ArgumentOutOfRangeException("type", type, "Invalid relation type");
            }
        }
    }
}
