/*
 * Walks the nodes of a process and collects every place that refers to the external reference
 * being searched for. Each node type has its own Visit method, and most are empty because their
 * nodes carry nothing that can point at an external reference. The rest reduce their node to one
 * of three checks, each tested against the shared search criterion: an external process's
 * reference, a data transfer run by the node, or a type definition (given directly or through a
 * boolean expression's type check). Matches are appended to FoundUsages, which accumulates across
 * all visited nodes and is never cleared, so a fresh visitor is needed to start with an empty
 * collection.
 */
using System;
using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ExternalReferenceUsageProcessNodeVisitor : IUsageFinderProcessNodeVisitor
    {
        readonly ExternalReferenceUsageSearchCriterion _externalReferenceUsageSearchCriterion;
        /// <summary>
        /// This ordered set of results is filled by the private helpers in the order nodes are
        /// visited. It is created once and never cleared.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> _foundUsages;

        /// <summary>
        /// Exposes the live collection, not a copy, so reading it partway through a walk shows the
        /// usages found so far.
        /// </summary>
        public OrderedHashSet<IFoundUsage> FoundUsages
        {
            get { return _foundUsages; }
        }

        public ExternalReferenceUsageProcessNodeVisitor(ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion)
        {
            _externalReferenceUsageSearchCriterion = externalReferenceUsageSearchCriterion;
            // The criterion supplies the match tests. For data-transfer matches, it also supplies
            // the reference that is reported in the usage.
            _foundUsages = new OrderedHashSet<IFoundUsage>();
        }

        public void Visit(AssignNode assignNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(CreateNode createNode)
        {
            try
            {
                // A create node is checked only through its effective data type.
                // VisitTypeDefinition ignores a null type.
                VisitTypeDefinition(createNode.EffectiveDataType, createNode);
            }
            catch (Exception e)
            {
                // Every non-empty Visit logs the node that failed and rethrows, so one failing
                // node aborts the walk with its original exception.
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", createNode);
                throw;
            }
        }

        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(CustomIlNode customIlNode)
        {            
            // external references don't apply to this node type //
        }

        public void Visit(DataLookupNode dataLookupNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                // Only the decision's boolean expression is inspected, and only through its
                // type-check type (see VisitBooleanExpression).
                VisitBooleanExpression(decisionNode.BooleanExpression, decisionNode);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", decisionNode);
                throw;
            }
        }

        public void Visit(EndNode endNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(EvaluationNode evaluationNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                // Only executed processes that are data transfers are relevant. Any other model
                // definition makes the cast null, and the node is skipped.
                var dataTransferDefinition = executeProcessNode.ModelDefinition as IDataTransferDefinition;
                if (dataTransferDefinition != null)
                {
                    VisitDataTransfer(dataTransferDefinition, executeProcessNode);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", executeProcessNode);
                throw;
            }
        }

        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                // The lookup's member provider type and each criteria expression are checked
                // independently, so one list-lookup node can add more than one usage.
                var typeDefinition = listLookupNode.LookupMemberProviderTypeDefinition;
                if (typeDefinition != null)
                {
                    VisitTypeDefinition(typeDefinition, listLookupNode);
                }
                if (listLookupNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var criteria in listLookupNode.CriteriaCollection)
                    {
                        // Null criteria entries are ignored by VisitBooleanExpression.
                        VisitBooleanExpression(criteria, listLookupNode);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", listLookupNode);
                throw;
            }
        }

        public void Visit(ListManagementNode listManagementNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // A repeat node without a while condition contributes nothing.
                if (repeatNode.WhileCondition != null)
                {
                    VisitBooleanExpression(repeatNode.WhileCondition, repeatNode);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", repeatNode);
                throw;
            }
        }

        public void Visit(RunEventNode runEventNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            try
            {
                // The external process definition must be present here, but its ExternalReference
                // may be null; VisitExternalProcessDefinition handles that case.
                if (runExternalProcessNode.ExternalProcessDefinition != null)
                {
                    VisitExternalProcessDefinition(runExternalProcessNode.ExternalProcessDefinition.ExternalReference, runExternalProcessNode);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", runExternalProcessNode);
                throw;
            }
        }

        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(StartNode startNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                // Every expression on a test-condition node is checked, and each one can add a
                // usage at this node.
                if (testConditionNode.BooleanExpressions.IsNotEmpty())
                {
                    foreach (var expression in testConditionNode.BooleanExpressions)
                    {
                        VisitBooleanExpression(expression, testConditionNode);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", testConditionNode);
                throw;
            }
        }

        public void Visit(TestDecisionNode testDecisionNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(ValidationNode validationNode)
        {
            try
            {
                // Goes two levels deep: each validation, then each of its conditions. All matches
                // are recorded against the validation node itself, not against the individual
                // validation.
                if (validationNode.Validations.IsNotEmpty())
                {
                    foreach (var validation in validationNode.Validations)
                    {
                        if (validation.Conditions.IsNotEmpty())
                        {
                            foreach (var expression in validation.Conditions)
                            {
                                // For example, a node with two validations of three conditions
                                // each makes six VisitBooleanExpression calls.
                                VisitBooleanExpression(expression, validationNode);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", validationNode);
                throw;
            }
        }

        public void Visit(ReverseNode reverseNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(PageInstructionNode pageInstructionNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(UiActionNode uiActionNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                // Follows the same pattern as the list-lookup node: the source type first, then
                // every criteria expression.
                if (selectOptionsNode.SourceTypeDefinition != null)
                {
                    VisitTypeDefinition(selectOptionsNode.SourceTypeDefinition, selectOptionsNode);
                }
                if (selectOptionsNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var criteria in selectOptionsNode.CriteriaCollection)
                    {
                        VisitBooleanExpression(criteria, selectOptionsNode);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", selectOptionsNode);
                throw;
            }
        }

        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(SaveNode saveNode)
        {
            // external references don't apply to this node type //
        }

        public void Visit(CommentNode commentNode)
        {
            // external references don't apply to this node type //
        }
        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                // Only the target type of a create-from node is inspected, and a null target type
                // is skipped.
                if (createFromNode.CreateAsType != null)
                {
                    VisitTypeDefinition(createFromNode.CreateAsType, createFromNode);    
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding usages in node [{0}]", createFromNode);
                throw;
            }
        }

        public void Visit(DeleteNode deleteNode)
        {
            // external references don't apply to this node type //
        }
        
        public void Visit(EventLookupNode eventLookupNode)
        {
            // external references don't apply to this node type //
        }

        /// <summary>
        /// Used only for run-external-process nodes. This is the only helper that records the
        /// definition actually found on the node rather than the criterion's target.
        /// </summary>
        private void VisitExternalProcessDefinition(IExternalReferenceDefinition externalReferenceDefinition, IProcessNode processNode)
        {
            UsageType usageType;
            if (externalReferenceDefinition != null && _externalReferenceUsageSearchCriterion.IsMatch(externalReferenceDefinition, UsageLocationType.ProcessNode, out usageType))
            {
                // Each match creates a new usage object whose location wraps the visited node,
                // with the usage type taken from IsMatch.
                _foundUsages.Add(new ExternalReferenceUsage(externalReferenceDefinition, new ProcessNodeUsageLocation(processNode), usageType));
            }
        }

        private void VisitDataTransfer(IDataTransferDefinition dataTransferDefinition, IProcessNode processNode)
        {
            UsageType usageType;
            // The criterion's data-transfer check returns no definition, so the usage records
            // ExternalReferenceToFind as the referenced item.
            if (dataTransferDefinition != null && _externalReferenceUsageSearchCriterion.IsDataTransferMatch(dataTransferDefinition, out usageType))
            {
                // For example, an ExecuteProcessNode running a data transfer that the criterion
                // matches adds one usage naming ExternalReferenceToFind at that node.
                _foundUsages.Add(new ExternalReferenceUsage(_externalReferenceUsageSearchCriterion.ExternalReferenceToFind, new ProcessNodeUsageLocation(processNode), usageType));
            }
        }

        private void VisitTypeDefinition(ITypeDefinition typeDefinition, IProcessNode processNode)
        {
            UsageType usageType;
            IDataTransferDefinition parentDataTransferDefinition;

            // The type is tested with the criterion's data-transfer check. As in
            // VisitDataTransfer, a match records ExternalReferenceToFind, located at the node.
            if (typeDefinition != null && _externalReferenceUsageSearchCriterion.IsDataTransferMatch(typeDefinition, out usageType, out parentDataTransferDefinition))
            {
                _foundUsages.Add(new ExternalReferenceUsage(_externalReferenceUsageSearchCriterion.ExternalReferenceToFind, new ProcessNodeUsageLocation(processNode), usageType));
            }
        }

        /// <summary>
        /// A boolean expression matters here only through its type-check type. Null expressions,
        /// and expressions without such a type, add nothing.
        /// </summary>
        private void VisitBooleanExpression(Expression.BooleanExpression booleanExpression, IProcessNode processNode)
        {
            if (booleanExpression != null)
            {
                if (booleanExpression.TypeCheckTypeDefinition != null)
                {
                    VisitTypeDefinition(booleanExpression.TypeCheckTypeDefinition, processNode);
                }
            }
        }
    }
}
