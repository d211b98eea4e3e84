/*
 * Supplies the editor for an alphanumeric UI action parameter. It reuses the text-box binding
 * helper of its base class and only swaps in the alphanumeric text box control.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;

    public class AlphaNumericTextBoxUiActionFieldEditor : TextBoxUiActionFieldEditor
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // The as cast leaves OperatingContext null when the diagram's context is not a
            // Context. ContextData hands the node's available variables to the box.
            var uiElement = new RenravelNodeAlphaNumericTextBox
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
