using Microsoft.TeamFoundation.VersionControl.Client;

namespace Renravel.Utility.TeamFoundation.Interface
{
    /// <summary>
    /// Represents a pending change that gives access to the client pending change it wraps.
    /// </summary>
    public interface ITfsPendingChange
    {
        /// <summary>
        /// Gets the wrapped client pending change.
        /// </summary>
        PendingChange GetNativeObject();
    }
}
