
/*
 * Holds a diagram node, one of its display fields and that field's property values. The
 * constructor stores all three exactly as given, with no checks.
 */
namespace MiriRa.View
{
    /// <summary>
    /// Maps a displayfield to a diagram node and its properties.
    /// </summary>
    public class ViewElementDiagramNodeFieldPropertyMap
    {
        /// <summary>
        /// Setters are private, so none of the three can be reassigned from outside.
        /// </summary>
        public ViewElementDiagramNode DiagramNode { get; private set; }
        
        public ViewElementDisplayField DisplayField { get; private set; }

        public FieldPropertyValueCollection PropertyValues { get; private set; }

        public ViewElementDiagramNodeFieldPropertyMap(ViewElementDiagramNode diagramNode, ViewElementDisplayField displayField, FieldPropertyValueCollection propertyValues)
        {
            this.DiagramNode = diagramNode;
            this.DisplayField = displayField;
            this.PropertyValues = propertyValues;
        }
    }
}
