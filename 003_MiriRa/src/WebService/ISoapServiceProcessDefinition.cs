using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.View;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
	#region Interface: ISoapServiceProcessDefinition

	/// <summary>
	/// Interface for models that provide SOAP service process definitions.
	/// </summary>
	[ModelTypeAssociation(ModelType.SoapServiceProcess)]
	public interface ISoapServiceProcessDefinition : IWebServiceProcessDefinition, IParametersProviderModelDefinition
		<SoapServiceProcessParameterCollection, SoapServiceProcessParameter>
	{
		/// <summary>
		/// Gets the SOAP action to be used on the request to the service that this service process
		/// definition describes.
		/// </summary>
		string Action { get; set; }

		/// <summary>
		/// Gets or sets the SOAP service configuration name.  This value is used to identify a service
		/// configuration in the generated application configuration file.
		/// </summary>
		string ConfigurationName { get; set; }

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
		/// Gets whether the SOAP service is secure (uses an HTTPS address).
		/// </summary>
		bool IsSecureConnection { get; }

		/// <summary>
		/// Gets the SOAP service method name to be invoked on the service that this service process
		/// definition describes.
		/// </summary>
		string Method { get; set; }

		/// <summary>
		/// Gets or sets the service style to be used on the request to the service that this service process
		/// definition describes.
		/// </summary>
		string OperationStyle { get; set; }

		/// <summary>
		/// Gets or sets the service operation use to be used on the request to the service that this service process
		/// definition describes.
		/// </summary>
		string OperationUse { get; set; }

		/// <summary>
		/// Gets or sets the SOAP service reply action that this service process definition
		/// describes.
		/// </summary>
		string ReplyAction { get; set; }

		/// <summary>
		/// Gets or sets the SOAP service name that this service process
		/// definition describes.
		/// </summary>
		string ServiceName { get; set; }

		/// <summary>
		/// Gets or sets the SOAP service namespace that this service process
		/// definition describes.
		/// </summary>
		string ServiceNamespace { get; set; }

		/// <summary>
		/// Gets or sets the version of the SOAP service the this process definition
		/// interfaces with.
		/// </summary>
		string SoapVersion { get; set; }
	}

	#endregion
}
