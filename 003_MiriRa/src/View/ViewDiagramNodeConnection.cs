/*
 * A flow-diagram connection between view diagram nodes that carries its own identifier, remembers
 * the connection points each end was attached to before its latest change, and reports visibility
 * from its source node. Setting FromConnectionPoint or ToConnectionPoint first copies the current
 * base value into the matching Previous property, which raises a change notification only when
 * that value actually differs. Persistence goes through ViewDiagramNodeConnectionXmlSerializer.
 * ToXml adds to the serializer's element the ids of the source and target nodes and each point's
 * position within its node's ConnectionPoints. FromXml rebuilds a connection from points the
 * caller has already resolved. Each constructor assigns a fresh GUID identifier, so separate
 * instances compare unequal unless an Id is assigned to them.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Process;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using Mindscape.WpfDiagramming.FlowDiagrams;

namespace MiriRa.View
{
    /// <summary>
    /// Connection line between nodes of a view diagram.
    /// </summary>
    public sealed class ViewDiagramNodeConnection : FlowDiagramConnection, IIdentifierProvider, IEquatable<IIdentifierProvider>, ISelectableElement
    {
        #region Fields

        /// <summary>
        /// These hold the end points that the From and To setters most recently replaced.
        /// </summary>
        private DiagramConnectionPoint m_PreviousFromConnectionPoint;
        private DiagramConnectionPoint m_PreviousToConnectionPoint;
        /// <summary>
        /// The identity used by Equals; each constructor sets it to a new GUID.
        /// </summary>
        private Identifier m_Id;

        #endregion

        #region Properties

        ///<summary>
        /// Gets or sets the connection point the connection initiates from, remembering the prior one.
        ///</summary>
        public override DiagramConnectionPoint FromConnectionPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return base.FromConnectionPoint; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The old point must be recorded before the base assignment; reversing the two
                // lines would store the new point as the previous one.
                PreviousFromConnectionPoint = base.FromConnectionPoint;
                base.FromConnectionPoint = value;
            }
        }

        /// <summary>
        /// Works like FromConnectionPoint, but after assigning it also raises a change notification
        /// for ToConnectionPoint; the From setter shown here raises none of its own.
        /// </summary>
        public override DiagramConnectionPoint ToConnectionPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return base.ToConnectionPoint; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                PreviousToConnectionPoint = base.ToConnectionPoint;
                base.ToConnectionPoint = value;
                OnPropertyChanged(PropertyUtil.GetNameFor((FlowDiagramConnection connection) => connection.ToConnectionPoint));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this view connection line is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                // The cast requires the source point's Connectable to be a ViewDiagramNode; any
                // other type throws InvalidCastException. Only the source node is consulted, so a
                // visible but collapsed source gives false whatever the target's state.
                var element = (ViewDiagramNode)FromConnectionPoint.Connectable;

                return element.IsVisible && !element.IsCollapsed;
            }
        }

        /// <summary>
        /// Because the class is sealed, this is always "ViewDiagramNodeConnection". The serializer
        /// uses it as the XML element name, and ToString uses it as well.
        /// </summary>
        public string Name => GetType().Name;

        /// <summary>
        /// Gets or sets the connection point that the connection initiates from prior to its last change.
        /// </summary>
        /// <value>The previous connection point.</value>
        public DiagramConnectionPoint PreviousFromConnectionPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_PreviousFromConnectionPoint; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // This resolves to the static object.Equals, which handles nulls. Assigning the
                // same point again, or null over null, therefore raises no notification.
                if (Equals(m_PreviousFromConnectionPoint, value))
                    return;

                m_PreviousFromConnectionPoint = value;

                OnPropertyChanged(nameof(PreviousFromConnectionPoint));
            }
        }

        /// <summary>
        /// Gets or sets the connection point that the connection terminates at prior to its last change.
        /// </summary>
        /// <value>The previous connection point.</value>
        public DiagramConnectionPoint PreviousToConnectionPoint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_PreviousToConnectionPoint; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(m_PreviousToConnectionPoint, value))
                    return;

                m_PreviousToConnectionPoint = value;

                OnPropertyChanged(nameof(PreviousToConnectionPoint));
            }
        }

        /// <summary>
        /// Tells selection handling that this element is a connection rather than a node.
        /// </summary>
        public SelectableElementType ElementType => SelectableElementType.Connection;

        public Identifier Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_Id; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting an equal id is a no-op and raises no PropertyChanged.
                if (m_Id == value)
                    return;

                m_Id = value;

                OnPropertyChanged(nameof(Id));
            }
        }

        #endregion

        #region Methods

        public ViewDiagramNodeConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint)
            : base(fromConnectionPoint, toConnectionPoint)
        {
            // Every instance gets a new id, including those built by FromXml, because the
            // serialized element carries no id for the connection itself.
            Id = GuidIdentifier.NewGuid;
        }

        public ViewDiagramNodeConnection(DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint, IList<DiagramConnectionSegment> segments)
            : base(fromConnectionPoint, toConnectionPoint, segments)
        {
            Id = GuidIdentifier.NewGuid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ViewDiagramNodeConnection FromXml(XElement serializedConnection,
            DiagramConnectionPoint fromConnectionPoint, DiagramConnectionPoint toConnectionPoint)
        {
            try
            {
                // Passing null segments makes the serializer pick the two-point constructor.
                return new ViewDiagramNodeConnectionXmlSerializer().Deserialize(serializedConnection, fromConnectionPoint,
                    toConnectionPoint, null);
            }
            catch (Exception e)
            {
                // The exception is logged with context and rethrown with throw; so the original
                // stack trace is kept.
                ExceptionLogger.LogException(e, "deserializing connection");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(IIdentifierProvider other)
        {
            // Equality is by Id alone, so any identifier provider with the same Id counts as
            // equal, and null gives false.
            return other != null && Id == other.Id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XElement ToXml()
        {
            try
            {
                var xmlSerializer = new ViewDiagramNodeConnectionXmlSerializer();
                var element = xmlSerializer.Serialize(this);

                // Ends attached to a node that is not a ViewElementDiagramNode get no From or
                // FromIndex attribute. The index is the point's position in the node's list; for
                // example, the third point writes FromIndex="2".
                var fromViewNode = FromConnectionPoint.Connectable as ViewElementDiagramNode;
                if (fromViewNode != null)
                {
                    element.SetAttributeValue("From", fromViewNode.Id);
                    element.SetAttributeValue("FromIndex", fromViewNode.ConnectionPoints.IndexOf(FromConnectionPoint));
                }

                // The target end gets the same treatment, writing To and ToIndex only when its
                // node is a ViewElementDiagramNode.
                var toViewNode = ToConnectionPoint.Connectable as ViewElementDiagramNode;
                if (toViewNode != null)
                {
                    element.SetAttributeValue("To", toViewNode.Id);
                    element.SetAttributeValue("ToIndex", toViewNode.ConnectionPoints.IndexOf(ToConnectionPoint));
                }

                return element;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "serializing connection [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IProcessNodeConnection CloneConnection()
        {
            try
            {
                // The copy is a ProcessNodeConnection, not a view connection. It is attached to
                // the same point objects and carries over both previous points, but the
                // initializer does not set an Id.
                return new ProcessNodeConnection(FromConnectionPoint, ToConnectionPoint)
                {
                    PreviousFromConnectionPoint = PreviousFromConnectionPoint,
                    PreviousToConnectionPoint = PreviousToConnectionPoint
                };
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning connection [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // For example: "Connection: ViewDiagramNodeConnection".
            return $"Connection: {Name}";
        }

        /// <summary>
        /// IsVisible is computed and has no setter, so callers use this to notify bindings after
        /// the source node's visibility or collapse state changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseVisibilityChanged()
        {
            try
            {
                OnPropertyChanged(PropertyUtil.GetNameFor(this, connection => connection.IsVisible));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "raising visibility changed event");
                throw;
            }
        }

        /// <summary>
        /// Marks the source point to override connection origination only when both points are
        /// ViewDiagramNodeConnectionPoint and the target belongs to a
        /// PropertyViewElementDiagramNode. In every case it returns the source point unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DiagramConnectionPoint OverrideConnectionPointOrigination(DiagramConnectionPoint fromConnectionPoint,
            DiagramConnectionPoint toConnectionPoint)
        {
            var fromViewNodeConnectionPoint = fromConnectionPoint as ViewDiagramNodeConnectionPoint;
            var toViewNodeConnectionPoint = toConnectionPoint as ViewDiagramNodeConnectionPoint;

            if (fromViewNodeConnectionPoint != null &&
                toViewNodeConnectionPoint != null &&
                toViewNodeConnectionPoint.Connectable is PropertyViewElementDiagramNode)
                fromViewNodeConnectionPoint.OverrideConnectionOrigination(true);

            return fromConnectionPoint;
        }

        #endregion
    }
}
