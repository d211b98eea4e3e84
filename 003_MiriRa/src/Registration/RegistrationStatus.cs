using System;

namespace MiriRa.Registration
{
    /// <summary>
    /// Flags whose values are powers of two, so statuses can combine; for example Verified | Grace
    /// is 20. There is no zero member. InformationConfirmed, Authorized, Unlicensed and Unlimited
    /// are the flags the studio tests (App, RegistrationViewModel, ShellViewModel).
    /// </summary>
    [Flags]
    public enum RegistrationStatus
    {
        InformationConfirmed = 1,

        Blocked = 2,

        Verified = 4,

        Unverified = 8,

        Grace = 16,

        Authorized = 32,

        Unlicensed = 64,

        Unlimited = 128
    }
}
