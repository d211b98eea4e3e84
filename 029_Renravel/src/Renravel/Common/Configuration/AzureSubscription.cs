/*
 * An Azure subscription's id and name, with an observable list of its SQL servers.
 */
using System.Collections.ObjectModel;

namespace Renravel.Common.Configuration
{
	public class AzureSubscription
	{
		public ObservableCollection<AzureSqlServer> AzureSqlServers { get; set; }

		public string SubscriptionId { get; set; }

		public string SubscriptionName { get; set; }
	}
}
