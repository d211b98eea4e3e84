using System.Xml.Linq;

using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

namespace MiriRa.QueryService
{
	/// <summary>
	/// Defines the contract for the query service definition xml serializer.
	/// </summary>
	public interface IQueryServiceDefinitionXmlSerializer
	{
		#region Public Methods

		/// <summary>
		/// Deserializes a serialized query service definition.
		/// </summary>
		/// <param name="serializedQueryServiceDefinition">The serialized query service definition.</param>
		/// <param name="libraryDco">The library that contains the serialized query service definition.</param>
		/// <param name="modelLoadContext">The model load context to use.</param>
		/// <returns>A <see cref="IQueryServiceDefinition" />.</returns>
		IQueryServiceDefinition Deserialize(XDocument serializedQueryServiceDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext);

		/// <summary>
		/// Deserializes a serialized query service definition.
		/// </summary>
		/// <param name="serializedQueryServiceDefinition">The serialized query service definition.</param>
		/// <param name="libraryDco">The library that contains the serialized query service definition.</param>
		/// <returns>A <see cref="IQueryServiceDefinition" />.</returns>
		IQueryServiceDefinition Deserialize(XDocument serializedQueryServiceDefinition, LibraryDco libraryDco);

		/// <summary>
		/// Serializes the query service definition.
		/// </summary>
		/// <param name="queryServiceDefinition">The query service definition to serialize.</param>
		/// <returns>A serialized interface query service.</returns>
		XDocument Serialize(IQueryServiceDefinition queryServiceDefinition);

		#endregion Public Methods
	}
}
