using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.WebService
{
	#region Interface: IGrpcServiceProcessDefinitionXmlSerializer

	/// <summary>
	/// Interface for serializing/de-serializing gRPC service processes to/from XML.
	/// </summary>
	public interface IGrpcServiceProcessDefinitionXmlSerializer
	{
		/// <summary>
		/// Convert gRPC service process definition to XML document that
		/// contains all the serialized data.
		/// </summary>
		/// <param name="serviceProcessDefinition">A data business model representing the
		/// service process definition.</param>
		/// <returns>The gRPC service process model serialized into XML document.</returns>
		XDocument Serialize(IGrpcServiceProcessDefinition serviceProcessDefinition);

		/// <summary>
		/// Convert XML document to a gRPC service process. This action
		/// is well know as <i>deserialization</i>, which has internally relies on
		/// the IGrpcServiceProcessDefinitio Interface.
		/// </summary>
		/// <param name="serializedServiceProcessDefinition">The XML representation of the
		/// service process to deserialized.</param>
		/// <param name="libraryDco">The library containing the IGrpcServiceProcessDefinition that is
		/// deserializing.</param>
		/// <returns>The IGrpcServiceProcessDefinitio object that been created after mapping
		/// the specified XML element.</returns>
		IGrpcServiceProcessDefinition Deserialize(
			XDocument serializedServiceProcessDefinition,
			LibraryDco libraryDco);

		/// <summary>
		/// Convert XML document to a gRPC service process. This action
		/// is well know as <i>deserialization</i>, which has internally relies on
		/// the IGrpcServiceProcessDefinitio Interface.
		/// </summary>
		/// <param name="serializedServiceProcessDefinition">The XML representation of the
		/// service process to deserialized.</param>
		/// <param name="libraryDco">The library containing the IGrpcServiceProcessDefinition that is
		/// deserializing.</param>
		/// <param name="modelLoadContext">The context in which the model is being loaded.</param>
		/// <returns>The IGrpcServiceProcessDefinitio object that been created after mapping
		/// the specified XML element.</returns>
		IGrpcServiceProcessDefinition Deserialize(
			XDocument serializedServiceProcessDefinition,
			LibraryDco libraryDco,
			ModelLoadContext modelLoadContext);
	}

	#endregion
}
