/*
 * Builds an image resource chooser for one UI action parameter. It loads the theme resources for
 * the node's library and the project's default theme, keeps only images, and binds the chosen
 * resource to the SelectedResource member of the parameter entry.
 */
namespace Renravel.UI.View.ProcessEditor
{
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

    [UsedImplicitly]
    public class ResourceChooserUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // RetrieveThemeResources runs once here. Where is deferred, so the image filter runs
            // each time the chooser enumerates AvailableResources. ProjectDefinition.Current and
            // its DisplaySettings must be non-null when Create is called, or this line throws.
            var availableResources = ThemeResourceService.Current
                .RetrieveThemeResources(viewModel.LibraryDefinition, ProjectDefinition.Current.DisplaySettings.DefaultTheme, true)
                .Where(o => o.ThemeResourceType == ThemeResourceType.Image);

            var uiElement = new RenravelViewResourceChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                AvailableResources = availableResources
            };

            // The path uses a member name of the parameter entry, so the field entry
            // must expose SelectedResource.
            BindingOperations.SetBinding(uiElement, RenravelViewResourceChooser.SelectedResourceProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.SelectedResource)}")
            });

            container.Children.Add(uiElement);

            return uiElement;
        }
    }
}
