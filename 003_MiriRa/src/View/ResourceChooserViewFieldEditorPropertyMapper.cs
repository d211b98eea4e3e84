/*
 * Converts the selected-resource property of a resource chooser field between its stored
 * identifier string and an Identifier. During mapping it replaces that identifier with a resolved
 * resource reference before handing the field's properties to the inherited bindings. ApplyMapping
 * reads the field's property collection from the value provider and clones it. It rewrites
 * SelectedResourceName in the clone to a group, theme kind, name and extension string, then
 * applies each binding for this field against the clone. Every method logs a failure with context
 * and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class ResourceChooserViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string SELECTED_RESOURCE_NAME = "SelectedResourceName";

        public override void ApplyMapping(TypeDefinitionInstance instance,
                                          IViewElementFieldValueProvider fieldValueProvider,
                                          ViewElementDisplayField displayField,
                                          ViewFieldEditorMappingContext mappingContext)
        {
            try
            {
                // Only bindings whose FieldName matches the display field's own name are applied;
                // the rest of FieldDetailValueBindings is ignored here.
                List<ViewElementDisplayFieldValueBinding> valueBindings = displayField.FieldDetailValueBindings
                                                                                      .Where(valueBinding => valueBinding.FieldName == displayField.FieldName)
                                                                                      .ToList();

                FieldPropertyValueCollection properties = fieldValueProvider.DisplayFieldValues[displayField.FieldName];

                // A null or empty collection means there is nothing to bind, so the method returns
                // without calling ApplyBinding.
                if (properties != null &&
                    properties.Count > 0)
                {
                    // The resolved string is written only to the clone, so this method leaves
                    // properties holding the Identifier that SerializePropertyValue turns back
                    // into text.
                    FieldPropertyValueCollection clonedProperties = properties.Clone();

                    Identifier selectedResouceId = properties[SELECTED_RESOURCE_NAME] as Identifier;
                    // A missing value, or one of another type, leaves the clone's entry as it was;
                    // an id with no matching theme resource does too.
                    if (selectedResouceId != null)
                    {
                        ThemeResource selectedThemeResource = ThemeResourceService.Current.FindById(selectedResouceId);
                        if (selectedThemeResource != null)
                        {
                            // Resources of the configured common theme are tagged Common, all
                            // others Theme; for group Shop, a common resource logo with extension
                            // png gives Shop:Common:logo.png.
                            string parameterThemeName = selectedThemeResource.ThemeName == Settings.Current.CommonThemeName ? "Common" : "Theme";
                            string selectedThemeResourceValue = string.Format("{0}:{1}:{2}.{3}", ProjectDefinition.Current.Group, parameterThemeName, selectedThemeResource.Name, selectedThemeResource.Extension);
                            clonedProperties[SELECTED_RESOURCE_NAME] = selectedThemeResourceValue;
                        }
                    }

                    foreach (ViewElementDisplayFieldValueBinding valueBinding in valueBindings)
                    {
                        ApplyBinding(instance, valueBinding, clonedProperties);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "applying mapping for {0} on instance {1}", displayField, instance);
                throw;
            }
        }

        public override object DeserializePropertyValue(string propertyName,
                                                        string stringValue,
                                                        ViewElementDisplayField displayField,
                                                        FieldPropertyValueCollection fieldPropertyValueCollection)
        {
            try
            {
                object value = null;

                // Any other property, or an empty string, yields null rather than an Identifier.
                if (propertyName == SELECTED_RESOURCE_NAME && stringValue.IsNotEmpty())
                {
                    value = Identifier.Parse(stringValue);
                }

                return value;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing property value [{1}] for property [{0}]", propertyName, stringValue);
                throw;
            }
        }

        public override string SerializePropertyValue(string propertyName,
                                                      object objectValue)
        {
            try
            {
                if (propertyName == SELECTED_RESOURCE_NAME)
                {
                    Identifier parameter = objectValue as Identifier;

                    // Returns the identifier's Value text, the inverse of Identifier.Parse above;
                    // anything that is not an Identifier, and every other property name, gives
                    // null.
                    return parameter != null ? parameter.Value : null;
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "serializing property value [{1}] for property [{0}]", propertyName, objectValue);
                throw;
            }
        }
    }
}
