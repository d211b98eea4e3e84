/*
 * Maps a chooser field that selects a view and a behavior (process): stored identifier strings
 * become lazy definitions. During mapping the field's properties are enriched with routing values
 * before the inherited bindings run. ApplyMapping clones the field's property collection and lets
 * SetControllerPathAndAction fill ViewId, ControllerPath, Url and ActionName on the clone. It then
 * applies each binding whose field name matches. SerializePropertyValue reverses deserialization
 * by writing the Id of any identifier provider, and errors in each method are logged with context
 * and rethrown.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class ViewBehaviorChooserViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string ACTION_PROPERTY_NAME = "ActionName";
        public const string ATTEMPTED_BEHAVIOR_PROPERTY = "AttemptedProcessId";
        public const string CONTROLLER_PATH_PROPERTY_NAME = "ControllerPath";
        public const string SELECTED_BEHAVIOR_PROPERTY_NAME = "ProcessId";
        public const string SELECTED_VIEW_PROPERTY_NAME = "ViewId";
        public const string URL_PROPERTY_NAME = "Url";

        public override object DeserializePropertyValue(string propertyName,
                                                        string stringValue,
                                                        ViewElementDisplayField displayField,
                                                        FieldPropertyValueCollection fieldPropertyValueCollection)
        {
            try
            {
                // Only ProcessId and ViewId are accepted; any other name throws
                // ArgumentOutOfRangeException, which the catch below logs and rethrows like any
                // parse failure.
                switch (propertyName)
                {
                    case SELECTED_BEHAVIOR_PROPERTY_NAME:
                        // Returns a LazyProcessDefinition built from the parsed id; no service
                        // lookup happens in this method.
                        return new LazyProcessDefinition(Identifier.Parse(stringValue));
                    case SELECTED_VIEW_PROPERTY_NAME:
                        return new LazyViewDefinition(Identifier.Parse(stringValue));
                    default:
                        throw new ArgumentOutOfRangeException("propertyName");
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing property value [{1}] for property [{0}]", propertyName, stringValue);
                throw;
            }
        }

        public override void ApplyMapping(TypeDefinitionInstance instance,
                                          IViewElementFieldValueProvider fieldValueProvider,
                                          ViewElementDisplayField displayField,
                                          ViewFieldEditorMappingContext mappingContext)
        {
            try
            {
                var valueBindings = displayField.FieldDetailValueBindings
                                                .Where(valueBinding => valueBinding.FieldName == displayField.FieldName)
                                                .ToList();

                FieldPropertyValueCollection properties = fieldValueProvider.DisplayFieldValues[displayField.FieldName];

                // With no stored properties for this field, nothing is derived or bound.
                if (properties != null &&
                    properties.Count > 0)
                {
                    FieldPropertyValueCollection clonedProperties = properties.Clone();
                    // Must run before the bindings so they see the derived controller path, URL
                    // and action name; it writes only to the clone.
                    SetControllerPathAndAction(clonedProperties, mappingContext.ViewElementContainerDefinition);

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

        public override string SerializePropertyValue(string propertyName,
                                                      object objectValue)
        {
            try
            {
                // The property name is not checked: any value implementing IIdentifierProvider,
                // view or process alike, is written as its Id text, and everything else as null.
                if (objectValue is IIdentifierProvider identifierProvider)
                {
                    return Convert.ToString(identifierProvider.Id);
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "serializing property value [{1}] for property [{0}]", propertyName, objectValue);
                throw;
            }
        }

        /// <summary>
        /// Derives routing properties in place on fieldProperties from the selected view and
        /// behavior.
        /// </summary>
        private static void SetControllerPathAndAction(FieldPropertyValueCollection fieldProperties,
                                                       IViewElementContainerDefinition viewDefinition)
        {
            IViewElementContainerDefinition viewContainer = (IViewElementContainerDefinition)fieldProperties[SELECTED_VIEW_PROPERTY_NAME];

            // With no view selected, the container from the mapping context is used and written
            // back as ViewId, so later bindings see it.
            if (viewContainer == null)
            {
                viewContainer = viewDefinition;
                fieldProperties[SELECTED_VIEW_PROPERTY_NAME] = viewDefinition;
            }

            if (viewContainer != null)
            {
                // Group and name are joined without a separator: group Admin and view Orders give
                // /AdminOrders/, and an empty group gives /Orders/.
                if (viewContainer.GroupName.IsNotEmpty())
                {
                    fieldProperties[CONTROLLER_PATH_PROPERTY_NAME] = string.Format("/{0}{1}/", viewContainer.GroupName, viewContainer.Name);
                }
                else
                {
                    fieldProperties[CONTROLLER_PATH_PROPERTY_NAME] = string.Format("/{0}/", viewContainer.Name);
                }

                // Url is set only when the container is a full view definition; other containers
                // leave any existing Url unchanged.
                if (viewContainer is IViewDefinition view)
                {
                    fieldProperties[URL_PROPERTY_NAME] = view.ViewUrl;
                }
            }

            IProcessDefinition currentBehaviorDefinition = (IProcessDefinition)fieldProperties[SELECTED_BEHAVIOR_PROPERTY_NAME];

            if (currentBehaviorDefinition != null)
            {
                // The behavior is looked up again by id, so ActionName takes the current name of
                // the stored definition; if the lookup finds nothing, ActionName is left as it
                // was.
                IProcessDefinition currentBehavior = ProcessDefinitionService.Current.FindById(currentBehaviorDefinition.Id);

                if (currentBehavior != null)
                {
                    fieldProperties[ACTION_PROPERTY_NAME] = string.Format("{0}", currentBehavior.Name);
                }
            }
        }
    }
}
