using System;
using System.Collections.Generic;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Encapsulates the selection and expansion state of a tree view.
    /// </summary>
    [Serializable]
    public class TreeViewUIState
    {
        public TreeViewUIState() : this(new List<string>(), new List<string>())
        {
        }


        /// <summary>
        /// The lists are stored as given, not copied.
        /// </summary>
        public TreeViewUIState(IList<string> selectedNodePaths, IList<string> expandedNodePaths)
        {
            this.SelectedNodePaths = selectedNodePaths;
            this.ExpandedNodePaths = expandedNodePaths;
        }

        /// <summary>
        /// List of node paths that that are currently selected.
        /// </summary>
        public IList<string> SelectedNodePaths { get; }

        /// <summary>
        /// List of node paths that are currently expanded.
        /// </summary>
        public IList<string> ExpandedNodePaths { get; }

        /// <summary>
        /// Gets or sets the node path of the active node, if any.
        /// </summary>
        public string ActiveNodePath { get; set; }
    }
}
