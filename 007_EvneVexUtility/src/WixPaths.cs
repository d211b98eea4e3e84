using System;
using System.IO;
using Microsoft.Win32;

namespace EvneVex.Utility
{
    /// <summary>
    /// Well-known Wix Paths
    /// </summary>
    public static class WixPaths
    {
        /// <summary>
        /// The Wix path to the install folder as specified in the registry.
        /// </summary>
        public static string InstallFolder
        {
            get { return _installFolder.Value; }
        }

        /// <summary>
        /// The Wix path to the bin folder as calculated from the InstallFolder property.
        /// </summary>
        public static string BinFolder
        {
            get
            {
                if (!String.IsNullOrEmpty(WixPaths.InstallFolder))
                {
                    // The trailing separator makes the result usable directly as a folder prefix.
                    return Path.Combine(WixPaths.InstallFolder, "bin\\");
                }
                return null;
            }
        }

        /// <summary>
        /// Runs once through the Lazy, so registry changes after the first read are not seen.
        /// Returns null when neither view has a value.
        /// </summary>
        private static string InitializeInstallFolder()
        {
            // First try to find the install folder in the 32-bit registry. If we find it, then we are (most likely) in a 64-bit
            // environment, so return that one. (We don't want to use the potentially-redirected value since redirected values may
            // point to the 32-bit version of the Wix Toolset which would lead to confusion.)
            {
                string installFolder = WixPaths.GetInstallFolderFromRegistryView(RegistryView.Registry32);
                if (!String.IsNullOrEmpty(installFolder))
                {
                    return installFolder;
                }
            }

            // Next, try to find the install folder in the 64-bit registry.
            {
                string installFolder = WixPaths.GetInstallFolderFromRegistryView(RegistryView.Registry64);
                if (!String.IsNullOrEmpty(installFolder))
                {
                    return installFolder;
                }
            }

            return null;
        }

        private static string GetInstallFolderFromRegistryView(RegistryView view)
        {
            string installFolder = null;
            using (RegistryKey localmachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                // Retrieve from the official WiX Toolset v4 key.
                using (RegistryKey installFolderKey = localmachine.OpenSubKey("SOFTWARE\\EvneVex\\WiX Toolset\\4.0"))
                {
                    if (null != installFolderKey)
                    {
                        // A value that is not a string, such as REG_EXPAND_SZ read as a string, is
                        // returned as it is. A value of another type becomes null.
                        installFolder = installFolderKey.GetValue("InstallFolder") as string;
                    }
                }

                // Next, retrieve from the HeatWave key.
                if (String.IsNullOrEmpty(installFolder))
                {
                    using (RegistryKey installFolderKey = localmachine.OpenSubKey("SOFTWARE\\EvneVex\\HeatWave\\Dev"))
                    {
                        if (null != installFolderKey)
                        {
                            installFolder = installFolderKey.GetValue("EvneVexWixToolsFolder") as string;
                        }
                    }
                }
            }
            return installFolder;
        }

        /// <summary>
        /// Lazy's default mode is thread-safe, so the registry is read once even when several
        /// threads access it at the same time.
        /// </summary>
        private static Lazy<string> _installFolder = new Lazy<string>(WixPaths.InitializeInstallFolder);
    }
}
