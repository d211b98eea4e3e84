namespace Renravel.UI.View.ProcessEditor
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Renravel.Common.Attribute;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;

    // Use the UsedImplicitlyAttribute to mark the view model behavior class as "used". This suppresses the corresponding code inspection warning.
    [UsedImplicitly]
    public class ViewChooserUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // View definitions are sorted by display name; the behaviour part of the control is
            // hidden because only a view is chosen.
            var uiElement = new RenravelViewBehaviorChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ViewDefinitions = ViewDefinitionService.Current.RetrieveDefinitions(operatingContext).OrderBy(view => view.DisplayName),
                ShowBehaviorChooser = false
            };

            // The path uses SelectedViewDefinition of the parameter entry, so the field
            // entry must expose that member.
            BindingOperations.SetBinding(uiElement, RenravelViewBehaviorChooser.SelectedViewDefinitionProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.SelectedViewDefinition)}")
            });

            container.Children.Add(uiElement);

            return uiElement;
        }
    }
}
