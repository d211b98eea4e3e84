namespace EvneVex.Utility
{
    /// <summary>
    /// Represents a location in source code, relative to a file.
    /// </summary>
    public class SourceLocation
    {
        /// <summary>
        /// Gets or sets the file (usually file path) that these
        /// StartLine, EndLine, StartColumn, and EndColumn values
        /// refer to.
        /// </summary>
        public string SourceFile { get; set; }

        /// <summary>
        /// Gets or sets the starting line of the code that
        /// this object refers to.
        /// </summary>
        public int StartLine { get; set; }

        /// <summary>
        /// Gets or sets the ending line of the code that
        /// this object refers to.
        /// </summary>
        public int EndLine { get; set; }

        /// <summary>
        /// Gets or sets the starting column of the code that
        /// this object refers to.
        /// </summary>
        public int StartColumn { get; set; }

        /// <summary>
        /// Gets or sets the ending column of the code that
        /// this object refers to.
        /// </summary>
        public int EndColumn { get; set; }
    }
}
