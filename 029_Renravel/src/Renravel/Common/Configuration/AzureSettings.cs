/*
 * Holds the Azure database, website, publish-settings content and subscription for a deployment,
 * and can be copied with Clone.
 */
using System;
using System.ComponentModel;
using Renravel.Common.Attribute;

namespace Renravel.Common.Configuration
{
	public class AzureSettings : ICloneable, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public object Clone()
		{
			AzureSettings clone = (AzureSettings) MemberwiseClone();
			// MemberwiseClone also copies the event field, so it is cleared to keep the copy from
			// notifying the original's subscribers; AzureSubscription stays shared, since the copy
			// is shallow.
			clone.PropertyChanged = null;
			return clone;
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The local copy keeps the handler from turning null between the check and the call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public string AzureDatabaseName { get; set; }

		public string AzureDatabaseServer { get; set; }

		public string AzurePublishSettingsFileContent { get; set; }

		public AzureSubscription AzureSubscription { get; set; }

		public string AzureWebSite { get; set; }
	}
}
