/*
 * Turns the editor's entered values into a new external process parameter and adds it to the input
 * or output parameter collection of the model definition, chosen by the variable type.
 */
using MiriRa.ExternalService;
using Renravel.UI.View.ServiceProcess;
using Renravel.UI.View.ServiceProcess.ParameterEditor;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterEditor
{
    public class ExternalProcessParameterEditorViewModel : ParameterEditorViewModel<IExternalProcessDefinition,
        ExternalProcessParameterCollection, ExternalProcessParameter>, IExternalProcessParameterEditorViewModel
    {
        public ExternalProcessParameterEditorViewModel(IParameterEditorView view)
            : base(view)
        { }

        protected override void AddNewParameter()
        {
            // The two checks are independent, so a variable type that is neither service input nor
            // service output adds nothing.
            if (VariableType == VariableType.ServiceInput)
            {
                // The data type is derived from the selected parameter type item with the list
                // flag and the negation of IsRequired, so an optional parameter is passed as true
                // for the second argument.
                ModelDefinition.InputParameters.Add(new ExternalProcessParameter(ModelDefinition, Name, ContractName, ParameterTypeItem.DisplayName, ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired)));
            }

            if (VariableType == VariableType.ServiceOutput)
            {
                ModelDefinition.OutputParameters.Add(new ExternalProcessParameter(ModelDefinition, Name, ContractName, ParameterTypeItem.DisplayName, ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired)));
            }
        }
    }
}
