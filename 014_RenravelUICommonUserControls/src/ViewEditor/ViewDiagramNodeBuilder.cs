/*
 * Builds diagram nodes for view elements. A toolbox item holds a ViewElementItemContainer; when a
 * shape is dropped, CreateNode makes the root node through the private CreateNodeInstance
 * overload. That overload calls the static factory to pick the node type, then sets the label,
 * bounds and z-order. AddNodesForProperties then asks the root for its property child nodes and
 * attaches each one below it. Nodes are given a fixed size of 290 by 35, offset 10 right and 10
 * down from the drop bounds.
 */
using System;
using System.Windows;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.Common.UserControls.Shapes;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.Common.UserControls.ViewEditor
{
    public class ViewDiagramNodeBuilder : NodeBuilderBase, IViewElementNodeBuilder
    {
        /// <summary>
        /// The fixed node size, returned by DesiredSize and used for every node created here.
        /// </summary>
        public const double DEFAULT_NODE_HEIGHT = 35;
        public const double DEFAULT_NODE_WIDTH = 290;

        public static readonly DependencyProperty ViewElementItemContainerProperty = DependencyProperty.Register("ViewElementItemContainerItemContainer", typeof(ViewElementItemContainer), typeof(ViewDiagramNodeBuilder), new PropertyMetadata(null));

        /// <summary>
        /// Reading this needs ViewElementItemContainer to be set already. Setting it wraps the
        /// definition in a new container, which replaces the dependency property value.
        /// </summary>
        public IViewElementDefinition ViewElement
        {
            get { return ViewElementItemContainer.ViewElementDefinition; }
            set { ViewElementItemContainer = new ViewElementItemContainer(value); }
        }

        /// <summary>
        /// The getter always returns (10,10), whatever was passed to the setter; CreateNodeInstance
        /// adds it to the drop position.
        /// </summary>
        public override Point PositionOffset
        {            
            get { return new Point(10, 10); }
            set { base.PositionOffset = value; }
        } 
        
        /// <summary>
        /// The default size is the fixed desired size plus 10 on each side, which gives 300 by 45.
        /// </summary>
        public override Size DefaultSize
        {
            get { return new Size(DesiredSize.Width + 10, DesiredSize.Height + 10); }
        }

        /// <summary>
        /// The size is fixed at 290 by 35, and assignments are ignored.
        /// </summary>
        public override Size DesiredSize
        {
            get { return new Size(DEFAULT_NODE_WIDTH, DEFAULT_NODE_HEIGHT); }
            set { }
        }

        public ViewElementItemContainer ViewElementItemContainer
        {
            get { return (ViewElementItemContainer)GetValue(ViewElementItemContainerProperty); }
            set { SetValue(ViewElementItemContainerProperty, value); }
        }

        /// <summary>
        /// Chooses the node type. A container with no definition gives a
        /// ViewElementPackDiagramNode. A definition with a SimpleEntityDefinitionProperty owner
        /// gives a list node if the property's data type is a list, otherwise a property node, each
        /// linked to ownerNode by a lazy reference, its Id and the property name. Any other owner
        /// gives a plain ViewElementDiagramNode. ownerNode is only used in the property branch.
        /// </summary>
        public static ViewDiagramNode CreateNodeInstance(ViewDiagramModel diagram, ViewElementDiagramNode ownerNode, ViewElementItemContainer viewElementItemContainer, MiriRa.Entity.EntityDefinitionProperty ownerProperty)
        {
            ViewDiagramNode node;
            if (viewElementItemContainer.ViewElementDefinition != null)
            {
                var viewElement = viewElementItemContainer.ViewElementDefinition;
                node = new ViewElementDiagramNode(diagram) { ViewElement = viewElement };
                if (ownerProperty is SimpleEntityDefinitionProperty property)
                {
                    if (property.DataType.IsList())
                    {
                        node = new ListViewElementDiagramNode(diagram, new Lazy<ViewElementDiagramNode>(() => ownerNode), ownerNode.Id, property.Name) { ViewElement = viewElement };
                    }
                    else
                    {
                        node = new PropertyViewElementDiagramNode(diagram, new Lazy<ViewElementDiagramNode>(() => ownerNode), ownerNode.Id, property.Name) { ViewElement = viewElement };
                    }
                }
            }
            else
            {
                node = new ViewElementPackDiagramNode(diagram);
            }
            return node;
        }

        public override void CreateNode(IDiagramModel diagram, Rect bounds)
        {
            // No owner node or property is given, so the root is either a plain view element node
            // or a pack node.
            var node = CreateNodeInstance((ViewDiagramModel)diagram, null, ViewElementItemContainer, null, bounds);
            if (node != null)
            {
                // Child nodes are added to the diagram before the root itself.
                AddNodesForProperties(diagram, node);

                diagram.Nodes.Add(node);
            }
        }

        public void AddNodesForProperties(IDiagramModel diagram, ViewDiagramNode node)
        {
            var childNodes = node.GetNodesForProperties();

            // Each child is attached with AddChildToNode, which shifts it down and connects it
            // before adding it.
            if (childNodes.Count > 0)
            {
                foreach (ViewDiagramNode childNode in childNodes)
                {
                    AddChildToNode(diagram, node, childNode);                    
                }
            }
        }

        public void AddChildToNode(IDiagramModel diagram, ViewDiagramNode ownerNode, ViewDiagramNode childNode)
        { 
            // The owner's height is truncated to int and 10 is added; for a 35-high owner, the
            // child moves down 45.
            childNode.Bounds = childNode.Bounds.MoveDown((int)ownerNode.Bounds.Height + 10);

            ((ViewDiagramModel)diagram).ConnectNodes(ownerNode, childNode);

            // Need to add the nodes after we connect them to be able to set be able to set the
            // Connections of the node since the builder Node bound mechanism depends on it
            diagram.Nodes.Add(childNode);
        }

        /// <summary>
        /// Creates a child node placed relative to the owner node's bounds. The caller must attach
        /// it, for example through AddChildToNode.
        /// </summary>
        public ViewDiagramNode CreateNodeForProperty(IDiagramModel diagram, ViewElementDiagramNode node, IViewElementDefinition viewElement, MiriRa.Entity.EntityDefinitionProperty ownerProperty)
        {
            return CreateNodeInstance((ViewDiagramModel)diagram, node, new ViewElementItemContainer(viewElement), ownerProperty, node.Bounds);
        }

        /// <summary>
        /// Positions the new node at bounds plus PositionOffset with the fixed size. For example,
        /// bounds at (100,50) put the node at (110,60), sized 290 by 35.
        /// </summary>
        private ViewDiagramNode CreateNodeInstance(ViewDiagramModel diagram, ViewElementDiagramNode node, ViewElementItemContainer viewElementItemContainer, MiriRa.Entity.EntityDefinitionProperty ownerProperty, Rect bounds)
        {
            var viewNode = CreateNodeInstance(diagram, node, viewElementItemContainer,  ownerProperty);
            viewNode.Data = viewElementItemContainer.DisplayName;
            viewNode.Bounds = new Rect(new Point(bounds.X + PositionOffset.X, bounds.Y + PositionOffset.Y), new Size(DesiredSize.Width, DesiredSize.Height));
            viewNode.ZOrder = DefaultZorder;
            return viewNode;
        } 
    }
}
