using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Common;

namespace MiriRa.WebService
{
	#region Interface: IRestServiceProcessDefinitionService

	/// <summary>
	/// Describes the custom functionality for services that generate code components and invoke
	/// REST service calls.
	/// </summary>
	public interface IRestServiceProcessDefinitionService : IModelDefinitionServiceBase<IRestServiceProcessDefinition>
	{
		#region Interface Methods

		/// <summary>
		/// Create a missing REST service process definition, being sure to tag it as missing
		/// so the library services will process it correctly when it is saved.
		/// </summary>
		/// <param name="missingModelId">The id of the missing REST service process, for which this
		/// IRestServiceProcessDefinition is replacing.</param>
		/// <param name="libraryDco">The library model that is to contain the missing model.</param>
		/// <returns>Empty IRestServiceProcessDefinition with the missing flag set.</returns>
		IRestServiceProcessDefinition CreateMissingRestServiceProcess(Identifier missingModelId,
			LibraryDco libraryDco);

		/// <summary>
		/// Detects valid input parameters that can be used with the specified REST method.
		/// </summary>
		/// <param name="restMethod">The REST method to detect possible input parameters for.</param>
		/// <param name="processParameterType">The parameter type to be used for generating user
		/// parameters based on the service process.</param>
		/// <param name="serviceInformation">Information defining inputs and outputs for a
		/// REST method.</param>
		/// <returns>An enumeration of service process parameters that represent all of the valid
		/// input parameters for the specified REST method.</returns>
		IList<RestProperty> DetermineInputs(RestMethod restMethod, RestProcessParameterType processParameterType,
			RestServiceInformation serviceInformation);

		/// <summary>
		/// Detects valid output parameters that can be the result of the execution of the specified
		/// REST method.
		/// </summary>
		/// <param name="restMethod">The REST method to detect possible output parameters for.</param>
		/// <param name="serviceInformation">Information defining inputs and outputs for a
		/// REST method.</param>
		/// <returns>An enumeration of service process parameters that represent all of the valid
		/// output parameters for the specified REST method.</returns>
		IList<RestProperty> DetermineOutputs(RestMethod restMethod,
			RestServiceInformation serviceInformation);

		/// <summary>
		/// Extracts the generated Data Transfer Definitions from the specified data transfer generation result
		/// ordered for dependency.
		/// </summary>
		/// <param name="uniqueParameterTypes">The unique parameters used by the user to generate the Data Transfer Definitions</param>
		/// <param name="dataTransferGenerationResult">The results to extract data transfer definitions within
		/// dependency order.</param>
		/// <returns>Those data transfer definitions specified in the generation result definitions that were created for
		/// a particular service address in a particular service reference.</returns>
		IList<IDataTransferDefinition> ExtractGeneratedDataTransferDefinitionsInDependencyOrder(
			HashSet<IIdentifierProvider> uniqueParameterTypes,
			RestServiceDataTransferGenerationResult dataTransferGenerationResult);

		/// <summary>
		/// Finds the parameter entities.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>Returns the parameter entities.</returns>
		IEnumerable<IEntityDefinition> FindParameterEntities(IOperatingContext operatingContext);

		/// <summary>
		/// Finds the referenced rest method from the service reference.
		/// </summary>
		/// <param name="serviceInformation">The REST service information.</param>
		/// <param name="serviceProcessDefinition">The REST service process.</param>
		/// <returns>Returns REST method.</returns>
		RestMethod FindReferencedRestMethod(RestServiceInformation serviceInformation,
			IRestServiceProcessDefinition serviceProcessDefinition);

		/// <summary>
		/// Generates the data transfer definitions
		/// based on the parameters given and the modify schema option specified.
		/// </summary>
		/// <param name="restMethod">The REST method.</param>
		/// <param name="serviceReference">The service reference.</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The results generating the data transfer definitions.</returns>
		RestServiceDataTransferGenerationResult GenerateDataTransferDefinitions(RestMethod restMethod,
			IServiceReferenceDefinition serviceReference, RestServiceInformation serviceInformation,
			IOperatingContext operatingContext);

		/// <summary>
		/// Check if Renravel Web Service is detected.
		/// </summary>
		/// <param name="restMethod">The REST method.</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <returns>Returns true if the Renravel Web Service custom header is detected otherwise, false.</returns>
		bool IsRenravelWebServiceDetected(RestMethod restMethod, RestServiceInformation serviceInformation);
		#endregion
	}

	#endregion
}
