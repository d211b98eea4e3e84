namespace EvneVex.UI.Imaging
{
    /// <summary>
    /// Describes the size of a file system image.
    /// </summary>
    public enum FileSystemImageSize
    {
        /// <summary>
        /// Small image size.
        /// </summary>
        Small = 0,

        /// <summary>
        /// Large image size.
        /// </summary>
        Large = 1
    }
}
