namespace Renravel.UI.View.ServiceProcess.ParameterListEditor
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using UI.Common.UserControls;
    using Infrastructure;
    using MiriRa.Entity;
    using MiriRa.WebService;
    using MiriRa.WebService.Interface;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using Prism.Commands;

    /// <summary>
    /// Provides the base class for providing View Model related to the parameter editing and management.
    /// </summary>
    /// <typeparam name="TModelDefinition">The type of the process parameters containing model (e.g. WebService or IntegrationConnector).</typeparam>
    /// <typeparam name="TProcessParameterCollection">The type of the process parameters collection.</typeparam>
    /// <typeparam name="TProcessParameter">The type of the process parameter.</typeparam>
    /// <seealso cref="UI.Common.UserControls.ModelEditorComponentViewModel{TModelDefinition}" />
    /// <seealso cref="UI.View.ServiceProcess.ParameterListEditor.IParameterListEditorViewModel{TModelDefinition}" />
    /// <seealso cref="UI.Common.UserControls.IParameterListEditorViewModelBase" />
    public abstract class ParameterListEditorViewModel<TModelDefinition, TProcessParameterCollection, TProcessParameter>
        : ModelEditorComponentViewModel<TModelDefinition>, IParameterListEditorViewModel<TModelDefinition>, IParameterListEditorViewModelBase
        where TModelDefinition : class, IParametersProviderModelDefinition<TProcessParameterCollection, TProcessParameter>
        where TProcessParameterCollection : class, IProcessParameterCollection<TProcessParameter>
        where TProcessParameter : class, IProcessParameter
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterListEditorViewModel{TModelDefinition, TProcessParameterCollection, TProcessParameter}"/> class.
        /// </summary>
        /// <param name="view">Instance of <see cref="IParameterListEditorView"/> logically attached to the view model to be created.</param>
        protected ParameterListEditorViewModel(IParameterListEditorView view) : base(view)
        {
            InputParameters = new ObservableCollection<IEntityDataItem>();
            OutputParameters = new ObservableCollection<IEntityDataItem>();
        }

        #region Operations

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();

            Title = "Parameters";
            // The tick count of the current local time marks when the editor was set up.
            LastUpdateTimestamp = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Configures the commands provided to the user interface
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            NavigateToModelCommand = new DelegateCommand<IEntityDataItem>(ExecuteNavigateToModelCommand);
            // Adding is delegated to the derived class with the list kind chosen by the button;
            // these commands have no CanExecute condition, so they stay available while the editor
            // is locked.
            AddInputParameterCommand = new DelegateCommand(delegate { AddParameter(VariableType.Input); });
            AddOutputParameterCommand = new DelegateCommand(delegate { AddParameter(VariableType.Output); });
            EditParameterCommand = new DelegateCommand<IEntityDataItem>(delegate(IEntityDataItem o) { EditParameter(o); });
            // Deletion is only offered while the editor is unlocked; the predicate is evaluated
            // when the command queries CanExecute, so the lock state is read at that moment.
            DeleteParameterCommand = new DelegateCommand<IEntityDataItem>(ExecuteDeleteParameterCommand, o => !SourceEditor.IsLocked);
        }

        /// <summary>
        /// Executes the delete parameter command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected virtual void ExecuteDeleteParameterCommand(IEntityDataItem parameter)
        {
            // A non-null argument that is not a ServiceParameterItem of this parameter type sets
            // the selection to null, so the early return below applies to it as well as to null.
            SourceEditor.SelectedProperty = parameter as ServiceParameterItem<TProcessParameter>;

            if (SourceEditor.SelectedProperty == null)
            {
                return;
            }

            // The item is removed from the model collection matching its VariableType; an item
            // whose type is neither Input nor Output leaves the model unchanged but the lists are
            // still rebuilt.
            var serviceParameterItem = SourceEditor.SelectedProperty as ServiceParameterItem<TProcessParameter>;

            if (serviceParameterItem.VariableType == VariableType.Input)
            {
                ModelDefinition.InputParameters.Remove(serviceParameterItem.ProcessParameter);
            }

            if (serviceParameterItem.VariableType == VariableType.Output)
            {
                ModelDefinition.OutputParameters.Remove(serviceParameterItem.ProcessParameter);
            }

            // The displayed lists are copies, not views of the model, so they only reflect the
            // removal after this rebuild.
            SynchronizeData();
        }

        /// <summary>
        /// Synchronizes the data.
        /// </summary>
        protected override void SynchronizeData()
        {
            // IsInitializing stays true for the whole rebuild so that clearing and refilling the
            // displayed lists is not taken for user edits; it is only reset if no step below
            // throws.
            IsInitializing = true;

            var preparedParameters = new List<ServiceParameterItem<TProcessParameter>>();

            if (ModelDefinition.InputParameters.IsNotEmpty())
            {
                foreach (var inputParameter in ModelDefinition.InputParameters)
                {
                    var parameterItem = PrepareParameterItem(inputParameter, VariableType.Input);
                    preparedParameters.Add(parameterItem);
                }
            }

            // Each list is cleared even when the model has no parameters of that kind, so removing
            // the last parameter leaves an empty list rather than stale items.
            InputParameters.Clear();

            if (preparedParameters.Any())
            {
                // Items are shown sorted by parameter name regardless of their order in the model;
                // for example, model order "zip", "age" is displayed as "age", "zip".
                InputParameters.AddRange(preparedParameters.OrderBy(parameter => parameter.ProcessParameter.Name));
            }
           
            // A fresh list is used for outputs so that input items are not appended to the output
            // list.
            preparedParameters = new List<ServiceParameterItem<TProcessParameter>>();

            if (ModelDefinition.OutputParameters.IsNotEmpty())
            {
                foreach (var outputParameter in ModelDefinition.OutputParameters)
                {
                    var parameterItem = PrepareParameterItem(outputParameter, VariableType.Output);
                    preparedParameters.Add(parameterItem);
                }
            }

            OutputParameters.Clear();

            if (preparedParameters.Any())
            {

                 OutputParameters.AddRange(preparedParameters.OrderBy(parameter => parameter.ProcessParameter.Name));
            }

            // The model collections are passed to the change monitor on every rebuild, including
            // after each delete.
            ConfigureChangeMonitor();

            IsInitializing = false;
        }

        /// <summary>
        /// Configures the change monitor.
        /// </summary>
        protected virtual void ConfigureChangeMonitor()
        {
            ChangeMonitor.MonitorCollection<TProcessParameterCollection, TProcessParameter>(ModelDefinition.InputParameters);
            ChangeMonitor.MonitorCollection<TProcessParameterCollection, TProcessParameter>(ModelDefinition.OutputParameters);
        }

        /// <summary>
        /// Prepares the parameter item.
        /// </summary>
        /// <param name="currentParameter">The current parameter.</param>
        /// <param name="variableType">Type of the variable.</param>
        /// <returns>ServiceParameterItem`1.</returns>
        protected abstract ServiceParameterItem<TProcessParameter> PrepareParameterItem(TProcessParameter currentParameter, VariableType variableType);

        /// <summary>
        /// Edits the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected abstract void EditParameter(IEntityDataItem parameter);

        /// <summary>
        /// Adds the parameter.
        /// </summary>
        /// <param name="variableType">Type of the variable.</param>
        protected abstract void AddParameter(VariableType variableType);

        /// <summary>
        /// Executes the navigate to model command.
        /// </summary>
        /// <param name="entityDataItem">The parameter.</param>
        protected abstract void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem);

        /// <summary>
        /// Retrieves the matching parameter type item.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>ParameterTypeItem.</returns>
        protected ParameterTypeItem RetrieveMatchingParameterTypeItem(ITypeDefinition dataType)
        {
            // A type whose inner definition has no matching entry falls back to the entry carrying
            // the InvalidTypeDefinition id; if that entry is also absent the result is null.
            // dataType and its InnerTypeDefinition must not be null, and AvailableTypes must
            // already be assigned.
            return AvailableTypes.FirstOrDefault(parameterItem => Equals(parameterItem.Id, dataType.InnerTypeDefinition.Id)) ?? AvailableTypes.FirstOrDefault(parameterItem => Equals(parameterItem.Id, new InvalidTypeDefinition().Id));
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the input parameters.
        /// </summary>
        /// <value>The input parameters.</value>
        public ObservableCollection<IEntityDataItem> InputParameters { get; set; }

        /// <summary>
        /// Gets or sets the output parameters.
        /// </summary>
        /// <value>The output parameters.</value>
        public ObservableCollection<IEntityDataItem> OutputParameters { get; set; }

        /// <summary>
        /// Gets or sets the navigate to model command.
        /// </summary>
        /// <value>The navigate to model command.</value>
        public DelegateCommand<IEntityDataItem> NavigateToModelCommand { get; set; }

        /// <summary>
        /// Gets or sets the available types.
        /// </summary>
        /// <value>The available types.</value>
        public ObservableCollection<ParameterTypeItem> AvailableTypes { get; set; }

        /// <inheritdoc />
        public DelegateCommand AddInputParameterCommand { get; set; }

        /// <inheritdoc />
        public DelegateCommand AddOutputParameterCommand { get; set; }

        /// <inheritdoc />
        public DelegateCommand<IEntityDataItem> DeleteParameterCommand { get; set; }

        /// <inheritdoc />
        public DelegateCommand<IEntityDataItem> EditParameterCommand { get; set; }

        #endregion
    }
}
