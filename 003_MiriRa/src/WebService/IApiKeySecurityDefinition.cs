using Renravel.Common.Identifiers;
using System.ComponentModel;
using System.Security;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the functionality for Api key security definitions.
	/// </summary>
	public interface IApiKeySecurityDefinition : IRestSecurityDefinition, INotifyPropertyChanged
	{
		/// <summary>
		/// Where the key is sent: header, query string, or both when flags are combined.
		/// </summary>
		ApiKeyLocationType Location { get; set; }

		/// <summary>
		/// Name of the header or query parameter that carries the key.
		/// </summary>
		string ParameterName { get; set; }

		/// <summary>
		/// Held as a SecureString so the key is not kept as plain managed text.
		/// </summary>
		SecureString ApiKey { get; set; }
	}
}
