/*
 * Finds the value-providing child nodes of the view element that a chooser field has selected, so
 * they can be offered for behavior parameters. The selected element's name is read from the
 * field's SelectedElementName property and matched against the available diagram nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class ViewElementChooserViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string FIELD_PROPERTY_NAME = "SelectedElementName";
        public const string EDITOR_PARAMETER_ELEMENT_TYPE = "ViewElementType";

        public IEnumerable<ViewElementDiagramNode> FindFieldsForBehaviorParameters(ViewElementDisplayField displayField,
                                                                                   IEnumerable<ViewDiagramNode> availableNodes,
                                                                                   FieldValueCollection displayFieldValueCollection)
        {
            try
            {
                // Fields that are not serialized container providers always get an empty result.
                if (displayField.SerializedFieldContainerProvider)
                {
                    FieldPropertyValueCollection fieldValueCollection = displayFieldValueCollection[displayField.FieldName];

                    if (fieldValueCollection != null)
                    {
                        string selectedElementName = Convert.ToString(fieldValueCollection[FIELD_PROPERTY_NAME]);

                        // The first ViewElementDiagramNode with that exact name wins; other node
                        // types in availableNodes are skipped.
                        var selectedElement = availableNodes.OfType<ViewElementDiagramNode>()
                                                            .FirstOrDefault(node => node.Name == selectedElementName);

                        if (selectedElement != null)
                        {
                            // Returns only direct nested element nodes flagged as value providers,
                            // as a materialized list; a missing collection or an unmatched name
                            // falls through to the empty result.
                            return selectedElement.NestedNodes.OfType<ViewElementDiagramNode>()
                                                  .Where(node => node.IsValueProvider)
                                                  .ToList();
                        }
                    }
                }

                return Enumerable.Empty<ViewElementDiagramNode>();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding fields for behavior parameters for display field {0}", displayField);
                throw;
            }
        }
    }
}
