/*
 * Builds a field value collection for a view element, giving missing element definitions their own
 * collection type.
 */
using System.Linq;
using System.Runtime.CompilerServices;
namespace MiriRa.View
{
    internal static class ViewElementHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static FieldValueCollection CreateFieldValueCollection(
          IViewElementDefinition viewElement)
        {
            // The field collection gets a new list copied from the element's display field
            // details.
            return !(viewElement is MissingViewElementDefinition elementDefinition) ? new FieldValueCollection(viewElement.DisplayFieldDetails.ToList<ViewElementDisplayField>()) : new MissingFieldValueCollection(elementDefinition);
        }
    }
}
