/*
 * Converts the engine's ResumeType into the framework's BundleResumeType enum, matching the seven
 * members by name.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleResumeTypeExtensions
    {
        /// <summary>
        /// For example ResumeType.RebootPending returns BundleResumeType.RebootPending, and Invalid
        /// is passed on as Invalid rather than rejected.
        /// </summary>
        public static BundleResumeType ToBundleResumeType(this ResumeType resume)
        {
            switch (resume)
            {
                case ResumeType.Arp: return BundleResumeType.Arp;
                case ResumeType.Interrupted: return BundleResumeType.Interrupted;
                case ResumeType.Invalid: return BundleResumeType.Invalid;
                case ResumeType.None: return BundleResumeType.None;
                case ResumeType.Reboot: return BundleResumeType.Reboot;
                case ResumeType.RebootPending: return BundleResumeType.RebootPending;
                case ResumeType.Suspend: return BundleResumeType.Suspend;
                // Only values outside the seven listed members reach this throw.
                default: throw new ArgumentOutOfRangeException("resume", resume, "Unknown resume type");
            }
        }
    }
}
