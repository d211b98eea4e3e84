/*
 * Builds an icon picker whose two selected values, the icon name and the icon id, are bound to two
 * members of the same parameter entry on the node view model. Unlike the text editors, it sets no
 * operating context or variables.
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
    public class IconChooserUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            var uiElement = new RenravelViewIconChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // The icon name goes to AdditionalValueText. TwoWay with PropertyChanged pushes each
            // selection into the view model at once and shows view model changes in the picker.
            BindingOperations.SetBinding(uiElement, RenravelViewIconChooser.SelectedIconNameProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.AdditionalValueText)}"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // The icon id is stored in ValueExpressionText, the member the text editors bind,
            // while the name sits beside it in AdditionalValueText. Both bindings use the same
            // field name, so the two values stay in one entry.
            BindingOperations.SetBinding(uiElement, RenravelViewIconChooser.SelectedIconIdProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.ValueExpressionText)}"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            container.Children.Add(uiElement);

            return uiElement;
        }
    }
}
