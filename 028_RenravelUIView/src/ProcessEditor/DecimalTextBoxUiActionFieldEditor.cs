/*
 * Supplies the editor for a decimal UI action parameter. It builds the decimal text box and then
 * leaves the watermark and text binding to the inherited helper.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;

    public class DecimalTextBoxUiActionFieldEditor : TextBoxUiActionFieldEditor
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            // OperatingContext becomes null if the diagram's operating context is not a Context.
            // The node's available variables are passed in as ContextData.
            var uiElement = new RenravelNodeDecimalTextBox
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
