using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Defines an implementation of <see cref="ModelDefinitionUsageFinder{TModelDefinition}" /> for a
    /// process definition.
    /// </summary>
    public class ProcessDefinitionViewUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        #region Fields

        private readonly ViewUsageSearchCriterion m_viewUsageSearchCriterion;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDefinitionViewUsageFinder" /> class.
        /// </summary>
        /// <param name="viewUsageSearchCriterion">The view usage search criterion.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessDefinitionViewUsageFinder([NotNull] ViewUsageSearchCriterion viewUsageSearchCriterion)
        {
            Guard.NullArgument(viewUsageSearchCriterion, nameof(viewUsageSearchCriterion));
            m_viewUsageSearchCriterion = viewUsageSearchCriterion;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Finds usages in the specified model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition to search for usages in.</param>
        /// <returns>A collection of usages found in the model definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));
                // Both passes below walk the same node collection; the first finds typed uses
                // inside expressions, the second finds direct references held by node properties.
                var diagramModel = modelDefinition.RetrieveProcessModel();

                // The factory is called per expression, so each expression gets its own visitor
                // bound to the shared criterion and its usage location.
                var expressionVisitingNodeVisitor = new ExpressionVisitingProcessNodeVisitor(CreateUsageExpressionVisitor);
                foreach (IProcessNode node in diagramModel.Nodes)
                {
                    node.Accept(expressionVisitingNodeVisitor);
                }

                // This visitor collects the hits itself in ViewUsages, so it must outlive the loop
                // that follows.
                var nodeVisitor = new ProcessDefinitionNodeViewUsageFinderNodeVisitor(m_viewUsageSearchCriterion);

                foreach (IProcessNode node in diagramModel.Nodes)
                {
                    node.Accept(nodeVisitor);
                }

                // Union drops duplicates under the usages' equality, so a hit reported by both
                // passes appears once; expression hits come first.
                var foundUsages = new System.Collections.Generic.List<IFoundUsage>(expressionVisitingNodeVisitor.FoundUsages.Union(nodeVisitor.ViewUsages));

                // Be sure to also search any view element containers defined in the new format (event and page/dialog processes)
                if (modelDefinition.Owner.ModelType == ModelType.EventProcess || modelDefinition.Owner.ModelType == ModelType.PageProcess)
                {
                    // Only event and page processes are checked, and the owner must also implement
                    // the container interface, otherwise this step is skipped quietly.
                    var viewElementContainerDefinition = modelDefinition.Owner as IViewElementContainerDefinition;
                    UsageType usageType;
                    if (viewElementContainerDefinition != null && m_viewUsageSearchCriterion.IsMatch(viewElementContainerDefinition, UsageLocationType.ProcessDefinition, out usageType))
                    {
                        foundUsages.Add(new ViewElementContainerViewUsage(viewElementContainerDefinition, new ProcessDefinitionUsageLocation(modelDefinition), usageType));
                    }
                }

                // AsNullSafe lets a process with no input or output variables yield nothing
                // instead of failing.
                foreach (var variableDefinition in modelDefinition.RetrieveInputOutputVariables().AsNullSafe())
                {
                    UsageType usageType;
                    IViewElementContainerDefinition foundViewElementContainerDefinition;

                    // A variable whose data type resolves to the searched container counts as a
                    // parameter usage of the whole process definition.
                    if (m_viewUsageSearchCriterion.IsMatch(variableDefinition.DataType, UsageLocationType.ProcessDefinition, out usageType, out foundViewElementContainerDefinition))
                    {
                        foundUsages.Add(new ViewElementContainerViewUsage(foundViewElementContainerDefinition, new ProcessParameterUsageLocation(modelDefinition, variableDefinition), usageType));
                    }
                }

                return foundUsages;
            } catch (System.Exception exception)
            {
                // The process definition is logged for context and the exception is rethrown, so
                // one failing definition stops this search.
                ExceptionLogger.LogException(exception, "finding view usages in [{0}]", modelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IUsageExpressionVisitor CreateUsageExpressionVisitor(IExpression expression, IUsageLocation usageLocation)
        {
            // Every expression visitor shares the one criterion, so all parts of the search match
            // against the same target container.
            return new ViewUsageExpressionVisitor(expression, m_viewUsageSearchCriterion, usageLocation);
        }
        #endregion

        #region Model Definition Invoked Node Visitor

        #region Private Classes

        /// <summary>
        /// Defines an implementation of <see cref="IProcessNodeVisitor" /> that is used to find view usages in the visited
        /// node.
        /// </summary>
        private class ProcessDefinitionNodeViewUsageFinderNodeVisitor : IProcessNodeVisitor
        {
            #region Fields
            private readonly IList<ViewElementContainerViewUsage> m_viewUsages;
            private readonly ViewUsageSearchCriterion m_viewUsageSearchCriterion;
            #endregion

            #region Public Properties

            /// <summary>
            /// An array of view usages found in nodes that have been visited.
            /// </summary>
            public IList<ViewElementContainerViewUsage> ViewUsages
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return m_viewUsages; }
            }
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ProcessDefinitionNodeViewUsageFinderNodeVisitor" /> class.
            /// </summary>
            /// <param name="viewUsageSearchCriterion">The view usage search criterion.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ProcessDefinitionNodeViewUsageFinderNodeVisitor([NotNull] ViewUsageSearchCriterion viewUsageSearchCriterion)
            {
                // The list is created before the guard, but a null criterion still throws, so no
                // instance ever exists without a criterion.
                m_viewUsages = new List<ViewElementContainerViewUsage>();
                Guard.NullArgument(viewUsageSearchCriterion, nameof(viewUsageSearchCriterion));
                m_viewUsageSearchCriterion = viewUsageSearchCriterion;
            }
            #endregion

            #region Public Methods

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="AssignNode" /> instance.
            /// </summary>
            /// <param name="assignNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(AssignNode assignNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="CreateNode" /> instance.
            /// </summary>
            /// <param name="createNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(CreateNode createNode)
            {
                try
                {
                    UsageType usageType;
                    IViewElementContainerDefinition viewElementContainerDefinition;
                    // A create step with no type definition is skipped, because the criterion
                    // rejects a null type.
                    if ((createNode.TypeDefinition != null) && m_viewUsageSearchCriterion.IsMatch(createNode.TypeDefinition, UsageLocationType.ProcessNode, out usageType, out viewElementContainerDefinition))
                    {
                        m_viewUsages.Add(new ViewElementContainerViewUsage(viewElementContainerDefinition, new ProcessNodeUsageLocation(createNode), usageType));
                    }
                } catch (System.Exception exception)
                {
                    ExceptionLogger.LogException(exception, "visiting [{0}]", createNode);
                    throw;
                }
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="CreateUiParametersNode" /> instance.
            /// </summary>
            /// <param name="createUiParametersNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(CreateUiParametersNode createUiParametersNode)
            {
                try
                {
                    UsageType usageType;
                    // A missing container on the node is skipped rather than passed to the
                    // criterion, which would reject null.
                    if ((createUiParametersNode.ViewElementContainer != null) && m_viewUsageSearchCriterion.IsMatch(createUiParametersNode.ViewElementContainer, UsageLocationType.ProcessNode, out usageType))
                    {
                        m_viewUsages.Add(new ViewElementContainerViewUsage(createUiParametersNode.ViewElementContainer, new ProcessNodeUsageLocation(createUiParametersNode), usageType));
                    }
                } catch (System.Exception exception)
                {
                    ExceptionLogger.LogException(exception, "visiting [{0}]", createUiParametersNode);
                    throw;
                }
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="CustomIlNode" /> instance.
            /// </summary>
            /// <param name="customIlNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(CustomIlNode customIlNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="DataLookupNode" /> instance.
            /// </summary>
            /// <param name="dataLookupNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(DataLookupNode dataLookupNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="DecisionNode" /> instance.
            /// </summary>
            /// <param name="decisionNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(DecisionNode decisionNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="EndNode" /> instance.
            /// </summary>
            /// <param name="endNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(EndNode endNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="EvaluationNode" /> instance.
            /// </summary>
            /// <param name="evaluationNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(EvaluationNode evaluationNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="ExecuteProcessNode" /> instance.
            /// </summary>
            /// <param name="executeProcessNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(ExecuteProcessNode executeProcessNode)
            {
                try
                {
                    UsageType usageType;
                    // Only execute steps that call a model which is itself a view element
                    // container are matched; calls to other models are ignored.
                    var viewElementContainerDefinition = executeProcessNode.ModelDefinition as IViewElementContainerDefinition;
                    if (viewElementContainerDefinition != null && m_viewUsageSearchCriterion.IsMatch(viewElementContainerDefinition, UsageLocationType.ProcessNode, out usageType))
                    {
                        m_viewUsages.Add(new ViewElementContainerViewUsage(viewElementContainerDefinition, new ProcessNodeUsageLocation(executeProcessNode), usageType));
                    }
                } catch (System.Exception exception)
                {
                    ExceptionLogger.LogException(exception, "visiting [{0}]", executeProcessNode);
                    throw;
                }
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="ListLookupNode" /> instance.
            /// </summary>
            /// <param name="listLookupNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(ListLookupNode listLookupNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="ListManagementNode" /> instance.
            /// </summary>
            /// <param name="listManagementNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(ListManagementNode listManagementNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RaiseErrorsNode" /> instance.
            /// </summary>
            /// <param name="raiseErrorsNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RaiseErrorsNode raiseErrorsNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RepeatNode" /> instance.
            /// </summary>
            /// <param name="repeatNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RepeatNode repeatNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RunEventNode" /> instance.
            /// </summary>
            /// <param name="runEventNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RunEventNode runEventNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RunAsynchronousEventNode" /> instance.
            /// </summary>
            /// <param name="runAsynchronousEventNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RunWebServiceNode" /> instance.
            /// </summary>
            /// <param name="runWebServiceNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RunWebServiceNode runWebServiceNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RunExternalProcessNode" /> instance.
            /// </summary>
            /// <param name="runExternalProcessNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RunExternalProcessNode runExternalProcessNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="ScheduleEventNode" /> instance.
            /// </summary>
            /// <param name="scheduleEventNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(ScheduleEventNode scheduleEventNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="StartNode" /> instance.
            /// </summary>
            /// <param name="startNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(StartNode startNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="TestConditionNode" /> instance.
            /// </summary>
            /// <param name="testConditionNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(TestConditionNode testConditionNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="TestDecisionNode" /> instance.
            /// </summary>
            /// <param name="testDecisionNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(TestDecisionNode testDecisionNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="ValidationNode" /> instance.
            /// </summary>
            /// <param name="validationNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(ValidationNode validationNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="ReverseNode" /> instance.
            /// </summary>
            /// <param name="reverseNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(ReverseNode reverseNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="EventDataLookupNode" /> instance.
            /// </summary>
            /// <param name="eventDataLookupNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(EventDataLookupNode eventDataLookupNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="PageInstructionNode" /> instance.
            /// </summary>
            /// <param name="pageInstructionNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(PageInstructionNode pageInstructionNode)
            {
                try
                {
                    // The page shown and its parent context view are both checked, so one node can
                    // produce two usages.
                    AddMatchingViewUsage(pageInstructionNode.ViewDefinitionId, pageInstructionNode);
                    AddMatchingViewUsage(pageInstructionNode.ParentContextViewDefinitionId, pageInstructionNode);
                } catch (System.Exception exception)
                {
                    ExceptionLogger.LogException(exception, "visiting [{0}]", pageInstructionNode);
                    throw;
                }
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="UiActionNode" /> instance.
            /// </summary>
            /// <param name="uiActionNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(UiActionNode uiActionNode)
            {
                try
                {
                    AddMatchingViewUsage(uiActionNode.ParentContextViewDefinitionId, uiActionNode);

                    // Only parameters edited with the "ViewChooser" editor hold a view id; other
                    // parameter values are not read as views.
                    if ((uiActionNode.StaticUiParameters != null) && (uiActionNode.StaticUiParameters.Count > 0))
                    {
                        foreach (var kvp in uiActionNode.StaticUiParameters)
                        {
                            if (kvp.Value.EditorType == "ViewChooser")
                            {
                                AddMatchingViewUsage(kvp.Value.ViewId, uiActionNode);
                            }
                        }
                    }
                } catch (System.Exception exception)
                {
                    ExceptionLogger.LogException(exception, "visiting [{0}]", uiActionNode);
                    throw;
                }
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="SelectOptionsNode" /> instance.
            /// </summary>
            /// <param name="selectOptionsNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(SelectOptionsNode selectOptionsNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="RetrieveEventParametersNode" /> instance.
            /// </summary>
            /// <param name="retrieveEventParametersNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="SaveNode" /> instance.
            /// </summary>
            /// <param name="saveNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(SaveNode saveNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="CommentNode" /> instance.
            /// </summary>
            /// <param name="commentNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(CommentNode commentNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="CreateFromNode" /> instance.
            /// </summary>
            /// <param name="createFromNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(CreateFromNode createFromNode)
            {
                try
                {
                    UsageType usageType;
                    IViewElementContainerDefinition viewElementContainerDefinition;
                    // A create-from step with no create-as type is skipped, because the
                    // criterion rejects a null type.
                    if ((createFromNode.CreateAsType != null) && m_viewUsageSearchCriterion.IsMatch(createFromNode.CreateAsType, UsageLocationType.ProcessNode, out usageType, out viewElementContainerDefinition))
                    {
                        m_viewUsages.Add(new ViewElementContainerViewUsage(viewElementContainerDefinition, new ProcessNodeUsageLocation(createFromNode), usageType));
                    }
                } catch (System.Exception exception)
                {
                    ExceptionLogger.LogException(exception, "visiting [{0}]", createFromNode);
                    throw;
                }
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="DeleteNode" /> instance.
            /// </summary>
            /// <param name="deleteNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(DeleteNode deleteNode)
            {
            }

            /// <summary>
            /// Visitor pattern method that is used to visit the <see cref="EventLookupNode" /> instance.
            /// </summary>
            /// <param name="eventLookupNode">The node being visited.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Visit(EventLookupNode eventLookupNode)
            {
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// Adds the matching view usage.
            /// </summary>
            /// <param name="viewDefinitionIdentifier">The view definition identifier.</param>
            /// <param name="processNode">The process node.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void AddMatchingViewUsage(Identifier viewDefinitionIdentifier, PageInstructionNode processNode)
            {
                // Null ids are skipped, and an id that the view service cannot resolve adds no
                // usage.
                if (viewDefinitionIdentifier != null)
                {
                    var viewElementContainerDefinition = ViewDefinitionService.Current.FindById(viewDefinitionIdentifier);
                    UsageType usageType;
                    if ((viewElementContainerDefinition != null) && m_viewUsageSearchCriterion.IsMatch(viewElementContainerDefinition, UsageLocationType.ProcessNode, out usageType))
                    {
                        m_viewUsages.Add(new ViewElementContainerViewUsage(viewElementContainerDefinition, new ProcessNodeUsageLocation(processNode), usageType));
                    }
                }
            }

            /// <summary>
            /// Adds the matching view usage.
            /// </summary>
            /// <param name="viewDefinitionIdentifier">The view definition identifier.</param>
            /// <param name="processNode">The process node.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void AddMatchingViewUsage(Identifier viewDefinitionIdentifier, UiActionNode processNode)
            {
                // This matches the page instruction overload so that the usage location wraps the
                // UI action node.
                if (viewDefinitionIdentifier != null)
                {
                    var viewElementContainerDefinition = ViewDefinitionService.Current.FindById(viewDefinitionIdentifier);
                    UsageType usageType;
                    if ((viewElementContainerDefinition != null) && m_viewUsageSearchCriterion.IsMatch(viewElementContainerDefinition, UsageLocationType.ProcessNode, out usageType))
                    {
                        m_viewUsages.Add(new ViewElementContainerViewUsage(viewElementContainerDefinition, new ProcessNodeUsageLocation(processNode), usageType));
                    }
                }
            }
            #endregion
        }
        #endregion

        #endregion
    }
}
