/*
 * Manages the list of Grpc service process parameters in a model definition. Adding and editing
 * both open the Grpc parameter editor in the modal window region and hand it the model definition,
 * the variable type and the available types. Editing also passes the selected parameter item.
 * Navigating from a parameter opens the entity or data transfer definition behind its type.
 * PrepareParameterItem turns each stored parameter into a ServiceParameterItem row, working out
 * its list and nullable flags and its type item.
 */
using System;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;

namespace Renravel.UI.View.ServiceProcess.GrpcParameterListEditor
{
    /// <summary>
    /// Represents the view model component of the parameter collection editor for Grpc service process
    /// definitions.
    /// </summary>
    public class GrpcParameterListEditorViewModel : ParameterListEditorViewModel<IGrpcServiceProcessDefinition, GrpcServiceProcessParameterCollection, GrpcServiceProcessParameter>, IGrpcParameterListEditorViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcParameterListEditorViewModel" /> class
        /// with the specified view.
        /// </summary>
        /// <param name="view">The view this instance is to be bound to.</param>
        public GrpcParameterListEditorViewModel(IParameterListEditorView view)
            : base(view)
        {
        }

        #endregion Constructor

        #region overrides
        /// <summary>
        /// Edits the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void EditParameter(IEntityDataItem parameter)
        {
            // Only items that wrap a Grpc parameter are handled; any other IEntityDataItem is
            // ignored without feedback.
            if (parameter is ServiceParameterItem<GrpcServiceProcessParameter> serviceParameterItem)
            {
                EditParameter(serviceParameterItem);
            }
        }

        /// <summary>
        /// Edits the parameter.
        /// </summary>
        /// <param name="parameter">The parameter item.</param>
        protected void EditParameter(ServiceParameterItem<GrpcServiceProcessParameter> parameter)
        {
            // The wait cursor stays on while NavigateTo and its initializer callback run, and the
            // using block turns it off again even if navigation throws.
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<UI.View.ServiceProcess.GrpcParameterEditor.IGrpcParameterEditorViewModel>(
                    RegionNames.ViewBoundModalWindow, viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.VariableType = parameter.VariableType;
                        // Passing the existing item is what separates editing from AddParameter,
                        // which opens the same editor without one.
                        viewModel.ServiceParameterItem = parameter;
                        viewModel.AvailableTypes = AvailableTypes;
                    });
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
                // The editor's AddNewParameter uses this variable type to choose the collection:
                // ServiceInput adds to InputParameters, ServiceOutput to OutputParameters, and any
                // other value adds nothing.
                NavigationService.Current.NavigateTo<UI.View.ServiceProcess.GrpcParameterEditor.IGrpcParameterEditorViewModel>(
                    RegionNames.ViewBoundModalWindow, viewModel =>
                    {
                        viewModel.ModelDefinition = ModelDefinition;
                        viewModel.VariableType = variableType;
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
            if (entityDataItem is ServiceParameterItem<GrpcServiceProcessParameter> serviceParameterItem)
            {
                // ParameterTypeItem and its ParameterDataType are read without null checks, so
                // they must be set. Entity types open the entity definition, and data transfer
                // types open the data transfer definition. Any other type does nothing.
                if (serviceParameterItem.ParameterTypeItem.ParameterDataType.IsEntity())
                {
                    var parameter = EntityDefinitionService.Current.FindById(serviceParameterItem.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);

                    // The definition is looked up by the inner type definition's Id, and
                    // FindById's result goes to Navigate unchecked, together with this view
                    // model's OperatingContext.
                    ModelNavigationService.Current.Navigate(parameter, this.OperatingContext);
                }
                else if (serviceParameterItem.ParameterTypeItem.ParameterDataType.IsDataTransfer())
                {
                    var parameter = MiriRa.DataTransfer.DataTransferDefinitionService.Current.FindById(serviceParameterItem.ParameterTypeItem.ParameterDataType.InnerTypeDefinition.Id);

                    ModelNavigationService.Current.Navigate(parameter, this.OperatingContext);
                }
            }
        }

        /// <summary>
        /// Prepares the parameter item.
        /// </summary>
        /// <param name="currentParameter">The current parameter.</param>
        /// <param name="variableType">Type of the variable.</param>
        /// <returns></returns>
        protected override ServiceParameterItem<GrpcServiceProcessParameter> PrepareParameterItem(GrpcServiceProcessParameter currentParameter, VariableType variableType)
        {
            // A parameter without a ParameterTypeItem gets its list flag from the IsList helper on
            // its data type, or false if DataType is null. A parameter that already has one counts
            // as a list only when DataType is itself a ListTypeDefinition instance.
            var isList = currentParameter.ParameterTypeItem == null
                ? currentParameter.DataType != null && currentParameter.DataType.IsList()
                : currentParameter.DataType is MiriRa.TypeDefinition.ListTypeDefinition;
            // The nullable flag follows the same split: the IsNullableWrapper helper when there is
            // no type item, and a direct NullableTypeDefinition check otherwise.
            var isNullable = currentParameter.ParameterTypeItem == null
                ? currentParameter.DataType != null && currentParameter.DataType.IsNullableWrapper()
                : currentParameter.DataType is MiriRa.TypeDefinition.NullableTypeDefinition;
            // If the type item is missing, it is resolved from the data type through the base
            // class's RetrieveMatchingParameterTypeItem. Otherwise the stored one is reused.
            var parameterTypeItem = currentParameter.ParameterTypeItem == null
                ? RetrieveMatchingParameterTypeItem(currentParameter.DataType)
                : currentParameter.ParameterTypeItem;

            // The constructor takes the nullable flag before the list flag; swapping them would
            // mislabel rows.
            return new ServiceParameterItem<GrpcServiceProcessParameter>(currentParameter, isNullable, isList, currentParameter.ContractType, parameterTypeItem, variableType);
        }
        #endregion overrides
    }
}
