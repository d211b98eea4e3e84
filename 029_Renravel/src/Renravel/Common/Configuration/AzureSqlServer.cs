/*
 * Pairs a SQL server's display name with its server name.
 */
namespace Renravel.Common.Configuration
{
	public class AzureSqlServer
	{
		public string ServerDisplayName { get; set; }

		public string ServerName { get; set; }
	}
}
