using System;
using System.Collections.Generic;
using System.ComponentModel;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
	/// <summary>
	/// Interface for manages the linking from a view field editor property to the property on the attached type definition
	/// instance.
	/// </summary>
	public interface IViewFieldEditorPropertyMapper : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the collection of the names of properties on the view field editor that can be localized.
		/// </summary>
		IEnumerable<string> LocalizableProperties { get; }

		/// <summary>
		/// Applies property mappings from the view editor onto type definition instance.
		/// </summary>
		/// <param name="instance">The TypeDefinitionInstance to apply the mapping onto.</param>
		/// <param name="fieldValueProvider">Provides the value for the display field being applied.</param>
		/// <param name="displayField">The display field being applied.</param>
		/// <param name="mappingContext">The context for the property mapping being applied.</param>
		void ApplyMapping(
			TypeDefinitionInstance instance,
			IViewElementFieldValueProvider fieldValueProvider,
			ViewElementDisplayField displayField,
			ViewFieldEditorMappingContext mappingContext);

		/// <summary>
		/// Deserializes the specified property value.
		/// </summary>
		/// <param name="propertyName">Name of the property to be deserialized. The property is associated with the view
		/// field editor decorated with this attribute.</param>
		/// <param name="stringValue">The value in string form to be deserialized into the property value.</param>
		/// <param name="displayField">The display field that is being deserialized.</param>
		/// <param name="fieldPropertyValueCollection">Collection of properties that can provide a resource
		/// identifier.</param>
		/// <returns>Object value that represents the deserialized form of the specified string value.</returns>
		object DeserializePropertyValue(
			string propertyName,
			string stringValue,
			ViewElementDisplayField displayField,
			FieldPropertyValueCollection fieldPropertyValueCollection);

		/// <summary>
		/// Removes the specified dependency model from the view field editor properties.
		/// </summary>
		/// <param name="fieldValueProvider">Provides the value for the display field.</param>
		/// <param name="displayField">The display field.</param>
		/// <param name="dependency">The model identified by model identifier.</param>
		void RemoveDependency(IViewElementFieldValueProvider fieldValueProvider,
			ViewElementDisplayField displayField,
			Common.IModelDefinition dependency);

		/// <summary>
		/// Returns an enumerable collection of model definitions that are dependencies for the specified view element
		/// field value.
		/// </summary>
		/// <param name="fieldValueProvider">Provides the value for the display field.</param>
		/// <param name="displayField">The display field containing the view element field value to obtain the
		/// dependencies from.</param>
		/// <returns>Enumerable collection of model definitions depended on by the view model definition display field.
		/// </returns>
		IEnumerable<Common.IModelDefinition> RetrieveDependencies(
			IViewElementFieldValueProvider fieldValueProvider,
			ViewElementDisplayField displayField);

		/// <summary>
		/// Serializes the specified display field value to a string value.
		/// </summary>
		/// <param name="propertyName">The name of the property to be serialized.</param>
		/// <param name="objectValue">Object value that represents the serialized form of the specified display field value.
		/// </param>
		/// <returns>A string representation of the specified object value.</returns>
		string SerializePropertyValue(string propertyName, object objectValue);
	}
}
