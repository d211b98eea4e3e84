namespace MiriRa.Events
{
    /// <summary>
    /// Outcome of opening a project; None is 0.
    /// </summary>
    public enum ProjectOpenedStatus
    {
        /// <summary>
        /// None means no result is available yet.
        /// </summary>
        None = 0,
        Success = 1,
        Fail = 2,

        /// <summary>
        /// No project was opened because the user (or the studio at start) chose none.
        /// </summary>
        Cancelled = 3
    }
}
