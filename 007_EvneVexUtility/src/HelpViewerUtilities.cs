/*
 * Detects which Help Viewer versions are installed and builds paths to their executables by
 * reading subkeys under Software\Microsoft\Help in the local machine registry. It also parses an
 * XHTML help media source file to extract vendor, book list, product and content file names.
 * Version checks look only at subkey names. Path properties combine a fixed executable name with
 * the AppRoot value that GetHelpViewerSetting reads from the matching version subkey.
 * ParseHelp3MediaSource uses two small XPath helpers to read span text and link targets.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace EvneVex.Utility
{
    /// <summary>
    /// This static helper class is designed to provide utilities for working with Microsoft Help Registration.
    /// </summary>
    public static class HelpViewerUtilities
    {
        /// <summary>
        /// True when any subkey of the Help key starts with "v1.", so any 1.x version counts; false
        /// when the key is missing.
        /// </summary>
        public static bool IsHelpViewer1xInstalled
        {
            get
            {
                bool isHelpViewer1Installed = false;
                // OpenSubKey returns null when the key does not exist, which the check below turns
                // into false; an opened key is disposed by the using block.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Help"))
                {
                    if (regKey != null)
                    {
                        foreach (string subKey in regKey.GetSubKeyNames())
                        {
                            // The loop stops at the first matching subkey name.
                            if (subKey.StartsWith("v1."))
                            {
                                isHelpViewer1Installed = true;
                                break;
                            }
                        }
                    }
                }

                return isHelpViewer1Installed;
            }
        }

        public static bool IsHelpViewer20Installed
        {
            get
            {
                bool isHelpViewer2Installed = false;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Help"))
                {
                    if (regKey != null)
                    {
                        // Contains is an exact, case-sensitive match on the name array, so only a
                        // subkey named exactly v2.0 counts, unlike the prefix test used for 1.x.
                        isHelpViewer2Installed = regKey.GetSubKeyNames().Contains("v2.0");
                    }
                }

                return isHelpViewer2Installed;
            }
        }

        /// <summary>
        /// The 2.1, 2.2 and 2.3 checks repeat the 2.0 pattern, each with its own exact subkey name.
        /// </summary>
        public static bool IsHelpViewer21Installed
        {
            get
            {
                bool isHelpViewer2Installed = false;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Help"))
                {
                    if (regKey != null)
                    {
                        isHelpViewer2Installed = regKey.GetSubKeyNames().Contains("v2.1");
                    }
                }

                return isHelpViewer2Installed;
            }
        }

        public static bool IsHelpViewer22Installed
        {
            get
            {
                bool isHelpViewer2Installed = false;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Help"))
                {
                    if (regKey != null)
                    {
                        isHelpViewer2Installed = regKey.GetSubKeyNames().Contains("v2.2");
                    }
                }

                return isHelpViewer2Installed;
            }
        }

        public static bool IsHelpViewer23Installed
        {
            get
            {
                bool isHelpViewer2Installed = false;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Help"))
                {
                    if (regKey != null)
                    {
                        isHelpViewer2Installed = regKey.GetSubKeyNames().Contains("v2.3");
                    }
                }

                return isHelpViewer2Installed;
            }
        }

        /// <summary>
        /// When the version is not installed the folder lookup returns an empty string, and
        /// Path.Combine then yields just the bare executable name instead of a full path.
        /// </summary>
        public static string Help1xLibManagerPath
        {
            get
            {
                // HelpLibManager.exe is the content manager used by Help 1.x Viewer.
                return Path.Combine(HelpViewer1xInstallationFolderPath, "HelpLibManager.exe");
            }
        }

        /// <summary>
        /// The 2.x content manager paths differ only in which version's AppRoot folder they combine
        /// with HlpCtntMgr.exe.
        /// </summary>
        public static string Help20LibManagerPath
        {
            get
            {
                // HlpCtntMgr.exe is the content manager introduced in Help 2.0 Viewer.
                return Path.Combine(HelpViewer20InstallationFolderPath, "HlpCtntMgr.exe");
            }
        }

        public static string Help21LibManagerPath
        {
            get
            {
                // HlpCtntMgr.exe is the content manager introduced in Help 2.0 Viewer.
                return Path.Combine(HelpViewer21InstallationFolderPath, "HlpCtntMgr.exe");
            }
        }

        public static string Help22LibManagerPath
        {
            get
            {
                // HlpCtntMgr.exe is the content manager introduced in Help 2.0 Viewer.
                return Path.Combine(HelpViewer22InstallationFolderPath, "HlpCtntMgr.exe");
            }
        }

        public static string Help23LibManagerPath
        {
            get
            {
                // HlpCtntMgr.exe is the content manager introduced in Help 2.0 Viewer.
                return Path.Combine(HelpViewer23InstallationFolderPath, "HlpCtntMgr.exe");
            }
        }

        /// <summary>
        /// Viewer paths use the same folder lookup as the content manager paths, so they share its
        /// empty-folder behaviour.
        /// </summary>
        public static string HelpViewer1xPath
        {
            get
            {
                // HlpViewer.exe is the Help 1.x Viewer.
                return Path.Combine(HelpViewer1xInstallationFolderPath, "HlpViewer.exe");
            }
        }

        public static string HelpViewer20Path
        {
            get
            {
                // HlpViewer.exe is the Help 2.0 Viewer.
                return Path.Combine(HelpViewer20InstallationFolderPath, "HlpViewer.exe");
            }
        }

        public static string HelpViewer21Path
        {
            get
            {
                // HlpViewer.exe is the Help 2.0 Viewer.
                return Path.Combine(HelpViewer21InstallationFolderPath, "HlpViewer.exe");
            }
        }

        public static string HelpViewer22Path
        {
            get
            {
                // HlpViewer.exe is the Help 2.0 Viewer.
                return Path.Combine(HelpViewer22InstallationFolderPath, "HlpViewer.exe");
            }
        }

        public static string HelpViewer23Path
        {
            get
            {
                // HlpViewer.exe is the Help 2.0 Viewer.
                return Path.Combine(HelpViewer23InstallationFolderPath, "HlpViewer.exe");
            }
        }

        /// <summary>
        /// The 1.x lookup passes a prefix and so picks the last-sorting v1. subkey; the 2.x lookups
        /// pass a full version, which is still matched as a prefix.
        /// </summary>
        public static string HelpViewer1xInstallationFolderPath => GetHelpViewerSetting("AppRoot", "v1.");

        public static string HelpViewer20InstallationFolderPath => GetHelpViewerSetting("AppRoot", "v2.0");

        public static string HelpViewer21InstallationFolderPath => GetHelpViewerSetting("AppRoot", "v2.1");

        public static string HelpViewer22InstallationFolderPath => GetHelpViewerSetting("AppRoot", "v2.2");

        public static string HelpViewer23InstallationFolderPath => GetHelpViewerSetting("AppRoot", "v2.3");

        /// <summary>
        /// Returns the named value from the Help subkey that sorts last among those starting with
        /// versionPrefix. It returns an empty string when the Help key, a matching subkey or the
        /// value is absent.
        /// </summary>
        private static string GetHelpViewerSetting(string settingName, string versionPrefix)
        {
            string installationFolderPath = string.Empty;

            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Help"))
            {
                // A missing Help key becomes an empty name array, which skips the lookup and keeps
                // the empty-string result.
                string[] subKeyNames = regKey?.GetSubKeyNames() ?? new string[0];
                if (subKeyNames.Length > 0)
                {
                    Array.Sort(subKeyNames);
                    // Sorting then reversing gives descending string order, so the first prefix
                    // match is the name that sorts last; with v1.0 and v1.1, prefix v1. selects
                    // v1.1. The order is by text, not by number, so v1.9 sorts after v1.10.
                    Array.Reverse(subKeyNames);

                    string subKeyName = string.Empty;

                    foreach (string availableSubKeyName in subKeyNames)
                    {
                        if (availableSubKeyName.StartsWith(versionPrefix))
                        {
                            subKeyName = availableSubKeyName;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(subKeyName))
                    {
                        // The version subkey is opened from the already open Help key; a null
                        // result keeps the empty default.
                        using (RegistryKey helpKey = regKey.OpenSubKey(subKeyName))
                        {
                            if (helpKey != null)
                            {
                                // The empty-string default avoids a null when the value is
                                // missing, and ToString turns a non-string registry value into
                                // text.
                                installationFolderPath = helpKey.GetValue(settingName, string.Empty).ToString();
                            }
                        }
                    }
                }
            }

            return installationFolderPath;
        }

        /// <summary>
        /// Verifies the help source media.
        /// </summary>
        /// <param name="helpSourceMediaPath">Help source media file full path.</param>
        /// <param name="vendorName">Vendor name.</param>
        /// <param name="bookListName">Book list name.  This is the product family name.</param>
        /// <param name="productName">Product name.</param>
        /// <param name="contentFileName">Content file name.</param>
        /// <param name="error">
        /// If function fails, will contain an error indicating why something went wrong.
        /// </param>
        /// <returns>True if help source media is valid, otherwise false.</returns>
        public static bool ParseHelp3MediaSource(string helpSourceMediaPath, out string vendorName, out string bookListName, out string productName, out string contentFileName, out string error)
        {
            // Stays false unless all four fields are found, and is never set true on the exception
            // path.
            bool success = false;

            // Initialize out parameters for error case.
            vendorName = bookListName = productName = contentFileName = error = string.Empty;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A missing file or malformed XML throws here and is caught below, giving a false
                // result with the exception message in error.
                xmlDoc.Load(helpSourceMediaPath);

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                // Every XPath step below uses the xhtml prefix registered here, so only elements
                // in the XHTML namespace match.
                nsMgr.AddNamespace("xhtml", "http://www.w3.org/1999/xhtml");

                // Only a body whose class attribute is exactly vendor-book is accepted; any other
                // document returns false with an empty error.
                XmlNode bodyNode = xmlDoc.SelectSingleNode("/xhtml:html/xhtml:body[@class='vendor-book']", nsMgr);
                if (bodyNode != null)
                {
                    XmlNode productDetailsNode = bodyNode.SelectSingleNode("xhtml:div[@class='details']", nsMgr);
                    // Only the first package div in the package list is read, so any later
                    // packages are ignored.
                    XmlNode contentDetailsNode = bodyNode.SelectSingleNode("xhtml:div[@class='package-list']/xhtml:div[@class='package']", nsMgr);

                    if (null != productDetailsNode && null != contentDetailsNode)
                    {
                        vendorName = GetSpanValue(productDetailsNode, "vendor", nsMgr);              // <span class="vendor">Example Inc</span>
                        bookListName = GetSpanValue(productDetailsNode, "name", nsMgr);              // <span class="name">Help Book Series</span>
                        productName = GetSpanValue(productDetailsNode, "product", nsMgr);            // <span class="product">Help 2.0 SDK</span>
                        contentFileName = GetLinkValue(contentDetailsNode, "current-link", nsMgr);   // <a class="current-link" href="somefile.msha">somefile.msha</a>

                        // Every field must be non-empty. For example, a details div lacking a
                        // product span gives an empty productName and a false result, while the
                        // other out values keep what was read.
                        success = (!string.IsNullOrEmpty(vendorName) && !string.IsNullOrEmpty(bookListName) && !string.IsNullOrEmpty(productName) && !string.IsNullOrEmpty(contentFileName));
                    }
                }
            }
            catch (Exception e)
            {
                // Under any circumstance, if we can't read the media source file, we don't know if the help content is installed.
                // Therefore we will assume the content is not installed and we will bail out.
                error = e.Message;
            }

            // error is non-empty only when an exception was caught; a file with the wrong
            // structure returns false with error still empty.
            return success;
        }

        private static string GetSpanValue(XmlNode parentNode, string spanName, XmlNamespaceManager nsMgr)
        {
            // The class name is spliced into the XPath text, so it must not contain a single
            // quote. A missing span yields an empty string.
            XmlNode spanNode = parentNode.SelectSingleNode("xhtml:span[@class='" + spanName + "']", nsMgr);

            return spanNode?.InnerText ?? string.Empty;
        }

        private static string GetLinkValue(XmlNode parentNode, string linkName, XmlNamespaceManager nsMgr)
        {
            XmlNode linkNode = parentNode.SelectSingleNode("xhtml:a[@class='" + linkName + "']", nsMgr);
            // Returns the href attribute of the first matching anchor, not its text, and an empty
            // string when the anchor or its href is missing.
            return linkNode != null ? linkNode.Attributes["href"]?.Value ?? string.Empty : string.Empty;
        }
    }
}
