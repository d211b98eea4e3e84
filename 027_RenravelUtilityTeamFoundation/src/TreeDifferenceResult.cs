/*
 * Holds four string lists, copying each input sequence once into its own list wrapped in a
 * read-only collection. Later changes to the caller's sequences do not reach the result, and
 * callers of the properties cannot add or remove entries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Renravel.Utility.TeamFoundation
{
    public class TreeDifferenceResult
    {
        private readonly ReadOnlyCollection<string> both;

        private readonly ReadOnlyCollection<string> onlyLocal;

        private readonly ReadOnlyCollection<string> onlyLocalNonPending;

        private readonly ReadOnlyCollection<string> onlyServer;

        public ReadOnlyCollection<string> OnlyLocalNonPending => this.onlyLocalNonPending;

        public ReadOnlyCollection<string> OnlyServer => this.onlyServer;

        public ReadOnlyCollection<string> OnlyLocal => this.onlyLocal;

        public ReadOnlyCollection<string> Both => this.both;

        /// <summary>
        /// Arguments come in the order onlyServer, onlyLocal, onlyLocalNonPending, both, which is
        /// not the field order, so positional callers must follow this signature. Lazy sequences
        /// are enumerated here, and a null sequence makes ToList throw ArgumentNullException.
        /// </summary>
        public TreeDifferenceResult(IEnumerable<string> onlyServer, IEnumerable<string> onlyLocal, IEnumerable<string> onlyLocalNonPending, IEnumerable<string> both)
        {
            this.onlyLocalNonPending = new ReadOnlyCollection<string>(onlyLocalNonPending.ToList());
            this.onlyServer = new ReadOnlyCollection<string>(onlyServer.ToList());
            this.onlyLocal = new ReadOnlyCollection<string>(onlyLocal.ToList());
            this.both = new ReadOnlyCollection<string>(both.ToList());
        }
    }
}
