/*
 * Builds the nodes of a diagram of entity definitions, where each node can list the entities that
 * refer to it (inbound) and the entities it refers to (outbound). Nodes are made only through
 * Create, which checks a dictionary keyed by entity definition, so each definition gets one node
 * per dictionary. Every node keeps that dictionary and passes it on when it creates its
 * neighbours. Connection lists are built on the first read of their property and then cached. Each
 * neighbour is fetched or made through Create, which sets its IsList and IsRelationship flags from
 * the property that last linked to it.
 */
using System;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming.Foundation;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Renravel.UI.View.EntityEditor
{
  using Diagramming;
  using MiriRa;
  using MiriRa.Common;
  using MiriRa.Entity;

  public class EntityGraphNode : HierarchicalNode
  {
    private readonly IEntityDefinition entityDefinition;
    /// <summary>
    /// Registry shared by every node made from it, so reaching the same definition along different
    /// paths returns the same node object.
    /// </summary>
    private readonly Dictionary<IEntityDefinition, EntityGraphNode> entityGraphNodes;
    
    /// <summary>
    /// Stays null until the first read of InboundConnections; after that the built list is kept and
    /// returned.
    /// </summary>
    private IEnumerable<EntityGraphNode> inboundConnections;
    private IEnumerable<EntityGraphNode> outboundConnections;
    private bool isList;
    private bool isRelationship;
    private IOperatingContext operatingContext;
    private bool isCurrent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private EntityGraphNode(IEntityDefinition entityDefinition, Dictionary<IEntityDefinition, EntityGraphNode> entityGraphNodes, IOperatingContext operatingContext)
    {
      OperatingContext = operatingContext;
      this.entityDefinition = entityDefinition;
      this.entityGraphNodes = entityGraphNodes;
      // Every node starts at the origin with a 250 by 50 size.
      this.Bounds = new Rect(0, 0, 250, 50);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static EntityGraphNode Create(IEntityDefinition entityDefinition, Dictionary<IEntityDefinition, EntityGraphNode> entityGraphNodes, IOperatingContext operatingContext)
    {
      EntityGraphNode entityGraphNode;
      
      // On a hit, the operatingContext argument is ignored and the existing node keeps its own
      // context.
      if (!entityGraphNodes.TryGetValue(entityDefinition, out entityGraphNode))
      {
        entityGraphNode = new EntityGraphNode(entityDefinition, entityGraphNodes, operatingContext);

        entityGraphNodes[entityDefinition] = entityGraphNode;
      }

      return entityGraphNode;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static EntityGraphNode Create(IEntityDefinition entityDefinition, Dictionary<IEntityDefinition, EntityGraphNode> entityGraphNodes, IOperatingContext operatingContext, bool isList, bool isRelationship)
    {
      EntityGraphNode entityGraphNode;

      if (!entityGraphNodes.TryGetValue(entityDefinition, out entityGraphNode))
      {
        entityGraphNode = new EntityGraphNode(entityDefinition, entityGraphNodes, operatingContext);

        entityGraphNodes[entityDefinition] = entityGraphNode;
      }

      // These flags are set even when the node already existed, so the last call wins. For
      // example, if A links to B as a list and C later links to B as a single value, B ends with
      // IsList false.
      entityGraphNode.IsList = isList;
      entityGraphNode.IsRelationship = isRelationship;

      return entityGraphNode;
    }

    public bool IsList
    {
      get { return isList; }
      set
      {
        if (isList == value)
        {
          return;
        }
        isList = value;
        OnPropertyChanged("IsList");
      }
    }

    public bool IsRelationship
    {
      get { return isRelationship; }
      set
      {
        if (isRelationship == value)
        {
          return;
        }
        isRelationship = value;
        OnPropertyChanged("IsRelationship");
      }
    }

    public IOperatingContext OperatingContext
    {
      get { return operatingContext; }
      set
      {
        if (Equals(operatingContext, value))
        {
          return;
        }
        operatingContext = value;
        // Notices for both connection properties come first, so bindings read them again; the
        // getters return whatever list is already cached.
        OnPropertyChanged("OutboundConnections");
        OnPropertyChanged("InboundConnections");
        OnPropertyChanged("OperatingContext");
      }
    }
    public IEntityDefinition EntityDefinition
    {
      get { return this.entityDefinition; }
    }

    public IEnumerable<EntityGraphNode> OutboundConnections
    {
      get
      {
        if (this.outboundConnections == null)
        {
          this.PopulateOutboundConnections();
        }
        return this.outboundConnections;
      }
    }

    public IEnumerable<EntityGraphNode> InboundConnections
    {
      get
      {
        if (this.inboundConnections == null)
        {
          this.PopulateInboundConnections();
        }
        return this.inboundConnections;
      }
    }

    public bool IsCurrent
    {
      get { return isCurrent; }
      set
      {
        if (isCurrent == value)
        {
          return;
        }
        isCurrent = value;
        OnPropertyChanged("IsCurrent");
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PopulateInboundConnections()
    {
      this.inboundConnections = null;
      var inboundConnections = new List<EntityGraphNode>();

      // Gathers the simple properties, across all definitions in the operating context, whose data
      // type's inner type has this entity's Id. These are properties typed as this entity or as a
      // list of it.
      var entityGraphNodeProperties = EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext)
                                                              .Where(entityDefinition => entityDefinition.Properties.SimpleProperties.IsNotEmpty())
                                                              .SelectMany(entityDefinition => entityDefinition.Properties.SimpleProperties)
                                                              .Where(o => o.DataType.InnerTypeDefinition.Id == this.entityDefinition.Id)
                                                              .ToList<EntityDefinitionProperty>();

      // Adds the child-entity properties of any definition whose child entity is this one.
      entityGraphNodeProperties.AddRange(EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext)
                                                                .Where(entityDefinition => entityDefinition.Properties.ChildEntityProperties.IsNotEmpty())
                                                                .SelectMany(entityDefinition => entityDefinition.Properties.ChildEntityProperties)
                                                                .Where(o => o.ChildEntityDefinition.Id == this.entityDefinition.Id));

      foreach (EntityDefinitionProperty entityGraphNodeProperty in entityGraphNodeProperties)
      {
        bool list;
        bool relationship = false;

        // A simple property takes its list flag from its data type and is not a relationship. Any
        // other property is cast as a child-entity property and marked as a relationship.
        if (entityGraphNodeProperty is SimpleEntityDefinitionProperty)
        {
          list = ((SimpleEntityDefinitionProperty)entityGraphNodeProperty).DataType.IsList();
        }
        else
        {
          list = ((ChildEntityDefinitionProperty)entityGraphNodeProperty).IsList;
          relationship = true;
        }

        // The property's owner is the referring entity. It becomes the inbound neighbour, with
        // flags describing this particular link.
        inboundConnections.Add(Create((IEntityDefinition)entityGraphNodeProperty.Owner, entityGraphNodes, OperatingContext, list, relationship));
      }

      // Distinct collapses several links from the same owner, because Create returns one shared
      // node per definition. The result is sorted by entity name.
      this.inboundConnections = inboundConnections.Distinct()
                                    .OrderBy(entityGraphNode => entityGraphNode.EntityDefinition.Name)
                                    .ToList<EntityGraphNode>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PopulateOutboundConnections()
    {
      this.outboundConnections = null;
      var outboundConnections = new List<EntityGraphNode>();

      // Keeps simple properties whose type is not built in, plus list-typed ones even when built
      // in. Plain built-in values such as a lone number draw no edge.
      var entityDefinitionProperties = this.entityDefinition.Properties.SimpleProperties
                                                                .Where(property => !property.DataType.IsBuiltIn() || property.DataType.IsList())
                                                                .ToList<EntityDefinitionProperty>();
      
      entityDefinitionProperties.AddRange(this.entityDefinition.Properties.ChildEntityProperties);

      foreach (EntityDefinitionProperty entityDefinitionProperty in entityDefinitionProperties)
      {
        Identifier identifier;
        bool isList;
        bool isRelationship = false;

        if (entityDefinitionProperty is SimpleEntityDefinitionProperty)
        {
          identifier = ((SimpleEntityDefinitionProperty)entityDefinitionProperty).DataType.InnerTypeDefinition.Id;
          isList = ((SimpleEntityDefinitionProperty)entityDefinitionProperty).DataType.IsList();
        }
        else
        {
          identifier = ((ChildEntityDefinitionProperty)entityDefinitionProperty).ChildEntityDefinition.Id;
          isList = ((ChildEntityDefinitionProperty)entityDefinitionProperty).IsList;
          isRelationship = true;
        }

        // The target is looked up by Id across all definitions. A property whose target is not
        // found adds no neighbour.
        IEntityDefinition entityDefinition = EntityDefinitionService.Current.FindById(identifier);

        if (entityDefinition != null)
        {
          outboundConnections.Add(Create(entityDefinition, entityGraphNodes, OperatingContext, isList, isRelationship));
        }
      }

      // As with inbound, duplicate targets collapse to one node, and the list is sorted by name.
      this.outboundConnections = outboundConnections.Distinct()
                                       .OrderBy(g => g.EntityDefinition.Name)
                                       .ToList<EntityGraphNode>();
    }
  }
}
