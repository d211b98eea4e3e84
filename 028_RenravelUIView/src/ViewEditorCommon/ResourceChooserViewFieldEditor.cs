using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common.Attribute;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Project;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    ///     Used to create view field editing via a <see cref="RenravelViewResourceChooser"/>
    /// </summary>
    [UsedImplicitly]
    public class ResourceChooserViewFieldEditor : ViewFieldEditorBase
    {
        /// <summary>
        ///     Creates a view field editor for the supplied view element display field
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="container"></param>
        /// <param name="viewElementDisplayField"></param>
        /// <param name="operatingContext">Optional: the operating context (e.g. Application, CompositionCache). If null will use the default if required.</param>
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container, ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            List<string> configuredExtensions = null;

            // get the extensions the developer wants to see from the the editor parameters
            var definedParameter = viewElementDisplayField.ViewElementDisplayFieldEditorParameters.FirstOrDefault(parameter => parameter.Key == "Extensions");
            // Example: an "Extensions" value of "png, jpg" gives ["png", "jpg"]. A missing or
            // empty parameter leaves the list null, which means images only.
            if (definedParameter != null && !definedParameter.Value.IsNullOrEmpty())
            {
                configuredExtensions = definedParameter.Value.Split(',').Select(extension => extension.Trim()).ToList();
            }

            // ReSharper disable once PossibleNullReferenceException
            
            var themeResources = new List<ThemeResource>(ThemeResourceService.Current.RetrieveThemeResources(viewModel.LibraryDefinition, ProjectDefinition.Current.DisplaySettings.DefaultTheme,true).Where(resource =>
                IsMatchingResource(configuredExtensions, resource)));

            // Resources from "common" follow the default theme's resources and skip any already
            // present, so theme entries take precedence over common ones. The Contains check runs
            // while the same list is being extended.
            themeResources.AddRange(ThemeResourceService.Current.RetrieveThemeResources("common").Where(resource => IsMatchingResource(configuredExtensions, resource) && !themeResources.Contains(resource)));

            var view = new RenravelViewResourceChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                AvailableResources = themeResources.OrderBy(resource => resource.DisplayName)
            };
            
            // bind value
            BindingOperations.SetBinding(view, RenravelViewResourceChooser.SelectedResourceProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath($"{ DisplayFieldDataPropertyName }[{ viewElementDisplayField.FieldName }][SelectedResourceName]")
            });

            //add the chooser to the containing panel
            container.Children.Add(view);
            return view;
        }

        private bool IsMatchingResource(IEnumerable<string> configuredExtensions, ThemeResource resource)
        {
            // A null list accepts images only. A configured list matches by extension, ignoring
            // case, so "PNG" matches "png"; any entry left empty by the split matches nothing.
            return (configuredExtensions == null && resource.ThemeResourceType == ThemeResourceType.Image) ||
                (configuredExtensions != null && configuredExtensions.Contains(resource.Extension, StringComparer.InvariantCultureIgnoreCase));
        }
    }
}
