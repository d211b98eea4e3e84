/*
 * Adds a new SOAP parameter to the process definition's input or output parameter set. The
 * parameter is built from the editor's entered name, contract name and selected type, and
 * VariableType decides which set it goes into.
 */
using MiriRa;
using MiriRa.WebService;
using MiriRa.TypeDefinition;
using Renravel.UI.View.ServiceProcess.ParameterEditor;
using MiriRa.VariableDefinition;
using MiriRa.WebService.Interface;

namespace Renravel.UI.View.ServiceProcess.SoapParameterEditor
{
	public class SoapParameterEditorViewModel : ParameterEditorViewModel<ISoapServiceProcessDefinition, SoapServiceProcessParameterCollection, SoapServiceProcessParameter>, ISoapParameterEditorViewModel
	{
		#region Overrides of ParameterEditorViewModel<SoapServiceProcessDefinition,SoapServiceProcessParameterCollection,SoapServiceProcessParameter>
		/// <summary>
		/// Initializes a new instance of the <see cref="SoapParameterEditorViewModel" /> class.
		/// </summary>
		/// <param name="view">The view instance.</param>
		public SoapParameterEditorViewModel(IParameterEditorView view)
			: base(view)
		{
		}
		
		protected override void AddNewParameter()
		{
			// The target collection is chosen once from VariableType. When VariableType is neither
			// ServiceInput nor ServiceOutput, neither branch below runs and no parameter is added.
			var currentParameterSet = VariableType == VariableType.ServiceInput ? ModelDefinition.InputParameters : ModelDefinition.OutputParameters;
			if (VariableType == VariableType.ServiceInput)
			{
				// The second argument is the nullable flag, as in ServiceParameterItem, so a
				// parameter that is not required gets a nullable data type.
				currentParameterSet.Add(new SoapServiceProcessParameter(ModelDefinition, 
					Name, 
					ContractName, 
					ParameterTypeItem.DisplayName, 
					ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired)));
			}
			if (VariableType == VariableType.ServiceOutput)
			{
				currentParameterSet.Add(new SoapServiceProcessParameter(ModelDefinition, 
					Name, 
					ContractName, 
					ParameterTypeItem.DisplayName, 
					ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired)));
			}
		}
		#endregion
	}
}
