/*
 * Stores a DataTemplate on an ItemsControl as an attached property registered with no metadata.
 * Setting it has no side effect here and only makes the template available to bindings and
 * templates; it reads null until set.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class ItemIcon
    {
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.RegisterAttached(
                "Template",
                typeof(DataTemplate),
                typeof(ItemIcon));

        public static DataTemplate GetTemplate(ItemsControl control)
        {
            return (DataTemplate)control.GetValue(TemplateProperty);
        }

        public static void SetTemplate(ItemsControl control, DataTemplate value)
        {
            control.SetValue(TemplateProperty, value);
        }
    }
}
