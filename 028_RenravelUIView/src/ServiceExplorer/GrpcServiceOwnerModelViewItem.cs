/*
 * Groups a model definition with its service URL and an observable list of gRPC behavior items,
 * for display in the service explorer. Only ServiceUrl can be set from outside. The owner model
 * and the behavior list are fixed at construction, so behaviors are changed by editing the list
 * itself.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace Renravel.UI.View.ServiceExplorer
{
	public class GrpcServiceOwnerModelViewItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public IPropertiesProviderModelDefinition OwnerModel
		{
			get => _ownerModel;

			private set
			{
				if (Equals(_ownerModel, value))
				{
					return;
				}
				_ownerModel = value;
				OnPropertyChanged();
			}
		}
		
		public string ServiceUrl
		{
			get => _serviceUrl;

			set
			{
				// Because the comparison is ordinal, a URL that differs only in letter case counts
				// as new and raises notifications.
				if (string.Equals(_serviceUrl, value, StringComparison.Ordinal))
				{
					return;
				}
				_serviceUrl = value;
				// DoesServiceUrlExist has no setter of its own, so its change is announced here
				// whenever the URL changes.
				OnPropertyChanged(nameof(DoesServiceUrlExist));
				OnPropertyChanged();
			}
		}

		public bool DoesServiceUrlExist => ServiceUrl.IsNotEmpty();
		
		public ObservableCollection<GrpcServiceBehaviorViewItem> ServiceBehaviorItems
		{
			get => _serviceBehaviorItems;

			private set
			{
				if (Equals(ServiceBehaviorItems, value))
				{
					return;
				}
				_serviceBehaviorItems = value;
				OnPropertyChanged();
			}
		}

		public GrpcServiceOwnerModelViewItem(IPropertiesProviderModelDefinition ownerModel)
		{
			OwnerModel = ownerModel;
			ServiceBehaviorItems = new ObservableCollection<GrpcServiceBehaviorViewItem>();
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		private IPropertiesProviderModelDefinition _ownerModel;
		private string _serviceUrl;
		private ObservableCollection<GrpcServiceBehaviorViewItem> _serviceBehaviorItems;
	}
}
