/*
 * Models a diagram node that finds its place in a tree from the connections on its own connection
 * points: an outgoing connection (this node at the From end) leads to a child, and an incoming one
 * (this node at the To end) leads to the parent. Descendants is rebuilt on every read, while
 * ImmediateConnectedNodes and Ancestors are computed on first read and then kept. Refresh
 * re-announces Descendants and HasDescendants so bindings pick up changes to the connections. The
 * four connection points are created in the constructor, and the edge accessors depend on that
 * creation order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriRa.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Prism.Commands;

using Edge = Mindscape.WpfDiagramming.Edge;

namespace Renravel.UI.View.Diagramming
{
    public abstract class HierarchicalNode : DiagramNode
    {
        /// <summary>
        /// Holds the four points built in the constructor, in Top, Left, Right, Bottom order, which
        /// the edge properties index by position.
        /// </summary>
        private readonly List<HierarchicalNodeConnectionPoint> connectionPoints;

        private DelegateCommand<HierarchicalNode> _navigateToCommand;
        private DelegateCommand<HierarchicalNode> _collapseCommand;
        private DelegateCommand _collapseAllCommand;

        private IEnumerable<HierarchicalNode> _ancestors;
        private IEnumerable<HierarchicalNode> _immediateConnectedNodes;
        private IEnumerable<HierarchicalNode> _descendants;

        private bool _isVisible;
        private bool _isCollapsed;

        #region Properties

        public DelegateCommand<HierarchicalNode> NavigateToCommand
        {
            get { return _navigateToCommand; }
            set
            {
                // The equality guard means setting the same command again raises no change
                // notification; the other setters here follow the same pattern.
                if (Equals(NavigateToCommand, value)) return;

                _navigateToCommand = value;
                OnPropertyChanged(nameof(NavigateToCommand));
            }
        }

        public DelegateCommand<HierarchicalNode> CollapseCommand
        {
            get { return _collapseCommand; }
            set
            {
                if (Equals(CollapseCommand, value)) return;

                _collapseCommand = value;
                OnPropertyChanged(nameof(CollapseCommand));
            }
        }

        public DelegateCommand CollapseAllCommand
        {
            get { return _collapseAllCommand; }
            set
            {
                if (Equals(CollapseAllCommand, value)) return;

                _collapseAllCommand = value;
                OnPropertyChanged(nameof(CollapseAllCommand));
            }
        }
        
        public IEnumerable<HierarchicalNode> ImmediateConnectedNodes
        {
            get
            {
                // Filled only on first access, so connections added or removed later are not
                // reflected in this list.
                if (_immediateConnectedNodes == null)
                {
                    _immediateConnectedNodes = new List<HierarchicalNode>();

                    GetImmediateConnectedNodes((List<HierarchicalNode>)_immediateConnectedNodes);
                }

                return _immediateConnectedNodes;
            }
        }
        
        public IEnumerable<HierarchicalNode> Descendants
        {
            get
            {
                // Creates the list once and then clears and refills the same instance on each
                // read, so the result always matches the current connections.
                if (_descendants == null)
                {
                    _descendants = new List<HierarchicalNode>();
                }

                ((List<HierarchicalNode>)_descendants).Clear();

                // Keeps only the points with a connection that starts at this node, then adds the
                // To end of every connection on those points. A target that is not a
                // HierarchicalNode is added as null by the as cast.
                foreach (var connectionPoint in ConnectionPoints.Where(
                    o => o.Connections.Any(connection => connection.FromConnectionPoint.Connectable == this)).ToList()) 
                {
                    ((List<HierarchicalNode>)_descendants).AddRange(connectionPoint.Connections.Select(
                        connection => connection.ToConnectionPoint.Connectable as HierarchicalNode));
                }

                return _descendants;
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible == value) return;

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public IList<HierarchicalNodeConnectionPoint> ConnectionPoints
        {
            get { return connectionPoints; }
        }

        public IEnumerable<HierarchicalNode> Ancestors
        {
            get
            {
                // Cached after the first walk, so HasAncestors also reports the hierarchy as it
                // stood when Ancestors was first read.
                if (_ancestors == null)
                {
                    _ancestors = new List<HierarchicalNode>();

                    // GetAncestors collects nearest first; reversing puts the root first. For a
                    // chain R to A to this node, the walk adds A and then R, and the result is [R,
                    // A].
                    GetAncestors(this, (List<HierarchicalNode>)_ancestors);

                    ((List<HierarchicalNode>)_ancestors).Reverse();
                }

                return _ancestors;
            }
        }

        public bool HasAncestors
        {
            get { return Ancestors.Any(); }
        }

        public HierarchicalNode ImmediateAncestor
        {
            get
            {
                // Takes the first point that has a connection ending at this node, then returns
                // the From end of that point's first connection, which need not be the connection
                // that matched.
                var connectionPoint = ConnectionPoints.FirstOrDefault(
                        o => o.Connections.Any(connection => connection.ToConnectionPoint.Connectable == this));

                if (connectionPoint != null)
                {
                    return connectionPoint.Connections.First().FromConnectionPoint.Connectable as HierarchicalNode;
                }

                // Null marks a root node and ends the upward walk in GetAncestors.
                return null;
            }
        }

        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                if (_isCollapsed == value) return;

                _isCollapsed = value;
                OnPropertyChanged(nameof(IsCollapsed));
            }
        }

        public bool HasDescendants
        {
            get { return Descendants.Any(); }
        }

        public HierarchicalNodeConnectionPoint TopConnectionPoint
        {
            // Index 0 is valid because the constructor always adds exactly four points; indexes 1
            // to 3 map to Left, Right and Bottom the same way.
            get { return connectionPoints[0]; }
        }

        public HierarchicalNodeConnectionPoint LeftConnectionPoint
        {
            get { return connectionPoints[1]; }
        }

        public HierarchicalNodeConnectionPoint RightConnectionPoint
        {
            get { return connectionPoints[2]; }
        }

        public HierarchicalNodeConnectionPoint BottomConnectionPoint
        {
            get { return connectionPoints[3]; }
        }

        #endregion

        protected HierarchicalNode()
        {
            IsVisible = true;

            connectionPoints = new List<HierarchicalNodeConnectionPoint>
            {
                new HierarchicalNodeConnectionPoint(this, Edge.Top),
                new HierarchicalNodeConnectionPoint(this, Edge.Left),
                new HierarchicalNodeConnectionPoint(this, Edge.Right),
                new HierarchicalNodeConnectionPoint(this, Edge.Bottom),
            };

            // Also registering the points with the base diagram node lets the diagram attach
            // connections to them, which is where all the hierarchy properties read from.
            base.ConnectionPoints.AddRange(connectionPoints);
        }

        public void Refresh()
        {
            // Descendants has no backing notification of its own, so callers use this after
            // changing connections to make bindings read the recomputed list.
            OnPropertyChanged(nameof(Descendants));
            OnPropertyChanged(nameof(HasDescendants));
        }

        #region Private methods

        private void GetImmediateConnectedNodes(ICollection<HierarchicalNode> results)
        {
            foreach (var connectionPoint in ConnectionPoints.Where(
                o => o.Connections.Any(connection => connection.FromConnectionPoint.Connectable == this)).ToList())
            {
                foreach (var connection in connectionPoint.Connections)
                {
                    results.Add(connection.ToConnectionPoint.Connectable as HierarchicalNode);
                }
            }
        }

        /// <summary>
        /// Recurses through each parent's ImmediateAncestor and appends to the shared results list,
        /// stopping when a node has no incoming connection.
        /// </summary>
        private void GetAncestors(HierarchicalNode node, List<HierarchicalNode> results)
        {
            var ancestor = node.ImmediateAncestor;

            if (ancestor != null)
            {
                results.Add(ancestor);

                GetAncestors(ancestor, results);
            }
        }
        #endregion
    }
}
