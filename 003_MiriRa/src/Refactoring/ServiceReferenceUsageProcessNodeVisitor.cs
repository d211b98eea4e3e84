/*
 * Collects references to one service reference while a process's nodes are visited, one Visit call
 * per node. Each non-empty Visit pulls out the parts of its node that can name a type, a boolean
 * expression or a service. It hands them to the private Find helpers, which ask the shared search
 * criterion for a match and add a ServiceReferenceUsage tied to that node. Matches pile up in one
 * ordered set for the visitor's lifetime, so callers visit all nodes first and then read
 * FoundUsages. Failures are logged with the node and rethrown.
 */
#region Using Directives

using System;
using Renravel.Common;
using Renravel.Common.Collection;
using MiriRa.DataTransfer;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

#endregion

namespace MiriRa.Refactoring
{
    /// <summary>
    /// A visitor implementation that finds usages on an operation node process.
    /// </summary>
    public class ServiceReferenceUsageProcessNodeVisitor : IUsageFinderProcessNodeVisitor
    {
        #region Fields

        /// <summary>
        /// The found usages.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> mFoundUsages;

        /// <summary>
        /// The search criteria.
        /// </summary>
        private readonly ServiceReferenceUsageSearchCriterion mServiceReferenceUsageSearchCriterion;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the found usages.
        /// </summary>
        /// <value>
        /// The found usages.
        /// </value>
        public OrderedHashSet<IFoundUsage> FoundUsages
        {
            // Returns the field itself rather than a copy, so usages added by later Visit calls
            // also appear through a reference taken earlier.
            get { return mFoundUsages; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceReferenceUsageProcessNodeVisitor"/> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The usage being searched for.</param>
        public ServiceReferenceUsageProcessNodeVisitor(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            mServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
            // Created once per visitor. Results from every visited node accumulate here and are
            // never cleared, so a new search needs a new visitor.
            mFoundUsages = new OrderedHashSet<IFoundUsage>();
        }

        #endregion

        #region IUsageFinderProcessNodeVisitor Members
        /// <summary>
        /// Node kinds with an empty Visit body hold nothing this search inspects, so they add no
        /// usages.
        /// </summary>
        public void Visit(AssignNode assignNode)
        {
            //do nothing
        }

        public void Visit(CreateNode createNode)
        {
            try
            {
                // EffectiveDataType goes straight to the type helper, which skips a null type
                // itself, so no check is needed here.
                FindTypeDefinitionUsages(createNode.EffectiveDataType, createNode);
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original stack trace after the node is logged. Each
                // non-empty Visit repeats this pattern.
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", createNode);
                throw;
            }
        }

        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            //do nothing
        }

        public void Visit(CustomIlNode customIlNode)
        {
            //do nothing
        }

        public void Visit(DataLookupNode dataLookupNode)
        {
            //do nothing
        }

        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                // A decision contributes only through the type-check part of its boolean
                // expression.
                FindBooleanExpressionUsages(decisionNode.BooleanExpression, decisionNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", decisionNode);
                throw;
            }
        }

        public void Visit(EndNode endNode)
        {
            //do nothing
        }

        public void Visit(EvaluationNode evaluationNode)
        {
            //do nothing
        }

        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                // A process run whose model is a data transfer definition counts as a usage when
                // that definition originated from the searched service reference. The as-cast
                // leaves any other model type out.
                var dataTransferDefinition = executeProcessNode.ModelDefinition as IDataTransferDefinition;
                if (dataTransferDefinition != null)
                    FindDataTransferUsages(dataTransferDefinition, executeProcessNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", executeProcessNode);
                throw;
            }
        }

        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                // The member type and each criterion are checked separately, so one node can add
                // more than one usage, all pointing at the same node.
                if (listLookupNode.LookupMemberProviderTypeDefinition != null)
                    FindTypeDefinitionUsages(listLookupNode.LookupMemberProviderTypeDefinition, listLookupNode);

                if (listLookupNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var booleanExpression in listLookupNode.CriteriaCollection)
                    {
                        FindBooleanExpressionUsages(booleanExpression, listLookupNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", listLookupNode);
                throw;
            }
        }

