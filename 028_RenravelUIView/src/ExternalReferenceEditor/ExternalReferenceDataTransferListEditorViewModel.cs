/*
 * Lists the data transfer definitions whose originator is the edited external reference, sorted by
 * display name, and offers commands to add one, open one or delete one. SynchronizeData rebuilds
 * the list only when DataTransferDefinitionService reports a newer LastUpdateTimestamp than the
 * one recorded at the last build. Adding opens the data transfer editor in the primary workspace
 * and is enabled only while SaveEnabled holds. Deleting goes through a modal refactoring dialog,
 * whose post-refactoring action refreshes the service provider, the primary workspace and then
 * this list.
 */
using System;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;
using MiriRa.DataTransfer;
using System.Collections.ObjectModel;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure;
using Renravel.UI.View.Refactoring;
using Renravel.Infrastructure.UserInterface;
using Prism.Commands;
using Renravel.Infrastructure.Region;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.ExternalService;
using MiriRa.Refactoring;
using Renravel.UI.Common.UserControls.Refactoring;
using MiriRa.Taxonomy;

namespace Renravel.UI.View.ExternalReferenceEditor {
    public class ExternalReferenceDataTransferListEditorViewModel : ModelEditorComponentViewModel<IExternalReferenceDefinition>, IExternalReferenceDataTransferListEditorViewModel {

        /// <summary>
        /// The service timestamp seen at the last rebuild. It starts at zero, so the first sync
        /// builds the list only if the service timestamp is above zero.
        /// </summary>
        private long dataTransferLibrariesLastUpdateTimestamp;

        private DelegateCommand addDataTransferCommand;
        public DelegateCommand AddDataTransferCommand {
            get { return addDataTransferCommand; }
            set {
                if (Equals(addDataTransferCommand, value)) return;
                OnPropertyChanging(() => AddDataTransferCommand);
                addDataTransferCommand = value;
                OnPropertyChanged(() => AddDataTransferCommand);
            }
        }

        private DelegateCommand<IDataTransferDefinition> navigateToDataTransferCommand;
        public DelegateCommand<IDataTransferDefinition> NavigateToDataTransferCommand {
            get { return navigateToDataTransferCommand; }
            set {
                OnPropertyChanging(() => NavigateToDataTransferCommand);
                if (Equals(NavigateToDataTransferCommand, value)) return;
                navigateToDataTransferCommand = value;
                OnPropertyChanged(() => NavigateToDataTransferCommand);
            }
        }

        private DelegateCommand<IDataTransferDefinition> deleteDataTransferCommand;
        public DelegateCommand<IDataTransferDefinition> DeleteDataTransferCommand {
            get { return deleteDataTransferCommand; }
            set {
                OnPropertyChanging(() => DeleteDataTransferCommand);
                if (Equals(DeleteDataTransferCommand, value)) return;
                deleteDataTransferCommand = value;
                OnPropertyChanged(() => DeleteDataTransferCommand);
            }
        }

        private ObservableCollection<IDataTransferDefinition> dataTransfers;
        public ObservableCollection<IDataTransferDefinition> DataTransfers {
            get { return dataTransfers; }
            set {
                OnPropertyChanging(() => DataTransfers);
                if (Equals(DataTransfers, value)) return;
                dataTransfers = value;
                OnPropertyChanged(() => DataTransfers);
            }
        }


        public ExternalReferenceDataTransferListEditorViewModel(IExternalReferenceDataTransferListEditorView view) : base(view) {
        }

        protected override void ConfigureCommands() {
            base.ConfigureCommands();
            // CanExecute is only re-read when RaiseCanExecuteChanged is called, so every path that
            // rebuilds the list also raises it.
            AddDataTransferCommand = new DelegateCommand(AddDataTransfer, SaveEnabled);
            NavigateToDataTransferCommand = new DelegateCommand<IDataTransferDefinition>(NavigateToDataTransfer);
            DeleteDataTransferCommand = new DelegateCommand<IDataTransferDefinition>(DeleteSelectedDataTransfer);
        }


        protected override void SynchronizeData() {
            IsInitializing = true;

            AssembleDataTransferList();
            // SaveEnabled depends on SourceEditor and ModelDefinition state that may have changed
            // since the last sync, so the Add button is re-evaluated here.
            AddDataTransferCommand.RaiseCanExecuteChanged();
            IsInitializing = false;
        }

        private void AssembleDataTransferList() {
            // For example, with a recorded value of 0 and a service value of 5, the list is
            // rebuilt and 5 is stored; a later sync that still sees 5 leaves the list untouched.
            if (dataTransferLibrariesLastUpdateTimestamp < DataTransferDefinitionService.Current.LastUpdateTimestamp) {
                // The existing collection is cleared and refilled so bound views keep the same
                // instance; the setter, and with it change notification, runs only the first time.
                if (DataTransfers != null) { 
                    DataTransfers.Clear();
                }
                else {
                    DataTransfers = new ObservableCollection<IDataTransferDefinition>();
                }
                // The list is ordered ascending by DisplayName before it is added, so the
                // collection is filled already sorted.
                List<IDataTransferDefinition> transfers = DataTransferDefinitionService.Current.FindDefinitionsForOriginator(ModelDefinition, null, OperatingContext).OrderBy(dataTransfer=>dataTransfer.DisplayName).ToList();
                DataTransfers.AddRange(transfers);
                // The timestamp is stored only after the list is refilled.
                dataTransferLibrariesLastUpdateTimestamp = DataTransferDefinitionService.Current.LastUpdateTimestamp;
            }
        }

        private void DeleteSelectedDataTransfer(IDataTransferDefinition o) {
            // The lambda configures the modal refactoring view model before it is shown.
            NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow, viewModel => {
                viewModel.RefactoringSource = o;
                var refactorTask = new RemoveDataTransferRefactoringTask(o);
                // Each refresh returns a new collection holding one request, but every request
                // wraps the same removal task for the chosen definition.
                viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>() { new RefactoringRequest(refactorTask, OperatingContext) };

                // This runs after the refactoring has been applied; the rebuild below takes effect
                // only if the removal advanced the service timestamp.
                viewModel.PostRefactoringAction = identifier => {
                    using (WaitCursor.StartWait()) {
                        ServiceProvider.Current.RefreshProvider();
                        RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                        
                        AssembleDataTransferList();
                        AddDataTransferCommand.RaiseCanExecuteChanged();
                    }
                };
            });
        }

        private bool SaveEnabled() {
            // Adding requires an editor that is unlocked and has been saved at least once, plus a
            // definition that has a Reference.
            return SourceEditor != null && ModelDefinition != null && ModelDefinition.Reference != null && !SourceEditor.IsLocked && !SourceEditor.HasNeverBeenSaved;
        }

        private void AddDataTransfer() {
            // The library id and the reference id identify the originator. CategoryName comes from
            // the first tag whose type is Category, and FirstOrDefault yields null when no such
            // tag exists.
            NavigationService.Current.NavigateTo<DataTransferEditor.DataTransferEditorNavigationParameters, DataTransferEditor.IExternalReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace, new DataTransferEditor.DataTransferEditorNavigationParameters(ModelDefinition.LibraryDefinition.Id, ModelDefinition.Id) {CategoryName=ModelDefinition.Tags.FirstOrDefault(tag=>tag.TagType == TagType.Category).IfNotNull(tag=>tag.TagName)});
        }

        private void NavigateToDataTransfer(IDataTransferDefinition o) {
            // Opening a definition is handed to ModelNavigationService together with the current
            // OperatingContext.
            ModelNavigationService.Current.Navigate(o,OperatingContext);
        }


    }
}
