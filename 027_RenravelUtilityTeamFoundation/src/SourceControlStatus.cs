using System;

namespace Renravel.Utility.TeamFoundation
{
    /// <summary>
    /// Specifies the status of the source control.
    /// </summary>
    [Flags]
    public enum SourceControlStatus
    {
        /// <summary>
        /// Refers to the status when the files are available to checkout from the source control.
        /// </summary>
        Available = 2,
        /// <summary>
        /// Refers to the status when the files are checked in by the currently logged-in user.
        /// </summary>
        CheckedOutToCurrentUser = 4,
        /// <summary>
        /// Refers to the status when the files are unavailable in the source control.
        /// </summary>
        Unavailable = 16,
        /// <summary>
        /// Refers to the status when the source control is not configured by the user.
        /// </summary>
        NotTracked = 32,
        /// <summary>
        /// Refers to the status when the source control is offline.
        /// </summary>
        Offline = 64,
        /// <summary>
        /// Refers to the status when the later version of the files are available in the source control.
        /// </summary>
        LaterVersionExists = 128
    }
}
