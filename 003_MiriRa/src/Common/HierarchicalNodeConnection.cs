/*
 * Defines a diagram connection that remembers which endpoint it replaced each time its from or to
 * point is reassigned. It also tracks visibility and an identifier, and routes every instance
 * through one shared elbow pathfinder. The endpoint overrides copy the current base value into the
 * Previous properties before delegating, so callers can compare the old and new attachment points
 * after a reconnect. Both constructors mark the connection visible and give it a fresh GUID
 * identifier, which CloneConnection relies on, so a clone never keeps the source Id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Process;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.Common
{
    public class HierarchicalNodeConnection : FlowDiagramConnection
    {
        /// <summary>
        /// A single pathfinder is created once in the static constructor and returned by
        /// Pathfinder, so every connection routes with the same instance.
        /// </summary>
        private static readonly ElbowPathfinder _pathfinder;
        private bool _isVisible;
        private DiagramConnectionPoint _previousFromConnectionPoint;
        private DiagramConnectionPoint _previousToConnectionPoint;
        private Identifier _id;

        public virtual string Name => GetType().Name;

        public override DiagramConnectionPoint FromConnectionPoint
        {
            get => base.FromConnectionPoint;
            set
            {
                // The outgoing endpoint is captured before the base setter replaces it; swapping
                // these two lines would record the new value as the previous one.
                PreviousFromConnectionPoint = base.FromConnectionPoint;
                base.FromConnectionPoint = value;
            }
        }

        public override DiagramConnectionPoint ToConnectionPoint
        {
            get => base.ToConnectionPoint;
            set
            {
                // Same capture-then-assign order as FromConnectionPoint, followed by a change
                // notification whose name is taken from the lambda rather than a string literal.
                PreviousToConnectionPoint = base.ToConnectionPoint;
                base.ToConnectionPoint = value;
                this.OnPropertyChanged(PropertyUtil.GetNameFor<HierarchicalNodeConnection>(connection => connection.ToConnectionPoint));
            }
        }
        public override IPathfinder Pathfinder => _pathfinder;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Equal values return early, so setting the same visibility twice raises no
                // PropertyChanged.
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                this.OnPropertyChanged(nameof(IsVisible));
            }
        }

        public DiagramConnectionPoint PreviousFromConnectionPoint
        {
            get => _previousFromConnectionPoint;
            set
            {
                // The static object Equals is true for two nulls, so clearing an already empty
                // previous point raises nothing.
                if (Equals(_previousFromConnectionPoint, value))
                {
                    return;
                }

                _previousFromConnectionPoint = value;
                this.OnPropertyChanged(nameof(PreviousFromConnectionPoint));
            }
        }

        public DiagramConnectionPoint PreviousToConnectionPoint
        {
            get => _previousToConnectionPoint;
            set
            {
                if (Equals(_previousToConnectionPoint, value))
                {
                    return;
                }

                _previousToConnectionPoint = value;
                this.OnPropertyChanged(nameof(PreviousToConnectionPoint));
            }
        }

        public SelectableElementType ElementType => SelectableElementType.Connection;

        public Identifier Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                this.OnPropertyChanged(nameof(Id));
            }
        }

        public HierarchicalNodeConnection(DiagramConnectionPoint fromConnectionPoint,
                                        DiagramConnectionPoint toConnectionPoint) : base(fromConnectionPoint, toConnectionPoint)
        {
            // Both values go through the property setters, so construction already raises
            // PropertyChanged for IsVisible and Id.
            IsVisible = true;
            Id = GuidIdentifier.NewGuid;
        }

        public HierarchicalNodeConnection(DiagramConnectionPoint fromConnectionPoint,
                                        DiagramConnectionPoint toConnectionPoint,
                                        IList<DiagramConnectionSegment> segments) : base(fromConnectionPoint, toConnectionPoint, segments)
        {
            IsVisible = true;
            Id = GuidIdentifier.NewGuid;
        }

        /// <summary>
        /// Only identifiers are compared, so two connections with different endpoints but the same
        /// Id count as equal; other must not be null, since its Id is read directly.
        /// </summary>
        public bool Equals(IIdentifierProvider other)
        {
            return Id == other.Id;
        }

        public virtual HierarchicalNodeConnection CloneConnection()
        {
            try
            {
                // The clone shares the endpoint and previous-point objects, but it is built with
                // the two-argument constructor, so it gets a new Id, starts visible whatever
                // IsVisible was, and carries no segments.
                return new HierarchicalNodeConnection(FromConnectionPoint, ToConnectionPoint)
                {
                    PreviousFromConnectionPoint = PreviousFromConnectionPoint,
                    PreviousToConnectionPoint = PreviousToConnectionPoint
                };
            }
            catch (Exception exception)
            {
                // The message uses ToString, for example "Connection: HierarchicalNodeConnection",
                // and the bare throw rethrows with the original stack trace.
                ExceptionLogger.LogException(exception, "cloning connection [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            return $"Connection: {Name}";
        }

        static HierarchicalNodeConnection()
        {
            _pathfinder = new ElbowPathfinder();
        }
    }
}
