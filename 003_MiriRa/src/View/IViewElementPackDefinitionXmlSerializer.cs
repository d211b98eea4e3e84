using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Common.Identifiers;
using MiriRa.Entity;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;

namespace MiriRa.View
{
	#region Interface: IViewElementPackDefinitionXmlSerializer

	/// <summary>
	/// Defines the functionality for classes that serialize/de-serialize element pack
	/// models to and from XML.
	/// </summary>
	public interface IViewElementPackDefinitionXmlSerializer : IDependencyXmlSerializer
	{
		#region Public Member Methods

		/// <summary>
		/// Serializes a view element pack model to XML.
		/// </summary>
		/// <param name="viewElementPackDefinition">The view element definition to serialize.</param>
		/// <returns>The View model serialized into XML document.</returns>
		XDocument Serialize(IViewElementPackDefinition viewElementPackDefinition);

		/// <summary>
		/// De-serializes an element pack model to XML.
		/// </summary>
		/// <param name="serializedViewDefinition">The XML representation of the implementation
		/// to deserialized.</param>
		/// <param name="elementPackLookup">The lookup for finding the content element pack
		/// model definitions.</param>
		/// <param name="libraryDco">The library containing the transaction that is
		/// deserializing.</param>
		/// <returns>The ViewElementPackDefinition object that was been instantiated from the specified XML element.
		/// </returns>
		IViewElementPackDefinition Deserialize(
			XDocument serializedViewDefinition,
			IDictionary<Identifier, IViewElementPackDefinition> elementPackLookup,
			LibraryDco libraryDco
		);

		/// <summary>
		/// De-serializes an element pack model to XML.
		/// </summary>
		/// <param name="serializedViewDefinition">The XML representation of the implementation
		/// to deserialized.</param>
		/// <param name="elementPackLookup">The lookup for finding the content element pack
		/// model definitions.</param>
		/// <param name="libraryDco">The library containing the transaction that is
		/// deserializing.</param>
		/// <param name="modelLoadContext">The context that is used to load the model.</param>
		/// <returns>The ViewElementPackDefinition object that was been instantiated from the specified XML element.
		/// </returns>
		IViewElementPackDefinition Deserialize(
			XDocument serializedViewDefinition,
			IDictionary<Identifier, IViewElementPackDefinition> elementPackLookup,
			LibraryDco libraryDco,
			ModelLoadContext modelLoadContext
		);

		/// <summary>
		/// Returns the identifier of the model that the element pack was merged from, read from its
		/// stored data carrier rather than from a deserialized definition.
		/// </summary>
		Identifier GetMergedFromId(ModelDefinitionDco elementPackDco);

		#endregion
	}

	#endregion
}
