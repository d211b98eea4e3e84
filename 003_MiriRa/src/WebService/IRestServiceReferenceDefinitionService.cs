using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.WebService
{
	#region Interface: IRestServiceReferenceDefinitionService

	/// <summary>
	/// Describes the custom functionality for services that generate code components and invokes operations on REST service.
	/// </summary>
	public interface IRestServiceReferenceDefinitionService
		: IServiceReferenceDefinitionService<IRestServiceReferenceDefinition>
	{
		/// <summary>
		/// Create a missing REST service reference definition.
		/// </summary>
		/// <param name="missingModelId">The identifier of the model that is missing.</param>
		/// <param name="libraryDco">The library containing the missing model.</param>
		/// <returns>A REST service reference model that is suitable to be used as the missing service reference.
		/// </returns>
		IRestServiceReferenceDefinition CreateMissingRestServiceReference(
			Identifier missingModelId,
			LibraryDco libraryDco);

		/// <summary>
		/// Retrieves the REST service information for the provided address and service reference combination.
		/// </summary>
		/// <param name="restServiceReferenceDefinition">The service reference being invoked.</param>
		/// <param name="serviceAddressId">The service address the service reference will invoke.</param>
		/// <param name="address">The address upon which to load the precis.</param>
		/// <param name="force">Reload the service information even if it has already been loaded.</param>
		/// <returns>
		/// Service information for the service reference and address given.
		/// </returns>
		RestServiceInformation RetrieveRestServiceInformation(
			IRestServiceReferenceDefinition restServiceReferenceDefinition,
			Identifier serviceAddressId,
			string address,
			bool force = false);

		/// <summary>
		/// Retrieves the list of REST service processes under the given service reference.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="restServiceReferenceDefinition">The REST service reference definition.</param>
		/// <returns>Collection of all the REST service processes.</returns>
		IList<IRestServiceProcessDefinition> RetrieveRestServiceProcesses(
			IOperatingContext operatingContext,
			IRestServiceReferenceDefinition restServiceReferenceDefinition);

		/// <summary>
		/// Returns true when another definition in the collection already uses the name. The id
		/// names the definition being renamed, so that its own current name is not counted as a
		/// duplicate.
		/// </summary>
		bool IsDuplicateSecurityName<TSecurityDefinition>(
			SecurityDefinitionCollection<TSecurityDefinition> securityDefinitions,
			string name, Identifier id)
			where TSecurityDefinition : ISecurityDefinition;

		/// <summary>
		/// Returns true when any definition in the collection already uses the name. Used when
		/// adding a new definition, which has no id to leave out.
		/// </summary>
		bool IsDuplicateSecurityName<TSecurityDefinition>(
			SecurityDefinitionCollection<TSecurityDefinition> securityDefinitions,
			string name)
			where TSecurityDefinition : ISecurityDefinition;

		/// <summary>
		/// Finds the REST security definition with the given identifier on the service reference,
		/// across both basic and API key definitions. A REST security parameter keeps only this
		/// identifier, so this is how the full definition is reached.
		/// </summary>
		IRestSecurityDefinition RetrieveRestSecurityDefinition(
			IRestServiceReferenceDefinition restServiceReferenceDefinition,
			Identifier securityDefinitionId);
	}

	#endregion
}
