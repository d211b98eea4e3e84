/*
 * Turns a version control status flag set into yes-or-no answers about what may be done with a
 * file.
 */
using System;
using System.Runtime.CompilerServices;

namespace Renravel.Dal.Interface
{
    /// <summary>
    /// Each method first accepts the file if HasAnyFlag reports any of its listed flags. The plain
    /// change and availability checks also accept a status that has Offline and Writeable both set,
    /// because Enum.HasFlag with a combined mask needs every bit. The destructive variants leave
    /// that offline fallback out, so working offline allows edits but not deletions. Checkout
    /// availability does not list CheckedOutToCurrentUser as a passing flag.
    /// </summary>
    public static class VersionControlStatusExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsChangeAllowed(this VersionControlStatus versionControlStatus)
        {
            // NotTracked passes here, while the availability checks below list Available in its
            // place.
            if (versionControlStatus.HasAnyFlag(VersionControlStatus.CheckedOutToCurrentUser, VersionControlStatus.None,
                VersionControlStatus.NotTracked))
            {
                return true;
            }

            return versionControlStatus.HasFlag(VersionControlStatus.Offline | VersionControlStatus.Writeable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsDestructiveChangeAllowed(this VersionControlStatus versionControlStatus)
        {
            if (versionControlStatus.HasAnyFlag(VersionControlStatus.CheckedOutToCurrentUser, VersionControlStatus.None,
                VersionControlStatus.NotTracked))
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAvailable(this VersionControlStatus versionControlStatus)
        {
            if (versionControlStatus.HasAnyFlag(VersionControlStatus.CheckedOutToCurrentUser, VersionControlStatus.None,
                VersionControlStatus.Available))
            {
                return true;
            }

            // Example: Offline alone fails, but Offline | Writeable passes.
            return versionControlStatus.HasFlag(VersionControlStatus.Offline | VersionControlStatus.Writeable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAvailableForDestructiveChange(this VersionControlStatus versionControlStatus)
        {
            if (versionControlStatus.HasAnyFlag(VersionControlStatus.CheckedOutToCurrentUser, VersionControlStatus.None,
                VersionControlStatus.Available))
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAvailableForCheckout(this VersionControlStatus versionControlStatus)
        {
            // CheckedOutToCurrentUser is not listed, so a file the current user already holds
            // passes only if it also carries None or Available.
            if (versionControlStatus.HasAnyFlag(VersionControlStatus.None, VersionControlStatus.Available))
            {
                return true;
            }

            return false;
        }
    }
}
