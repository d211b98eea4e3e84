/*
 * Lists external process parameters and opens the external process parameter editor in a modal
 * window to edit or add one, handing it the model definition, variable type and available types.
 * It also navigates from a parameter to the entity or data transfer model behind its type. It
 * builds list items by working out list and nullable flags and the parameter type item from each
 * parameter.
 */
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.ExternalService;
using MiriRa.Entity;
using MiriRa.DataTransfer;
using Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterEditor;
using Renravel.UI.View.ServiceProcess;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;
using Renravel.Infrastructure;
using MiriRa.VariableDefinition;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterListEditor
{
    public class ExternalProcessParameterListEditorViewModel : ParameterListEditorViewModel<IExternalProcessDefinition,
        ExternalProcessParameterCollection, ExternalProcessParameter>, IExternalProcessParameterListEditorViewModel
    {
        public ExternalProcessParameterListEditorViewModel(IParameterListEditorView view)
            : base(view)
        { }

        /// <summary>
        /// Items that are not external process parameter items are ignored.
        /// </summary>
        protected override void EditParameter(IEntityDataItem parameter)
        {
            var listItem = parameter as ServiceParameterItem<ExternalProcessParameter>;

            if (listItem != null)
            {
                EditParameter(listItem);
            }
        }

        /// <summary>
        /// Unlike adding, editing also hands the existing item to the editor, so it opens on that
        /// parameter.
        /// </summary>
        protected void EditParameter(ServiceParameterItem<ExternalProcessParameter> parameter)
        {
            // The wait cursor covers the navigation and is released when the using block ends.
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IExternalProcessParameterEditorViewModel>(RegionNames.ViewBoundModalWindow,
                    viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.VariableType = parameter.VariableType;
                        viewModel.ServiceParameterItem = parameter;
                        viewModel.AvailableTypes = AvailableTypes;
                    });
            }
        }

        /// <summary>
        /// No ServiceParameterItem is set here, so the editor opens without an existing parameter
        /// and only knows which variable type to create.
        /// </summary>
        protected override void AddParameter(VariableType variableType)
        {
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IExternalProcessParameterEditorViewModel>(RegionNames.ViewBoundModalWindow,
                    viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.VariableType = variableType;
                        viewModel.AvailableTypes = AvailableTypes;
                    });
            }
        }

        protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
        {
            var parameter = entityDataItem as ServiceParameterItem<ExternalProcessParameter>;

            if (parameter != null)
            {
                // Entity types are checked before data transfer types; a parameter of any other
                // type leads nowhere.
                if (parameter.ParameterTypeItem.ParameterDataType.IsEntity())
                {
                    // The target model is looked up by the id of the inner type definition, so a
                    // list or nullable wrapper still resolves to the model it wraps.
                    var entityModel = EntityDefinitionService.Current.FindById(parameter.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);
                    ModelNavigationService.Current.Navigate(entityModel, OperatingContext);
                    return;
                }

                if (parameter.ParameterTypeItem.ParameterDataType.IsDataTransfer())
                {
                    var dataTransferModel = DataTransferDefinitionService.Current.FindById(parameter.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);
                    ModelNavigationService.Current.Navigate(dataTransferModel, OperatingContext);
                    return;
                }
            }
        }

        protected override ServiceParameterItem<ExternalProcessParameter> PrepareParameterItem(ExternalProcessParameter currentParameter, VariableType variableType)
        {
            // Without a parameter type item, list detection asks the data type and treats a null
            // data type as not a list; with one, only a data type that is itself a
            // ListTypeDefinition counts.
            var isList = currentParameter.ParameterTypeItem == null ? (currentParameter.DataType != null && currentParameter.DataType.IsList()) : currentParameter.DataType is ListTypeDefinition;
            // The nullable flag follows the same split: IsNullableWrapper on a non-null data type,
            // or a direct NullableTypeDefinition.
            var isNullable = currentParameter.ParameterTypeItem == null ? (currentParameter.DataType != null && currentParameter.DataType.IsNullableWrapper()) : currentParameter.DataType is NullableTypeDefinition;
            // A parameter lacking a parameter type item gets one matched from its data type.
            var parameterTypeItem = currentParameter.ParameterTypeItem == null ? RetrieveMatchingParameterTypeItem(currentParameter.DataType) : currentParameter.ParameterTypeItem;
            return new ServiceParameterItem<ExternalProcessParameter>(currentParameter, isNullable, isList, currentParameter.ContractType, parameterTypeItem, variableType);
        }
    }
}
