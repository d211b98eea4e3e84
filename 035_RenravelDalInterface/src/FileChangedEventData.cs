/*
 * Event payload naming one file path and the kind of change that happened to it, for use with
 * FileChangedEvent.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Events;

namespace Renravel.Dal.Interface
{
    public class FileChangedEventData : EventDataBase
    {
        private string filePath;
        private FileChangeType fileChangeType;

        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.filePath; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.filePath = value; }
        }

        public FileChangeType FileChangeType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fileChangeType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.fileChangeType = value; }
        }

        /// <summary>
        /// Both values are stored as given, with no check of the path, and both stay settable
        /// afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileChangedEventData(string filePath, FileChangeType fileChangeType)
        {
            this.FilePath = filePath;
            this.FileChangeType = fileChangeType;
        }
    }
}
