/*
 * Turns a test decision node into a conditional-if instruction whose main expression tests that
 * the condition variable's result is all true. Two else-if branches, for all false and
 * inconclusive, are parsed against the context's input/output variables. Each branch is stored in
 * ElseIfPathDispatch under a predicate that matches a process path when its connection out of this
 * node is a TestDecisionProcessNodeConnection with the same branch type. Any failure is logged and
 * rethrown as IlTranslationException carrying the node's description.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.VariableDefinition;
using Unity;

namespace MiriRa.Process
{
	public class TestDecisionNodeTranslator : ProcessNodeTranslatorBase
	{
		/// <summary>
		/// Unity injects this property, so it must be set on the instance before Translate runs.
		/// </summary>
		[Dependency]
		public IExpressionParser ExpressionParser { get; set; }

		public TestDecisionNodeTranslator(IInstructionNodeFactory instructionNodeFactory) :
			base(instructionNodeFactory)
		{

		}

		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				var testDecisionNode = (TestDecisionNode)sourceNode;

				Guard.Null(testDecisionNode.TestConditionVariable, "The test decision's test condition cannot be null.");

				var conditionalIfInstructionNode = InstructionNodeFactory.CreateNode<IConditionalIfInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
				// The collection holds only the input/output variables, so the parsed expressions
				// can refer only to those.
				var variableDefinitionCollection = new VariableDefinitionCollection();
				foreach (var variable in context.VariableContext.RetrieveInputOutputVariables())
				{
					variableDefinitionCollection.AddVariableDefinition(variable);
				}

				// The expression text is the variable id followed by the enum member name; for a
				// variable id Check1 this gives "Check1.AreAllTrue".
				conditionalIfInstructionNode.Expression = ExpressionParser.Parse($"{testDecisionNode.TestConditionVariable.VariableId}.{TestResultType.AreAllTrue}", variableDefinitionCollection, context.OperatingContext);

				var testDict = new Dictionary<Func<ProcessNodePath, bool>, IConditionalElseIfInstructionNode>();

				var allFalseNode = new ConditionalElseIfInstructionNode()
				{
					Expression = ExpressionParser.Parse($"{testDecisionNode.TestConditionVariable.VariableId}.{TestResultType.AreAllFalse}", variableDefinitionCollection, context.OperatingContext)
				};

				// For each path, the predicate checks the connection's type before casting it; a
				// path leaving through a plain connection matches neither branch predicate.
				testDict.Add((ProcessNodePath path) => path.RetrieveNodeConnection(sourceNode) is TestDecisionProcessNodeConnection && ((TestDecisionProcessNodeConnection)path.RetrieveNodeConnection(sourceNode)).BranchType == TestResultType.AreAllFalse, allFalseNode);


				var inconclusiveNode = new ConditionalElseIfInstructionNode()
				{
					Expression = ExpressionParser.Parse($"{testDecisionNode.TestConditionVariable.VariableId}.{TestResultType.IsInconclusive}", variableDefinitionCollection, context.OperatingContext)
				};
				testDict.Add((ProcessNodePath path) => path.RetrieveNodeConnection(sourceNode) is TestDecisionProcessNodeConnection && ((TestDecisionProcessNodeConnection)path.RetrieveNodeConnection(sourceNode)).BranchType == TestResultType.IsInconclusive, inconclusiveNode);

				conditionalIfInstructionNode.ElseIfPathDispatch = testDict;

				return conditionalIfInstructionNode;
			}
			catch (Exception e)
			{
				// The description is captured here so it can travel with the wrapped exception as
				// TranslationErrorDescription.
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				var description = ExceptionLogger.Try(() => sourceNode.Description);
				ExceptionLogger.LogException(e, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
				throw new IlTranslationException("Error translating Test Decision shape", e)
				{
					TranslationErrorDescription = description
				};
			}
		}
	}
}
