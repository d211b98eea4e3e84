namespace EvneVex.UI.Imaging
{
    /// <summary>
    /// A list of known file system images.
    /// </summary>
    public enum KnownFileSystemImages
    {
        /// <summary>
        /// No icon.
        /// </summary>
        None = 0,

        /// <summary>
        /// Generic file icon.
        /// </summary>
        GenericFile = 1,

        /// <summary>
        /// Open folder icon.
        /// </summary>
        FolderOpen = 2,

        /// <summary>
        /// Closed folder icon.
        /// </summary>
        FolderClosed = 3,
    }
}
