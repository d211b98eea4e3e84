namespace MiriRa.View
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using global::Renravel.Common.Utility;
  using global::Renravel.Common;
  using Common;
  using Mindscape.WpfDiagramming.Foundation;
  using Mindscape.WpfDiagramming.FlowDiagrams;
  using Entity;
  using global::Renravel.Common.ServiceLocation;

  /// <summary>
  ///   Implements the Renravel view diagram model.
  /// </summary>
  public sealed class ViewDiagramModel : FlowDiagramModel, ICompatibleViewElementContainerProvider
  {
    #region Fields
    private readonly IViewDiagramXmlSerializer viewDiagramXmlSerializer;
    private string containerElementName;
    private SimpleEntityDefinitionProperty containerProperty;
    private IViewElementDefinition containerViewElement;
    private bool isBeingDeserialized;
    private IModelDefinition ownerModelDefinition;
    #endregion

    #region Constructors
    /// <summary>
    /// A diagram of the view elements of a container of the owner model; the connection builder, removers and
    /// serializer come from the service factory.
    /// </summary>
    public ViewDiagramModel(IModelDefinition ownerModelDefinition, string containerElementName)
      : this(ownerModelDefinition,
        containerElementName,
        ServiceFactory.Current.Create<IDiagramConnectionBuilder>(),
        ServiceFactory.Current.Create<IDiagramConnectionRemover>(),
        ServiceFactory.Current.Create<IViewDiagramNodeRemover>(),
        ServiceFactory.Current.Create<IViewDiagramXmlSerializer>())
    {
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref="ViewDiagramModel"/> class.
    /// </summary>
    /// <param name="ownerModelDefinition">
    ///   Defines the model containing this diagram
    /// </param>
    /// <param name="containerElementName">
    ///   Identifies the element containing this diagram
    /// </param>
    /// <param name="connectionBuilder">
    ///   Specifies the connection builder to use.
    /// </param>
    /// <param name="connectionRemover">
    ///   Specifies the connection remover.
    /// </param>
    /// <param name="nodeRemover">
    ///   Specifies the node remover.
    /// </param>
    /// <param name="viewDiagramXmlSerializer">
    ///   Specifies the view diagram XML serializer.
    /// </param>
    private ViewDiagramModel(IModelDefinition ownerModelDefinition, 
      string containerElementName, 
      IDiagramConnectionBuilder connectionBuilder,
      IDiagramConnectionRemover connectionRemover,
      IViewDiagramNodeRemover nodeRemover, 
      IViewDiagramXmlSerializer viewDiagramXmlSerializer)
    {
      Guard.NullArgument(ownerModelDefinition, nameof(ownerModelDefinition));
      Guard.NullArgument(connectionBuilder, nameof(connectionBuilder));
      Guard.NullArgument(connectionRemover, nameof(connectionRemover));
      Guard.NullArgument(nodeRemover, nameof(nodeRemover));
      Guard.NullArgument(viewDiagramXmlSerializer, nameof(viewDiagramXmlSerializer));

      this.viewDiagramXmlSerializer = viewDiagramXmlSerializer;

      this.DefaultConnectionBuilder = connectionBuilder;
      this.ConnectionRemover = connectionRemover;
      this.NodeRemover = nodeRemover;
      this.ContainerElementName = containerElementName;
      this.OwnerModelDefinition = ownerModelDefinition;
    }
    #endregion

    #region Properties
    /// <summary>
    ///   Gets or sets the model containing this diagram.
    /// </summary>
    public IModelDefinition OwnerModelDefinition
    {
      get
      {
        return this.ownerModelDefinition;
      }

      private set
      {
        this.ownerModelDefinition = value;
      }
    }

    /// <summary>
    ///   Gets or sets the name of the container element.
    /// </summary>
    public string ContainerElementName
    {
      get
      {
        return this.containerElementName;
      }

      private set
      {
        this.containerElementName = value;
      }
    }

    /// <summary>
    ///   Gets or sets the view element containing this diagram.
    /// </summary>
    public IViewElementDefinition ContainerViewElement
    {
      get
      {
        // Resolved by name on first read and cached; a null lookup result is not cached, so it is
        // retried on every read until the name resolves.
        return this.containerViewElement ?? (this.containerViewElement = ViewElementDefinitionService.Current.FindByName(ContainerElementName));
      }
    }

    /// <summary>
    ///   Gets or sets the container property that holds the child element(s) of this diagram
    /// </summary>
    public SimpleEntityDefinitionProperty ContainerProperty
    {
      get
      {
        // Only the first root container property of the container element is used; it is cached
        // once found, and stays null (and is looked up again) if there is none.
        return this.containerProperty ?? (this.containerProperty = ViewElementDefinitionService.Current.FindRootViewElementContainerProperties(this.ContainerViewElement).FirstOrDefault());
      }
    }

    /// <summary>
    ///   Gets or sets a value indicating whether this diagram is being de-serialized.
    /// </summary>
    public bool IsBeingDeserialized
    {
      get
      {
        return this.isBeingDeserialized;
      }

      set
      {
        this.isBeingDeserialized = value;
      }
    }

    /// <summary>
    ///   Gets an enumerable collection of view diagram nodes in this diagram.
    /// </summary>
    public IEnumerable<ViewDiagramNode> ViewDiagramNodes
    {
      get
      {
        return this.Nodes.OfType<ViewDiagramNode>();
      }
    }

    /// <summary>
    ///   Gets an enumerable collection of root-level nodes in this diagram.
    /// </summary>
    public IEnumerable<ViewDiagramNode> RootLevelNodes
    {
      get
      {
        // Root nodes are those with no inbound connection, ordered top to bottom by their Y
        // position; the list is materialized so callers see a snapshot rather than a live query.
        return this.Nodes.OfType<ViewDiagramNode>().Where(node => !node.InboundConnectedNodes.Any()).OrderBy(node => node.Bounds.Y).ToList();
      }
    }
    #endregion

    #region Methods
    /// <summary>
    ///   Connects the specified nodes if they are not already connected.
    /// </summary>
    /// <param name="fromNode">
    ///   The source node
    /// </param>
    /// <param name="toNode">
    ///   The destination node
    /// </param>
    public void ConnectNodes(ViewDiagramNode fromNode, ViewDiagramNode toNode)
    {
      try
      {
        // add a connection
        this.Connections.Add(new ViewDiagramNodeConnection(fromNode.BottomConnectionPoint, toNode.LeftConnectionPoint));
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "connecting [{0}] to [{1}]", fromNode, toNode);
        throw;
      }
    }
    #endregion

    #region Methods implementing: ICompatibleViewElementContainerProvider
    /// <summary>
    /// Determines whether the specified node is a compatible child node.
    /// </summary>
    /// <param name="potentialChildNode">The potential child node.</param>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>
    ///   <c>true</c> if node is a compatible child node; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="Exception">Exception caught when determining whether ViewDiagramNode [{0}] is compatible with DiagramModel [{1}]</exception>
    public bool IsCompatibleChildNode(ViewDiagramNode potentialChildNode, MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      try
      {
        var viewElementProvider = potentialChildNode as IViewElementProvider;
        // Nodes that carry no view element are never compatible, so they are rejected without
        // consulting the compatibility service.
        return viewElementProvider != null && this.IsCompatibleChildViewElement(viewElementProvider.ViewElement, operatingContext);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "determining whether ViewDiagramNode [{0}] is compatible with DiagramModel [{1}]", potentialChildNode, this);
        throw;
      }
    }

    /// <summary>
    /// Determines whether the specified view element is a compatible child.
    /// </summary>
    /// <param name="potentialChildViewElement">The potential child view element.</param>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>
    ///   <c>true</c> if the view element is a compatible child; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="Exception">Exception caught when determining if [{0}] is compatible with [{1}]</exception>
    public bool IsCompatibleChildViewElement(IViewElementDefinition potentialChildViewElement, MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      try
      {
        // A null view element is rejected here before the compatibility service is asked.
        return potentialChildViewElement != null && ViewElementCompatibilityService.Current.IsViewElementCompatible(potentialChildViewElement, this.ContainerViewElement, this.ContainerProperty, operatingContext);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "determining if [{0}] is compatible with [{1}]", potentialChildViewElement, this);
        throw;
      }
    }

    /// <summary>
    /// Determines whether this instance supports compatible children.
    /// </summary>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>
    ///   <c>true</c> if this instance supports compatible children; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="Exception">Exception caught when checking whether [{0}] supports compatible view elements</exception>
    public bool SupportsCompatibleChildren(MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      try
      {
        return ViewElementCompatibilityService.Current.HasCompatibleViewElements(this.ContainerViewElement, this.ContainerProperty, operatingContext);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "checking whether [{0}] supports compatible view elements", this);
        throw;
      }
    }

    /// <summary>
    /// Finds the compatible view elements.
    /// </summary>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>
    /// Returns the view element definitions that are compatible with this diagram.
    /// </returns>
    /// <exception cref="Exception">Exception caught when finding compatible view elements for [{0}]</exception>
    public IEnumerable<IViewElementDefinition> FindCompatibleViewElements(MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      try
      {
        return ViewElementCompatibilityService.Current.FindCompatibleViewElements(this.ContainerViewElement, this.ContainerProperty, operatingContext);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "finding compatible view elements for [{0}]", this);
        throw;
      }
    }

    /// <summary>
    /// Applies the node compatibility. Removes it (and returns false) if it is incompatible with this diagram.
    /// </summary>
    /// <param name="currentNode">The current node.</param>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>True if this node is compatible with this diagram.</returns>
    public bool ApplyDiagramNodeCompatibility(ViewDiagramNode currentNode, MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      try
      {
        // only include nodes that support the view element type
        if (!this.IsCompatibleChildNode(currentNode, operatingContext))
        {
          // this node is not compatible with this model so remove it
          this.RemoveNode(currentNode);

          return false;
        }
        
        return true;
      }
      catch (Exception exception)
      { 
        ExceptionLogger.LogException(exception, "determining if [{0}] is compatible with [{1}]", currentNode, this);
        throw;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Calculates a hash describing the layout of the nodes in this diagram.
    /// </summary>
    /// <returns>The layout hash.</returns>
    public string CalculateLayoutHash()
    {
      try
      {
        // The hash is the plain concatenation of id, bounds, visibility and collapse state for
        // every node in collection order, so two layouts compare equal only when nodes appear in
        // the same order with identical values.
        return this.ViewDiagramNodes.Aggregate(string.Empty, (seed, node) => seed + node.Id + Convert.ToString(node.Bounds) + node.IsVisible + node.IsCollapsed);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "calculating the layout hash for [{0}]", this);
        throw;
      }
    }

    /// <summary>
    /// Deep clones this instance.
    /// </summary>
    /// <returns>A deep clone of this model.</returns>
    public ViewDiagramModel Clone()
    {
      try
      {
        // Cloning round-trips through XML, so the copy gets fresh node objects and is rebuilt the
        // same way as a loaded diagram, including list owner checks and property nodes.
        return this.viewDiagramXmlSerializer.DeserializeModel(this.viewDiagramXmlSerializer.SerializeModel(this), this.OwnerModelDefinition, this.ContainerElementName);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
        throw;
      }
    }

    /// <summary>
    /// Retrieves any view element definitions that are dependencies of the view elements found in this model.
    /// </summary>
    /// <returns>A list of view element definitions.</returns>
    public IEnumerable<IViewElementDefinition> RetrieveViewElementDependencies()
    {
      try
      {
        var viewElementDependencies = new HashSet<IViewElementDefinition>();
        var diagramViewElements = this.ViewDiagramNodes.OfType<ViewElementDiagramNode>();
        foreach (var element in diagramViewElements)
        {
          var viewElement = element.ViewElement;
          // Each element's dependencies are fetched once; a repeat of the same element, or one
          // already added as another element's dependency, is skipped.
          if (!viewElementDependencies.Contains(viewElement))
          {
            viewElementDependencies.Add(viewElement);
            var dependencies = ViewElementDefinitionService.Current.RetrieveDependencies(viewElement);
            if (dependencies != null && dependencies.IsNotEmpty())
            {
              viewElementDependencies.AddRange(dependencies);
            }
          }
        }

        var diagramElementPacks = this.ViewDiagramNodes.OfType<ViewElementPackDiagramNode>();
        foreach (var pack in diagramElementPacks)
        {
          var elementPackDefinition = pack.ElementPackDefinition;
          if (elementPackDefinition != null)
          {
            // A pack contributes the element-pack definition itself plus everything its own
            // diagram depends on, gathered recursively.
            viewElementDependencies.Add(ViewElementDefinitionService.Current.ElementPackViewElementDefinition);
            // Recursion follows nested packs with no visited set, so a pack that contains itself,
            // directly or indirectly, would recurse without end.
            viewElementDependencies.AddRange(elementPackDefinition.ViewDiagramModel.RetrieveViewElementDependencies());
          }
        }
        
        return viewElementDependencies;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving view element dependencies");
        throw;
      }
    }

    /// <summary>
    /// Retrieves the field value providers found in this model (and, optionally, in the element packs it contains).
    /// </summary>
    /// <param name="includeElementPackContents">Whether to include the contents of element packs.</param>
    /// <returns>A list of field value providers.</returns>
    public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
    {
      try
      {
        var viewElementFieldValueProviders = new List<IViewElementFieldValueProvider>();
        // Every node that provides field values is taken, not only view element nodes; the list
        // may hold duplicates when the same pack appears twice.
        viewElementFieldValueProviders.AddRange(this.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>());

        if (includeElementPackContents)
        {
          var diagramElementPacks = this.ViewDiagramNodes.OfType<ViewElementPackDiagramNode>();
          foreach (var pack in diagramElementPacks)
          {
            var elementPackDefinition = pack.ElementPackDefinition;
            if (elementPackDefinition != null)
            {
              viewElementFieldValueProviders.AddRange(elementPackDefinition.ViewDiagramModel.RetrieveFieldValueProviders(true));
            }
          }
        }

        return viewElementFieldValueProviders;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving field value providers");
        throw;
      }
    }

    /// <summary>
    /// Removes the node from the diagram. Will remove the node and its connections from the diagram. Any node that is nested inside the node will also be removed.
    /// </summary>
    /// <param name="nodeToRemove">The node to remove.</param>
    public void RemoveNode(ViewDiagramNode nodeToRemove)
    {
      try
      {
        // Nested nodes are passed before the node itself, so children are removed ahead of their
        // parent along with their connections.
        this.NodeRemover.RemoveNodes(this, new List<IDiagramNode>(nodeToRemove.NestedNodes.Concat(new[] { nodeToRemove }).OfType<IDiagramNode>().ToList()));
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "removing node [{0}]", nodeToRemove);
        throw;
      }
    }

    /// <summary>
    /// Retrieves the view element pack dependencies from this diagram.
    /// </summary>
    /// <returns>A list of element pack dependencies in this diagram.</returns>
    public HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
    {
      try
      {
        var viewElementPackDependencies = new HashSet<IViewElementPackDefinition>();

        var diagramElementPacks = this.ViewDiagramNodes.OfType<ViewElementPackDiagramNode>();
        foreach (var elementPack in diagramElementPacks)
        {
          var elementPackDefinition = elementPack.ElementPackDefinition;
          if (elementPackDefinition != null)
          {
            viewElementPackDependencies.Add(elementPackDefinition);
            // The set removes duplicates when one pack is reached along several paths, but the
            // recursion itself still walks each path.
            viewElementPackDependencies.AddRange(elementPackDefinition.ViewDiagramModel.RetrieveViewElementPackDependencies());
          }
        }

        return viewElementPackDependencies;
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving view element pack dependencies");
        throw;
      }
    }
    #endregion
  }
}
