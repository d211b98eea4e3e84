/*
 * Holds one fixed build date as a static value for the licensing code.
 */
using System;

namespace EvneVex.Licensing {
    static class LicenseConstants {
        internal static DateTime BuildDate = new DateTime(2021, 11, 3);
    }
}
