/*
 * Represents a team project as an item container. Its server path and name come from the wrapped
 * TeamProject, and its children come from a one-level query below that path. The base class is
 * built from the shared server and a controller obtained for the project's version control server,
 * and FindChildren uses GetVersionControlServer and Server from that base.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.VersionControl.Client;
using Renravel.Utility.TeamFoundation.Interface;
using Renravel.Utility.TeamFoundation.Utility;
using ItemType = Microsoft.TeamFoundation.VersionControl.Client.ItemType;
using System.Runtime.CompilerServices;

namespace Renravel.Utility.TeamFoundation
{
    public class TfsProject : TfsVersionControlContainer, ITfsItemContainer
    {
        private readonly TeamProject _project;

        internal TfsProject(TeamProject project, TfsServer tfsServer)
            : base(tfsServer, TfsController.GetController(project.VersionControlServer, tfsServer))
        {
            _project = project;
        }

        public override string ServerItem
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _project.ServerItem; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _project.Name; }
        }

        /// <summary>
        /// Each read runs a new query, with failures routed through TfsUtil.Try and a message that
        /// names the project path.
        /// </summary>
        public IEnumerable<TfsItem> Children
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TfsUtil.Try(() => FindChildren(), $"enumerating the children of the project {ServerItem}", this); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"{nameof(ServerItem)}: {ServerItem}, {nameof(Name)}: {Name}";
        }

        /// <summary>
        /// The path ServerItem joined with "*" under RecursionType.OneLevel returns only the direct
        /// children. GetItems runs at once, inside the Try, but the TfsItem wrapping is lazy and
        /// happens only while the result is enumerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<TfsItem> FindChildren()
        {
            return GetVersionControlServer()
                .GetItems(TfsPathUtil.BuildAbsoluteServerPath(ServerItem, "*"), RecursionType.OneLevel)
                .Items
                .Select(o => new TfsItem(o, Server));
        }
    }
}
