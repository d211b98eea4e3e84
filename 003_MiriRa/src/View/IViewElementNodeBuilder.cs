using System.Windows;
using MiriRa.Entity;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.View
{
    /// <summary>
    /// Builds view diagram nodes for a view element in a diagram model and links child nodes to
    /// their owner nodes.
    /// </summary>
    public interface IViewElementNodeBuilder
    {
        /// <summary>
        /// Gets or sets the view element definition.
        /// </summary>
        /// <value>The view element definition.</value>
        IViewElementDefinition ViewElement { get; set; }

        /// <summary>
        /// Adds the child to node mapping the child node to the associated view element field.
        /// </summary>
        /// <param name="diagram">The diagram model.</param>
        /// <param name="ownerNode">The owner diagram node.</param>
        /// <param name="childNode">The child diagram node.</param>
        void AddChildToNode(IDiagramModel diagram, ViewDiagramNode ownerNode, ViewDiagramNode childNode);

        /// <summary>
        /// Adds a property node for each property in the view element definition to the attached node for 
        /// the specified view element definition.
        /// </summary>
        /// <param name="diagram">The diagram model.</param>
        /// <param name="node">The diagram node.</param>
        void AddNodesForProperties(IDiagramModel diagram, ViewDiagramNode node);

        /// <summary>
        /// Creates a node at the specified bounds for the view element definition.
        /// </summary>
        /// <param name="diagram">The diagram model.</param>
        /// <param name="bounds">The bounds of the node.</param>
        void CreateNode(IDiagramModel diagram, Rect bounds);

        /// <summary>
        /// Creates the node for property.
        /// </summary>
        /// <param name="diagram">The diagram.</param>
        /// <param name="node">The node.</param>
        /// <param name="viewElement">The view element.</param>
        /// <param name="ownerProperty">The owner property.</param>
        ViewDiagramNode CreateNodeForProperty(IDiagramModel diagram, ViewElementDiagramNode node, IViewElementDefinition viewElement, EntityDefinitionProperty ownerProperty);
    }
}
