/*
 * Extension methods on view element diagram nodes that pair display fields with their property
 * values and work out a node's behavior parameter type. The lookups walk the node's display field
 * details and read each field's values by field name. The type method reads an entity reference
 * from a data source field or takes the element's declared type, then wraps it as required. Each
 * method logs any exception with a context message and rethrows it.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace MiriRa.View
{
    public static class ViewElementDiagramNodeExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<ViewElementDisplayField, FieldPropertyValueCollection> GetDisplayFieldPropertyValueLookup(
          this ViewElementDiagramNode node)
        {
            try
            {
                // Keys are the display field objects, so two details that compare equal make
                // ToDictionary throw, and that error is logged and rethrown here.
                return node.DisplayFieldDetails.ToDictionary<ViewElementDisplayField, ViewElementDisplayField, FieldPropertyValueCollection>(displayField => displayField, displayField => node.DisplayFieldValues[displayField.FieldName]);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the display field property value mapping");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, FieldPropertyValueCollection> GetFieldNamePropertyValueLookup(
          this ViewElementDiagramNode node)
        {
            try
            {
                // Keyed by field name instead, so two details sharing a name make ToDictionary
                // throw.
                return node.DisplayFieldDetails.ToDictionary<ViewElementDisplayField, string, FieldPropertyValueCollection>(displayField => displayField.FieldName, displayField => node.DisplayFieldValues[displayField.FieldName]);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the display field property value mapping");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ITypeDefinition DetermineNodeParameterDataType(
          this ViewElementDiagramNode diagramNode,
          bool isOptional = false)
        {
            try
            {
                ITypeDefinition typeDefinition = null;
                IViewElementDefinition viewElement = diagramNode.ViewElement;
                if (viewElement.ParameterDataTypeFromRelatedEntity)
                {
                    // The first value collection whose detail uses the "DataSource" editor
                    // supplies the related entity; detail-less entries are skipped.
                    FieldPropertyValueCollection propertyValueCollection = diagramNode.DisplayFieldValues.FirstOrDefault<FieldPropertyValueCollection>(entry => entry.DisplayFieldDetail != null && entry.DisplayFieldDetail.EditorType == "DataSource");
                    if (propertyValueCollection != null)
                    {
                        KeyValuePair<string, object> keyValuePair = propertyValueCollection.FirstOrDefault<KeyValuePair<string, object>>(entry => entry.Key == "EntityId");
                        // A missing "EntityId" entry yields a default pair whose Value is null, so
                        // the type stays null and no list wrapping happens.
                        if (keyValuePair.Value != null)
                            typeDefinition = TypeDefinitionService.Current.FindById(((IIdentifierProvider)keyValuePair.Value).Id);
                    }
                }
                else
                    typeDefinition = !isOptional || !viewElement.BehaviorParameterDataType.SupportsNullableWrapper ? viewElement.BehaviorParameterDataType : new NullableTypeDefinition((INullableTypeWrappable)viewElement.BehaviorParameterDataType);
                // List wrapping goes outside any nullable wrapping, so an optional list element
                // gives a list of a nullable type.
                if (typeDefinition != null && viewElement.IsListTypeBehaviorParameter)
                    typeDefinition = new ListTypeDefinition(typeDefinition);
                return typeDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining parameter data type for node [{0}]", diagramNode);
                throw;
            }
        }
    }
}
