using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for serializing/de-serializing REST service reference definitions to/from XML.
	/// </summary>
	public interface IRestServiceReferenceDefinitionXmlSerializer
	{
		/// <summary>
		/// Convert REST service reference definition to XML document that
		/// contains all the serialized data.
		/// </summary>
		/// <param name="restServiceReferenceDefinition">A data business model representing the
		/// service reference definition.</param>
		/// <returns>The IRestServiceReferenceDefinition model serialized into XML document.</returns>
		XDocument Serialize(IRestServiceReferenceDefinition restServiceReferenceDefinition);

		/// <summary>
		/// Convert XML document to a REST service reference. This action is well know as <i>deserialization</i>, which has internally relies on the IRestServiceReferenceDefinition Interface.
		///
		/// </summary>
		/// <param name="modelDefinitionXml">The XML representation of the
		/// service reference to deserialized.</param>
		/// <param name="libraryDco">The library containing the IRestServiceReferenceDefinition that is
		/// deserializing.</param>
		/// <returns>The IRestServiceReferenceDefinition object that has been created after mapping
		/// the specified XML element.</returns>
		IRestServiceReferenceDefinition Deserialize(
			XDocument modelDefinitionXml,
			LibraryDco libraryDco);
	}
}
