namespace MiriRa.Refactoring
{
    using System;

    using Renravel.Common;
    using Renravel.Common.Collection;
    using Renravel.Common.Extension;
    using Renravel.Common.Utility;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;

    /// <summary>
    /// Defines the <see cref="QueryServiceUsageProcessNodeVisitor" />
    /// </summary>
    public class QueryServiceUsageProcessNodeVisitor : IUsageFinderProcessNodeVisitor
    {
        /// <summary>
        /// Shared across every node visited, so one visitor instance gathers the usages of a whole
        /// process; duplicates depend on the usage type's equality.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> foundUsages;

        /// <summary>
        /// The usageSearchCriterion
        /// </summary>
        private readonly QueryServiceUsageSearchCriterion usageSearchCriterion;

        /// <summary>
        /// Gets the FoundUsages
        /// </summary>
        public OrderedHashSet<IFoundUsage> FoundUsages => foundUsages;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceUsageProcessNodeVisitor"/> class.
        /// </summary>
        /// <param name="queryServiceUsageSearchCriterion">The QueryService usage search criterion<see cref="QueryServiceUsageSearchCriterion"/></param>
        public QueryServiceUsageProcessNodeVisitor(QueryServiceUsageSearchCriterion queryServiceUsageSearchCriterion)
        {
            // The criterion is not null-checked here; a null one fails only when the first node
            // with a type definition is visited.
            usageSearchCriterion = queryServiceUsageSearchCriterion;
            foundUsages = new OrderedHashSet<IFoundUsage>();
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="assignNode">The assignNode<see cref="AssignNode"/></param>
        public void Visit(AssignNode assignNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="createNode">The createNode<see cref="CreateNode"/></param>
        public void Visit(CreateNode createNode)
        {
            try
            {
                // EffectiveDataType is passed even when null; VisitTypeDefinition ignores null, so
                // a create node with no type adds nothing.
                VisitTypeDefinition(createNode.EffectiveDataType, createNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", createNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="createUiParametersNode">The createUiParametersNode<see cref="CreateUiParametersNode"/></param>
        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="customIlNode">The customIlNode<see cref="CustomIlNode"/></param>
        public void Visit(CustomIlNode customIlNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="dataLookupNode">The dataLookupNode<see cref="DataLookupNode"/></param>
        public void Visit(DataLookupNode dataLookupNode)
        {
            try
            {
                var typeDefinition = dataLookupNode.SourceTypeDefinition;

                if (typeDefinition != null)
                {
                    VisitTypeDefinition(typeDefinition, dataLookupNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", dataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="decisionNode">The decisionNode<see cref="DecisionNode"/></param>
        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                // A null BooleanExpression is tolerated because VisitBooleanExpression checks it.
                VisitBooleanExpression(decisionNode.BooleanExpression, decisionNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", decisionNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="endNode">The endNode<see cref="EndNode"/></param>
        public void Visit(EndNode endNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="evaluationNode">The evaluationNode<see cref="EvaluationNode"/></param>
        public void Visit(EvaluationNode evaluationNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="executeProcessNode">The executeProcessNode<see cref="ExecuteProcessNode"/></param>
        public void Visit(ExecuteProcessNode executeProcessNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="listLookupNode">The listLookupNode<see cref="ListLookupNode"/></param>
        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                var typeDefinition = listLookupNode.LookupMemberProviderTypeDefinition;

                if (typeDefinition != null)
                {
                    VisitTypeDefinition(typeDefinition, listLookupNode);
                }

                // Lookup criteria are checked after the provider type, so a node that matches both
                // ways is reported first for its provider type.
                if (listLookupNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var criterion in listLookupNode.CriteriaCollection)
                    {
                        VisitBooleanExpression(criterion, listLookupNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", listLookupNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="listManagementNode">The listManagementNode<see cref="ListManagementNode"/></param>
        public void Visit(ListManagementNode listManagementNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="raiseErrorsNode">The raiseErrorsNode<see cref="RaiseErrorsNode"/></param>
        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="repeatNode">The repeatNode<see cref="RepeatNode"/></param>
        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // The null check is also made inside VisitBooleanExpression; the outer one only
                // avoids the call.
                if (repeatNode.WhileCondition != null)
                {
                    VisitBooleanExpression(repeatNode.WhileCondition, repeatNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", repeatNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="runEventNode">The runEventNode<see cref="RunEventNode"/></param>
        public void Visit(RunEventNode runEventNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="runAsynchronousEventNode">The runAsynchronousEventNode<see cref="RunAsynchronousEventNode"/></param>
        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="runWebServiceNode">The runWebServiceNode<see cref="RunWebServiceNode"/></param>
        public void Visit(RunWebServiceNode runWebServiceNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="runExternalProcessNode">The runExternalProcessNode<see cref="RunExternalProcessNode"/></param>
        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="scheduleEventNode">The scheduleEventNode<see cref="ScheduleEventNode"/></param>
        public void Visit(ScheduleEventNode scheduleEventNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="startNode">The startNode<see cref="StartNode"/></param>
        public void Visit(StartNode startNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="testConditionNode">The testConditionNode<see cref="TestConditionNode"/></param>
        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                // Each expression is checked on its own, so several matching expressions in one
                // node each try to add a usage for the same node.
                if (testConditionNode.BooleanExpressions.IsNotEmpty())
                {
                    foreach (var criterion in testConditionNode.BooleanExpressions)
                    {
                        VisitBooleanExpression(criterion, testConditionNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", testConditionNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="testDecisionNode">The testDecisionNode<see cref="TestDecisionNode"/></param>
        public void Visit(TestDecisionNode testDecisionNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="validationNode">The validationNode<see cref="ValidationNode"/></param>
        public void Visit(ValidationNode validationNode)
        {
            try
            {
                if (validationNode.Validations.IsNotEmpty())
                {
                    foreach (var validation in validationNode.Validations)
                    {
                        // Only the conditions of each validation are searched; a validation with
                        // no conditions adds nothing.
                        if (validation.Conditions.IsNotEmpty())
                        {
                            foreach (var criterion in validation.Conditions)
                            {
                                VisitBooleanExpression(criterion, validationNode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", validationNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="reverseNode">The reverseNode<see cref="ReverseNode"/></param>
        public void Visit(ReverseNode reverseNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="eventDataLookupNode">The eventDataLookupNode<see cref="EventDataLookupNode"/></param>
        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="pageInstructionNode">The pageInstructionNode<see cref="PageInstructionNode"/></param>
        public void Visit(PageInstructionNode pageInstructionNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="uiActionNode">The uiActionNode<see cref="UiActionNode"/></param>
        public void Visit(UiActionNode uiActionNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="selectOptionsNode">The selectOptionsNode<see cref="SelectOptionsNode"/></param>
        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                if (selectOptionsNode.SourceTypeDefinition != null)
                {
                    VisitTypeDefinition(selectOptionsNode.SourceTypeDefinition, selectOptionsNode);
                }

                if (selectOptionsNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var criterion in selectOptionsNode.CriteriaCollection)
                    {
                        VisitBooleanExpression(criterion, selectOptionsNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", selectOptionsNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="retrieveEventParametersNode">The retrieveEventParametersNode<see cref="RetrieveEventParametersNode"/></param>
        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="saveNode">The saveNode<see cref="SaveNode"/></param>
        public void Visit(SaveNode saveNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="commentNode">The commentNode<see cref="CommentNode"/></param>
        public void Visit(CommentNode commentNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="createFromNode">The createFromNode<see cref="CreateFromNode"/></param>
        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                var typeDefinition = createFromNode.CreateAsType;

                if (typeDefinition != null)
                {
                    VisitTypeDefinition(typeDefinition, createFromNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", createFromNode);
                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="deleteNode">The deleteNode<see cref="DeleteNode"/></param>
        public void Visit(DeleteNode deleteNode)
        {
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="eventLookupNode">The eventLookupNode<see cref="EventLookupNode"/></param>
        public void Visit(EventLookupNode eventLookupNode)
        {
            try
            {
                var typeDefinition = eventLookupNode.SourceTypeDefinition;

                if (typeDefinition != null)
                {
                    VisitTypeDefinition(typeDefinition, eventLookupNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", eventLookupNode);
                throw;
            }
        }

        /// <summary>
        /// The VisitBooleanExpression
        /// </summary>
        /// <param name="booleanExpression">The booleanExpression<see cref="BooleanExpression"/></param>
        /// <param name="processNode">The processNode<see cref="IProcessNode"/></param>
        private void VisitBooleanExpression(BooleanExpression booleanExpression, IProcessNode processNode)
        {
            // Only the type named in a type check is compared; the rest of the boolean expression
            // is not searched.
            if (booleanExpression != null && booleanExpression.TypeCheckTypeDefinition != null)
            {
                VisitTypeDefinition(booleanExpression.TypeCheckTypeDefinition, processNode);
            }
        }

        /// <summary>
        /// The VisitTypeDefinition
        /// </summary>
        /// <param name="typeDefinition">The typeDefinition<see cref="ITypeDefinition"/></param>
        /// <param name="processNode">The processNode<see cref="IProcessNode"/></param>
        private void VisitTypeDefinition(ITypeDefinition typeDefinition, IProcessNode processNode)
        {
            if (typeDefinition != null
                && usageSearchCriterion.IsMatch(typeDefinition
                                                , out UsageType usageType
                                                , out var matchingQueryServiceDefinition))
            {
                // The location is the process node as a whole, so matches from different parts of
                // one node differ only if their usage type or definition differs.
                foundUsages.Add(new QueryServiceUsage(matchingQueryServiceDefinition
                                                      , new ProcessNodeUsageLocation(processNode)
                                                      , usageType));
            }
        }
    }
}
