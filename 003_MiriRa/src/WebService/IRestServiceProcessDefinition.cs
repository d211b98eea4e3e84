using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.View;
using MiriRa.WebService.Interface;
using System.Collections.Generic;

namespace MiriRa.WebService
{
	#region Interface: IRestServiceProcessDefinition

	/// <summary>
	/// Interface for models that provide REST service process definitions.
	/// </summary>
	[ModelTypeAssociation(ModelType.RestServiceProcess)]
	public interface IRestServiceProcessDefinition : IWebServiceProcessDefinition
		, IParametersProviderModelDefinition<RestServiceProcessParameterCollection, RestServiceProcessParameter>
	{
		/// <summary>
		/// Gets or sets the base URL for a REST service call, which is combined with the path when calling.
		/// </summary>
		string BaseUrl { get; set; }

		/// <summary>
		/// Gets or sets the value of the HTTP method to execute against the REST service.
		/// </summary>
		string HttpMethod { get; set; }

		/// <summary>
		/// Gets or sets the function name in the REST application client that contains the REST method
		/// details as specified by the REST service reference.
		/// </summary>
		string MethodName { get; set; }

		/// <summary>
		/// Gets or sets the unique operation ID of the REST method to invoke.  The operation ID is used
		/// with the values of the REST service reference to locate the necessary method details to generate
		/// code to call the REST API.
		/// </summary>
		string OperationId { get; set; }

		/// <summary>
		/// Gets or sets the path to the method that is appended to the BaseUrl of the REST service reference.
		/// </summary>
		string Path { get; set; }

		/// <summary>
		/// Gets or sets the value for the REST category this REST service process is associated to under the
		/// REST application client.
		/// </summary>
		string RestCategory { get; set; }

		/// <summary>
		/// Gets an enumeration of REST service parameters that are valid for the REST service method
		/// this process is based on.
		/// </summary>
		IEnumerable<RestServiceProcessParameter> ValidInputs { get; }

		/// <summary>
		/// Gets an enumeration of REST service parameters that can be outputs of the REST service
		/// method this process is based on. Like ValidInputs it is get-only and derived from the
		/// referenced method, so callers choose from it rather than add to it.
		/// </summary>
		IEnumerable<RestServiceProcessParameter> ValidOutputs { get; }

		/// <summary>
		/// The REST security parameters being used by this service process which will be used to invoke the process.
		/// </summary>
		RestSecurityParameterCollection RestSecurityParameters { get; }
	}

	#endregion
}
