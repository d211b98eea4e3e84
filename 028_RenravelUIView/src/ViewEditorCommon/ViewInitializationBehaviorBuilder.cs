/*
 * Prepares the initialization process of a view definition. It declares a transient "View" output,
 * a "Validations" output list and a "CurrentUser" context input. It then appends a Start node and
 * two chained Create nodes to the existing diagram model. One Create node fills "Validations" with
 * a new list and the other creates the view instance into "View". An End node is appended only for
 * the process named "OnLoadView".
 */
using System.Diagnostics.CodeAnalysis;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ViewEditorCommon
{
	public class ViewInitializationBehaviorBuilder
	{
		[SuppressMessage("ReSharper", "NotResolvedInText")]
		[NotNull]
		private readonly IViewDefinition _viewDefinition;

		[SuppressMessage("ReSharper", "NotResolvedInText")]
		public ViewInitializationBehaviorBuilder([NotNull] IViewDefinition viewDefinition)
		{
			_viewDefinition = viewDefinition;
		}

		public void BuildBehavior(IProcessDefinition processDefinition, IOperatingContext operatingContext)
		{
			// The builder below edits this retrieved model in place.
			var processDiagramModel = processDefinition.RetrieveProcessModel();

			// Add the inputs and outputs
			processDefinition.AddInputOutput("View", new LazyComplexTypeDefinition(_viewDefinition.Id),
				VariableType.Output, VariableClassificationType.Transient);
			
			// The validation list's element type is looked up by the name "ValidationResult" in
			// the given operating context.
			processDefinition.AddInputOutput("Validations",
				new ListTypeDefinition(TypeDefinitionService.Current.FindByName("ValidationResult", operatingContext)),
				VariableType.Output, VariableClassificationType.Transient);

			processDefinition.AddInputOutput(
				"CurrentUser",
				TypeDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId),
				VariableType.Input, VariableClassificationType.Context);

			// Build the process model
			var processModelBuilder = ServiceFactory.Current.Create<IProcessDiagramModelBuilder>();
			processModelBuilder.ProcessDiagramModel = processDiagramModel;

			processModelBuilder.AppendNode<StartNode>(connectToPrevious: true);
			// The target variable name has to match the "Validations" output declared above.
			processModelBuilder.AppendNode<CreateNode>(connectToPrevious: true,
				configurationAction: createNode =>
				{
					createNode.TypeDefinition =
						new ListTypeDefinition(
							TypeDefinitionService.Current.FindByName("ValidationResult", operatingContext));
					createNode.RegisterTargetVariableFromName("Validations");
				});
			// The description embeds the view's name. For a view named "Customer" it reads "Create
			// the Customer view".
			processModelBuilder.AppendNode<CreateNode>(connectToPrevious: true, description: $"Create the {_viewDefinition.Name} view",
				configurationAction: node =>
				{
					node.TypeDefinition = new LazyComplexTypeDefinition(_viewDefinition.Id);
					node.RegisterTargetVariableFromName("View");
				});

			// For any other process name the chain stops at the view's Create node and no End node
			// is appended.
			if (processDefinition.Name == "OnLoadView")
			{
				processModelBuilder.AppendNode<EndNode>(true);
			}
		}
	}
}
