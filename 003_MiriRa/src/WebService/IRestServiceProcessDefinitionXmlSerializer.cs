using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.WebService
{
	#region Interface: IRestServiceProcessDefinitionXmlSerializer

	/// <summary>
	/// Interface for serializing/de-serializing REST service processes to/from XML.
	/// </summary>
	public interface IRestServiceProcessDefinitionXmlSerializer
	{
		/// <summary>
		/// Convert REST service process definition to XML document that
		/// contains all the serialized data.
		/// </summary>
		/// <param name="restServiceProcessDefinition">A data business model representing the
		/// service process definition.</param>
		/// <returns>The REST service process model serialized into XML document.</returns>
		XDocument Serialize(IRestServiceProcessDefinition restServiceProcessDefinition);

		/// <summary>
		/// Convert XML document to a REST service process. This action
		/// is well know as <i>deserialization</i>, which has internally relies on
		/// the IRestServiceProcessDefinitio Interface.
		/// </summary>
		/// <param name="serializedRestServiceProcessDefinition">The XML representation of the
		/// service process to deserialized.</param>
		/// <param name="libraryDco">The library containing the IRestServiceProcessDefinition that is
		/// deserializing.</param>
		/// <returns>The IRestServiceProcessDefinitio object that been created after mapping
		/// the specified XML element.</returns>
		IRestServiceProcessDefinition Deserialize(
			XDocument serializedRestServiceProcessDefinition,
			LibraryDco libraryDco);

		/// <summary>
		/// Convert XML document to a REST service process. This action
		/// is well know as <i>deserialization</i>, which has internally relies on
		/// the IRestServiceProcessDefinitio Interface.
		/// </summary>
		/// <param name="serializedRestServiceProcessDefinition">The XML representation of the
		/// service process to deserialized.</param>
		/// <param name="libraryDco">The library containing the IRestServiceProcessDefinition that is
		/// deserializing.</param>
		/// <param name="modelLoadContext">The context in which the model is being loaded.</param>
		/// <returns>The IRestServiceProcessDefinitio object that been created after mapping
		/// the specified XML element.</returns>
		IRestServiceProcessDefinition Deserialize(
			XDocument serializedRestServiceProcessDefinition,
			LibraryDco libraryDco,
			ModelLoadContext modelLoadContext);
	}

	#endregion
}
