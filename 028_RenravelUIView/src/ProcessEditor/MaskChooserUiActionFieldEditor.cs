/*
 * Builds a mask chooser for one UI action parameter and keeps its mask in the ValueExpressionText
 * of the parameter entry on the node view model.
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
    public class MaskChooserUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            var uiElement = new RenravelNodeMaskChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // TwoWay with PropertyChanged writes each mask change back to the entry immediately,
            // and a change in the view model updates the chooser. The chooser receives no
            // operating context or variables.
            BindingOperations.SetBinding(uiElement, RenravelNodeMaskChooser.MaskProperty, new Binding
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
