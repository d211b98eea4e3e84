using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing a data source control view field editor property mapping between a field and property.
    /// </summary>
    [UsedImplicitly]
    public class DataSourceViewFieldEditorPropertyMapper
        : ViewFieldEditorPropertyMapperBase
    {
        #region Public Constants

        /// Defines the name of the selected display property (used for configuration into the field value container).
        public const string SELECTED_DISPLAY_PROPERTY_NAME = "DisplayPropertyId";
        /// Defines the name of the selected source property (used for configuration into the field value container).
        public const string SELECTED_SOURCE_PROPERTY_NAME = "Source";
        /// Defines the name of the selected type property (used for configuration into the field value container).
        public const string SELECTED_TYPE_PROPERTY_NAME = "EntityId";
        /// Defines the name of the selected value property (used for configuration into the field value container).
        public const string SELECTED_VALUE_PROPERTY_NAME = "ValuePropertyId";

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the mapping of the specified field property value for the specified element instance.
        /// </summary>
        /// <param name="instance">The <see cref="TypeDefinitionInstance"/> on to which to apply the specified value.</param>
        /// <param name="fieldValueProvider">The <see cref="IViewElementFieldValueProvider" /> element instance of interaction.</param>
        /// <param name="displayField">The <see cref="ViewElementDisplayField"/> to be mapped.</param>
        /// <param name="mappingContext">The <see cref="ViewFieldEditorMappingContext" /> context within which to interact.</param>
        public override void ApplyMapping(TypeDefinitionInstance instance, IViewElementFieldValueProvider fieldValueProvider, ViewElementDisplayField displayField, ViewFieldEditorMappingContext mappingContext)
        {
            // Does nothing when the field has no stored values; bindings are applied only when at
            // least one value exists.
            try
            {
                // Get the associated property value bindings.
                List<ViewElementDisplayFieldValueBinding> valueBindings = (from valueBinding in displayField.FieldDetailValueBindings where valueBinding.FieldName == displayField.FieldName select valueBinding).ToList();

                // Get the associated property value(s) from the field.
                FieldPropertyValueCollection propertyValues = fieldValueProvider.DisplayFieldValues[displayField.FieldName];

                // Check whether the any bindings exist.
                if (propertyValues != null && propertyValues.Count > 0)
                {
                    // Apply the bindings.
                    FieldPropertyValueCollection clonedPropertyValues = propertyValues.Clone();

                    // Get the dependencies.
                    IEnumerable<INamespaceProvider> dependencies = GetDependencies(clonedPropertyValues);

                    // Add the dependencies to the tracker.
                    mappingContext.ReferenceTracker.AddRange(dependencies);

                    // Apply the bindings.
                    foreach (ViewElementDisplayFieldValueBinding valueBinding in valueBindings)
                    {
                        // Each binding reads from the cloned values, so the Source entry that
                        // GetDependencies adds to the clone is visible to the bindings while the
                        // provider's stored values stay unchanged.
                        ApplyBinding(instance, valueBinding, clonedPropertyValues);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "applying mapping for {0} on instance {1}", displayField, instance);
                throw;
            }
        }

        /// <summary>
        /// Deserializes the property value.
        /// </summary>
        /// <param name="propertyName">The name of the property to deserialize.</param>
        /// <param name="stringValue">The string value to deserialize.</param>
        /// <param name="displayField">The <see cref="ViewElementDisplayField" /> on which to interact.</param>
        /// <param name="fieldPropertyValueCollection">The property value collection into which to deserialize extra value(s).</param>
        /// <returns>The deserialized object value.</returns>
        public override object DeserializePropertyValue(string propertyName, string stringValue, ViewElementDisplayField displayField, FieldPropertyValueCollection fieldPropertyValueCollection)
        {
            try
            {
                object objectValue = null;
                switch (propertyName)
                {
                    case SELECTED_TYPE_PROPERTY_NAME:
                        // An empty entity id leaves the result null instead of attempting to parse
                        // it.
                        if (stringValue.IsNotEmpty())
                        {
                            Identifier entityId = Identifier.Parse(stringValue);
                            // Returns whatever the type service finds for the parsed id; if no
                            // type is found the value is stored as that result.
                            objectValue = TypeDefinitionService.Current.FindById(entityId);
                        }
                        break;

                    case SELECTED_DISPLAY_PROPERTY_NAME:
                    case SELECTED_VALUE_PROPERTY_NAME:
                        // Display and value property ids are kept as raw strings; any other
                        // property name deserializes to null.
                        objectValue = stringValue;
                        break;
                }
                return objectValue;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deserializing property value [{1}] for property [{0}]", propertyName, stringValue);
                throw;
            }
        }

        /// <summary>
        /// Removes the specified dependency as required.
        /// </summary>
        /// <param name="fieldValueProvider">The <see cref="IViewElementFieldValueProvider" /> on which to interact.</param>
        /// <param name="displayField">The <see cref="ViewElementDisplayField" /> to remove from field/test usages.</param>
        /// <param name="dependency">The <see cref="IModelDefinition" /> representing the dependency to be removed.</param>
        public override void RemoveDependency(IViewElementFieldValueProvider fieldValueProvider, ViewElementDisplayField displayField, IModelDefinition dependency)
        {
            try
            {
                // Same lookup as ApplyMapping, so an absent or empty collection leaves the field
                // untouched.
                FieldPropertyValueCollection propertyValues = fieldValueProvider.DisplayFieldValues[displayField.FieldName];
                if (propertyValues != null && propertyValues.Count > 0)
                {
                    string propertyName = SELECTED_TYPE_PROPERTY_NAME;
                    // Compares against the model definition of the inner type, so a wrapped type
                    // that points at the dependency also matches.
                    if (propertyValues[propertyName] is ITypeDefinition propertyType && Equals(dependency, propertyType.InnerTypeDefinition.ModelDefinition))
                    {
                        // The display and value property ids belong to the selected type, so all
                        // three entries are cleared together once the type is removed.
                        propertyValues.Remove(SELECTED_TYPE_PROPERTY_NAME);
                        propertyValues.Remove(SELECTED_DISPLAY_PROPERTY_NAME);
                        propertyValues.Remove(SELECTED_VALUE_PROPERTY_NAME);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing dependency for [{0}]", displayField);
                throw;
            }
        }

        /// <summary>
        /// Serializes the specified property value to a text representation.
        /// </summary>
        /// <param name="propertyName">The property name to serialize.</param>
        /// <param name="objectValue">The object value to serialize.</param>
        /// <returns>A <see cref="string" /> representing the serialized value.</returns>
        public override string SerializePropertyValue(string propertyName, object objectValue)
        {
            try
            {
                switch (propertyName)
                {
                    case SELECTED_TYPE_PROPERTY_NAME:
                        // A selected type without an id provider serializes to null, as do unknown
                        // property names.
                        if (objectValue is IIdentifierProvider propertyEntity)
                        {
                            return Convert.ToString(propertyEntity.Id);
                        }
                        break;

                    case SELECTED_DISPLAY_PROPERTY_NAME:
                    case SELECTED_VALUE_PROPERTY_NAME:
                        return Convert.ToString(objectValue);
                }
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "serializing property value");
                throw;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get the dependencies from the specified property values.
        /// </summary>
        /// <param name="propertyValues">The <see cref="FieldPropertyValueCollection" /> from which to extract the dependencies.</param>
        /// <returns>An <see cref="IEnumerable{T}" /> of <see cref="INamespaceProvider" />objects.</returns>
        private static IEnumerable<INamespaceProvider> GetDependencies(FieldPropertyValueCollection propertyValues)
        {
            List<INamespaceProvider> dependencies = new List<INamespaceProvider>();
            // Only a selected type whose model is an enumeration produces a dependency; anything
            // else returns an empty list.
            if (propertyValues[SELECTED_TYPE_PROPERTY_NAME] is ITypeDefinition valueDefinition)
            {
                if (valueDefinition.ModelDefinition is IEnumerationEntityDefinition enumeration)
                {
                    // Writes the enumeration's normalized name into the Source entry of the
                    // collection passed in, which ApplyMapping supplies as the clone.
                    propertyValues[SELECTED_SOURCE_PROPERTY_NAME] = enumeration.NormalizedName();
                    dependencies.Add(enumeration);
                }
            }
            return dependencies;
        }
        #endregion
    }
}
