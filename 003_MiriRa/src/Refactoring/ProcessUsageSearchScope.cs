/*
 * Narrows a usage search for a process whose owner is a view or a view element pack. In that case
 * only processes owned by some view or pack stay in scope, and only the view or pack whose Id
 * equals the owner's Id. Example: for a process owned by view V, a process owned by an entity is
 * excluded, and so is a different view W. Any other owner leaves everything in scope, and all
 * other model kinds fall back to the base rules.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    public class ProcessUsageSearchScope : UsageSearchScope
    {
        private readonly bool m_ProcessInViewOrIsViewElementPack;
        private readonly IProcessDefinition m_Process;

        public ProcessUsageSearchScope(IProcessDefinition processToFind)
        {
            m_Process = processToFind;
            m_ProcessInViewOrIsViewElementPack = m_Process.Owner.ModelType.HasAnyMatch(ModelType.View, ModelType.ViewElementPack);
        }

        protected override bool InScope(IProcessDefinition processDefinition)
        {
            return !m_ProcessInViewOrIsViewElementPack
                   ||
                   processDefinition.Owner.ModelType.HasAnyMatch(ModelType.View, ModelType.ViewElementPack);
        }

        protected override bool InScope(IViewDefinition viewDefinition)
        {
            return !m_ProcessInViewOrIsViewElementPack || viewDefinition.Id == m_Process.Owner.Id;
        }

        protected override bool InScope(IViewElementPackDefinition viewElementPackDefinition)
        {
            return !m_ProcessInViewOrIsViewElementPack || viewElementPackDefinition.Id == m_Process.Owner.Id;
        }
    }
}
