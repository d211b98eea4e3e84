using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Process;

namespace MiriRa.Localization
{
    /// <summary>
    /// Gets a collection of translation keys found in a process / node
    /// </summary>
    public class ProcessTranslationKeyVisitor : IProcessNodeVisitor
    {
        /// <summary>
        /// The translation keys found
        /// </summary>
        public HashSet<string> TranslationKeys { get; private set; }

        /// <summary>
        /// Ctor of the process translation key visitor
        /// </summary>
        public ProcessTranslationKeyVisitor()
        {
            // The set is created once and never cleared, so one visitor instance accumulates keys
            // across every node it visits; duplicates collapse because it is a set of strings with
            // default ordinal comparison.
            TranslationKeys = new HashSet<string>();
        }

        /// <summary>
        /// Visit an assignment node
        /// </summary>
        /// <param name="assignNode">The assign node</param>
        public void Visit(AssignNode assignNode)
        {
            try
            {
                if (assignNode.Assignments != null)
                {
                    foreach (VariableAssignmentItem assignment in assignNode.Assignments)
                    {
                        // Each assignment value is passed even when null, because
                        // AddExpressionTranslationKeys ignores null expressions itself.
                        AddExpressionTranslationKeys(assignment.Value);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", assignNode);
                // A bare throw keeps the original stack trace; the log call above only records the
                // node, so the caller still sees the failure for this node.
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <summary>
        /// Visit a create node
        /// </summary>
        /// <param name="createNode">The create node</param>
        public void Visit(CreateNode createNode)
        {
            try
            {
                if (createNode.Properties != null)
                {
                    foreach (VariableAssignmentItem assignment in createNode.Properties)
                    {
                        // Property values may be null; the helper skips those rather than
                        // throwing.
                        AddExpressionTranslationKeys(assignment.Value);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", createNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <summary>
        /// Visit a create UI parameters node
        /// </summary>
        /// <param name="createUiParametersNode">The create UI parameters node</param>
        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            try
            {
                if (createUiParametersNode.Parameters != null)
                {
                    foreach (ParameterAssignmentItem parameter in createUiParametersNode.Parameters)
                    {
                        // Null parameter values are tolerated here for the same reason as the
                        // assignment nodes.
                        AddExpressionTranslationKeys(parameter.Value);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", createUiParametersNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <summary>
        /// Visit a custom IL node
        /// </summary>
        /// <param name="customIlNode">The custom IL node</param>
        public void Visit(CustomIlNode customIlNode)
        {
            // no translation keys to find at this time...
        }
        /// <summary>
        /// Visit a data lookup node
        /// </summary>
        /// <param name="dataLookupNode">The data lookup node</param>
        public void Visit(DataLookupNode dataLookupNode)
        {
        }
        /// <summary>
        /// Visit a decision node
        /// </summary>
        /// <param name="decisionNode">The decision node</param>
        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                if (decisionNode.BooleanExpression != null)
                {
                    // Both sides are passed without a null check; a missing side is skipped by the
                    // helper, so a decision with only one side still yields its keys.
                    AddExpressionTranslationKeys(decisionNode.BooleanExpression.LeftHandSideExpression);
                    AddExpressionTranslationKeys(decisionNode.BooleanExpression.RightHandSideExpression);
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", decisionNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit an end node
        /// </summary>
        /// <param name="endNode">The end node</param>
        public void Visit(EndNode endNode)
        {
            // no translation keys on an end node...
        }
        /// <summary>
        /// Visit an evaluation node
        /// </summary>
        /// <param name="evaluationNode">The evaluation node</param>
        public void Visit(EvaluationNode evaluationNode)
        {
            try
            {
                if (evaluationNode.EvaluationExpression != null)
                {
                    AddExpressionTranslationKeys(evaluationNode.EvaluationExpression);
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", evaluationNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <summary>
        /// Visit an execute process node
        /// </summary>
        /// <param name="executeProcessNode">The execute process node</param>
        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                // IsNotEmpty guards the loop, so a node with no input assignments adds nothing and
                // never enumerates Values.
                if (executeProcessNode.InputVariableAssignments.IsNotEmpty())
                {
                    foreach (IExpression expression in executeProcessNode.InputVariableAssignments.Values)
                    {
                        // The explicit null test repeats the helper's own check; removing it would
                        // not change the result.
                        if (expression != null)
                        {
                            AddExpressionTranslationKeys(expression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", executeProcessNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <summary>
        /// Visit a list lookup node
        /// </summary>
        /// <param name="listLookupNode">The list lookup node</param>
        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                VisitLookupNode(listLookupNode);
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", listLookupNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a list management node
        /// </summary>
        /// <param name="listManagementNode">The list management node</param>
        public void Visit(ListManagementNode listManagementNode)
        {
            try
            {
                if (listManagementNode.ListModifierItem != null)
                {
                    AddExpressionTranslationKeys(listManagementNode.ListModifierItem);
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", listManagementNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a raise errors node
        /// </summary>
        /// <param name="raiseErrorsNode">The raise errors node</param>
        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            // no translation keys on an raise errors node...
        }
        /// <summary>
        /// Visit a repeat node
        /// </summary>
        /// <param name="repeatNode">The repeat node</param>
        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // Only While loops carry a condition worth scanning; other loop types are skipped
                // even if a stale WhileCondition object is still attached.
                if (repeatNode.LoopType == LoopType.While && repeatNode.WhileCondition != null)
                {
                    AddExpressionTranslationKeys(repeatNode.WhileCondition.LeftHandSideExpression);
                    // The right-hand side is optional for a while condition, for example a single
                    // boolean variable with nothing to compare it against.
                    if (repeatNode.WhileCondition.RightHandSideExpression != null)
                    {
                        AddExpressionTranslationKeys(repeatNode.WhileCondition.RightHandSideExpression);
                    }
                }
                //no other translation keys for this node
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", repeatNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a run web service node
        /// </summary>
        /// <param name="runWebServiceNode">The run web service node</param>
        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                if (runWebServiceNode.InputVariableAssignments.IsNotEmpty())
                {
                    foreach (IExpression expression in runWebServiceNode.InputVariableAssignments.Values)
                    {
                        if (expression != null)
                        {
                            AddExpressionTranslationKeys(expression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", runWebServiceNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        
        /// <summary>
        /// Visit a run external process
        /// </summary>
        /// <param name="runExternalProcessNode">The run external process node</param>
        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            try
            {
                if (runExternalProcessNode.InputVariableAssignments.IsNotEmpty())
                {
                    foreach (IExpression expression in runExternalProcessNode.InputVariableAssignments.Values)
                    {
                        if (expression != null)
                        {
                            AddExpressionTranslationKeys(expression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", runExternalProcessNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit an schedule event node
        /// </summary>
        /// <param name="scheduleEventNode">The schedule event node</param>
        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            try
            {
                if (scheduleEventNode.InputVariableAssignments.IsNotEmpty())
                {
                    foreach (IExpression expression in scheduleEventNode.InputVariableAssignments.Values)
                    {
                        if (expression != null)
                        {
                            AddExpressionTranslationKeys(expression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", scheduleEventNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a run event node
        /// </summary>
        /// <param name="runEventNode">The run event node</param>
        public void Visit(RunEventNode runEventNode)
        {
            try
            {
                if (runEventNode.InputVariableAssignments.IsNotEmpty())
                {
                    foreach (IExpression expression in runEventNode.InputVariableAssignments.Values)
                    {
                        if (expression != null)
                        {
                            AddExpressionTranslationKeys(expression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", runEventNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a run asynchronous event node
        /// </summary>
        /// <param name="runAsynchronousEventNode">The run asynchronous event node</param>
        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            try
            {
                if (runAsynchronousEventNode.InputVariableAssignments.IsNotEmpty())
                {
                    foreach (IExpression expression in runAsynchronousEventNode.InputVariableAssignments.Values)
                    {
                        if (expression != null)
                        {
                            AddExpressionTranslationKeys(expression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", runAsynchronousEventNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a start node
        /// </summary>
        /// <param name="startNode">The start node</param>
        public void Visit(StartNode startNode)
        {
            // no translation keys on an start node...
        }
        /// <summary>
        /// Visit a test condition node
        /// </summary>
        /// <param name="testConditionNode">The test condition node</param>
        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                // Each condition contributes both sides; null sides are skipped inside
                // AddBooleanExpressionExpressions.
                if (testConditionNode.BooleanExpressions.IsNotEmpty())
                {
                    foreach (BooleanExpression booleanExpression in testConditionNode.BooleanExpressions)
                    {
                        AddBooleanExpressionExpressions(booleanExpression);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", testConditionNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a test decision node
        /// </summary>
        /// <param name="testDecisionNode">The test decision node</param>
        public void Visit(TestDecisionNode testDecisionNode)
        {
        }
        /// <summary>
        /// Visit a validation node
        /// </summary>
        /// <param name="validationNode">The validation node</param>
        public void Visit(ValidationNode validationNode)
        {
            try
            {
                if (validationNode.Validations != null)
                {
                    // All conditions of all validations are gathered first and error messages
                    // second; the order does not affect the result because keys go into a set.
                    foreach (BooleanExpression booleanExpression in validationNode.Validations.SelectMany(validation => validation.Conditions))
                    {
                        AddBooleanExpressionExpressions(booleanExpression);
                    }

                    foreach (ExpressionProcessValidation validation in validationNode.Validations)
                    {
                        // A validation without an error message passes null, which the helper
                        // ignores.
                        AddExpressionTranslationKeys(validation.ErrorMessage);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", validationNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a reverse node
        /// </summary>
        /// <param name="reverseNode">The reverse node</param>
        public void Visit(ReverseNode reverseNode)
        {
            // no translation keys...
        }
        /// <summary>
        /// Visit an event data lookup node
        /// </summary>
        /// <param name="eventDataLookupNode"></param>
        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
        }
        /// <summary>
        /// Visit a page instruction
        /// </summary>
        /// <param name="pageInstructionNode"></param>
        public void Visit(PageInstructionNode pageInstructionNode)
        {
            try
            {
                // The three expressions may each be null; no check is needed because the helper
                // skips nulls.
                AddExpressionTranslationKeys(pageInstructionNode.ValueExpression);
                AddExpressionTranslationKeys(pageInstructionNode.NotificationTitle);
                AddExpressionTranslationKeys(pageInstructionNode.NotificationMessage);
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", pageInstructionNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a UI action node
        /// </summary>
        /// <param name="uiActionNode"></param>
        public void Visit(UiActionNode uiActionNode)
        {
            try
            {
                AddExpressionTranslationKeys(uiActionNode.ValueExpression);
                // Only static parameters edited as free text are scanned; any other editor type is
                // skipped even if it holds an expression, so keys used there are not collected.
                if (!uiActionNode.StaticUiParameters.IsNullOrEmpty())
                {
                    foreach (var parameter in uiActionNode.StaticUiParameters)
                    {
                        // EditorType is compared with ordinal, case-sensitive equality, so a
                        // differently cased name does not match.
                        if (parameter.Value.ValueExpression !=null && 
                            (parameter.Value.EditorType == "AlphaNumericTextBox" || parameter.Value.EditorType == "TextBox"))
                        {
                            AddExpressionTranslationKeys(parameter.Value.ValueExpression);
                        }
                    }
                }
                // Behavior parameter values are expressions themselves, unlike static parameters,
                // which wrap the expression in ValueExpression.
                if (!uiActionNode.BehaviorParameters.IsNullOrEmpty())
                {
                    foreach (var parameter in uiActionNode.BehaviorParameters)
                    {
                        if (parameter.Value != null)
                        {
                            AddExpressionTranslationKeys(parameter.Value);
                        }
                    }
                }
                if (!uiActionNode.DynamicUiParametersBuilderCollection.IsNullOrEmpty())
                {
                    foreach (var parameter in uiActionNode.DynamicUiParametersBuilderCollection)
                    {
                        if (parameter.ValueExpression != null)
                        {
                            AddExpressionTranslationKeys(parameter.ValueExpression);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", uiActionNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visit a UI editor lookup node
        /// </summary>
        /// <param name="selectOptionsNode"></param>
        public void Visit(SelectOptionsNode selectOptionsNode)
        {
        }
        /// <summary>
        /// Visits retrieve event parameter node
        /// </summary>
        /// <param name="retrieveEventParametersNode"></param>
        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
        }
        /// <summary>
        /// Visits save node
        /// </summary>
        /// <param name="saveNode"></param>
        public void Visit(SaveNode saveNode)
        {
        }
        /// <summary>
        /// Visits delete node
        /// </summary>
        /// <param name="deleteNode"></param>
        public void Visit(DeleteNode deleteNode)
        {
        }

        /// <summary>
        /// Visit an event lookup node
        /// </summary>
        /// <param name="eventLookupNode"></param>
        public void Visit(EventLookupNode eventLookupNode)
        {
            try
            {
                VisitLookupNode(eventLookupNode);
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for node [{0}]", eventLookupNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }
        /// <summary>
        /// Visits Comment node
        /// </summary>
        /// <param name="commentNode"></param>
        public void Visit(CommentNode commentNode)
        {
        }
        /// <summary>
        /// Visits CreateFromNode
        /// </summary>
        /// <param name="createFromNode"></param>
        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                if (createFromNode.FromExpression != null)
                {
                    AddExpressionTranslationKeys(createFromNode.FromExpression);
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "extracting translation keys for [{0}]", createFromNode);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <summary>
        /// Visits a lookup node, extracting the translation keys from the lookup node criteria expressions
        /// </summary>
        /// <param name="lookupNode">the lookup node</param>
        private void VisitLookupNode(LookupNode lookupNode)
        {
            // Only the right-hand side of each criterion is scanned; the left-hand side is not
            // searched for keys.
            if (lookupNode.CriteriaCollection.IsNotEmpty())
            {
                foreach (BooleanExpression booleanExpression in lookupNode.CriteriaCollection)
                {
                    if (booleanExpression.RightHandSideExpression != null)
                    {
                        AddExpressionTranslationKeys(booleanExpression.RightHandSideExpression);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the translation keys from the specified expression and adds to our list of translation keys found
        /// </summary>
        /// <param name="expression"></param>
        private void AddExpressionTranslationKeys(IExpression expression)
        {
            // A null expression is a no-op, which lets callers pass optional expressions straight
            // through.
            if (expression != null)
            {
                // A fresh expression visitor per expression keeps its key set separate; the
                // results are merged into this visitor's set, so duplicates across expressions
                // collapse.
                ExpressionTranslationKeyVisitor expressionVisitor = new ExpressionTranslationKeyVisitor();
                expression.Accept(expressionVisitor);

                TranslationKeys.UnionWith(expressionVisitor.TranslationKeys);
            }
        }

        /// <summary>
        /// Extracts the LHS and RHS translation keys of this boolean expression
        /// </summary>
        /// <param name="booleanExpression"></param>
        private void AddBooleanExpressionExpressions(BooleanExpression booleanExpression)
        {
            // Either side may be null on its own; each is checked separately so one missing side
            // does not stop the other being scanned.
            if (booleanExpression.LeftHandSideExpression != null)
            {
                AddExpressionTranslationKeys(booleanExpression.LeftHandSideExpression);
            }
            if (booleanExpression.RightHandSideExpression != null)
            {
                AddExpressionTranslationKeys(booleanExpression.RightHandSideExpression);
            }
        }
    }
}
