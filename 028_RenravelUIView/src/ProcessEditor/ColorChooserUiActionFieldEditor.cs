/*
 * Builds a color picker for one UI action parameter and ties its selected color to the parameter
 * entry on the node view model, so the picked color is held as expression text.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Renravel.Common.Attribute;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;

    [UsedImplicitly]
    public class ColorChooserUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            var uiElement = new RenravelNodeColorChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                OperatingContext = viewModel.DiagramContext.OperatingContext as Context,
                ContextData = viewModel.AvailableVariables
            };

            // The path indexes the view model's parameter collection by the field name and then
            // reads ValueExpressionText, so a field named Background ends in
            // [Background].ValueExpressionText. No mode is set, so the direction follows the
            // default of SelectedColorProperty.
            BindingOperations.SetBinding(uiElement, RenravelNodeColorChooser.SelectedColorProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.ValueExpressionText)}")
            });

            container.Children.Add(uiElement);

            return uiElement;
        }
    }
}
