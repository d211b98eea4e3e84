/*
 * Models a diagram connection between process nodes that refuses to join a node to itself. It
 * remembers the connection point each end had before its last change, and tells both the old and
 * the new endpoint node to re-raise their orphan state. Every settable property raises
 * PropertyChanging before it stores a value and PropertyChanged after. Converting to and from XML
 * goes through a serializer factory obtained from ServiceFactory.Current, and ToXml also adds the
 * endpoint node ids and point indices. Routing uses one ElbowPathfinder shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Attribute;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.Process
{
    public class ProcessNodeConnection : FlowDiagramConnection,
        IProcessNodeConnection
    {
        /// <summary>
        /// Static, so every connection returns this same instance from the Pathfinder override
        /// rather than building its own.
        /// </summary>
        private static readonly ElbowPathfinder mPathfinder = new ElbowPathfinder();

        private DiagramConnectionPoint mPreviousFromConnectionPoint;
        private DiagramConnectionPoint mPreviousToConnectionPoint;
        private Identifier mId;

        public event PropertyChangingEventHandler PropertyChanging;

        [UsedImplicitly]
        public virtual string Name => GetType().Name;

        public override DiagramConnectionPoint FromConnectionPoint
        {
            get => base.FromConnectionPoint;

            set
            {
                var propertyName = PropertyUtil.GetNameFor<ProcessNodeConnection>(connection => connection.FromConnectionPoint);

                // The assignment is dropped silently, with no events and the old point kept, when
                // the new point equals the To end or belongs to the same connectable as the To
                // end. Null always passes this check, so the end can be detached.
                if (value != null
                    && (ToConnectionPoint == value ||
                        (ToConnectionPoint != null && ToConnectionPoint.Connectable == value.Connectable)))
                {
                    return;
                }

                // Listeners get PropertyChanging before SetFromConnectionPoint updates the
                // previous point, the base point and the node notifications, and PropertyChanged
                // only afterwards.
                OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
                SetFromConnectionPoint(value);
                OnPropertyChanged(propertyName);
            }
        }

        public override DiagramConnectionPoint ToConnectionPoint
        {
            get => base.ToConnectionPoint;
            set
            {
                var propertyName = PropertyUtil.GetNameFor<ProcessNodeConnection>(connection => connection.ToConnectionPoint);

                // Mirrors the From setter: a point equal to the From end or on the same
                // connectable as the From end is ignored, while null is accepted.
                if (value != null
                    && (FromConnectionPoint == value ||
                        (FromConnectionPoint != null && value.Connectable == FromConnectionPoint.Connectable)))
                {
                    return;
                }

                OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
                SetToConnectionPoint(value);
                OnPropertyChanged(propertyName);
            }
        }

        public DiagramConnectionPoint PreviousFromConnectionPoint
        {
            get => mPreviousFromConnectionPoint;
            set
            {
                // Setting the same point again raises no events.
                if (Equals(mPreviousFromConnectionPoint, value))
                {
                    return;
                }

                OnPropertyChanging(new PropertyChangingEventArgs(nameof(PreviousFromConnectionPoint)));
                mPreviousFromConnectionPoint = value;
                OnPropertyChanged(nameof(PreviousFromConnectionPoint));
            }
        }


        public DiagramConnectionPoint PreviousToConnectionPoint
        {
            get => mPreviousToConnectionPoint;
            set
            {
                if (Equals(mPreviousToConnectionPoint, value))
                {
                    return;
                }

                OnPropertyChanging(new PropertyChangingEventArgs(nameof(PreviousToConnectionPoint)));
                mPreviousToConnectionPoint = value;
                OnPropertyChanged(nameof(PreviousToConnectionPoint));
            }
        }

        public SelectableElementType ElementType => SelectableElementType.Connection;

        public Identifier Id
        {
            get => mId;
            set
            {
                // An unchanged Id raises no events.
                if (mId == value)
                {
                    return;
                }

                OnPropertyChanging(new PropertyChangingEventArgs(nameof(Id)));
                mId = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public override IPathfinder Pathfinder => mPathfinder;


        public ProcessNodeConnection(DiagramConnectionPoint fromConnectionPoint,
            DiagramConnectionPoint toConnectionPoint)
            : base(fromConnectionPoint, toConnectionPoint)
        {
            // The Id is set through its property, so even the constructor raises PropertyChanging
            // and PropertyChanged for it.
            Id = GuidIdentifier.NewGuid;
        }

        public ProcessNodeConnection(DiagramConnectionPoint fromConnectionPoint,
            DiagramConnectionPoint toConnectionPoint,
            [NotNull] IList<DiagramConnectionSegment> segments)
            : base(fromConnectionPoint, toConnectionPoint, segments)
        {
            Id = GuidIdentifier.NewGuid;
        }

        [UsedImplicitly]
        public static IProcessNodeConnection FromXml(XElement serializedConnection,
            DiagramConnectionPoint fromConnectionPoint,
            DiagramConnectionPoint toConnectionPoint)
        {
            try
            {
                // The XML element's local name selects the serializer, and null is passed as the
                // last Deserialize argument. Any failure is logged and then rethrown with
                // "throw;", which keeps the original stack trace.
                return ServiceFactory.Current.Create<IProcessNodeConnectionXmlSerializerFactory>()
                    .CreateSerializer(serializedConnection.Name.LocalName)
                    .Deserialize(serializedConnection,
                        fromConnectionPoint,
                        toConnectionPoint,
                        null);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deserializing connection");
                throw;
            }
        }

        public void ApplyPathfinder()
        {
            try
            {
                // Failures are logged with this connection's ToString text and then rethrown to
                // the caller.
                ApplyPathfinding();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "applying pathfinding to connection [{0}]", this);
                throw;
            }
        }

        public bool Equals(IIdentifierProvider other)
        {
            // Identity depends only on Id, so two connections with different endpoints but the
            // same Id compare equal. A null argument gives false.
            return other != null && Id == other.Id;
        }

        public XElement ToXml()
        {
            try
            {
                // The serializer is chosen by Name, which is the runtime type name unless a
                // subclass overrides it, so each subclass can map to its own serializer.
                var connectionElement = ServiceFactory.Current.Create<IProcessNodeConnectionXmlSerializerFactory>()
                    .CreateSerializer(Name)
                    .Serialize(this);

                // From and FromIndex are written only when the From end sits on a ProcessNodeBase.
                // Ends on other connectables get no attributes.
                if (FromConnectionPoint.Connectable is ProcessNodeBase fromNode)
                {
                    connectionElement.SetAttributeValue("From", fromNode.Id);
                    // The index is taken modulo 4. For example, a point at position 6 in
                    // ConnectionPoints is stored as 2. A point not in the list gives IndexOf -1,
                    // and -1 % 4 is -1 in C#.
                    var fromIndex = fromNode.ConnectionPoints.IndexOf(FromConnectionPoint) % 4;
                    connectionElement.SetAttributeValue("FromIndex", fromIndex);
                }

                if (ToConnectionPoint.Connectable is ProcessNodeBase toNode)
                {
                    connectionElement.SetAttributeValue("To", toNode.Id);
                    // Uses the same modulo-4 reduction as the From end.
                    var toIndex = toNode.ConnectionPoints.IndexOf(ToConnectionPoint) % 4;
                    connectionElement.SetAttributeValue("ToIndex", toIndex);
                }

                return connectionElement;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "serializing connection [{0}]", this);
                throw;
            }
        }

        public virtual IProcessNodeConnection CloneConnection()
        {
            try
            {
                // The clone gets a fresh Id from the constructor and no segments. It shares the
                // same connection point objects and copies both previous points.
                return new ProcessNodeConnection(FromConnectionPoint, ToConnectionPoint)
                {
                    PreviousFromConnectionPoint = PreviousFromConnectionPoint,
                    PreviousToConnectionPoint = PreviousToConnectionPoint
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "cloning connection [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            // This text appears in the log messages written by the catch blocks above.
            return $"Connection: {Name}";
        }

        protected virtual void OnPropertyChanging(PropertyChangingEventArgs eventArgs)
        {
            // Callers pass the event args in, so one PropertyChangingEventArgs is built per
            // change.
            PropertyChanging?.Invoke(this, eventArgs);
        }

        private void SetFromConnectionPoint(DiagramConnectionPoint connectionPoint)
        {
            // The old point is read through base before base is overwritten, so
            // PreviousFromConnectionPoint holds the point this end just left.
            PreviousFromConnectionPoint = base.FromConnectionPoint;

            base.FromConnectionPoint = connectionPoint;

            // The list gets the old node and the new node. An entry is null when its connectable
            // is not a ProcessNodeBase, and RaisePropertyChanges filters those out. If both ends
            // belong to the same node, that node is notified twice.
            var processNodeBases = new List<ProcessNodeBase>();
            if (PreviousFromConnectionPoint != null)
            {
                processNodeBases.Add(PreviousFromConnectionPoint.Connectable as ProcessNodeBase);
            }
            if (FromConnectionPoint != null)
            {
                processNodeBases.Add(FromConnectionPoint.Connectable as ProcessNodeBase);
            }

            RaisePropertyChanges(processNodeBases);
        }

        private void SetToConnectionPoint(DiagramConnectionPoint connectionPoint)
        {
            // Same order as SetFromConnectionPoint: capture the old To point, replace it, then
            // notify the old and new nodes.
            PreviousToConnectionPoint = base.ToConnectionPoint;

            base.ToConnectionPoint = connectionPoint;

            var processNodeBases = new List<ProcessNodeBase>();
            if (PreviousToConnectionPoint != null)
            {
                processNodeBases.Add(PreviousToConnectionPoint.Connectable as ProcessNodeBase);
            }
            if (ToConnectionPoint != null)
            {
                processNodeBases.Add(ToConnectionPoint.Connectable as ProcessNodeBase);
            }

            RaisePropertyChanges(processNodeBases);
        }

        private void RaisePropertyChanges(IEnumerable<ProcessNodeBase> connectables)
        {
            // Null entries from failed ProcessNodeBase casts are skipped. Each remaining node
            // raises its orphan-changed notification so it can re-check whether any connection
            // still touches it.
            foreach (var connectable in connectables.Where(connectable => connectable != null))
            {
                connectable.RaiseIsOrphanChanged();
            }
        }
    }
}
