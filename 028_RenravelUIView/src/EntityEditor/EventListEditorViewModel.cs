/*
 * Runs the "Events" panel of an entity editor: it keeps a sorted copy of the model's events and
 * wires commands that add, edit or delete an event, delete an event's redo or reversal process,
 * and open an event's forward, redo or reversal process in the process editor. Every change goes
 * through EntityDefinitionService refactorings. A success triggers
 * SourceEditor.PerformPostSaveProcessing and RefreshModel, and then SynchronizeData rebuilds the
 * list. Deletions in an offline project, or deletions that touch a process with pending
 * version-control changes, first ask for a Yes/No confirmation. The handlers attached to a process
 * editor resynchronize this list when that editor saves or adds a correction process.
 */
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.CorrectionProcess;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.EntityEditorComponent;
using Renravel.UI.View.ProcessEditor;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Renravel.UI.View.EntityEditor
{
	/// <summary>
	/// View model for the event list; ConfigureCommands must run before SynchronizeData, because
	/// SynchronizeData calls AddCommand.RaiseCanExecuteChanged.
	/// </summary>
	public class EventListEditorViewModel : EntityEditorComponentViewModel, IEventListEditorViewModel
	{
		private DelegateCommand _addCommand;
		private DelegateCommand<IEntityDataItem> _navigateToForwardProcessCommand;
		private DelegateCommand<IEntityDataItem> _navigateToRedoProcessCommand;
		private DelegateCommand<IEntityDataItem> _navigateToReversalProcessCommand;
		private DelegateCommand<IEntityDataItem> _deleteCommand;
		private DelegateCommand<IEntityDataItem> _deleteReversalCommand;
		private DelegateCommand<IEntityDataItem> _deleteRedoCommand;
		private DelegateCommand<IEntityDataItem> _editCommand;
		/// <summary>
		/// Sorted working copy of ModelDefinition.Events bound by the view; SynchronizeData refills
		/// the same instance rather than replacing it once it exists.
		/// </summary>
		private ObservableCollection<EventDefinition> _events;

		public DelegateCommand AddCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _addCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Unlike the other command properties, this setter raises neither PropertyChanging
				// nor PropertyChanged when the value is unchanged.
				if (Equals(_addCommand, value))
				{
					return;
				}

				OnPropertyChanging("AddCommand");
				_addCommand = value;
				this.OnPropertyChanged("AddCommand");
			}
		}

		public DelegateCommand<IEntityDataItem> NavigateToForwardProcessCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _navigateToForwardProcessCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("NavigateToForwardProcessCommand");
				if (!Equals(NavigateToForwardProcessCommand, value))
				{
					_navigateToForwardProcessCommand = value;
					this.OnPropertyChanged("NavigateToForwardProcessCommand");
				}
			}
		}

		public DelegateCommand<IEntityDataItem> NavigateToRedoProcessCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _navigateToRedoProcessCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("NavigateToRedoProcessCommand");
				if (!Equals(NavigateToRedoProcessCommand, value))
				{
					_navigateToRedoProcessCommand = value;
					this.OnPropertyChanged("NavigateToRedoProcessCommand");
				}
			}
		}

		public DelegateCommand<IEntityDataItem> NavigateToReversalProcessCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _navigateToReversalProcessCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("NavigateToReversalProcessCommand");
				if (!Equals(NavigateToReversalProcessCommand, value))
				{
					_navigateToReversalProcessCommand = value;
					this.OnPropertyChanged("NavigateToReversalProcessCommand");
				}
			}
		}

		public DelegateCommand<IEntityDataItem> DeleteCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _deleteCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("DeleteCommand");
				if (!Equals(DeleteCommand, value))
				{
					_deleteCommand = value;
					this.OnPropertyChanged("DeleteCommand");
				}
			}
		}

		public DelegateCommand<IEntityDataItem> DeleteReversalCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _deleteReversalCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("DeleteReversalCommand");
				if (!Equals(DeleteReversalCommand, value))
				{
					_deleteReversalCommand = value;
					this.OnPropertyChanged("DeleteReversalCommand");
				}
			}
		}

		public DelegateCommand<IEntityDataItem> DeleteRedoCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _deleteRedoCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("DeleteRedoCommand");
				if (!Equals(DeleteRedoCommand, value))
				{
					_deleteRedoCommand = value;
					this.OnPropertyChanged("DeleteRedoCommand");
				}
			}
		}

		public DelegateCommand<IEntityDataItem> EditCommand
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _editCommand; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("EditCommand");
				if (!Equals(EditCommand, value))
				{
					_editCommand = value;
					this.OnPropertyChanged("EditCommand");
				}
			}
		}

		public ObservableCollection<EventDefinition> Events
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _events; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				OnPropertyChanging("Events");
				if (!Equals(Events, value))
				{
					_events = value;
					this.OnPropertyChanged("Events");
				}
			}
		}

		#region Constructors

		/// <summary>
		/// The view is handed to the base component, which drives Initialize, ConfigureCommands and
		/// SynchronizeData.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public EventListEditorViewModel(IEventListEditorView view) : base(view) { }

		#endregion

		#region Methods

		/// <summary>
		/// Removes the event through a refactoring over the whole project; a false result leaves
		/// the model untouched in this method and only shows an OK dialog.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DeleteEvent(EventDefinition eventDefinition)
		{
			var success = EntityDefinitionService.Current.ApplyRemoveEventRefactoring(eventDefinition, this.OperatingContext, ProjectDefinition.Current);

			if (success)
			{
				// Post-save processing runs before RefreshModel so the refreshed model reflects
				// the saved refactoring; callers still call SynchronizeData afterwards to rebuild
				// Events.
				SourceEditor.PerformPostSaveProcessing();
				SourceEditor.RefreshModel();
			}
			else
			{
				var dialogViewModelHelper = ConfirmationDialogService.Current;
				dialogViewModelHelper.Show(ConfirmationType.Ok, "The event could not be deleted.",
					"Sync this project and try again.");
			}
		}

		#endregion

		#region Overrides

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			// CanOnAdd is the only guard; the item commands take any IEntityDataItem and each
			// handler filters for EventDefinition itself.
			this.AddCommand = new DelegateCommand(this.OnAdd, this.CanOnAdd);
			this.DeleteCommand = new DelegateCommand<IEntityDataItem>(this.OnDelete);
			this.EditCommand = new DelegateCommand<IEntityDataItem>(this.OnEdit);
			this.DeleteReversalCommand = new DelegateCommand<IEntityDataItem>(this.OnDeleteReversal);
			this.DeleteRedoCommand = new DelegateCommand<IEntityDataItem>(this.OnDeleteRedo);
			this.NavigateToForwardProcessCommand = new DelegateCommand<IEntityDataItem>(this.OnNavigateToForwardProcess);
			this.NavigateToReversalProcessCommand = new DelegateCommand<IEntityDataItem>(this.OnNavigateToReversalProcess);
			this.NavigateToRedoProcessCommand = new DelegateCommand<IEntityDataItem>(this.OnNavigateToRedoProcess);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Initialize()
		{
			base.Initialize();
			this.Title = "Events";
			// Stores the current time in ticks, for example 638000000000000000, as the panel's
			// last update stamp.
			this.LastUpdateTimestamp = DateTime.Now.Ticks;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void SynchronizeData()
		{
			// IsInitializing stays true while the list is rebuilt, so changes made during the
			// refill are flagged as initialization rather than user edits.
			IsInitializing = true;

			// Registers the model's event collection with the change monitor on every
			// synchronization, so later edits to it are tracked.
			base.ChangeMonitor.MonitorCollection<EventCollection, EventDefinition>(this.ModelDefinition.Events);

			if (Events != null)
			{
				// Clearing the existing collection keeps the instance bindings already hold; a new
				// collection is created only on the first call.
				Events.Clear();
			}
			else
			{
				Events = new ObservableCollection<EventDefinition>();
			}

			// ToList snapshots the ordering by DisplayName, so events named "Closed", "Approved"
			// and "Billed" appear as Approved, Billed, Closed.
			foreach (var o in this.ModelDefinition.Events.OrderBy(currentEvent => currentEvent.DisplayName).ToList())
			{
				Events.Add(o);
			}

			// The Add button's enabled state depends on which process properties already have
			// events, so it is re-evaluated after every rebuild.
			AddCommand.RaiseCanExecuteChanged();
			// Raised explicitly because refilling the same collection instance does not go through
			// the Events setter.
			this.OnPropertyChanged("Events");
			IsInitializing = false;
		}

		#endregion

		#region Event Handlers

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDelete(IEntityDataItem o)
		{
			// A non-event item sets the selection to null, which clears it and skips the delete.
			this.SourceEditor.SelectedProperty = o as EventDefinition;

			if (this.SourceEditor.SelectedProperty != null)
			{
				// DeleteProperty reads the event back from SourceEditor.SelectedProperty, so the
				// selection must be set first.
				this.DeleteProperty();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeleteProperty()
		{
			var eventToDelete = this.SourceEditor.SelectedProperty as EventDefinition;

			if (eventToDelete != null)
			{
				var viewModel = ConfirmationDialogService.Current;

				var isPendingRedoOrReversalDelete = false;

				if (eventToDelete.HasReversal)
				{
					// The status is treated as a flag set: any status with the Pending bit, alone
					// or combined with other bits, counts as pending.
					isPendingRedoOrReversalDelete = (
														ProjectLocationService.Current.GetVersionControlStatusInfo(
															ProjectDefinition.Current,
															eventToDelete.ReversalProcessDefinition).VersionControlStatus &
														VersionControlStatus.Pending) ==
													VersionControlStatus.Pending;
				}

				if (eventToDelete.HasRedo)
				{
					// OR-assigned so a pending reversal is not overwritten when the redo process
					// is not pending.
					isPendingRedoOrReversalDelete |= (
														ProjectLocationService.Current.GetVersionControlStatusInfo(
															ProjectDefinition.Current,
															eventToDelete.RedoProcessDefinition).VersionControlStatus &
														VersionControlStatus.Pending) ==
													VersionControlStatus.Pending;
				}

				// Tested as a flag, so a location type that combines Offline with other bits also
				// requires confirmation here.
				var isDeletingOfflineProject = (ProjectDefinition.Current.LocationDco.LocationType &
												LocationType.Offline) == LocationType.Offline;

				
				if (isDeletingOfflineProject || isPendingRedoOrReversalDelete)
				{
					// When both conditions hold, the pending-changes warning is shown rather than
					// the offline warning.
					viewModel.Show(ConfirmationType.YesNo, "Are you sure you want to delete this event?",
						isPendingRedoOrReversalDelete
							? "This event has pending changes which will be lost."
							: "Deleting an event in a local project cannot be undone.", confirmationResult =>
							{
								if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
								{
									// The selection is re-read when the user answers rather than
									// reusing eventToDelete, so the event deleted is whatever is selected at
									// that moment; nothing is deleted if the selection has been
									// cleared by then.
									var selectedEvent = this.SourceEditor.SelectedProperty as EventDefinition;

									if (selectedEvent != null)
									{
										this.DeleteEvent(selectedEvent);

										this.SynchronizeData();
									}
								}
							});
				}
				else
				{
					// Online with nothing pending, the event is deleted at once without asking.
					this.DeleteEvent(eventToDelete);

					this.SynchronizeData();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDeleteProcess(EventDefinition eventDefinition, CorrectionType correctionType)
		{
			// Guard.State is given the comparison with CorrectionType.None together with the
			// message about None.
			Guard.State(correctionType == CorrectionType.None, "Correction type cannot be None.");

			// Any correction type other than Redo selects the reversal process.
			var correctionProcess = correctionType == CorrectionType.Redo
				? eventDefinition.RedoProcessDefinition
				: eventDefinition.ReversalProcessDefinition;

			var isPendingRedoOrReversalDelete = (ProjectLocationService.Current
													 .GetVersionControlStatusInfo(ProjectDefinition.Current, correctionProcess)
													 .VersionControlStatus & VersionControlStatus.Pending) ==
												VersionControlStatus.Pending;

			// Here the location type must equal Offline exactly; a value combining Offline with
			// other bits does not trigger the dialog.
			var isDeletingOfflineProject =
				ProjectDefinition.Current.LocationDco.LocationType == LocationType.Offline;

			if (isDeletingOfflineProject || isPendingRedoOrReversalDelete)
			{
				var viewModel = ConfirmationDialogService.Current;

				// The correction type is formatted into the message, for example "Are you sure you
				// want to delete this Redo process?".
				viewModel.Show(ConfirmationType.YesNo, $"Are you sure you want to delete this {correctionType} process?",
					isPendingRedoOrReversalDelete
						? "This process has pending changes which will be lost."
						: "Deleting a process in a local project cannot be undone.", confirmationResult =>
						{
							if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
							{
								// The event and correction type captured when the dialog opened
								// are used, not the selection at the time the user answers.
								DeleteProcess(eventDefinition, correctionType);

								this.SynchronizeData();
							}
						});
			}
			else
			{
				DeleteProcess(eventDefinition, correctionType);

				this.SynchronizeData();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeleteProcess(EventDefinition eventDefinition, CorrectionType correctionType)
		{
			// Removes only the chosen correction process from the event; the event itself stays.
			var success = EntityDefinitionService.Current.ApplyRemoveCorrectionProcessRefactoring(eventDefinition, correctionType, this.OperatingContext, ProjectDefinition.Current);

			if (success)
			{
				SourceEditor.PerformPostSaveProcessing();
				SourceEditor.RefreshModel();
			}
			else
			{
				var dialogViewModelHelper = ConfirmationDialogService.Current;

				// On failure nothing is refreshed, and the dialog names the type, for example "The
				// Reversal process could not be deleted.".
				dialogViewModelHelper.Show(ConfirmationType.Ok, $"The {correctionType} process could not be deleted.",
					"Sync this project and try again.");
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAdd()
		{
			// A null event tells the event editor dialog to create a new event rather than edit
			// one.
			NavigateToEditEventView(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEdit(IEntityDataItem o)
		{
			var currentEvent = o as EventDefinition;
			NavigateToEditEventView(currentEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDeleteReversal(IEntityDataItem o)
		{
			this.SourceEditor.SelectedProperty = o as EventDefinition;

			if (this.SourceEditor.SelectedProperty != null)
			{
				// The non-null check on the selection just set from o means o is an
				// EventDefinition, so the direct cast here follows from it.
				this.OnDeleteProcess((EventDefinition) o, CorrectionType.Reversal);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDeleteRedo(IEntityDataItem o)
		{
			this.SourceEditor.SelectedProperty = o as EventDefinition;

			if (this.SourceEditor.SelectedProperty != null)
			{
				this.OnDeleteProcess((EventDefinition)o, CorrectionType.Redo);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnNavigateToRedoProcess(IEntityDataItem o)
		{
			var currentEvent = o as EventDefinition;
			this.NavigateToProcessEditor(currentEvent, CorrectionType.Redo);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnNavigateToReversalProcess(IEntityDataItem o)
		{
			var currentEvent = o as EventDefinition;
			this.NavigateToProcessEditor(currentEvent, CorrectionType.Reversal);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnNavigateToForwardProcess(IEntityDataItem o)
		{
			var currentEvent = o as EventDefinition;
			// Opens the event's forward process in the primary workspace using its process
			// definition id, with no correction settings.
			var processEditorNavigationParameters = new ProcessEditorNavigationParameters(ModelDefinition.Id, currentEvent.ProcessProperty.ProcessDefinition.Id);
			NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
				RegionNames.PrimaryWorkSpace, processEditorNavigationParameters);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CanOnAdd()
		{
			// Collects the process properties already bound to an event; with no events this list
			// stays empty.
			var processMethods = new List<ProcessEntityDefinitionProperty>();

			if (this.ModelDefinition != null && this.ModelDefinition.Events.IsNotEmpty())
			{
				processMethods = this.ModelDefinition.Events.Select(currentEvent => currentEvent.ProcessProperty).ToList();
			}

			if (this.ModelDefinition != null && this.ModelDefinition.ProcessProperties.IsNotEmpty())
			{
				// Add is enabled only while some locally implemented process property has no event
				// yet. For example, local properties A and B with an event on A gives true; events
				// on both A and B, or no model definition, give false.
				if (this.ModelDefinition.ProcessProperties
					.Where(property => property.IsLocalImplementation).Count(
						property => !processMethods.Contains(property)) > 0)
				{
					return true;
				}
			}
			
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NavigateToEditEventView(EventDefinition eventDefinition)
		{
			// The wait cursor covers only the navigation call; the configuration lambda below runs
			// within it when the dialog view model is set up.
			using (WaitCursor.StartWait())
			{
				
				NavigationService.Current
					.NavigateTo<IEventEditorViewModel>(RegionNames.DialogRegion,
						viewModel =>
						{
							// Shares this panel's change monitor with the dialog, so edits made
							// there are tracked alongside this editor's changes.
							viewModel.ChangeMonitor = this.ChangeMonitor;
							viewModel.EntityDefinition = this.ModelDefinition;
							viewModel.Event = eventDefinition;
						});
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NavigateToProcessEditor(EventDefinition eventDefinition, CorrectionType drCorrectionType)
		{
			Identifier processId;

			// An existing correction process is opened by its id; otherwise a fresh GUID is
			// passed, so the process editor opens for a process that does not exist yet.
			if (drCorrectionType == CorrectionType.Reversal && eventDefinition.ReversalProcessDefinition != null)
			{
				processId = eventDefinition.ReversalProcessDefinition.Id;
			}
			else if (drCorrectionType == CorrectionType.Redo && eventDefinition.RedoProcessDefinition != null)
			{
				processId = eventDefinition.RedoProcessDefinition.Id;
			}
			else
			{
				processId = GuidIdentifier.NewGuid;
			}

			// ForwardProcessId and CorrectionType tie the opened process to the event's forward
			// process, and CanRename is false so the process name cannot be edited there.
			var processEditorNavigationParameters =
				new ProcessEditorNavigationParameters(ModelDefinition.Id, processId)
				{
					ForwardProcessId = eventDefinition.ProcessProperty.ProcessDefinition.Id,
					CorrectionType = drCorrectionType,
					CanRename = false
				};
			
			// The activation callback attaches the save and process-added handlers to the process
			// editor that opens.
			NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(RegionNames.PrimaryWorkSpace, processEditorNavigationParameters,
				viewModel => OnProcessEditorViewModelActivated(viewModel, eventDefinition, drCorrectionType));
			
		}

		private void OnProcessEditorViewModelActivated(IProcessEditorViewModel viewModel, EventDefinition eventDefinition, CorrectionType drCorrectionType)
		{
			// The handlers are attached inside AdditionalInitializationAction, so they subscribe
			// only when the process editor runs that action.
			viewModel.AdditionalInitializationAction = delegate
			{
				// Each subscription is registered with its matching unsubscription through
				// AutoCleanupAction, so this panel can detach from the process editor when it
				// cleans up.
				this.AutoCleanupAction(
					() => viewModel.OnSaveModel += this.Event_SaveModel,
					() => viewModel.OnSaveModel -= this.Event_SaveModel);
				EventHandler<ProcessAddedEventArgs> processAddedEventHandler =
					(sender, eventArgs) =>
					{
						// The event is looked up by Id in SourceEditor's current model, so the new
						// process is stored on the instance that model holds, not on the captured
						// eventDefinition.
						var currentEvent = this.SourceEditor.ModelDefinition.Events.FirstOrDefault(processEvent => processEvent.Id == eventDefinition.Id);

						if (currentEvent != null)
						{
							if (drCorrectionType == CorrectionType.Reversal)
							{
								// A process that is not an ICorrectionProcessDefinition is stored
								// as null.
								currentEvent.ReversalProcessDefinition = eventArgs.ProcessDefinition as ICorrectionProcessDefinition;
							}
							else
							{
								currentEvent.RedoProcessDefinition = eventArgs.ProcessDefinition as ICorrectionProcessDefinition;
							}
						}

						// The source editor is saved even when no matching event was found.
						this.SourceEditor.Save();
					};

				// Builds the process editor's behaviors before the process-added handler is
				// attached below.
				var behaviorBuilder = new BehaviorBuilder(viewModel);
				behaviorBuilder.BuildBehavior();

				this.AutoCleanupAction(() =>
				{
					viewModel.OnProcessAddedEvent += processAddedEventHandler;
				},
				() =>
				{
					viewModel.OnProcessAddedEvent -= processAddedEventHandler;
				});
			};
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Event_SaveModel(object sender, EventArgs e)
		{
			// Rebuilds the list whenever an opened process editor saves, so the event rows reflect
			// new or changed correction processes.
			this.SynchronizeData();
		}
	}
}
