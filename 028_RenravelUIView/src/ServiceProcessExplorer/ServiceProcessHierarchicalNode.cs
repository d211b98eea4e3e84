/*
 * Holds one service process as a diagram node and finds, on demand, the processes that use it.
 * ConnectedNodes reads the node's links from its two connection points. CallingProcesses runs a
 * usage search once and keeps the result for the life of the node.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Refactoring;
using MiriRa.WebService;
using Renravel.UI.View.ProcessExplorer;

namespace Renravel.UI.View.ServiceProcessExplorer
{
    /// <summary>
    /// Root diagram node of the service process explorer: a service process and the processes that call it.
    /// </summary>
    public class ServiceProcessHierarchicalNode : CallableModelHierarchicalNode
    {
        /// <summary>
        /// Cache for CallingProcesses. It stays null until the first read, then holds the list
        /// found by that read.
        /// </summary>
        private IList<IProcessDefinition> serviceProcessUsages;

        public IServiceProcessDefinition ServiceProcessDefinition { get; }

        public override IModelDefinition CurrentModelDefinition => ServiceProcessDefinition;

        /// <summary>
        /// Right-side connections contribute their target node and left-side connections their
        /// source node. Any connectable that is not a CallableModelHierarchicalNode comes out as
        /// null through the `as` cast.
        /// </summary>
        public override List<CallableModelHierarchicalNode> ConnectedNodes =>
            RightConnectionPoint.Connections.Select(connection => connection.ToConnectionPoint.Connectable as CallableModelHierarchicalNode)
                .Concat(LeftConnectionPoint.Connections.Select(connection => connection.FromConnectionPoint.Connectable as CallableModelHierarchicalNode))
                .ToList();

        /// <summary>
        /// The search runs on first access only, with an empty model list, the global context and a
        /// null last argument. Only usages located in an IProcessDefinition are kept, so usages
        /// that sit in other model kinds drop out. Usages added after the first read are not picked
        /// up.
        /// </summary>
        public IEnumerable<IProcessDefinition> CallingProcesses =>
            serviceProcessUsages ?? (serviceProcessUsages = UsageFinderService.Current
                .FindServiceProcessUsages(new ServiceProcessUsageSearchCriterion(ServiceProcessDefinition), new List<IModelDefinition>(), GlobalContext.Current, null)
                .Select(usage => usage.UsageLocation.ModelDefinition).OfType<IProcessDefinition>().ToList());

        public ServiceProcessHierarchicalNode(IServiceProcessDefinition serviceProcessDefinition)
        {
            ServiceProcessDefinition = serviceProcessDefinition;
        }
    }
}
