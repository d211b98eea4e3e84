/*
 * A diagram node that stands for an external process definition in the explorer hierarchy. Setting
 * the definition also raises change notifications for CurrentModelDefinition and CallingProcesses.
 * ConnectedNodes gathers the neighbouring nodes from both connection points. CallingProcesses runs
 * a usage search on first read and caches its result.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Refactoring;
using Renravel.UI.View.ProcessExplorer;
using Mindscape.WpfDiagramming;

namespace Renravel.UI.View.ExternalProcessExplorer;

public class ExternalProcessHierarchicalNode : CallableModelHierarchicalNode
{
    #region Private Fields
    private IList<IProcessDefinition> externalProcessUsages;
    private IExternalProcessDefinition externalProcessDefinition;
    #endregion

    #region Properties

    public override IModelDefinition CurrentModelDefinition => ExternalProcessDefinition;
        
    public IExternalProcessDefinition ExternalProcessDefinition
    {
        get => externalProcessDefinition;
        private set
        {
            if(Equals(externalProcessDefinition, value)) return;

            externalProcessDefinition = value;
                
            OnPropertyChanged(nameof(CurrentModelDefinition));
            // CallingProcesses is derived from the definition, so bound listeners are told to read
            // it again.
            OnPropertyChanged(nameof(CallingProcesses));

            OnPropertyChanged(nameof(ExternalProcessDefinition));
        }
    }

    public override List<CallableModelHierarchicalNode> ConnectedNodes
    {
        get
        {
            List<CallableModelHierarchicalNode> callableModelHierarchicalNodes = new List<CallableModelHierarchicalNode>();

            // Outgoing connections add their target node and incoming connections add their source
            // node. The 'as' cast adds null for any connectable that is not a callable-model node.
            callableModelHierarchicalNodes.AddRange(RightConnectionPoint.Connections.Select(connection => connection.ToConnectionPoint.Connectable as CallableModelHierarchicalNode));
            callableModelHierarchicalNodes.AddRange(LeftConnectionPoint.Connections.Select(connection => connection.FromConnectionPoint.Connectable as CallableModelHierarchicalNode));

            return callableModelHierarchicalNodes;
        }
    }

    public IEnumerable<IProcessDefinition> CallingProcesses
    {
        get
        {
            // The check is against null, so an empty result is cached too, and the search runs at
            // most once per node.
            if (externalProcessUsages != null) return externalProcessUsages;
                
            var dataTemplateUsages = UsageFinderService.Current.FindExternalProcessUsages(new ExternalProcessUsageSearchCriterion(ExternalProcessDefinition), new List<IModelDefinition>(), GlobalContext.Current, null);

            // Keeps only usages of type ExternalProcessUsage whose location model is a process
            // definition. Other kinds of model are dropped by OfType.
            externalProcessUsages = dataTemplateUsages.Where(usage => usage.UsageType == UsageType.ExternalProcessUsage).Select( usage => usage.UsageLocation.ModelDefinition).OfType<IProcessDefinition>().ToList();

            return externalProcessUsages;
        }
    }
    #endregion

    #region Constructors

    public ExternalProcessHierarchicalNode(IExternalProcessDefinition externalProcessDefinition)
    {
        ExternalProcessDefinition = externalProcessDefinition;
    }
    #endregion
}
