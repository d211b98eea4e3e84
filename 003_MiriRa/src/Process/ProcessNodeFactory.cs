using System;
using System.Runtime.CompilerServices;

using Renravel.Common;

using Microsoft.Practices.ServiceLocation;

namespace MiriRa.Process
{
    /// <summary>
    /// Builds process nodes through the service locator so each node receives the diagram context
    /// it belongs to. Failures are logged with the node type name and rethrown, so callers still
    /// see the original exception.
    /// </summary>
    public class ProcessNodeFactory : IProcessNodeFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TNode CreateNode<TNode>(IProcessDiagramContext processDiagramContext) where TNode : IProcessNode
        {
            try
            {
                // Don't create simply with the UnityContainer.Resolve - we want to explicitely use RegisterInstance in the override for UnitTests
                return global::CommonServiceLocator.ServiceLocator.Current.ParameterizedResolve<TNode, IProcessDiagramContext>(processDiagramContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, String.Format("creating a process node [{0}]", typeof(TNode).Name));
                throw;
            }
        }

        /// <summary>
        /// Non-generic form for when the node type is only known at run time. The resolved object
        /// must derive from ProcessNodeBase, or the cast throws and is logged like any other
        /// resolve failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessNodeBase CreateNode(Type nodeType, IProcessDiagramContext processDiagramContext)
        {
            try
            {
                // Don't create simply with the UnityContainer.Resolve - we want to explicitely use RegisterInstance in the override for UnitTests
                object node = global::CommonServiceLocator.ServiceLocator.Current.ParameterizedResolve<IProcessDiagramContext>(nodeType, processDiagramContext);
                return (ProcessNodeBase) node;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a process node [{0}]", nodeType.Name);
                throw;
            }
        }
    }
}
