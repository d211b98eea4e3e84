namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using System;
    using System.Runtime.CompilerServices;
    using Common;
    using Renravel.Common.Collection;
    using Entity;
    using Expression;
    using Process;
    using TypeDefinition;

    /// <summary>
    /// Visit process nodes.
    /// </summary>
    public class EntityUsageProcessNodeVisitor : IUsageFinderProcessNodeVisitor
    {
        /// <summary>
        /// Every node type is compared against this one criterion, so what counts as a usage is
        /// decided there and not in this class.
        /// </summary>
        private readonly EntityUsageSearchCriterion entityUsageSearchCriterion;
        /// <summary>
        /// Returned directly by FoundUsages, so callers see this live set and any change they make
        /// to it changes the results.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> foundUsages;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityUsageProcessNodeVisitor"/> class.
        /// </summary>
        /// <param name="entityUsageSearchCriterion">The entity usage search criterion.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityUsageProcessNodeVisitor(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            this.entityUsageSearchCriterion = entityUsageSearchCriterion;
            this.foundUsages = new OrderedHashSet<IFoundUsage>();
        }

        /// <summary>
        /// Gets the found usages.
        /// </summary>
        /// <value>The found usages.</value>
        public OrderedHashSet<IFoundUsage> FoundUsages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.foundUsages; }
        }

        /// <summary>
        /// Visits the assign node.
        /// </summary>
        /// <param name="assignNode">The assign node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(AssignNode assignNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the create node.
        /// </summary>
        /// <param name="createNode">The create node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CreateNode createNode)
        {
            try
            {
                // The effective data type is passed with no null check here. ProcessModel ignores
                // null, so a create node with no type adds nothing.
                this.ProcessModel(createNode.EffectiveDataType, createNode);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", createNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the create UI parameters node.
        /// </summary>
        /// <param name="createUiParametersNode">The create user interface parameters node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the custom il node.
        /// </summary>
        /// <param name="customIlNode">The custom il node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CustomIlNode customIlNode)
        {
            try
            {
                // The emptiness check runs first so a node with no referenced definitions does no
                // work and adds no usages.
                if (customIlNode.ReferencedModelDefinitions.IsNotEmpty())
                {
                    foreach (var referencedDefinition in customIlNode.ReferencedModelDefinitions)
                    {
                        // Each referenced definition gives its own usage, and all of them point to
                        // the same custom IL node.
                        this.ProcessModel(referencedDefinition.EntityDefinition, customIlNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", customIlNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the data lookup node.
        /// </summary>
        /// <param name="dataLookupNode">The data lookup node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(DataLookupNode dataLookupNode)
        {
            try
            {
                // Only the source type is searched in this node. It has no criteria collection to
                // walk.
                if (dataLookupNode.SourceTypeDefinition != null)
                {
                    this.ProcessModel(dataLookupNode.SourceTypeDefinition, dataLookupNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", dataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the decision node.
        /// </summary>
        /// <param name="decisionNode">The decision node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                // A decision node is checked only for the type used in its boolean expression's
                // type check. Other parts of the expression are not searched here.
                this.ProcessBooleanExpression(decisionNode.BooleanExpression, decisionNode);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", decisionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the end node.
        /// </summary>
        /// <param name="endNode">The end node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EndNode endNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the evaluation node.
        /// </summary>
        /// <param name="evaluationNode">The evaluation node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EvaluationNode evaluationNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the execute process node.
        /// </summary>
        /// <param name="executeProcessNode">The execute process node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                // Only a model definition that is an entity is searched. Any other kind of model
                // definition is skipped without being recorded.
                IEntityDefinition entity = executeProcessNode.ModelDefinition as IEntityDefinition;
                if (entity != null)
                {
                    this.ProcessModel(entity, executeProcessNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", executeProcessNode);
                throw;
            }
        }

        /// <summary>
        /// Visits a ListLookupNode.
        /// </summary>
        /// <param name="listLookupNode">The list lookup node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                // The lookup provider type and every criterion are checked separately, so one list
                // lookup node can give several usages.
                ITypeDefinition typeDefinition = listLookupNode.LookupMemberProviderTypeDefinition;
                if (typeDefinition != null)
                {
                    this.ProcessModel(typeDefinition, listLookupNode);
                }

                if (listLookupNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var booleanExpression in listLookupNode.CriteriaCollection)
                    {
                        this.ProcessBooleanExpression(booleanExpression, listLookupNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", listLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the list management node.
        /// </summary>
        /// <param name="listManagementNode">The list management node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ListManagementNode listManagementNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the raise errors node.
        /// </summary>
        /// <param name="raiseErrorsNode">The raise errors node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            // Nothing to check here
        }

        /// <summary>
        /// Visits the repeat node.
        /// </summary>
        /// <param name="repeatNode">The repeat node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // A repeat node without a while condition adds nothing.
                if (repeatNode.WhileCondition != null)
                {
                    this.ProcessBooleanExpression(repeatNode.WhileCondition, repeatNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", repeatNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the event node.
        /// </summary>
        /// <param name="runEventNode">The run event node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RunEventNode runEventNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the event node.
        /// </summary>
        /// <param name="runAsynchronousEventNode">The run event node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the run web service node.
        /// </summary>
        /// <param name="runWebServiceNode">The run web service node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the run external process node.
        /// </summary>
        /// <param name="runExternalProcessNode">The run external process node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the CallScheduledEvent node.
        /// </summary>
        /// <param name="scheduleEventNode">The schedule event node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the start node.
        /// </summary>
        /// <param name="startNode">The start node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(StartNode startNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the test condition node.
        /// </summary>
        /// <param name="testConditionNode">The test condition node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                // Every boolean expression is checked, and all the usages found point to the same
                // test condition node.
                if (testConditionNode.BooleanExpressions.IsNotEmpty())
                {
                    foreach (var booleanExpression in testConditionNode.BooleanExpressions)
                    {
                        this.ProcessBooleanExpression(booleanExpression, testConditionNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", testConditionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the test decision node.
        /// </summary>
        /// <param name="testDecisionNode">The test decision node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(TestDecisionNode testDecisionNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the validation node.
        /// </summary>
        /// <param name="validationNode">The validation node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ValidationNode validationNode)
        {
            try
            {
                // Validations and their conditions can both be empty. Each level is guarded so
                // empty collections simply add no usages.
                if (validationNode.Validations.IsNotEmpty())
                {
                    foreach (var processValidation in validationNode.Validations)
                    {
                        if (processValidation.Conditions.IsNotEmpty())
                        {
                            foreach (var booleanExpression in processValidation.Conditions)
                            {
                                this.ProcessBooleanExpression(booleanExpression, validationNode);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", validationNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the reverse node.
        /// </summary>
        /// <param name="reverseNode">The reverse node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(ReverseNode reverseNode)
        {
            try
            {
                // Excluded entities count as usages, so an entity that is only excluded in a
                // reverse node still shows up in the results.
                if (reverseNode.ExcludedEntities.IsNotEmpty())
                {
                    foreach (var entityDefinition in reverseNode.ExcludedEntities)
                    {
                        this.ProcessModel(entityDefinition, reverseNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", reverseNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the event data lookup node.
        /// </summary>
        /// <param name="eventDataLookupNode">The event data lookup node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            try
            {
                // Works like the list lookup: the source type and then each criterion, all
                // recorded against this node.
                if (eventDataLookupNode.SourceTypeDefinition != null)
                {
                    this.ProcessModel(eventDataLookupNode.SourceTypeDefinition, eventDataLookupNode);
                }

                if (eventDataLookupNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var booleanExpression in eventDataLookupNode.CriteriaCollection)
                    {
                        this.ProcessBooleanExpression(booleanExpression, eventDataLookupNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", eventDataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the page instruction node.
        /// </summary>
        /// <param name="pageInstructionNode">The page instruction node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(PageInstructionNode pageInstructionNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the UI action node.
        /// </summary>
        /// <param name="uiActionNode">The UI action node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(UiActionNode uiActionNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the select options node.
        /// </summary>
        /// <param name="selectOptionsNode">The selection options node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                // Follows the same source-then-criteria order as the other lookup nodes, so
                // results for one node stay in that order.
                if (selectOptionsNode.SourceTypeDefinition != null)
                {
                    this.ProcessModel(selectOptionsNode.SourceTypeDefinition, selectOptionsNode);
                }

                if (selectOptionsNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var booleanExpression in selectOptionsNode.CriteriaCollection)
                    {
                        this.ProcessBooleanExpression(booleanExpression, selectOptionsNode);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", selectOptionsNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the retrieve event parameters node.
        /// </summary>
        /// <param name="retrieveEventParametersNode">The retrieve event parameters node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
            try
            {
                // The entity-definition overload is used here, so the match is tested with the
                // process node location type.
                if (retrieveEventParametersNode.EntityDefinition != null)
                {
                    this.ProcessModel(retrieveEventParametersNode.EntityDefinition, retrieveEventParametersNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", retrieveEventParametersNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the save node.
        /// </summary>
        /// <param name="saveNode">The save node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(SaveNode saveNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the comment node.
        /// </summary>
        /// <param name="commentNode">The comment node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CommentNode commentNode)
        {
            // Nothing to check
        }

        /// <summary>
        /// Visits the create from node.
        /// </summary>
        /// <param name="createFromNode">The create from node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                // Only the target create-as type is searched in this node.
                if (createFromNode.CreateAsType != null)
                {
                    this.ProcessModel(createFromNode.CreateAsType, createFromNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", createFromNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the delete node.
        /// </summary>
        /// <param name="deleteNode">The delete node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(DeleteNode deleteNode)
        {
            // Nothing to check here
        }

        /// <summary>
        /// Visits the event lookup node.
        /// </summary>
        /// <param name="eventLookupNode">The event lookup node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Visit(EventLookupNode eventLookupNode)
        {
            try
            {
                if (eventLookupNode.SourceTypeDefinition != null)
                {
                    this.ProcessModel(eventLookupNode.SourceTypeDefinition, eventLookupNode);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages in node [{0}]", eventLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Finds this boolean expression in this node.
        /// </summary>
        /// <param name="booleanExpression">The boolean expression.</param>
        /// <param name="node">The node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessBooleanExpression(BooleanExpression booleanExpression, IProcessNode node)
        {
            // A boolean expression counts only through the type named in its type check. A missing
            // expression or one without a type check adds nothing.
            if (booleanExpression != null && booleanExpression.TypeCheckTypeDefinition != null)
            {
                this.ProcessModel(booleanExpression.TypeCheckTypeDefinition, node);
            }
        }

        /// <summary>
        /// Processes the type definition.
        /// </summary>
        /// <param name="typeDefinition">The type definition.</param>
        /// <param name="node">The node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessModel(ITypeDefinition typeDefinition, IProcessNode node)
        {
            UsageType usageType;
            IEntityDefinition entityDefinition;
            // Type definitions go through the type-based match, which gives back both the usage
            // type and the entity to record. The entity reported can therefore differ from the
            // type passed in.
            if (typeDefinition != null && this.entityUsageSearchCriterion.IsMatch(typeDefinition, out usageType, out entityDefinition))
            {
                // A new location is built for each hit, so two usages found in one node are
                // separate records. Whether the set treats them as duplicates depends on how
                // EntityUsage compares.
                this.foundUsages.Add(new EntityUsage(entityDefinition, new ProcessNodeUsageLocation(node), usageType));
            }
        }

        /// <summary>
        /// Processes the model.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="node">The node.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessModel(IEntityDefinition entityDefinition, IProcessNode node)
        {
            UsageType usageType;
            // Entity definitions are matched with the process node location type, while type
            // definitions are matched without a location type. Which overload a node calls can
            // therefore change whether it matches.
            if (entityDefinition != null &&
                this.entityUsageSearchCriterion.IsMatch(entityDefinition, UsageLocationType.ProcessNode, out usageType))
            {
                this.foundUsages.Add(new EntityUsage(entityDefinition, new ProcessNodeUsageLocation(node), usageType));
            }
        }
    }
}
