/*
 * Generic base view model for the service address list of a service reference definition. It
 * exposes add, edit, delete and refresh commands, and subclasses supply the add, edit and refresh
 * actions. SynchronizeData runs with IsInitializing set: it refills a name-sorted display copy of
 * the model's ServiceAddresses and puts that model collection under change monitoring. Deletion
 * removes items from the model collection, not from the display copy. Removal happens either at
 * once or after a confirmation dialog, depending on project location and version control status.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
	using System;
	using Renravel.Common;
	using Renravel.Common.Extension;
	using Renravel.Infrastructure.Composition;
	using Renravel.Infrastructure.UserInterface;
	using MiriRa.WebService;
	using Renravel.UI.Common.UserControls;
	using Prism.Commands;
	using System.Collections.ObjectModel;
	using System.Linq;

	public abstract class ServiceReferenceDetailListEditorViewModel<TModelDefinition> : ModelEditorComponentViewModel<TModelDefinition>, IServiceReferenceDetailListEditorViewModel<TModelDefinition> where TModelDefinition : class, IServiceReferenceDefinition
	{
		private DelegateCommand _addServiceAddressCommand;
		private DelegateCommand<IServiceAddress> _editServiceAddressCommand;
		private DelegateCommand<IServiceAddress> _deleteServiceAddressCommand;
		private DelegateCommand<IServiceAddress> _refreshServiceAddressCommand;

		/// <summary>
		/// Display copy of the model's addresses, refilled by UpdateViewModel; edits to it do not
		/// reach the model.
		/// </summary>
		private ObservableCollection<IServiceAddress> _serviceAddress;
		private bool _allowMultipleServiceAddresses = true;

		public DelegateCommand AddServiceAddressCommand
		{
			get
			{
				return this._addServiceAddressCommand;
			}
			set
			{
				if (this._addServiceAddressCommand == value)
				{
					return;
				}

				if (object.Equals(this._addServiceAddressCommand, value))
				{
					return;
				}

				this.OnPropertyChanging(nameof(this.AddServiceAddressCommand));
				this._addServiceAddressCommand = value;
				this.OnPropertyChanged(nameof(this.AddServiceAddressCommand));
			}
		}

		public DelegateCommand<IServiceAddress> EditServiceAddressCommand
		{
			get
			{
				return this._editServiceAddressCommand;
			}
			set
			{
				OnPropertyChanging(nameof(this.EditServiceAddressCommand));
				if (object.Equals(this.EditServiceAddressCommand, value))
				{
					return;
				}

				this._editServiceAddressCommand = value;
				this.OnPropertyChanged(nameof(this.EditServiceAddressCommand));
			}
		}

		public DelegateCommand<IServiceAddress> DeleteServiceAddressCommand
		{
			get
			{
				return this._deleteServiceAddressCommand;
			}
			set
			{
				OnPropertyChanging(nameof(this.DeleteServiceAddressCommand));
				if (object.Equals(this.DeleteServiceAddressCommand, value))
				{
					return;
				}

				this._deleteServiceAddressCommand = value;
				this.OnPropertyChanged(nameof(this.DeleteServiceAddressCommand));
			}
		}

		public DelegateCommand<IServiceAddress> RefreshServiceAddressCommand
		{
			get
			{
				return this._refreshServiceAddressCommand;
			}
			set
			{
				OnPropertyChanging(nameof(this.RefreshServiceAddressCommand));
				if (object.Equals(this.RefreshServiceAddressCommand, value))
				{
					return;
				}

				this._refreshServiceAddressCommand = value;
				this.OnPropertyChanged(nameof(this.RefreshServiceAddressCommand));
			}
		}

		public ObservableCollection<IServiceAddress> ServiceAddresses
		{
			get
			{
				return this._serviceAddress;
			}
			set
			{
				OnPropertyChanging(nameof(this.ServiceAddresses));
				if (object.Equals(this.ServiceAddresses, value))
				{
					return;
				}

				this._serviceAddress = value;
				this.OnPropertyChanged(nameof(this.ServiceAddresses));
			}
		}

		public bool AllowMultipleServiceAddresses
		{
			get
			{
				// Recomputed on every read: a web service application configuration definition
				// that already holds exactly one address reports false, and every other case
				// reports true. A value stored by the setter therefore lasts only until the next
				// get.
				if (this.ModelDefinition.ModelType == ModelType.WebServiceApplicationConfigurationDefinition && this.ModelDefinition.ServiceAddresses.Count() == 1)
				{
					this._allowMultipleServiceAddresses = false;
				}
				else
				{
					this._allowMultipleServiceAddresses = true;
				}

				return this._allowMultipleServiceAddresses;
			}
			set
			{
				OnPropertyChanging(nameof(this.AllowMultipleServiceAddresses));
				if (this.AllowMultipleServiceAddresses == value)
				{
					return;
				}

				this._allowMultipleServiceAddresses = value;
				this.OnPropertyChanged(nameof(this.AllowMultipleServiceAddresses));
			}
		}

		protected ServiceReferenceDetailListEditorViewModel(IServiceReferenceDetailListEditorView view) : base(view)
		{
		}

		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();
			// Only Add and Delete get can-execute predicates; Edit and Refresh stay enabled
			// whenever bound.
			AddServiceAddressCommand = new DelegateCommand(() => ExecuteAddServiceAddressCommand(), CanExecuteAddServiceAddressCommand);
			EditServiceAddressCommand = new DelegateCommand<IServiceAddress>(ExecuteEditServiceAddressCommand);
			DeleteServiceAddressCommand = new DelegateCommand<IServiceAddress>(ExecuteDeleteServiceAddressCommand, CanExecuteDeleteServiceAddressCommand);
			RefreshServiceAddressCommand = new DelegateCommand<IServiceAddress>(ExecuteRefreshServiceAddressCommand);
		}

		protected override void SynchronizeData()
		{
			IsInitializing = true;

			// The display list must be refilled before the Add command re-evaluates, because Add's
			// state depends on the model's address count.
			UpdateViewModel();
			
			this.AddServiceAddressCommand.RaiseCanExecuteChanged();
			// Monitors the model's collection rather than the display copy, so additions and
			// removals there count as changes.
			this.ChangeMonitor.MonitorCollection<ServiceAddressCollection, IServiceAddress>(ModelDefinition.ServiceAddresses);

			IsInitializing = false;
		}

		protected abstract void ExecuteEditServiceAddressCommand(IServiceAddress serviceAddress);

		private void UpdateViewModel()
		{
			// The existing collection is cleared rather than replaced, so bindings already holding
			// that instance keep seeing updates.
			if (ServiceAddresses != null)
			{
				ServiceAddresses.Clear();
			}
			else
			{
				ServiceAddresses = new ObservableCollection<IServiceAddress>();
			}

			// Sorted by Name for display only; for example, model order "b", "a" is shown as "a",
			// "b".
			ServiceAddresses.AddRange(ModelDefinition.ServiceAddresses.OrderBy(serviceAddress => serviceAddress.Name));
		}

		protected abstract void ExecuteAddServiceAddressCommand();

		private bool CanExecuteAddServiceAddressCommand()
		{
			// All five conditions must hold: a source editor and model are present, the editor is
			// unlocked, it has been saved at least once, and AllowMultipleServiceAddresses is
			// true. A configuration definition that already holds one address therefore cannot add
			// another.
			return this.SourceEditor != null && this.ModelDefinition != null && !this.SourceEditor.IsLocked && !this.SourceEditor.HasNeverBeenSaved && this.AllowMultipleServiceAddresses;
		}

		private bool CanExecuteDeleteServiceAddressCommand(IServiceAddress o)
		{
			// Delete availability depends only on the editor lock and ignores the item passed in.
			return !this.SourceEditor.IsLocked;
		}

		private void ExecuteDeleteServiceAddressCommand(IServiceAddress serviceAddress)
		{
			// An address counts as modified when its version control status carries the Pending
			// flag.
			var isModified = MiriRa.Project.ProjectLocationService.Current.GetVersionControlStatusInfo(MiriRa.Project.ProjectDefinition.Current, serviceAddress).VersionControlStatus.HasFlag(Dal.Interface.VersionControlStatus.Pending);
			// Confirmation is required for local file system projects or pending changes. The
			// pending-changes message wins when both apply. In any other case the address is
			// removed at once without asking.
			if ((MiriRa.Project.ProjectDefinition.Current.LocationDco.LocationType == Renravel.Common.Configuration.LocationType.LocalFileSystem) || isModified)
			{
				Infrastructure.Navigation.ConfirmationDialogService.Current.Show(ConfirmationType.DeleteCancel,
					"Are you sure you want to delete this service address?",
					isModified ? "This service address has pending changes which will be lost." : "Deleting a service address in a local project cannot be undone.",
					confirmationResult => { if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm) { this.ExecuteAddReferenceCommandImplementation(serviceAddress); } });

			}
			else
			{
				this.ModelDefinition.ServiceAddresses.Remove(serviceAddress);
			}
		}
		private void ExecuteAddReferenceCommandImplementation(IServiceAddress guiListClass)
		{
			// The removal runs through Dispatcher.ExecAction because it is triggered from the
			// dialog's result callback.
			Dispatcher.ExecAction(() => { this.ModelDefinition.ServiceAddresses.Remove(guiListClass); });
		}
		
		/// <summary>
		/// Subclasses decide what refreshing a single address does.
		/// </summary>
		protected abstract void ExecuteRefreshServiceAddressCommand(IServiceAddress serviceAddress);
	}
}
