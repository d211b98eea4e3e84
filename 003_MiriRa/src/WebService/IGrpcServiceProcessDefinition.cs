using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.View;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
	#region Interface: IGrpcServiceProcessDefinition

	/// <summary>
	/// Interface for models that provide gRPC service process definitions.
	/// </summary>
	[ModelTypeAssociation(ModelType.GrpcServiceProcess)]
	public interface IGrpcServiceProcessDefinition : IWebServiceProcessDefinition, IParametersProviderModelDefinition
		<GrpcServiceProcessParameterCollection, GrpcServiceProcessParameter>
	{
		/// <summary>
		/// Gets or sets the default address that service calls are made to in the generated
		/// service reference.
		/// </summary>
		/// <remarks>
		/// The default address is only used in the generated code when the active endpoint
		/// configuration element does not provide an address to the service.
		/// </remarks>
		string DefaultAddress { get; set; }

		/// <summary>
		/// Gets the gRPC service method name to be invoked on the service that this service process
		/// definition describes.
		/// </summary>
		string Method { get; set; }

		/// <summary>
		/// Gets or sets the service name defined in the g-RPC namespace in the .proto file.
		/// </summary>
		string GrpcServiceName { get; set; }

		/// <summary>
		/// Gets or sets the name of the .NET type that represents the service being consumed by
		/// this service process.  This type is defined in the .NET type that is the client, generated
		/// from the service's .proto file involved.
		/// </summary>
		string ServiceName { get; set; }

		/// <summary>
		/// Gets or sets the namespace value for the .NET type that identifies the service being
		/// consumed by this service process.  This namespace value is used with the ServiceName
		/// to search for the type that identifies the service being consumed by this service
		/// process.  The service type is defined in the .NET type that is the client generated
		/// from the service's .proto file involved.
		/// </summary>
		string ServiceNamespace { get; set; }
	}

	#endregion
}
