using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using FrameworkPropertyMetadata = System.Windows.FrameworkPropertyMetadata;

namespace Renravel.UI.Common.UserControls.AttachedProperties
{
    /// <summary>
    /// Represents a collection of data templates that are methodically selected based on collection ordered type compatibility when a <see cref="DataTemplate"/> is requested by a framework element.
    /// </summary>
    public class DataTypeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Identifies the <see cref="Templates"/> attached property, which lets you get or set a collection of templates for a given item.
        /// </summary>
        public static readonly DependencyProperty TemplatesProperty =
            DependencyProperty.RegisterAttached(
                name: "Templates",
                propertyType: typeof(TemplateCollection),
                ownerType: typeof(DataTemplateSelector),
                defaultMetadata: new FrameworkPropertyMetadata(
                    defaultValue: null,
                    flags: FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Gets a collection of templates to be selected from when selecting a template for a given item.
        /// </summary>
        /// <param name="element">The element to which the collection applies.</param>
        /// <returns>The collection of templates that qualify given an element.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TemplateCollection GetTemplates(UIElement element)
        {
            var collection = (TemplateCollection)element.GetValue(dp: TemplatesProperty);

            if (collection == null)
            {
                collection = new TemplateCollection();
                element.SetValue(dp: TemplatesProperty, value: collection);
            }

            return collection;
        }

        /// <summary>
        /// Sets a collection of templates to be selected from when selecting a template for a given item.
        /// </summary>
        /// <param name="element">The element to which the collection applies.</param>
        /// <param name="collection">The collection of templates that qualify given an element.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetTemplates(UIElement element, TemplateCollection collection)
        {
            element.SetValue(dp: TemplatesProperty, value: collection);
        }

        /// <summary>
        /// Gets a data template that was prioritized based on the bound data value.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>Returns a <see cref="DataTemplate" /> or <see langword="null" />. The default value is <see langword="null" />.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only UIElements can carry the attached collection; anything else falls back to the
            // base selector.
            if (!(container is UIElement))
            {
                return base.SelectTemplate(item: item, container: container);
            }

            // Read without GetTemplates, so no local collection is set on the container that
            // would hide the one it inherits.
            var templates = (TemplateCollection)container.GetValue(dp: TemplatesProperty);

            if (templates == null || templates.Count == 0)
            {
                return base.SelectTemplate(item: item, container: container);
            }

            // The first matching entry wins, so more specific types must come before their base
            // types; IsInstanceOfType also matches subclasses and interfaces.
            foreach (var template in templates)
            {
                // A Template without a DataType throws here.
                if (template.DataType.IsInstanceOfType(o: item))
                {
                    return template.DataTemplate;
                }
            }

            // With a null item IsInstanceOfType is false for every entry, so the base result is
            // returned.
            return base.SelectTemplate(item: item, container: container);
        }
    }

    /// <summary>
    /// Represents an indexed collection of <see cref="Template" /> objects.
    /// </summary>
    public class TemplateCollection : List<Template>
    {
    }

    /// <summary>
    /// Represents a data template that can be scoped to a specific data type.
    /// </summary>
    public class Template : DependencyObject
    {
        public static readonly DependencyProperty DataTemplateProperty =
            DependencyProperty.Register(name: "DataTemplate", propertyType: typeof(DataTemplate), ownerType: typeof(Template));

        public static readonly DependencyProperty DataTypeProperty =
            DependencyProperty.Register(name: "DataType", propertyType: typeof(Type), ownerType: typeof(Template));

        /// <summary>
        /// Gets or sets the <see cref="Type"/> of data to which this data template applies.
        /// </summary>
        public Type DataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (Type)GetValue(dp: DataTypeProperty); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(dp: DataTypeProperty, value: value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> with which data will be rendered.
        /// </summary>
        public DataTemplate DataTemplate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (DataTemplate)GetValue(dp: DataTemplateProperty);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(dp: DataTemplateProperty, value: value);
            }
        }
    }
}
