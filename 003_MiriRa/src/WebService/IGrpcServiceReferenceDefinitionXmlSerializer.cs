using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;

namespace MiriRa.WebService
{
	#region Interface: IGrpcServiceReferenceDefinitionXmlSerializer

	/// <summary>
	/// Interface for serializing/de-serializing gRPC service reference definitions to/from XML.
	/// </summary>
	public interface IGrpcServiceReferenceDefinitionXmlSerializer
	{
		/// <summary>
		/// Convert gRPC service reference definition to XML document that
		/// contains all the serialized data.
		/// </summary>
		/// <param name="grpcServiceReferenceDefinition">A data business model representing the
		/// service reference definition.</param>
		/// <returns>The IGrpcServiceReferenceDefinition model serialized into XML document.</returns>
		XDocument Serialize(IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition);

		/// <summary>
		/// Convert XML document to a gRPC service reference. This action is well know as <i>deserialization</i>, which has internally relies on the IGrpcServiceReferenceDefinition Interface.
		///
		/// </summary>
		/// <param name="modelDefinitionXml">The XML representation of the
		/// service reference to deserialized.</param>
		/// <param name="libraryDco">The library containing the IGrpcServiceReferenceDefinition that is
		/// deserializing.</param>
		/// <returns>The IGrpcServiceReferenceDefinition object that has been created after mapping
		/// the specified XML element.</returns>
		IGrpcServiceReferenceDefinition Deserialize(
			XDocument modelDefinitionXml,
			LibraryDco libraryDco);
	}

	#endregion
}
