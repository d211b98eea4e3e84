using Renravel.Common.Identifiers;
using MiriRa.Common;

namespace MiriRa.WebService
{
	/// <summary>
	/// Describes the custom functionality for service references.
	/// </summary>
	public interface IServiceReferenceDefinitionService<TModelDefinition>
		: IModelDefinitionServiceBase<TModelDefinition> where TModelDefinition : class, IServiceReferenceDefinition
	{
		/// <summary>
		/// Determines if the service address name is duplicated within the service address collection.
		/// </summary>
		/// <param name="serviceAddressCollection">The service address collection.</param>
		/// <param name="name">The name to check for duplication.</param>
		/// <param name="id">The id of an existing service address that will be updated.</param>
		/// <returns>This is true if there is an existing service address in the given collection that matches the
		/// given name; otherwise, false.</returns>
		bool IsDuplicateServiceAddressName(ServiceAddressCollection serviceAddressCollection, string name,
			Identifier id);

		/// <summary>
		/// Determines if the service address name is duplicated within the service address collection.
		/// </summary>
		/// <param name="serviceAddressCollection">The service address collection.</param>
		/// <param name="name">The name to check for duplication.</param>
		/// <returns>This is true if there is an existing service address in the given collection that matches the
		/// given name; otherwise, false.</returns>
		bool IsDuplicateServiceAddressName(ServiceAddressCollection serviceAddressCollection, string name);

		/// <summary>
		/// Attempts to retrieve a service reference definition owner by the specified service address name.
		/// </summary>
		/// <param name="serviceAddressName">The name of the service address to find its owner.</param>
		/// <param name="owner">The service reference definition that owns the specified service address name.</param>
		/// <returns>
		/// True if an owner was found for the specified service address name; otherwise, false.
		/// </returns>
		bool TryGetServiceReferenceOwner(string serviceAddressName, out TModelDefinition owner);
	}
}
