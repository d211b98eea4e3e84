/*
 * Base view model for the list of data transfers that come from a service reference definition.
 * ConfigureCommands creates the add, navigate and delete commands. SynchronizeData then refills
 * DataTransfers, but only when the data transfer service reports an update timestamp newer than
 * the last full load. Deleting goes through a modal refactoring window, whose post-action
 * refreshes the navigation tree, the workspace and this list. Subclasses choose where the add
 * command navigates.
 */
using System;
using Renravel.Infrastructure.Composition;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Refactoring;
using MiriRa.Taxonomy;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.Refactoring;
using Renravel.UI.View.DataTransferEditor;
using Renravel.UI.View.Refactoring;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public abstract class ServiceReferenceDataTransferListEditorViewModel<TModelDefinition>
		: ModelEditorComponentViewModel<TModelDefinition>, IServiceReferenceDataTransferListEditorViewModel<TModelDefinition>
		where TModelDefinition : class, IServiceReferenceDefinition
	{
		/// <summary>
		/// Starts at 0, so the first synchronization loads only if the service timestamp is
		/// positive; otherwise DataTransfers stays null.
		/// </summary>
		private long lastFullyLoadedTimestamp;
		private DelegateCommand addDataTransferCommand;
		private DelegateCommand<IDataTransferDefinition> navigateToDataTransferCommand;
		private DelegateCommand<IDataTransferDefinition> deleteDataTransferCommand;
		private ObservableCollection<IDataTransferDefinition> dataTransferCollectionItems;
		public ServiceReferenceDataTransferListEditorViewModel(IServiceReferenceDataTransferListEditorView view) : base(view)
		{
		}

		/// <summary>
		/// The add command calls this with the owning library id, this definition's id and its
		/// category name; subclasses open their own editor.
		/// </summary>
		protected abstract void ExecuteAddDataTransferCommand(DataTransferEditorNavigationParameters dataTransferEditorNavigationParameters);

		public DelegateCommand AddDataTransferCommand
		{
			get => addDataTransferCommand;
			set
			{
				if (ReferenceEquals(addDataTransferCommand, value)) return;
				if (Equals(addDataTransferCommand, value)) return;
                OnPropertyChanging(nameof(AddDataTransferCommand));
                addDataTransferCommand = value;
				OnPropertyChanged(nameof(AddDataTransferCommand));
			}
		}

		public DelegateCommand<IDataTransferDefinition> NavigateToDataTransferCommand
		{
			get => navigateToDataTransferCommand;
			set
			{
                // Unlike AddDataTransferCommand, PropertyChanging is raised before the equality
                // check, so it fires even when the value does not change.
                OnPropertyChanging(nameof(NavigateToDataTransferCommand));
                if (Equals(NavigateToDataTransferCommand, value)) return;
				navigateToDataTransferCommand = value;
				OnPropertyChanged(nameof(NavigateToDataTransferCommand));
			}
		}

		public DelegateCommand<IDataTransferDefinition> DeleteDataTransferCommand
		{
			get => deleteDataTransferCommand;
			set
			{
                OnPropertyChanging(nameof(DeleteDataTransferCommand));
                if (Equals(DeleteDataTransferCommand, value)) return;
				deleteDataTransferCommand = value;
				OnPropertyChanged(nameof(DeleteDataTransferCommand));
			}
		}

		public ObservableCollection<IDataTransferDefinition> DataTransfers
		{
			get => dataTransferCollectionItems;
			set
			{
                OnPropertyChanging(nameof(DataTransfers));
                if (Equals(DataTransfers, value)) return;
				dataTransferCollectionItems = value;
				OnPropertyChanged(nameof(DataTransfers));
			}
		}

		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			// Only the add command has a can-execute check; the navigate and delete commands are
			// always enabled.
			AddDataTransferCommand = new DelegateCommand(AddDataTransferCommandExecute, AddDataTransferCommandCanExecute);
			NavigateToDataTransferCommand = new DelegateCommand<IDataTransferDefinition>(NavigateToDataTransferCommandExecute);
			DeleteDataTransferCommand = new DelegateCommand<IDataTransferDefinition>(DeleteDataTransferCommandExecute);
		}

		protected override void SynchronizeData()
		{
			IsInitializing = true;
			SynchronizeDataTransfers();
			// The add command depends on ModelDefinition and SourceEditor state, so its
			// can-execute is raised again after each sync.
			AddDataTransferCommand.RaiseCanExecuteChanged();
			IsInitializing = false;
		}

		private void SynchronizeDataTransfers()
		{
			// The list reloads only if the service changed after the last load: last 5 and service
			// 7 reloads and stores 7, but last 7 and service 7 keeps the current items.
			if (lastFullyLoadedTimestamp < DataTransferDefinitionService.Current.LastUpdateTimestamp)
			{
				// Clearing the existing collection keeps the bound instance in place; a new
				// collection is created only when none exists yet.
				if (DataTransfers != null)
				{
					DataTransfers.Clear();
				}
				else
				{
					DataTransfers = new ObservableCollection<IDataTransferDefinition>();
				}

				// The definitions found for this model definition in the operating context are
				// sorted by DisplayName before they are added.
				List<IDataTransferDefinition> allDataTransfers = DataTransferDefinitionService.Current
					.FindDefinitionsForOriginator(ModelDefinition, null, OperatingContext).OrderBy(dataTransfer => dataTransfer.DisplayName).ToList();
				DataTransfers.AddRange(allDataTransfers);
                lastFullyLoadedTimestamp = DataTransferDefinitionService.Current.LastUpdateTimestamp;
			}
		}

		private void DeleteDataTransferCommandExecute(IDataTransferDefinition dataTransfer)
		{
			// Opens the refactoring window as a modal with a single request that removes the given
			// data transfer. After it runs, the navigation tree, the primary workspace and this
			// list are refreshed under a wait cursor, and the add command is re-evaluated. The
			// list itself reloads only if the service timestamp went up.
			NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(RegionNames.ViewBoundModalWindow, viewModel => { viewModel.RefactoringSource = dataTransfer; RemoveDataTransferRefactoringTask refactoringTask = new RemoveDataTransferRefactoringTask(dataTransfer); viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest> { new RefactoringRequest(refactoringTask, OperatingContext) }; viewModel.PostRefactoringAction = identifier => { using (WaitCursor.StartWait()) { ArtifactNavigationService.Current.RefreshActiveNavigationTree(); RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace); SynchronizeDataTransfers(); AddDataTransferCommand.RaiseCanExecuteChanged(); } }; });
		}

		private void NavigateToDataTransferCommandExecute(IDataTransferDefinition dataTransfer)
		{
			ModelNavigationService.Current.Navigate(dataTransfer, OperatingContext);
		}

		private bool AddDataTransferCommandCanExecute()
		{
			// Adding needs a definition that is loaded, unlocked, saved at least once and has at
			// least one service address. The null checks come first, so the later member accesses
			// do not throw.
			return SourceEditor != null && ModelDefinition != null && ModelDefinition.ServiceAddresses.IsNotEmpty() && !SourceEditor.IsLocked && !SourceEditor.HasNeverBeenSaved;
		}

		private void AddDataTransferCommandExecute()
		{
			// The category is the name of the first Category tag, or null when the definition has
			// none.
			ExecuteAddDataTransferCommand(new DataTransferEditorNavigationParameters(ModelDefinition.LibraryDefinition.Id, ModelDefinition.Id)
			{
				CategoryName = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category)?.TagName
			});
		}
	}
}
