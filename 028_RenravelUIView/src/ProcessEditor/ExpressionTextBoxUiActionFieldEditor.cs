/*
 * Creates an expression editor for one UI action parameter. It inherits from the text-box editor
 * but overrides Create entirely, building its own control and binding instead of calling the base
 * helper.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.Common.UserControls.ExpressionEditor;

    public class ExpressionTextBoxUiActionFieldEditor : TextBoxUiActionFieldEditor
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // This control is not a RenravelNodeTextBox, so the shared helper cannot be used and
            // the binding is repeated below.
            var textEditor = new RenravelExpressionTextBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                OperatingContext = viewModel.DiagramContext.OperatingContext as Context,
                ContextData = viewModel.AvailableVariables,
                WatermarkText = uiActionDisplayField.Description
            };

            // This is the same path the helper builds: the parameter entry for this field name,
            // member ValueExpressionText. The binding mode is left at the Text property's default.
            BindingOperations.SetBinding(textEditor, AutoCompleteBox.TextProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.ValueExpressionText)}")
            });

            container.Children.Add(textEditor);

            return textEditor;
        }
    }
}
