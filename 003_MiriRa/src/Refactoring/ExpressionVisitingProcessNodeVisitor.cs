/*
 * Collects the usages that expression visitors find in the expressions held by process nodes of
 * many kinds. The caller supplies a factory that takes an expression and its location and returns
 * a visitor. Most Visit overloads first scan the node's own expression values, then node-specific
 * collections such as assignments, input and output mappings, criteria or UI parameters. Each
 * expression gets a fresh visitor tagged with a ProcessNodeUsageLocation for that node, and its
 * results are appended to one shared ordered set exposed as FoundUsages. Failures are logged with
 * the node and rethrown.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Collection;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.VariableDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// One instance accumulates results across every Visit call it receives, and nothing in this
    /// class clears the set. Start a new instance for each independent search, or results from
    /// earlier nodes stay in FoundUsages.
    /// </summary>
    public class ExpressionVisitingProcessNodeVisitor
        : IUsageFinderProcessNodeVisitor
    {
        /// <summary>
        /// NoInlining on this and every other member keeps each method as its own frame, so it
        /// shows up by name in stack traces and in logged exceptions. The factory is kept and
        /// called once per expression, and the set starts empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public ExpressionVisitingProcessNodeVisitor(Func<IExpression, IUsageLocation, IUsageExpressionVisitor> expressionVisitorFactory)
        {
            usageExpressionVisitorFactory = expressionVisitorFactory;
            foundUsages = new OrderedHashSet<IFoundUsage>();
        }


        /// <summary>
        /// Visits the node's own expression values first, then checks each assignment item
        /// separately so that hits on its name and on its value stay grouped in one
        /// VariableAssignmentItemUsage.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(AssignNode assignNode)
        {
            try
            {
                // Node-level expression values go into the set before any assignment-level usage,
                // so they also come first when the ordered set is read.
                VisitNodeExpressions(assignNode);

                // AsNullSafe lets a null Assignments collection act as empty. Each item itself is
                // dereferenced by the helper through Name and Value, so the items must be
                // non-null.
                foreach (var variableAssignmentItem in assignNode.Assignments.AsNullSafe())
                {
                    // The helper returns null when neither the name nor the value produced any
                    // usage, so only items with at least one hit are added.
                    var item = FindVariableAssignmentItemUsage(variableAssignmentItem, assignNode);
                    if (item != null)
                    {
                        foundUsages.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure together with the node that caused it, then uses a bare throw
                // so the original exception and its stack trace reach the caller unchanged. Usages
                // added before the failure stay in the set.
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", assignNode);
                throw;
            }
        }


        /// <summary>
        /// Works like the AssignNode overload, with one difference: property items whose Value is
        /// null are skipped entirely.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(CreateNode createNode)
        {
            try
            {
                VisitNodeExpressions(createNode);

                foreach (var variableAssignmentItem in createNode.Properties.AsNullSafe())
                {
                    // Because this check comes before the helper call, a usage in the Name of an
                    // item with a null Value is never recorded for a CreateNode, unlike
                    // AssignNode, which checks names regardless.
                    if (variableAssignmentItem.Value != null)
                    {
                        var item = FindVariableAssignmentItemUsage(variableAssignmentItem, createNode);
                        if (item != null)
                        {
                            foundUsages.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", createNode);
                throw;
            }
        }


        /// <summary>
        /// Parameter assignments are scanned only when the node has a process property whose
        /// definition yields an input/output variable collection. Otherwise only the node's own
        /// expression values are checked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            try
            {
                VisitNodeExpressions(createUiParametersNode);

                // The is test is false for a null result as well as for any other type, so a
                // missing variable collection simply skips the parameter loop. ProcessDefinition
                // itself is dereferenced without a check once ProcessProperty is non-null.
                if (createUiParametersNode.ProcessProperty != null
                    && createUiParametersNode.ProcessProperty.ProcessDefinition.RetrieveInputOutputVariables() is IVariableDefinitionCollection)
                {
                    // Each parameter is treated exactly like an assignment item: its name and
                    // value are checked, and a grouped usage is added only on a hit.
                    foreach (var parameterAssignmentItem in createUiParametersNode.Parameters.AsNullSafe())
                    {
                        var item = FindVariableAssignmentItemUsage(parameterAssignmentItem, createUiParametersNode);
                        if (item != null)
                        {
                            foundUsages.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", createUiParametersNode);
                throw;
            }
        }


        /// <summary>
        /// Checks only the expression values found on the node itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(CustomIlNode customIlNode)
        {
            try
            {
                VisitNodeExpressions(customIlNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", customIlNode);
                throw;
            }
        }


        /// <summary>
        /// Delegates to the shared lookup routine, which also covers sort criteria and filter
        /// criteria.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(DataLookupNode dataLookupNode)
        {
            try
            {
                VisitLookupNode(dataLookupNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", dataLookupNode);
                throw;
            }
        }


        /// <summary>
        /// Besides the node's own values, the object held in BooleanExpression is searched for
        /// expression-valued properties. VisitExpressionProperties ignores it when it is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                VisitNodeExpressions(decisionNode);

                // BooleanExpression is passed as the source of expressions, while the location
                // stays the decision node, so every usage found in the condition is reported
                // against the node.
                VisitExpressionProperties(decisionNode.BooleanExpression, decisionNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", decisionNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(EndNode endNode)
        {
            try
            {
                VisitNodeExpressions(endNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", endNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(EvaluationNode evaluationNode)
        {
            try
            {
                VisitNodeExpressions(evaluationNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", evaluationNode);
                throw;
            }
        }


        /// <summary>
        /// Scans the values of both the input and the output variable mappings. Only entry values
        /// are visited, not the keys, and inputs are added before outputs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                VisitNodeExpressions(executeProcessNode);

                // AsNullSafe turns a null mapping into an empty sequence. Select keeps only each
                // entry's Value, so a mapping with three entries yields three expressions to
                // check.
                foreach (var inputExpression in executeProcessNode.InputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    // The lambda dereferences the expression, so NullSafeInvoke is what guards
                    // entries with a null value. Each non-null value gets its own visitor, and its
                    // results are appended as they are found.
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(executeProcessNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
                // Output mappings go through the same steps as input mappings, so an expression
                // used in both directions is reported once per occurrence, subject to how the set
                // compares usages.
                foreach (var outputExpression in executeProcessNode.OutputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    outputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(executeProcessNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", executeProcessNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                VisitLookupNode(listLookupNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", listLookupNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(ListManagementNode listManagementNode)
        {
            try
            {
                VisitNodeExpressions(listManagementNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", listManagementNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            try
            {
                VisitNodeExpressions(raiseErrorsNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", raiseErrorsNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                VisitNodeExpressions(repeatNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", repeatNode);
                throw;
            }
        }


        /// <summary>
        /// Only input mapping values are scanned for this node kind. No output mappings are read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RunEventNode runEventNode)
        {
            try
            {
                VisitNodeExpressions(runEventNode);

                foreach (var inputExpression in runEventNode.InputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(runEventNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", runEventNode);
                throw;
            }
        }


        /// <summary>
        /// Same handling as RunEventNode: node expression values, then the value of each input
        /// mapping entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            try
            {
                VisitNodeExpressions(runAsynchronousEventNode);

                foreach (var inputExpression in runAsynchronousEventNode.InputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(runAsynchronousEventNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", runAsynchronousEventNode);
                throw;
            }
        }


        /// <summary>
        /// Like ExecuteProcessNode, both input and output mapping values are searched, in that
        /// order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                VisitNodeExpressions(runWebServiceNode);

                foreach (var inputExpression in runWebServiceNode.InputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(runWebServiceNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
                foreach (var outputExpression in runWebServiceNode.OutputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    outputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(runWebServiceNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", runWebServiceNode);
                throw;
            }
        }


        /// <summary>
        /// Only input mapping values are scanned, in addition to the node's own expression values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            try
            {
                VisitNodeExpressions(runExternalProcessNode);

                foreach (var inputExpression in runExternalProcessNode.InputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(runExternalProcessNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", runExternalProcessNode);
                throw;
            }
        }


        /// <summary>
        /// Same pattern as the other event-running nodes: node values first, then each non-null
        /// input mapping value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            try
            {
                VisitNodeExpressions(scheduleEventNode);

                foreach (var inputExpression in scheduleEventNode.InputVariableAssignments.AsNullSafe().Select(entry => entry.Value))
                {
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(scheduleEventNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", scheduleEventNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(StartNode startNode)
        {
            try
            {
                VisitNodeExpressions(startNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", startNode);
                throw;
            }
        }


        /// <summary>
        /// Each entry in BooleanExpressions is searched for expression-valued properties, and every
        /// hit is located at this node. A null collection yields nothing beyond the node's own
        /// values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                VisitNodeExpressions(testConditionNode);

                foreach (var booleanExpression in testConditionNode.BooleanExpressions.AsNullSafe())
                {
                    VisitExpressionProperties(booleanExpression, testConditionNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", testConditionNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(TestDecisionNode testDecisionNode)
        {
            try
            {
                VisitNodeExpressions(testDecisionNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", testDecisionNode);
                throw;
            }
        }


        /// <summary>
        /// For each validation, its own expression values are scanned, then those of each of its
        /// conditions, so the usages of one validation stay together in the ordered set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(ValidationNode validationNode)
        {
            try
            {
                VisitNodeExpressions(validationNode);

                // Validations is enumerated directly rather than through AsNullSafe, so it must be
                // non-null here. An exception from it is logged with this node and rethrown.
                foreach (var validation in validationNode.Validations)
                {
                    VisitExpressionProperties(validation, validationNode);

                    // A validation with a null Conditions collection contributes only its own
                    // expression values.
                    foreach (var condition in validation.Conditions.AsNullSafe())
                    {
                        VisitExpressionProperties(condition, validationNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", validationNode);
                throw;
            }
        }


        /// <summary>
        /// Records nothing for this node kind. Its expressions, if any, are not searched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(ReverseNode reverseNode)
        {
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            try
            {
                VisitLookupNode(eventDataLookupNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", eventDataLookupNode);
                throw;
            }
        }


        /// <summary>
        /// After the node's own values, each UI parameter contributes its ValueExpression.
        /// Parameters without one are skipped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(PageInstructionNode pageInstructionNode)
        {
            try
            {
                VisitNodeExpressions(pageInstructionNode);

                foreach (var uiParameterExpression in pageInstructionNode.UiParametersCollection.AsNullSafe())
                {
                    // Only the ValueExpression of each parameter is checked. Other members of the
                    // parameter object are not searched here.
                    if (uiParameterExpression.ValueExpression != null)
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(uiParameterExpression.ValueExpression, new ProcessNodeUsageLocation(pageInstructionNode));
                        uiParameterExpression.ValueExpression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", pageInstructionNode);
                throw;
            }
        }


        /// <summary>
        /// StaticUiParameters entries are key/value pairs. Only the ValueExpression inside each
        /// entry's Value is searched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(UiActionNode uiActionNode)
        {
            try
            {
                VisitNodeExpressions(uiActionNode);

                foreach (var uiParameterExpression in uiActionNode.StaticUiParameters.AsNullSafe())
                {
                    // Both the entry value and its expression must be non-null before a visitor is
                    // built. Either one missing skips that entry silently.
                    if (uiParameterExpression.Value != null && uiParameterExpression.Value.ValueExpression != null)
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(uiParameterExpression.Value.ValueExpression, new ProcessNodeUsageLocation(uiActionNode));
                        uiParameterExpression.Value.ValueExpression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", uiActionNode);
                throw;
            }
        }


        /// <summary>
        /// Runs the full lookup search, then additionally checks DisplayProperty under this node's
        /// location.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                VisitLookupNode(selectOptionsNode);

                // DisplayProperty is used without a null check, so it must be set. An exception
                // here is logged and rethrown after the lookup usages have already been added.
                var findUsageExpressionVisitor = usageExpressionVisitorFactory(selectOptionsNode.DisplayProperty, new ProcessNodeUsageLocation(selectOptionsNode));
                selectOptionsNode.DisplayProperty.Accept(findUsageExpressionVisitor);
                foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", selectOptionsNode);
                throw;
            }
        }


        /// <summary>
        /// Unlike the other mapping-based overloads, this one visits the keys of the parameter
        /// mappings rather than their values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
            try
            {
                VisitNodeExpressions(retrieveEventParametersNode);

                // Select takes entry.Key, so for mappings like A to B only the A side is searched,
                // and each non-null key gets its own visitor.
                foreach (var inputExpression in retrieveEventParametersNode.RetrieveParameterMappings().AsNullSafe().Select(entry => entry.Key))
                {
                    inputExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(retrieveEventParametersNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", retrieveEventParametersNode);
                throw;
            }
        }


        /// <summary>
        /// After the node's own values, each entity expression in EntityExpressions is searched.
        /// Null entries are passed over by NullSafeInvoke.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(SaveNode saveNode)
        {
            try
            {
                VisitNodeExpressions(saveNode);

                foreach (var entityExpression in saveNode.EntityExpressions.AsNullSafe())
                {
                    entityExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(saveNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", saveNode);
                throw;
            }
        }


        /// <summary>
        /// Records nothing for this node kind.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(CommentNode commentNode)
        {
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                VisitNodeExpressions(createFromNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", createFromNode);
                throw;
            }
        }


        /// <summary>
        /// Same as SaveNode: node expression values, then each entity expression, all reported at
        /// this node.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(DeleteNode deleteNode)
        {
            try
            {
                VisitNodeExpressions(deleteNode);

                foreach (var entityExpression in deleteNode.EntityExpressions.AsNullSafe())
                {
                    entityExpression.NullSafeInvoke(expression =>
                    {
                        var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(deleteNode));
                        expression.Accept(findUsageExpressionVisitor);
                        foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", deleteNode);
                throw;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public void Visit(EventLookupNode eventLookupNode)
        {
            try
            {
                VisitLookupNode(eventLookupNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding member usages in node [{0}]", eventLookupNode);
                throw;
            }
        }


        /// <summary>
        /// Shared worker behind most overloads: every IExpression value that
        /// GetPropertyValuesOfType returns for the given object is visited, and all hits are
        /// reported at processNode. The object may differ from processNode, for example a criterion
        /// or validation that belongs to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private void VisitExpressionProperties(object variableAssignmentItem, IProcessNode processNode)
        {
            // A null source object contributes nothing, which lets callers pass optional members
            // such as a missing BooleanExpression without checking first.
            if (variableAssignmentItem != null)
            {
                foreach (var expression in variableAssignmentItem.GetPropertyValuesOfType<IExpression>())
                {
                    // A new visitor is created for every expression because each visitor is bound
                    // to one expression and carries its own FoundUsages. Its results are copied
                    // into the shared set right after Accept.
                    var findUsageExpressionVisitor = usageExpressionVisitorFactory(expression, new ProcessNodeUsageLocation(processNode));
                    expression.Accept(findUsageExpressionVisitor);
                    foundUsages.AddRange(findUsageExpressionVisitor.FoundUsages);
                }
            }
        }


        /// <summary>
        /// Searches the node's own expression-typed values, using the node both as the source of
        /// expressions and as the reported location.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private void VisitNodeExpressions(IProcessNode processNode)
        {
            VisitExpressionProperties(processNode, processNode);
        }


        /// <summary>
        /// Common routine for the lookup-style overloads. It adds node values, then each sort
        /// criterion's expression values, then each filter criterion's, which fixes their order in
        /// the result set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private void VisitLookupNode(LookupNode lookupNode)
        {
            VisitNodeExpressions(lookupNode);

            // Null sort or filter collections are treated as empty, so a lookup with no criteria
            // reports only its node values.
            foreach (var sortCriteria in lookupNode.SortCriteriaCollection.AsNullSafe())
            {
                VisitExpressionProperties(sortCriteria, lookupNode);
            }

            foreach (var booleanExpression in lookupNode.CriteriaCollection.AsNullSafe())
            {
                VisitExpressionProperties(booleanExpression, lookupNode);
            }
        }


        /// <summary>
        /// Builds one grouped usage for an assignment item from two independent searches, one over
        /// its Name and one over its Value. If the name has no hits and the value has two, the
        /// result holds those two value usages and is returned. If neither has hits, or both are
        /// null, it returns null and nothing is recorded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private VariableAssignmentItemUsage FindVariableAssignmentItemUsage(VariableAssignmentItem nodeVariableAssignmentItem, IProcessNode processNode)
        {
            bool foundUsage = false;
            // The usage object is created up front with UsageType.Reference and filled only if a
            // search finds something. Otherwise it is discarded.
            var usage = new VariableAssignmentItemUsage(nodeVariableAssignmentItem, new ProcessNodeUsageLocation(processNode), UsageType.Reference);

            if (nodeVariableAssignmentItem.Name != null)
            {
                // The name gets its own visitor so that its hits can be stored through
                // AddNameUsages, kept apart from the value hits.
                var findUsageExpressionVisitor = usageExpressionVisitorFactory(nodeVariableAssignmentItem.Name, new ProcessNodeUsageLocation(processNode));

                nodeVariableAssignmentItem.Name.Accept(findUsageExpressionVisitor);
                if (findUsageExpressionVisitor.FoundUsages.Any())
                {
                    foundUsage = true;
                    usage.AddNameUsages(findUsageExpressionVisitor.FoundUsages);
                }
            }
            // The value is checked whether or not the name matched, so a single item can carry
            // both name and value usages.
            if (nodeVariableAssignmentItem.Value != null)
            {
                var findUsageExpressionVisitor = usageExpressionVisitorFactory(nodeVariableAssignmentItem.Value, new ProcessNodeUsageLocation(processNode));

                nodeVariableAssignmentItem.Value.Accept(findUsageExpressionVisitor);
                if (findUsageExpressionVisitor.FoundUsages.Any())
                {
                    foundUsage = true;
                    usage.AddValueUsages(findUsageExpressionVisitor.FoundUsages);
                }
            }
            // foundUsage is set only when at least one of the two searches returned hits, which
            // keeps empty groups out of the set.
            return foundUsage ? usage : null;
        }


        /// <summary>
        /// Returns the live internal set rather than a copy, so later Visit calls keep adding to
        /// the same object a caller already holds.
        /// </summary>
        public OrderedHashSet<IFoundUsage> FoundUsages { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return foundUsages; } }


#region Fields


        /// <summary>
        /// Called once per expression with that expression and a location for the current node. The
        /// returned visitor's FoundUsages is read right after Accept.
        /// </summary>
        private readonly Func<IExpression, IUsageLocation, IUsageExpressionVisitor> usageExpressionVisitorFactory;
        /// <summary>
        /// Shared result set filled by every overload. Its order follows the order in which the
        /// visits ran, with node values before item-level usages within each node.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> foundUsages;
#endregion Fields


    }
}
