/*
 * Searches the expressions, names and texts held by process editor nodes for a term. It collects
 * one ExpressionSearchResult per match, holding the node, a readable text with the matching words
 * wrapped in single quotes, and the node's own text. A caller builds the visitor with the term,
 * passes it to nodes through the IProcessNodeVisitor Visit overloads, and then reads Results,
 * which grows with every node visited and is not cleared here. Each Visit overload picks out its
 * node's relevant parts and hands them to shared private helpers, which test them against one
 * case-insensitive word pattern built from the term, then format and append a result. Three node
 * kinds add nothing, and every other overload logs and rethrows any exception raised while
 * inspecting its node.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Renravel.Common;
    using Renravel.Common.Utility;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Renravel.UI.Common.UserControls.Shapes;

    /// <summary>
    /// Search visitor to find an expression in a process
    /// </summary>
    public class ProcessNodeExpressionSearchVisitor : IProcessNodeVisitor
    {
        /// <summary>
        /// Gets or sets the search term
        /// </summary>
        public string SearchTerm
        {
            // The getter returns the raw term. searchRegEx is rebuilt only through the setter, so
            // the term and the pattern stay in step as long as the field is not written directly.
            get => this.searchTerm;
            set
            {
                this.searchTerm = value;
                // The pattern captures the whole word around the term: \w* on each side takes
                // adjacent letters, digits and underscores, and Regex.Escape makes characters such
                // as '.' or '(' in the term literal. With the term "count", the text "LineCount +
                // 1" yields the single match "LineCount". Regex.Escape throws on null, so the term
                // must not be null.
                this.searchRegEx = $@"(\w*{Regex.Escape(this.SearchTerm)}\w*)";
            }
        }

        /// <summary>
        /// Gets the results of the search
        /// </summary>
        public IEnumerable<ExpressionSearchResult> Results => this.results;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessNodeExpressionSearchVisitor"/> class.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        public ProcessNodeExpressionSearchVisitor(string searchTerm)
        {
            // Setting the term through the property rather than the field is what builds
            // searchRegEx before any Visit call reads it.
            this.SearchTerm = searchTerm;
            // The list is created once per visitor, and results from all visited nodes accumulate
            // in it in visiting order, duplicates included.
            this.results = new List<ExpressionSearchResult>();
        }

        /// <summary>
        /// Visits the specified Assign node
        /// </summary>
        public void Visit(AssignNode assignNode)
        {
            try
            {
                // This is the only call where assignments are searched by variable name as well as
                // by value, since searchNames is true here; every other assignment lookup matches
                // the assigned value only.
                this.AddVariableAssignments(assignNode, assignNode.Assignments, true);
            }
            catch (Exception ex)
            {
                // The node is logged as context and `throw;` rethrows the same exception with its
                // original stack trace, so a failure on one node stops the caller's traversal
                // unless the caller catches it. The same pattern closes every other Visit overload
                // that does work.
                ExceptionLogger.LogException(ex, "visiting the [{0}]", assignNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified Create node
        /// </summary>
        public void Visit(CreateNode createNode)
        {
            try
            {
                // The target variable is quoted inside the node's default text, while each
                // property assignment below yields its own "name = value" result, so one node can
                // produce several results.
                this.AddIfHasMatches(createNode, createNode.TargetVariable);
                this.AddVariableAssignments(createNode, createNode.Properties);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", createNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified CreateUiParametersNode
        /// </summary>
        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
            try
            {
                // Same shape as create nodes: the target variable is quoted in the default text
                // and each parameter assignment becomes a separate result.
                this.AddIfHasMatches(createUiParametersNode, createUiParametersNode.TargetVariable);
                this.AddVariableAssignments(createUiParametersNode, createUiParametersNode.Parameters);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", createUiParametersNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified CustomIlNode node
        /// </summary>
        public void Visit(CustomIlNode customIlNode)
        {
            try
            {
                // Each line of the IL text is checked separately, so a multi-line body yields one
                // result per matching line rather than one for the whole block.
                this.AddNodeTextWithColorLineEndings(customIlNode.IlText, customIlNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", customIlNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified DataLookupNode
        /// </summary>
        public void Visit(DataLookupNode dataLookupNode)
        {
            try
            {
                // Data lookups contribute their target variable, every criterion with a binary
                // operator and any dynamic sort criteria, all through the shared lookup helpers.
                this.AddVariableOriginatingLookupNode(dataLookupNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", dataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified DecisionNode
        /// </summary>
        public void Visit(DecisionNode decisionNode)
        {
            try
            {
                // Both sides of the decision's condition are searched here, unlike lookup
                // criteria, where only the right-hand side is searched.
                this.AddBooleanExpression(decisionNode.BooleanExpression, decisionNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", decisionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified End node
        /// </summary>
        public void Visit(EndNode endNode)
        {
            // Not used
        }

        /// <summary>
        /// Visits the specified EvaluationNode
        /// </summary>
        public void Visit(EvaluationNode evaluationNode)
        {
            try
            {
                this.AddIfHasMatches(evaluationNode, evaluationNode.TargetVariable);
                // The evaluation expression is searched in its string form, line by line, so a
                // match appears as that line with the matching words quoted.
                this.AddNodeTextWithColorLineEndings(Convert.ToString(evaluationNode.EvaluationExpression), evaluationNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", evaluationNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified ExecuteProcessNode node
        /// </summary>
        public void Visit(ExecuteProcessNode executeProcessNode)
        {
            try
            {
                // The label lambda runs only after a match and builds its text from the node
                // itself, so the result reads, for example, "Result named as 'Total'" rather than
                // the node's default text.
                this.AddIfHasMatches(executeProcessNode, executeProcessNode.TargetVariable, node => $"Result named as '{node.TargetVariable}'");
                this.AddIfHasMatches(executeProcessNode, executeProcessNode.ModelVariableExpression, node => $"On the instance '{node.ModelVariableExpression}'");
                this.AddVariableAssignments(executeProcessNode, executeProcessNode.InputVariableAssignments);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", executeProcessNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified listLookupNode
        /// </summary>
        public void Visit(ListLookupNode listLookupNode)
        {
            try
            {
                this.AddLookupNode(listLookupNode);
                // The array pools the two expressions: every word found in either one is quoted in
                // the node's default text, and a single result is added however many of them
                // match.
                this.AddNodeTextIfExpressionHasMatches(listLookupNode, new IExpression[] { listLookupNode.Source, listLookupNode.TargetVariable });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", listLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified ListManagementNode
        /// </summary>
        public void Visit(ListManagementNode listManagementNode)
        {
            try
            {
                // Same pooled approach as for list lookups, so these two expressions add at most
                // one result per node.
                this.AddNodeTextIfExpressionHasMatches(listManagementNode, new IExpression[] { listManagementNode.DestinationListVariable, listManagementNode.ListModifierItem });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", listManagementNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified RaiseErrorsNode
        /// </summary>
        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
            // Not used
        }

        /// <summary>
        /// Visits the specified RepeatNode node
        /// </summary>
        public void Visit(RepeatNode repeatNode)
        {
            try
            {
                // Either part of a repeat node may be absent, so each one is searched only when it
                // is set; a node with both parts set can add two or more results.
                if (repeatNode.EnumerationSource != null)
                {
                    this.AddNodeTextIfExpressionHasMatches(repeatNode, new IExpression[] { repeatNode.EnumerationSource, repeatNode.TargetVariable });
                }

                if (repeatNode.WhileCondition != null)
                {
                    this.AddBooleanExpression(repeatNode.WhileCondition, repeatNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", repeatNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified RunEventNode node
        /// </summary>
        public void Visit(RunEventNode runEventNode)
        {
            try
            {
                // With no label function, an event source match is shown through the node's
                // default text, while user and date matches get their own labelled texts.
                this.AddIfHasMatches(runEventNode, runEventNode.EventSourceVariable);
                this.AddIfHasMatches(runEventNode, runEventNode.UserVariable, node => $"User: '{node.UserVariable}'");
                this.AddIfHasMatches(runEventNode, runEventNode.EffectiveDate, node => $"Date: '{node.EffectiveDate}'");
                this.AddVariableAssignments(runEventNode, runEventNode.InputVariableAssignments);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", runEventNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified RunAsynchronousEventNode node
        /// </summary>
        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
            try
            {
                // Unlike the synchronous event visit, this one has no user field and adds a
                // labelled priority result instead.
                this.AddIfHasMatches(runAsynchronousEventNode, runAsynchronousEventNode.EventSourceVariable);
                this.AddIfHasMatches(runAsynchronousEventNode, runAsynchronousEventNode.EffectiveDate, node => $"Date: '{node.EffectiveDate}'");
                this.AddIfHasMatches(runAsynchronousEventNode, runAsynchronousEventNode.ExecutionPriority, node => $"Priority: '{node.ExecutionPriority}'");
                this.AddVariableAssignments(runAsynchronousEventNode, runAsynchronousEventNode.InputVariableAssignments);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", runAsynchronousEventNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified RunWebServiceNode node
        /// </summary>
        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                this.AddIfHasMatches(runWebServiceNode, runWebServiceNode.TargetVariable, node => $"Result named as '{node.TargetVariable}'");
                this.AddVariableAssignments(runWebServiceNode, runWebServiceNode.InputVariableAssignments);
                // Input and output assignments go through the same helper, so a result does not
                // say which direction it came from; each matching item reads "name = value".
                this.AddVariableAssignments(runWebServiceNode, runWebServiceNode.OutputVariableAssignments);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", runWebServiceNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified RunExternalProcessNode node
        /// </summary>
        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            try
            {
                this.AddIfHasMatches(runExternalProcessNode, runExternalProcessNode.TargetVariable, node => $"Result named as '{node.TargetVariable}'");
                this.AddVariableAssignments(runExternalProcessNode, runExternalProcessNode.InputVariableAssignments);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", runExternalProcessNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified ScheduleEventNode node
        /// </summary>
        public void Visit(ScheduleEventNode scheduleEventNode)
        {
            try
            {
                // Every part here has a label, so the event source is shown as "From '<source>'"
                // rather than through the node's default text.
                this.AddIfHasMatches(scheduleEventNode, scheduleEventNode.EventSourceVariable, node => $"From '{node.EventSourceVariable}'");
                this.AddIfHasMatches(scheduleEventNode, scheduleEventNode.EffectiveDate, node => $"On '{node.EffectiveDate}'");
                this.AddIfHasMatches(scheduleEventNode, scheduleEventNode.UserVariable, node => $"Using user '{node.UserVariable}'");
                this.AddVariableAssignments(scheduleEventNode, scheduleEventNode.InputVariableAssignments);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", scheduleEventNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified StartNode node
        /// </summary>
        public void Visit(StartNode startNode)
        {
            try
            {
                // Each input or output variable definition is checked by its identifier. A match
                // yields a label such as "<friendly type name>: 'Total'", so one start node can
                // add a result per matching variable.
                foreach (IVariableDefinition inputOutputVariableDefinition in startNode.InputOutputVariableDefinitions)
                {
                    // These locals are what the label lambda captures. The lambda runs
                    // synchronously inside AddIfHasMatches, within this iteration.
                    var processVariableId = inputOutputVariableDefinition.VariableId;
                    var processVariableType = inputOutputVariableDefinition.VariableType;
                    this.AddIfHasMatches(startNode, inputOutputVariableDefinition.VariableId, node => $"{EnumFriendlyNameRetriever.RetrieveFriendlyName(processVariableType)}: '{processVariableId}'");
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", startNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified TestConditionNode
        /// </summary>
        public void Visit(TestConditionNode testConditionNode)
        {
            try
            {
                // The condition's name is searched first, then every boolean expression, with both
                // of its sides searched.
                this.AddIfHasMatches(testConditionNode, testConditionNode.Name, node => $"'{node.Name}'");
                foreach (BooleanExpression booleanExpression in testConditionNode.BooleanExpressions)
                {
                    this.AddBooleanExpression(booleanExpression, testConditionNode);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", testConditionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified TestDecisionNode
        /// </summary>
        public void Visit(TestDecisionNode testDecisionNode)
        {
            try
            {
                // TestConditionVariable is dereferenced without a null check, so a node without
                // one throws, and the catch below logs and rethrows.
                this.AddIfHasMatches(testDecisionNode, testDecisionNode.TestConditionVariable.VariableId, node => $"'{node.TestConditionVariable.VariableId}'");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", testDecisionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified ValidationNode
        /// </summary>
        public void Visit(ValidationNode validationNode)
        {
            try
            {
                // Each validation contributes up to three labelled results, for Name, ErrorMessage
                // and ErrorFix, plus one per matching condition. All of them are attributed to the
                // validation node itself.
                foreach (ExpressionProcessValidation expressionProcessValidation in validationNode.Validations)
                {
                    // The labels are built from these locals, which hold the strings read before
                    // the calls, rather than from the loop variable.
                    var validationName = expressionProcessValidation.Name;
                    var processValidationErrorMessage = expressionProcessValidation.ErrorMessage;
                    var processValidationErrorFix = expressionProcessValidation.ErrorFix;
                    this.AddIfHasMatches(validationNode, expressionProcessValidation.Name, node => $"Validation: '{validationName}'");
                    this.AddIfHasMatches(validationNode, expressionProcessValidation.ErrorMessage, node => $"Message: '{processValidationErrorMessage}'");
                    this.AddIfHasMatches(validationNode, expressionProcessValidation.ErrorFix, node => $"Fix: '{processValidationErrorFix}'");
                    foreach (BooleanExpression booleanExpression in expressionProcessValidation.Conditions)
                    {
                        this.AddBooleanExpression(booleanExpression, validationNode);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", validationNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified Reverse
        /// </summary>
        public void Visit(ReverseNode reverseNode)
        {
            // Not used
        }

        /// <summary>
        /// Visits the specified EventDataLookupNode
        /// </summary>
        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
            try
            {
                this.AddVariableOriginatingLookupNode(eventDataLookupNode);
                this.AddIfHasMatches(eventDataLookupNode, eventDataLookupNode.UiEventVariable, node => $"Using event instance '{node.UiEventVariable}'");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", eventDataLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified PageInstructionNode
        /// </summary>
        public void Visit(PageInstructionNode pageInstructionNode)
        {
            try
            {
                // Each label shows the whole expression, not just the matched word, and puts no
                // quotes around it.
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.UiParametersExpression, node => $"UI parameters: {node.UiParametersExpression}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.LocaleExpression, node => $"Locale: {node.LocaleExpression}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.ThemeExpression, node => $"Theme: {node.ThemeExpression}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.ViewElementsExpression, node => $"UI parameters: {node.ValueExpression}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.FilesExpression, node => $"Theme: {node.FilesExpression}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.NotificationTitle, node => $"Notification title: {node.NotificationTitle}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.NotificationMessage, node => $"Notification message: {node.NotificationMessage}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.NotificationDuration, node => $"Notification duration: {node.NotificationDuration}");
                this.AddIfHasMatches(pageInstructionNode, pageInstructionNode.TargetElementIdSuffixExpression, node => $"Target element ID suffix: {node.TargetElementIdSuffixExpression}");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", pageInstructionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified UiActionNode
        /// </summary>
        public void Visit(UiActionNode uiActionNode)
        {
            try
            {
                this.AddIfHasMatches(uiActionNode, uiActionNode.DynamicUiParametersExpression, node => $"UI parameters: {node.DynamicUiParametersExpression}");
                this.AddIfHasMatches(uiActionNode, uiActionNode.ViewElementExpression, node => $"View Element: {node.ViewElementExpression}");
                this.AddIfHasMatches(uiActionNode, uiActionNode.ViewElementsExpression, node => $"View Elements: {node.ViewElementsExpression}");
                this.AddIfHasMatches(uiActionNode, uiActionNode.ValueExpression, node => $"Value: {node.ValueExpression}");
                this.AddIfHasMatches(uiActionNode, uiActionNode.FilesExpression, node => $"Files: {node.FilesExpression}");
                this.AddIfHasMatches(uiActionNode, uiActionNode.SelectedViewElementIdSuffixExpression, node => $"Target element ID suffix: {node.SelectedViewElementIdSuffixExpression}");
                // Static parameters are keyed by name. Only each parameter's value expression is
                // searched; the key itself is never tested.
                if (uiActionNode.StaticUiParameters != null && uiActionNode.StaticUiParameters.Count > 0)
                {
                    foreach (KeyValuePair<string, UiActionNodeStaticUiParameterFieldNameExpression> staticUiParameter in uiActionNode.StaticUiParameters)
                    {
                        // The editor type decides whether a value is searched. The listed choosers
                        // and the toggle are skipped, and any other editor type, including one not
                        // listed, falls through to default and is searched.
                        string parameterType = staticUiParameter.Value.EditorType;
                        switch (parameterType)
                        {
                            case "IconChooser":
                            case "MaskChooser":
                            case "ColorChooser":
                            case "YesNoToggle":
                            case "ViewChooser":
                            case "ResourceChooser":
                                // Do not display search results for these, since the value is not displayed directly
                                break;
                            default:
                                this.AddIfHasMatches(uiActionNode, staticUiParameter.Value.ValueExpression, node => $"Static Ui Parameter: {node.ValueExpression}");
                                break;
                        }
                    }
                }

                // Null and empty collections are both skipped before iterating.
                if (uiActionNode.BehaviorParameters != null && uiActionNode.BehaviorParameters.IsNotEmpty())
                {
                    foreach (var behaviorParameter in uiActionNode.BehaviorParameters)
                    {
                        // The label shows the whole parameter value that matched, not only the
                        // matched word. The dictionary key is not searched.
                        this.AddIfHasMatches(uiActionNode, behaviorParameter.Value, node => $"Behavior parameter: {behaviorParameter.Value}");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", uiActionNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified SelectOptionsNode
        /// </summary>
        public void Visit(SelectOptionsNode selectOptionsNode)
        {
            try
            {
                // The shared lookup handling adds binary criteria and dynamic sort criteria before
                // the display property and source list are checked.
                this.AddLookupNode(selectOptionsNode);
                this.AddIfHasMatches(selectOptionsNode, selectOptionsNode.DisplayProperty, node => $"Display property: '{node.DisplayProperty}'");
                // The display property and source list labels show the whole expression inside
                // quotes.
                this.AddIfHasMatches(selectOptionsNode, selectOptionsNode.SourceList, node => $"Source list: '{node.SourceList}'");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", selectOptionsNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified RetrieveEventParametersNode
        /// </summary>
        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
            try
            {
                this.AddIfHasMatches(retrieveEventParametersNode, retrieveEventParametersNode.UiEventVariable, node => $"Using event instance '{node.UiEventVariable}'");
                // Each mapping pairs an expression with the variable it fills. Only the expression
                // is searched, but the result shows both, for example "'EventDate' = StartDate".
                foreach (KeyValuePair<IExpression, IVariableDefinition> parameterMapping in retrieveEventParametersNode.RetrieveParameterMappings())
                {
                    this.AddIfHasMatches(retrieveEventParametersNode, parameterMapping.Key, node => $"'{parameterMapping.Key}' = {parameterMapping.Value.VariableId}");
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", retrieveEventParametersNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified SaveNode node
        /// </summary>
        public void Visit(SaveNode saveNode)
        {
            // The node is copied to a local that the lambdas capture. The lambdas run inside
            // AddIfHasMatches before it returns, so the copy and the parameter refer to the same
            // node.
            var saveNodeRef = saveNode;
            try
            {
                // CurrentUserVariable is dereferenced without a null check, so a missing user
                // variable throws here, and the catch below logs and rethrows.
                this.AddIfHasMatches(saveNodeRef, saveNodeRef.CurrentUserVariable.VariableId, node => $"Save entities using user '{saveNodeRef.CurrentUserVariable.VariableId}'");
                foreach (IExpression entity in saveNodeRef.EntityExpressions)
                {
                    // The lambda reads this per-iteration copy, which gives results such as "Save
                    // 'Customer'" for each matching entity expression.
                    var tempEntity = entity;
                    this.AddIfHasMatches(saveNodeRef, entity, node => $"Save '{tempEntity}'");
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", saveNodeRef);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified CommentNode
        /// </summary>
        public void Visit(CommentNode commentNode)
        {
            try
            {
                // Comment text is searched line by line, like IL text, so a match shows only the
                // matching line with the matching words quoted.
                this.AddNodeTextWithColorLineEndings(commentNode.Comment, commentNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", commentNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified CreateFrom node
        /// </summary>
        public void Visit(CreateFromNode createFromNode)
        {
            try
            {
                // The compound |= evaluates both searches whatever the first one returns. This is
                // needed because both match lists feed the highlighting below, and both out
                // variables must be assigned.
                var hasMatches = this.ExpressionHasMatches(createFromNode.FromExpression, out var fromMatches);
                hasMatches |= this.ExpressionHasMatches(createFromNode.TargetVariable, out var targetMatches);
                if (hasMatches)
                {
                    // Union keeps each distinct word once (by ordinal comparison), so a word found
                    // in both expressions is passed to the highlighting a single time.
                    string text = this.HighlightMatches(createFromNode.DefaultNodeText, fromMatches.Union(targetMatches));
                    this.AddResult(createFromNode, text);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", createFromNode);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified Delete node
        /// </summary>
        public void Visit(DeleteNode deleteNode)
        {
            var deleteNodeRef = deleteNode;
            try
            {
                // As with save nodes, the user variable is read without a null check, and each
                // matching entity expression adds its own "Delete '<entity>'" result.
                this.AddIfHasMatches(deleteNodeRef, deleteNodeRef.CurrentUserVariable.VariableId, node => $"Delete entities using user '{deleteNodeRef.CurrentUserVariable.VariableId}'");
                foreach (IExpression entity in deleteNodeRef.EntityExpressions)
                {
                    var tempEntity = entity;
                    this.AddIfHasMatches(deleteNodeRef, entity, node => $"Delete '{tempEntity}'");
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", deleteNodeRef);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified EventLookupNode
        /// </summary>
        public void Visit(EventLookupNode eventLookupNode)
        {
            try
            {
                // Event lookups share the data lookup path: the target variable first, then the
                // criteria and any dynamic sort criteria.
                this.AddVariableOriginatingLookupNode(eventLookupNode);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the [{0}]", eventLookupNode);
                throw;
            }
        }

        /// <summary>
        /// Adds a lookup node to the results
        /// </summary>
        /// <param name="node">The node</param>
        private void AddVariableOriginatingLookupNode(VariableOriginatingLookupNode node)
        {
            // The target variable result, if there is one, is added before the criteria results,
            // which fixes the order of results for a single node.
            this.AddIfHasMatches(node, node.TargetVariable);
            this.AddLookupNode(node);
        }

        /// <summary>
        /// Adds a lookup node to the results
        /// </summary>
        /// <param name="node">The lookup node</param>
        private void AddLookupNode(LookupNode node)
        {
            // Only criteria with one of the nine comparison operators accepted by IsOperatorBinary
            // are searched. Where is deferred, so the filter runs as the loop enumerates the
            // collection.
            var booleanExpressions = node.CriteriaCollection.Where(this.IsOperatorBinary);
            foreach (BooleanExpression booleanExpression in booleanExpressions)
            {
                // Passing false limits the search to the right-hand side of each criterion. The
                // left side still appears in the result text, but unquoted.
                this.AddBooleanExpression(booleanExpression, node, false);
            }

            // Static sort criteria are not searched at all; the property name and order expression
            // are checked only when sorting is dynamic.
            if (node.IsSortCriteriaDynamic)
            {
                foreach (SortCriteria sortCriteria in node.SortCriteriaCollection)
                {
                    var sortCriteriaProperty = sortCriteria.PropertyName;
                    var sortDynamicOrder = sortCriteria.DynamicOrderExpression;
                    // These calls use the one-argument ExpressionHasMatches, which only reports a
                    // match, so the text below quotes the whole property or order text rather than
                    // just the matched words.
                    var sortCriteriaPropertyMatches = this.ExpressionHasMatches(sortCriteria.PropertyName);
                    var sortCriteriaDynamicOrderMatches = this.ExpressionHasMatches(sortCriteria.DynamicOrderExpression);
                    if (sortCriteriaPropertyMatches || sortCriteriaDynamicOrderMatches)
                    {
                        // Quotes wrap whichever part matched, as a whole. With the term "date",
                        // property "StartDate" and order "Ascending", the text is "Sort by
                        // 'StartDate' in Dynamic (Ascending) order".
                        string text = $"Sort by {(sortCriteriaPropertyMatches ? "'" : string.Empty)}{sortCriteriaProperty}{(sortCriteriaPropertyMatches ? "'" : string.Empty)} in Dynamic ({(sortCriteriaDynamicOrderMatches ? "'" : string.Empty)}{sortDynamicOrder}{(sortCriteriaDynamicOrderMatches ? "'" : string.Empty)}) order";
                        this.AddResult(node, text);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a boolean expression to the results if it has matches
        /// </summary>
        /// <param name="booleanExpression">The boolean expression</param>
        /// <param name="node">The node</param>
        /// <param name="searchLeftHandSide">Whether to search the left hand side</param>
        private void AddBooleanExpression(BooleanExpression booleanExpression, IProcessNode node, bool searchLeftHandSide = true)
        {
            // The right-hand side is always searched, whatever searchLeftHandSide says.
            bool hasMatches = this.ExpressionHasMatches(booleanExpression.RightHandSideExpression, out var rightMatches);
            bool leftHandSideHasMatches = false;
            IEnumerable<string> leftMatches = Enumerable.Empty<string>();
            // The left side is tested only when searchLeftHandSide is true. Otherwise && skips the
            // call, and leftMatches stays empty.
            if (searchLeftHandSide && this.ExpressionHasMatches(booleanExpression.LeftHandSideExpression, out leftMatches))
            {
                hasMatches = true;
                leftHandSideHasMatches = true;
            }

            if (hasMatches)
            {
                // A new converter turns the operator enum into readable text. The result is typed
                // object and is inserted into the text by string interpolation.
                object operatorText = new BooleanOperatorToReadableStringConverter().Convert(booleanExpression.OperatorType, typeof(string), null, null);
                string leftHandSide = Convert.ToString(booleanExpression.LeftHandSideExpression);
                // The left side is quoted word by word from its own match list, while the right
                // side goes through ReturnMatches, which quotes every pattern match; a side with
                // no match is shown as is. With the term "total", left "Order.Total" and right
                // "SubTotal" give "Order.'Total' <operator text> 'SubTotal'".
                string leftHandSideText = leftHandSideHasMatches ? this.HighlightMatches(leftHandSide, leftMatches) : leftHandSide;
                string rightHandSideText = this.ReturnMatches(Convert.ToString(booleanExpression.RightHandSideExpression));
                string text = $"{leftHandSideText} {operatorText} {rightHandSideText}";
                this.AddResult(node, text);
            }
        }

        /// <summary>
        /// Determines whether's the is operator binary
        /// </summary>
        /// <param name="booleanExpression">The boolean expression</param>
        /// <returns>True if the operator is binary, otherwise false</returns>
        private bool IsOperatorBinary(BooleanExpression booleanExpression)
        {
            // This overload adapts the check so it can serve as the Where predicate in
            // AddLookupNode.
            return this.IsOperatorBinary(booleanExpression.OperatorType);
        }

        /// <summary>
        /// Determines whether's the operator's binary
        /// </summary>
        /// <param name="operatorType">The boolean operator</param>
        /// <returns>True if binary, otherwise false</returns>
        private bool IsOperatorBinary(BooleanOperatorType operatorType)
        {
            // The nine comparison operators listed, which take a right-hand operand, return true.
            // Any other operator value returns false and is excluded from lookup criteria
            // searches.
            switch (operatorType)
            {
                case BooleanOperatorType.IsEqualTo:
                case BooleanOperatorType.IsNotEqualTo:
                case BooleanOperatorType.IsGreaterThan:
                case BooleanOperatorType.IsGreaterThanOrEqualTo:
                case BooleanOperatorType.IsLessThan:
                case BooleanOperatorType.IsLessThanOrEqualTo:
                case BooleanOperatorType.Contains:
                case BooleanOperatorType.StartsWith:
                case BooleanOperatorType.EndsWith:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether's the expression has matches
        /// </summary>
        /// <param name="expression">The text</param>
        /// <param name="text">The text</param>
        /// <param name="textToModify">The string to modify if provided, otherwise the text</param>
        /// <returns>True if has matches, otherwise false</returns>
        private bool TextHasMatches(string expression, out string text, string textToModify = null)
        {
            // Same pattern as searchRegEx, rebuilt from the current term on each call.
            string pattern = $@"(\w*{Regex.Escape(this.SearchTerm)}\w*)";
            // On a match, every match in textToModify (or in the input, when textToModify is null)
            // is wrapped in single quotes. With no match, the input is returned unchanged, so
            // callers can display the out text either way. For the term "count", "Count + 1"
            // becomes "'Count' + 1".
            if (Regex.Matches(expression, pattern, RegexOptions.IgnoreCase).Count > 0)
            {
                text = Regex.Replace(textToModify ?? expression, pattern, "'$1'", RegexOptions.IgnoreCase);
                return true;
            }

            text = expression;
            return false;
        }

        /// <summary>
        /// Determines whether's the expression has matches
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="nodeText">The text</param>
        private void AddNodeTextWithColorLineEndings(string nodeText, IProcessNode node)
        {
            // Splitting only on "\n" leaves a trailing "\r" on lines of CRLF text.
            // StringSplitOptions.None keeps empty lines, which cannot match a non-empty term. A
            // null text throws here, and the calling Visit catches it.
            foreach (string line in nodeText.Split(new string[] { "\n" }, StringSplitOptions.None))
            {
                // The label lambda ignores the node and quotes the matches in the line itself, so
                // the result text is the matching line.
                this.AddIfHasMatches(node, line, expressionNode => this.ReturnMatches(line));
            }
        }

        /// <summary>
        /// Determines whether's the expression has matches
        /// </summary>
        /// <typeparam name="T">The type of process node</typeparam>
        /// <param name="node">The node</param>
        /// <param name="expression">The expression</param>
        private void AddIfHasMatches<T>(T node, IExpression expression)
            where T : IProcessNode
        {
            // Matches are found in the expression but quoted in the node's DefaultNodeText, so a
            // matched word shows up quoted only where it appears in that text as a whole word.
            if (this.ExpressionHasMatches(expression, out var matches))
            {
                string text = this.HighlightMatches(node.DefaultNodeText, matches);
                this.AddResult(node, text);
            }
        }

        /// <summary>
        /// Determines whether's the expression has matches
        /// </summary>
        /// <typeparam name="T">The process node</typeparam>
        /// <param name="node">The node</param>
        /// <param name="text">The text</param>
        /// <param name="dynamicText">The dynamic text</param>
        private void AddIfHasMatches<T>(T node, string text, Func<T, string> dynamicText)
            where T : IProcessNode
        {
            // The text must not be null, since Regex.IsMatch throws on null input. The label is
            // built only after a match.
            if (this.TextHasMatches(text))
            {
                var resultText = dynamicText.Invoke(node);
                this.AddResult(node, resultText);
            }
        }

        /// <summary>
        /// Determines whether's the process has matches
        /// </summary>
        /// <typeparam name="T">The node</typeparam>
        /// <param name="node">The node</param>
        /// <param name="expression">The expression</param>
        /// <param name="dynamicText">The text</param>
        private void AddIfHasMatches<T>(T node, IExpression expression, Func<T, string> dynamicText)
            where T : IProcessNode
        {
            // Convert.ToString on an IExpression reference turns null into an empty string, so an
            // absent expression has no match instead of throwing.
            this.AddIfHasMatches(node, Convert.ToString(expression), dynamicText);
        }

        /// <summary>
        /// Determines whether's the expression has matches
        /// </summary>
        /// <param name="expression">The identifier expression</param>
        /// <param name="matches">The matches</param>
        /// <returns>True if has matches, otherwise false</returns>
        private bool ExpressionHasMatches(IExpression expression, out IEnumerable<string> matches)
        {
            // matches is a deferred LINQ query that yields each matched word, and Any() needs only
            // the first. A null expression becomes an empty string and yields nothing.
            matches = from Match match
                      in Regex.Matches(Convert.ToString(expression), this.searchRegEx, RegexOptions.IgnoreCase)
                      select match.Value;

            return matches.Any();
        }

        /// <summary>
        /// Determines if the expression has matches
        /// </summary>
        private bool ExpressionHasMatches(IExpression expression)
        {
            // This overload only reports whether there is a match: no quoting and no match list.
            return this.TextHasMatches(Convert.ToString(expression));
        }

        /// <summary>
        /// Determines whether's a text has matches
        /// </summary>
        /// <param name="text">The text</param>
        /// <returns>True if has matches, otherwise false</returns>
        private bool TextHasMatches(string text)
        {
            return Regex.IsMatch(text, this.searchRegEx, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Quotes the matches in the text
        /// </summary>
        /// <param name="text">The text</param>
        /// <returns>The text with the matches quoted</returns>
        private string ReturnMatches(string text)
        {
            // Wraps each whole-word match in single quotes through the $1 group. With the term
            // "count", "LineCount > MaxCount" becomes "'LineCount' > 'MaxCount'".
            return Regex.Replace(text, this.searchRegEx, "'$1'", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Quotes the given matches in the text
        /// </summary>
        private string HighlightMatches(string text, IEnumerable<string> matches)
        {
            var modifiedText = text;
            foreach (var match in matches)
            {
                // Each match is quoted only where it stands as a whole word. The first and third
                // groups require a non-word character or the edge of the text on each side, and
                // they are put back unchanged. With the match "Total", "Set Total to SubTotal"
                // becomes "Set 'Total' to SubTotal".
                var reg = $@"(\W|^)({Regex.Escape(match)})(\W|$)";
                // Each pass works on the output of the previous one, so later matches are applied
                // to text that already carries quotes.
                modifiedText = Regex.Replace(modifiedText, reg, "$1'$2'$3", RegexOptions.IgnoreCase);
            }

            return modifiedText;
        }

        /// <summary>
        /// Determines if the variable assignments have matches
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="variableAssignments">The dictionary of assignments</param>
        /// <param name="searchNames">Whether to search variable names</param>
        private void AddVariableAssignments(IProcessNode node, IEnumerable<VariableAssignmentItem> variableAssignments, bool searchNames = false)
        {
            // A null collection adds nothing. Each item is searched by its value and, when
            // searchNames is true, also by its name converted to text.
            if (variableAssignments != null)
            {
                foreach (var variableAssignment in variableAssignments)
                {
                    this.AddVariableAssignment(node, variableAssignment.Value, Convert.ToString(variableAssignment.Name), searchNames);
                }
            }
        }

        /// <summary>
        /// Determines if the variable assignments have matches
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="variableAssignments">The dictionary of assignments</param>
        private void AddVariableAssignments(IProcessNode node, Dictionary<IVariableDefinition, IExpression> variableAssignments)
        {
            // The dictionary form keys each assigned expression by the variable definition it
            // fills. The name shown is the key's VariableId, and names are not searched.
            if (variableAssignments != null)
            {
                foreach (var variableAssignment in variableAssignments)
                {
                    this.AddVariableAssignment(node, variableAssignment.Value, variableAssignment.Key.VariableId, false);
                }
            }
        }

        /// <summary>
        /// Determines if the variable assignment has matches
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="expression">The assigned expression</param>
        /// <param name="variable">The variable name</param>
        /// <param name="searchNames">Whether to search variable names</param>
        private void AddVariableAssignment(IProcessNode node, IExpression expression, string variable, bool searchNames)
        {
            // Check the value in the assignment
            bool hasMatches = this.TextHasMatches(Convert.ToString(expression), out var value);

            // Check the name
            string name = variable;
            // This stays null unless names are searched. When they are, the out argument receives
            // either the quoted name or the plain name, so the fallback below matters only when
            // names are not searched.
            string nameWithHighlight = null;
            if (searchNames && this.TextHasMatches(name, out nameWithHighlight))
            {
                hasMatches = true;
            }

            if (hasMatches)
            {
                // The result text is "name = value", with matching words quoted on either side.
                // With the term "count", searchNames true, name "LineCount" and value "Count + 1",
                // it is "'LineCount' = 'Count' + 1".
                var text = $"{nameWithHighlight ?? name} = {value}";
                this.AddResult(node, text);
            }
        }

        /// <summary>
        /// Determines whether's the expressions has matches
        /// </summary>
        /// <param name="node">The process node</param>
        /// <param name="expressions">The expressions</param>
        private void AddNodeTextIfExpressionHasMatches(IProcessNode node, params IExpression[] expressions)
        {
            // Matches from all the expressions are pooled in one list, so the default node text is
            // highlighted once and each call adds at most one result.
            List<string> matches = new List<string>();
            bool hasMatches = false;
            foreach (var expression in expressions)
            {
                // The |= keeps the flag true once any expression has matched, while the loop still
                // searches the remaining expressions to gather their words.
                hasMatches |= this.ExpressionHasMatches(expression, out var expressionMatches);
                matches.AddRange(expressionMatches);
            }

            if (hasMatches)
            {
                var text = this.HighlightMatches(node.DefaultNodeText, matches);
                this.AddResult(node, text);
            }
        }

        /// <summary>
        /// Adds a result
        /// </summary>
        /// <param name="processNode">The node</param>
        /// <param name="resultText">The result text</param>
        private void AddResult(IProcessNode processNode, string resultText)
        {
            // Each result keeps the node, the readable match text and the node's NodeText, and the
            // list is exposed through Results.
            this.results.Add(new ExpressionSearchResult(processNode, resultText, processNode.NodeText));
        }

        /// <summary>
        /// The search results
        /// </summary>
        private readonly List<ExpressionSearchResult> results;

        /// <summary>
        /// The search regular expression
        /// </summary>
        private string searchRegEx;

        /// <summary>
        /// The search term
        /// </summary>
        private string searchTerm;
    }
}
