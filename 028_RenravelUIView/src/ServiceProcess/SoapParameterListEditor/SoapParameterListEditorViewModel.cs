/*
 * Lists the input and output parameters of a SOAP service process and handles user actions on
 * them. Edit and add both open the SOAP parameter editor in a modal window, configured by a
 * callback with the shared ModelDefinition and AvailableTypes. Navigate opens the entity or data
 * transfer definition behind a parameter's type. PrepareParameterItem wraps each stored
 * SoapServiceProcessParameter in a ServiceParameterItem, taking the list and nullable flags and
 * the type item from whatever the parameter already carries.
 */
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.WebService;
using MiriRa.TypeDefinition;
using Renravel.UI.View.ServiceProcess.ParameterEditor;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;
using Renravel.UI.View.ServiceProcess.SoapParameterEditor;
using MiriRa.Entity;
using MiriRa.DataTransfer;
using MiriRa.VariableDefinition;
using Renravel.Infrastructure;

namespace Renravel.UI.View.ServiceProcess.SoapParameterListEditor
{
	public class SoapParameterListEditorViewModel : ParameterListEditorViewModel<ISoapServiceProcessDefinition, SoapServiceProcessParameterCollection, SoapServiceProcessParameter>, ISoapParameterListEditorViewModel
	{
		#region Overrides of ParameterListEditorViewModel<SoapServiceProcessDefinition,SoapServiceProcessParameterCollection,SoapServiceProcessParameter>
		/// <summary>
		/// Initializes a new instance of the <see cref="SoapParameterListEditorViewModel" /> class.
		/// </summary>
		/// <param name="view">The view instance.</param>
		public SoapParameterListEditorViewModel(IParameterListEditorView view) 
			: base(view)
		{
		}

		protected override void EditParameter(IEntityDataItem parameter)
		{
			// Items of any other parameter item type are ignored, so only SOAP items reach the
			// typed overload below.
			if(parameter is ServiceParameterItem<SoapServiceProcessParameter> soap)
			{
				EditParameter(soap);
			}
		}

		protected void EditParameter(ServiceParameterItem<SoapServiceProcessParameter> parameter)
		{
			using (WaitCursor.StartWait())
			{
				// The callback sets up the editor's view model. Setting ServiceParameterItem is
				// what separates editing from AddParameter, which leaves it unset.
				NavigationService.Current.NavigateTo<ISoapParameterEditorViewModel>(RegionNames.ViewBoundModalWindow, 
					viewModel =>
					{
						viewModel.ModelDefinition = ModelDefinition;
						viewModel.VariableType = parameter.VariableType;
						viewModel.ServiceParameterItem = parameter;
						viewModel.AvailableTypes = AvailableTypes;
					});
			}
		}
		
		protected override void AddParameter(VariableType variableType)
		{
			using (WaitCursor.StartWait())
			{
				// Opens the same editor without an existing item, passing only the variable type,
				// which the editor's AddNewParameter uses to pick the input or output set.
				NavigationService.Current.NavigateTo<ISoapParameterEditorViewModel>(RegionNames.ViewBoundModalWindow, 
					viewModel =>
					{
						viewModel.ModelDefinition = ModelDefinition;
						viewModel.VariableType = variableType;
						viewModel.AvailableTypes = AvailableTypes;
					});
			}
		}

		/// <summary>
		/// Called when the user clicks on the navigate to this process parameter's model command button.
		/// </summary>
		/// <param name="entityDataItem">The entity data item being interacted with.</param>
		protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
		{
			if (entityDataItem is ServiceParameterItem<SoapServiceProcessParameter> processParameter)
			{
				// Entity types are checked first and return after navigating. A type that is
				// neither an entity nor a data transfer type leads to no navigation.
				if (processParameter.ParameterTypeItem.ParameterDataType.IsEntity())
				{
					// Looks up the definition by the id of the type's InnerTypeDefinition rather
					// than of the type itself.
					var entity = EntityDefinitionService.Current.FindById(processParameter.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);
					ModelNavigationService.Current.Navigate(entity, OperatingContext);
					return;
				}
				if (processParameter.ParameterTypeItem.ParameterDataType.IsDataTransfer())
				{
					var dto = DataTransferDefinitionService.Current.FindById(processParameter.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);
					ModelNavigationService.Current.Navigate(dto, OperatingContext);
				}
			}
		}

		/// <summary>
		/// Prepares the parameter item.
		/// </summary>
		/// <param name="currentParameter">The current parameter.</param>
		/// <param name="variableType">The variable type.</param>
		/// <returns></returns>
		protected override ServiceParameterItem<SoapServiceProcessParameter> PrepareParameterItem(SoapServiceProcessParameter currentParameter, VariableType variableType)
		{
			bool isList;
			bool isNullable;
			ParameterTypeItem parameterTypeItem;
			// Parameters without a stored type item get one looked up from their data type. The
			// null checks make both flags false when DataType is null.
			if (currentParameter.ParameterTypeItem == null)
			{
				isList = currentParameter.DataType != null && currentParameter.DataType.IsList();
				isNullable = currentParameter.DataType != null && currentParameter.DataType.IsNullableWrapper();
				parameterTypeItem = RetrieveMatchingParameterTypeItem(currentParameter.DataType);
			}
			else
			{
				// With a stored type item, the flags come from is-checks on the DataType's own
				// type rather than from IsList and IsNullableWrapper. A null DataType still gives
				// false for both.
				isList = currentParameter.DataType is ListTypeDefinition;
				isNullable = currentParameter.DataType is NullableTypeDefinition;
				parameterTypeItem = currentParameter.ParameterTypeItem;
			}

			// The parameter's ContractType becomes the expected type name, which the item displays
			// only when the chosen type is missing or invalid.
			return new ServiceParameterItem<SoapServiceProcessParameter>(currentParameter, isNullable, isList, currentParameter.ContractType,
				parameterTypeItem, variableType);
		}
		#endregion
	}
}
