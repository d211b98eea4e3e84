using System.Runtime.CompilerServices;

namespace Renravel.Utility.TeamFoundation
{
    /// <summary>
    /// Keeps track of the source control status of the file
    /// </summary>
    public class SourceControlStatusInfo
    {
        /// <summary>
        /// True if add is pending, False otherwise
        /// </summary>
        public bool IsAdd { get; set; }
        /// <summary>
        /// True if deleted is pending, False otherwise
        /// </summary>
        public bool IsDelete { get; set; }
        /// <summary>
        /// The source control status of the file. Anything other than Current is considered checked out.
        /// </summary>
        public SourceControlStatus SourceControlStatus { get; set; }
        /// <summary>
        /// The checkout user name. Empty if not checked out.
        /// </summary>
        public string CheckedOutTo { get; set; }

        /// <summary>
        /// Initializes the SourceControlStatus property.
        /// </summary>
        /// <param name="sourceControlStatus">The source control status.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SourceControlStatusInfo(SourceControlStatus sourceControlStatus)
        {
            // Only the status is set here; IsAdd and IsDelete start false and CheckedOutTo starts
            // null, not empty, until a caller assigns them.
            SourceControlStatus = sourceControlStatus;
        }
    }
}
