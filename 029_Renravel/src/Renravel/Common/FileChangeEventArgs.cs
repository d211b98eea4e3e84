#region Using

using System;
using System.Runtime.CompilerServices;

#endregion

namespace Renravel.Common
{
    /// <summary>
    /// Event argument class with regards to file changes.
    /// </summary>
    public class FileChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the file path of the affected file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileChangeEventArgs"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileChangeEventArgs(string filePath)
        {
            // The path is stored as given, not checked for null or normalized. The private setter
            // keeps handlers from changing it.
            FilePath = filePath;
        }
    }
}
