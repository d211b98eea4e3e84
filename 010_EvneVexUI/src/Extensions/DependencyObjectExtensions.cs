using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace EvneVex.UI.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Determines whether the specified DependencyObject is connected to a PresentationSource.
        /// </summary>
        /// <param name="target">The DependencyObject to test.</param>
        /// <returns><see langword="true"/> if the specified DependencyObject is connected to a PresentationSource; otherwise, <see langword="false"/>.</returns>
        public static bool IsConnectedToPresentationSource(this DependencyObject target)
        {
            // This is null while the element is not in a tree hosted by a window or other
            // presentation source, for example before it is first shown.
            return PresentationSource.FromDependencyObject(target) != null;
        }

        /// <summary>
        /// Retrieves the visual parent of the element, and if that null the logical parent.
        /// </summary>
        /// <param name="sourceElement">The source element to get the parent from.</param>
        /// <returns>The parent.</returns>
        public static DependencyObject GetVisualOrLogicalParent(this DependencyObject sourceElement)
        {
            if (sourceElement == null)
            {
                return null;
            }

            // Get visual hierarchy.
            return sourceElement is Visual
                ? (VisualTreeHelper.GetParent(sourceElement) ?? LogicalTreeHelper.GetParent(sourceElement))
                : LogicalTreeHelper.GetParent(sourceElement);
        }

        /// <summary>
        /// Update the binding sources of the input properties. Also update the binding sources of child nodes.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="properties">The properties.</param>
        public static void UpdateBindingSources(this DependencyObject target, params DependencyProperty[] properties)
        {
            foreach (var p in properties)
            {
                BindingExpression expression = BindingOperations.GetBindingExpression(target, p);
                // Properties with no binding, or with a MultiBinding or PriorityBinding, give null
                // here and are skipped.
                expression?.UpdateSource();
            }

            // Recursion follows visual children only, so logical-only children and template
            // content not yet applied are not updated. GetChildrenCount throws if target is not a
            // Visual or Visual3D.
            int childCount = VisualTreeHelper.GetChildrenCount(target);
            for (int i = 0; i < childCount; i++)
            {
                UpdateBindingSources(VisualTreeHelper.GetChild(target, i), properties);
            }
        }
    }
}
