/*
 * Backs the dialog that adds or edits one service address of a service reference definition. The
 * view model holds editable Name and Address values. When ServiceAddress is assigned during
 * initialization, these values are filled from it, and the change monitor watches both. On commit,
 * a null ServiceAddress means a new address is built from the edited values and added to the model
 * definition's list. Otherwise only the fields that differ are written back, and the item is
 * checked out.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
	using Renravel.Common.Extension;
	using Renravel.Infrastructure.Composition;
	using Renravel.Infrastructure.UserInterface;
	using MiriRa.WebService;
	using Renravel.UI.Common.UserControls;
	using Prism.Commands;
	using System;

	public class ServiceReferenceDetailEditorViewModel<TModelDefinition> : ResourceEditorViewModel<TModelDefinition>, IServiceReferenceDetailEditorViewModel<TModelDefinition> where TModelDefinition : class, IServiceReferenceDefinition
	{
		private string _name;
		private string _address;

		/// <summary>
		/// Null while a new address is being added. This null state drives both Title and the
		/// branch taken in PerformCommitChanges.
		/// </summary>
		private IServiceAddress _serviceAddress;
		/// <summary>
		/// Hands the edited address to the base editor as its resource; it is null in add mode.
		/// </summary>
		public override MiriRa.Common.IModelDefinitionResource EditableComponent
		{
			get
			{
				return _serviceAddress;
			}
		}

		public IServiceAddress ServiceAddress
		{
			get
			{
				return this._serviceAddress;
			}

			set
			{
				if (this._serviceAddress == value)
				{
					return;
				}

				if (object.Equals(this._serviceAddress, value))
				{
					return;
				}

				// Title and EditableComponent are derived from this field, so their notifications
				// are raised together with its own.
				OnPropertyChanging(nameof(this.EditableComponent));
				OnPropertyChanging(nameof(this.Title));
				OnPropertyChanging(nameof(this.ServiceAddress));
				this._serviceAddress = value;
				this.OnPropertyChanged(nameof(this.EditableComponent));
				this.OnPropertyChanged(nameof(this.Title));
				this.OnPropertyChanged(nameof(this.ServiceAddress));

				// Edit fields are refreshed from the address only during initialization, so
				// assigning it at any other time leaves the typed Name and Address as they are.
				if (IsInitializing)
				{
					this.SynchronizeFromServiceAddress();
				}
			}
		}

		public string Name
		{
			get { return this._name; }
			set
			{
				if (string.Equals(this._name, value))
				{
					return;
				}

				if (string.Equals(this._name, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging(nameof(this.Name));
				this._name = value;
				this.OnPropertyChanged(nameof(this.Name));
				// Whether OK is available depends on the edited text, so the command re-evaluates
				// after each real change.
				this.OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public string Address
		{
			get
			{
				return this._address;
			}

			set
			{
				if (string.Equals(this._address, value))
				{
					return;
				}

				if (string.Equals(this._address, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging(nameof(this.Address));
				this._address = value;
				this.OnPropertyChanged(nameof(this.Address));
				this.OkButtonCommand.RaiseCanExecuteChanged();
			}
		}

		public string Title
		{
			get
			{
				if (this.ServiceAddress == null)
				{
					return "Add Service Address";
				}
				
				return "Edit Service Address";
			}
		}

		protected ServiceReferenceDetailEditorViewModel(IServiceReferenceDetailEditorView view) : base(view)
		{		
			// Each AutoCleanupAction call pairs a setup with its undo: on cleanup the monitor is
			// stopped and the handler is unsubscribed.
			AutoCleanupAction(() => ChangeMonitor = new ChangeMonitor(this), () => ChangeMonitor.StopMonitoring());
			ChangeMonitor.MonitorProperties<ServiceReferenceDetailEditorViewModel<TModelDefinition>>(this, model => model.Name, model => model.Address);
			AutoCleanupAction(() => this.ChangeMonitor.ChangeDetected += this.HandleChangeDetectedEvent, () => this.ChangeMonitor.ChangeDetected -= this.HandleChangeDetectedEvent);
		}

		protected override void PerformCommitChanges()
		{
			if (ServiceAddress == null)
			{
				// A fresh GUID identifier is generated, and model type and library come from the
				// owning definition, which is also passed as the parent.
				ServiceAddress = new ServiceAddress(this.Name, this.Address, Renravel.Common.Identifiers.GuidIdentifier.NewGuid, this.ModelDefinition.ModelType, this.ModelDefinition.LibraryDefinition.LibraryDco, this.ModelDefinition);
				ServiceAddress.SetContent(this.Address);
				ModelDefinition.ServiceAddresses.Add(this.ServiceAddress);
			}
			else
			{
				// Each differing field triggers its own CheckOut, so when both Address and Name
				// changed, CheckOut runs twice.
				if (ServiceAddress.Address != Address)
				{
					ServiceAddress.Address = Address;
					ServiceAddress.SetContent(Address);
					this.CheckOut();
				}

				if (ServiceAddress.Name != Name)
				{
					ServiceAddress.Name = Name;
					this.CheckOut();
				}
			}
		}
		private void SynchronizeFromServiceAddress()
		{
			Address = ServiceAddress.Address;
			Name = ServiceAddress.Name;
		}
	}
}
