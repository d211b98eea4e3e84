using System;

namespace MiriRa.Registration
{
    /// <summary>
    /// Flags whose values are powers of two, so statuses can combine; for example Verified | Grace
    /// is 20. There is no zero member.
    /// </summary>
    [Flags]
    public enum RegistrationStatus
    {
        Blocked = 2,

        Verified = 4,

        Unverified = 8,

        Grace = 16
    }
}
