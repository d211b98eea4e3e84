/*
 * Holds one view element as shown in a UI action editor: a display name, the element name, and its
 * definition. The first constructor also sets an identifier and a dynamic flag.
 */
using Renravel.Common.Identifiers;
using MiriRa.View;

namespace Renravel.UI.View.ProcessEditor
{
    public class UiActionViewElementDisplay
    {
        public string ElementNameDisplay { get; set; }
        public string ElementName { get; set; }
        public bool IsDynamic { get; set; }
        public Identifier Id { get; set; }
        public IViewElementDefinition ViewElementDefinition { get; set; }

        public UiActionViewElementDisplay(string elementName, IViewElementDefinition viewElementDefinition,
            Identifier uniqueId, bool isDynamic)
        {
            // The display name and the element name start out equal.
            ElementNameDisplay = ElementName = elementName;
            ViewElementDefinition = viewElementDefinition;
            Id = uniqueId;
            IsDynamic = isDynamic;
        }
        /// <summary>
        /// Leaves Id at its default and IsDynamic false.
        /// </summary>
        public UiActionViewElementDisplay(string elementNameDisplay, string elementName,
            IViewElementDefinition viewElementDefinition)
        {
            ElementNameDisplay = elementNameDisplay;
            ElementName = elementName;
            ViewElementDefinition = viewElementDefinition;
        }

        /// <summary>
        /// Compares only the two names and IsDynamic, so Id and the definition do not affect
        /// equality.
        /// </summary>
        protected bool Equals(UiActionViewElementDisplay other)
        {
            return string.Equals(ElementNameDisplay, other.ElementNameDisplay) && string.Equals(ElementName, other.ElementName) && IsDynamic == other.IsDynamic;
        }
    }
}
