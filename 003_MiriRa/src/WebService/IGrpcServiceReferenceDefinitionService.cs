using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.WebService
{
	#region Interface: IGrpcServiceReferenceDefinitionService

	/// <summary>
	/// Describes the custom functionality for services that generate code components and invokes operations on gRPC service.
	/// </summary>
	public interface IGrpcServiceReferenceDefinitionService
		: IServiceReferenceDefinitionService<IGrpcServiceReferenceDefinition>
	{
		/// <summary>
		/// Create a missing grpc service reference definition.
		/// </summary>
		/// <param name="missingModelId">The id of the missing grpc service reference.</param>
		/// <param name="libraryDco">The library containing the missing model.</param>
		/// <returns>Grpc Service Reference Definition.</returns>
		IGrpcServiceReferenceDefinition CreateMissingGrpcServiceReference(
			Identifier missingModelId,
			LibraryDco libraryDco);

		/// <summary>
		/// Retrieves the grpc service information.
		/// </summary>
		/// <param name="grpcServiceReferenceDefinition">The grpc service reference definition.</param>
		/// <param name="serviceAddressId">The service address identifier.</param>
		/// <param name="protoContent">The actual proto content in string that will be converted to a stream.</param>
		/// <param name="force">Force to retrieve a grpc service information excluding the grpc stream.</param>
		/// <returns>Returns Grpc service information.</returns>
		GrpcServiceInformation RetrieveGrpcServiceInformation(
			IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition,
			Identifier serviceAddressId,
			string protoContent,
			bool force = false);


		/// <summary>
		/// Retrieves the list of grpc services processes under the given service reference.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <param name="grpcServiceReferenceDefinition">The grpc service reference definition.</param>
		/// <returns>Collection of all the grpc service processes.</returns>
		IList<IGrpcServiceProcessDefinition> RetrieveGrpcServiceProcesses(
			IOperatingContext operatingContext,
			IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition);
	}

	#endregion
}
