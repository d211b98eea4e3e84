using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.WebService
{
	#region Interface: ISoapServiceProcessDefinitionXmlSerializer

	/// <summary>
	/// Interface for serializing/de-serializing Soap service processes to/from XML.
	/// </summary>
	public interface ISoapServiceProcessDefinitionXmlSerializer
	{
		/// <summary>
		/// Convert Soap service process definition to XML document that
		/// contains all the serialized data.
		/// </summary>
		/// <param name="serviceProcessDefinition">A data business model representing the
		/// service process definition.</param>
		/// <returns>The Soap service process model serialized into XML document.</returns>
		XDocument Serialize(ISoapServiceProcessDefinition serviceProcessDefinition);

		/// <summary>
		/// Convert XML document to a Soap service process. This action
		/// is well know as <i>deserialization</i>, which has internally relies on
		/// the IWSProcessDefinition Interface.
		/// </summary>
		/// <param name="serializedServiceProcessDefinition">The XML representation of the
		/// service process to deserialized.</param>
		/// <param name="libraryDco">The library containing the ISoapServiceProcessDefinition that is
		/// deserializing.</param>
		/// <returns>The IWSProcessDefinition object that been created after mapping
		/// the specified XML element.</returns>
		ISoapServiceProcessDefinition Deserialize(
			XDocument serializedServiceProcessDefinition,
			LibraryDco libraryDco);

		/// <summary>
		/// Convert XML document to a Soap service process. This action
		/// is well know as <i>deserialization</i>, which has internally relies on
		/// the IWSProcessDefinition Interface.
		/// </summary>
		/// <param name="serializedServiceProcessDefinition">The XML representation of the
		/// service process to deserialized.</param>
		/// <param name="libraryDco">The library containing the ISoapServiceProcessDefinition that is
		/// deserializing.</param>
		/// <param name="modelLoadContext">The model load context in which the model is being loaded.</param>
		/// <returns>The IWSProcessDefinition object that been created after mapping
		/// the specified XML element.</returns>
		ISoapServiceProcessDefinition Deserialize(
			XDocument serializedServiceProcessDefinition,
			LibraryDco libraryDco,
			ModelLoadContext modelLoadContext);
	}

	#endregion
}
