/*
 * Sets up a default behavior for the edited process. It declares an output variable "Validations"
 * holding a list of validation results, then appends a start node and a create node to the
 * diagram, with the create node writing to that variable.
 */
using Renravel.Common.ServiceLocation;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ProcessEditor
{
    public class BehaviorBuilder
    {
        private readonly IProcessEditorViewModel _processEditorViewModel;

        public BehaviorBuilder(IProcessEditorViewModel processEditorViewModel)
        {
            this._processEditorViewModel = processEditorViewModel;
        }

        public void BuildBehavior()
        {
            this._processEditorViewModel.ProcessDefinition.AddInputOutput("Validations", new ListTypeDefinition(new ValidationResultTypeDefinition()), VariableType.Output, VariableClassificationType.Validations, false);

            var builder = ServiceFactory.Current.Create<IProcessDiagramModelBuilder>();
            // The builder works on the view model's own diagram model, so the nodes below are
            // appended to it.
            builder.ProcessDiagramModel = this._processEditorViewModel.DiagramModel;

            builder.AppendNode<StartNode>(true, null, null);

            builder.AppendNode<CreateNode>(true, null, createdNode =>
            {
                createdNode.TypeDefinition = new ListTypeDefinition(new ValidationResultTypeDefinition());
                // This name must match the variable added at the start of BuildBehavior.
                createdNode.RegisterTargetVariableFromName("Validations");
            });
        }
    }
}
