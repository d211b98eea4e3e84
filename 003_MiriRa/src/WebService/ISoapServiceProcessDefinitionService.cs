using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.SoapService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Common;

namespace MiriRa.WebService
{
	#region Interface: ISoapServiceProcessDefinitionService

	/// <summary>
	/// Describes the custom functionality for services that generate code components and
	/// request execution of a DTD generated with code composition.
	/// </summary>
	public interface ISoapServiceProcessDefinitionService : IModelDefinitionServiceBase<ISoapServiceProcessDefinition>
	{
		/// <summary>
		/// Create a missing soap service process definition.
		/// </summary>
		/// <param name="missingModelId">The id of the missing soap service process.</param>
		/// <param name="libraryDco">The library containing the missing model.</param>
		/// <returns>Soap Service Process Definition.</returns>
		ISoapServiceProcessDefinition CreateMissingSoapServiceProcess(Identifier missingModelId,
			LibraryDco libraryDco);

		/// <summary>
		/// Determines valid input parameters that can be used with the specified SOAP message.
		/// </summary>
		/// <param name="soapMethod">The SOAP method to detect possible input parameters for.</param>
		/// <param name="serviceInformation">Information defining inputs and outputs for a
		/// Soap service method.</param>
		/// <returns>An enumeration of service process parameters that represent all of the valid
		/// input parameters for the specified SOAP message.</returns>
		IList<SoapProperty> DetermineInputs(SoapMethod soapMethod, SoapServiceInformation serviceInformation);

		/// <summary>
		/// Determines valid output parameters that can be the result of the execution of the specified
		/// WSDL message.
		/// </summary>
		/// <param name="soapMethod">The Soap method to detect possible output parameters for.</param>
		/// <param name="serviceInformation">Information defining inputs and outputs for a
		/// Soap service method.</param>
		/// <returns>An enumeration of service process parameters that represent all of the valid
		/// output parameters for the specified SOAP method.</returns>
		IList<SoapProperty> DetermineOutputs(SoapMethod soapMethod, SoapServiceInformation serviceInformation);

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
			SoapServiceDataTransferGenerationResult dataTransferGenerationResult);

		/// <summary>
		/// Finds the type of the base property.
		/// </summary>
		/// <param name="soapPropertyType">Type of the soap property.</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <param name="generationContextIsRenravelWebService">The generation Context is a Renravel Web Service.</param>
		/// <returns>Returns the simple type.</returns>
		string FindInnerPropertyTypeName(
			string soapPropertyType,
			SoapServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService);

		/// <summary>
		/// Find the inner Soap entity for a given Soap property.
		/// </summary>
		/// <param name="soapProperty">The Soap property to find the Soap entity for.</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <param name="generationContextIsRenravelWebService">The generation Context is a Renravel Web Service.</param>
		/// <returns>Returns SoapEntity</returns>
		SoapEntity FindInnerSoapEntity(
			SoapProperty soapProperty,
			SoapServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService);

		/// <summary>
		/// Finds the parameter entities.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>Returns the parameter entities.</returns>
		IEnumerable<IEntityDefinition> FindParameterEntities(
			IOperatingContext operatingContext);

		/// <summary>
		/// Generates the data transfer definitions
		/// based on the parameters given and the modify schema option specified.
		/// </summary>
		/// <param name="soapMethod">The soap action.</param>
		/// <param name="serviceReference">The service reference.</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The results generating the data transfer definitions.</returns>
		SoapServiceDataTransferGenerationResult GenerateDataTransferDefinitions(
			SoapMethod soapMethod,
			IServiceReferenceDefinition serviceReference,
			SoapServiceInformation serviceInformation,
			IOperatingContext operatingContext);

		/// <summary>
		/// Check if the property is a list.
		/// </summary>
		/// <param name="soapProperty">The soap property</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <returns>Returns true if the property is a list; otherwise, false.</returns>
		bool IsListProperty(
			SoapProperty soapProperty,
			SoapServiceInformation serviceInformation);

		/// <summary>
		/// Check if the property is nullable.
		/// </summary>
		/// <param name="soapProperty">The soap property</param>
		/// <returns>Returns true if the property is nullable; otherwise, false.</returns>
		bool IsNullableProperty(SoapProperty soapProperty);
	}

	#endregion
}
