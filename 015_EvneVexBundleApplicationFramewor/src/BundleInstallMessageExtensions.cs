/*
 * Converts the engine's install message kinds into the framework's own BundleInstallMessage enum,
 * one case per value, so callers above the engine layer never handle the engine type. Values
 * outside the listed cases throw instead of falling back to a default.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EvneVex.BundleApplicationFramework
{
    static class BundleInstallMessageExtensions
    {
        /// <summary>
        /// Extension method whose mapping is one-to-one by name, for example
        /// InstallMessage.Progress becomes BundleInstallMessage.Progress.
        /// </summary>
        public static BundleInstallMessage ToBundleInstallMessage(this InstallMessage installMessage)
        {
            switch (installMessage)
            {
                case InstallMessage.FatalExit: return BundleInstallMessage.FatalExit;
                case InstallMessage.Error: return BundleInstallMessage.Error;
                case InstallMessage.Warning: return BundleInstallMessage.Warning;
                case InstallMessage.User: return BundleInstallMessage.User;
                case InstallMessage.Info: return BundleInstallMessage.Info;
                case InstallMessage.FilesInUse: return BundleInstallMessage.FilesInUse;
                case InstallMessage.ResolveSource: return BundleInstallMessage.ResolveSource;
                case InstallMessage.OutOfDiskSpace: return BundleInstallMessage.OutOfDiskSpace;
                case InstallMessage.ActionStart: return BundleInstallMessage.ActionStart;
                case InstallMessage.ActionData: return BundleInstallMessage.ActionData;
                case InstallMessage.Progress: return BundleInstallMessage.Progress;
                case InstallMessage.CommonData: return BundleInstallMessage.CommonData;
                case InstallMessage.Initialize: return BundleInstallMessage.Initialize;
                case InstallMessage.Terminate: return BundleInstallMessage.Terminate;
                case InstallMessage.ShowDialog: return BundleInstallMessage.ShowDialog;
                case InstallMessage.RMFilesInUse: return BundleInstallMessage.RMFilesInUse;
                // Any engine value not listed, such as an integer cast to InstallMessage with no
                // matching member, raises ArgumentOutOfRangeException carrying the offending
                // value.
                default: throw new ArgumentOutOfRangeException("installMessage", installMessage, "Unknown install message");
            }
        }
    }
}
