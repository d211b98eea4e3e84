namespace Renravel.Utility.TeamFoundation
{
    /// <summary>
    /// Specifies the type of changes the source control.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// Refers to add the file.
        /// </summary>
        Add,

        /// <summary>
        /// Refers to modify the existing file.
        /// </summary>
        Edit,

        /// <summary>
        /// Refers to deleted the file.
        /// </summary>
        Delete
    }
}
