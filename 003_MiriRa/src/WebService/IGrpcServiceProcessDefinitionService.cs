using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Common;

namespace MiriRa.WebService
{
	#region Interface: IGrpcServiceProcessDefinitionService

	/// <summary>
	/// Describes the custom functionality for services that generate code components and
	/// request execution of a DTD generated with code composition.
	/// </summary>
	public interface IGrpcServiceProcessDefinitionService : IModelDefinitionServiceBase<IGrpcServiceProcessDefinition>
	{
		/// <summary>
		/// Create a missing grpc service process definition.
		/// </summary>
		/// <param name="missingModelId">The id of the missing grpc service process.</param>
		/// <param name="libraryDco">The library containing the missing model.</param>
		/// <returns>Grpc Service Process Definition.</returns>
		IGrpcServiceProcessDefinition CreateMissingGrpcServiceProcess(Identifier missingModelId,
			LibraryDco libraryDco);

		/// <summary>
		/// Determines the input properties of a grpc method that requires a UUID value.
		/// These properties are contained within the message type unique to this grpc method and are applied as
		/// contextual data within an RPC that is used to chain a series of grpc methods together in order to determine the
		/// resulting object.
		/// It can therefore be assumed that the majority of these inputs in combination with a chain of gRPC methods will
		/// contain the information to build a graph of a complex object such as a Member.
		/// </summary>
		/// <param name="grpcMethod">The grpc method to determine the inputs from.</param>
		/// <param name="serviceInformation">The service information contain the proto file.</param>
		/// <returns>Collection of properties that make up the inputs for the specified grpc method.</returns>
		IList<GrpcProperty> DetermineInputs(
			GrpcMethod grpcMethod,
			GrpcServiceInformation serviceInformation);

		/// <summary>
		/// Determines the output properties of a grpc method that requires a UUID value.
		/// These properties are contained within the message type unique to this grpc method and are applied as
		/// contextual data within an RPC that is used to chain a series of grpc methods together in order to determine the
		/// resulting object.
		/// It can therefore be assumed that the majority of these outputs in combination with a chain of gRPC methods will
		/// contain the information to build a graph of a complex object such as a Member.
		/// </summary>
		/// <param name="grpcMethod">The grpc method to determine the outputs from.</param>
		/// <param name="serviceInformation">The service information contain the proto file.</param>
		/// <returns>Collection of properties that make up the outputs for the specified grpc method.</returns>
		IList<GrpcProperty> DetermineOutputs(
			GrpcMethod grpcMethod,
			GrpcServiceInformation serviceInformation);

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
			GrpcServiceDataTransferGenerationResult dataTransferGenerationResult);

		/// <summary>
		/// Finds the type of the base property.
		/// </summary>
		/// <param name="grpcPropertyType">Type of the grpc property.</param>
		/// <param name="serviceInformation">The service information contain the proto file.</param>
		/// <param name="generationContextIsRenravelWebService">The generation Context is a Renravel Web Service.</param>
		/// <returns>Returns the simple type.</returns>
		string FindInnerPropertyTypeName(
			string grpcPropertyType,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService);

		/// <summary>
		/// Find the inner grpc entity for a given grpc property.
		/// </summary>
		/// <param name="grpcProperty">The grpc property to find the grpc entity for.</param>
		/// <param name="serviceInformation">The service information contain the proto file.</param>
		/// <param name="generationContextIsRenravelWebService">The generation Context is a Renravel Web Service.</param>
		/// <returns>Returns GrpcEntity</returns>
		GrpcEntity FindInnerGrpcEntity(
			GrpcProperty grpcProperty,
			GrpcServiceInformation serviceInformation,
			bool generationContextIsRenravelWebService);

		/// <summary>
		/// Finds the parameter entities.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>Returns Parameter Entities</returns>
		IEnumerable<IEntityDefinition> FindParameterEntities(
			IOperatingContext operatingContext);

		/// <summary>
		/// Generates the data transfer definitions
		/// based on the parameters given and the modify schema option specified.
		/// </summary>
		/// <param name="grpcMethod">The gRPC method.</param>
		/// <param name="serviceReference">The service reference.</param>
		/// <param name="serviceInformation">The service information.</param>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns>The results generating the data transfer definitions.</returns>
		GrpcServiceDataTransferGenerationResult GenerateDataTransferDefinitions(
			GrpcMethod grpcMethod,
			IServiceReferenceDefinition serviceReference,
			GrpcServiceInformation serviceInformation,
			IOperatingContext operatingContext);

		/// <summary>
		/// Determines if the list property type is a Generic List or Array
		/// </summary>
		/// <param name="grpcProperty">The grpc property.</param>
		/// <param name="serviceInformation">The service information contain the proto file.</param>
		/// <returns>Returns whether the property type is a list or not.</returns>
		bool IsListProperty(
			GrpcProperty grpcProperty,
			GrpcServiceInformation serviceInformation);

		/// <summary>
		/// Determines if the property is a nullable data type.
		/// </summary>
		/// <param name="grpcProperty">The grpc property.</param>
		/// <returns>Returns whether the property type is nullable or not.</returns>
		bool IsNullableProperty(GrpcProperty grpcProperty);

		/// <summary>
		/// Determines if the grpc service method is a Renravel web service.  This is determined by the renravel method option
		/// header, which indicates the grpc method is a Renravel service method.
		/// </summary>
		/// <param name="serviceInformation">The service information contain the proto file.</param>
		/// <param name="grpcMethod">The grpc method.</param>
		/// <returns>Returns true if the method is a Renravel service; otherwise, false.</returns>
		bool IsRenravelWebService(
			GrpcServiceInformation serviceInformation,
			GrpcMethod grpcMethod);
	}

	#endregion
}
