using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for models that defines a reference to a web service.
	/// </summary>
	[ModelTypeAssociation(ModelType.ServiceReference)]
	public interface IServiceReferenceDefinition : IDataTransferOriginatorDefinition
	{
		/// <summary>
		/// Gets the service reference type for this service reference.
		/// </summary>
		ServiceReferenceType ReferenceType { get; }

		/// <summary>
		/// Gets and sets the collection of service addresses.
		/// </summary>
		ServiceAddressCollection ServiceAddresses { get; set; }
	}
}
