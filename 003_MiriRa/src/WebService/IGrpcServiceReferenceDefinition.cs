/*
 * Marks a gRPC service reference as both a service reference and a data transfer originator.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.DataTransfer;

namespace MiriRa.WebService
{
	#region Interface: IGrpcServiceReferenceDefinition

	[ModelTypeAssociation(ModelType.GrpcServiceReference)]
	public interface IGrpcServiceReferenceDefinition : IDataTransferOriginatorDefinition, IServiceReferenceDefinition
	{
	}

	#endregion
}
