using Microsoft.TeamFoundation.VersionControl.Client;

namespace Renravel.Utility.TeamFoundation.Interface
{
    /// <summary>
    /// Represents a class that provides access to a pending change.
    /// </summary>
    internal interface IPendingChangeProvider
    {
        /// <summary>
        /// Gets the pending change.
        /// </summary>
        PendingChange PendingChange { get; }
    }
}
