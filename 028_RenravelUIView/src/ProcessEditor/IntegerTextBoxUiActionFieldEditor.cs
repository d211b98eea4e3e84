/*
 * Supplies the editor for an integer UI action parameter. Only the control type differs from the
 * plain text editor, and the watermark and binding come from the inherited helper.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;

    public class IntegerTextBoxUiActionFieldEditor : TextBoxUiActionFieldEditor
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // The as cast yields null for OperatingContext when the diagram context is some other
            // IOperatingContext. The available variables go into ContextData.
            var uiElement = new RenravelNodeIntegerTextBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                OperatingContext = viewModel.DiagramContext.OperatingContext as Context,
                ContextData = viewModel.AvailableVariables
            };
            
            this.BindEditorTextPropertyToViewModel(uiElement, viewModel, uiActionDisplayField);

            container.Children.Add(uiElement);

            return uiElement;
        }
    }
}
