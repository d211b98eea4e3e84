/*
 * Pairs a sequence of wrapped pending changes with the workspace they belong to, so the set can be
 * enumerated and then checked in as one unit. Enumeration passes straight through to the supplied
 * sequence, and CheckIn hands this whole collection back to the workspace.
 */
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Renravel.Utility.TeamFoundation
{
    public class TfsPendingChangeCollection : IEnumerable<TfsPendingChange>
    {
        private readonly IEnumerable<TfsPendingChange> _pendingChanges;
        private readonly TfsWorkspace _workspace;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsPendingChangeCollection(TfsWorkspace workspace, IEnumerable<TfsPendingChange> pendingChanges)
        {
            _workspace = workspace;
            _pendingChanges = pendingChanges;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<TfsPendingChange> GetEnumerator()
        {
            return _pendingChanges.GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckIn(string comment)
        {
            // An empty sequence is skipped without calling the workspace. Any() starts enumerating
            // the source, so a lazy sequence is enumerated again by the check-in.
            if (_pendingChanges.Any())
            {
                _workspace.CheckIn(this, comment);
            }
        }
    }
}
