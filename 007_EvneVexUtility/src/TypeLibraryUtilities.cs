/*
 * Reads the version subkey names under HKEY_CLASSES_ROOT\TypeLib for a type library GUID and
 * yields those that parse as Version values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace EvneVex.Utility
{
    public static class TypeLibraryUtilities
    {
        public static IEnumerable<Version> GetAvailableVersions(Guid libid)
        {
            const string ComAreaName = "TypeLib";

            string libidAsString = libid.ToString("B");
            string subKeyName = ComAreaName + "\\" + libidAsString;
            // Because this is an iterator, the key opens on first enumeration. A missing key
            // yields an empty sequence, and names that don't parse are skipped.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(subKeyName))
            {
                if (key != null)
                {
                    foreach (string subKeyAsString in key.GetSubKeyNames())
                    {
                        if (Version.TryParse(subKeyAsString, out Version rc))
                        {
                            yield return rc;
                        }
                    }
                }
            }
        }
    }
}
