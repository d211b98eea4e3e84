using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
	#region Interface: IRestServiceReferenceDefinition

	/// <summary>
	/// Defines the functionality provided by models that define a reference to a REST service.
	/// </summary>
	[ModelTypeAssociation(ModelType.RestServiceReference)]
	public interface IRestServiceReferenceDefinition : IDataTransferOriginatorDefinition, IServiceReferenceDefinition
	{
		/// <summary>
		/// Basic authentication definitions owned by this reference; names are checked for
		/// duplicates through the reference service.
		/// </summary>
		SecurityDefinitionCollection<BasicSecurityDefinition> BasicSecurityDefinitions { get; set; }

		/// <summary>
		/// API key definitions owned by this reference, kept in a separate collection from the
		/// basic ones.
		/// </summary>
		SecurityDefinitionCollection<ApiKeySecurityDefinition> ApiKeySecurityDefinitions { get; set; }

		/// <summary>
		/// Read-only combined view of every REST security definition on this reference, used to
		/// find a definition by its identifier.
		/// </summary>
		SecurityDefinitionCollection<IRestSecurityDefinition> MasterRestSecurityDefinitions { get; }
	}

	#endregion
}
