using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Analysis
{
    /// <summary>
    /// A visitor which determines the model dependencies of a process.
    /// </summary>
    public class ProcessDependencyVisitor : IProcessNodeVisitor
    {
        // The bounded context being analyzed.
        private readonly IOperatingContext _operatingContext;

        /// <summary>
        /// Gets a collection of all entities a process depends on either by outright inclusion or data mining model parameter loads or
        /// adjustments
        /// </summary>
        public HashSet<IEntityDefinition> Dependencies { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDependencyVisitor" /> class.
        /// </summary>
        /// <param name="operatingContext">The bounded context being analyzed.</param>
        public ProcessDependencyVisitor(IOperatingContext operatingContext)
        {
            // The context is passed on to each expression visitor. It is what lets entity
            // variables be interpreted against the bounded context.
            _operatingContext = operatingContext;
            // The set only ever grows. Reusing one visitor across several processes accumulates
            // the dependencies of all of them.
            Dependencies = new HashSet<IEntityDefinition>();
        }

        #region IProcessNodeVisitor Members
        /// <summary>
        /// Visitor endpoint for <see cref="AssignNode"/>.
        /// </summary>
        /// <param name="assignNode">The visited node.</param>
        public void Visit(AssignNode assignNode)
        {
            // Every visitor endpoint follows the same pattern: it logs the failing node for
            // context, then rethrows so that the caller still sees the original exception.
            // Dependencies added before the failure stay in the set.
            try
            {
                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (assignNode.Assignments.IsNotEmpty())
                {
                    foreach (var assignment in assignNode.Assignments)
                    {
                        AddExpressionDepdendencies(assignment.Value);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", assignNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="CreateNode" />.
        /// </summary>
        /// <param name="createNode">The visited node.</param>
        public void Visit(CreateNode createNode)
        {
            try
            {
                // Add the internal model to the list if it is an entity
                ITypeDefinition internalModelAsTypeDef = createNode.InnerTypeDefinition;
                if (internalModelAsTypeDef != null && internalModelAsTypeDef.IsEntity())
                {
                    // IsEntity() guards the cast, so ModelDefinition is expected to be an
                    // IEntityDefinition whenever the inner type is an entity.
                    Dependencies.Add((IEntityDefinition)internalModelAsTypeDef.ModelDefinition);
                }

                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (createNode.Properties.IsNotEmpty())
                {
                    foreach (var property in createNode.Properties)
                    {
                        AddExpressionDepdendencies(property.Value);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", createNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="CreateUiParametersNode" />.
        /// </summary>
        /// <param name="createUiParametersNode">The visited node.</param>
        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            try
            {
                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                foreach (var parameter in createUiParametersNode.Parameters)
                {
                    AddExpressionDepdendencies(parameter.Value);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", createUiParametersNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="CustomIlNode" />.
        /// </summary>
        /// <param name="customIlNode">The visited node.</param>
        public void Visit(CustomIlNode customIlNode)
        {
            try
            {
                // Custom node doesn't have any explicit assignments but does have a list of possible model dependencies, add any entity
                // definitions
                if (customIlNode.ReferencedModelDefinitions.IsNotEmpty())
                {
                    foreach (var referencedModelDefinition in customIlNode.ReferencedModelDefinitions)
                    {
                        // Referenced model definitions that are not entities have a null
                        // EntityDefinition and are left out.
                        if (referencedModelDefinition.EntityDefinition != null)
                        {
                            Dependencies.Add(referencedModelDefinition.EntityDefinition);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", customIlNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="DataLookupNode" />.
        /// </summary>
        /// <param name="dataLookupNode">The visited node.</param>
        public void Visit(DataLookupNode dataLookupNode)
        {
            try
            {
                // Lookup the entity referenced.
                IncludeEntityInLookupDependencies(dataLookupNode);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", dataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="DecisionNode" />.
        /// </summary>
        /// <param name="decisionNode">The visited node.</param>
        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                // The conditional operator and constant fields should not have any entity definitions.
                AddExpressionDepdendencies(decisionNode.BooleanExpression.LeftHandSideExpression);
                if (decisionNode.BooleanExpression.RightHandSideExpression != null)
                {
                    AddExpressionDepdendencies(decisionNode.BooleanExpression.RightHandSideExpression);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", decisionNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="EndNode" />.
        /// </summary>
        /// <param name="endNode">The visited node.</param>
        public void Visit(EndNode endNode)
        {
            // no-op
        }

        /// <summary>
        /// Visitor endpoint for <see cref="EvaluationNode" />.
        /// </summary>
        /// <param name="evaluationNode">The visited node.</param>
        public void Visit(EvaluationNode evaluationNode)
        {
            try
            {
                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                AddExpressionDepdendencies(evaluationNode.EvaluationExpression);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", evaluationNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="ExecuteProcessNode" />.
        /// </summary>
        /// <param name="executeProcessNode">The visited node.</param>
        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                // Add the process definition to the list of model dependencies if it is an entity
                IEntityDefinition processDefAsEntityDef = executeProcessNode.ModelDefinition as IEntityDefinition;
                if (processDefAsEntityDef != null)
                {
                    Dependencies.Add(processDefAsEntityDef);
                }

                // Add the entity variable name expression to the nodes than need to be visited for entities
                if (executeProcessNode.ModelVariableExpression != null)
                {
                    AddExpressionDepdendencies(executeProcessNode.ModelVariableExpression);
                }

                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (executeProcessNode.InputVariableAssignments.IsNotEmpty())
                {
                    // Only the assigned expressions (the dictionary values) are analysed. The keys
                    // name the target's input variables and are not examined. Null values stand
                    // for unassigned inputs and are skipped.
                    foreach (var assignment in executeProcessNode.InputVariableAssignments.Values)
                    {
                        if (assignment != null)
                        {
                            AddExpressionDepdendencies(assignment);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", executeProcessNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="ListLookupNode" />.
        /// </summary>
        /// <param name="listLookupNode">The visited node.</param>
        public void Visit(ListLookupNode listLookupNode)
        {         
            try
            {
                // Add the list to be queried as a dependency
                AddExpressionDepdendencies(listLookupNode.Source);
                // Add any expressions, constants or definitions from the Where conditions
                IncludeCriteriaCollectionInDependencies(listLookupNode);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", listLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="ListManagementNode" />.
        /// </summary>
        /// <param name="listManagementNode">The visited node.</param>
        public void Visit(ListManagementNode listManagementNode)
        {
            try
            {
                // Add the expression used to add, remove or combine two lists
                AddExpressionDepdendencies(listManagementNode.ListModifierItem);
                // Add the destination variable
                AddExpressionDepdendencies(listManagementNode.DestinationListVariable);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", listManagementNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RaiseErrorsNode" />.
        /// </summary>
        /// <param name="raiseErrorsNode">The visited node.</param>
        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            // no-op.
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RepeatNode" />.
        /// </summary>
        /// <param name="repeatNode">The visited node.</param>
        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // the enumerated repeat type has an enumeration source expression
                if (repeatNode.LoopType == LoopType.Enumerated)
                {
                    AddExpressionDepdendencies(repeatNode.EnumerationSource);
                }
                else if (repeatNode.LoopType == LoopType.While)
                {
                    // WhileCondition must be non-null for a While loop. The right-hand side is
                    // optional; for example, a single-operand condition has no right-hand side.
                    AddExpressionDepdendencies(repeatNode.WhileCondition.LeftHandSideExpression);
                    if (repeatNode.WhileCondition.RightHandSideExpression != null)
                    {
                        AddExpressionDepdendencies(repeatNode.WhileCondition.RightHandSideExpression);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", repeatNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RunWebServiceNode" />.
        /// </summary>
        /// <param name="runWebServiceNode">The visited node.</param>
        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (runWebServiceNode.InputVariableAssignments.IsNotEmpty())
                {
                    // As with the other input assignments, only the non-null assigned values are
                    // visited.
                    foreach (var assignment in runWebServiceNode.InputVariableAssignments.Values)
                    {
                        if (assignment != null)
                        {
                            AddExpressionDepdendencies(assignment);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", runWebServiceNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RunExternalProcessNode" />.
        /// </summary>
        /// <param name="runExternalProcessNode">The visited node.</param>
        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            try
            {
                // Add the target variable expression to the nodes than need to be visited for entities
                if (runExternalProcessNode.TargetVariable != null)
                {
                    // The target variable is optional; when it is absent, only the input
                    // assignments are analysed.
                    AddExpressionDepdendencies(runExternalProcessNode.TargetVariable);
                }

                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (runExternalProcessNode.InputVariableAssignments.IsNotEmpty())
                {
                    // Null values are unassigned inputs and are skipped.
                    foreach (var assignment in runExternalProcessNode.InputVariableAssignments.Values)
                    {
                        if (assignment != null)
                        {
                            AddExpressionDepdendencies(assignment);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", runExternalProcessNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="ScheduleEventNode" />.
        /// </summary>
        /// <param name="scheduleEventNode">The visited node.</param>
        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            try
            {
                // Add the target variable expression to the nodes than need to be visited for entities
                if (scheduleEventNode.EventSourceVariable != null)
                {
                    // The event source variable is optional, as are the user variable and
                    // effective date below. Each one present is analysed separately.
                    AddExpressionDepdendencies(scheduleEventNode.EventSourceVariable);
                }

                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (scheduleEventNode.InputVariableAssignments.IsNotEmpty())
                {
                    // Null values are unassigned inputs and are skipped.
                    foreach (var assignment in scheduleEventNode.InputVariableAssignments.Values)
                    {
                        if (assignment != null)
                        {
                            AddExpressionDepdendencies(assignment);
                        }
                    }
                }

                if (scheduleEventNode.UserVariable != null)
                {
                    AddExpressionDepdendencies(scheduleEventNode.UserVariable);
                }

                if (scheduleEventNode.EffectiveDate != null)
                {
                    AddExpressionDepdendencies(scheduleEventNode.EffectiveDate);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", scheduleEventNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RunEventNode" />.
        /// </summary>
        /// <param name="runEventNode">The visited node.</param>
        public void Visit(RunEventNode runEventNode)
        {
            try
            {
                // Add the target variable expression to the nodes than need to be visited for entities
                if (runEventNode.EventSourceVariable != null)
                {
                    AddExpressionDepdendencies(runEventNode.EventSourceVariable);
                }

                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (runEventNode.InputVariableAssignments.IsNotEmpty())
                {
                    // Null values are unassigned inputs and are skipped.
                    foreach (var assignment in runEventNode.InputVariableAssignments.Values)
                    {
                        if (assignment != null)
                        {
                            AddExpressionDepdendencies(assignment);
                        }
                    }
                }

                if (runEventNode.UserVariable != null)
                {
                    AddExpressionDepdendencies(runEventNode.UserVariable);
                }

                if (runEventNode.EffectiveDate != null)
                {
                    AddExpressionDepdendencies(runEventNode.EffectiveDate);
                } 
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", runEventNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RunAsynchronousEventNode" />.
        /// </summary>
        /// <param name="runAsynchronousEventNode">The visited node.</param>
        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            try
            {
                // Add the target variable expression to the nodes than need to be visited for entities
                if (runAsynchronousEventNode.EventSourceVariable != null)
                {
                    AddExpressionDepdendencies(runAsynchronousEventNode.EventSourceVariable);
                }

                // Add all pub variable expressions to the set of nodes to be analyzed for entities.
                if (runAsynchronousEventNode.InputVariableAssignments.IsNotEmpty())
                {
                    // Null values are unassigned inputs and are skipped.
                    foreach (var assignment in runAsynchronousEventNode.InputVariableAssignments.Values)
                    {
                        if (assignment != null)
                        {
                            AddExpressionDepdendencies(assignment);
                        }
                    }
                }

                if (runAsynchronousEventNode.EffectiveDate != null)
                {
                    AddExpressionDepdendencies(runAsynchronousEventNode.EffectiveDate);
                }

                // The priority is an expression in its own right and may refer to entity data, so
                // it is analysed like the other inputs.
                if (runAsynchronousEventNode.ExecutionPriority != null)
                {
                    AddExpressionDepdendencies(runAsynchronousEventNode.ExecutionPriority);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", runAsynchronousEventNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="StartNode" />.
        /// </summary>
        /// <param name="startNode">The visited node.</param>
        public void Visit(StartNode startNode)
        {
            // no-op.
        }
      
        /// <summary>
        /// Visitor endpoint for <see cref="TestConditionNode" />.
        /// </summary>
        /// <param name="testConditionNode">The visited node.</param>
        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                if (testConditionNode.BooleanExpressions.IsNotEmpty())
                {
                    foreach (var expression in testConditionNode.BooleanExpressions)
                    {
                        // Each test condition is handled independently; an empty list adds
                        // nothing.
                        AddBooleanExpressionDependencies(expression);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", testConditionNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="TestDecisionNode" />.
        /// </summary>
        /// <param name="testDecisionNode">The visited node.</param>
        public void Visit(TestDecisionNode testDecisionNode)
        {
            // No explicit dependencies are defined in a TestDecisionNode because the configured paths are purely declarative in nature as
            // opposed to a Decision node where more control is required.
        }

        /// <summary>
        /// Visitor endpoint for <see cref="ValidationNode"/>.
        /// </summary>
        /// <param name="validationNode">The visited node.</param>
        public void Visit(ValidationNode validationNode)
        {
            try
            {
                // This flattens the conditions of every validation into one sequence, which is
                // evaluated lazily inside the loop. A validation with no conditions adds nothing.
                // A null Validations or Conditions collection throws when enumerated.
                var booleanExpressions = validationNode.Validations.SelectMany(validation => validation.Conditions);

                foreach (var booleanExpression in booleanExpressions)
                {
                    AddBooleanExpressionDependencies(booleanExpression);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", validationNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="ReverseNode" />.
        /// </summary>
        /// <param name="reverseNode">The visited node.</param>
        public void Visit(ReverseNode reverseNode)
        {
            try
            {
                // Every excluded entity is counted as a dependency, because the reverse step still
                // has to know those entity types. The foreach performs a cast on each element, so
                // an element that is not an IEntityDefinition throws.
                foreach (IEntityDefinition entityDef in reverseNode.ExcludedEntities)
                {
                    Dependencies.Add(entityDef);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", reverseNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="EventDataLookupNode" />.
        /// </summary>
        /// <param name="eventDataLookupNode">The visited node.</param>
        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            try
            {
                // Lookup the entity referenced.
                IncludeEntityInLookupDependencies(eventDataLookupNode);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", eventDataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="PageInstructionNode" />.
        /// </summary>
        /// <param name="pageInstructionNode">The visited node.</param>
        public void Visit(PageInstructionNode pageInstructionNode)
        {
            // no-op.
        }

        /// <summary>
        /// Visitor endpoint for <see cref="UiActionNode" />.
        /// </summary>
        /// <param name="uiActionNode">The visited node.</param>
        public void Visit(UiActionNode uiActionNode)
        {
            // no-op.
        }

        /// <summary>
        /// Visitor endpoint for <see cref="SelectOptionsNode" />.
        /// </summary>
        /// <param name="selectOptionsNode">The visited node.</param>
        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                IComplexTypeDefinition source = selectOptionsNode.SourceTypeDefinition;
                if (source != null)
                {
                    if (source.IsEntity())
                    {
                        // Criteria are only followed when the source is an entity. A non-entity
                        // source, or a null one, contributes nothing, even if its criteria refer
                        // to entities.
                        Dependencies.Add((IEntityDefinition)source.ModelDefinition);
                        IncludeCriteriaCollectionInDependencies(selectOptionsNode);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", selectOptionsNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="RetrieveEventParametersNode" />.
        /// </summary>
        /// <param name="retrieveEventParametersNode">The visited node.</param>
        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
            try
            {
                // The event parameter entity is optional; when it is absent, this node adds
                // nothing.
                if (retrieveEventParametersNode.EntityDefinition != null)
                {
                    Dependencies.Add(retrieveEventParametersNode.EntityDefinition);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", retrieveEventParametersNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="SaveNode" />.
        /// </summary>
        /// <param name="saveNode">The visited node.</param>
        public void Visit(SaveNode saveNode)
        {
            try
            {
                foreach (IExpression entityExpression in saveNode.EntityExpressions)
                {
                    // save nodes don't set have expressions to be interpreted as they are implied to be model loaded instances  
                    Dependencies.Add((IEntityDefinition)entityExpression.DataType.ModelDefinition);
                }
            }
            catch (Exception e)
            {
                // The message is preformatted here, while other endpoints pass format arguments.
                // The logged text is the same apart from the trailing period.
                ExceptionLogger.LogException(e, string.Format("determining dependencies for node [{0}].", saveNode));
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="DeleteNode" />.
        /// </summary>
        /// <param name="deleteNode">The visited node.</param>
        public void Visit(DeleteNode deleteNode)
        {
            try
            {
                foreach (IExpression entityExpression in deleteNode.EntityExpressions)
                {
                    // delete nodes don't set have expressions to be interpreted as they are implied to be model loaded instances  
                    Dependencies.Add((IEntityDefinition)entityExpression.DataType.ModelDefinition);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, string.Format("determining dependencies for node [{0}].", deleteNode));
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="EventLookupNode" />.
        /// </summary>
        /// <param name="eventLookupNode">The visited node.</param>
        public void Visit(EventLookupNode eventLookupNode)
        {
            try
            {        
                // Add the list to be queried as a dependency
                AddExpressionDepdendencies(eventLookupNode.Source);
                // Add any expressions, constants or definitions from the Where conditions
                IncludeCriteriaCollectionInDependencies(eventLookupNode);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for node [{0}]", eventLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visitor endpoint for <see cref="CommentNode" />.
        /// </summary>
        /// <param name="commentNode">The visited node.</param>
        public void Visit(CommentNode commentNode)
        {
            // no-op.
        }

        /// <summary>
        /// Visitor endpoint for <see cref="CreateFromNode" />.
        /// </summary>
        /// <param name="createFromNode">The visited node.</param>
        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                // CreateAsType is used without a null or IsEntity check, so it must be set and
                // must resolve to an entity definition. Otherwise this line throws, and
                // FromExpression is never examined.
                Dependencies.Add((IEntityDefinition)createFromNode.CreateAsType.ModelDefinition);
                AddExpressionDepdendencies(createFromNode.FromExpression);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining dependencies for [{0}]", createFromNode);
                throw;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Adds the entity definition from the source expression to the collection of dependencies.
        /// </summary>
        /// <param name="lookupNode">The lookup node.</param>
        private void IncludeEntityInLookupDependencies(DataLookupNode lookupNode)
        {
            // Determine if the source is an entity
            if (lookupNode.SourceTypeDefinition != null && lookupNode.SourceTypeDefinition.IsEntity())
            {
                // SourceTypeDefinition is cast to ITypeDefinition to reach ModelDefinition.
                // IsEntity() has just been checked, so the model definition is treated as an
                // entity definition, and the cast to IEntityDefinition relies on that check. The
                // criteria are only examined when the source is an entity; a lookup over a
                // non-entity source adds nothing, not even from its criteria.
                Dependencies.Add((IEntityDefinition)((ITypeDefinition)lookupNode.SourceTypeDefinition).ModelDefinition);
                IncludeCriteriaCollectionInDependencies(lookupNode);
            }
        }

        /// <summary>
        /// Adds depedencies from all criteria right hand side expressions. Because we are explicitly querying for entities the Left hand side will
        /// always be an entity and never a constant or entity variable.
        /// </summary>
        /// <param name="lookupNode">The lookup node.</param>
        private void IncludeCriteriaCollectionInDependencies(LookupNode lookupNode)
        {
            // If the for each item node has where conditions, visit any expressions that could potentially contain entity definitions
            if (lookupNode.CriteriaCollection.IsNotEmpty())
            {
                // Only right-hand sides are visited. The left-hand side of a criterion is a field
                // of the queried entity, and that entity is already recorded by the caller.
                foreach (var criteria in lookupNode.CriteriaCollection)
                {
                    // A criterion without a right-hand side, such as a unary test, contributes
                    // nothing beyond the queried entity.
                    if (criteria.RightHandSideExpression != null)
                    {
                        AddExpressionDepdendencies(criteria.RightHandSideExpression);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the entity definition from the source expression to the collection of dependencies.
        /// </summary>
        /// <param name="expression">The expression to check for entity variable and to add any model dependencies that were queried
        /// against.</param>
        private void AddExpressionDepdendencies(IExpression expression)
        {
            // Null expressions are ignored here. Callers that also check for null before calling
            // do so redundantly, but harmlessly.
            if (expression != null)
            {
                // Create visitor to interpret entity variables and determine any model dependencies
                ExpressionEntityDependencyVisitor expressVisitor = new ExpressionEntityDependencyVisitor(_operatingContext);
                // A fresh expression visitor is made for each expression, so its Dependencies hold
                // only what this expression refers to. The union afterwards merges them into the
                // running set. Because the set is a HashSet, an entity reached through several
                // nodes or expressions is stored once.
                expression.Accept(expressVisitor);

                // Combine the two sets
                Dependencies.UnionWith(expressVisitor.Dependencies);
            }
        }

        /// <summary>
        /// Adds the dependency from a boolean expression.
        /// </summary>
        /// <param name="expression">The boolean expression.</param>
        private void AddBooleanExpressionDependencies(BooleanExpression expression)
        {
            // Verify the expression has been defined since the LHS and RHS are optional.
            if (expression.LeftHandSideExpression != null)
            {
                AddExpressionDepdendencies(expression.LeftHandSideExpression);
            }

            if (expression.RightHandSideExpression != null)
            {
                AddExpressionDepdendencies(expression.RightHandSideExpression);
            }
        }
        #endregion
    }
}
