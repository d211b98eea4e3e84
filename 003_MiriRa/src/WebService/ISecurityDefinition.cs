using Renravel.Common.Identifiers;
using System.ComponentModel;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the functionality for security definitions.
	/// </summary>
	public interface ISecurityDefinition : INotifyPropertyChanged
	{
		/// <summary>
		/// Name used for this security definition in the service contract, which may differ from
		/// the display name.
		/// </summary>
		string ContractName { get; set; }

		/// <summary>
		/// Display name, expected to be unique within its collection.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Stable identifier that security parameters use to refer back to this definition.
		/// </summary>
		Identifier Id { get; }
	}
}
