/*
 * Collects the uses of one external reference inside a process definition by walking its process
 * diagram. FindUsages retrieves the process model and sends every node a fresh
 * ExternalReferenceUsageProcessNodeVisitor built on the shared criterion. It then returns what
 * that visitor gathered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class ProcessDefinitionExternalReferenceUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly ExternalReferenceUsageSearchCriterion _externalReferenceUsageSearchCriterion;

        [DebuggerNonUserCode]
        public ProcessDefinitionExternalReferenceUsageFinder(ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion)
        {
            _externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
        }

        [DebuggerNonUserCode]
        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");

                var processDiagramModel = modelDefinition.RetrieveProcessModel();
                // A new visitor per call keeps usages from earlier calls out of the result.
                var usageVisitor = new ExternalReferenceUsageProcessNodeVisitor(_externalReferenceUsageSearchCriterion);
                // The typed foreach casts each node to IProcessNode, throwing InvalidCastException
                // for any other element.
                foreach (IProcessNode node in processDiagramModel.Nodes)
                {
                    node.Accept(usageVisitor);
                }

                // ToList hands back the gathered usages in a new list.
                return usageVisitor.FoundUsages.ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding external reference usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
