/*
 * Provides the plain text editor for a UI action parameter and the shared helper that the
 * alphanumeric, decimal and integer editors call after creating their own RenravelNodeTextBox
 * controls. The helper sets the field description as the watermark and binds the box's text to the
 * ValueExpressionText of the parameter entry on the node view model.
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
    public class TextBoxUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // OperatingContext is null when the diagram context is not a Context. The available
            // variables go into ContextData.
            var uiElement = new RenravelNodeTextBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                OperatingContext = viewModel.DiagramContext.OperatingContext as Context,
                ContextData = viewModel.AvailableVariables
            };

            this.BindEditorTextPropertyToViewModel(uiElement, viewModel, uiActionDisplayField);

            container.Children.Add(uiElement);

            return uiElement;
        }

        /// <summary>
        /// Takes the RenravelNodeTextBox base type so each subclass control can reuse it. The
        /// binding source is the view model itself, and the field name picks the entry inside the
        /// parameter collection.
        /// </summary>
        protected void BindEditorTextPropertyToViewModel(RenravelNodeTextBox editor, IUiActionNodeEditorViewModel viewModel, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField)
        {
            editor.WatermarkText = uiActionDisplayField.Description;

            // No binding mode is set, so the direction follows the Text property's default.
            BindingOperations.SetBinding(editor, AutoCompleteBox.TextProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.ValueExpressionText)}")
            });
        }
    }
}
