/*
 * Base for diagram nodes that stand for a callable model element. Name, namespace and id are read
 * through to the model definition that a subclass supplies. Each node carries its neighbours in
 * the call graph, plus its direction relative to the root. The layout algorithm reads that
 * direction to decide which side a node goes on.
 */
using Renravel.UI.View.Diagramming;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessExplorer
{
  /// <summary>
  /// A diagram node that represents a callable model element. The <see cref="CurrentModelDefinition"/> will be used as 
  /// the actual model
  /// </summary>
  public abstract class CallableModelHierarchicalNode : HierarchicalNode
  {
    /// <summary>
    /// Defaults to the enum's default value until the layout owner sets Root, Ancestor or
    /// Descendant.
    /// </summary>
    private DirectionOfCall directionOfCall;

    public abstract IModelDefinition CurrentModelDefinition { get; }
    /// <summary>
    /// The layout filters this list by DirectionOfCall and recurses through it, so it describes the
    /// edges of the call graph.
    /// </summary>
    public abstract List<CallableModelHierarchicalNode> ConnectedNodes { get; }

    /// <summary>
    /// Virtual, so a subclass can change the displayed name. The view model also sorts nodes by
    /// this value.
    /// </summary>
    public virtual string ModelName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => CurrentModelDefinition.Name;
    }
    public NamespaceInfo ModelNamespace
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => CurrentModelDefinition.Namespace;
    }
    public Identifier ModelId
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => CurrentModelDefinition.Id;
    }
    public DirectionOfCall DirectionOfCall
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => directionOfCall;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Setting the same value again raises no PropertyChanged, so bindings are only refreshed
        // on real changes.
        if (directionOfCall == value)
        {
          return;
        }
        directionOfCall = value;
        OnPropertyChanged(nameof(DirectionOfCall));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected CallableModelHierarchicalNode()
    {
    }
  }
}
