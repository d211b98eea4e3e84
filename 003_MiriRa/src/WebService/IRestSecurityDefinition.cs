using Renravel.Common.Utility.ExternalBehavior.RestService;
using System.ComponentModel;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the functionality for REST security definitions.
	/// </summary>
	public interface IRestSecurityDefinition : ISecurityDefinition, INotifyPropertyChanged
	{
		/// <summary>
		/// Read-only kind of REST security this definition provides, used to tell basic and API key
		/// definitions apart.
		/// </summary>
		RestSecurityType RestSecurityType { get; }
	}
}
