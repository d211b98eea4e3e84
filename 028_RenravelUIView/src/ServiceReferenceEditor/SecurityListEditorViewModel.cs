/*
 * Keeps two bindable lists, one of basic and one of API-key security definitions of a REST service
 * reference, in step with the model, and exposes add, edit and delete commands for them.
 * SynchronizeData copies the model's two collections into local ObservableCollections,
 * re-evaluates the add commands and registers the model collections with ChangeMonitor. Add and
 * edit open a modal editor through NavigationService and seed it with ModelDefinition; edit also
 * passes the selected definition. Delete removes the item from the model's collection directly.
 * ConfigureCommands must have built the add commands before SynchronizeData runs, because
 * RaiseRestComponentCommands calls methods on them.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using System.Collections.ObjectModel;

    using Renravel.DataManagement;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;

    using Prism.Commands;

    public class SecurityListEditorViewModel : ModelEditorComponentViewModel<IRestServiceReferenceDefinition>, ISecurityListEditorViewModel
    {
        /// <summary>
        /// The view binds to these local copies, not to the model collections. The Load methods
        /// refill them from ModelDefinition on each synchronization.
        /// </summary>
        private ObservableCollection<IBasicSecurityDefinition> basicSecurityDefinitions;
        private ObservableCollection<IApiKeySecurityDefinition> apiKeySecurityDefinitions;
        private DelegateCommand addApiKeySecurityCommand;
        private DelegateCommand addBasicSecurityCommand;
        private DelegateCommand<IApiKeySecurityDefinition> editApiKeySecurityCommand;
        private DelegateCommand<IBasicSecurityDefinition> editBasicSecurityCommand;
        private DelegateCommand<IApiKeySecurityDefinition> deleteApiKeySecurityCommand;
        private DelegateCommand<IBasicSecurityDefinition> deleteBasicSecurityCommand;

        public ObservableCollection<IBasicSecurityDefinition> BasicSecurityDefinitions
        {
            get => basicSecurityDefinitions;
            set
            {
                OnPropertyChanging();
                if (Equals(BasicSecurityDefinitions, value)) return;
                basicSecurityDefinitions = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IApiKeySecurityDefinition> ApiKeySecurityDefinitions
        {
            get => apiKeySecurityDefinitions;
            set
            {
                OnPropertyChanging();
                if (Equals(ApiKeySecurityDefinitions, value)) return;
                apiKeySecurityDefinitions = value;
                OnPropertyChanged();
            }
        }
        public DelegateCommand AddApiKeySecurityCommand
        {
            get => addApiKeySecurityCommand;
            set
            {
                if (Equals(AddApiKeySecurityCommand, value)) return;
                OnPropertyChanging();
                addApiKeySecurityCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand AddBasicSecurityCommand
        {
            get => addBasicSecurityCommand;
            set
            {
                if (Equals(AddBasicSecurityCommand, value)) return;
                OnPropertyChanging();
                addBasicSecurityCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IApiKeySecurityDefinition> EditApiKeySecurityCommand
        {
            get => editApiKeySecurityCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(EditApiKeySecurityCommand, value)) return;
                editApiKeySecurityCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IBasicSecurityDefinition> EditBasicSecurityCommand
        {
            get => editBasicSecurityCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(EditBasicSecurityCommand, value)) return;
                editBasicSecurityCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IApiKeySecurityDefinition> DeleteApiKeySecurityCommand
        {
            get => deleteApiKeySecurityCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(DeleteApiKeySecurityCommand, value)) return;
                deleteApiKeySecurityCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IBasicSecurityDefinition> DeleteBasicSecurityCommand
        {
            get => deleteBasicSecurityCommand;
            set
            {
                OnPropertyChanging();
                if (Equals(DeleteBasicSecurityCommand, value)) return;
                deleteBasicSecurityCommand = value;
                OnPropertyChanged();
            }
        }

        public SecurityListEditorViewModel(ISecurityListEditorView view)
            : base(view)
        {
        }

        /// <summary>
        /// Runs the reload with IsInitializing set to true and resets it to false once the
        /// collections are rebuilt and monitored.
        /// </summary>
        protected override void SynchronizeData()
        {
            IsInitializing = true;

            LoadSecurityDefinitions();
            // The add commands are re-evaluated after the reload because their predicate reads
            // ModelDefinition and SourceEditor state, which may have changed.
            RaiseRestComponentCommands();

            // ChangeMonitor receives the model's own collections, so later changes made by delete
            // or by the editors are the ones it tracks.
            MonitorAllEntities();

            IsInitializing = false;
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Both add commands share one predicate, so they are enabled and disabled together.
            AddApiKeySecurityCommand = new DelegateCommand(ExecuteAddApiKeySecurityCommand, CanExecuteAddSecurityCommand);
            AddBasicSecurityCommand = new DelegateCommand(ExecuteAddBasicSecurityCommand, CanExecuteAddSecurityCommand);

            // CanExecuteDelete takes the common IRestSecurityDefinition, so one method serves as
            // the predicate for both typed delete commands.
            DeleteApiKeySecurityCommand = new DelegateCommand<IApiKeySecurityDefinition>(ExecuteDeleteApiKeySecurity, CanExecuteDelete);
            DeleteBasicSecurityCommand = new DelegateCommand<IBasicSecurityDefinition>(ExecuteDeleteBasicSecurity, CanExecuteDelete);

            // Edit commands have no can-execute predicate and stay enabled whatever the lock
            // state.
            EditApiKeySecurityCommand = new DelegateCommand<IApiKeySecurityDefinition>(ExecuteEditApiKeySecurity);
            EditBasicSecurityCommand = new DelegateCommand<IBasicSecurityDefinition>(ExecuteEditBasicSecurity);
        }

        private void RaiseRestComponentCommands()
        {
            AddApiKeySecurityCommand.RaiseCanExecuteChanged();
            AddBasicSecurityCommand.RaiseCanExecuteChanged();
        }

        private void MonitorAllEntities()
        {
            ChangeMonitor.MonitorCollection(ModelDefinition.ApiKeySecurityDefinitions);
            ChangeMonitor.MonitorCollection(ModelDefinition.BasicSecurityDefinitions);
        }

        /// <summary>
        /// Every condition must hold. For example, a reference that has never been saved, or one
        /// with no service addresses yet, keeps both add commands disabled even when it is
        /// unlocked.
        /// </summary>
        private bool CanExecuteAddSecurityCommand() => SourceEditor != null
                                                       && ModelDefinition != null
                                                       && ModelDefinition.ServiceAddresses.IsNotEmpty()
                                                       && SourceEditor.IsLocked == false
                                                       && SourceEditor.HasNeverBeenSaved == false;

        private void ExecuteAddApiKeySecurityCommand()
        {
            using (WaitCursor.StartWait())
            {
                // SetApiKeySecurity seeds the editor only with ModelDefinition. Unlike edit, it
                // passes no SecurityDefinition, so the editor starts on a new entry.
                NavigationService.Current.NavigateTo<IApiKeySecurityEditorViewModel>(RegionNames.ViewBoundModalWindow, SetApiKeySecurity);
            }
        }

        private void ExecuteAddBasicSecurityCommand()
        {
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IBasicSecurityEditorViewModel>(RegionNames.ViewBoundModalWindow, SetBasicSecurity);
            }
        }

        /// <summary>
        /// The argument is ignored. Deletion depends only on whether the source editor is locked.
        /// </summary>
        private bool CanExecuteDelete(IRestSecurityDefinition o) => SourceEditor.IsLocked == false;

        private void ExecuteDeleteApiKeySecurity(IApiKeySecurityDefinition o)
        {
            // The interface argument is cast to the concrete class before it is removed from the
            // model's collection.
            var typedObject = o as ApiKeySecurityDefinition;
            // Only the model collection changes here. ApiKeySecurityDefinitions is refilled only
            // when LoadSecurityDefinitions runs again.
            ModelDefinition.ApiKeySecurityDefinitions.Remove(typedObject);
        }

        private void ExecuteDeleteBasicSecurity(IBasicSecurityDefinition o)
        {
            var typedObject = o as BasicSecurityDefinition;
            ModelDefinition.BasicSecurityDefinitions.Remove(typedObject);
        }

        private void ExecuteEditApiKeySecurity(IApiKeySecurityDefinition o)
        {
            using (WaitCursor.StartWait())
            {
                // The callback hands the modal editor both the owning model and the definition
                // being edited, so the editor changes that instance.
                NavigationService.Current.NavigateTo<IApiKeySecurityEditorViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
                {
                    viewModel.ModelDefinition = ModelDefinition;
                    viewModel.SecurityDefinition = o;
                });
                // Once navigation returns, Refresh is called with ModelDefinition and true so this
                // editor picks up the edits.
                Refresh(ModelDefinition, true);
            }
        }

        private void ExecuteEditBasicSecurity(IBasicSecurityDefinition o)
        {
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IBasicSecurityEditorViewModel>(RegionNames.ViewBoundModalWindow, viewModel =>
                {
                    viewModel.ModelDefinition = ModelDefinition;
                    viewModel.SecurityDefinition = o;
                });
            }
            // Here Refresh runs after the wait cursor scope ends, unlike in the API-key path.
            Refresh(ModelDefinition, true);
        }

        private void LoadSecurityDefinitions()
        {
            LoadBasicSecurityDefinitionFromCollection();
            LoadApiKeyDefinitionFromCollection();
        }

        private void LoadBasicSecurityDefinitionFromCollection()
        {
            // The existing collection instance is reused and cleared, so bindings to it see Clear
            // and Add notifications. A new instance is created, through the notifying setter, only
            // on the first load.
            if (BasicSecurityDefinitions != null)
            {
                BasicSecurityDefinitions.Clear();
            }
            else
            {
                BasicSecurityDefinitions = new ObservableCollection<IBasicSecurityDefinition>();
            }

            // Copies the current basic definitions from the model. A later change to the model is
            // not reflected until the next load.
            BasicSecurityDefinitions.AddRange(ModelDefinition.BasicSecurityDefinitions);
        }

        private void LoadApiKeyDefinitionFromCollection()
        {
            if (ApiKeySecurityDefinitions != null)
            {
                ApiKeySecurityDefinitions.Clear();
            }
            else
            {
                ApiKeySecurityDefinitions = new ObservableCollection<IApiKeySecurityDefinition>();
            }

            ApiKeySecurityDefinitions.AddRange(ModelDefinition.ApiKeySecurityDefinitions);
        }

        /// <summary>
        /// Navigation callback for adding an API-key definition. It supplies the model that the new
        /// definition belongs to.
        /// </summary>
        private void SetApiKeySecurity(IApiKeySecurityEditorViewModel o)
        {
            o.ModelDefinition = ModelDefinition;
        }

        private void SetBasicSecurity(IBasicSecurityEditorViewModel o)
        {
            o.ModelDefinition = ModelDefinition;
        }
    }
}
