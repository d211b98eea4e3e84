/*
 * Prepares the initialization process of an element pack. It declares three variables on the
 * process: an input/output backing variable for the pack itself, a "CurrentUser" context input and
 * a "Validations" output list. It then appends Start, Create and End nodes to the existing diagram
 * model. The Create node instantiates the validation list into the variable declared beforehand.
 */
using System;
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
    public class ElementPackInitializationBehaviorBuilder
    {
        [SuppressMessage("ReSharper", "NotResolvedInText")]
        [NotNull]
        private readonly IViewElementPackDefinition _elementPackDefinition;

        [SuppressMessage("ReSharper", "NotResolvedInText")]
        public ElementPackInitializationBehaviorBuilder([NotNull] IViewElementPackDefinition elementPackDefinition)
        {
            _elementPackDefinition = elementPackDefinition;
        }

        public void BuildBehavior(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            // The model is fetched first because the diagram builder below edits this existing
            // model instead of creating a new one.
            var processDiagramModel = processDefinition.RetrieveProcessModel();

            // Add the inputs and outputs
            processDefinition.AddInputOutput(
                new MiriRa.VariableDefinition.VariableDefinition(_elementPackDefinition.IfNotNull(p => p.Name) ?? "ElementPack",
                    new LazyComplexTypeDefinition(_elementPackDefinition.Id),
                    VariableType.InputOutput, VariableClassificationType.Backing));

            processDefinition.AddInputOutput(
                "CurrentUser",
                TypeDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId),
                VariableType.Input, VariableClassificationType.Context);

            processDefinition.AddInputOutput(
                "Validations",
                new ListTypeDefinition(TypeDefinitionService.Current.FindByName("ValidationResult", operatingContext)),
                VariableType.Output, VariableClassificationType.Transient);

            // Build the process model
            var processModelBuilder = ServiceFactory.Current.Create<IProcessDiagramModelBuilder>();
            // This must be assigned before any AppendNode call, since the builder appends into
            // whatever model it holds.
            processModelBuilder.ProcessDiagramModel = processDiagramModel;

            processModelBuilder.AppendNode<StartNode>(connectToPrevious: true);
            processModelBuilder.AppendNode<CreateNode>(connectToPrevious: true,
                configurationAction: createNode =>
                {
                    createNode.TypeDefinition =
                        new ListTypeDefinition(
                            TypeDefinitionService.Current.FindByName("ValidationResult", operatingContext));
                    // This name must match the "Validations" output declared above, or the created
                    // list has no variable to land in.
                    createNode.RegisterTargetVariableFromName("Validations");
                });

            // The End node is appended with connectToPrevious false, so no edge from the Create
            // node is added to it.
            processModelBuilder.AppendNode<EndNode>(connectToPrevious: false);
        }
    }
}
