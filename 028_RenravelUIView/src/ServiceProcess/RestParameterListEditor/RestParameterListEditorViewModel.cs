/*
 * Manages the list of Rest service process parameters in a model definition. It routes add and
 * edit requests to the Rest parameter editor, which opens in the modal window region with the
 * model definition, the variable type and the available types. It can also jump to the entity or
 * data transfer definition that a parameter's type refers to. Unlike the Grpc version, it takes a
 * row's optional flag straight from the parameter's IsOptional and does not derive it from the
 * data type.
 */
using System;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.VariableDefinition;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;

namespace Renravel.UI.View.ServiceProcess.RestParameterListEditor
{
    /// <summary>
    /// Represents the view model component of the parameter collection editor for Rest service process
    /// definitions.
    /// </summary>
    public class RestParameterListEditorViewModel : ParameterListEditorViewModel<IRestServiceProcessDefinition, RestServiceProcessParameterCollection, RestServiceProcessParameter>, IRestParameterListEditorViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RestParameterListEditorViewModel" /> class
        /// with the specified view.
        /// </summary>
        /// <param name="view">The view this instance is to be bound to.</param>
        public RestParameterListEditorViewModel(IParameterListEditorView view)
            : base(view)
        {
        }

        #endregion Constructor

        #region overrides

        /// <summary>
        /// Prepares the parameter item.
        /// </summary>
        /// <param name="currentParameter">The current parameter.</param>
        /// <param name="variableType">Type of the variable.</param>
        /// <returns></returns>
        protected override ServiceParameterItem<RestServiceProcessParameter> PrepareParameterItem(RestServiceProcessParameter currentParameter, VariableType variableType)
        {
            // With no ParameterTypeItem, list-ness comes from the IsList helper, or false when
            // DataType is null. With a type item, only a DataType that is a ListTypeDefinition
            // instance counts.
            var isList = currentParameter.ParameterTypeItem == null ? currentParameter.DataType != null && currentParameter.DataType.IsList() : currentParameter.DataType is ListTypeDefinition;
            // A missing type item is found by matching the data type in the base class. An
            // existing one is kept.
            var parameterTypeItem = currentParameter.ParameterTypeItem == null ? RetrieveMatchingParameterTypeItem(currentParameter.DataType) : currentParameter.ParameterTypeItem;

            // IsOptional fills the constructor's nullable slot, before the list flag.
            return new ServiceParameterItem<RestServiceProcessParameter>(currentParameter, currentParameter.IsOptional, isList, currentParameter.ContractType, parameterTypeItem, variableType);
        }

        /// <summary>
        /// Edits the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void EditParameter(IEntityDataItem parameter)
        {
            // Items that are not Rest parameter items fall through without any action.
            if (parameter is ServiceParameterItem<RestServiceProcessParameter> serviceParameterItem)
            {
                EditParameter(serviceParameterItem);
            }
        }

        /// <summary>
        /// Edits the parameter.
        /// </summary>
        /// <param name="parameter">The parameter item.</param>
        protected void EditParameter(ServiceParameterItem<RestServiceProcessParameter> parameter)
        {
            // The wait cursor covers the whole NavigateTo call and is released by the using block
            // even if it throws.
            using (WaitCursor.StartWait())
            {
                // The initializer sets the editor's model definition, variable type, selected item
                // and available types. Passing the existing item is what separates editing from
                // AddParameter.
                NavigationService.Current.NavigateTo<UI.View.ServiceProcess.RestParameterEditor.IRestParameterEditorViewModel>(
                    RegionNames.ViewBoundModalWindow, viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.VariableType = parameter.VariableType;
                        viewModel.ServiceParameterItem = parameter;
                        viewModel.AvailableTypes = AvailableTypes;
                    });
            }
        }

        /// <summary>
        /// Executes the navigate to operation model command.
        /// </summary>
        /// <param name="entityDataItem">The entity data item.</param>
        protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
        {
            if (entityDataItem is ServiceParameterItem<RestServiceProcessParameter> serviceParameterItem)
            {
                // ParameterTypeItem and its ParameterDataType must be set, since they are read
                // without null checks. Types that are neither entity nor data transfer do nothing.
                if (serviceParameterItem.ParameterTypeItem.ParameterDataType.IsEntity())
                {
                    var parameter = EntityDefinitionService.Current.FindById(serviceParameterItem.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);

                    ModelNavigationService.Current.Navigate(parameter, this.OperatingContext);
                }
                else if (serviceParameterItem.ParameterTypeItem.ParameterDataType.IsDataTransfer())
                {
                    // The data transfer definition is looked up by the inner type definition's Id,
                    // just as the entity branch does it, and the result is passed to Navigate
                    // unchecked.
                    var parameter = MiriRa.DataTransfer.DataTransferDefinitionService.Current.FindById(serviceParameterItem.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);

                    ModelNavigationService.Current.Navigate(parameter, this.OperatingContext);
                }
            }
        }

        /// <summary>
        /// Adds the parameter.
        /// </summary>
        /// <param name="variableType">Type of the variable.</param>
        protected override void AddParameter(VariableType variableType)
        {
            using (WaitCursor.StartWait())
            {
                // No existing item is supplied, so the editor opens empty; the caller's variable
                // type says whether an input or an output parameter is being added.
                NavigationService.Current.NavigateTo<UI.View.ServiceProcess.RestParameterEditor.IRestParameterEditorViewModel>(
                    RegionNames.ViewBoundModalWindow, viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.VariableType = variableType;
                        viewModel.AvailableTypes = AvailableTypes;
                    });
            }
        }
        #endregion overrides
    }
}
