/*
 * Turns a Create node from a process diagram into a create instruction node. It resolves the
 * target variable and a replacement type from the translation context, copies the property
 * assignments and dynamic-type settings across, then adds assignment diagnostics for the variable.
 * Any failure is logged with the node and its process definition and rethrown as an
 * IlTranslationException that carries the node description.
 */
namespace MiriRa.Process
{
	using System;
	using System.Linq.Expressions;
	using Renravel.Common;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using MiriRa.Translation;
	using MiriRa.TypeDefinition;

	public class CreateNodeTranslator : ProcessNodeTranslatorBase
	{
		public CreateNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory)
		{

		}
	
		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context,
			ProcessNodePath processNodePath)
		{
			try
			{
				// Only CreateNode input is expected here; any other node type throws at this cast
				// and ends up wrapped by the catch below.
				var processNode = (CreateNode) sourceNode;

				var createNode =
					this.InstructionNodeFactory.CreateNode<ICreateInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);

				createNode.VariableDefinition = context.VariableContext.FindVariable(processNode.TargetVariable);
				createNode.TypeDefinition = processNode.TypeDefinition.FindReplacementType(context.OperatingContext);
				createNode.Properties = processNode.Properties;
				createNode.IsDynamic = processNode.IsDynamic;
				createNode.DynamicTypeProvider = processNode.DynamicTypeProvider;

				TryCreateAssignmentDiagnosticInstructions(context, createNode, createNode.VariableDefinition);
				return createNode;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode,
					processDefinition);

				throw new IlTranslationException($"Error translating Create shape", ex)
				{
					TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
				};
			}
		}
	}
}
