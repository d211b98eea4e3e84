namespace MiriRa.View
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Xml.Linq;
  using Common;
  using global::Renravel.Common;
  using global::Renravel.Common.Attribute;
  using global::Renravel.Common.Identifiers;
  using Mindscape.WpfDiagramming;
  using Mindscape.WpfDiagramming.Foundation;
  using Mindscape.WpfDiagramming.FlowDiagrams;
  using global::Renravel.Common.ServiceLocation;
  
  /// <summary>
  /// Representation of the logic required to serialize and deserialize Renravel view diagrams in XML format.
  /// </summary>
  [UsedImplicitly]
  public class ViewDiagramXmlSerializer : FlowDiagramXmlSerializer, IViewDiagramXmlSerializer
  {
    #region Fields
    private ViewDiagramModel model;
    private IModelDefinition ownerModelDefinition;
    private string containerElementName;
    #endregion

    #region Methods implementing: IViewDiagramXmlSerializer
    /// <summary>
    /// Deserializes the specified serialized view diagram model.
    /// </summary>
    /// <param name="serializedModel">The serialized model.</param>
    /// <param name="ownerModelDefinition">Defines the model containing this diagram</param>
    /// <param name="containerElementName">Identifies the element containing this diagram</param>
    /// <returns>A view diagram model.</returns>
    public ViewDiagramModel DeserializeModel(XElement serializedModel, IModelDefinition ownerModelDefinition, string containerElementName)
    {
      try
      {
        // perform the pre phase tasks
        this.ownerModelDefinition = ownerModelDefinition;
        this.containerElementName = containerElementName;

        // create new diagram instance
        var deserializedModel = (ViewDiagramModel)this.Deserialize(new XDocument(new object[] { serializedModel }));

        // ensure the resolution of all nodes
        foreach (var listViewElementNode in deserializedModel.ViewDiagramNodes.OfType<ListViewElementDiagramNode>())
        {
          // resolve the child element
          listViewElementNode.ResolveOwner();
        }

        // only keep list nodes that are valid for the owner
        foreach (var listViewElementNode in deserializedModel.ViewDiagramNodes.OfType<ListViewElementDiagramNode>().ToList())
        {
          // remove entire node if the owner is incorrect
          if (!listViewElementNode.IsValidForOwner)
          {
            deserializedModel.Nodes.Remove(listViewElementNode);
          }
        }

        // When no node builder can be created, deserialization still succeeds, but no property
        // nodes are added.
        var viewElementNodeBuilder = ServiceFactory.Current.Create<IViewElementNodeBuilder>();
        if (viewElementNodeBuilder != null)
        {
          // Copied to a list because AddNodesForProperties adds nodes to the same diagram during
          // the loop.
          foreach (var viewElementNode in deserializedModel.ViewDiagramNodes.OfType<ViewElementDiagramNode>().ToList())
          {
            // build the related nodes for the primitive properties of this view element and add them to the diagram
            viewElementNodeBuilder.ViewElement = viewElementNode.ViewElement;
            viewElementNodeBuilder.AddNodesForProperties(deserializedModel, viewElementNode);
          }
        }
        
        // The flag set in CreateDiagram is cleared only after owners are resolved, invalid list
        // nodes removed and property nodes added.
        deserializedModel.IsBeingDeserialized = false;

        return deserializedModel;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "deserializing view diagram [{0}]", serializedModel);
        throw;
      }
    }

    /// <summary>
    /// Serializes the specified diagram.
    /// </summary>
    /// <param name="diagram">The diagram to serialize.</param>
    /// <returns>A serialized XML representation of the model.</returns>
    public XElement SerializeModel(ViewDiagramModel diagram)
    {
      try
      {
        // The base serializer returns a document; its first child element is the diagram itself,
        // and DeserializeModel wraps such an element back into a document.
        return this.Serialize(diagram).Elements().First();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "serializing diagram for view");
        throw;
      }
    }
    #endregion
    
    #region Methods
    /// <summary>
    /// The serialize connection core.
    /// </summary>
    /// <param name="connection">
    /// The connection.
    /// </param>
    /// <returns>
    /// An <see cref="XElement"/>
    /// </returns>
    protected override XElement SerializeConnectionCore(DiagramConnection connection)
    {
      // use custom serializer for connections
      var connectionSerializer = new ViewDiagramNodeConnectionXmlSerializer();
      // The cast assumes every connection in a view diagram is a ViewDiagramNodeConnection; any
      // other type throws InvalidCastException.
      return connectionSerializer.Serialize((ViewDiagramNodeConnection)connection);
    }

    /// <summary>
    /// The create connection.
    /// </summary>
    /// <param name="xml">
    /// The xml.
    /// </param>
    /// <param name="source">
    /// The source.
    /// </param>
    /// <param name="destination">
    /// The destination.
    /// </param>
    /// <param name="segments">
    /// The segments.
    /// </param>
    /// <returns>
    /// An <see cref="DiagramConnection"/>
    /// </returns>
    protected override DiagramConnection CreateConnection(XElement xml, DiagramConnectionPoint source, DiagramConnectionPoint destination, IList<DiagramConnectionSegment> segments)
    {
      var connectionSerializer = new ViewDiagramNodeConnectionXmlSerializer();
      return connectionSerializer.Deserialize(xml, source, destination, segments);
    }

    /// <summary>
    /// Must be implemented by derived classes to return the unique identifier of the object as a <see cref="string" />.
    /// </summary>
    /// <param name="sourceObject">The object for which to retrieve the identifier.</param>
    /// <returns>The string representation of the identifier of the object.</returns>
    /// <remarks>
    /// This method is called from within the <see cref="M:Serialize" /> method for each diagram and its nodes and
    /// connections. Return a unique identifier for the object so that it can be referenced elsewhere in the diagram (e.g.
    /// nodes and connections).
    /// </remarks>
    protected override string GetId(object sourceObject)
    {
      // Every diagram, node and connection must implement IIdentifierProvider, or the cast throws.
      return Convert.ToString(((IIdentifierProvider)sourceObject).Id);
    }

    /// <summary>
    /// Must be implemented by derived classes to return to create an instance of the diagram model. This is called during
    /// deserialization.
    /// </summary>
    /// <returns>The diagram model instance</returns>
    protected override Diagram CreateDiagram()
    {
      // The created model is kept in a field so that CreateNode can hand each new node the diagram
      // it belongs to.
      this.model = new ViewDiagramModel(this.ownerModelDefinition, this.containerElementName) { IsBeingDeserialized = true };
      return model;
    }

    /// <summary>
    /// Must be implemented by derived classes to return a new <see cref="DiagramNode" /> instance to correspond to the
    /// passed in XML element that was de-serialized.
    /// </summary>
    /// <param name="serializedElement">The serialized element.</param>
    /// <returns>
    /// The diagram node instance, usually a subclass
    /// </returns>
    protected override DiagramNode CreateNode(XElement serializedElement)
    {
      try
      {
        // create node by using serializer
        var nodeSerializer = ServiceFactory.Current.GetSingleton<IViewDiagramNodeXmlSerializer>();
        return nodeSerializer.Deserialize(serializedElement, this.model);
      }
      catch (Exception exception)
      {
        // Wrapped with the element name and content so the failing node can be found in the XML.
        throw new SerializationException(string.Format("Error deserializing node {0} (Element: {1})", serializedElement.Name.LocalName, serializedElement), exception);
      }
    }
    
    /// <summary>
    /// Serializes a node
    /// </summary>
    /// <param name="node">The node to serialize.</param>
    /// <returns>
    /// The serialized element.
    /// </returns>
    /// <remarks>The overridden method will use to the custom serializer of the node type. 
    /// If none exists, will follow standard serialization rules, using the attributes on the node class as defined in the metamodel.</remarks>
    protected override XElement SerializeNodeCore(DiagramNode node)
    {
      var viewDiagramNode = node as ViewDiagramNode;
      if (viewDiagramNode == null)
      {
        // default to standard serialization
        return base.SerializeNodeCore(node);
      }

      try
      {
        // create node by using serializer
        var nodeSerializer = ServiceFactory.Current.GetSingleton<IViewDiagramNodeXmlSerializer>();
        return nodeSerializer.Serialize(viewDiagramNode);
      }
      catch (Exception exception)
      {
        throw new SerializationException(string.Format("Error serializing node {0} ({1})", viewDiagramNode.GetType(), viewDiagramNode.NodeText), exception);
      }
    }
    #endregion
  }
}
