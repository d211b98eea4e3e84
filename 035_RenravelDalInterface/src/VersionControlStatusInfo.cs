/*
 * Wraps a version control status together with checkout owner and pending add or delete markers,
 * and derives lock, offline and later-version answers from the status flags.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.Dal.Interface
{
    /// <summary>
    /// Implements INotifyPropertyChanged, and its event is raised through OnPropertyChanged, which
    /// derived classes can call. The derived properties read VersionControlStatus each time they
    /// are evaluated, so they follow any later change to it.
    /// </summary>
    public class VersionControlStatusInfo : INotifyPropertyChanged
    {
        private VersionControlStatus versionControlStatus;
        private string checkedOutTo;
        private bool isAdd;
        private bool isDelete;

        public event PropertyChangedEventHandler PropertyChanged;

        public VersionControlStatus VersionControlStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.versionControlStatus; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.versionControlStatus = value; }
        }

        public string CheckedOutTo
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.checkedOutTo; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.checkedOutTo = value; }
        }

        public bool IsAdd
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.isAdd; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.isAdd = value; }
        }

        public bool IsDelete
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.isDelete; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.isDelete = value; }
        }

        /// <summary>
        /// Example: Offline alone counts as locked, while Offline | Writeable does not unless
        /// Unavailable is also set.
        /// </summary>
        public bool IsLocked =>
            this.VersionControlStatus.HasFlag(VersionControlStatus.Unavailable) || this.IsOfflineConflict();
        /// <summary>
        /// True whenever Offline is set, whether or not Writeable is also set.
        /// </summary>
        public bool IsOffline => this.VersionControlStatus.HasFlag(VersionControlStatus.Offline);
        public bool LaterVersionExists => this.VersionControlStatus.HasFlag(VersionControlStatus.LaterVersionExists);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VersionControlStatusInfo(VersionControlStatus versionControlStatus)
        {
            this.VersionControlStatus = versionControlStatus;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event a no-op when nothing has
            // subscribed.
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsOfflineConflict()
        {
            // Offline work is allowed only when the file is writeable; offline and read-only is
            // treated as a conflict.
            return this.VersionControlStatus.HasFlag(VersionControlStatus.Offline) &&
                   !this.VersionControlStatus.HasFlag(VersionControlStatus.Writeable);
        }
    }
}