        public void Visit(ListManagementNode listManagementNode)
        {
            //do nothing
        }

        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            //do nothing
        }

        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // A repeat without a while condition has nothing to inspect.
                if (repeatNode.WhileCondition != null)
                    FindBooleanExpressionUsages(repeatNode.WhileCondition, repeatNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", repeatNode);
                throw;
            }
        }

        public void Visit(RunEventNode runEventNode)
        {
            //do nothing
        }

        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            //do nothing
        }

        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                // This is the one direct reference check: the service process's reference is
                // compared by Id. Because the location passed is ProcessNode rather than
                // ServiceReferenceDefinition, a match is recorded as UsageType.Reference.
                if (runWebServiceNode.ServiceProcessDefinition != null)
                    FindServiceReferenceUsages(runWebServiceNode.ServiceProcessDefinition.ServiceReference, runWebServiceNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", runWebServiceNode);
                throw;
            }
        }

        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            //do nothing
        }

        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            //do nothing
        }

        public void Visit(StartNode startNode)
        {
            //do nothing
        }

        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                if (testConditionNode.BooleanExpressions.IsNotEmpty())
                {
                    // Each expression of the test condition is checked in order. One whose type
                    // check points at a data transfer from the searched reference adds a usage.
                    foreach (var booleanExpression in testConditionNode.BooleanExpressions)
                    {
                        FindBooleanExpressionUsages(booleanExpression, testConditionNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", testConditionNode);
                throw;
            }
        }

        public void Visit(TestDecisionNode testDecisionNode)
        {
            //do nothing
        }

        public void Visit(ValidationNode validationNode)
        {
            try
            {
                if (validationNode.Validations.IsNotEmpty())
                {
                    // Walks each validation and then each of its conditions. A node with two
                    // validations of three conditions makes six expression checks, all reported
                    // against the same validation node.
                    foreach (var validation in validationNode.Validations)
                    {
                        if (validation.Conditions.IsNotEmpty())
                        {
                            foreach (var booleanExpression in validation.Conditions)
                            {
                                FindBooleanExpressionUsages(booleanExpression, validationNode);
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

        public void Visit(ReverseNode reverseNode)
        {
            //do nothing
        }

        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            //do nothing
        }

        public void Visit(PageInstructionNode pageInstructionNode)
        {
            //do nothing
        }

        public void Visit(UiActionNode uiActionNode)
        {
            //do nothing
        }

        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                // Mirrors the list lookup case: the source type first, then each criterion.
                if (selectOptionsNode.SourceTypeDefinition != null)
                    FindTypeDefinitionUsages(selectOptionsNode.SourceTypeDefinition, selectOptionsNode);

                if (selectOptionsNode.CriteriaCollection.IsNotEmpty())
                {
                    foreach (var booleanExpression in selectOptionsNode.CriteriaCollection)
                    {
                        FindBooleanExpressionUsages(booleanExpression, selectOptionsNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", selectOptionsNode);
                throw;
            }
        }

        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
            //do nothing
        }

        public void Visit(SaveNode saveNode)
        {
            //do nothing
        }

        public void Visit(CommentNode commentNode)
        {
            //do nothing
        }

        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                // Only CreateAsType is examined, and a null one is skipped.
                if (createFromNode.CreateAsType != null)
                    FindTypeDefinitionUsages(createFromNode.CreateAsType, createFromNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", createFromNode);
                throw;
            }
        }

        public void Visit(DeleteNode deleteNode)
        {
            //do nothing
        }

        public void Visit(EventLookupNode eventLookupNode)
        {
            //do nothing
        }
        #endregion

        private void FindServiceReferenceUsages(IServiceReferenceDefinition serviceReferenceDefinition, IProcessNode processNode)
        {
            UsageType usageType;

            // The null check keeps a node without a reference from reaching IsMatch. A found usage
            // carries the matched reference and a location wrapping the node.
            if (serviceReferenceDefinition != null && mServiceReferenceUsageSearchCriterion.IsMatch(serviceReferenceDefinition, UsageLocationType.ProcessNode, out usageType))
            {
                mFoundUsages.Add(new ServiceReferenceUsage(serviceReferenceDefinition, new ProcessNodeUsageLocation(processNode),
                    usageType));
            }
        }

        private void FindDataTransferUsages(IDataTransferDefinition dataTransferDefinition, IProcessNode processNode)
        {
            UsageType usageType;

            // Matches when the definition's Originator Id equals the searched reference's Id. The
            // usage records ServiceReferenceToFind rather than the data transfer definition, so
            // these results name the searched reference.
            if (dataTransferDefinition != null && mServiceReferenceUsageSearchCriterion.IsDataTransferMatch(dataTransferDefinition, out usageType))
            {
                mFoundUsages.Add(new ServiceReferenceUsage(mServiceReferenceUsageSearchCriterion.ServiceReferenceToFind, 
                    new ProcessNodeUsageLocation(processNode), usageType));
            }
        }

        private void FindTypeDefinitionUsages(ITypeDefinition typeDefinition, IProcessNode processNode)
        {
            UsageType usageType;
            IDataTransferDefinition matchingDataTransferDefinition;

            // The type overload of IsDataTransferMatch looks at the type's InnerTypeDefinition and
            // its model definition. The matching data transfer definition it returns is not needed
            // here and is dropped.
            if (typeDefinition != null &&
                mServiceReferenceUsageSearchCriterion.IsDataTransferMatch(typeDefinition, out usageType, out matchingDataTransferDefinition))
            {
                mFoundUsages.Add(new ServiceReferenceUsage(mServiceReferenceUsageSearchCriterion.ServiceReferenceToFind, 
                    new ProcessNodeUsageLocation(processNode), usageType));
            }
        }

        private void FindBooleanExpressionUsages(BooleanExpression booleanExpression, IProcessNode processNode)
        {
            // Only the expression's TypeCheckTypeDefinition is searched; no other part of the
            // expression is looked at here.
            if (booleanExpression != null && booleanExpression.TypeCheckTypeDefinition != null)
                FindTypeDefinitionUsages(booleanExpression.TypeCheckTypeDefinition, processNode);
        }
    }
}
