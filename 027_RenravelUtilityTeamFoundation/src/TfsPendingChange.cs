/*
 * Wraps a version-control pending change so callers read its paths, item kind and change flags
 * through ITfsPendingChange. Every property reads from the wrapped object on each access, so each
 * value is whatever that object reports at that moment, and nothing is cached here. The native
 * object is reachable only through the explicit interface method, which keeps it off the class's
 * public surface. The constructor is internal, so only code in this assembly creates instances.
 */
using Microsoft.TeamFoundation.VersionControl.Client;
using Renravel.Utility.TeamFoundation.Interface;
using System.Runtime.CompilerServices;

namespace Renravel.Utility.TeamFoundation
{
    public class TfsPendingChange : ITfsPendingChange
    {
        /// <summary>
        /// The single source for every property below; it is set once and never replaced.
        /// </summary>
        private readonly PendingChange _pendingChange;

        /// <summary>
        /// No null check is made, so a null argument surfaces as a NullReferenceException on the
        /// first property read rather than here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal TfsPendingChange(PendingChange pendingChange)
        {
            _pendingChange = pendingChange;
        }

        public string LocalItem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.LocalItem; }
        }

        /// <summary>
        /// True only when the item type is Folder; a file or any other item type reads as false.
        /// </summary>
        public bool IsDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder; }
        }

        public string ServerItem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.ServerItem; }
        }

        public string ChangeTypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.ChangeTypeName; }
        }

        public bool IsUnshelvedChange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsUnshelvedChange; }
        }

        public bool IsLock
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsLock; }
        }

        public bool IsRollback
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsRollback; }
        }

        public bool IsMerge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsMerge; }
        }

        public bool IsBranch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsBranch; }
        }

        public bool IsDelete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsDelete; }
        }

        public bool IsUndelete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsUndelete; }
        }

        public bool IsRename
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsRename; }
        }

        public bool IsEdit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsEdit; }
        }

        public bool IsAdd
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsAdd; }
        }

        public bool IsLocalItemDelete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _pendingChange.IsLocalItemDelete; }
        }

        /// <summary>
        /// This is an explicit interface implementation, so the wrapped object is returned only
        /// when the instance is used as ITfsPendingChange, not through a TfsPendingChange
        /// reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        PendingChange ITfsPendingChange.GetNativeObject()
        {
            return _pendingChange;
        }
    }
}
