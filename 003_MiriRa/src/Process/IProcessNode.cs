using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.VariableDefinition;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines an API for the process node.
    /// </summary>
    public interface IProcessNode
        : IDisposable, INotifyPropertyChanged, ISelectableElement, IIdentifierProvider, IDiagramNode, IDiagramConnectable,
            IDiagramZOrderable
    {
        #region Properties

        /// <summary>
        /// Size a node takes when first placed on the diagram.
        /// </summary>
        Size DefaultSize { get; }

        /// <summary>
        ///     Gets or sets the text item assigned by the developer.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        ///     The context in which this node operates.
        /// </summary>
        /// <remarks>
        ///     Depending on the node type this can be an assignment-, input-output-, event-, or module-node chain hirarchy.
        /// </remarks>
        IProcessDiagramContext DiagramContext { get; }

        /// <summary>
        /// Variables visible to this node from its diagram context, used when choosing or checking
        /// variable references.
        /// </summary>
        IVariableDefinitionCollection DiagramContextVariableDefinitions { get; }

        /// <summary>
        ///     Friendlier, more volatile version of the node's display name,
        ///     this is e.g. altered when changing an Assign's target variable.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        ///     Gets or sets the node Id.
        /// </summary>
        Identifier Id { get; set; }

        /// <summary>
        ///     Gets the collection of nodes that have outbound connections to this node.
        /// </summary>
        List<IDiagramNode> InboundConnectedNodes { get; }

        /// <summary>
        ///     Gets the list of connections for which this node is the target ('To') node.
        /// </summary>
        List<IDiagramConnection> InboundConnections { get; }

        /// <summary>
        ///     Get or set whether or not the node has been set as debug target.
        /// </summary>
        bool IsDebugTarget { get; set; }

        /// <summary>
        ///     Whether the node is the end node i.e. no outbound connections.
        /// </summary>
        bool IsEnd { get; }

        /// <summary>
        ///     Flags the node as 'orphaned' in the sense that it is not connected to the process model's start node, directly or
        ///     indirectly.
        /// </summary>
        /// <remarks>
        ///     This is different from the EndNode, whose orphan status depends on the process being a child process from an abort
        ///     chain, in which case it will validate on that basis.
        /// </remarks>
        bool IsOrphan { get; set; }

        /// <summary>
        ///     Gets and sets whether the node has been disposed of.
        /// </summary>
        /// <remarks>
        ///     Insures variables from being cached.
        /// </remarks>
        bool IsDisposed { get; set; }

        /// <summary>
        ///     Whether the node is the start node i.e. no inbound connections.
        /// </summary>
        bool IsStart { get; }

        /// <summary>
        /// Text drawn on the node; RaiseNodeTextChanged signals the binding to read it again.
        /// </summary>
        string NodeText { get; }

        /// <summary>
        ///     Gets the context in which the process operates.
        /// </summary>
        IOperatingContext OperatingContext { get; }

        /// <summary>
        ///     Gets the collection of nodes that have inbound connections from this node.
        /// </summary>
        List<IDiagramNode> OutboundConnectedNodes { get; }

        /// <summary>
        ///     Gets the list of connections for which this node is the source ('From') node.
        /// </summary>
        List<IDiagramConnection> OutboundConnections { get; }

        #endregion

        #region Methods

        /// <summary>
        ///     Registers the given process node visitor for visiting this type.
        /// </summary>
        /// <param name="processNodeVisitor"></param>
        void Accept(IProcessNodeVisitor processNodeVisitor);

        /// <summary>
        /// Raises change notice for IsOrphan, so the UI refreshes after the connections around it
        /// change.
        /// </summary>
        void RaiseIsOrphanChanged();

        /// <summary>
        /// Call this after changing any value NodeText depends on, or the drawn text stays as it
        /// was.
        /// </summary>
        void RaiseNodeTextChanged();

        #endregion

        #region Properties

        /// <summary>
        ///     The friendly name inherited from the node's header.
        ///     Is utilized when creating the diagram context.
        /// </summary>
        string DefaultNodeText { get; }

        #endregion
    }
}
