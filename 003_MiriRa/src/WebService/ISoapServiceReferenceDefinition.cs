/*
 * Marks a SOAP service reference as both a service reference and a data transfer originator.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
	#region Interface: ISoapServiceReferenceDefinition

	[ModelTypeAssociation(ModelType.SoapServiceReference)]
	public interface ISoapServiceReferenceDefinition : IDataTransferOriginatorDefinition, IServiceReferenceDefinition
	{
	}

	#endregion
}
